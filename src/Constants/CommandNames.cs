namespace LANNOLOR.Welrilio.MapView.Constants
{
    /// <summary>
    /// Command names of the map module.
    /// </summary>
    public class CommandNames : Interface.Constants.CommandNames
    {
    }
}
