#region Using directives


#endregion

// ReSharper disable CheckNamespace
namespace LANNOLOR.Welrilio.MapView
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// Has no members beyond an empty constructor, so instances carry no state.
    /// </summary>
    internal class BusinessEntities
    {
        #region Constructors (1)

        public BusinessEntities()
        {

        }

        #endregion Constructors
    }
}
