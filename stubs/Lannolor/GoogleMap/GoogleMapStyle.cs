// Stand-in for the maker's Google tiles library for ThinkGeo (LANNOLOR.UI.GoogleMap.MapSuite): the map styles.
namespace LANNOLOR.UI.GoogleMap.MapSuite
{
    /// <summary>Kind of Google map tiles.</summary>
    public enum GoogleMapStyle
    {
        Roadmap,
        Satellite,
        Hybrid,
        Terrain,
    }
}
