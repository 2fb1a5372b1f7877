/*
 * Routes map queries and commands to one of two map managers held by a shared MapViewPresenter,
 * picking the CS manager or the WD manager by the active model that the presenter's data tables
 * report. MapPresenter must be assigned before any other member is read, since DataTables
 * dereferences it without a check. Every switch re-reads Model, so a change of active model
 * redirects the next call with no extra step. When the model is None or not handled, getters fall
 * back to null, zero or false and commands do nothing, so callers must cope with those empty
 * results.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraBars;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using LANNOLOR.Welrilio.DataModule.Interface;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.Navigator.Interface;
using LANNOLOR.Welrilio.Symbology.Interface;
using LANNOLOR.Welrilio.MapView.Views.CSMap;
using LANNOLOR.Welrilio.MapView.Views.WDMap;

namespace LANNOLOR.Welrilio.MapView.Views.MapUtility
{
    static class ActiveModel
    {
        #region Fields and Properties

        /// <summary>
        /// Shared presenter that every other member reaches through; it is static, so all callers
        /// in the process see the same instance, and reading DataTables or any routed member before
        /// it is set throws a NullReferenceException.
        /// </summary>
        internal static MapViewPresenter MapPresenter { get; set; }
        internal static IDataTableContainer DataTables
        {
            get { return MapPresenter.DataTables; }
        }

        /// <summary>
        /// Returns None when the presenter has no data tables, so the switches below take their
        /// empty branch instead of touching a manager while data is not loaded.
        /// </summary>
        internal static MUModelOption Model
        {
            get
            {
                if (DataTables != null)
                {
                    return DataTables.ActiveModel;
                }
                else
                {
                    return MUModelOption.None;   
                }
            }
            
        }

        /// <summary>
        /// Hands back the active manager's static layer-name to display-name map, or null for None,
        /// so callers must null-check before looking up a key.
        /// </summary>
        internal static Dictionary<string, string> MapLayerNameToDisplayName
        {
            get
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        return CSMapManager.CsMapLayerNameToDisplayName;    
                    case MUModelOption.WaterDistribution:
                        return WDMapManager.WdMapLayerNameToDisplayName;
                    case MUModelOption.None:
                        return null;
                    default:
                        return null;
                }    
            }
            
        }

        /// <summary>
        /// Builds a new dictionary from the active manager's map and strips the three named layers
        /// from it, so the manager's own map keeps them. For example, a source holding "A" and
        /// "StationsConnLayer" yields a result holding only "A".
        /// </summary>
        internal static Dictionary<string, string> MapEditableLayerNameToDisplayName
        {
            get
            {
                Dictionary<string, string> toReturn = null;
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        toReturn =  new Dictionary<string, string>(CSMapManager.CsMapLayerNameToDisplayName);
                        // Dictionary.Remove returns false and changes nothing when a key is
                        // absent, so a map lacking one of these names is still handled.
                        toReturn.Remove("LoadPointsConnLayer");
                        toReturn.Remove("StationsConnLayer");
                        toReturn.Remove("CatchConnsLayer");
                        break;
                    case MUModelOption.WaterDistribution:
                        toReturn = new Dictionary<string, string>(WDMapManager.WdMapLayerNameToDisplayName);
                        toReturn.Remove("WdDemAllocConnsLayer");
                        toReturn.Remove("StationsConnLayer");
                        toReturn.Remove("WdPumpStationConnsLayer");
                        break;
                    case MUModelOption.None:
                        break;
                    default:
                        break;
                }
                // Stays null when no model is active, which callers must treat as "no editable
                // layers".
                return toReturn;
            }

        }

        /// <summary>
        /// Layer-name to database-table map for the active model; null when none, like the
        /// display-name map above.
        /// </summary>
        internal static Dictionary<string, string> MapLayerNameToDbTableName
        {
            get
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        return CSMapManager.CsMapLayerNameToDbTableName;
                    case MUModelOption.WaterDistribution:
                        return WDMapManager.WdMapLayerNameToDbTableName;
                    case MUModelOption.None:
                        return null;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The CS model counts nodes and the WD model counts junctions; both are exposed here under
        /// one name so callers need not know which model is loaded.
        /// </summary>
        public static long NetNodeTotalCount
        {
            get
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        return MapPresenter.CsMapManager.NodeTotalCount;
                    case MUModelOption.WaterDistribution:
                        return MapPresenter.WdMapManager.JunctionTotalCount;
                    case MUModelOption.None:
                        return 0;
                    default:
                        return 0;
                }
            }
            // Writes to the active manager's counter; with no model the value is silently dropped,
            // so a later read returns 0 rather than what was set.
            set
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        MapPresenter.CsMapManager.NodeTotalCount = value;
                        break;
                    case MUModelOption.WaterDistribution:
                        MapPresenter.WdMapManager.JunctionTotalCount = value;
                        break;
                    case MUModelOption.None:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Pairs links for CS with pipes for WD, mirroring the node/junction pairing above, and
        /// follows the same rules for reads and dropped writes.
        /// </summary>
        public static long NetLinkTotalCount
        {
            get
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        return MapPresenter.CsMapManager.LinkTotalCount;
                    case MUModelOption.WaterDistribution:
                        return MapPresenter.WdMapManager.PipeTotalCount;
                    case MUModelOption.None:
                        return 0;
                    default:
                        return 0;
                }
            }
            set
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        MapPresenter.CsMapManager.LinkTotalCount = value;
                        break;
                    case MUModelOption.WaterDistribution:
                        MapPresenter.WdMapManager.PipeTotalCount = value;
                        break;
                    case MUModelOption.None:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the fixed database table name holding node-like records for the active model;
        /// the default branch also covers None, giving null.
        /// </summary>
        public static string NetNodeTable
        {
            get
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        return "msm_Node";
                        
                    case MUModelOption.WaterDistribution:
                        return "mw_Junction";

                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Link-like table counterpart of NetNodeTable, with the same null result when no model is
        /// active.
        /// </summary>
        public static string NetLinkTable
        {
            get
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        return "msm_Link";
                    case MUModelOption.WaterDistribution:
                        return "mw_Pipe";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Read-only extent held by the active manager; it is refreshed through
        /// UpdateWholeDbExtent, not assigned here.
        /// </summary>
        public static RectangleShape WholeDbExtent
        {
            get
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        return MapPresenter.CsMapManager.WholeDbExtent;
                    case MUModelOption.WaterDistribution:
                        return MapPresenter.WdMapManager.WholeDbExtent;
                    default:
                        return null;
                }
            }
        }
        /// <summary>
        /// Unlike WholeDbExtent, this extent can also be assigned; with no model the getter gives
        /// null and the setter discards the value.
        /// </summary>
        public static RectangleShape WholeExtent
        {
            get
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        return MapPresenter.CsMapManager.WholeExtent;
                    case MUModelOption.WaterDistribution:
                        return MapPresenter.WdMapManager.WholeExtent;
                    default:
                        return null;
                }
            }
            set
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        MapPresenter.CsMapManager.WholeExtent = value;
                        break;
                    case MUModelOption.WaterDistribution:
                        MapPresenter.WdMapManager.WholeExtent = value;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Reports the active manager's cancellation flag; false when no model is active, so a
        /// missing model never looks like a cancelled task.
        /// </summary>
        public static bool TaskCaneled
        {
            get
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        return MapPresenter.CsMapManager.TaskCaneled;
                    case MUModelOption.WaterDistribution:
                        return MapPresenter.WdMapManager.TaskCaneled;
                    default:
                        return false;
                }   
            }
        }

        /// <summary>
        /// Names in the order the active manager displays its overlays; null with no model, so
        /// enumerating the result needs a null check first.
        /// </summary>
        public static IEnumerable<string> OverlaysDisplayOrder
        {
            get
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        return MapPresenter.CsMapManager.OverlaysDisplayOrder;
                    case MUModelOption.WaterDistribution:
                        return MapPresenter.WdMapManager.OverlaysDisplayOrder;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Table order used when deleting a selection, read from the managers' static lists rather
        /// than through the presenter instance.
        /// </summary>
        public static IEnumerable<string> MapDeleteSelectionTableOrder
        {
            get
            {
                switch (Model)
                {
                    case MUModelOption.CSharp:
                        return CSMapManager.CsMapDeleteSelectionTableOrder;
                    case MUModelOption.WaterDistribution:
                        return WDMapManager.WdMapDeleteSelectionTableOrder;
                    default:
                        return null;
                } 
            }
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Looks the table up in the active manager's overlay dictionary. An unknown table name, or
        /// no active model, returns null instead of throwing.
        /// </summary>
        public static LayerOverlay GetDbTableOverlay(string tableName)
        {
            LayerOverlay toReturn = null;
            switch (Model)
            {
                case MUModelOption.CSharp:
                    // Checking the key first keeps the indexer from raising KeyNotFoundException
                    // for tables that have no overlay.
                    if (MapPresenter.CsMapManager.CsMapDbTableOverlays.ContainsKey(tableName))
                    {
                        toReturn = MapPresenter.CsMapManager.CsMapDbTableOverlays[tableName];
                    }
                    break;
                case MUModelOption.WaterDistribution:
                    if (MapPresenter.WdMapManager.WdMapDbTableOverlays.ContainsKey(tableName))
                    {
                        toReturn = MapPresenter.WdMapManager.WdMapDbTableOverlays[tableName];
                    }
                    break;
                case MUModelOption.None:
                    break;
                default:break;
            }
            return toReturn;
        }

        /// <summary>
        /// Unlike the other routed members, this one also accepts PFSKA99, and all three models
        /// share the presenter's custom-overlay manager rather than a model manager.
        /// </summary>
        public static LayerOverlay GetNonDbSelectableOverlay(string layerName)
        {
            LayerOverlay toReturn = null;
            switch (Model)
            {
                case MUModelOption.CSharp:
                case MUModelOption.PFSKA99:
                case MUModelOption.WaterDistribution:
                    
                    // A layer must first be found as selectable; only then is its overlay fetched,
                    // so non-selectable layers give null even if an overlay exists.
                    if (MapPresenter.CustomOverlaysManager.GetSelectablelayer(layerName) != null)
                    {
                        // The as cast yields null when the target overlay is not a LayerOverlay,
                        // so the caller sees the same null as for a missing layer.
                        toReturn = MapPresenter.CustomOverlaysManager.GetTargetOverlay(layerName) as LayerOverlay;
                    }
                    break;
                case MUModelOption.None:
                    break;
                default: break;
            }
            return toReturn;
        }

        /// <summary>
        /// Passes the table name to the active manager's lookup; null when no model is active, in
        /// addition to whatever the manager returns for an unknown table.
        /// </summary>
        internal static SqlFeatureLayerEx GetDbTargetLayer(string tableName)
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    return MapPresenter.CsMapManager.GetDbTargetLayer(tableName);
                case MUModelOption.WaterDistribution:
                    return MapPresenter.WdMapManager.GetDbTargetLayer(tableName);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Extent of one named layer from the active manager, or null when no model is active.
        /// </summary>
        internal static RectangleShape GetTargetLayerExtent(string layerName)
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    return MapPresenter.CsMapManager.GetTargetLayerExtent(layerName);
                case MUModelOption.WaterDistribution:
                    return MapPresenter.WdMapManager.GetTargetLayerExtent(layerName);
                default:
                    return null;
            } 
        }

        /// <summary>
        /// Asks the active manager to put its overlays back on the map; a no-op with no model.
        /// </summary>
        public static void ResetOverlaysToMap()
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    MapPresenter.CsMapManager.ResetOverlaysToMap();
                    break;
                case MUModelOption.WaterDistribution:
                    MapPresenter.WdMapManager.ResetOverlaysToMap();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Has the active manager recompute its whole extent and returns that result; null with no
        /// model, so callers should not zoom to the return value unchecked.
        /// </summary>
        public static RectangleShape UpdateWholeExtent()
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    return MapPresenter.CsMapManager.UpdateWholeExtent();

                case MUModelOption.WaterDistribution:
                    return MapPresenter.WdMapManager.UpdateWholeExtent();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Hands the given map control to the active manager, which builds the overview layer
        /// through its method named as asynchronous; nothing is started when no model is active.
        /// </summary>
        public static void AsyncInitializeOverViewLayer(WinformsMap winformsMap)
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    MapPresenter.CsMapManager.AsyncCreateOverViewLayer(winformsMap);
                    break;
                case MUModelOption.WaterDistribution:
                    MapPresenter.WdMapManager.AsyncCreateOverViewLayer(winformsMap);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Always passes true to the manager, so callers of this wrapper cannot choose the other
        /// mode of UpdateWholeDbExtent.
        /// </summary>
        public static void UpdateWholeDbExtent()
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    MapPresenter.CsMapManager.UpdateWholeDbExtent(true);
                    break;
                case MUModelOption.WaterDistribution:
                    MapPresenter.WdMapManager.UpdateWholeDbExtent(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gives the current visible extent to the active manager so it can decide how to display
        /// database layers for that view.
        /// </summary>
        public static void EvaluateDbLayerDisplayStrategy(RectangleShape currentExtent)
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    MapPresenter.CsMapManager.EvaluateDbLayerDisplayStrategy(currentExtent) ;
                    break;
                case MUModelOption.WaterDistribution:
                    MapPresenter.WdMapManager.EvaluateDbLayerDisplayStrategy(currentExtent);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Forwards the cancellation source, progress bar and status label unchanged to the active
        /// manager; with no model nothing runs, so the progress bar and label are left as they were
        /// and the token is never observed.
        /// </summary>
        public static void RestoreDBData(CancellationTokenSource cancellationTokenSource, ToolStripProgressBar toolStripProgressBar, Label labelMapInit)
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    MapPresenter.CsMapManager.RestoreDBData(cancellationTokenSource, toolStripProgressBar, labelMapInit);
                    break;
                case MUModelOption.WaterDistribution:
                    MapPresenter.WdMapManager.RestoreDBData(cancellationTokenSource, toolStripProgressBar, labelMapInit);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears per-layer internal state in the active manager only; the other manager's state is
        /// untouched.
        /// </summary>
        public static void ClearLayerInternals()
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    MapPresenter.CsMapManager.ClearLayerInternals();
                    break;
                case MUModelOption.WaterDistribution:
                    MapPresenter.WdMapManager.ClearLayerInternals();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Passes the symbology key and project data to the active manager; with no model the
        /// symbology is dropped.
        /// </summary>
        public static void ApplySymbology(string key , LANNOLOR.Welrilio.ProjectNodeData.Interface.IProjectData value)
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    MapPresenter.CsMapManager.ApplySymbology(key, value);
                    break;
                case MUModelOption.WaterDistribution:
                    MapPresenter.WdMapManager.ApplySymbology(key, value);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reorders the layers of the active model's manager.
        /// </summary>
        public static void ApplyLayerReorder(List<KeyValuePair<string, List<string>>> layers)
        {
            // There is no default branch, but the effect matches the other methods: None or any
            // other model leaves the layers as they are.
            switch (Model)
            {
                case MUModelOption.CSharp:
                    MapPresenter.CsMapManager.ApplyLayerReorder(layers);
                    break;
                case MUModelOption.WaterDistribution:
                    MapPresenter.WdMapManager.ApplyLayerReorder(layers);
                    break;
            }
        }

        /// <summary>
        /// Removes one custom layer by name through the active manager.
        /// </summary>
        public static void RemoveCustomLayer(string layerName)
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    MapPresenter.CsMapManager.RemoveCustomLayer(layerName);
                    break;
                case MUModelOption.WaterDistribution:
                    MapPresenter.WdMapManager.RemoveCustomLayer(layerName);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears every custom layer of the active manager; does nothing when no model is active.
        /// </summary>
        public static void ClearCustomLayers()
        {
            switch (Model)
            {
                case MUModelOption.CSharp:
                    MapPresenter.CsMapManager.ClearCustomLayers();
                    break;
                case MUModelOption.WaterDistribution:
                    MapPresenter.WdMapManager.ClearCustomLayers();
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
