/*
 * Lets the user choose whether flooding tools target mesh arcs or local areas, and is enabled only
 * for FM domains. It can be bound to a toolbar combo box and a ribbon edit item. A change in
 * either one attaches every flooding tool to the chosen layer ID and copies the choice into the
 * other control. SetCurDefItemType sets the choice from code.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ThinkGeo.MapSuite.Core;
using DevExpress.XtraBars;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
    using LANNOLOR.Welrilio.MapView.Views.CSMap;

    internal class MapToolFloodingMeshDefItemType : MapToolNoClickBase
    {
        #region Members

        public override MapToolType ToolType
        {
            get { return MapToolType.MeshDefItemType; }
        }

        #region MapTool members

        protected override bool IsEnable()
        {
            return base.IsEnable() && MapToolBase.FloodingService.FloodingDataContainer.Domain2DType == Domain2DType.FM;
        }
       
        /// <summary>
        /// A toolbar combo reports changes through SelectedIndexChanged and a ribbon item through
        /// EditValueChanged, and both feed the same handler; any other control is only passed to
        /// the base.
        /// </summary>
        internal override void BindingControlEvent(System.ComponentModel.Component control)
        {
            if (control is ToolStripComboBox)
            {
                (control as ToolStripComboBox).SelectedIndexChanged += OnMeshDefItemType_Changed;
            }
            else if (control is BarEditItem)
            {
                (control as BarEditItem).EditValueChanged += OnMeshDefItemType_Changed;
            }

            base.BindingControlEvent(control);
        }

        #endregion
        
        #endregion

        /// <summary>
        /// Member names double as layer IDs, and a combo index maps to them by position: 0 gives
        /// "Arcs" and 1 gives "LocalArea".
        /// </summary>
        public enum MeshDefItemType
        {
            Arcs,
            LocalArea
        }
       
        // Sequence 1: BarEditItem -> 2: ToolstripComboBox
        // In: Combobox dropdown event
        // Out: 1. refresh lines/area according to combobox selection, 
        //      2. sync the selection of the other bound combobox
        private void OnMeshDefItemType_Changed(object sender, EventArgs e)
        {
            var barItem = sender as BarEditItem;
            if (barItem != null)
            {
                // The ribbon value is expected to be a MyComboBoxItem, and the text of its Id is
                // the layer ID.
                var item = (MapToolManager.MyComboBoxItem)barItem.EditValue;
                FloodingTargetLayerAttach(item.Id.ToString());
                foreach (var comp in BindingControls)
                {
                    var item1 = comp as ToolStripComboBox;
                    if (item1 != null)
                    {
                        // The ribbon choice is mirrored into each bound toolbar combo by text.
                        item1.Text = item.Id.ToString();
                    }
                    
                }
            }
            else
            {
                var comBoBox = sender as ToolStripComboBox;
                if (comBoBox != null)
                {
                    var index = comBoBox.SelectedIndex;

                    // The index is cast to the enum, so 1 gives "LocalArea"; with no selection the
                    // index is -1 and the string is "-1".
                    var strLayerID = ((MeshDefItemType)index).ToString();
                    FloodingTargetLayerAttach(strLayerID);

                    foreach (var comp in BindingControls)
                    {
                        var item = comp as BarEditItem;
                        if (item != null)
                        {
                            // Unhooked while the value is set, so the ribbon item does not call
                            // back into this handler; it takes the item at the same index, or null
                            // when nothing is selected.
                            item.EditValueChanged -= OnMeshDefItemType_Changed;
                            item.EditValue = comBoBox.SelectedIndex >= 0 ? ((DevExpress.XtraEditors.Repository.RepositoryItemComboBox)item.Edit).Items[comBoBox.SelectedIndex] : null;
                            item.EditValueChanged += OnMeshDefItemType_Changed;
                        }
                    }
                }
            }
        }

        // targeting selected 2D mesh/local area layer, and switch other layers to selectable state
        private void FloodingTargetLayerAttach(string layerId)
        {
            // Retargets every registered flooding tool, active or not.
            foreach (var toolInstance in MapPresenter.MapToolManager.ToolsCollection)
            {
                if (toolInstance.Value is MapToolFloodingBase)
                {
                    toolInstance.Value.TargetLayerAttaching(layerId);
                }
            }
        }

        /// <summary>
        /// Updates only the bound ribbon items, then attaches flooding tools to the type's Id
        /// directly.
        /// </summary>
        internal void SetCurDefItemType(MapToolManager.MyComboBoxItem type)
        {
            foreach (var comp in BindingControls)
            {
                var item = comp as BarEditItem;
                if (item != null)
                {
                    item.EditValue = type;
                }
            }
            FloodingTargetLayerAttach(type.Id.ToString());
        } 
    }
}
