namespace LANNOLOR.Welrilio.MapView.Constants
{
    /// <summary>
    /// UI extension site names of the map module.
    /// </summary>
    public class UIExtensionSiteNames : Interface.Constants.UIExtensionSiteNames
    {
    }
}
