namespace LANNOLOR.Welrilio.MapView.Interface.Constants
{
    /// <summary>
    /// Base of the module's CommandNames; the module names its items with string literals.
    /// </summary>
    public class CommandNames
    {
    }
}
