namespace LANNOLOR.Welrilio.MapView.Views
{
    /// <summary>
    /// A performance counter kept by the map view for timing its drawing.
    /// </summary>
    internal class QueryPerfCounter
    {
    }
}
