/*
 * Links a demand allocation record to a junction or a pipe in two clicks. The first click, made
 * while not connecting, takes the current SnappingMuid as the demand allocation and enters the
 * connecting state. Mouse moves then snap to the nearest junction, or failing that the nearest
 * pipe, and the second click writes the link. Commit and cancel both reset the connection state
 * and the cursors, but only commit writes to the database.
 */
using System;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using System.Windows.Forms;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools.WDTools
{
    class MapToolWDDemAllocConnection : MapToolEditBase
    {
        /// <summary>
        /// MUID of the demand allocation picked by the first click; null outside the connecting
        /// state.
        /// </summary>
        private string _demAllocMuid;
        private bool _isConnecting;
        /// <summary>
        /// Closest point on the snapped pipe. It is non-null only when the current snap target is a
        /// pipe found with a feature, and this is how UpdateDataBase tells a pipe from a junction.
        /// </summary>
        private PointShape _linkConnectPoint;
        /// <summary>
        /// Cursor shown when nothing is snapped, while _snapCursor is shown when something is;
        /// while connecting they become PanNorth and Hand.
        /// </summary>
        private Cursor _curCursor;
        private Cursor _snapCursor;


        public override MapToolType ToolType
        {
            get { return MapToolType.ConnectDemAlloc; }
        }

        protected override MUModelOption[] BelongingModels
        {
            get { return new[] { MUModelOption.WaterDistribution }; }
        }

       #region Override of MapToolBase

        protected override bool OnActivated()
        {
            if (!base.OnActivated()) { return false; }
            // Removing before adding keeps a single subscription when the tool is activated more
            // than once.
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MapClick += MapHook_MapClick;
            _curCursor = Cursors.Default;
            _snapCursor = Cursors.UpArrow;
            return true;
        }

        protected override bool IsEnable()
        {
            // Enabled only for the mw_DemAlloc table with a target layer; no base enable check is
            // combined here.
            return TargetDbLayer != null && MuTable.TableName == "mw_DemAlloc";
        }

        protected override void CancelEditing()
        {
            SnappingMuid = null;
            _isConnecting = false;
            _linkConnectPoint = null;
            _demAllocMuid = null;
            _curCursor = Cursors.Default;
            _snapCursor = Cursors.UpArrow;
            MapCtrl.Cursor = _curCursor;
        }

        protected override void CommitEditing()
        {
            UpdateDataBase(SnappingMuid);
            SnappingMuid = null;
            _isConnecting = false;
            _linkConnectPoint = null;
            _demAllocMuid = null;
            _curCursor = Cursors.Default;
            _snapCursor = Cursors.UpArrow;
            MapCtrl.Cursor = _curCursor;
        }

        /// <summary>
        /// Writes the connection inside one transaction and returns the command from
        /// EndTransaction. With no pipe point it stores ConnectionTypeNo 1 and JunctionID;
        /// otherwise it stores ConnectionTypeNo 2 and PipeID. locationMuid must be a string.
        /// </summary>
        protected override IDBCommand UpdateDataBase(object locationMuid)
        {
            MuTable.DataTables.BeginTransaction();
            if (_linkConnectPoint == null)
            {
                MuTable.SetValueByCommand(_demAllocMuid, "ConnectionTypeNo", "1", null, true, true, null);
                MuTable.SetValueByCommand(_demAllocMuid, "JunctionID", (string)locationMuid, null, true, false, null);
            }
            else
            {
                MuTable.SetValueByCommand(_demAllocMuid, "ConnectionTypeNo", "2", null, true, true, null);
                MuTable.SetValueByCommand(_demAllocMuid, "PipeID", (string)locationMuid, null, true, false, null);
            }
            return (IDBCommand)MuTable.DataTables.EndTransaction();
        }

        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            if (_isConnecting)
            {
                // A click with nothing snapped keeps the connecting state so the user can click
                // again.
                if (string.IsNullOrEmpty(SnappingMuid))
                    return;

                CommitEditing();
            }
            else
            {
                // Start connecting...
                if (string.IsNullOrEmpty(SnappingMuid)) return;

                if (TargetDbLayer != null)
                {
                    _isConnecting = true;
                    _curCursor = Cursors.PanNorth;
                    _snapCursor = Cursors.Hand;
                    // SnappingMuid is cleared so that the next mouse move must find a junction or
                    // pipe before a second click can commit. The new cursors appear on that mouse
                    // move through SetToolCursor.
                    _demAllocMuid = SnappingMuid;
                    SnappingMuid = null;
                    _linkConnectPoint = null;
                }
            }
        }

        protected override void MapHook_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isConnecting)
            {
                // Moving link connection...
                _linkConnectPoint = null;
                // The pipe point is reset first so that a junction hit leaves it null; the pointer
                // position is converted from screen pixels to world coordinates.
                var location = ExtentHelper.ToWorldCoordinate(MapCtrl.CurrentExtent, e.X, e.Y, MapCtrl.Width, MapCtrl.Height); 
                // find Junction
                SnappingMuid = MapPresenter.DataTables["mw_Junction"].GetNearestMUID(location.X, location.Y, MapUtility.MapUtils.SelectionDistance(MapCtrl, 6));
                // Junctions take priority over pipes: the pipe lookup runs only when no junction
                // lies within the selection distance.
                if (String.IsNullOrEmpty(SnappingMuid))
                {
                    SnappingMuid = MapPresenter.DataTables["mw_Pipe"].GetNearestMUID(location.X, location.Y, MapUtility.MapUtils.SelectionDistance(MapCtrl, 6));
                    var feature = GetDbTargetLayer("mw_Pipe").GetFeature(SnappingMuid);
                    if (feature != null)
                    {
                        var lineShape = (LineShape)feature.GetShape();
                        _linkConnectPoint = lineShape.GetClosestPointTo(new PointShape(location.X, location.Y), MapCtrl.MapUnit);
                    }
                }
                SetToolCursor(!string.IsNullOrEmpty(SnappingMuid));
            }
            else
            {
                base.MapHook_MouseMove(sender, e);
            }
        }

        protected override void SetToolCursor(bool bSet)
        {
            MapCtrl.Cursor = bSet ? _snapCursor : _curCursor;
        }

        protected override void OnDisabled()
        {
            // The click handler is detached and the cursors reset before base teardown runs.
            MapCtrl.MapClick -= MapHook_MapClick;
            _curCursor = Cursors.Default;
            _snapCursor = Cursors.Default;
            MapCtrl.Cursor = Cursors.Default;
            base.OnDisabled();
        }

        #endregion
    }
}
