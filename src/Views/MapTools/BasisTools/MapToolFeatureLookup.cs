/*
 * Provides feature lookup through a popup grid: the attached layer is mapped to a data table, the
 * grid shows that table each time the popup opens, and double-clicking a row puts the feature id
 * in the edit box and zooms the map to that feature. SetupTarget sets the table state that the
 * popup and double-click handlers read. Until a layer with a mapped table is attached,
 * double-clicking does nothing.
 */
using System;
using System.ComponentModel;
using ThinkGeo.MapSuite.Core;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Msm = LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.DbEditorCommon.Forms;
using LANNOLOR.Welrilio.DataModule.Interface;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using DevExpress.XtraEditors.Controls;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools.BasisTools
{
    internal class MapToolFeatureLookup : MapToolNoClickBase
    {
        /// <summary>
        /// Table of the attached layer; null when no layer is attached or the layer has no table
        /// mapping.
        /// </summary>
        private IMUTable _muTable;
        private IDSelectionGrid _gridCtrl;
        private BarEditItem _barEdititem;
        /// Indicating the type of map tool
        public override MapToolType ToolType
        {
            get { return MapToolType.FeatureLookup; }
        }

        /// Binding handle for control event
        internal override void BindingControlEvent(Component control)
        {
            _barEdititem = control as BarEditItem;
            if (_barEdititem != null)
            {
                // The first child of the popup container is cast to the selection grid, so the
                // cast throws if any other control is placed first.
                _gridCtrl = (IDSelectionGrid)((RepositoryItemPopupContainerEdit)_barEdititem.Edit).PopupControl.Controls[0];
                _gridCtrl.CellDoubleClick += OnGridCellDoubleClick;
                ((RepositoryItemPopupContainerEdit)_barEdititem.Edit).QueryPopUp += OnQueryPopup;
                ((RepositoryItemPopupContainerEdit)_barEdititem.Edit).QueryDisplayText += OnQueryDisplayText;
            }
            base.BindingControlEvent(control);
        }

        private void OnGridCellDoubleClick(object sender, EventArgs e)
        {
            if (_muTable == null) return;
            string fid = _gridCtrl.SelectedID;
            if (string.IsNullOrEmpty(fid)) return;
            // The box shows the id as plain text through OnQueryDisplayText.
            _barEdititem.EditValue = fid;

            Feature f = Msm.ActiveModel.GetDbTargetLayer(_muTable.TableName).GetFeature(fid);
            // Passing true redraws the map after SetMapCurrentExtent has fitted the feature's box
            // to the map's scale limits.
            MapToolBase.SetMapCurrentExtent(f.GetBoundingBox(), true);
        }

        private void OnQueryDisplayText(object sender, QueryDisplayTextEventArgs e)
        {
            if (e.EditValue != null) e.DisplayText = e.EditValue.ToString();
        }

        private void OnQueryPopup(object sender, CancelEventArgs e)
        {
            // Set on every popup so the grid always shows the table picked by the latest
            // SetupTarget, or no table.
            _gridCtrl.Table = _muTable;
        }

        protected override void SetupTarget(string layerName)
        {
            // The state is reset before the name is checked, so an empty or unmapped layer leaves
            // no table and an empty box.
            _muTable = null;
            _barEdititem.EditValue = null;
            if (string.IsNullOrEmpty(layerName)) return;
            // Layers with no table mapping keep _muTable null, which turns the double-click
            // handler into a no-op.
            if (Msm.ActiveModel.MapLayerNameToDbTableName.ContainsKey(layerName))
            {
                string tableName = Msm.ActiveModel.MapLayerNameToDbTableName[layerName];
                _muTable = MapPresenter.DataTables[tableName];
            }
            base.SetupTarget(layerName);
        }
    }
}
