/*
 * Shared base for map tools that hit-test features across several layers at once. SetupTarget
 * fills two static dictionaries, one of database tables with their feature layers and one of
 * overlay names with their first feature layer, so every tool deriving from this class sees the
 * same targets. On each mouse move the handler clears the previous snap and searches the tables
 * first, trying the overlay layers only when no table row is near. It stores the result in the
 * snapping fields and switches the cursor to a hand when something was found. Subclasses read
 * those fields in their own click handlers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    abstract class MapToolCrossLayerBase:MapToolBase
    {
        #region
        /// <summary>
        /// Static, so a SetupTarget call from any instance replaces the targets for all of them.
        /// </summary>
        protected static readonly Dictionary<IMUTable, SqlFeatureLayerEx> TableToLayerDict = new Dictionary<IMUTable, SqlFeatureLayerEx>();
        protected static readonly Dictionary<string, FeatureLayer> LayerNameToLayerDict = new Dictionary<string, FeatureLayer>();
        /// <summary>
        /// Table names allowed for snapping; when null, every table in TableToLayerDict is
        /// searched.
        /// </summary>
        protected HashSet<string> InteractiveLayers;

        //Snapping results
        protected string SnappingMuid;
        protected IMUTable SnappingTable;
        protected string SnappingFeatureId;
        protected string SnappingLayerName;
        #endregion

        #region Override
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            return true;
        }
        protected override void OnDisabled()
        {
            // Resets the hand cursor left by the last snap so the next tool starts with the
            // default one.
            MapCtrl.Cursor = Cursors.Default;
            base.OnDisabled();
        }

        protected virtual void MapHook_MouseMove(object sender, MouseEventArgs e)
        {
            // All four fields are cleared first so a click after moving off a feature finds
            // nothing rather than the previous hit.
            SnappingFeatureId = null;
            SnappingLayerName = null;
            SnappingMuid = null;
            SnappingTable = null;
            PointShape pointShape = ExtentHelper.ToWorldCoordinate(MapCtrl.CurrentExtent, e.X, e.Y, MapCtrl.Width, MapCtrl.Height);
            // Tables are tried in dictionary order and the first one that returns a non-empty MUID
            // wins, so later tables are not searched once a row is found.
            foreach (var kvp in TableToLayerDict)
            {
                if(InteractiveLayers!=null && !InteractiveLayers.Contains(kvp.Key.TableName))
                    continue;

                SnappingMuid = kvp.Key.GetNearestMUID(pointShape.X, pointShape.Y, MapUtils.SelectionDistance(MapCtrl, 6f), null);
                if (!string.IsNullOrEmpty(SnappingMuid))
                {
                    SnappingTable = kvp.Key;
                    break;
                }
            }
            if (SnappingTable == null)
            {
                // Overlay layers are searched only when no table matched, so a database row takes
                // priority over an overlay feature at the same spot; each query asks for at most
                // one feature within the selection tolerance.
                foreach (var kvp in LayerNameToLayerDict)
                {
                    var distance = MapUtils.SelectionDistance(MapCtrl, 6f);
                    var features = kvp.Value.QueryTools.GetFeaturesNearestTo(pointShape, MapCtrl.MapUnit, 1,
                        new List<string>(), distance, DistanceUnit.Meter);
                    if (features.Count == 1)
                    {
                        SnappingFeatureId = features[0].Id;
                        SnappingLayerName = kvp.Key;
                        break;
                    }
                }
            }
            SetToolCursor(!string.IsNullOrEmpty(SnappingMuid) || !string.IsNullOrEmpty(SnappingFeatureId));
        }
        protected override void SetToolCursor(bool bSet)
        {
            MapCtrl.Cursor = bSet ? Cursors.Hand : Cursors.Default;
        }
        protected override void SetupTarget(string layerName)
        {
            /*
             * layerName is a string concatenated with layer names,e.g.:"fright_node fright_pipe meter_node".
             */
            if (string.IsNullOrEmpty(layerName))
            {
                // An empty string clears both dictionaries and stops there, leaving the tool with
                // no targets; only null goes on to collect every mapped table and every overlay.
                TableToLayerDict.Clear();
                LayerNameToLayerDict.Clear();

                if (layerName == null)
                {
                    foreach (var kvp in ActiveModel.MapLayerNameToDbTableName)
                    {
                        var layer = GetDbTargetLayer(kvp.Value);
                        if (layer != null)
                        {
                            // A table mapped from two layer names is stored once.
                            TableToLayerDict[MapPresenter.DataTables[kvp.Value]] = layer;
                        }
                    }

                    foreach (var o in MapPresenter.CustomOverlaysManager.CustomOverlays)
                    {
                        if ((o.Value is LayerOverlay) && ((LayerOverlay) o.Value).Layers.Count > 0)
                        {
                            var layer = ((LayerOverlay) o.Value).Layers[0] as FeatureLayer;
                            if (layer != null)
                            {
                                LayerNameToLayerDict.Add(o.Key, layer);
                            }
                        }
                    }
                }
            }
            else
            {
                // Commas and spaces both separate names and empty pieces are dropped, so "node,
                // pipe" gives two names.
                var layers = layerName.Split(new[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                // If any name is neither a mapped layer nor an overlay key, the call returns
                // before clearing, so the previous targets stay in place.
                if (!_IsLayerValid(layers))
                    return;

                TableToLayerDict.Clear();
                LayerNameToLayerDict.Clear();

                foreach (var s in layers)
                {
                    if (ActiveModel.MapLayerNameToDbTableName.ContainsKey(s))
                    {
                        var tableName = ActiveModel.MapLayerNameToDbTableName[s];
                        var layer = GetDbTargetLayer(tableName);
                        // A mapped layer whose table has no target layer is skipped without error.
                        if (layer != null)
                        {
                            TableToLayerDict[MapPresenter.DataTables[tableName]] = layer;
                        }
                    }
                    else if (MapPresenter.CustomOverlaysManager.CustomOverlays.ContainsKey(s))
                    {
                        var lyrOverlay = MapPresenter.CustomOverlaysManager.CustomOverlays[s] as LayerOverlay;
                        if (lyrOverlay != null && lyrOverlay.Layers.Count > 0)
                        {
                            var layer = lyrOverlay.Layers[0] as FeatureLayer;
                            if (layer != null)
                            {
                                LayerNameToLayerDict[s] = layer;
                            }
                        }
                    }
                }
            }
        }

        bool _IsLayerValid(IEnumerable<string> layers)
        {
            foreach (var layerName in layers)
            {
                if (!ActiveModel.MapLayerNameToDbTableName.ContainsKey(layerName) && !MapPresenter.CustomOverlaysManager.CustomOverlays.ContainsKey(layerName))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
