/*
 * Builds one map overlay per water-distribution database table and keeps them with a separate
 * in-memory pipe overview overlay. It also decides which of these overlays are visible for the
 * current view. The constructor creates each overlay around a single SqlFeatureLayerEx with a
 * default style. Initialize must run next, because most later members dereference the presenter it
 * stores. RestoreDBData then counts junctions and pipes, computes the data extent and the display
 * threshold, and fills the overview layer. EvaluateDbLayerDisplayStrategy uses those counts and
 * extents to switch overlays on and off, and ResetOverlaysToMap adds overlays to the shared tool
 * overlay collection in _overlaysDisplayOrder, which the reorder and custom-layer methods edit.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.MapView;
using LANNOLOR.Welrilio.MapView.Properties;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using Microsoft.Practices.CompositeUI.EventBroker;
using ThinkGeo.MapSuite;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.WDMap
{
    /// <summary>
    /// Class to manage all Water Distribution Map operations.
    /// </summary>
    public class WDMapManager
    {
        /// <summary>
        /// Values start as null placeholders and are filled by Initialize from each table's display
        /// name. Initialize looks every key up in WdMapLayerNameToDbTableName, so each key here
        /// must also exist there.
        /// </summary>
        internal static Dictionary<string, string> WdMapLayerNameToDisplayName { get; private set; }
        /// <summary>
        /// The constructor builds one overlay per entry. Its enumeration order, reversed, becomes
        /// the initial display order.
        /// </summary>
        internal static Dictionary<string, string> WdMapLayerNameToDbTableName { get; private set; }
        internal static Dictionary<string, Style> WdMapDbTableNameToImage { get; private set; }
        /// <summary>
        /// Built by the static constructor, with connection, station and point tables listed before
        /// mw_Pipe and mw_Junction last.
        /// </summary>
        internal static List<string> WdMapDeleteSelectionTableOrder { get; private set; }
        /// <summary>
        /// Holds the overview pipe features. It is refilled by CreateOverViewLayer or
        /// AsyncCreateOverViewLayer and is placed in _pipeOverViewOverlay by Initialize.
        /// </summary>
        readonly InMemoryFeatureLayer _pipeOverViewInMemoryLayer;
        readonly LayerOverlay _pipeOverViewOverlay;
        /// <summary>
        /// Keyed by table name. Each overlay holds exactly one SqlFeatureLayerEx at Layers[0], and
        /// GetDbTargetLayer, Initialize and ClearLayerInternals cast that element directly.
        /// </summary>
        readonly Dictionary<string, LayerOverlay> _wdMapDbTableOverlays;
        /// <summary>
        /// Layername to overlay name used in WD map manager only. 
        /// </summary>
        readonly Dictionary<string, LayerOverlay> _wdMapOverlays;
        /// <summary>
        /// The displaying order of overlays in map(From top to bottom).
        /// </summary>
        List<string> _overlaysDisplayOrder;
        /// <summary>
        /// Union of all table extents built by UpdateWholeDbExtent. It stays null until computed,
        /// or when no table reports an extent.
        /// </summary>
        RectangleShape _wholeDbExtent;
        /// <summary>
        /// Used by EvaluateDbLayerDisplayStrategy only when the database extent is null.
        /// </summary>
        RectangleShape _wholeExtent;
        /// <summary>
        /// Assigned only by Initialize. Any member that reaches the presenter before then throws
        /// NullReferenceException.
        /// </summary>
        MapViewPresenter _mapPresenter;
        
        /// <summary>
        /// Reset to false at the start of RestoreDBData.
        /// </summary>
        public bool TaskCaneled { get; set; }

        /// <summary>
        /// Row count of mw_Junction captured by RestoreDBData. It feeds the junction/pipe ratio in
        /// EvaluateDbLayerDisplayStrategy and the display threshold.
        /// </summary>
        long _junctionTotalCount;

        public long JunctionTotalCount
        {
            get { return _junctionTotalCount; }
            set { _junctionTotalCount = value; }
        }

        /// <summary>
        /// Row count of mw_Pipe captured by RestoreDBData. It is the divisor of the junction/pipe
        /// ratio, which is set to 0 when this count is 0.
        /// </summary>
        long _pipeTotalCount;

        public long PipeTotalCount
        {
            get { return _pipeTotalCount; }
            set { _pipeTotalCount = value; }
        }


        /// <summary>
        /// The constructor looks up the style of every table in WdMapLayerNameToDbTableName, so
        /// each such table needs an entry here or construction throws KeyNotFoundException. Point
        /// tables use circles or image icons, link tables use simple lines, and pump stations use
        /// an area style.
        /// </summary>
        static readonly Dictionary<string, Style> WdMapDbTableNameToDefaultStyle = new Dictionary
            <string, Style>
        {
            {
                "mw_Junction",
                PointStyles.CreateSimplePointStyle(PointSymbolType.Circle, GeoColor.StandardColors.Green,
                    GeoColor.StandardColors.Green, 1, 4)
            },
            {
                "mw_DemAlloc",
                PointStyles.CreateSimplePointStyle(PointSymbolType.Circle, GeoColor.StandardColors.BlueViolet,
                    GeoColor.StandardColors.BlueViolet, 1, 4)
            },
            {
                "m_Station",
                PointStyles.CreateSimplePointStyle(PointSymbolType.Circle, GeoColor.StandardColors.BlueViolet,
                    GeoColor.StandardColors.DarkRed, 1, 4)
            },
            {
                "mw_Pipe",
                LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.Firebrick, 3, true)
            },
            {"mw_Tank", new PointStyle(Resources.Weir.ImageToGeoImage())},
            {"mw_Pump", new PointStyle(Resources.Pump.ImageToGeoImage())},
            {"mw_Valve", new PointStyle(Resources.Valve.ImageToGeoImage())},

            {
                "mw_DemAllocConn",
                LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.Bisque, 1, true)
            },
            {
                "m_StationCon",
                LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.DarkSalmon, 1, true)
            },
            {
                "mw_PumpStationConn",
                LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.HotPink, 1, true)
            },
            {
                "mw_PumpStation", AreaStyles.CreateSimpleAreaStyle(GeoColor.StandardColors.LightBlue, GeoColor.StandardColors.SteelBlue)
            }
        };

        /// <summary>
        /// Runs once, before any instance exists, so the constructor can rely on the name tables
        /// being filled.
        /// </summary>
        static WDMapManager()
        {
            WdMapDeleteSelectionTableOrder = new List<string>
            {
                "mw_PumpStationConn",
                "mw_PumpStation",
                "mw_DemAlloc",
                "m_Station",
                "mw_DemAllocConn",
                "m_StationCon",
                "mw_Tank",
                "mw_Pump",
                "mw_Valve",
                "mw_Pipe",
                "mw_Junction"
            };

            // The keys match WdMapLayerNameToDbTableName. The null values are replaced by table
            // display names in Initialize.
            WdMapLayerNameToDisplayName = new Dictionary<string, string>
            {
                {"WdJunctionsLayer", null},
                {"WdPipesLayer", null},
                {"WdTanksLayer", null},
                {"WdPumpsLayer", null},
                {"WdValvesLayer", null},
                {"WdPumpStationsLayer", null},
                {"WdPumpStationConnsLayer", null},
                {"WdDemAllocsLayer", null},
                {"WdDemAllocConnsLayer", null},
                {"StationsLayer", null},
                {"StationsConnLayer", null}
            };

            // Entry order matters, because the constructor reverses it to seed
            // _overlaysDisplayOrder.
            WdMapLayerNameToDbTableName = new Dictionary<string, string>
            {
                {"WdJunctionsLayer", "mw_Junction"},
                {"WdDemAllocsLayer", "mw_DemAlloc"},
                {"StationsLayer", "m_Station"},
                {"WdPipesLayer", "mw_Pipe"},
                {"WdTanksLayer", "mw_Tank"},
                {"WdPumpsLayer", "mw_Pump"},
                {"WdValvesLayer", "mw_Valve"},
                {"WdDemAllocConnsLayer", "mw_DemAllocConn"},
                {"StationsConnLayer", "m_StationCon"},
                {"WdPumpStationConnsLayer", "mw_PumpStationConn"},
                {"WdPumpStationsLayer", "mw_PumpStation"}
            };
        }

        public RectangleShape WholeDbExtent
        {
            get
            {
                if (_wholeDbExtent != null)
                {
                    // A degenerate extent, such as a single point or a perfectly straight line, is
                    // padded by 0.1 on every side so the ratios in EvaluateDbLayerDisplayStrategy
                    // never divide by a zero width or height. For example, a lone junction at (5,
                    // 7) becomes (4.9, 7.1)-(5.1, 6.9). The padded rectangle replaces the field,
                    // so padding happens only once.
                    if (_wholeDbExtent.Width < 1E-08 || _wholeDbExtent.Height < 1E-08)
                    {
                        var left = _wholeDbExtent.UpperLeftPoint.X;
                        var top = _wholeDbExtent.UpperLeftPoint.Y;
                        var right = _wholeDbExtent.LowerRightPoint.X;
                        var bottom = _wholeDbExtent.LowerRightPoint.Y;
                        _wholeDbExtent = new RectangleShape(left - 0.1, top + 0.1, right + 0.1, bottom - 0.1);
                    }
                }
                // Can be null when no extent has been computed.
                return _wholeDbExtent;
            }
            set { _wholeDbExtent = value; }
        }

        public RectangleShape WholeExtent
        {
            get { return _wholeExtent; }
            set { _wholeExtent = value; }
        }

        public LayerOverlay PipeOverViewOverlay
        {
            get { return _pipeOverViewOverlay; }
        }

        public InMemoryFeatureLayer PipeOverViewLayer
        {
            get { return _pipeOverViewInMemoryLayer; }
        }

        /// <summary>
        /// Returns the live dictionary, so callers that change it change this manager's overlays.
        /// </summary>
        public Dictionary<string, LayerOverlay> WdMapDbTableOverlays
        {
            get { return _wdMapDbTableOverlays; }
        }

        public List<string> OverlaysDisplayOrder
        {
            get { return _overlaysDisplayOrder; }
            set { _overlaysDisplayOrder = value; }
        }

        /// <summary>
        /// Creates the overlays and layers without any presenter or data binding; Initialize
        /// completes the wiring.
        /// </summary>
        public WDMapManager()
        {
            _wdMapDbTableOverlays = new Dictionary<string, LayerOverlay>();

            foreach (KeyValuePair<string, string> item in WdMapLayerNameToDbTableName)
            {
                Image image = null;

                var layerOverlay = new LayerOverlay();
                // Passes the table name, the key column name "MUID" and a null image, and takes
                // the style from the default-style table.
                var sqlFeatureLayer = new SqlFeatureLayerEx(item.Value, "MUID", image)
                {
                    Style =
                        WdMapDbTableNameToDefaultStyle[item.Value]
                };
                // Stretches zoom level 01 up to level 20 so the layer draws across that whole
                // range.
                sqlFeatureLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
                layerOverlay.Layers.Add(sqlFeatureLayer);
                _wdMapDbTableOverlays.Add(item.Value, layerOverlay);
            }

            // Keys are layer names and are inserted in reverse table-map order. Enumerating this
            // dictionary below therefore puts WdPumpStationsLayer first and WdJunctionsLayer last,
            // and both names share their overlay instances with _wdMapDbTableOverlays.
            _wdMapOverlays = new Dictionary<string, LayerOverlay>();
            List<KeyValuePair<string, string>> reversedWdMapLayerNameToDbTableName =
                WdMapLayerNameToDbTableName.ToList();
            for (int i = reversedWdMapLayerNameToDbTableName.Count - 1; i >= 0; i--)
            {
                _wdMapOverlays.Add(reversedWdMapLayerNameToDbTableName[i].Key,
                    _wdMapDbTableOverlays[reversedWdMapLayerNameToDbTableName[i].Value]);
            }
            // The initial order runs from top to bottom and contains only the WD layer names.
            // Custom layers are inserted later by AddCustomLayer.
            _overlaysDisplayOrder = new List<string>();
            foreach (KeyValuePair<string, LayerOverlay> overlay in _wdMapOverlays)
            {
                _overlaysDisplayOrder.Add(overlay.Key);
            }
            // Stays empty until Initialize adds the in-memory layer to it.
            _pipeOverViewOverlay = new LayerOverlay();
            _pipeOverViewInMemoryLayer = new InMemoryFeatureLayer();
        }

        /// <summary>
        /// Looks up by table name. A null or empty name returns null without logging. An unknown
        /// name logs a verbose line through the presenter, so that path needs Initialize to have
        /// run.
        /// </summary>
        public SqlFeatureLayerEx GetDbTargetLayer(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
                return null;
            if (_wdMapDbTableOverlays.ContainsKey(tableName))
            {
                return (SqlFeatureLayerEx)_wdMapDbTableOverlays[tableName].Layers[0];
            }
            _mapPresenter.LogService.AddToView(string.Format("Missing paged map layer for database table '{0}'", tableName), TraceEventType.Verbose);
            return null;
        }

        /// <summary>
        /// Looks up by layer name and translates it through WdMapLayerNameToDbTableName.
        /// ResetOverlaysToMap relies on the null result to fall back to custom overlays, which also
        /// logs a verbose line for every custom layer name it passes in.
        /// </summary>
        public LayerOverlay GetDbTargetOverlay(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return null;
            if (WdMapLayerNameToDbTableName.ContainsKey(layerName))
            {
                return _wdMapDbTableOverlays[WdMapLayerNameToDbTableName[layerName]];
            }
            _mapPresenter.LogService.AddToView(string.Format("Missing map layer '{0}'", layerName), TraceEventType.Verbose);
            return null;
        }

        /// <summary>
        /// Binds each SQL layer to its table and to the presenter, fills the display names, and
        /// sets up the overview layer before attaching it to its overlay.
        /// </summary>
        public void Initialize(MapViewPresenter presenter)
        {
            _mapPresenter = presenter;

            foreach (var overlay in _wdMapDbTableOverlays)
            {
                var layer = (SqlFeatureLayerEx)overlay.Value.Layers[0];
                layer.MuTable = _mapPresenter.DataTables.GetWDTable(overlay.Key);
                layer.Presenter = _mapPresenter;
            }

            // Iterates over a copied key array, because assigning values while enumerating the
            // dictionary's live Keys collection would throw InvalidOperationException.
            foreach (string key in WdMapLayerNameToDisplayName.Keys.ToArray())
            {
                WdMapLayerNameToDisplayName[key] = _mapPresenter.DataTables.GetWDTable(WdMapLayerNameToDbTableName[key]).TableDisplayName;
            }

            // Overview pipes are drawn 1 pixel wide, against 3 pixels for the full mw_Pipe layer
            // style.
            _pipeOverViewInMemoryLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle =
                LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.Firebrick, 1, true);
            _pipeOverViewInMemoryLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            _pipeOverViewOverlay.Layers.Add(_pipeOverViewInMemoryLayer);
        }

        /// <summary>
        /// Replaces the caller's list with one feature per geometry row of tablename, in the order
        /// GetMuidGeometriesWhereAndOrdered returns them. Each row's key becomes the feature id and
        /// its value the WKB geometry.
        /// </summary>
        void _CreateAllFeaturesFromDB(IDataSource dataSource, string tablename, List<Feature> returnFeatures)
        {
            // Clearing first keeps the list limited to this table's rows.
            returnFeatures.Clear();
            var geometries = dataSource.GetMuidGeometriesWhereAndOrdered(
                tablename,
                null);
            foreach (var geometry in geometries)
            {
                // Only the id and the geometry bytes are set on the container.
                var geometryContainer = new GeometryContainer { Name = geometry.Key, WKB = geometry.Value };
                var feature = _CreateFeature(geometryContainer, tablename);
                returnFeatures.Add(feature);
            }
        }

        /// <summary>
        /// Tags each feature with its table name and copies column values pairwise by index.
        /// ColumnValues must therefore have at least as many entries as ColumnNames.
        /// </summary>
        Feature _CreateFeature(GeometryContainer geometryContainer, string tableName)
        {
            var feature = new Feature(geometryContainer.WKB, geometryContainer.Name) { Tag = tableName };
            if (geometryContainer.ColumnNames != null)
            {
                for (var i = 0; i < geometryContainer.ColumnNames.Count; i++)
                {
                    feature.ColumnValues.Add(geometryContainer.ColumnNames[i], geometryContainer.ColumnValues[i]);
                }
            }
            return feature;
        }

        /// <summary>
        /// This should be the final one & onlyone for all overview layer recreating action.
        /// </summary>
        /// <param name="forceRecreate"></param>
        public void CreateOverViewLayer(bool forceRecreate = false)
        {
            // Regenerates the stored overview only when forced, or when the overview table has no
            // rows. Otherwise the existing rows are reused.
            if (forceRecreate || _mapPresenter.DataSource.GetNumberOfRows(_mapPresenter.DataSource.OverviewGeometryTableName, null) == 0)
            {
                _mapPresenter.DataSource.CreateOverview(5000, new[] { "mw_Pipe" });
            }

            var features = new List<Feature>();
            _CreateAllFeaturesFromDB(_mapPresenter.DataTables.DataSource, _mapPresenter.DataSource.OverviewGeometryTableName,
                                     features);

            // The old features are removed before the new set is added, so features from a
            // previous build don't remain.
            _pipeOverViewInMemoryLayer.InternalFeatures.Clear();

            foreach (Feature feature in features)
            {
                _pipeOverViewInMemoryLayer.InternalFeatures.Add(feature.Id, feature);
            }

            // The index is rebuilt after the feature set is replaced so spatial queries see the
            // new features.
            _pipeOverViewInMemoryLayer.BuildIndex();
        }

        /// <summary>
        /// New param "map" is used to invoke the map refresh from UI thread as refresh from background thread will cause error 105.
        /// </summary>
        /// <param name="map"></param>
        public void AsyncCreateOverViewLayer(WinformsMap map)
        {
            // The worker uses a read-only clone of the data source instead of the shared one. It
            // always regenerates the overview, unlike CreateOverViewLayer, and it fires status
            // events before and after. The clone is closed before the features are returned.
            var task = new Task<List<Feature>>(() =>
                {
                    var statusInfoEventArgs = new StatusInfoEventArgs(Resources.RecreatingOverview, false,
                                                                      TraceEventType.Information);
                    _mapPresenter.WorkItem.EventTopics["StatusUpdate"].Fire(this, statusInfoEventArgs, null, PublicationScope.Global);
                    IDataSource syncDataSource = _mapPresenter.DataSource.ReadOnlyClone();
                    syncDataSource.CreateOverview(5000, new[] { "mw_Pipe" });
                    statusInfoEventArgs = new StatusInfoEventArgs(Resources.RecreatingOverviewDone, false,
                                                                  TraceEventType.Information);
                    _mapPresenter.WorkItem.EventTopics["StatusUpdate"].Fire(this, statusInfoEventArgs, null, PublicationScope.Global);
                    var backgounfFeatures = new List<Feature>();

                    _CreateAllFeaturesFromDB(syncDataSource, syncDataSource.OverviewGeometryTableName,
                                             backgounfFeatures);
                    syncDataSource.CloseDatabase();
                    return backgounfFeatures;
                });

            // FromCurrentSynchronizationContext throws InvalidOperationException when the calling
            // thread has no synchronization context. This method must therefore be called on the
            // UI thread, where both continuations then run.
            var mainTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            // Runs only after success. It swaps the overview features, rebuilds the index and
            // refreshes only the overview overlay.
            task.ContinueWith(current =>
            {
                _pipeOverViewInMemoryLayer.InternalFeatures.Clear();

                foreach (Feature feature in task.Result)
                {
                    _pipeOverViewInMemoryLayer.InternalFeatures.Add(feature.Id, feature);
                }

                _pipeOverViewInMemoryLayer.BuildIndex();
                map.Refresh(PipeOverViewOverlay);
            },
                              CancellationToken.None,
                              TaskContinuationOptions.OnlyOnRanToCompletion,
                              mainTaskScheduler);

            // Runs only on failure and shows the message of the first flattened inner exception.
            task.ContinueWith(
                current =>
                {
                    var message = current.Exception == null
                                      ? string.Format("Map initialization failed.")
                                      : string.Format("Map initialization failed. \r\nException:{0}",
                                                      current.Exception.Flatten().InnerExceptions[0].Message);
                    MessageBox.Show(message);
                },
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted,
                mainTaskScheduler);

            // Started only after both continuations are attached.
            task.Start();
        }

        /// <summary>
        /// Resets each SQL layer's data source and empties the overview layer. The overlays and
        /// layers themselves are kept.
        /// </summary>
        public void ClearLayerInternals()
        {
            foreach (var layerOverlay in _wdMapDbTableOverlays)
            {
                ((SqlFeatureLayerEx)layerOverlay.Value.Layers[0]).ResetDBSource();
            }
            _pipeOverViewInMemoryLayer.InternalFeatures.Clear();
        }

        /// <summary>
        /// Better to call this method async
        /// </summary>
        /// <param name="currentExtent"></param>
        public void EvaluateDbLayerDisplayStrategy(RectangleShape currentExtent)
        {
            // Prefers the database extent, including the degenerate-extent padding in its getter.
            // When both extents are null, visibility is left unchanged.
            var allExtent = WholeDbExtent ?? WholeExtent;
            if (allExtent == null)
                return;
            // A view that doesn't touch the data hides every table overlay and the overview.
            if (allExtent.Intersects(currentExtent))
            {
                //Calculate intersection rect first.
                RectangleShape intersection = allExtent.GetIntersection(currentExtent);
                // Each fraction lies between 0 and 1. A sum of at least 1.5 is treated like seeing
                // most of the data, so whole-table counts are used. For example, 0.8 + 0.75 = 1.55
                // takes the whole-table branch.
                double percentageX = intersection.Height / allExtent.Height;
                double percentageY = intersection.Width / allExtent.Width;

                long junctionTotalNumber = _junctionTotalCount;
                long pipeTotalNumber = _pipeTotalCount;
                // The junction/pipe ratio comes from RestoreDBData's counts. In [1, 1.2) only the
                // pipe side is queried and junctions are derived from it. In (0.8, 1) only
                // junctions are queried and pipes are derived. Outside those bands, including a
                // ratio of 0, both are queried. For example, 1100 junctions and 1000 pipes give
                // 1.1, so one query suffices.
                double ratio = pipeTotalNumber == 0 ? 0 : (double)junctionTotalNumber / pipeTotalNumber;

                if (ratio >= 1 && ratio < 1.2)
                {
                    if (currentExtent.Contains(allExtent) || (percentageX + percentageY >= 1.5))
                    {
                        // Counts the whole table through the map layer's SQL connection and
                        // derives junctions by multiplying. For example, 1000 pipes at a ratio of
                        // 1.1 gives 1100.
                        pipeTotalNumber = _mapPresenter.DataSource.GetNumberOfRowsEx(_mapPresenter.MapSqlLayerConnection, "mw_Pipe", null);
                        junctionTotalNumber = (long)(pipeTotalNumber * ratio);
                    }
                    else
                    {
                        // Counts mw_Junction rows that intersect the view rectangle, stores that
                        // as the pipe count, and scales it by the ratio for the junction figure.
                        pipeTotalNumber = _mapPresenter.DataSource.GetNumberOfRowsIntersectingEx(_mapPresenter.MapSqlLayerConnection, "mw_Junction", currentExtent.GetRectangle());
                        junctionTotalNumber = (long)(pipeTotalNumber * ratio);
                    }
                }
                else if (ratio < 1 && ratio > 0.8)
                {
                    if (currentExtent.Contains(allExtent) || (percentageX + percentageY >= 1.5))
                    {
                        junctionTotalNumber = _mapPresenter.DataSource.GetNumberOfRowsEx(_mapPresenter.MapSqlLayerConnection, "mw_Junction", null);
                        // Divides and then truncates to a whole number. For example, 900 junctions
                        // at a ratio of 0.9 gives 1000 pipes.
                        pipeTotalNumber = (long)(junctionTotalNumber / ratio);
                    }
                    else
                    {
                        junctionTotalNumber = _mapPresenter.DataSource.GetNumberOfRowsIntersectingEx(_mapPresenter.MapSqlLayerConnection, "mw_Junction", currentExtent.GetRectangle());
                        pipeTotalNumber = (long)(junctionTotalNumber / ratio);
                    }
                }
                else
                {
                    if (currentExtent.Contains(allExtent) || (percentageX + percentageY >= 1.5))
                    {
                        junctionTotalNumber = _mapPresenter.DataSource.GetNumberOfRowsEx(_mapPresenter.MapSqlLayerConnection, "mw_Junction", null);
                        pipeTotalNumber = _mapPresenter.DataSource.GetNumberOfRowsEx(_mapPresenter.MapSqlLayerConnection, "mw_Pipe", null);
                    }
                    else
                    {
                        // Neither count can be estimated from the other in this band, so both
                        // intersecting counts are queried.
                        junctionTotalNumber = _mapPresenter.DataSource.GetNumberOfRowsIntersectingEx(_mapPresenter.MapSqlLayerConnection, "mw_Junction", currentExtent.GetRectangle());
                        pipeTotalNumber = _mapPresenter.DataSource.GetNumberOfRowsIntersectingEx(_mapPresenter.MapSqlLayerConnection, "mw_Pipe", currentExtent.GetRectangle());
                    }
                }

                // The smaller, across both axes, of how many times the view exceeds its overlap
                // with the data. It is 1 when the view lies inside the data and grows as the view
                // extends past it. For example, a height of 100/20 and a width of 100/50 give
                // min(5, 2) = 2.
                double mapScale = Math.Min(currentExtent.Height / intersection.Height, currentExtent.Width / intersection.Width);
                // Takes the first level, checked in descending order, that mapScale reaches, which
                // assumes the level settings decrease from 1 to 6. At Level1 or above, and below
                // Level6, the threshold stays at 100.
                int displayThreshold = 100;
                if (mapScale >= Settings.Default.MapDataExtentScaleLevel1)
                {
                    displayThreshold = 100;
                }
                else if (mapScale >= Settings.Default.MapDataExtentScaleLevel2)
                {
                    displayThreshold = (int)(_mapPresenter.MapDisplaythreshold * Settings.Default.MapExtentThresholdFadingLevel4);
                }
                else if (mapScale >= Settings.Default.MapDataExtentScaleLevel3)
                {
                    displayThreshold = (int)(_mapPresenter.MapDisplaythreshold * Settings.Default.MapExtentThresholdFadingLevel3);
                }
                else if (mapScale >= Settings.Default.MapDataExtentScaleLevel4)
                {
                    displayThreshold = (int)(_mapPresenter.MapDisplaythreshold * Settings.Default.MapExtentThresholdFadingLevel2);
                }
                else if (mapScale >= Settings.Default.MapDataExtentScaleLevel5)
                {
                    displayThreshold = (int)(_mapPresenter.MapDisplaythreshold * Settings.Default.MapExtentThresholdFadingLevel1);
                }
                else if (mapScale >= Settings.Default.MapDataExtentScaleLevel6)
                {
                    displayThreshold = _mapPresenter.MapDisplaythreshold;
                }

                // Above the threshold, junctions are hidden. Pipes switch to the overview only if
                // pipes alone also exceed it and the pipe overlay is currently visible. Tanks,
                // valves and the other overlays keep their current visibility in this branch.
                if (junctionTotalNumber + pipeTotalNumber > displayThreshold)
                {
                    if (_wdMapDbTableOverlays["mw_Junction"].IsVisible)
                    {
                        _wdMapDbTableOverlays["mw_Junction"].IsVisible = false;
                    }
                    if (pipeTotalNumber > displayThreshold)
                    {
                        if (_wdMapDbTableOverlays["mw_Pipe"].IsVisible)
                        {
                            _wdMapDbTableOverlays["mw_Pipe"].IsVisible = false;
                            PipeOverViewOverlay.IsVisible = true;
                        }
                    }
                    else
                    {
                        _wdMapDbTableOverlays["mw_Pipe"].IsVisible = true;
                        PipeOverViewOverlay.IsVisible = false;
                    }
                }
                else
                {
                    // Within the threshold, every table overlay is shown and the overview is
                    // hidden.
                    foreach (var wdMapDbTableOverlay in _wdMapDbTableOverlays)
                    {
                        wdMapDbTableOverlay.Value.IsVisible = true;
                    }
                    PipeOverViewOverlay.IsVisible = false;
                }
            }
            else
            {
                // Hides everything when the view lies entirely outside the data extent.
                foreach (var wdMapDbTableOverlay in _wdMapDbTableOverlays)
                {
                    wdMapDbTableOverlay.Value.IsVisible = false;
                }
                PipeOverViewOverlay.IsVisible = false;
            }
        }

        /// <summary>
        /// Attention: It is invoked from every other WD-maps.
        /// </summary>
        public void ResetOverlaysToMap()
        {
            // Adds overlays top to bottom to the collection on MapToolBase without clearing it
            // first. The entry "CSBoundaryOverlays" is skipped, and names unknown to both this
            // manager and the custom overlay manager are ignored.
            foreach (var overlayName in _overlaysDisplayOrder)
            {
                if (overlayName == "CSBoundaryOverlays")
                {
                    continue;
                }

                LayerOverlay overlay = GetDbTargetOverlay(overlayName);
                if (overlay != null)
                {
                    if (overlayName == "WdPipesLayer")
                    {
                        // The overview overlay is added right after the pipe overlay, so both
                        // occupy the pipe layer's slot in the display order.
                        MapToolBase.Overlays.Add(overlay);
                        MapToolBase.Overlays.Add(_pipeOverViewOverlay);
                    }
                    else
                    {
                        MapToolBase.Overlays.Add(overlay);
                    }
                }
                else
                {
                    if (_mapPresenter.CustomOverlaysManager.GetTargetOverlay(overlayName) != null)
                        _mapPresenter.CustomOverlaysManager.AddOverlayToMap(overlayName);
                }
            }
        }

        /// <summary>
        /// The first non-null extent is stored by reference, and each later one is expanded into
        /// that same rectangle. Null inputs are skipped.
        /// </summary>
        void ExtendDbWholeExtent(RectangleShape extent)
        {
            if (extent == null)
                return;
            if (_wholeDbExtent == null)
            {
                _wholeDbExtent = extent;
            }
            else
            {
                _wholeDbExtent.ExpandToInclude(extent);
            }
        }

        void ExtendWholeExtent(RectangleShape extent)
        {
            if (extent == null)
                return;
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
        /// Rebuilds the extent from scratch over every table, so removed data no longer widens it.
        /// It is scaled up by 10 only when scaleUp is true. The return value is a new rectangle, so
        /// callers can't change the field, or null when no table has an extent.
        /// </summary>
        public RectangleShape UpdateWholeDbExtent(bool scaleUp = true)
        {
            _wholeDbExtent = null;
            foreach (var item in WdMapLayerNameToDbTableName)
            {
                ExtendDbWholeExtent(_mapPresenter.GetTableExtent(item.Value));
            }
            if (scaleUp)
            {
                if (_wholeDbExtent != null)
                    _wholeDbExtent.ScaleUp(10);
            }

            return _wholeDbExtent != null
                       ? new RectangleShape(_wholeDbExtent.UpperLeftPoint,
                                            _wholeDbExtent.LowerRightPoint)
                       : null;
        }

        /// <summary>
        /// Tries the unscaled database extent first, then the custom overlays' extent. Whichever is
        /// found is scaled up by 10 once. When neither exists, the previous value is restored
        /// unchanged and a copy of it is returned.
        /// </summary>
        public RectangleShape UpdateWholeExtent()
        {
            var historyWholeExtent = _wholeExtent;

            _wholeExtent = null;

            // Passes false so the database extent isn't scaled twice when it is scaled below.
            _wholeExtent = UpdateWholeDbExtent(false);

            if (_wholeExtent == null)
            {
                _wholeExtent = _mapPresenter.CustomOverlaysManager.GetLayersWholeExtent();
            }

            if (_wholeExtent != null)
                _wholeExtent.ScaleUp(10);

            if (_wholeExtent == null)
            {
                _wholeExtent = historyWholeExtent;
                return historyWholeExtent == null
                           ? null
                           : new RectangleShape(historyWholeExtent.UpperLeftPoint,
                                                historyWholeExtent.LowerRightPoint);
            }
            return _wholeExtent != null
                       ? new RectangleShape(_wholeExtent.UpperLeftPoint,
                                            _wholeExtent.LowerRightPoint)
                       : null;
        }

        /// <summary>
        /// Written to run off the UI thread. The label and progress bar are updated through
        /// BeginInvoke only when InvokeRequired is true, so on the UI thread they are left as is.
        /// Its three progress steps are the junction count, the pipe count and the extent. A
        /// cancellation between steps throws OperationCanceledException before the threshold and
        /// overview are touched.
        /// </summary>
        public void RestoreDBData(CancellationTokenSource cancellationTokenSource,
                                  ToolStripProgressBar toolStripProgressBar, Label labelMapInit)
        {
            TaskCaneled = false;

            var control = (Control)_mapPresenter.View;

            if (control.InvokeRequired)
            {
                control.BeginInvoke(
                    (Action)(() =>
                    {
                        labelMapInit.Text = @"Map initializing ...";
                    }));
            }

            if (control.InvokeRequired)
            {
                control.BeginInvoke(
                    (Action)(() =>
                    {
                        toolStripProgressBar.Minimum = 0;
                        toolStripProgressBar.Maximum = 3;
                        toolStripProgressBar.Step = 1;
                        toolStripProgressBar.Value = 0;
                    }));
            }

            _junctionTotalCount = _mapPresenter.DataSource.GetNumberOfRows("mw_Junction", null);
            if (control.InvokeRequired)
            {
                control.BeginInvoke(new Action(toolStripProgressBar.PerformStep));
            }

            cancellationTokenSource.Token.ThrowIfCancellationRequested();

            _pipeTotalCount = _mapPresenter.DataSource.GetNumberOfRows("mw_Pipe", null);
            if (control.InvokeRequired)
            {
                control.BeginInvoke(new Action(toolStripProgressBar.PerformStep));
            }

            cancellationTokenSource.Token.ThrowIfCancellationRequested();
            UpdateWholeDbExtent();
            if (control.InvokeRequired)
            {
                control.BeginInvoke(new Action(toolStripProgressBar.PerformStep));
            }

            cancellationTokenSource.Token.ThrowIfCancellationRequested();

            // The threshold is (junctions + pipes) × MapDisplayThresholdScale, clamped to the
            // MapDisplayAllowedCountMin..Max settings. For example, 30000 + 32000 at a scale of
            // 0.5 gives 31000 before clamping.
            _mapPresenter.MapDisplaythreshold = (int)_junctionTotalCount;
            _mapPresenter.MapDisplaythreshold += (int)_pipeTotalCount;
            _mapPresenter.MapDisplaythreshold =
                (int)(_mapPresenter.MapDisplaythreshold * Settings.Default.MapDisplayThresholdScale);
            if (_mapPresenter.MapDisplaythreshold > Settings.Default.MapDisplayAllowedCountMax)
            {
                _mapPresenter.MapDisplaythreshold = Settings.Default.MapDisplayAllowedCountMax;
            }
            else if (_mapPresenter.MapDisplaythreshold < Settings.Default.MapDisplayAllowedCountMin)
            {
                _mapPresenter.MapDisplaythreshold = Settings.Default.MapDisplayAllowedCountMin;
            }

            // The label change is posted only when the overview table is empty, the case in which
            // CreateOverViewLayer regenerates it.
            if (_mapPresenter.DataSource.GetNumberOfRows(_mapPresenter.DataSource.OverviewGeometryTableName, null) == 0)
            {
                control.BeginInvoke(
                   (Action)(() =>
                   {
                       labelMapInit.Text = @"Overview layer initialization...";
                   }));
            }

            // Runs synchronously on the calling thread, unlike AsyncCreateOverViewLayer.
            CreateOverViewLayer();
        }

        /// <summary>
        /// WD layers report their table's extent. A custom LayerOverlay opens its first layer if
        /// needed and reports that layer's bounding box. Any other name is passed to
        /// GetMzLayerExtent.
        /// </summary>
        public RectangleShape GetTargetLayerExtent(string layerName)
        {
            RectangleShape result;

            LayerOverlay dbTargetOverlay = GetDbTargetOverlay(layerName);
            if (dbTargetOverlay == null)
            {
                var topLeftGridOverlay = _mapPresenter.CustomOverlaysManager.GetTargetOverlay(layerName) as LayerOverlay;
                if (topLeftGridOverlay == null)
                {
                    result = _mapPresenter.CustomOverlaysManager.GetMzLayerExtent(layerName);
                }
                else
                {
                    if (!topLeftGridOverlay.Layers[0].IsOpen)
                        topLeftGridOverlay.Layers[0].Open();

                    result = topLeftGridOverlay.Layers[0].GetBoundingBox();
                }
            }
            else
            {
                result = _mapPresenter.GetTableExtent(((SqlFeatureLayerEx)dbTargetOverlay.Layers[0]).MuTable.TableName);
            }
            return result;
        }

        /// <summary>
        /// The incoming list is read from last to first, so its last named entry becomes the top of
        /// the display order, and entries with empty keys are skipped. Custom layers missing from
        /// the list drop out of the order. Any WD layer not named is appended at the bottom so
        /// every WD overlay keeps a slot.
        /// </summary>
        public void ApplyLayerReorder(List<KeyValuePair<string, List<string>>> layers)
        {
            _overlaysDisplayOrder.Clear();
            for (var i = layers.Count - 1; i >= 0; i--)
            {
                KeyValuePair<string, List<string>> item = layers[i];
                if (string.IsNullOrEmpty(item.Key))
                    continue;
                _overlaysDisplayOrder.Add(item.Key);
            }
            foreach (var overlay in _wdMapOverlays)
            {
                if (_overlaysDisplayOrder.Contains(overlay.Key))
                    continue;
                _overlaysDisplayOrder.Add(overlay.Key);
            }
        }

        /// <summary>
        /// From ProjectDataTreeViewController.
        /// </summary>
        /// <param name="csLayerName"></param>
        /// <param name="value"></param>
        public void ApplySymbology(string csLayerName, IProjectData value)
        {
            // Data that isn't symbology data is ignored. The custom categories add a new layer or
            // restyle an existing one, CsBasicMap goes to the presenter's background map, and any
            // other category is ignored.
            var subProjectSymbologyData = value as IProjectSymbologyData;
            if (subProjectSymbologyData == null)
                return;
            switch (subProjectSymbologyData.LayerCatogary)
            {
                case LayerCatogary.CsWater:
                case LayerCatogary.CsFile:
                case LayerCatogary.CsDFS:
                case LayerCatogary.ImageLayer:
                case LayerCatogary.thinkgeoColorRasterLayer:
                    {
                        Overlay overlayByPos = _mapPresenter.CustomOverlaysManager.GetTargetOverlay(csLayerName);
                        if (overlayByPos == null)
                        {
                            AddCustomLayer(csLayerName, subProjectSymbologyData,
                                subProjectSymbologyData.Visible);
                        }
                        else
                        {
                            ApplyCustomLayerSymbology(csLayerName, subProjectSymbologyData,
                                subProjectSymbologyData.Visible);
                        }
                    }
                    break;
                case LayerCatogary.CsBasicMap:
                    {
                        _mapPresenter.ApplyBackgroundMap(value);
                    }
                    break;
            }
        }

        void ApplyCustomLayerSymbology(string csLayerName, IProjectSymbologyData symbologyData, bool isVisible)
        {
            _mapPresenter.CustomOverlaysManager.ApplyLayerSymbology(csLayerName, symbologyData, isVisible);
        }

        /// <summary>
        /// Only after a successful add is the name put at the top of the display order and the
        /// selection tool told about it.
        /// </summary>
        void AddCustomLayer(string layerName, IProjectSymbologyData layerSetting, bool isVisible)
        {
            if (_mapPresenter.CustomOverlaysManager.AddCustomLayer(layerName, layerSetting, isVisible))
            {
                _overlaysDisplayOrder.Insert(0, layerName);
                ((MapToolSelectionLayers)_mapPresenter.MapToolManager.ToolsCollection[MapToolType.DbTargetSelectionLayer]).SelectionLayersAdded(layerName);
            }
        }

        /// <summary>
        /// The custom manager and the selection tool are updated only when the name was actually in
        /// the display order.
        /// </summary>
        public void RemoveCustomLayer(string layerName)
        {
            if (_overlaysDisplayOrder.Remove(layerName))
            {
                _mapPresenter.CustomOverlaysManager.RemoveCustomLayer(layerName);
                ((MapToolSelectionLayers)_mapPresenter.MapToolManager.ToolsCollection[MapToolType.DbTargetSelectionLayer]).SelectionLayersRemoved(layerName);
            }
        }

        /// <summary>
        /// Every custom overlay key is removed from the order and reported to the selection tool
        /// before the manager clears its collection, so the loop never enumerates a collection that
        /// is being cleared.
        /// </summary>
        public void ClearCustomLayers()
        {
            foreach (var item in _mapPresenter.CustomOverlaysManager.CustomOverlays)
            {
                _overlaysDisplayOrder.Remove(item.Key);
                ((MapToolSelectionLayers)_mapPresenter.MapToolManager.ToolsCollection[MapToolType.DbTargetSelectionLayer]).SelectionLayersRemoved(item.Key);
            }
            _mapPresenter.CustomOverlaysManager.ClearCustomOverlays();
        }
    }
}
