/*
 * Builds and tracks map overlays for user-added background layers: shape or OGR feature files
 * copied into in-memory feature layers, georeferenced images, GDAL color rasters and elevation
 * grids drawn through the shared chart BackgroundMapManager.Mcw. AddCustomLayer creates the layer
 * for a setting's LayerCatogary and stores its overlay by name in _customOverlays. Elevation grids
 * are also kept in _mzLayers, and their ElevationRaster in _rasterData, under that same name. An
 * overlay reaches the map only when AddOverlayToMap copies it into MapToolBase.Overlays.
 * ApplyLayerSymbology and RefreshPalatteClassifyValue restyle stored layers later, while
 * RemoveCustomLayer and ClearCustomOverlays undo the registrations; Initialize must run before
 * shape files or world-file projections are read, since those reach services through the
 * presenter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using LANNOLOR.Welrilio.DbEditorCommon;
using LANNOLOR.Welrilio.Flooding.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.Navigator.Interface.Services;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Generic.MikeZero.MzChart;
using LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using LANNOLOR.MapSuite.UserControls.Symbology.Utility;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.MHydro.CatchmentDelineation.Data;
using LANNOLOR.MHydro.CatchmentDelineation.Util;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapBackground
{
    /// <summary>
    /// Overlay Manager Class. 
    /// It handles the display of custom feature, image and raster overlays.
    /// Overlays are added to it's internal Overlays and the Overlay where the map should apply these overlays.
    /// </summary>
    public class CustomOverlaysManager
    {
        /// <summary>
        /// Tolerance for floating point comparison
        /// </summary>
        public const double FLOAT_THRESHOLD = 0.00001;

        #region private fields

        /// <summary>
        /// Keyed by layer name. Each value is either a LayerOverlay holding at most one layer,
        /// built by AddCustomLayer, or a MzChartThinkgeoOverlay for an elevation grid.
        /// </summary>
        private readonly Dictionary<string, Overlay> _customOverlays;
        /// <summary>
        /// Holds only the elevation grid layers registered with BackgroundMapManager.Mcw. Every key
        /// here is also a key of _customOverlays, and other methods use membership here to tell
        /// chart overlays apart from LayerOverlay ones before casting.
        /// </summary>
        private Dictionary<string, MzLayerBase> _mzLayers;
        /// <summary>
        /// Uses the same keys as _mzLayers and holds the grid values read from file, so elevation
        /// data stays available by layer name after the layer is drawn.
        /// </summary>
        private Dictionary<string, ElevationRaster> _rasterData;

        /// <summary>
        /// Null until Initialize is called. Shape file creation, world-file projection conversion
        /// and MapProjectionString all read services through it.
        /// </summary>
        private MapViewPresenter _mapPresenter;

        #endregion

        #region private Members

        /// <summary>
        /// Queries the setup service through the presenter on every access rather than caching, so
        /// it always reflects the current map projection.
        /// </summary>
        private string MapProjectionString
        {
            get
            {
                var ss = _mapPresenter.WorkItem.Services.Get<ISetupDataAccessor>();
                return ss.GetMapProjectionString();
            }
        }

        #endregion Properties

        #region public Members

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by callers alter what this
        /// manager tracks and what the other methods find.
        /// </summary>
        public Dictionary<string, Overlay> CustomOverlays { get { return _customOverlays; } }

        /// <summary>
        /// Get all the names of raster layers which has the elevation data which can be read by ElevationRaster.
        /// </summary>
        /// <returns></returns>
        public string[] GetRasterLayerNames()
        {
            // Lists only grids whose creation in _CreateMzChartLayer produced an ElevationRaster;
            // shape, image and color raster layers never appear here.
            return _rasterData.Keys.ToArray();
        }

        /// <summary>
        /// Get the ElevationRaster which has the elevation data of the raster layer.
        /// </summary>
        /// <param name="layerName"></param>
        /// <returns></returns>
        public ElevationRaster GetRasterLayerData(string layerName)
        {
            // An unknown name yields null instead of the KeyNotFoundException the indexer would
            // throw.
            if (!_rasterData.ContainsKey(layerName))
            {
                return null;
            }
            return _rasterData[layerName];
        }

        #endregion public Members

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Object"/> class.
        /// </summary>
        public CustomOverlaysManager()
        {
            _customOverlays = new Dictionary<string, Overlay>();

            _mzLayers = new Dictionary<string, MzLayerBase>();

            _rasterData = new Dictionary<string, ElevationRaster>();
        }

        #endregion ctor

        /// <summary>
        /// Get Target Overlay by layerName
        /// </summary>
        /// <param name="layerName">specific layer name</param>
        /// <returns>Overlay</returns>
        public Overlay GetTargetOverlay(string layerName)
        {
            // Returns null for an unknown name; InvisibleCustomLayer calls this and uses the
            // result directly.
            if (!_customOverlays.ContainsKey(layerName))
            {
                return null;
            }
            return _customOverlays[layerName];
        }

        /// <summary>
        /// Get selectable InMemoryFeatureLayer by layerName
        /// </summary>
        /// <param name="layerName">specific layer name</param>
        /// <returns>Overlay</returns>
        public InMemoryFeatureLayer GetSelectablelayer(string layerName)
        {
            // A missing name gives a null overlay, which the following test turns into a null
            // result.
            Overlay layerOverlay = _customOverlays.ContainsKey(layerName) ? _customOverlays[layerName] : null;
            // The _mzLayers test comes before the cast because those names map to
            // MzChartThinkgeoOverlay objects created in AddCustomLayer, not to LayerOverlay. The
            // Layers.Count test covers an image overlay left empty when ApplyLayerSymbology could
            // not rebuild its layer.
            if (layerOverlay != null && !_mzLayers.ContainsKey(layerName) && ((LayerOverlay)layerOverlay).Layers.Count > 0)
            {
                // Image and color raster overlays hold a RasterLayer here, so the as-cast returns
                // null for them and only shape layers come back.
                return ((LayerOverlay)layerOverlay).Layers[0] as InMemoryFeatureLayer;
            }

            return null;
        }

        /// <summary>
        /// Get the selectable layer names.
        /// </summary>
        /// <returns></returns>
        public string[] GetSelectablelayerNames()
        {
            List<string> result = new List<string>();
            // Walks every stored overlay, skipping chart grids first for the same cast reason as
            // in GetSelectablelayer.
            foreach (var item in _customOverlays)
            {
                if (_mzLayers.ContainsKey(item.Key))
                {
                    continue;
                }
                // Every LayerOverlay created here holds at most one layer, so Layers[0] is the
                // layer when present. Only shape layers are copied into InMemoryFeatureLayer, so
                // only they are selectable.
                if (((LayerOverlay)item.Value).Layers.Count > 0 && ((LayerOverlay)item.Value).Layers[0] is InMemoryFeatureLayer)
                {
                    result.Add(item.Key);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Apply the overlay of the specific overlay name.
        /// </summary>
        /// <param name="overlayName"></param>
        public void AddOverlayToMap(string overlayName)
        {
            // Unknown names are ignored. The overlay is added to the collection reached through
            // the MapToolBase type name, so every map tool sharing it sees the new overlay.
            if (_customOverlays.ContainsKey(overlayName))
            {
                MapToolBase.Overlays.Add(_customOverlays[overlayName]);
            }
        }

        /// <summary>
        /// Initialize CustomOverlaysManager
        /// </summary>
        /// <param name="mapPresenter"></param>
        public void Initialize(MapViewPresenter mapPresenter)
        {
            // Only stores the presenter; no layers are created or loaded here.
            _mapPresenter = mapPresenter;
        }

        /// <summary>
        /// Apply the symbolgy settings to UI
        /// </summary>
        /// <param name="customOverlayName"></param>
        /// <param name="value"></param>
        /// <param name="isVisible"> layer is visible or not</param>
        public void ApplyLayerSymbology(string customOverlayName, IProjectSymbologyData value,bool isVisible=true)
        {
            // A null symbology or a name that was never added leaves every layer unchanged.
            if (value == null)
            {
                return;
            }
            if (!_customOverlays.ContainsKey(customOverlayName))
            {
                return;
            }
            // Each case casts the stored overlay to the type AddCustomLayer created for that
            // category. A mismatched cast returns early without changing visibility.
            switch (value.LayerCatogary)
            {
                case LayerCatogary.ShapeLayer:
                    {
                        LayerOverlay overlay = _customOverlays[customOverlayName] as LayerOverlay;
                        if (overlay == null)
                        {
                            return;
                        }
                        // Layers[0] is the InMemoryFeatureLayer from _CreateShapeFileLayer. If the
                        // source file no longer exists, the current styles and visibility are
                        // kept.
                        FeatureLayer shapeLayer = overlay.Layers[0] as FeatureLayer;
                        var symbol = value as IFeatureFileLayerSymbology;
                        if (shapeLayer == null || symbol == null || !File.Exists(symbol.FileName))
                        {
                            return;
                        }

                        // Clearing first keeps repeated calls from stacking styles. The three
                        // styles match the ones set at creation, so polygons, lines and points all
                        // render.
                        shapeLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Clear();
                        shapeLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(SymbologyUtility.CreateBasicStyle(symbol.PolygonSymbology));
                        shapeLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(SymbologyUtility.CreateBasicStyle(symbol.PolylineSymbology));
                        shapeLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(SymbologyUtility.CreateBasicStyle(symbol.PointSymbology));
                        // Stretches the zoom level 1 styles through level 20, so one style set
                        // covers every zoom level up to 20.
                        shapeLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
                        overlay.IsVisible = isVisible;
                        break;
                    }
                case LayerCatogary.mzChartRasterLayer:
                    {
                        MzChartThinkgeoOverlay overlay = _customOverlays[customOverlayName] as MzChartThinkgeoOverlay;
                        if (overlay == null)
                        {
                            return;
                        }

                        // Guards against a chart overlay whose grid was never registered, since
                        // the _mzLayers indexer below would throw for it.
                        if (!_mzLayers.ContainsKey(customOverlayName))
                        {
                            return;
                        }

                        // Visibility is applied before the palette test, so a palette with no
                        // colors still shows or hides the layer but keeps its old palette and
                        // transparency.
                        overlay.IsVisible = isVisible;

                        ISymbologyPalette paletted = value as ISymbologyPalette;
                        if (paletted.Palette.ColorCount==0)
                        {
                            return;
                        }
                        MzLayerBase mzLayerBase = _mzLayers[customOverlayName];
                        var layer = mzLayerBase as OrthoRotatedGridLayer;
                        if (layer != null)
                        {
                            // The layer may adjust the palette it receives, so the palette it ends
                            // up using is written back into the symbology to keep the settings
                            // matching what is drawn.
                            layer.SwapCurrentPalette(paletted.Palette);
                            paletted.Palette = layer.GetCurrentPalette();
                        }
                        // The transparency is taken from the same palette settings and applied to
                        // the whole overlay, not to the grid layer.
                        overlay.Transparency = paletted.Transparency;
                        break;
                    }
                case LayerCatogary.thinkgeoColorRasterLayer:
                    {
                        LayerOverlay overlay = _customOverlays[customOverlayName] as LayerOverlay;
                        if (overlay == null)
                        {
                            return;
                        }
                        // Layers[0] is the RasterLayer from _CreateRasterLayer. A missing file
                        // leaves the current colors untouched.
                        RasterLayer rasterLayer = overlay.Layers[0] as RasterLayer;
                        var symbol = value as IThinkGeoRasterProps;
                        if (rasterLayer == null || symbol == null || !File.Exists(symbol.FileName))
                        {
                            return;
                        }
                        // These color translations and the transparency use the same formulas as
                        // _CreateRasterLayer, so reapplying unchanged settings leaves the layer as
                        // it was created.
                        rasterLayer.RedTranslation = (float)symbol.R;
                        rasterLayer.GreenTranslation = (float)symbol.G;
                        rasterLayer.BlueTranslation = (float)symbol.B;
                        rasterLayer.Transparency = 255.0f * (float)(1 - symbol.Transparency / 100);
                        overlay.IsVisible = isVisible;
                        break;
                    }
                case LayerCatogary.ImageLayer:
                    {
                        LayerOverlay overlay = _customOverlays[customOverlayName] as LayerOverlay;
                        if (overlay != null)
                        {
                            // Image bounds can come from the settings or from a world file, so the
                            // layer is rebuilt rather than edited. If rebuilding fails, the
                            // overlay is left with no layers and the visibility flag is still
                            // applied.
                            overlay.Layers.Clear();
                            var rasterLayer = _CreateImageLayer(value);
                            if (rasterLayer != null)
                            {
                                overlay.Layers.Add(rasterLayer);
                            }
                            overlay.IsVisible = isVisible;
                        }
                        break;
                    }
                // Other categories are ignored without error.
                default:
                    break;
            }
        }

        /// <summary>
        /// Invisible the LayerOverlay Custom Layer
        /// </summary>
        /// <param name="customOverlay"></param>
        public void InvisibleCustumLayer(string customOverlay)
        {
            // Unknown names are ignored. The overlay stays registered and can be shown again by
            // setting IsVisible.
            if (_customOverlays.ContainsKey(customOverlay))
            {
                var overlay = _customOverlays[customOverlay];
                overlay.IsVisible = false;
            }
        }

        #region Create Map Layers

        /// <summary>
        /// Create Shape File Layer
        /// </summary>
        /// <param name="layerSetting">IProjectSymbologyData</param>
        /// <returns>ShapeFileFeatureLayer</returns>
        private FeatureLayer _CreateShapeFileLayer(IProjectSymbologyData layerSetting)
        {
            // Only IFeatureFileLayerSymbology settings carry a file name and a feature file type;
            // any other setting gives null, which AddCustomLayer reports as failure.
            IFeatureFileLayerSymbology fileSymbology = layerSetting as IFeatureFileLayerSymbology;
            if (fileSymbology == null)
            {
                return null;
            }

            FeatureLayer featureLayer = null;
            switch (fileSymbology.FeatureFileType)
            {
                case CustomFeatureFileType.ESRIShapFile:
                    {
                        ShapeFileFeatureLayer shapFileServerLayer = new ShapeFileFeatureLayer(fileSymbology.FileName);
                        // Looks for a spatial index next to the file with the same base name, for
                        // example roads.shp paired with roads.idx. It is only required when that
                        // file exists, so a shape file with no index still opens.
                        string shpxFilePath = Path.ChangeExtension(fileSymbology.FileName, ".idx");
                        if (File.Exists(shpxFilePath))
                        {
                            shapFileServerLayer.IndexPathFileName = shpxFilePath;
                            shapFileServerLayer.RequireIndex = true;
                        }
                        else
                        {
                            shapFileServerLayer.IndexPathFileName = "";
                            shapFileServerLayer.RequireIndex = false;
                        }


                        // The projection is resolved from the file settings and the setup service.
                        // When none is found, the feature source keeps its default projection.
                        ISetupDataAccessor ss = _mapPresenter.WorkItem.Services.Get<ISetupDataAccessor>();
                        var projection = MapUtils.GetShapfileProjection(layerSetting as IFeatureFileLayerSymbology, ss);
                        if (projection != null)
                        {
                            shapFileServerLayer.FeatureSource.Projection = projection;
                        }
                        featureLayer = shapFileServerLayer;
                        break;
                    }
                case CustomFeatureFileType.OgrFile:
                    {
                        // OGR sources open with FID as the feature id column.
                        featureLayer = new OgrFeatureLayer(fileSymbology.FileName, "FID");
                        break;
                    }
                default:
                    // Any other file type throws, and AddCustomLayer passes the exception on to
                    // its caller.
                    throw new Exception("Not supported feature class layer type");
            }

            // Every feature and column is copied into memory, so the source file is only needed
            // while this block runs.
            InMemoryFeatureLayer outLayer;
            try
            {
                featureLayer.FeatureSource.Open();
                var features = featureLayer.FeatureSource.GetAllFeatures(ReturningColumnsType.AllColumns);
                outLayer = new InMemoryFeatureLayer(featureLayer.FeatureSource.GetColumns(), features);
            }
            finally
            {
                // Closing in finally releases the source even when reading throws. The exception
                // then leaves this method with no layer created.
                featureLayer.FeatureSource.Close();
            }

            // Builds the in-memory spatial index once after loading, because the features are
            // copied in through the constructor.
            outLayer.BuildIndex();
            // All three geometry styles are added, because one file may hold polygons, lines or
            // points. ApplyLayerSymbology later replaces these same three styles.
            outLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(SymbologyUtility.CreateBasicStyle(fileSymbology.PolygonSymbology));
            outLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(SymbologyUtility.CreateBasicStyle(fileSymbology.PolylineSymbology));
            outLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(SymbologyUtility.CreateBasicStyle(fileSymbology.PointSymbology));
            outLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            return outLayer;
        }

        /// <summary>
        /// Create Image Layer
        /// </summary>
        /// <param name="layerSetting">IProjectSymbologyData</param>
        /// <returns>RasterLayer</returns>
        private RasterLayer _CreateImageLayer(IProjectSymbologyData layerSetting)
        {
            // Stays null when a world file cannot be read. The layer is then created without an
            // explicit extent further down.
            RectangleShape rectangle = null;
            IImageLayerSymbology imageLayerSetting = layerSetting as IImageLayerSymbology;
            // A missing image file gives null, which AddCustomLayer treats as failure and
            // ApplyLayerSymbology treats as an empty overlay.
            if (imageLayerSetting == null || !File.Exists(imageLayerSetting.FileName))
            {
                return null;
            }

            if (!imageLayerSetting.UseWorldFile)
            {
                double tempMinX = imageLayerSetting.LowerLeftX;
                double tempMinY = imageLayerSetting.LowerLeftY;
                double tempMaxX = imageLayerSetting.UpperRightX;
                double tempMaxY = imageLayerSetting.UpperRightY;

                // The manually entered corners must span a positive width and height. For example,
                // lower left (0, 0) and upper right (100, 50) pass, while equal or swapped
                // coordinates give no layer at all.
                if (tempMinX < tempMaxX && tempMinY < tempMaxY)
                {
                    // RectangleShape takes the upper-left then the lower-right corner, so the
                    // maximum Y comes second and the minimum Y last.
                    rectangle = new RectangleShape(tempMinX, tempMaxY, tempMaxX, tempMinY);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // A null world file leaves rectangle null; no error is raised here, because
                // _ReadWorldFile has already shown its own message.
                WorldFile worldFile = _ReadWorldFile(imageLayerSetting.FileName);
                if (worldFile != null)
                {
                    // X0/Y0 are the lower-left corner and X1/Y1 the upper-right corner, reordered
                    // here into upper-left and lower-right for RectangleShape.
                    rectangle = new RectangleShape(worldFile.X0, worldFile.Y1, worldFile.X1, worldFile.Y0);
                }
            }

            if (rectangle != null)
            {
                // Explicit bounds place the image at the given coordinates. Both layers are opened
                // before they are returned, so they can be drawn at once.
                GdiPlusRasterLayer internalRasterLayer = new GdiPlusRasterLayer(imageLayerSetting.FileName, rectangle) { UpperThreshold = Double.MaxValue, LowerThreshold = 0 };
                internalRasterLayer.Open();
                return internalRasterLayer;
            }
            // With no rectangle, the extent is left for the raster layer to work out from the
            // image file itself.
            GdiPlusRasterLayer rasterLayer = new GdiPlusRasterLayer(imageLayerSetting.FileName) { UpperThreshold = Double.MaxValue, LowerThreshold = 0 };
            rasterLayer.Open();
            return rasterLayer;
        }

        /// <summary>
        /// Create MzChart Raster Layer
        /// </summary>
        /// <param name="layerName">specific layer name</param>
        /// <param name="layerSetting">IProjectSymbologyData</param>
        /// <returns>true if the layer was created</returns>
        private bool _CreateMzChartLayer(string layerName, IProjectSymbologyData layerSetting)
        {
            // Reports false when no grid could be read, so AddCustomLayer creates no overlay for
            // that name.
            bool result = false;
            switch (layerSetting.LayerCatogary)
            {
                case LayerCatogary.mzChartRasterLayer:
                    bool bNODATA;
                    ElevationRaster ele=null;
                    // Dfs2 and ESRI Grid
                    if (layerSetting is IMzChartRasterSymbology)
                    {
                        // Only IMzChartRasterSymbology settings are read. Any other setting leaves
                        // ele null and the method returns false.
                        var dfs2faceSymbology = layerSetting as IMzChartRasterSymbology;
                        if (!File.Exists(dfs2faceSymbology.FileName))
                        {
                            return false;
                        }
                        if ((layerSetting as IMzChartRasterSymbology).MzChartRasterType == CustomMzChartRasterType.Dfs2File)
                        {
                            // Item numbers below 1 are raised to 1; for example, an ItemNo of 0
                            // reads item 1.
                            ele = Dfs2FileRasterElevationFactory.OpenDfs2File(dfs2faceSymbology.FileName, Math.Max(1, dfs2faceSymbology.ItemNo), out bNODATA);

                        }
                        else if ((layerSetting as IMzChartRasterSymbology).MzChartRasterType == CustomMzChartRasterType.EsriGridFile)
                        {
                            // The unit code is read before the file so it is available for the
                            // conversion below.
                            int fromUnit = dfs2faceSymbology.ZValueUnitEnum; 
                            ele=EsriRasterASCII_DEMFactory.ReadEsriRasterAsciifile(dfs2faceSymbology.FileName, out bNODATA);
                            // The grid values are converted from ZValueUnitEnum to unit code 1000
                            // only when the reader sets bNODATA; otherwise they are kept as read.
                            if(bNODATA)
                            {
                                int toUnit = 1000;
                                EsriRasterASCII_DEMFactory.ConvertRasterUnit(fromUnit, toUnit, ele);
                            }
                        }

                    }
                    if (ele!=null)
                    {
                        // Copies the grid geometry, rotation, lower-left origin, values and delete
                        // value into a chart layer. Its ID is set to the layer name because
                        // _mzLayers is keyed by that ID.
                        OrthoRotatedGridLayer orthoRotatedGridLayer = new OrthoRotatedGridLayer((int)ele.nx, (int)ele.ny, ele.dx, ele.dy, ele.Rotation, ele.LowerLeftCorner.X, ele.LowerLeftCorner.Y, ele.fArrar, ele.DelVal);
                        orthoRotatedGridLayer.ID = layerName;
                        orthoRotatedGridLayer.ShadingType =EnumShadingType.PixelShaded;
                        orthoRotatedGridLayer.IsolineType=EnumIsolineType.NoIso;
                        MzLayerBase raster = orthoRotatedGridLayer;

                        IProjectSymbologyData shapefile =  layerSetting;
                        ISymbologyPalette psp = shapefile as ISymbologyPalette;
                        MzPalette mp = psp.Palette;
                        // An empty palette is replaced by the layer's own default palette,
                        // switched to discrete intervals, so a new grid always has colors to draw
                        // with.
                        if (mp.ColorCount==0)
                        {
                            mp=orthoRotatedGridLayer.GetCurrentPalette();
                            mp.PaletteType=  MzPalette.MzPaletteType.DiscreteInterval;
                        }

                        // The palette the layer ends up with is written back into the settings, so
                        // the stored symbology holds the palette actually in use.
                        orthoRotatedGridLayer.SwapCurrentPalette(mp); 
                        psp.Palette = orthoRotatedGridLayer.GetCurrentPalette();

                        // The grid is drawn by the shared chart, so it is registered there as well
                        // as in both dictionaries under the same name. Dictionary.Add throws if
                        // the name is already present, so a name must be removed before it is
                        // added again.
                        BackgroundMapManager.Mcw.AddLayer(raster);
                        _mzLayers.Add(raster.ID, raster);
                        _rasterData.Add(layerName,ele);
                        result = true;
                    }
                    
                    break;
                default:
                    // Only the chart raster category is handled. AddCustomLayer calls this method
                    // just for that category.
                    throw new Exception("Invalid raster layer format.");
            }
            return result;
        }

        /// <summary>
        /// Builds a GDAL raster layer for color rasters and applies the color translation and
        /// transparency from the settings. Only an empty file name is checked here, not whether the
        /// file exists.
        /// </summary>
        private RasterLayer _CreateRasterLayer(IProjectSymbologyData layerSetting)
        {
            IThinkGeoRasterProps thinkGeoRasterProps = layerSetting as IThinkGeoRasterProps;
            if (thinkGeoRasterProps == null || string.IsNullOrEmpty(thinkGeoRasterProps.FileName))
            {
                return null;
            }

            RasterLayer rasterLayer;
            // Both supported raster formats open through the same GDAL layer type. Any other type
            // throws to the caller of AddCustomLayer.
            switch (thinkGeoRasterProps.ColorRasterType)
            {
                case CustomThinkGeoRasterType.CommonFormat:
                case CustomThinkGeoRasterType.DteedFormat:
                    rasterLayer = new GdalRasterLayer(thinkGeoRasterProps.FileName);
                    break;
                default:
                    throw new Exception("Invalid raster layer format.");
            }
            // These formulas match the thinkgeoColorRasterLayer case of ApplyLayerSymbology, so
            // later restyling produces the same values.
            rasterLayer.RedTranslation = (float)thinkGeoRasterProps.R;
            rasterLayer.GreenTranslation = (float)thinkGeoRasterProps.G;
            rasterLayer.BlueTranslation = (float)thinkGeoRasterProps.B;
            rasterLayer.Transparency = 255.0f * (float)(1 - thinkGeoRasterProps.Transparency / 100);
            rasterLayer.Open();
            return rasterLayer;
        }

        #endregion Create Map Layers

        #region public methods

        // if add map layer success return true else return false

        
        /// <summary>
        /// Add map layer to mapdata
        /// </summary>
        /// <param name="overlayName">target OVerlay</param>
        /// <param name="layerSetting">IProjectSymbologyData</param>
        /// <param name="isVisible"> layer is visible or not</param>
        /// <returns>bool</returns>
        public bool AddCustomLayer(string overlayName, IProjectSymbologyData layerSetting, bool isVisible = true)
        {
            // Each case creates the layer first and registers an overlay only if that succeeds, so
            // a failed file leaves no entry behind. The overlay is stored but not shown on the map
            // until AddOverlayToMap is called.
            switch (layerSetting.LayerCatogary)
            {
                case LayerCatogary.ShapeLayer:
                    {
                        FeatureLayer shapFileLayer = _CreateShapeFileLayer(layerSetting);
                        if (shapFileLayer == null)
                        {
                            return false;
                        }
                        LayerOverlay overlay = new LayerOverlay();
                        overlay.Layers.Add(shapFileLayer);

                        // Dictionary.Add throws if overlayName is already registered, so a name
                        // must be removed before it is added again.
                        _customOverlays.Add(overlayName, overlay);
                        overlay.IsVisible = isVisible;
                        break;
                    }
                case LayerCatogary.ImageLayer:
                    {
                        RasterLayer imageLayer = _CreateImageLayer(layerSetting);
                        if (imageLayer == null)
                        {
                            return false;
                        }
                        var overlay = new LayerOverlay();
                        overlay.Layers.Add(imageLayer);
                        _customOverlays.Add(overlayName, overlay);
                        overlay.IsVisible = isVisible;
                        break;
                    }
                case LayerCatogary.mzChartRasterLayer:
                    {
                        // The grid must be registered with the shared chart first, because the
                        // overlay below draws it by matching LayerID to the grid's ID.
                        if (!_CreateMzChartLayer(overlayName,layerSetting))
                        {
                            return false;
                        }
                        var overlay = new MzChartThinkgeoOverlay { MzChart = BackgroundMapManager.Mcw, LayerID = overlayName };

                        _customOverlays.Add(overlayName, overlay); 
                        // The starting transparency is read from the palette settings;
                        // ApplyLayerSymbology reapplies it from the same property.
                        overlay.Transparency = (layerSetting as ISymbologyPalette).Transparency;
                        overlay.IsVisible = isVisible;
                        break;
                    }
                case LayerCatogary.thinkgeoColorRasterLayer:
                    {
                        RasterLayer gdalLayer = _CreateRasterLayer(layerSetting);
                        if (gdalLayer == null)
                        {
                            return false;
                        }
                        var overlay = new LayerOverlay();
                        overlay.Layers.Add(gdalLayer);
                        _customOverlays.Add(overlayName, overlay);
                        overlay.IsVisible = isVisible;
                        break;
                    }
                default:
                    // Unknown categories are reported as failure rather than thrown.
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Remove map layer to mapdata 
        /// </summary>
        /// <param name="layerName">specific layer name</param>
        public void RemoveCustomLayer(string layerName)
        {
            // Removing an unknown name does nothing. The overlay leaves only this manager's
            // dictionary; nothing here removes it from MapToolBase.Overlays.
            _customOverlays.Remove(layerName);
            // Chart grids are also removed from the shared chart and from both grid dictionaries,
            // so the three stay in step.
            if (_mzLayers.ContainsKey(layerName))
            {
                MzLayerBase raster = _mzLayers[layerName];
                BackgroundMapManager.Mcw.RemoveLayer(raster);
                _mzLayers.Remove(layerName);
                _rasterData.Remove(layerName);
            }
        }

        /// <summary>
        /// Invisible SpecificLayer By csLayerName
        /// </summary>
        /// <param name="csLayerName"></param>
        public void InvisibleCustomLayer(string csLayerName)
        {
            // Goes through GetTargetOverlay and uses the result as it is, so the name is expected
            // to be registered.
            var layer = GetTargetOverlay(csLayerName);
            layer.IsVisible = false;
        }

        /// <summary>
        /// clear CustomOverlays
        /// </summary>
        public void ClearCustomOverlays()
        {
            _customOverlays.Clear();
            // Every grid is removed from the shared chart before the dictionaries are cleared, so
            // the chart holds none of this manager's layers afterward.
            foreach (var raster in _mzLayers)
            {
                var layer = raster.Value;
                BackgroundMapManager.Mcw.RemoveLayer(layer);
            }
            _mzLayers.Clear();
            _rasterData.Clear();
        }

        /// <summary>
        /// Get Layers whole Extent.
        /// </summary>
        /// <returns></returns>
        public RectangleShape GetLayersWholeExtent()
        {
            // Stays null when no overlay has an extent, so callers receive null rather than an
            // empty rectangle.
            RectangleShape result = null;
            foreach (var item in _customOverlays)
            {
                // Chart overlays hold no map layer, so their extent comes from the grid geometry
                // through GetMzLayerExtent.
                var mzChartThinkgeoOverlay = item.Value as MzChartThinkgeoOverlay;
                if (mzChartThinkgeoOverlay != null)
                {
                    var rectangle = this.GetMzLayerExtent(item.Key);
                    if (rectangle != null)
                    {
                        if (result == null)
                        {
                            result = rectangle;
                        }
                        else
                        {
                            // The first extent found becomes the result and each later one expands
                            // it. For example, (0,10)-(10,0) joined with (5,20)-(30,5) gives
                            // (0,20)-(30,0).
                            result.ExpandToInclude(rectangle);
                        }
                    }
                }
                else
                {
                    var layerOverlay = item.Value as LayerOverlay;
                    if (layerOverlay != null && layerOverlay.Layers.Count > 0)
                    {
                        var layer = layerOverlay.Layers[0];
                        // An in-memory layer with no features has no extent to add, so it is
                        // skipped.
                        if (layer is InMemoryFeatureLayer && ((InMemoryFeatureLayer)layer).InternalFeatures.Count == 0)
                        {
                            continue;
                        }
                        if (result == null)
                        {
                            // The layer is opened only to read its bounding box and then closed
                            // again.
                            layer.Open();
                            result = layer.GetBoundingBox();
                            layer.Close();
                        }
                        else
                        {
                            layer.Open();
                            result.ExpandToInclude(layer.GetBoundingBox());
                            layer.Close();
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get the boudingbox of the specific mzlayer
        /// </summary>
        /// <param name="layeName"></param>
        /// <returns></returns>
        public RectangleShape GetMzLayerExtent(string layeName)
        {
            if (!_mzLayers.ContainsKey(layeName))
            {
                return null;
            }
            var layer = _mzLayers[layeName];

            // The X0/Y1 upper-left and X1/Y0 lower-right corners of each extent are passed to
            // RectangleShape in upper-left, lower-right order. Only these three layer types are
            // recognised; any other gives null.
            if (layer is OrthoRotatedGridLayer)
            {
                var gridLayer = layer as OrthoRotatedGridLayer;
                return new RectangleShape(gridLayer.Extent.X0, gridLayer.Extent.Y1, gridLayer.Extent.X1, gridLayer.Extent.Y0);
            }
            if (layer is Dfs2FileLayer)
            {
                var dfs2layer = layer as Dfs2FileLayer;
                return new RectangleShape(dfs2layer.Extent.X0, dfs2layer.Extent.Y1, dfs2layer.Extent.X1, dfs2layer.Extent.Y0);
            }
            if (layer is MeshFileLayer)
            {
                var meshfileLayer = layer as MeshFileLayer;
                return new RectangleShape(meshfileLayer.Extent.X0, meshfileLayer.Extent.Y1, meshfileLayer.Extent.X1, meshfileLayer.Extent.Y0);
            }
            return null;
        }


        /// <summary>
        /// Reading worldFile.
        /// </summary>
        /// <param name="filename">Image File Path</param>
        /// <returns></returns>
        private WorldFile _ReadWorldFile(string filename)
        {
            // Read WorldFile
            try
            {
                //Read .w file
                string sExt = Path.GetExtension(filename); //e.g. 1.tiff extension is ".tiff"
                // A file name with no extension cannot have a world file, so it returns null at
                // once.
                if (!string.IsNullOrEmpty(sExt))
                {
                    // The first try appends w to the whole extension; for example, photo.tif leads
                    // to photo.tifw.
                    string worldFile = Path.ChangeExtension(filename, sExt + 'w');
                    // When that file is missing and the extension is three characters long, dot
                    // included, the character at index 2 is dropped before w is added, so a name
                    // ending .ab is tried as .aw.
                    if (!File.Exists(worldFile) && sExt.Length == 3)
                    {
                        //third char is ignored
                        worldFile = Path.ChangeExtension(filename, sExt.Remove(2, 1) + 'w');
                    }
                    if (File.Exists(worldFile))
                    {
                        // The world file is parsed as PFS. Coordinates are reprojected only when
                        // the file names a projection.
                        WorldFile wld = ParseWorldFileByLANNOLOR(worldFile);
                        if (wld != null)
                        {
                            if (!string.IsNullOrEmpty(wld.Projection))
                            {
                                wld = _ConvertProjection(wld);
                            }
                            return wld;
                        }

                        // A world file that exists but cannot be parsed is reported to the user,
                        // and null is returned so the image falls back to loading without explicit
                        // bounds.
                        MessageBox.Show(
                            "Read image world file error: " + filename,
                            "MIKE URBAN", MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any exception is shown and turned into null, so a bad world file never stops the
                // image layer from being created.
                MessageBox.Show(
                    ex.Message,
                    "MIKE URBAN", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// convert projection
        /// </summary>
        /// <param name="worldFile"></param>
        /// <returns></returns>
        private WorldFile _ConvertProjection(WorldFile worldFile)
        {
            // Works on a copy, so the parsed world file passed in is never altered.
            WorldFile newWorldFile = new WorldFile();
            newWorldFile.Projection = worldFile.Projection;
            newWorldFile.X0 = worldFile.X0;
            newWorldFile.Y0 = worldFile.Y0;
            newWorldFile.X1 = worldFile.X1;
            newWorldFile.Y1 = worldFile.Y1;
            // Local or missing projections on either side leave the coordinates as they are,
            // because there is nothing to convert between.
            if (string.IsNullOrEmpty(worldFile.Projection) || LANNOLOR.Projections.MapProjection.IsLocal(worldFile.Projection))
            {
                return newWorldFile;
            }
            var ss = _mapPresenter.WorkItem.Services.Get<ISetupDataAccessor>();
            if (ss != null)
            {
                string projection = ss.GetMapProjectionString();
                if (string.IsNullOrEmpty(projection) || LANNOLOR.Projections.MapProjection.IsLocal(projection))
                {
                    return newWorldFile;
                }
                // Only the two corner points are converted, so the result is still an axis-aligned
                // rectangle built from the converted corners.
                var prjPro = new LANNOLOR.MapSuite.Core.PrjProjection(projection, newWorldFile.Projection);
                prjPro.Open();
                var point0 = new PointShape(newWorldFile.X0, newWorldFile.Y0);
                point0 = prjPro.ConvertToInternalProjection(point0) as PointShape;

                var point1 = new PointShape(newWorldFile.X1, newWorldFile.Y1);
                point1 = prjPro.ConvertToInternalProjection(point1) as PointShape;
                newWorldFile.X0 = point0.X;
                newWorldFile.Y0 = point0.Y;
                newWorldFile.X1 = point1.X;
                newWorldFile.Y1 = point1.Y;
            }
            return newWorldFile;
        }

        /// <summary>
        /// Parse PFS-format .w Files
        /// </summary>
        /// <param name="worldFile">worldFEile full path</param>
        public static WorldFile ParseWorldFileByLANNOLOR(string worldFile)
        {
            // Tracks the loaded file handle so finally can close it on every path.
            IntPtr pfsFile = IntPtr.Zero;
            try
            {
                // The parser walks a fixed path: the named target, then its World_Coordinates
                // section, then the keywords x0, y0, x1 and y1. The first parameter of each is
                // read as a double.
                pfsFile = PFS.PFSDllWrapper.pfsLoadFile(worldFile, true);
                if (pfsFile == IntPtr.Zero)
                {
                    // Each missing piece throws a bare exception. The catch below turns it into a
                    // null result, so callers see null for any malformed file.
                    throw new Exception();
                }
                IntPtr pfsTarget = PFS.PFSDllWrapper.pfsTargetByNameNum(pfsFile, "MIKE_0_Graphical_Images", 1);
                if (pfsTarget == IntPtr.Zero)
                {
                    throw new Exception();
                }
                pfsTarget = PFS.PFSDllWrapper.pfsSectionByNameNum(pfsTarget, "World_Coordinates", 1);
                if (pfsTarget == IntPtr.Zero)
                {
                    throw new Exception();
                }
                WorldFile resultWorldFile = new WorldFile();
                IntPtr pfsKeyWord = PFS.PFSDllWrapper.pfsKeywordByNameNum(pfsTarget, "x0", 1);
                if (pfsKeyWord == IntPtr.Zero)
                {
                    throw new Exception();
                }
                IntPtr pfsParam = PFS.PFSDllWrapper.pfsParamByNum(pfsKeyWord, 1);
                if (pfsParam == IntPtr.Zero)
                {
                    throw new Exception();
                }

                resultWorldFile.X0 = PFS.PFSDllWrapper.pfsGetDouble(pfsParam);
                pfsKeyWord = PFS.PFSDllWrapper.pfsKeywordByNameNum(pfsTarget, "y0", 1);
                if (pfsKeyWord == IntPtr.Zero)
                {
                    throw new Exception();
                }
                pfsParam = PFS.PFSDllWrapper.pfsParamByNum(pfsKeyWord, 1);
                if (pfsParam == IntPtr.Zero)
                {
                    throw new Exception();
                }

                resultWorldFile.Y0 = PFS.PFSDllWrapper.pfsGetDouble(pfsParam);
                pfsKeyWord = PFS.PFSDllWrapper.pfsKeywordByNameNum(pfsTarget, "x1", 1);
                if (pfsKeyWord == IntPtr.Zero)
                {
                    throw new Exception();
                }
                pfsParam = PFS.PFSDllWrapper.pfsParamByNum(pfsKeyWord, 1);
                if (pfsParam == IntPtr.Zero)
                {
                    throw new Exception();
                }

                resultWorldFile.X1 = PFS.PFSDllWrapper.pfsGetDouble(pfsParam);
                pfsKeyWord = PFS.PFSDllWrapper.pfsKeywordByNameNum(pfsTarget, "y1", 1);
                if (pfsKeyWord == IntPtr.Zero)
                {
                    throw new Exception();
                }
                pfsParam = PFS.PFSDllWrapper.pfsParamByNum(pfsKeyWord, 1);
                if (pfsParam == IntPtr.Zero)
                {
                    throw new Exception();
                }

                resultWorldFile.Y1 = PFS.PFSDllWrapper.pfsGetDouble(pfsParam);
                // The projection keyword is optional. When it is absent, Projection stays unset
                // and _ReadWorldFile skips reprojection.
                pfsKeyWord = PFS.PFSDllWrapper.pfsKeywordByNameNum(pfsTarget, "MapProjection", 1);
                if (pfsKeyWord != IntPtr.Zero)
                {
                    pfsParam = PFS.PFSDllWrapper.pfsParamByNum(pfsKeyWord, 1);
                    if (pfsParam == IntPtr.Zero)
                    {
                        throw new Exception();
                    }
                    string projection = PFS.PFSDllWrapper.pfsGetString(pfsParam);
                    resultWorldFile.Projection = projection;
                }
                return resultWorldFile;
            }
            catch
            {
                // The global PFS error is fetched, and its value discarded, before returning null.
                PFS.PFSDllWrapper.pfsGetErrorGlb();
                return null;
            }
            finally
            {
                // The handle is closed only if loading succeeded, whether parsing returned
                // normally or failed.
                if (pfsFile != IntPtr.Zero)
                {
                    PFS.PFSDllWrapper.pfsClose(ref pfsFile);
                }
            }
        }

        /// <summary>
        /// Parse ESRI's .w Files
        /// </summary>
        public static WorldFile ParseWorldFileByEsri(System.Drawing.Image image, string worldFile)
        {
            // Reads an ESRI-style world file of six lines: x pixel size, two rotation terms, y
            // pixel size, then the x and y of the upper-left pixel centre. Fewer than six lines
            // gives null.
            string[] lines = File.ReadAllLines(worldFile);
            if (lines.Length < 6)
            {
                return null;
            }
            double xpSize, rotation1, rotation2, ypSize, minX, maxY;
            try
            {
                // Any value that does not parse, or any failed check below, ends up in the catch
                // and gives null.
                xpSize = double.Parse(lines[0]);
                rotation1 = double.Parse(lines[1]);
                rotation2 = double.Parse(lines[2]);
                ypSize = double.Parse(lines[3]);
                minX = double.Parse(lines[4]);
                maxY = double.Parse(lines[5]);

                // Pixels must be square, with a negative y step: an x size of 2 needs a y size of
                // -2, within FLOAT_THRESHOLD.
                if (!IsSameFloat(xpSize, -ypSize))
                {
                    throw new Exception();
                }

                // Rotated images are not supported; both rotation terms must be zero within
                // FLOAT_THRESHOLD.
                if (!IsSameFloat(rotation1, 0))
                {
                    throw new Exception();
                }

                if (!IsSameFloat(rotation2, 0))
                {
                    throw new Exception();
                }
            }
            catch
            {
                return null;
            }
            WorldFile wd = new WorldFile();
            // Moves from the centre of the first pixel to its outer edge. For example, with a size
            // of 2, minX 100, maxY 500 and a 10x5 image, X0 is 99, Y0 is 500 - 4.5*2 = 491, X1 is
            // 99 + 20 = 119 and Y1 is 491 + 10 = 501.
            wd.X0 = minX - xpSize * 0.5;
            wd.Y0 = maxY - (image.Height - 0.5) * xpSize;
            wd.X1 = wd.X0 + image.Width * xpSize;
            wd.Y1 = wd.Y0 + image.Height * xpSize;
            // A negative pixel size would put X1 before X0, so such files give null rather than an
            // inverted extent.
            if (wd.X1 < wd.X0 || wd.Y1 < wd.Y0)
            {
                return null;
            }
            return wd;
        }

        /// <summary>
        /// Both bounds are strict. For example, 1.000004 and 1 give a difference of 0.000004 and
        /// compare equal, while a difference of exactly 0.00001 does not.
        /// </summary>
        public static bool IsSameFloat(double n1, double n2)
        {
            double n = n1 - n2;

            return n > -FLOAT_THRESHOLD && n < FLOAT_THRESHOLD;
        }

        #endregion public methods

        #region IOverlayRespondingRapidly

        /// <summary>
        /// Gets Map's MzLayer
        /// </summary>
        /// <param name="csLayerName"></param>
        /// <returns></returns>
        public MzLayerBase GetMzLayer(string csLayerName)
        {
            // Returns null for names that are not chart grids, including shape, image and color
            // raster layers.
            if (_mzLayers.ContainsKey(csLayerName))
            {
                return _mzLayers[csLayerName];
            }
            return null;
        }
        /// <summary>
        /// Refresh CustItem's paletteNewItem
        /// </summary>
        /// <param name="csLayerName"></param>
        /// <param name="value"></param>
        public void RefreshPalatteClassifyValue(string csLayerName, IProjectData value)
        {
            // Settings that are not IProjectSymbologyData, and categories other than chart raster,
            // leave everything unchanged.
            IProjectSymbologyData changedItemData = value as IProjectSymbologyData;

            if (changedItemData == null)
            {
                return;
            }

            switch (changedItemData.LayerCatogary)
            {
                case LayerCatogary.mzChartRasterLayer:
                    {
                        MzLayerBase mLayer = GetMzLayer(csLayerName);
                        if (mLayer != null)
                        {
                            var paletted = changedItemData as ISymbologyPalette;
                            var layer = mLayer as OrthoRotatedGridLayer;
                            if (layer != null)
                            {
                                // The new palette is swapped in only so the layer can work out its
                                // classified form. That form is copied back into the settings, and
                                // the old palette is then restored, so the map keeps drawing the
                                // old colors until ApplyLayerSymbology is called.
                                var oldMzPalette = layer.SwapCurrentPalette(paletted.Palette);
                                paletted.Palette = layer.GetCurrentPalette();
                                layer.SwapCurrentPalette(oldMzPalette);
                            }
                        }
                    }

                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
