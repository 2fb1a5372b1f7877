/*
 * Builds and switches the map's background. The choices are a Google overlay, a Bing tile layer,
 * and a country shape file copied into an in-memory layer with colour styles, plus a
 * longitude/latitude grid drawn through a chart wrapper overlay. The constructor prepares the
 * shared background overlay, the client key and the grid. Initialize must then be called with the
 * presenter, because the Google overlay, the default extent and coordinate updates all reach the
 * map view and setup data through it. SelectBackgroundMap shows only the layer matching
 * BackgroundMapType and hides the others. CoordinateSystemUpdated reprojects the Google overlay
 * and reloads the country features when the map projection changes.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapBackground
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    using LANNOLOR.Welrilio.Navigator.Interface.Services;
    using LANNOLOR.DHIfl;
    using LANNOLOR.Generic.MikeZero.MzChart;
    using LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo;
    using LANNOLOR.MapSuite.Core;
    using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
    using LANNOLOR.UI.GoogleMap.MapSuite;

    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;

    using LANNOLOR.Welrilio.MapView.Views.MapTools;
    using LANNOLOR.Welrilio.MapView.Views.MapUtility;

    internal class BackgroundMapManager
    {
        private readonly LayerOverlay _backgroundMapOverlay; 
        private readonly MzChartThinkgeoOverlay _mzGeoGridOverlay;
        private readonly GeoGridLayer _mzGeoGridLayer;
        private readonly string _clientKey;
        /// <summary>
        /// Static, so all managers share one wrapper, and each new manager replaces the one exposed
        /// through Mcw.
        /// </summary>
        private static MzChartWrapper _mcw;

        private RectifiedGoogleMapsOverlay _gmOverlay;
        private BingMapsLayer _bingLayer;
        private ShapeFileFeatureLayer _shapeFile;
        /// <summary>
        /// Holds the shape file's features in memory. It stays null when the shape file is missing,
        /// which is why SelectBackgroundMap checks it before use.
        /// </summary>
        private InMemoryFeatureLayer _defaultWorld;
        private BackgroundMapType _backgroundMapType;
        private GoogleMapStyle _googleMapStyle;
        /// <summary>
        /// Switches the second custom style of the in-memory layer, the COLOR_MAP value style, on
        /// or off when the shape-file background is selected.
        /// </summary>
        private bool _shapeFileColorRamp;
        private MapViewPresenter _presenter;

        public static MzChartWrapper Mcw
        {
            get { return _mcw; }
        }

        public LayerOverlay BackgroundMapOverlay
        {
            get { return _backgroundMapOverlay; }
        }

        public LayerOverlay GoogleMapOvelay
        {
            get { return _gmOverlay; }
        }

        public MzChartThinkgeoOverlay MzGeoGridOverlay
        {
            get { return _mzGeoGridOverlay; }
        }

        public bool ShapeFileColorRamp
        {
            get { return _shapeFileColorRamp; }
            set { _shapeFileColorRamp = value; }
        }

        public BackgroundMapType BackgroundMapType
        {
            get { return _backgroundMapType; }
            set { _backgroundMapType = value; }
        }

        public InMemoryFeatureLayer ShapeFileLayer
        {
            get { return _defaultWorld; }
        }

        public GoogleMapStyle GoogleMapStyle
        {
            get { return _googleMapStyle; }
            set { _googleMapStyle = value; }
        }

        public BackgroundMapManager()
        {
            _backgroundMapType = BackgroundMapType.BackgroundMapNone;
            _backgroundMapOverlay = new LayerOverlay();

            // The key and IV are derived from a fixed password. The two GetBytes calls below must
            // stay in this order, because each call continues the same derived byte stream.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes("CLIENT_KEY_PASSWORD_PLACEHOLDER", new byte[]
                                          {
                                              0, 0, 0, 0, 0, 0, 0, 0
                                          });
            // A FormatException, thrown when the embedded text is not valid Base64, leaves
            // _clientKey null. Other exception types propagate out of the constructor.
            try
            {
                byte[] decryptedkey = KeyIV(pdb.GetBytes(32), pdb.GetBytes(16));
                // The decrypted bytes are read as UTF-16 text.
                _clientKey = Encoding.Unicode.GetString(decryptedkey);
            }
            catch (FormatException)
            {
                // No client key is configured: the map starts without the background service key.
            }
            _mcw = new MzChartWrapper();
            // Created with no window handle and a 1-by-1 size. The wrapper hosts the grid layer,
            // which the overlay below refers to by its ID.
            _mcw.Create(IntPtr.Zero, MzPlotType.ConstMap, 0, 0, 1, 1, "", "", false, false);

            _mzGeoGridLayer = new GeoGridLayer();
            // Only the longitude/latitude grid is enabled, and the overlay starts hidden until
            // MapGeoGridVisible(true) is called.
            _mzGeoGridLayer.EnableUtmGrid(false);
            _mzGeoGridLayer.EnableLonLatGrid(true);
            _mcw.AddLayer(_mzGeoGridLayer);

            _mzGeoGridOverlay = new MzChartThinkgeoOverlay
                                    {
                                        MzChart = _mcw,
                                        LayerID = _mzGeoGridLayer.ID,
                                        IsVisible = false
                                    };
        }

        /// <summary>
        /// Decrypts the embedded Base64 text with Rijndael using the given key and IV. Bytes are
        /// written through a decrypting CryptoStream into the memory stream. Closing that stream
        /// flushes the final padded block before the plain bytes are read back.
        /// </summary>
        private static byte[] KeyIV(byte[] Key, byte[] IV)
        {
            byte[] keyAsBytes = Convert.FromBase64String("ENCRYPTED_CLIENT_KEY_PLACEHOLDER");

            MemoryStream ms = new MemoryStream();
            Rijndael rj = Rijndael.Create();
            rj.Key = Key;
            rj.IV = IV;
            CryptoStream cs = new CryptoStream(ms, rj.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(keyAsBytes, 0, keyAsBytes.Length);
            cs.Close();

            byte[] actualClientKeyAsBytes = ms.ToArray();
            return actualClientKeyAsBytes;
        }

        private void InitializeGoogleLayer()
        {
            string googleMapsCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LANNOLOR", "RectifiedGoogleMaps");
            // Reads the map from the presenter, so this can only run after Initialize has stored
            // it. The projection text passed here is the starting value, which
            // CoordinateSystemUpdated replaces whenever it finds a projection.
            _gmOverlay = new RectifiedGoogleMapsOverlay(((MapView)_presenter.View).Map, googleMapsCachePath, "PROJCS[\"ETRS_1989_UTM_Zone_32N\",GEOGCS[\"GCS_ETRS_1989\",DATUM[\"D_ETRS_1989\",SPHEROID[\"GRS_1980\",6378137.0,298.257222101]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"False_Easting\",500000.0],PARAMETER[\"False_Northing\",0.0],PARAMETER[\"Central_Meridian\",9.0],PARAMETER[\"Scale_Factor\",0.9996],PARAMETER[\"Latitude_Of_Origin\",0.0],UNIT[\"Meter\",1.0]]", "MU");
        }

        private void InitializeBingLayer()
        {
            var bingMapPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), string.Format(@"LANNOLOR\Welrilio\BackgroundMapCache\"));
            var bingMapCachePath = Path.Combine(bingMapPath, "BingMap");
            // The tile cache folder is created up front if it is missing. The layer is added
            // hidden and is shown only by SelectBackgroundMap.
            if (!Directory.Exists(bingMapCachePath))
            {
                Directory.CreateDirectory(bingMapCachePath);
            }
            _bingLayer = new BingMapsLayer
                              {
                                  CacheDirectory = bingMapCachePath,
                                  IsVisible = false
                              };
            _backgroundMapOverlay.Layers.Add(_bingLayer);
        }

        private void InitializeShapeFileLayer()
        {
            var tmpName = LANNOLORConfigFiles.GetInstallationRoot();
            tmpName = Path.Combine(tmpName, @"Application Data\Overlays");

            var shapePathFileName = Path.Combine(tmpName, "Countries02.shp");
            var indexPathFileName = Path.Combine(tmpName, "Countries02.idx");

            _shapeFile = new ShapeFileFeatureLayer
                             { ReadWriteMode = ShapeFileReadWriteMode.ReadOnly };

            // If Countries02.shp is missing, both _shapeFile and _defaultWorld stay null and no
            // shape-file background is available. A missing index file only means the layer runs
            // without an index.
            if (!File.Exists(shapePathFileName))
            {
                _shapeFile = null;
                return;
            }

            _shapeFile.ShapePathFileName = shapePathFileName;
            if (File.Exists(indexPathFileName))
            {
                _shapeFile.IndexPathFileName = indexPathFileName;
                _shapeFile.RequireIndex = true;
            }
            else
            {
                _shapeFile.IndexPathFileName = "";
                _shapeFile.RequireIndex = false;
            }

            // The in-memory layer gets two custom styles, applied from zoom level 1 through 20:
            // first a semi-transparent green fill, then a value style keyed on COLOR_MAP.
            // SelectBackgroundMap toggles the second style by index, so this order must be kept.
            _defaultWorld = new InMemoryFeatureLayer();
            _defaultWorld.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(
                AreaStyles.CreateSimpleAreaStyle(GeoColor.SimpleColors.Transparent, GeoColor.FromArgb(100, GeoColor.SimpleColors.Green)));
            _defaultWorld.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            var valueStyle = new ValueStyle()
            { ColumnName = "COLOR_MAP" };

            // Features whose COLOR_MAP value is "1" to "8" take their fill from this table; other
            // values match no item of this style.
            valueStyle.ValueItems.Add(new ValueItem("1", new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(255, 219, 219, 167)))));
            valueStyle.ValueItems.Add(new ValueItem("2", new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(255, 152, 155, 214)))));
            valueStyle.ValueItems.Add(new ValueItem("3", new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(255, 161, 220, 227)))));
            valueStyle.ValueItems.Add(new ValueItem("4", new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(255, 134, 189, 139)))));
            valueStyle.ValueItems.Add(new ValueItem("5", new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(255, 149, 170, 186)))));
            valueStyle.ValueItems.Add(new ValueItem("6", new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(255, 186, 222, 193)))));
            valueStyle.ValueItems.Add(new ValueItem("7", new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(255, 136, 181, 172)))));
            valueStyle.ValueItems.Add(new ValueItem("8", new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(255, 182, 187, 224)))));
            _defaultWorld.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(valueStyle);
            // Only the in-memory copy is drawn. It stays empty until CoordinateSystemUpdated loads
            // the features from the shape file.
            _backgroundMapOverlay.Layers.Add(_defaultWorld);
        }

        public void Initialize(MapViewPresenter presenter)
        {
            // The presenter is stored first because the Google overlay needs its map view.
            // SelectBackgroundMap runs last because it touches all three layers.
            _presenter = presenter;
            InitializeShapeFileLayer();
            InitializeGoogleLayer();
            InitializeBingLayer();

            // Applies the current type as visible without a refresh. With the default type
            // BackgroundMapNone, this hides every background.
            SelectBackgroundMap(true, false);
        }

        public RectangleShape DefaultMapExtent
        {
            get
            {
                // Falls back to a 10 000 by 10 000 square centred on the origin when the
                // projection is not georeferenced.
                return GetMapProjectionDefaultArea() ?? new RectangleShape(-5000, 5000, 5000, -5000);
            }
        }

        public RectangleShape GetMapProjectionDefaultArea()
        {
            RectangleShape defaultRectArea = null;
            // Reads the projection string on every call, so the result follows the current setup.
            // This needs Initialize to have set the presenter.
            var setupDataAccessor = _presenter.WorkItem.Services.Get<ISetupDataAccessor>();
            string mapProjectionStr = setupDataAccessor.GetMapProjectionString();

            if (LANNOLOR.Projections.MapProjection.IsGeoreferenced(mapProjectionStr))
            {
                double minX, maxX, minY, maxY;
                var prjMap = new LANNOLOR.Projections.MapProjection(mapProjectionStr, true);
                prjMap.GetDefaultArea(out minX, out maxX, out minY, out maxY);
                // RectangleShape takes upper-left then lower-right, hence the order minX, maxY,
                // maxX, minY. For example, X 0..100 and Y 0..50 give (0, 50)-(100, 0).
                defaultRectArea = new RectangleShape(minX, maxY, maxX, minY);
            }

            return defaultRectArea;
        }

        private void SetGoogleMapStyle(RectifiedGoogleMapsOverlay google, GoogleMapStyle style)
        {
            google.GoogleMapsMapType = style;
        }

        private void SetBingMapStyle(BingMapsLayer bingLayer, BingMapsMapType style)
        {
            bingLayer.MapType = style;
        }

        public void SelectBackgroundMap(bool isVisible, bool bRefresh)
        {
            // Any exception raised during the switch or the refresh is swallowed, leaving
            // visibility as far as it had got.
            try
            {
                // Drawing errors are drawn on the overlay instead of being thrown.
                _backgroundMapOverlay.DrawingExceptionMode = DrawingExceptionMode.DrawException;
                switch (_backgroundMapType)
                {
                    case BackgroundMapType.BackgroundMapGoogle:
                        // Google is a separate overlay from _backgroundMapOverlay, so the shared
                        // overlay is hidden and only the Google overlay shows.
                        SetGoogleMapStyle(_gmOverlay, _googleMapStyle);
                        _gmOverlay.IsVisible = isVisible;
                        _bingLayer.IsVisible = false;
                        if (_defaultWorld != null)
                            _defaultWorld.IsVisible = false;
                        _backgroundMapOverlay.IsVisible = false;
                        break;
                    case BackgroundMapType.BackgroundMapBing:
                        // Bing and the shape file both live in the shared overlay, so it is shown
                        // or hidden together with them.
                        SetBingMapStyle(_bingLayer, (BingMapsMapType)4);
                        _gmOverlay.IsVisible = false;
                        _bingLayer.IsVisible = isVisible;
                        if (_defaultWorld != null)
                            _defaultWorld.IsVisible = false;
                        _backgroundMapOverlay.IsVisible = isVisible;
                        break;
                    case BackgroundMapType.BackgroundMapShapeFile:               // shape file
                        // Without the shape file nothing is changed, so whatever was visible
                        // before stays visible.
                        if (_defaultWorld == null)
                            break;
                        // Index 1 is the COLOR_MAP value style added in InitializeShapeFileLayer.
                        // The green fill at index 0 is not touched here.
                        if (_defaultWorld.ZoomLevelSet.ZoomLevel01.CustomStyles.Count >= 2)
                        {
                            _defaultWorld.ZoomLevelSet.ZoomLevel01.CustomStyles[1].IsActive = _shapeFileColorRamp;
                        }
                        _gmOverlay.IsVisible = false;
                        _bingLayer.IsVisible = false;
                        _defaultWorld.IsVisible = isVisible;
                        _backgroundMapOverlay.IsVisible = isVisible;
                        break;
                    case BackgroundMapType.BackgroundMapNone:                   // none
                        _gmOverlay.IsVisible = false;
                        _bingLayer.IsVisible = false;
                        if (_defaultWorld != null)
                            _defaultWorld.IsVisible = false;
                        _backgroundMapOverlay.IsVisible = false;
                        break;
                }

                // Redraws only when asked, so Initialize can set visibility before the map is
                // drawn.
                if (bRefresh)
                {
                    MapToolBase.MapRefresh(_backgroundMapOverlay, _gmOverlay);
                }
            }
            catch (Exception)
            {
            }
        }

        public void AddBackgroundOverlayToMap()
        {
            // The shared overlay is added first, then the separate Google overlay; both must
            // exist, so Initialize has to run before this.
            MapToolBase.Overlays.Add(_backgroundMapOverlay);
            MapToolBase.Overlays.Add(_gmOverlay);
        }

        public void AddGeoGridOverlayToMap()
        {
            MapToolBase.Overlays.Add(_mzGeoGridOverlay);
        }

        public void CoordinateSystemUpdated()
        {
            var setupDataAccessor = _presenter.WorkItem.Services.Get<ISetupDataAccessor>();

            var projection = MapUtils.GetProjection(setupDataAccessor);

            if (projection != null)
            {
                // The Google overlay takes the external string of the projection, the map's own
                // coordinate system.
                _gmOverlay.ProjectionString = projection.ExternalProjectionParametersString;
            }

            if (_shapeFile != null && _defaultWorld != null)
            {
                if (projection != null)
                {
                    // The internal side is set to EPSG 4326, longitude/latitude, so features read
                    // from the shape file are converted from that into the map's projection.
                    projection.InternalProjectionParametersString =
                        Proj4Projection.ConvertProj4ToPrj(Proj4Projection.GetEpsgParametersString(4326));
                }

                _shapeFile.FeatureSource.Projection = projection;
                // open the projection only if it is not already open
                if (projection != null && projection.IsOpen == false)
                {
                    projection.Open();
                }
                // The in-memory copy is rebuilt from scratch each time, so features from the
                // previous projection are dropped. Features are keyed by their Id.
                _defaultWorld.InternalFeatures.Clear();
                _shapeFile.FeatureSource.Open();
                foreach (var feature in _shapeFile.FeatureSource.GetAllFeatures(ReturningColumnsType.AllColumns))
                {
                    _defaultWorld.InternalFeatures.Add(feature.Id, feature);
                }
                // The source is opened only for this copy and closed right after it.
                _shapeFile.FeatureSource.Close();
            }
        }

        /// <summary>
        /// 控制MzGeoGrid的显隐
        /// </summary>
        /// <param name="bShow"></param>
        internal void MapGeoGridVisible(bool bShow)
        {
            _mzGeoGridOverlay.IsVisible = bShow;
        }
    }
}
