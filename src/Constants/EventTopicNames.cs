namespace LANNOLOR.Welrilio.MapView.Constants
{
    /// <summary>
    /// Event topic names of the map module.
    /// </summary>
    public class EventTopicNames : Interface.Constants.EventTopicNames
    {
    }
}
