// Stand-in for the maker's Google tiles library for ThinkGeo (LANNOLOR.UI.GoogleMap.MapSuite). Plain stand-in:
// there is no web tile service here, so the overlay keeps its settings and has no layers (draws nothing).
namespace LANNOLOR.UI.GoogleMap.MapSuite
{
    using ThinkGeo.MapSuite.DesktopEdition;

    /// <summary>Google map tiles reprojected to the map's projection.</summary>
    public class RectifiedGoogleMapsOverlay : LayerOverlay
    {
        /// <param name="map">The map the tiles are for.</param>
        /// <param name="cacheDirectory">Folder for downloaded tiles.</param>
        /// <param name="projectionString">The map's projection (WKT).</param>
        /// <param name="clientName">Name the tile requests are made under.</param>
        public RectifiedGoogleMapsOverlay(WinformsMap map, string cacheDirectory, string projectionString, string clientName)
        {
            CacheDirectory = cacheDirectory;
            ProjectionString = projectionString;
        }

        public string CacheDirectory { get; }

        /// <summary>The map's projection the tiles are reprojected to.</summary>
        public string ProjectionString { get; set; }

        public GoogleMapStyle GoogleMapsMapType { get; set; }
    }
}
