/*
 * Names the four corners of the map where an adornment can be placed.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapAdornments
{
    public enum Position
    {
        UpperLeft,
        UpperRight,
        LowerLeft,
        LowerRight
    }
}
