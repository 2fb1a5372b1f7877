namespace LANNOLOR.Welrilio.MapView.Constants
{
    /// <summary>
    /// Workspace names of the map module.
    /// </summary>
    public class WorkspaceNames : Interface.Constants.WorkspaceNames
    {
    }
}
