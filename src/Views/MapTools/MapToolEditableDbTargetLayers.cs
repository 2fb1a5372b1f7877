/*
 * Drives the toolbar selector for the editable database layer. Binding fills each ToolStrip or
 * DevExpress combo box with the editable layers, keyed by layer id and shown by display name, and
 * subscribes to its change event. When the user picks a layer in either kind of control, the
 * handler pushes the id to every database-interactive tool registered with the tool manager. It
 * also copies the choice into the other bound controls so both kinds stay in step.
 * SetCurEditableDbTargetLayer selects a layer and attaches it from code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.SmartParts;
using Component = System.ComponentModel.Component;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    class MapToolEditableDbTargetLayers:MapToolNoClickBase
    {
        #region Properties
        public override MapToolType ToolType
        {
            get { return MapToolType.DbTargetEditableLayer; }
        }
        #endregion

        #region Binding Controls
        [CommandHandler(CommandConstants.BindingControlEvent)]
        internal override void BindingControlEvent(Component control)
        {
            // ToolStripComboBox
            var ctrl = control as ToolStripComboBox;
            if (ctrl != null)
            {
                var cmb = (ToolStripComboBox) control;
                // Items are cleared first so binding the same control again does not list layers
                // twice.
                cmb.Items.Clear();
                Dictionary<string, string> layerIdToName = ActiveModel.MapEditableLayerNameToDisplayName;
                foreach (KeyValuePair<string, string> kvp in layerIdToName)
                {
                    cmb.Items.Add(new MapToolManager.MyComboBoxItem(kvp.Key, kvp.Value));
                }
                (control as ToolStripComboBox).SelectedIndexChanged += OnEditableDbTargetLayerChanged;
            }
            // DevExpress BarEditItem
            else
            {
                var ctrlBarEdit = control as BarEditItem;
                if (ctrlBarEdit != null)
                {
                    var cmbBarEdit = (RepositoryItemComboBox) ctrlBarEdit.Edit;
                    cmbBarEdit.Items.Clear();
                    Dictionary<string, string> layerIdToName = ActiveModel.MapEditableLayerNameToDisplayName;
                    foreach (KeyValuePair<string, string> kvp in layerIdToName)
                    {
                        cmbBarEdit.Items.Add(new MapToolManager.MyComboBoxItem(kvp.Key, kvp.Value));
                    }
                    ctrlBarEdit.EditValueChanged += OnEditableDbTargetLayerChanged;
                }
            }

            base.BindingControlEvent(control);
        }
        #endregion

        #region Event Handler
        void OnEditableDbTargetLayerChanged(object sender, EventArgs e)
        {
            var barEditItem = sender as BarEditItem;
            if (barEditItem != null)
            {
                // A cleared selection returns early, so the tools keep their current target layer.
                if (null == barEditItem.EditValue)
                    return;

                var curEditableLayerId = ((MapToolManager.MyComboBoxItem) barEditItem.EditValue).Id.ToString();

                DbInteractiveToolsTargetLayerAttach(curEditableLayerId);

                foreach (var ctrl in BindingControls)
                {
                    var cmb = ctrl as ToolStripComboBox;
                    // Only ToolStrip boxes are synced from here; other bar items are left as they
                    // are.
                    if (cmb != null)
                        cmb.Text = ((MapToolManager.MyComboBoxItem)barEditItem.EditValue).Text;
                }
            }
            else
            {
                var cmb = sender as ToolStripComboBox;
                if (cmb != null)
                {
                    // With no selected item the id is null, and that null is still passed on to
                    // the tools.
                    var layerId = cmb.SelectedItem == null ? null : ((MapToolManager.MyComboBoxItem) cmb.SelectedItem).Id.ToString();

                    DbInteractiveToolsTargetLayerAttach(layerId);

                    foreach (var ctrl in BindingControls)
                    {
                        var barItem = ctrl as BarEditItem;
                        if (null != barItem)
                        {
                            // The handler is detached while EditValue is set so the change does
                            // not re-enter this method and attach the layer again.
                            barItem.EditValueChanged -= OnEditableDbTargetLayerChanged;
                            barItem.EditValue = cmb.SelectedItem;
                            barItem.EditValueChanged += OnEditableDbTargetLayerChanged;
                        }
                    }
                }
            }
        }

        private void DbInteractiveToolsTargetLayerAttach(string layerId)
        {
            // editable layer changed, current DbInteractiveTools get attached the new editable layer
            foreach (var toolObj in MapPresenter.MapToolManager.ToolsCollection)
            {
                // Only tools deriving from MapToolDbLayerInteractiveBase are told; other tools in
                // the collection keep their targets.
                if (toolObj.Value is MapToolDbLayerInteractiveBase)
                {
                    toolObj.Value.TargetLayerAttaching(layerId);
                }
            }
        }
        #endregion

        #region Public Methods
        public void SetCurEditableDbTargetLayer(string layerId)
        {
            foreach (var ctrl in BindingControls)
            {
                var cmb = ctrl as ToolStripComboBox;
                if (cmb != null)
                {
                    // Index counts items until one with a matching id is found; with ids "a" and
                    // "b" and layerId "b" it stops at 1, while an unknown id runs to 2, equal to
                    // Items.Count, and clears the selection with -1.
                    int index = 0;
                    foreach (var item in cmb.Items)
                    {
                        if ((string) ((MapToolManager.MyComboBoxItem) item).Id == layerId)
                            break;
                        ++index;
                    }
                    // If the index changes this raises SelectedIndexChanged, which runs the
                    // handler bound in BindingControlEvent.
                    cmb.SelectedIndex = index >= cmb.Items.Count ? -1 : index;
                }
            }
            // The tools are attached directly as well, which also covers the case where no
            // ToolStrip box is bound.
            DbInteractiveToolsTargetLayerAttach(layerId);
        }
        #endregion
    }
}
