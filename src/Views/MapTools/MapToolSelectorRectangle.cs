/*
 * Handles rectangle selection: activation puts the track overlay into rectangle mode and listens
 * for the end of a drawn track. When a track ends, the drawn shape is cleared, then each database
 * table in TableToLayerDict and each feature layer in LayerNameToLayerDict is queried for items
 * intersecting the rectangle. Only tables and layers with hits are collected; if nothing
 * intersects, the current selection is left untouched. Otherwise the stored selections are
 * updated, drawn on the layer and reported through BuildNodifyParameters and
 * NotifyingSelectionToOutside. Disabling detaches the handler and resets the track mode.
 */
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.SharedComponents;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// The selector tool with rectangle pattern.
    /// </summary>
    /// <summary xml:lang="zh-cn">
    /// 矩形框选模式的选择器。
    /// </summary>
    /// \ingroup MapViewTools
    internal class MapToolSelectorRectangle : MapToolSelectorBase
    {
        #region public properties

        /// <summary>
        /// Gets the registration name of the map tool.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This is used to uniquely identify the tool, e.g when it gets invoked by a menu item.
        /// </para>
        /// </remarks>
        /// <summary xml:lang="zh-cn">
        /// 获取工具的注册名。
        /// </summary>
        public override MapToolType ToolType
        {
            get { return MapToolType.SelectorRectangle; }
        }
        #endregion
        #region protected method
        /// <summary>
        /// Called when this tool is activated.
        /// </summary>
        /// <returns>Returns <see langword="false"/> when failed; otherwise, <see langword="true"/>.</returns>
        /// <summary xml:lang="zh-cn">
        /// 工具激活时被调用。
        /// </summary>
        /// <returns>
        /// 当操作失败时为 <see langword="false"/>；否则为 <see langword="true"/>。
        /// </returns>
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
            {
                return false;
            }
            // The mode is also stored in OldTrackMode so that the base class keeps a record of it;
            // OnDisabled resets both to None.
            MapCtrl.TrackOverlay.TrackMode = TrackMode.Rectangle;
            OldTrackMode=TrackMode.Rectangle;
            // Removing before adding keeps repeated activations from subscribing the handler more
            // than once.
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;
            return true;
        }

        private void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            var rectangleShape = e.TrackShape as RectangleShape;
            // A track that is not a RectangleShape, or that fails simple validation, only has its
            // drawn shape cleared and the track overlay refreshed, and selects nothing.
            if (rectangleShape == null ||
                !rectangleShape.Validate(ShapeValidationMode.Simple).IsValid)
            {
                MapCtrl.TrackOverlay.TrackShapeLayer.Open();
                MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
                MapCtrl.TrackOverlay.TrackShapeLayer.Close();
                MapCtrl.Refresh(MapCtrl.TrackOverlay);
                return;
            }
            // The valid rectangle is also cleared from the track layer before querying; the layer
            // must be opened before Clear and closed afterwards.
            MapCtrl.TrackOverlay.TrackShapeLayer.Open();
            MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
            MapCtrl.TrackOverlay.TrackShapeLayer.Close();
            int totalDbFeatureCount = 0;
            int totalNonDbFeatureCount = 0;
            var tableNameToMuids = new Dictionary<string, IEnumerable<string>>();
            var layerNameToIds = new Dictionary<string, IEnumerable<string>>();
            // Database tables are queried with the Rectangle that MapUtils derives from the shape,
            // while the feature layers further down are queried with the RectangleShape itself.
            Rectangle rectangle = MapUtility.MapUtils.GetRectangle(rectangleShape);
            foreach (var keyvaluepair in TableToLayerDict)
            {
                var table = keyvaluepair.Key;
                var muids = table.GetBoxIntersectingMuids(rectangle);
                // Tables with a null or empty result are skipped, so the dictionary keys are only
                // tables that had hits; for example, tables with 3 and 0 hits give
                // totalDbFeatureCount 3 and a single entry.
                if (muids == null || muids.Count == 0)
                {
                    continue;
                }
                totalDbFeatureCount += muids.Count;
                tableNameToMuids.Add(table.TableName, muids);
            }
            foreach (var keyvaluepair in LayerNameToLayerDict)
            {
                var featureLayer = keyvaluepair.Value;
                var features = featureLayer.QueryTools.GetFeaturesIntersecting(rectangleShape, ReturningColumnsType.NoColumns);
                if (features == null || features.Count == 0)
                {
                    continue;
                }
                totalNonDbFeatureCount += features.Count;
                // Only the feature ids are kept; the features are requested with no columns.
                layerNameToIds.Add(keyvaluepair.Key, from feature in features select feature.Id);
            }
            // When nothing intersects, the method returns before the new-selection clearing, so an
            // empty rectangle leaves the existing selection unchanged.
            if (totalDbFeatureCount + totalNonDbFeatureCount == 0)
            {
                return;
            }
            var selectionDict = new Dictionary<string, List<string>>();
            // As in the point selector, previously selected names are recorded with empty lists
            // before both stores are cleared.
            if (SelectionOption == SelectionOptionEnum.NewSelection)
            {
                foreach (var keyvaluepair in SelectionMuids)
                {
                    selectionDict.Add(keyvaluepair.Key, new List<string>());
                }
                foreach (var keyvaluepair in SelectionNonDbFeatureIds)
                {
                    selectionDict.Add(keyvaluepair.Key, new List<string>());
                }
                SelectionMuids.Clear();
                SelectionNonDbFeatureIds.Clear();
            }
            // Each store is updated only when its own search found something.
            if (totalDbFeatureCount > 0)
            {
                UpdateDbMuids(tableNameToMuids);
            }
            if (totalNonDbFeatureCount > 0)
            {
                UpdateNonDbFeatureIds(layerNameToIds);
            }
            FlushSelectionToLayer();
            // Only the names of tables and layers that had hits are passed, along with the emptied
            // names recorded for a new selection.
            BuildNodifyParameters(selectionDict, tableNameToMuids.Keys, layerNameToIds.Keys);
            NotifyingSelectionToOutside(selectionDict);
        }

        /// <summary>
        /// Called when this tool is deactivated.
        /// </summary>
        /// <summary xml:lang="zh-cn">
        /// 工具失效时被调用。
        /// </summary>
        protected override void OnDisabled()
        {
            // Detaching the handler and setting both the overlay mode and OldTrackMode to None
            // stops further rectangle tracks from selecting anything after the tool is disabled.
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            MapCtrl.TrackOverlay.TrackMode = TrackMode.None;
            OldTrackMode = TrackMode.None;
            base.OnDisabled();
        }

        #endregion
    }
}
