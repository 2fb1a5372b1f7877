namespace LANNOLOR.Welrilio.MapView.Interface.Constants
{
    /// <summary>
    /// Base of the module's EventTopicNames; the module names its items with string literals.
    /// </summary>
    public class EventTopicNames
    {
    }
}
