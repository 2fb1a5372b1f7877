/*
 * Fills a toolbar combo box with the active model's editable layers and, when one is picked, makes
 * it the target of the FeatureLookup tool. BindingControlEvent loads the items and hooks the
 * value-changed handler. The handler and SetCurEditableDbTargetLayer both find the lookup tool in
 * the shared tool manager's collection and call its TargetLayerAttaching.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using System;
using MapToolManager = LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolManager;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools.BasisTools
{
    /// <summary>
    /// The empty click binding inherited here means this tool reacts only to the combo box value
    /// changing, never to a button click.
    /// </summary>
    internal class MapToolFeatureLayerToLookup : MapToolNoClickBase
    {
        /// Indicating the type of map tool
        public override MapToolType ToolType
        {
            get { return MapToolType.FeatureLayerToLookup; }
        }

        /// Binding handle for control event
        internal override void BindingControlEvent(Component control)
        {
            var cmbBox = control as BarEditItem;
            if (cmbBox != null)
            {
                ((RepositoryItemComboBox)cmbBox.Edit).Items.Clear();
                Dictionary<string, string> layerList = MapUtility.ActiveModel.MapEditableLayerNameToDisplayName;
                foreach (var item in layerList)
                {
                    ((RepositoryItemComboBox)cmbBox.Edit).Items.Add(new MapToolManager.MyComboBoxItem(item.Key, @item.Value));
                }
                cmbBox.EditValueChanged += OnLookupDbTargetLayerChanged;
            }
            base.BindingControlEvent(control);
        }

        private void OnLookupDbTargetLayerChanged(object sender, EventArgs e)
        {
            var cmbBox = sender as BarEditItem;
            if (cmbBox != null)
            {
                if (cmbBox.EditValue == null) return; //MapTool Cleared. To avoid the multiple entrances to go throught the code twice.
                // The item's Id is a key from MapEditableLayerNameToDisplayName, so the lookup
                // tool gets a layer name, which its SetupTarget maps to a database table.
                string layerId = ((MapToolManager.MyComboBoxItem)cmbBox.EditValue).Id.ToString();
                MapPresenter.MapToolManager.ToolsCollection[MapToolType.FeatureLookup].TargetLayerAttaching(layerId);
            }
        }

        public void SetCurEditableDbTargetLayer(string layerId)
        {
            MapPresenter.MapToolManager.ToolsCollection[MapToolType.FeatureLookup].TargetLayerAttaching(layerId);
        }
    }
}
