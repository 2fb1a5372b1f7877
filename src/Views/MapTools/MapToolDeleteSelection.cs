/*
 * A toolbar action that deletes all objects in the current selection, run by a click or by the
 * Delete key. While the presenter's data tables are read-only, it only shows a warning. Otherwise
 * it deletes the selected ids table by table inside one transaction, in the order given by
 * ActiveModel.MapDeleteSelectionTableOrder. It then clears the selection and updates the controls.
 * The tool is enabled only while the selection holds at least one table entry.
 */
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    class MapToolDeleteSelection : MapToolBase
    {
        #region Public Properties
        public override MapToolType ToolType
        {
            get { return MapToolType.DeleteSelection; }
        }
        #endregion Public Properties

        #region Protected Methods

        protected override void OnClicked()
        {
            // While the tables report read-only, the user is warned and no data or selection
            // changes.
            if (MapPresenter.DataTables.IsReadOnly)
            {
                System.Windows.Forms.MessageBox.Show("Can't perform the operation while data tables validation is on going in background.\r\n" +
                                                     "Please wait a few seconds and try it again.",
                    "Warning",System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // The active tool is switched off and the buttons unchecked before any data is
            // deleted.
            DisableCurrentTool();
            UpdateButtonsCheck(false);
            // Clearing the selection layer does not change what gets deleted: UpdateDataBase reads
            // the ids from SelectionMuids.
            MapToolSelectorBase.ClearSelectionLayer();
            UpdateDataBase(null);
            // The selection tools hear of the change again, now that the selection is empty.
            MapToolSelectorBase.NotifyingSelectionToOutside();
            // The selection is empty now, so this tool turns itself off through IsEnable.
            UpdateControlsStatus();
        }

        protected override bool IsEnable()
        {
            // Both the selection and the base class's own conditions must allow it.
            return (MapToolSelectorBase.SelectionMuids.Count > 0) && base.IsEnable();
        }

        public override void Initialize()
        {
            base.Initialize();
            // This tool is never the active one, so its key handler is hooked here, whichever tool
            // is active.
            MapCtrl.KeyDown -= MapHook_KeyDown;
            MapCtrl.KeyDown += MapHook_KeyDown;
        }

        protected override void MapHook_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The Delete key only acts when the tool would be enabled by a click. The base handler
            // is left to the active tool.
            if (e.KeyCode == System.Windows.Forms.Keys.Delete && IsEnable())
            {
                OnClicked();
            }
        }


        #endregion Protected Methods

        /// <summary>
        /// Sums the ids over all selected tables; for example {Node: {a, b}, Link: {c}} gives 3.
        /// </summary>
        long GetSelectionFeatureCount()
        {
            long num = 0;
            foreach (HashSet<string> muidList in MapToolSelectorBase.SelectionMuids.Values)
                num += muidList.Count;
            return num;
        }

        #region Private Methods

        /// <summary>
        /// Deletes only the tables named in the model's order list, in that order. Selected ids of
        /// other tables are not deleted, but they are still cleared from the selection below.
        /// </summary>
        protected ICommand UpdateDataBase(object shape)
        {
            Dictionary<string, HashSet<string>> __MuidSelectedList = MapToolSelectorBase.SelectionMuids;
            
            // The transaction groups all deletions so that EndTransaction returns them as one
            // command.
            MapPresenter.DataTables.BeginTransaction();

            foreach (var tableName in ActiveModel.MapDeleteSelectionTableOrder)
            {
                if (__MuidSelectedList.ContainsKey(tableName))
                {
                    IMUTable dataTable = MapPresenter.DataTables[tableName];
                    HashSet<string> dataMuids = __MuidSelectedList[tableName];

                    // Null or empty id sets are skipped, so an entry with no ids writes nothing.
                    if (dataMuids != null && dataMuids.Count > 0)
                        dataTable.MultiDeleteByCommand(dataMuids.ToList(), null,true,false);
                }
            }

            // Clearing inside the transaction leaves IsEnable false and gives an empty selection
            // to the notification that follows in OnClicked.
            MapToolSelectorBase.SelectionMuids.Clear();

            // The command is returned, but OnClicked does not use it.
            var res = MapPresenter.DataTables.EndTransaction();
            
            return res;
        }
        #endregion Private Methods
    }
}
