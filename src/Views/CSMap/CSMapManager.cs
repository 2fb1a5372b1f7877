/*
 * Keeps the map overlays for thirteen database tables, plus boundary, flooding, link-overview and
 * custom overlays, and decides which are drawn and in what order. The constructor gives each table
 * an overlay holding one SqlFeatureLayerEx, and Initialize must then bind the presenter before
 * members that use it. RestoreDBData loads row totals, the data extent, a display threshold and
 * the in-memory link overview. EvaluateDbLayerDisplayStrategy hides dense table layers for the
 * current view and switches links to the overview. ApplySymbology and ApplyLayerReorder turn
 * project settings into styles, visibility and an overlay order, which ResetOverlaysToMap appends
 * to the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using ThinkGeo.MapSuite;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using LANNOLOR.Welrilio.DataModule.Interface;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.ProjectNodeData;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.SymbologyCommon;
using LANNOLOR.Welrilio.SharedComponents.ThinkGeo;
using System.Windows.Forms;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using System.Windows.Forms.VisualStyles;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using LANNOLOR.MapSuite.UserControls.Symbology.Utility;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using System.Drawing;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;

namespace LANNOLOR.Welrilio.MapView.Views.CSMap
{
    /// <summary>
    /// A class for CSMapManager.
    /// </summary>
    public class CSMapManager
    {

        #region Member Variables

        /// <summary>
        /// Holds the simplified link geometries read from the overview table. It is shown instead
        /// of the link table layer when too many links fall in view.
        /// </summary>
        private readonly InMemoryFeatureLayer _linkOverViewInMemoryLayer;
        /// <summary>
        /// Overlay that carries the in-memory overview layer. Initialize adds the layer to it, and
        /// ResetOverlaysToMap places it directly after the links overlay.
        /// </summary>
        private readonly LayerOverlay _linkOverViewOverlay;

        private readonly BoundaryVisulization _boundaryVisulization;

        private readonly FloodingMapManager _floodingMapManager;

        /// <summary>
        /// Keyed by database table name. Each value is an overlay whose only layer, at index 0, is
        /// the table's SqlFeatureLayerEx, and several methods reach it through Layers[0] without
        /// checking.
        /// </summary>
        private readonly Dictionary<string, LayerOverlay> _csMapDbTableOverlays;

        /// <summary>
        /// Keyed by overlay name: one entry per layer name plus the boundary and flooding entries.
        /// Only the keys are read here, to seed and complete the display order, and the flooding
        /// entry's value is null.
        /// </summary>
        private readonly Dictionary<string, LayerOverlay> _csMapOverlays;

            /// <summary>
            /// Names of overlays in the order ResetOverlaysToMap adds them to the map. An entry can
            /// be a built-in layer name, the boundary or flooding key, or a custom layer name.
            /// </summary>
            private List<string> _overlaysDisplayOrder;


        /// <summary>
        /// Union of all database table extents, scaled up by UpdateWholeDbExtent when asked. It
        /// stays null until some table reports an extent.
        /// </summary>
        private RectangleShape _wholeDbExtent;
        /// <summary>
        /// Database extent extended by the flooding extent, with the custom layers' extent as a
        /// fallback. EvaluateDbLayerDisplayStrategy uses it when the database extent is null.
        /// </summary>
        private RectangleShape _wholeExtent;

    
        /// <summary>
        /// Set only by Initialize. Members that log, query the data source or reach the custom
        /// overlay manager dereference it, so they need Initialize to have run first.
        /// </summary>
        private MapViewPresenter _mapPresenter;
     
        /// <summary>
        /// Runs once, before the class is first used, and fills the shared lookup tables. These
        /// statics are shared by every instance, so Initialize on any instance overwrites the
        /// display names for all of them.
        /// </summary>
        static CSMapManager()
        {
            // Covers the same thirteen tables that the layer-name map points to, with msm_Link and
            // msm_Node at the end.
            CsMapDeleteSelectionTableOrder = new List<string>
            {
                "msm_CatchCon",
                "msm_Catchment",
                "msm_LoadPoint",
                "m_Station",
                "msm_LoadPointConnection",
                "m_StationCon",
                "msm_Weir",
                "msm_Pump",
                "msm_Valve",
                "msm_Orifice",
                "msm_CurbInlet",
                "msm_Link",
                "msm_Node"
            };

            // Display names start as null and are filled by Initialize from the table metadata.
            // The key set must match CsMapLayerNameToDbTableName, because Initialize looks up each
            // key there with the indexer.
            CsMapLayerNameToDisplayName = new Dictionary<string, string>()
            {
                {"NodesLayer", null},
                {"LinksLayer", null},
                {"WeirsLayer", null},
                {"PumpsLayer", null},
                {"ValvesLayer", null},
                {"OrificesLayer", null},
                {"CatchmentsLayer", null},
                {"LoadPointsLayer", null},
                {"StationsLayer", null},
                {"CurbInletLayer", null},
                {"LoadPointsConnLayer", null},
                {"StationsConnLayer", null},
                {"CatchConnsLayer", null},
            };

            // Maps each layer name to its table. The constructor creates one overlay per entry and
            // builds the initial display order by walking this map in reverse.
            CsMapLayerNameToDbTableName = new Dictionary<string, string>()
            {
                {"NodesLayer","msm_Node"},
                {"LoadPointsLayer","msm_LoadPoint"},
                {"StationsLayer","m_Station"},
                {"LinksLayer","msm_Link"},
                {"WeirsLayer","msm_Weir"},
                {"PumpsLayer","msm_Pump"},
                {"ValvesLayer","msm_Valve"},
                {"OrificesLayer","msm_Orifice"},
                {"CurbInletLayer","msm_CurbInlet"},
                {"LoadPointsConnLayer", "msm_LoadPointConnection"},
                {"StationsConnLayer", "m_StationCon"},
                {"CatchConnsLayer", "msm_CatchCon"},
                {"CatchmentsLayer", "msm_Catchment"},
            };

            // Only these four tables get an image line style. The constructor passes the style's
            // Image to the SqlFeatureLayerEx, and every other table gets a null image.
            CsMapDbTableNameToImage = new Dictionary<string, Style>()
            {
                {"msm_Weir", new ImageLineStyle(new GeoPen(GeoColor.StandardColors.SlateGray, 2f)){ Image = Properties.Resources.Weir}},
                {"msm_Pump", new ImageLineStyle(new GeoPen(GeoColor.StandardColors.SlateGray, 2f)){ Image = Properties.Resources.Pump}},
                {"msm_Valve", new ImageLineStyle(new GeoPen(GeoColor.StandardColors.SlateGray, 2f)){ Image = Properties.Resources.Valve}},
                {"msm_Orifice", new ImageLineStyle(new GeoPen(GeoColor.StandardColors.SlateGray, 2f)){ Image = Properties.Resources.Orifice}}
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the node total count.
        /// </summary>
        /// <value>
        /// The node total count.
        /// </value>
        public long NodeTotalCount { get; set; }

        /// <summary>
        /// Gets or sets the link total count.
        /// </summary>
        /// <value>
        /// The link total count.
        /// </value>
        public long LinkTotalCount { get; set; }

        /// <summary>
        /// Gets or sets the whole database extent.
        /// </summary>
        /// <value>
        /// The whole database extent.
        /// </value>
        public RectangleShape WholeDbExtent
        {
            get 
            { 
                if(_wholeDbExtent != null)
                    ThinkGeoUtility.GetValidExtent(_wholeDbExtent);
                return _wholeDbExtent;
            }
            set { _wholeDbExtent = value; }
        }

        /// <summary>
        /// Gets or sets the whole extent.
        /// </summary>
        /// <value>
        /// The whole extent.
        /// </value>
        public RectangleShape WholeExtent
        {
            get { return _wholeExtent; }
            set 
            { 
                _wholeExtent = value;
            }
        }


        /// <summary>
        /// Gets the link over view overlay.
        /// </summary>
        /// <value>
        /// The link over view overlay.
        /// </value>
        public LayerOverlay LinkOverViewOverlay
        {
            get { return _linkOverViewOverlay; }
        }

        /// <summary>
        /// Gets the link over view layer.
        /// </summary>
        /// <value>
        /// The link over view layer.
        /// </value>
        public InMemoryFeatureLayer LinkOverViewLayer
        {
            get { return _linkOverViewInMemoryLayer; }
        }

        /// <summary>
        /// Gets the boundary visulization.
        /// </summary>
        /// <value>
        /// The boundary visulization.
        /// </value>
        public BoundaryVisulization BoundaryVisulization
        {
            get { return _boundaryVisulization; }
        }

        /// <summary>
        /// Gets the flooding map manager.
        /// </summary>
        /// <value>
        /// The flooding map manager.
        /// </value>
        public FloodingMapManager FloodingMapManager
        {
            get { return _floodingMapManager; }
        }

        /// <summary>
        /// Gets the cs map database table overlays.
        /// </summary>
        /// <value>
        /// The cs map database table overlays.
        /// </value>
        public Dictionary<string, LayerOverlay> CsMapDbTableOverlays
        {
            get { return _csMapDbTableOverlays; }
        }

        /// <summary>
        /// Gets or sets the overlays display order.
        /// </summary>
        /// <value>
        /// The display order.
        /// </value>
        public List<string> OverlaysDisplayOrder
        {
            get { return _overlaysDisplayOrder; }
            set { _overlaysDisplayOrder = value; }
        }

        /// <summary>
        /// Gets or sets the central asset LayerName to display name.
        /// </summary>
        /// <value>
        /// The central asset LayerName to display name.
        /// </value>
        internal static Dictionary<string, string> CsMapLayerNameToDisplayName { get; private set; }

        /// <summary>
        /// cs layer prefix to db table name
        /// </summary>
        internal static Dictionary<string, string> CsMapLayerNameToDbTableName { get; private set; }

        /// <summary>
        /// db table to image
        /// </summary>
        internal static Dictionary<string, Style> CsMapDbTableNameToImage { get; private set; }

        /// <summary>
        /// The order of deleting all CS features
        /// </summary>
        internal static List<string> CsMapDeleteSelectionTableOrder { get; private set; }
        #endregion

        #region LifeCycle Management

        /// <summary>
        /// Initializes a new instance of the <see cref="CSMapManager"/> class.
        /// </summary>
        public CSMapManager()
        {
            // Builds one single-layer overlay per table. For example, the WeirsLayer entry yields
            // an overlay keyed msm_Weir whose layer carries the weir image, while NodesLayer
            // yields msm_Node with no image.
            _csMapDbTableOverlays = new Dictionary<string, LayerOverlay>();

            foreach (var item in CsMapLayerNameToDbTableName)
            {
                Image image = null;
                // The type test guards the cast below, so a style in the map that is not an
                // ImageLineStyle leaves image null instead of throwing.
                if (CsMapDbTableNameToImage.ContainsKey(item.Value) &&
                    CsMapDbTableNameToImage[item.Value] is ImageLineStyle)
                {
                      image = ((ImageLineStyle)CsMapDbTableNameToImage[item.Value]).Image;
                }

                var layerOverlay = new LayerOverlay();
                // The layer is told its table name and MUID as its id column. The zoom setting
                // that follows keeps its default styling in force from the first zoom level
                // through level 20.
                var sqlFeatureLayer = new SqlFeatureLayerEx(item.Value, "MUID",image);
                //set the min limit as 20 zoom level 
                sqlFeatureLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
                layerOverlay.Layers.Add(sqlFeatureLayer);
                _csMapDbTableOverlays.Add(item.Value, layerOverlay);
            }

            _floodingMapManager = new FloodingMapManager();

            // The flooding key is registered with a null value only to claim a place in the
            // display order. The flooding manager adds its own overlay when ResetOverlaysToMap
            // reaches that key.
            _csMapOverlays = new Dictionary<string, LayerOverlay>()
            {
                {"Flooding2DOverlays", null}
            };

            _boundaryVisulization = new BoundaryVisulization();
            // The boundary overlay comes from the boundary manager itself and is listed after the
            // flooding key.
            _csMapOverlays.Add("CSBoundaryOverlays", _boundaryVisulization.BoundaryOverlay);

            // The map is copied to a list so it can be indexed from the end.
            var csMapLayerNameToDbTableNameArray = CsMapLayerNameToDbTableName.ToList();

            // Layer names are added in reverse of the map's enumeration order, so the last table
            // entry follows directly after the flooding and boundary keys. Each value is the same
            // overlay instance already stored in _csMapDbTableOverlays, not a new one.
            for (var index = csMapLayerNameToDbTableNameArray.Count - 1; index >= 0; index--)
            {
                _csMapOverlays.Add(csMapLayerNameToDbTableNameArray[index].Key, _csMapDbTableOverlays[csMapLayerNameToDbTableNameArray[index].Value]);
            }

            _overlaysDisplayOrder = new List<string>();
            // The initial display order is simply the key order of _csMapOverlays.
            // ApplyLayerReorder later replaces it.
            foreach (var vaule in _csMapOverlays)
            {
                _overlaysDisplayOrder.Add(vaule.Key);
            }

            // The overview overlay starts empty, and Initialize puts the in-memory layer into it.
            _linkOverViewOverlay = new LayerOverlay();
            _linkOverViewInMemoryLayer = new InMemoryFeatureLayer();
        }
        #endregion

        #region Public

        /// <summary>
        /// Gets the database target layer.
        /// </summary>
        /// <param name="tableName">The name.</param>
        /// <returns></returns>
        public SqlFeatureLayerEx GetDbTargetLayer(string tableName)
        {
            // Returns null for a null or empty name without logging. An unknown table name is
            // logged at verbose level through the presenter, so this needs Initialize to have run.
            // A known name returns the overlay's first layer, which the constructor makes a
            // SqlFeatureLayerEx.
            if(string.IsNullOrEmpty(tableName)) return null;

            if (_csMapDbTableOverlays.ContainsKey(tableName))
                return _csMapDbTableOverlays[tableName].Layers[0] as SqlFeatureLayerEx;
            _mapPresenter.LogService.AddToView(string.Format("Missing paged map layer for database table '{0}'", tableName), TraceEventType.Verbose);
            return null;
        }

        /// <summary>
        /// Gets the database target overlay.
        /// </summary>
        /// <param name="layerName">Name of the layer.</param>
        /// <returns></returns>
        public LayerOverlay GetDbTargetOverlay(string layerName)
        {
            // Takes a layer name such as LinksLayer, not a table name, and resolves it through the
            // table map, so LinksLayer gives the msm_Link overlay. Names outside the layer map,
            // custom layer names included, are logged at verbose level and give null.
            if(string.IsNullOrEmpty(layerName)) return null;

            if (CsMapLayerNameToDbTableName.ContainsKey(layerName))
                return _csMapDbTableOverlays[CsMapLayerNameToDbTableName[layerName]];
            _mapPresenter.LogService.AddToView(string.Format("Missing map layer '{0}'", layerName), TraceEventType.Verbose);
            return null;
        }

        /// <summary>
        /// Initializes the specified presenter.
        /// </summary>
        /// <param name="presenter">The presenter.</param>
        public void Initialize(MapViewPresenter presenter)
        {
            // Binds each table layer to its table object and to the presenter, then sets up the
            // overview layer and the two sub-managers.
            _mapPresenter = presenter;

            foreach (var item in _csMapDbTableOverlays)
            {
                var layer = (SqlFeatureLayerEx)item.Value.Layers[0];
                layer.MuTable = _mapPresenter.DataTables.GetCSTable(item.Key);
                layer.Presenter = _mapPresenter;
            }

            // Keys are copied to an array first, because assigning through the indexer while
            // enumerating the dictionary's own key collection would invalidate that enumerator.
            var keys = CsMapLayerNameToDisplayName.Keys.ToArray();
            foreach (var key in keys)
            {
                // Each layer name goes through the table map to its table object, whose display
                // name replaces the null placeholder.
                CsMapLayerNameToDisplayName[key] = _mapPresenter.DataTables.GetCSTable(CsMapLayerNameToDbTableName[key]).TableDisplayName;
            }

            ((FeatureLayer)_linkOverViewInMemoryLayer).ZoomLevelSet.ZoomLevel01.DefaultLineStyle
                    = LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.Firebrick, 1f, true);

            //set the min limit as 20 zoom level 
            ((FeatureLayer)_linkOverViewInMemoryLayer).ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            // Before joining its overlay, the overview layer gets a firebrick one-pixel line style
            // that applies up to zoom level 20. ApplySymbology can later replace this style for
            // links.
            _linkOverViewOverlay.Layers.Add(_linkOverViewInMemoryLayer);

            // The flooding and boundary managers are initialized last, after the table layers are
            // bound to the presenter.
            _floodingMapManager.Initialize(_mapPresenter);
            _boundaryVisulization.Initialize(_mapPresenter);
        }

        /// <summary>
        /// Fills returnFeatures in place with one feature per geometry in the given table. The list
        /// is cleared first, so a reused list never keeps stale features. Each entry's key becomes
        /// the feature id and its value the well-known binary geometry.
        /// </summary>
        private void _CreateAllFeaturesFromDB(IDataSource dataSource, string tablename, List<Feature> returnFeatures)
        {
            returnFeatures.Clear();
            var geomsDict = dataSource.GetMuidGeometriesWhereAndOrdered(tablename, null, null, true, null);

            foreach (var item in geomsDict) 
            {
                var geoContainer = new GeometryContainer()
                {
                    Name = item.Key,
                    WKB = item.Value
                };
                var feat = _CreateFeature(geoContainer, tablename);
                returnFeatures.Add(feat);
            }
           
        }

        /// <summary>
        /// Builds a feature from the binary geometry, with the container name as its id, and tags
        /// it with the table name. Column values are copied pairwise by index, so ColumnValues
        /// needs at least as many entries as ColumnNames. When ColumnNames is null the count falls
        /// back to 0 and the feature carries geometry only.
        /// </summary>
        private Feature _CreateFeature(GeometryContainer geometryContainer, string tableName)
        {
            var feature = new Feature(geometryContainer.WKB, geometryContainer.Name) {Tag = tableName};

            var numberOfCols = geometryContainer.ColumnNames?.Count ?? 0;
            for (var indY = 0; indY < numberOfCols; indY++)
            {
                feature.ColumnValues.Add(geometryContainer.ColumnNames[indY], geometryContainer.ColumnValues[indY]);
            }
            return feature;
        }

        /// <summary>
        /// Creates the link over view layer.
        /// </summary>
        public void CreateOverViewLayer(bool forceRecreate = false)
        {
            // Regenerates the overview table synchronously, but only when forced or when the table
            // has no rows, so a project that already has overview rows reuses them. The in-memory
            // layer is then reloaded from the table either way.
            if (forceRecreate || (0 == _mapPresenter.DataSource.GetNumberOfRows(_mapPresenter.DataSource.OverviewGeometryTableName)))
            {
                _mapPresenter.DataSource.CreateOverview(5000);
            }

            List<Feature> features = new List<Feature>();

            _CreateAllFeaturesFromDB(_mapPresenter.DataTables.DataSource, _mapPresenter.DataSource.OverviewGeometryTableName, features);

            {
                // Existing overview features are cleared before the new ones are added under their
                // ids. The index is rebuilt only after all adds, so spatial queries see the
                // complete set.
                _linkOverViewInMemoryLayer.InternalFeatures.Clear();
                foreach (var item in features)
                {
                    _linkOverViewInMemoryLayer.InternalFeatures.Add(item.Id, item);
                }
            }
            _linkOverViewInMemoryLayer.BuildIndex();
        }

        /// <summary>
        /// Asyncs the create over view layer.
        /// </summary>
        /// <param name="map">The map.</param>
        public void AsyncCreateOverViewLayer(WinformsMap map)
        {
            // Does the slow work on a background task. It announces progress through the global
            // StatusUpdate event topic and regenerates the overview in the object returned by
            // ReadOnlyClone. After that call, all database work in the task goes through that
            // object, which is closed before the features are returned.
            var task = new Task<List<Feature>>(() =>
            {
                var args = new StatusInfoEventArgs(Properties.Resources.RecreatingOverview, false);
                _mapPresenter.WorkItem.EventTopics["StatusUpdate"].Fire(this, args, null, PublicationScope.Global);
                var newDb = _mapPresenter.DataSource.ReadOnlyClone();
                newDb.CreateOverview(5000);
                args = new StatusInfoEventArgs(Properties.Resources.RecreatingOverviewDone, false);
                _mapPresenter.WorkItem.EventTopics["StatusUpdate"].Fire(this, args, null, PublicationScope.Global);
                List<Feature> features = new List<Feature>();
                _CreateAllFeaturesFromDB(newDb, newDb.OverviewGeometryTableName, features);
                newDb.CloseDatabase();
                return features;
            });
            // Captures the calling thread's synchronization context, so this method must be called
            // on the UI thread. Both continuations below run there, where touching the map and
            // showing a message box is allowed.
            var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
#pragma warning disable 168
            // Runs only if the task completed normally. It swaps the overview features, rebuilds
            // the index and redraws just the overview overlay. A canceled task triggers neither
            // continuation.
            var displayTask = task.ContinueWith((t) =>
            {
                _linkOverViewInMemoryLayer.InternalFeatures.Clear();
                {
                    foreach (var item in task.Result)
                    {
                        _linkOverViewInMemoryLayer.InternalFeatures.Add(item.Id, item);
                    }
                }
                _linkOverViewInMemoryLayer.BuildIndex();
                map.Refresh(LinkOverViewOverlay);
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, uiScheduler);
#pragma warning restore 168

            #pragma warning disable 168
            // Runs only if the task faulted, and shows the message of the first inner exception of
            // the flattened aggregate in a message box.
            var errorTask = task.ContinueWith((t) =>
            {
                string message = task.Exception == null
                    ? String.Format("Map initialization failed.")
                    : String.Format("Map initialization failed. \r\nException:{0}", task.Exception.Flatten().InnerExceptions[0].Message);
                MessageBox.Show(message);
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, uiScheduler);
            #pragma warning restore 168
            // The work starts only after both continuations are attached, so the display and error
            // paths are already in place when it finishes.
            task.Start();
        }

        /// <summary>
        /// Clears the layer internals.
        /// </summary>
        public void ClearLayerInternals()
        {
            // Resets the data source state of each table layer, empties the overview features, and
            // clears the boundary and flooding layers. The overlays, their styles and the display
            // order stay in place. The overview index is not rebuilt here, because
            // CreateOverViewLayer does that when features are loaded again.
            foreach (var overlay in _csMapDbTableOverlays)
            {
                (overlay.Value.Layers[0] as SqlFeatureLayerEx)?.ResetDBSource();
            }
            _linkOverViewInMemoryLayer.InternalFeatures.Clear();
            _boundaryVisulization.ClearLayers();
            _floodingMapManager.ClearLayers();
        }

        /// <summary>
        /// Refreshes the specified current extent.
        /// </summary>
        /// <param name="currentExtent">The current extent.</param>
        public void EvaluateDbLayerDisplayStrategy(RectangleShape currentExtent)
        {
            // Decides visibility from how many nodes and links the current view would draw. The
            // database extent is preferred and the overall extent is the fallback; with neither,
            // the method returns without changing anything, including MapOverviewMode.
            var wholeExtent = WholeDbExtent ?? WholeExtent;

            if (wholeExtent == null)
            {
                return;
            }

            // A view that misses the data entirely takes the else branch, which hides every table
            // layer and the overview.
            if (wholeExtent.Intersects(currentExtent))
            {
                RectangleShape intersectionShape = wholeExtent.GetIntersection(currentExtent);
                // hScale and wScale are the fractions of the data extent's height and width that
                // the view covers. A view showing half of a 100 by 100 extent in each direction
                // gives 0.5 + 0.5 = 1.0, below the 1.5 cut, so counts are taken inside the view
                // only. A view holding the whole extent gives 2.0 and uses whole-table counts.
                double hScale = intersectionShape.Height/wholeExtent.Height;
                double wScale = intersectionShape.Width/wholeExtent.Width;

                long nodeCount = NodeTotalCount;
                long linkCount = LinkTotalCount;
                // ratio is nodes per link, taken from the totals loaded by RestoreDBData; with no
                // links it is 0 and falls to the branch that counts both tables. When the two
                // totals are within about twenty percent of each other, only one table is queried
                // and the other count is estimated from the ratio.
                double ratio = linkCount == 0 ? 0 : (double)nodeCount/linkCount;
                // Example: 1100 nodes and 1000 links give a ratio of 1.1, so only links are
                // counted, and 400 links in view give an estimated 440 nodes.
                if (ratio >= 1 && ratio < 1.2)
                {
                    if (currentExtent.Contains(wholeExtent) || (hScale + wScale >= 1.5))
                    {
                        linkCount = _mapPresenter.DataSource.GetNumberOfRowsEx(_mapPresenter.MapSqlLayerConnection,
                            "msm_Link", null);
                        // The estimate truncates toward zero when cast back to a whole count.
                        nodeCount = (long) (linkCount*ratio);
                    }
                    else
                    {
                        linkCount = _mapPresenter.DataSource.GetNumberOfRowsIntersectingEx(_mapPresenter.MapSqlLayerConnection,
                            "msm_Link", MapUtils.GetRectangle(currentExtent));
                        nodeCount = (long) (linkCount*ratio);
                    }
                }
                else if (ratio < 1 && ratio > 0.8)
                {
                    // Here nodes are fewer than links but more than 0.8 of them. With 900 nodes
                    // and 1000 links the ratio is 0.9, and 450 nodes in view give an estimated 500
                    // links.
                    if (currentExtent.Contains(wholeExtent) || (hScale + wScale >= 1.5))
                    {
                        nodeCount = _mapPresenter.DataSource.GetNumberOfRowsEx(_mapPresenter.MapSqlLayerConnection,
                            "msm_Node", null);
                        linkCount = (long) (nodeCount/ratio);
                    }
                    else
                    {
                        nodeCount = _mapPresenter.DataSource.GetNumberOfRowsIntersectingEx(_mapPresenter.MapSqlLayerConnection,
                            "msm_Node", MapUtils.GetRectangle(currentExtent));
                        linkCount = (long) (nodeCount/ratio);
                    }
                }
                else
                {
                    // Ratios of 1.2 or more, of 0.8 or less, or of 0 need both tables counted.
                    if (currentExtent.Contains(wholeExtent) || (hScale + wScale >= 1.5))
                    {
                        nodeCount = _mapPresenter.DataSource.GetNumberOfRowsEx(_mapPresenter.MapSqlLayerConnection,
                            "msm_Node", null);
                        linkCount = _mapPresenter.DataSource.GetNumberOfRowsEx(_mapPresenter.MapSqlLayerConnection,
                            "msm_Link", null);
                    }
                    else
                    {
                        nodeCount = _mapPresenter.DataSource.GetNumberOfRowsIntersectingEx(_mapPresenter.MapSqlLayerConnection,
                            "msm_Node", MapUtils.GetRectangle(currentExtent));
                        linkCount = _mapPresenter.DataSource.GetNumberOfRowsIntersectingEx(_mapPresenter.MapSqlLayerConnection,
                            "msm_Link", MapUtils.GetRectangle(currentExtent));
                    }
                }
                // scale is how many times larger the view is than its overlap with the data. It is
                // at least 1, because the intersection lies inside the view; a view twice as wide
                // and high as the whole extent gives 2. The levels are checked from the top down
                // and pick the threshold.
                var scale = Math.Min(currentExtent.Height/intersectionShape.Height,
                                               currentExtent.Width/intersectionShape.Width);
                // The threshold stays 100 when scale meets the first level, or when it falls below
                // every level.
                int threshold = 100;
                if (scale >= Settings.Default.MapDataExtentScaleLevel1)
                {
                    threshold = 100;
                }
                else if (scale >= Settings.Default.MapDataExtentScaleLevel2)
                {
                    // The middle levels multiply the presenter's threshold by a fading factor from
                    // the settings. Scale level 2 pairs with fading level 4, down to scale level 5
                    // with fading level 1, and level 6 uses the threshold unscaled.
                    threshold = (int)(_mapPresenter.MapDisplaythreshold*Settings.Default.MapExtentThresholdFadingLevel4);
                }
                else if (scale >= Settings.Default.MapDataExtentScaleLevel3)
                {
                    threshold = (int)(_mapPresenter.MapDisplaythreshold * Settings.Default.MapExtentThresholdFadingLevel3);
                }
                else if (scale >= Settings.Default.MapDataExtentScaleLevel4)
                {
                    threshold = (int)(_mapPresenter.MapDisplaythreshold * Settings.Default.MapExtentThresholdFadingLevel2);
                }
                else if (scale >= Settings.Default.MapDataExtentScaleLevel5)
                {
                    threshold = (int)(_mapPresenter.MapDisplaythreshold * Settings.Default.MapExtentThresholdFadingLevel1);
                }
                else if (scale >= Settings.Default.MapDataExtentScaleLevel6)
                {
                    threshold = _mapPresenter.MapDisplaythreshold;
                }

                // Counts for overlays that are hidden are zeroed, so they cannot push the total
                // over the threshold. This checks overlay visibility, which ApplySymbology sets,
                // while the code below changes the visibility of the layer inside each overlay.
                if (!_csMapDbTableOverlays["msm_Node"].IsVisible)
                {
                    nodeCount = 0;
                }
                if (!_csMapDbTableOverlays["msm_Link"].IsVisible)
                {
                    linkCount = 0;
                }

                // Worked case: with a threshold of 500, 300 nodes plus 300 links gives 600, so
                // nodes are hidden, but links stay because 300 is not above 500.
                if (nodeCount + linkCount > threshold)
                {
                    // The node layer and the msm_LoadPoint, msm_CatchCon and
                    // msm_LoadPointConnection layers are hidden together, and only while the node
                    // layer is still shown.
                    if (_csMapDbTableOverlays["msm_Node"].Layers[0].IsVisible)
                    {
                        _csMapDbTableOverlays["msm_Node"].Layers[0].IsVisible = false;
                        _csMapDbTableOverlays["msm_LoadPoint"].Layers[0].IsVisible = false;
                        _csMapDbTableOverlays["msm_CatchCon"].Layers[0].IsVisible = false;
                        _csMapDbTableOverlays["msm_LoadPointConnection"].Layers[0].IsVisible = false;
                    }

                    // When the links alone exceed the threshold, the link and structure layers are
                    // swapped for the overview. The swap happens only while the link layer is
                    // still visible, so repeating the call in the same state changes nothing.
                    if (linkCount > threshold)
                    {
                        //too many links
                        if (_csMapDbTableOverlays["msm_Link"].Layers[0].IsVisible)
                        {
                            _csMapDbTableOverlays["msm_Link"].Layers[0].IsVisible = false;
                            _linkOverViewInMemoryLayer.IsVisible = true;

                            _csMapDbTableOverlays["msm_Weir"].Layers[0].IsVisible = false;
                            _csMapDbTableOverlays["msm_Pump"].Layers[0].IsVisible = false;
                            _csMapDbTableOverlays["msm_Valve"].Layers[0].IsVisible = false;
                            _csMapDbTableOverlays["msm_Orifice"].Layers[0].IsVisible = false;

                        }
                    }
                    else
                    {
                        // Links within the threshold are shown again together with the four
                        // structure layers, and the overview is hidden.
                        _csMapDbTableOverlays["msm_Link"].Layers[0].IsVisible = true;
                        _linkOverViewInMemoryLayer.IsVisible = false;

                        _csMapDbTableOverlays["msm_Weir"].Layers[0].IsVisible = true;
                        _csMapDbTableOverlays["msm_Pump"].Layers[0].IsVisible = true;
                        _csMapDbTableOverlays["msm_Valve"].Layers[0].IsVisible = true;
                        _csMapDbTableOverlays["msm_Orifice"].Layers[0].IsVisible = true;
                    }
                }
                else
                {
                    // Under the threshold, every table layer is shown, including any hidden
                    // earlier, and the overview is hidden.
                    foreach (var item in _csMapDbTableOverlays)
                    {
                        item.Value.Layers[0].IsVisible = true;
                    }
                    _linkOverViewInMemoryLayer.IsVisible = false;
                }
            }
            else
            {
                //hide all db table layers
                foreach (var item in _csMapDbTableOverlays)
                {
                    item.Value.Layers[0].IsVisible = false;
                }
                _linkOverViewInMemoryLayer.IsVisible = false;
            }

            // After either branch, the presenter's overview flag mirrors the overview layer's
            // final visibility.
            _mapPresenter.MapOverviewMode = _linkOverViewInMemoryLayer.IsVisible;
        }

        /// <summary>
        /// Resets the overlays.
        /// </summary>
        public void ResetOverlaysToMap()
        {
            //reset the overlay order for all existing map?
            foreach (var item in _overlaysDisplayOrder)
            {
                // Walks the display order and appends each overlay to MapToolBase.Overlays, so
                // entries earlier in the order are added first. The boundary and flooding managers
                // add their own overlays.
                if("CSBoundaryOverlays" == item)
                {
                    _boundaryVisulization.AddOverlayToMap();
                }
                else if("Flooding2DOverlays" == item)
                {
                    _floodingMapManager.AddOverlayToMap();
                }
                else
                {
                    // Custom layer names also pass through GetDbTargetOverlay first, which logs a
                    // verbose message for them before the custom manager is asked.
                    var layer = GetDbTargetOverlay(item);
                    if(layer != null)
                    {
                        // The link overview overlay is appended right after the links overlay, so
                        // the two always sit next to each other in the overlay stack.
                        if (item == "LinksLayer")
                        {
                            MapToolBase.Overlays.Add(layer);
                            MapToolBase.Overlays.Add(_linkOverViewOverlay);
                        }
                        else
                        {
                            MapToolBase.Overlays.Add(layer);    
                        } 
                    }//if is custom overlay 
                    else if(_mapPresenter.CustomOverlaysManager.GetTargetOverlay(item) !=null)
                    {
                        _mapPresenter.CustomOverlaysManager.AddOverlayToMap(item);
                    }
                }

            }
        }

        /// <summary>
        /// Grows the database extent to cover extent and ignores null. The first extent object is
        /// stored as is, so later ExpandToInclude calls change that same object.
        /// </summary>
        private void ExtendDbWholeExtent(RectangleShape extent)
        {
            if (extent == null)
            {
                return;
            }

            if (_wholeDbExtent == null)
            {
                _wholeDbExtent = extent;
            }
            else
            {
                _wholeDbExtent.ExpandToInclude(extent);
            }
        }

        /// <summary>
        /// Applies the same rule as ExtendDbWholeExtent to the overall extent.
        /// </summary>
        private void ExtendWholeExtent(RectangleShape extent)
        {
            if (extent == null)
            {
                return;
            }

            if (_wholeExtent == null)
            {
                _wholeExtent = extent;
            }
            else
            {
                _wholeExtent.ExpandToInclude(extent);
            }
        }

            /// <summary>
            /// Updates the whole database extent.
            /// </summary>
            /// <param name="scaleUp">if set to <c>true</c> [scale up].</param>
            /// <returns></returns>
            public RectangleShape UpdateWholeDbExtent(bool scaleUp = true)
        {
            // The extent is reset first, so the result reflects only the current tables. Each
            // table's extent comes from the presenter and null extents are skipped; if every table
            // returns null, the method returns null.
            _wholeDbExtent = null;
            foreach (var tableName in CsMapLayerNameToDbTableName)
            {
                ExtendDbWholeExtent(_mapPresenter.GetTableExtent(tableName.Value));
            }
            if (scaleUp && _wholeDbExtent != null)
            {
                // ScaleUp enlarges the stored field in place, after the union is complete.
                _wholeDbExtent.ScaleUp(10);
            }
            // Returns a new rectangle built from the corners, so callers that change it leave the
            // stored extent alone.
            return _wholeDbExtent == null ? null : new RectangleShape(_wholeDbExtent.UpperLeftPoint, _wholeDbExtent.LowerRightPoint);
        }

        /// <summary>
        /// Updates the whole extent.
        /// </summary>
        /// <returns></returns>
        public RectangleShape UpdateWholeExtent()
        {
            // The previous extent is kept so it can be restored if nothing is found. Passing false
            // leaves _wholeDbExtent as the unscaled union after this call. The returned copy lets
            // the scaling below change _wholeExtent without touching _wholeDbExtent.
            var tempWholeExtent = _wholeExtent;
            _wholeExtent = null;
            _wholeExtent = UpdateWholeDbExtent(false);
            // The flooding extent is merged in. Custom layers are consulted only when neither the
            // tables nor flooding produced an extent.
            ExtendWholeExtent(_floodingMapManager.GetExtent());
            if (_wholeExtent == null)
            {
                _wholeExtent = _mapPresenter.CustomOverlaysManager.GetLayersWholeExtent();
            }
            if (_wholeExtent != null)
            {
                _wholeExtent.ScaleUp(10);
            }

            // Example: an empty database with no flooding or custom layer extent leaves null, so
            // the previous extent is restored and a copy of it is returned, or null if there was
            // none.
            if (_wholeExtent == null)
            {
                _wholeExtent = tempWholeExtent;
                return tempWholeExtent == null
                           ? null
                           : new RectangleShape(tempWholeExtent.UpperLeftPoint, tempWholeExtent.LowerRightPoint);
            }
            else
            {
                //set a copy so that tools can modify this copy on map 
                return new RectangleShape(_wholeExtent.UpperLeftPoint, _wholeExtent.LowerRightPoint);
            }
        }

        /// <summary>
        /// Restores the data from database.
        /// </summary>
        public void RestoreDBData(CancellationTokenSource cancellationTokenSource, ToolStripProgressBar toolStripProgressBar, Label labelMapInit)
        {
            TaskCaneled = false;

            // Meant to run off the UI thread. UI updates are posted with BeginInvoke only when
            // InvokeRequired, so on the UI thread itself the label and progress bar are not
            // touched. The progress bar has three steps: the node count, the link count and the
            // extent.
            var control = (Control)_mapPresenter.View;
            if (control.InvokeRequired)
            {
                control.BeginInvoke((Action)(() =>
                {
                    labelMapInit.Text = "Map initializing ...";
                }));
            }

            if (control.InvokeRequired)
            {
                control.BeginInvoke((Action)(() =>
                {
                    toolStripProgressBar.Minimum = 0;
                    toolStripProgressBar.Maximum = 3;
                    toolStripProgressBar.Step = 1;
                    toolStripProgressBar.Value = 0;
                }));
            }
            NodeTotalCount = _mapPresenter.DataSource.GetNumberOfRows("msm_Node");
            if (control.InvokeRequired)
            {
                control.BeginInvoke((Action)(toolStripProgressBar.PerformStep));
            }
            // Cancellation is checked after each step and reaches the caller as an
            // OperationCanceledException.
            cancellationTokenSource.Token.ThrowIfCancellationRequested();
            
            LinkTotalCount = _mapPresenter.DataSource.GetNumberOfRows("msm_Link");
            if (control.InvokeRequired)
            {
                control.BeginInvoke((Action)(toolStripProgressBar.PerformStep));
            }
            cancellationTokenSource.Token.ThrowIfCancellationRequested();
            
            // Computes the scaled database extent, which EvaluateDbLayerDisplayStrategy later
            // prefers.
            UpdateWholeDbExtent();
            if (control.InvokeRequired)
            {
                control.BeginInvoke((Action)(toolStripProgressBar.PerformStep));
            }
            cancellationTokenSource.Token.ThrowIfCancellationRequested();

            // The threshold is the total row count times MapDisplayThresholdScale, clamped to the
            // allowed range. Example: 6000 nodes and 4000 links with a scale of 0.5 give 5000,
            // which is then raised to the minimum or lowered to the maximum if it falls outside
            // them.
            _mapPresenter.MapDisplaythreshold = (int)NodeTotalCount;
            _mapPresenter.MapDisplaythreshold += (int)LinkTotalCount;
            //adjust scale 
            _mapPresenter.MapDisplaythreshold = (int) (_mapPresenter.MapDisplaythreshold*Settings.Default.MapDisplayThresholdScale);
            if (_mapPresenter.MapDisplaythreshold > Settings.Default.MapDisplayAllowedCountMax)
            {
                _mapPresenter.MapDisplaythreshold = Settings.Default.MapDisplayAllowedCountMax;
            }
            else if (_mapPresenter.MapDisplaythreshold < Settings.Default.MapDisplayAllowedCountMin)
            {
                _mapPresenter.MapDisplaythreshold = Settings.Default.MapDisplayAllowedCountMin;
            }

            // An empty overview table means CreateOverViewLayer below will regenerate it, so the
            // label is changed first.
            if (_mapPresenter.DataSource.GetNumberOfRows(_mapPresenter.DataSource.OverviewGeometryTableName) == 0)
            {
                //first time open a project, it takes sometime to create overview 
                control.BeginInvoke((Action)(() =>
                {
                    labelMapInit.Text = "Overview layer initialization...";
                }));
            }
            // Runs on the calling thread and returns only after the overview layer is loaded.
            CreateOverViewLayer();
        }

            #endregion

            #region Public

            /// <summary>
            /// Determines whether [task cancelled].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [task cancelled]; otherwise, <c>false</c>.
            /// </value>
            public bool TaskCaneled { get; set; }

            /// <summary>
            /// Applies the layer reorder.
            /// </summary>
            /// <param name="layers">The layers.</param>
            public void ApplyLayerReorder(List<KeyValuePair<string, List<string>>> layers)
            {
            // The incoming list is walked from last to first, so its last entry becomes first in
            // the display order and is added to the map first by ResetOverlaysToMap. Entries with
            // empty keys are skipped. Boundary and flooding entries also pass their inner layer
            // lists on to those managers.
            _overlaysDisplayOrder.Clear();
            for (int index = layers.Count - 1; index >= 0; index--)
            {
                var item = layers[index];
                if (string.IsNullOrEmpty(item.Key))
                {
                    continue;
                }

                _overlaysDisplayOrder.Add(item.Key);

                if ("CSBoundaryOverlays" == item.Key)
                {
                    _boundaryVisulization.ReorderLayers(item.Value);
                }
                else if ("Flooding2DOverlays" == item.Key)
                {
                    _floodingMapManager.ReorderLayers(item.Value);
                }
            }

            // Built-in overlay names missing from the input are appended at the end, so none of
            // them drops out of the order. A custom name stays only if the input lists it.
            foreach (var item in _csMapOverlays)
            {
                if (!_overlaysDisplayOrder.Contains(item.Key))
                {
                    _overlaysDisplayOrder.Add(item.Key);
                }
            }
            }

            /// <summary>
            /// Applies the symbology.
            /// </summary>
            /// <param name="csLayerName">Name of the cs layer.</param>
            /// <param name="value"></param>
            public void ApplySymbology(string csLayerName, IProjectData value)
            {
                // Dispatches on the settings' layer category. A value that is not symbology data
                // is ignored.
                var projectData = value as IProjectSymbologyData;
                if (projectData == null) return;

                switch (projectData.LayerCatogary)
                {
                    case LayerCatogary.CSBoundary:
                        {
                            _boundaryVisulization.ApplySymbology(csLayerName, projectData);
                            break;
                        }
                    case LayerCatogary.Flooding2D:
                        {
                            _floodingMapManager.ApplySymbology(csLayerName, projectData);
                            break;
                        }
                    case LayerCatogary.CSDbLayer:
                        {
                            // csLayerName must be a key of the layer map, because the indexer is
                            // used directly. Overlay visibility follows ShowSymbol, and for links
                            // the overview overlay follows it too, so hiding links hides both
                            // renderings.
                            var layer = GetDbTargetLayer(CsMapLayerNameToDbTableName[csLayerName]);
                            if (layer == null) return;

                            var symbologyData = value as ISymbologyBasicOptionScope;
                            if (symbologyData == null) return;
                            CsMapDbTableOverlays[CsMapLayerNameToDbTableName[csLayerName]].IsVisible = symbologyData.ShowSymbol;

                            if (layer.TableName == "msm_Link")
                            {
                                LinkOverViewOverlay.IsVisible = symbologyData.ShowSymbol;
                            }

                            // The value and class-break styles are cleared first, so switching
                            // symbology type does not leave the old one attached. When ShowSymbol
                            // is false they stay cleared, while Style is left as it was.
                            layer.ValueStyle = null;
                            layer.ClassBreakStyle = null;
                            if (symbologyData.ShowSymbol)
                            {
                                var featureStyle = SymbologyHelper.GetDefaultFeatureStyle(projectData, symbologyData.SymbologyType);
                                if (layer.TableName == "msm_Link")
                                {
                                    // The overview takes the same basic style as the links, so its
                                    // lines match the link layer it replaces.
                                    _linkOverViewInMemoryLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = (LineStyle)SymbologyUtility.CreateBasicStyle(featureStyle);
                                }


                                // Style is used only in single-symbol mode. The category modes
                                // rely on ValueStyle or ClassBreakStyle instead.
                                if (symbologyData.SymbologyType == SymbologyOption.SingleSymbol)
                                {
                                    layer.Style = SymbologyUtility.CreateBasicStyle(featureStyle);
                                }
                                else
                                {
                                    layer.Style = null;
                                }

                                var categorySymbologyData = value as ISymbologyCategorySettings;
                                if (categorySymbologyData != null)
                                {
                                    // Only settings whose SymbolType equals the current mode are
                                    // used.
                                    var categorySettings =
                                        categorySymbologyData.SpecifiedSymbols.FindAll(x => x.SymbolType == symbologyData.SymbologyType);
                                    switch (symbologyData.SymbologyType)
                                    {
                                        case SymbologyOption.ClassBreakSymbols:
                                        case SymbologyOption.RangeSymbols:
                                            {
                                                var breakStyle = new AmlSymbClassBreakStyle()
                                                {
                                                    ColumnName = categorySymbologyData.SymbolField
                                                };
                                                foreach (var setting in categorySettings)
                                                {
                                                    var settingFeature = setting.SymbolFeature;
                                                    if (settingFeature != null)
                                                    {
                                                        // A setting whose feature type is not point,
                                                        // polyline or polygon adds no break.
                                                        switch (settingFeature.FeatureType)
                                                        {
                                                            case FeatureType.Point:
                                                                var pStyle =
                                                                SymbologyUtility.CreatePointStyle(settingFeature as ISymbologyPointFeatureStyle);
                                                                breakStyle.ClassBreaks.Add(new ClassBreak(
                                                                  setting.IsOthersStyle ? double.MinValue : Convert.ToDouble(setting.Value),
                                                                    pStyle));
                                                                break;
                                                            case FeatureType.Polyline:
                                                                var lStyle =
                                                                SymbologyUtility.CreateLineStyle(settingFeature as ISymbologyPolylineFeatureStyle);
                                                                breakStyle.ClassBreaks.Add(new ClassBreak(
                                                                  setting.IsOthersStyle ? double.MinValue : Convert.ToDouble(setting.Value),
                                                                    lStyle));
                                                                break;
                                                            case FeatureType.Polygon:
                                                                var polyStyle =
                                                                SymbologyUtility.CreatePolygonStyle(settingFeature as ISymbologyPolygonFeatureStyle);
                                                                breakStyle.ClassBreaks.Add(new ClassBreak(
                                                                    setting.IsOthersStyle ? double.MinValue : Convert.ToDouble(setting.Value),
                                                                    polyStyle));
                                                                break;
                                                        }

                                                    }
                                                }
                                                // The symbol field is set both as ColumnName and as
                                                // SymbologyField.
                                                breakStyle.SymbologyField = categorySymbologyData.SymbolField;
                                                layer.ClassBreakStyle = breakStyle;
                                            }
                                            break;
                                        case SymbologyOption.UniqueValueSymbols:
                                            {
                                                // Unique-value mode matches exact values. The others
                                                // setting becomes DefaultStyle instead of a value
                                                // item, and a later others setting replaces an
                                                // earlier one.
                                                var valueStyle = new AmlValueStyle()
                                                {
                                                    ColumnName = categorySymbologyData.SymbolField
                                                };
                                                foreach (var setting in categorySettings)
                                                {
                                                    var settingFeature = setting.SymbolFeature;
                                                    if (settingFeature != null)
                                                    {
                                                        switch (settingFeature.FeatureType)
                                                        {
                                                            case FeatureType.Point:
                                                                var pointStyle =
                                                                SymbologyUtility.CreatePointStyle(settingFeature as ISymbologyPointFeatureStyle);
                                                                if (setting.IsOthersStyle)
                                                                {
                                                                    valueStyle.DefaultStyle = pointStyle;
                                                                }
                                                                else
                                                                {
                                                                    valueStyle.ValueItems.Add(new ValueItem(setting.Value, pointStyle));
                                                                }
                                                                break;
                                                            case FeatureType.Polyline:
                                                                var lineStyle =
                                                                SymbologyUtility.CreateLineStyle(settingFeature as ISymbologyPolylineFeatureStyle);
                                                                if (setting.IsOthersStyle)
                                                                {
                                                                    valueStyle.DefaultStyle = lineStyle;
                                                                }
                                                                else
                                                                {
                                                                    valueStyle.ValueItems.Add(new ValueItem(setting.Value, lineStyle));
                                                                }
                                                                break;
                                                            case FeatureType.Polygon:
                                                                var polygonStyle =
                                                                SymbologyUtility.CreatePolygonStyle(settingFeature as ISymbologyPolygonFeatureStyle);
                                                                if (setting.IsOthersStyle)
                                                                {
                                                                    valueStyle.DefaultStyle = polygonStyle;
                                                                }
                                                                else
                                                                {
                                                                    valueStyle.ValueItems.Add(new ValueItem(setting.Value, polygonStyle));
                                                                }
                                                                break;
                                                        }
                                                    }
                                                }
                                                valueStyle.SymbologyField = categorySymbologyData.SymbolField;
                                                layer.ValueStyle = valueStyle;
                                            }
                                            break;
                                    }
                                }
                            }

                            // Labels are handled whatever ShowSymbol is. When the settings carry
                            // no label interface, the current text style is kept.
                            var labelSettings = value as ISymbologyLabel;
                            if (labelSettings != null)
                            {
                                if (labelSettings.LabelVisible)
                                {
                                    var textStyle = SymbologyUtility.CreateTextStyle(labelSettings);
                                    // A visible label uses the LabelFieldColumn column, with
                                    // LabelField naming the source field, and is drawn 10 pixels
                                    // off vertically.
                                    layer.TextStyle = new AmlTextStyle(
                                        "LabelFieldColumn",
                                        textStyle.Font,
                                        textStyle.TextSolidBrush)
                                    {
                                        YOffsetInPixel = 10f,
                                        LabelField = labelSettings.LabelField
                                    };
                                }
                                else
                                {
                                    layer.TextStyle = null;
                                }
                            }

                            break;
                        }
                    case LayerCatogary.CSLiveFeeds:
                    case LayerCatogary.CSShapFile:
                    case LayerCatogary.CSImageTile:
                    case LayerCatogary.MapInfoFile:
                    case LayerCatogary.mzChartRasterLayer:
                    case LayerCatogary.thinkgeoColorRasterLayer:
                        {
                            // Custom layers are created the first time they are seen and restyled
                            // afterwards, with visibility taken from the settings.
                            var overlay = _mapPresenter.CustomOverlaysManager.GetTargetOverlay(csLayerName);
                            if (overlay == null)
                            {
                                AddCustomLayer(csLayerName, projectData, projectData.Visible);
                            }
                            else
                            {
                                ApplyCustomLayerSymbology(csLayerName, projectData, projectData.Visible);
                            }
                            break;
                        }
                    case LayerCatogary.TileImage:
                        {
                            // Background tiles are passed to the presenter with the raw settings
                            // value.
                            _mapPresenter.ApplyBackgroundMap(value);
                            break;
                        }
                }
            }

            #region custom layers

            /// <summary>
            /// Passes the call straight through to the custom overlay manager.
            /// </summary>
            private void ApplyCustomLayerSymbology(string csLayerName, IProjectSymbologyData symbologyData,
           bool isVisible)
            {
                _mapPresenter.CustomOverlaysManager.ApplyLayerSymbology(csLayerName, symbologyData, isVisible);
            }

            /// <summary>
            /// Only when the manager accepts the layer is its name put first in the display order.
            /// ResetOverlaysToMap then adds it before every other overlay. The selection tool is
            /// told about it if it is registered as a MapToolSelectionLayers.
            /// </summary>
            private void AddCustomLayer(string layerName, IProjectSymbologyData layerSetting, bool isVisible)
            {
                if (_mapPresenter.CustomOverlaysManager.AddCustomLayer(layerName, layerSetting, isVisible))
                {
                    _overlaysDisplayOrder.Insert(0, layerName);
                    var tool =
                      _mapPresenter.MapToolManager.ToolsCollection[MapToolType.DbTargetSelectionLayer] as
                      MapToolSelectionLayers;
                    tool?.SelectionLayersAdded(layerName);
                }
            }

            /// <summary>
            /// Removes the custom layer.
            /// </summary>
            /// <param name="layerName">Name of the layer.</param>
            public void RemoveCustomLayer(string layerName)
            {
                // Nothing happens unless the name is in the display order. Otherwise the manager
                // drops the overlay and the selection tool is told.
                if (_overlaysDisplayOrder.Remove(layerName))
                {
                    _mapPresenter.CustomOverlaysManager.RemoveCustomLayer(layerName);
                    var tool =
                        _mapPresenter.MapToolManager.ToolsCollection[MapToolType.DbTargetSelectionLayer] as
                        MapToolSelectionLayers;
                    tool?.SelectionLayersRemoved(layerName);
                }
            }

            /// <summary>
            /// Clears the custom layers.
            /// </summary>
            public void ClearCustomLayers()
            {
                // Each custom overlay name is removed from the display order and reported to the
                // selection tool during enumeration. The manager's collection is cleared only
                // after the loop, so the enumeration is not disturbed.
                foreach (var item in _mapPresenter.CustomOverlaysManager.CustomOverlays)
                {
                    _overlaysDisplayOrder.Remove(item.Key);
                    (_mapPresenter.MapToolManager.ToolsCollection[MapToolType.DbTargetSelectionLayer] as MapToolSelectionLayers)?.SelectionLayersRemoved(item.Key);
                }
                _mapPresenter.CustomOverlaysManager.ClearCustomOverlays();
            }

        #endregion

        /// <summary>
        /// Gets the target layer extent.
        /// </summary>
        /// <param name="layerName">Name of the layer.</param>
        /// <returns></returns>
        public RectangleShape GetTargetLayerExtent(string layerName)
        {
            RectangleShape extent;

            // Resolves the name through four sources in turn: database layer, boundary layer,
            // custom LayerOverlay, then the manager's other extent lookup. On the way,
            // GetDbTargetOverlay logs every name that is not a database layer at verbose level.
            var dbOverlay = GetDbTargetOverlay(layerName);

            if (dbOverlay == null)
            {
                //boundary?
                var inMemoryLayer = _boundaryVisulization.GetTargetLayer(layerName);

                if (inMemoryLayer == null)
                {
                    var layerOverlay = _mapPresenter.CustomOverlaysManager.GetTargetOverlay(layerName) as LayerOverlay;
                    if (layerOverlay == null)
                    {
                        extent= _mapPresenter.CustomOverlaysManager.GetMzLayerExtent(layerName);
                    }
                    else
                    {
                        // A closed layer is opened first because GetBoundingBox needs an open
                        // layer, and it is left open afterwards.
                        if (!layerOverlay.Layers[0].IsOpen)
                        {
                            layerOverlay.Layers[0].Open();
                        }
                        extent = layerOverlay.Layers[0].GetBoundingBox();
                    }
                }
                else
                {
                    // The boundary layer follows the same open-then-measure rule.
                    if (!inMemoryLayer.IsOpen)
                    {
                        inMemoryLayer.Open();
                    }
                    extent = inMemoryLayer.GetBoundingBox();
                }
            }
            else
            {
                // Database layers report their table's extent from the presenter instead of a
                // bounding box computed from the layer.
                extent = _mapPresenter.GetTableExtent(((SqlFeatureLayerEx)dbOverlay.Layers[0]).MuTable.TableName);
            }
            return extent;
        }

        #endregion

    }
}
