/*
 * Connects the selected load points to a network node. The tool is enabled only when the selection
 * holds exactly one entry, keyed msm_LoadPoint. While the tool is active, each mouse move looks up
 * the nearest msm_Node MUID near the cursor, stores it in _snappingMuid and shows a hand cursor if
 * one is found. A click then writes that node into every selected load point within one
 * transaction. The mouse handlers are attached on activation and detached on disable, so the move
 * and click handlers share _snappingMuid only while the tool is active.
 */
#region Using Directives

using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using System.Windows.Forms;
using System.Linq;
using ThinkGeo.MapSuite.Core;


#endregion

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolConnectLoadPointsSelection : MapToolSelectionRelatedBase
    {
        #region Variables
        /// <summary>
        /// MUID of the node nearest the cursor at the last mouse move; it is null or empty when no
        /// node is in reach, and a click then does nothing.
        /// </summary>
        private string _snappingMuid;
        #endregion

        #region Properties

        public override MapToolType ToolType { get { return MapToolType.ConnectLoadPointsSelection; } }

        protected override MUModelOption[] BelongingModels { get { return new MUModelOption[] { MUModelOption.MIKE11 }; } }

        #endregion

        #region Methods

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            // Unsubscribing before subscribing keeps a repeated activation from attaching the same
            // handler twice.
            MapCtrl.MouseMove -= MapHook_MouseMove;
            MapCtrl.MouseMove += MapHook_MouseMove;

            MapCtrl.MouseClick -= MapHook_MouseClick;
            MapCtrl.MouseClick += MapHook_MouseClick;

            return true;
        }

        protected override void OnDisabled()
        {
            MapCtrl.MouseMove -= MapHook_MouseMove;
            MapCtrl.MouseClick -= MapHook_MouseClick;
            base.OnDisabled();
        }

        protected override bool IsEnable()
        {
            // SelectionMuids must contain exactly one entry, and its key must be msm_LoadPoint;
            // any other selection disables the tool.
            if (MapToolSelectorBase.SelectionMuids.Count == 1)
            {
                if (MapToolSelectorBase.SelectionMuids.First().Key == "msm_LoadPoint")
                    return base.IsEnable();
            }
            return false;
        }

        protected override void SetToolCursor(bool bSet)
        {
            MapCtrl.Cursor = bSet ? Cursors.Hand : Cursors.Default;
        }

        #endregion

        #region Event Handlers
        void MapHook_MouseClick(object sender, MouseEventArgs e)
        {
            // A click with no node under the cursor is ignored.
            if (string.IsNullOrEmpty(_snappingMuid))
                return;

            UpdateDataBase(_snappingMuid);
        }

        void MapHook_MouseMove(object sender, MouseEventArgs e)
        {
            PointShape worldPoint = ExtentHelper.ToWorldCoordinate(MapCtrl.CurrentExtent, e.X, e.Y, MapCtrl.Width, MapCtrl.Height);
            // The screen position is converted to world coordinates, and msm_Node is searched for
            // the nearest MUID within the distance that MapUtils.SelectionDistance derives for
            // this control from 6f.
            _snappingMuid = MapPresenter.DataTables["msm_Node"].GetNearestMUID(worldPoint.X, worldPoint.Y, MapUtils.SelectionDistance(MapCtrl, 6f), null);
            SetToolCursor(!string.IsNullOrEmpty(_snappingMuid));
        }

        #endregion

        #region Override Abstract and Virtual methods

        protected override ICommand UpdateDataBase(object shape)
        {
            ICommand command;

            IMUTable table = MapPresenter.DataTables["msm_LoadPoint"];
            
            // The writes for all load points run in one transaction, and EndTransaction returns
            // the resulting command. The shape argument is not read; the node comes from
            // _snappingMuid.
            MapPresenter.DataTables.BeginTransaction();

            // Only the first selection entry is used, and IsEnable guarantees it is the only one.
            // Each of its MUIDs gets LoadConnectionTypeNo 1 and the snapped node as NodeId.
            var temp = MapToolSelectorBase.SelectionMuids.First();            
                foreach (string muid in temp.Value)
                {
                    //Update connection type and NodeId
                    table.SetValueByCommand(muid, "LoadConnectionTypeNo", "1", null, true, true, null);
                    table.SetValueByCommand(muid, "NodeId", _snappingMuid, null, true, false, null);
                }
            command = MapPresenter.DataTables.EndTransaction();

            return command;
        }

        #endregion

        
    }
}
