/*
 * Handles single-click selection for the point selector: activation attaches click and mouse-move
 * handlers, holding Shift detaches the mouse-move handler until the key is released, and a left
 * click turns the currently snapped table row or layer feature into a selection. The click handler
 * relies on the snapping state (SnappingMuid, SnappingFeatureId, SnappingTable, SnappingLayerName)
 * having been set beforehand, then updates the stored selections, draws them on the layer and
 * notifies listeners.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// The selector tool with map pointing style.
    /// </summary>
    /// <summary xml:lang="zh-cn">
    /// 点选模式的选择器。
    /// </summary>
    /// \ingroup MapViewTools
    internal class MapToolSelectorPoint : MapToolSelectorBase
    {
        #region public properties

        public override MapToolType ToolType
        {
            get { return MapToolType.SelectorPoint; }
        }
        #endregion

        #region protected methods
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
            // Each handler is removed before it is added, so activating the tool again does not
            // subscribe it twice and fire it twice per event.
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MapClick += MapHook_MapClick;
            MapCtrl.MouseMove -= MapHook_MouseMove;
            MapCtrl.MouseMove += MapHook_MouseMove;
            return true;
        }

        protected override void MapHook_KeyDown(object sender, KeyEventArgs e)
        {
            // While Shift is held the mouse-move handler is detached, so mouse movement no longer
            // reaches it until the matching key-up adds it back.
            if (e.KeyCode == Keys.ShiftKey)
            {
                MapCtrl.MouseMove -= MapHook_MouseMove;
            }
            base.MapHook_KeyDown(sender, e);
        }

        protected override void MapHook_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ShiftKey)
            {
                MapCtrl.MouseMove += MapHook_MouseMove;
            }
            base.MapHook_KeyUp(sender, e);
        }
        /// <summary>
        /// Occured when user click on map
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // Because && binds tighter than ||, the click is ignored if it is not a left click, or
            // if both snapped ids are empty, or if there is neither a snapped table nor a snapped
            // layer name; for example, a left click with SnappingMuid set but SnappingTable null
            // and SnappingLayerName empty does nothing.
            if (e.MouseButton != MapMouseButton.Left ||
                string.IsNullOrEmpty(SnappingMuid) && string.IsNullOrEmpty(SnappingFeatureId) ||
                SnappingTable == null && string.IsNullOrEmpty(SnappingLayerName))
            {
                return;
            }
            // For a new selection, each previously selected table or layer name is entered with an
            // empty list before the stored selections are cleared; a name present in both stores
            // would make Add throw ArgumentException.
            var selectionDict = new Dictionary<string, List<string>>();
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
            // Both branches can run, so a click that has both a snapped table and a snapped layer
            // name updates both the database and the non-database selections.
            if (SnappingTable != null)
            {
                UpdateDbMuids(new Dictionary<string, IEnumerable<string>>{{SnappingTable.TableName, new[] { SnappingMuid }}});
            }
            if (!string.IsNullOrEmpty(SnappingLayerName))
            {
                UpdateNonDbFeatureIds(new Dictionary<string, IEnumerable<string>>{{SnappingLayerName, new[] { SnappingFeatureId }}});
            }
            FlushSelectionToLayer();
            // Each array has exactly one element, which is null when that source was not snapped.
            BuildNodifyParameters(selectionDict,
                                  new[] { SnappingTable == null ? null : SnappingTable.TableName },
                                  new[] { string.IsNullOrEmpty(SnappingLayerName) ? null : SnappingLayerName });
            NotifyingSelectionToOutside(selectionDict);
        }

        /// <summary>
        /// Both map handlers are detached before the base disables the tool.
        /// </summary>
        protected override void OnDisabled()
        {
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MouseMove -= MapHook_MouseMove;
            base.OnDisabled();
        }

        #endregion
    }
}
