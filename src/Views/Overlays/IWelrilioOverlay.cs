/*
 * Lists the units and coordinate space a tolerance can be measured in, and the part of a feature a
 * snap can land on.
 */
namespace LANNOLOR.Welrilio.MapView.Views.Overlays
{
    public enum ToleranceUnit
    {
        Pixel,
        Meter
    }

    public enum ToleranceCoordinates
    {
        World,
        Screen
    }

    public enum SnappingPosition
    {
        Point,
        LineStart,
        LineEnd,
        LineVertex,
        PolygonVertex,
        LineEdge,
        PolygonEdge,
        None
    }
}
