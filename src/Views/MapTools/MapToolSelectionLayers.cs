/*
 * Keeps the list of layers the selection tools may pick from, with a checked flag for each. A
 * toolbar or ribbon button opens a docked form over that list. SetSelectionLayers rebuilds the
 * list: null lists every model layer and every custom overlay whose first layer is a feature
 * layer, all checked, and attaches selection tools with null. Otherwise it copies the given map
 * and passes the checked IDs as one comma-joined string. Adding or removing a layer copies the
 * list, edits the copy and applies it again.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using System;
    using System.Windows.Forms;
    using LANNOLOR.Welrilio.MapView.Views.MapUtility;
    using DevExpress.XtraBars;

    internal class MapToolSelectionLayers : MapToolBase
    {
        /// <summary>
        /// Created on the first click and reused afterwards.
        /// </summary>
        private SelectionLayersForm _selectionLayersForm;
        /// <summary>
        /// Maps layer ID to whether it is checked; the form receives this same dictionary instance.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, bool> _selectionLayerIDs = new System.Collections.Generic.Dictionary<string, bool>();

        public override MapToolType ToolType
        {
            get { return MapToolType.DbTargetSelectionLayer; }
        }
        
        internal override void BindingControlEvent(System.ComponentModel.Component control)
        {
            var bbi = control as BarButtonItem;
            if (bbi != null)
                bbi.ItemClick += OnSelectionTargetLayerItem_Click;
            else
            {
                var tsi = control as ToolStripButton;
                if (tsi != null)
                    tsi.Click += OnSelectionTargetLayerItem_Click;
            }

            base.BindingControlEvent(control);
        }

        // 1. add layers from current model
        private void OnSelectionTargetLayerItem_Click(object sender, EventArgs e)
        {
            if (_selectionLayersForm == null)
            {
                // Both paths hand over the same dictionary, which SetSelectionLayers clears and
                // refills in place.
                _selectionLayersForm = new SelectionLayersForm(_selectionLayerIDs, MapPresenter, this);
            }
            else
            {
                _selectionLayersForm.SetSelectionLayerIDs(_selectionLayerIDs);
            }
            MapPresenter.WorkItem.Workspaces["DockManagerWorkspace"].Show(_selectionLayersForm);
        }
        
        // targeting selected layers, and switch other layers to selectable state
        private void SelectionToolsTargetLayerAttach(string layerId)
        {
            foreach (var toolInstance in MapPresenter.MapToolManager.ToolsCollection)
            {
                if (toolInstance.Value is MapToolSelectorBase)
                {
                    toolInstance.Value.TargetLayerAttaching(layerId);
                }
            }
        }

        internal void SetSelectionLayers(System.Collections.Generic.Dictionary<string, bool> selectionLayers)
        {
            // Cleared in place rather than replaced, so the form holding this instance sees the
            // new entries.
            _selectionLayerIDs.Clear();
            if (selectionLayers == null)
            {
                foreach (var strShortPath in ActiveModel.MapLayerNameToDisplayName.Keys)
                {
                    _selectionLayerIDs.Add(strShortPath, true);
                }
                foreach (var kvp in MapPresenter.CustomOverlaysManager.CustomOverlays)
                {
                    var layerOverlay = kvp.Value as ThinkGeo.MapSuite.DesktopEdition.LayerOverlay;
                    // Only the first layer of a custom overlay decides whether it is listed; an
                    // overlay with no layers is left out.
                    if (layerOverlay != null && layerOverlay.Layers.Count > 0 && layerOverlay.Layers[0] is ThinkGeo.MapSuite.Core.FeatureLayer)
                        _selectionLayerIDs.Add(kvp.Key, true);
                }
                // Null rather than an ID list is passed to every selection tool.
                SelectionToolsTargetLayerAttach(null);
            }
            else
            {
                // For example {"A": true, "B": false, "C": true} gives "A,C,", trailing comma
                // included.
                var selectIDs = new System.Text.StringBuilder();
                foreach (var kv in selectionLayers)
                {
                    _selectionLayerIDs.Add(kv.Key, kv.Value);
                    if (kv.Value)
                    {
                        selectIDs.Append(kv.Key);
                        selectIDs.Append(",");
                    }
                }
                SelectionToolsTargetLayerAttach(selectIDs.ToString());
            }
        }


        internal void SelectionLayersAdded(string layerName)
        {
            // The initializer calls Add, so a layerName already listed throws a duplicate key
            // exception.
            var newOverLays = new System.Collections.Generic.Dictionary<string, bool>(_selectionLayerIDs) {{layerName, true}};
            // A copy is passed because SetSelectionLayers clears the field before reading its
            // argument; passing the field itself would empty the list.
            SetSelectionLayers(newOverLays);
        }

        internal void SelectionLayersRemoved(string layerName)
        {
            var newOverLays = new System.Collections.Generic.Dictionary<string, bool>(_selectionLayerIDs);
            // Removing a name that is not listed changes nothing, and the list is still reapplied
            // as an explicit comma-joined selection.
            newOverLays.Remove(layerName);
            SetSelectionLayers(newOverLays);
        }
    }
}
