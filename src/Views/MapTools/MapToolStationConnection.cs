/*
 * This tool links a station to a network element in two clicks. It is enabled only when the target
 * table is m_Station. While picking the station, snapping comes from the base mouse-move handler,
 * and a click on a snapped station stores its MUID and enters connecting mode. In connecting mode,
 * each mouse move searches the node, link, pump, weir, orifice and valve tables in that order. The
 * first hit sets SnappingMuid and a location type code from 1 to 6. A second click on a snapped
 * element writes LocationType and LocationID to the station in one transaction and resets
 * everything to station picking.
 */
using System;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// Class MapToolStationConnection.
    /// </summary>
    internal class MapToolStationConnection : MapToolEditBase
    {
        /// <summary>
        /// The station muid
        /// </summary>
        private string _stationMuid;

        /// <summary>
        /// The is connecting
        /// </summary>
        private bool _isConnecting;

        /// <summary>
        /// Type of the location
        /// </summary>
        private int? _locationType;

        /// <summary>
        /// The current cursor
        /// </summary>
        private Cursor _curCursor;

        /// <summary>
        /// The snap cursor
        /// </summary>
        private Cursor _snapCursor;

        /// <summary>
        /// Gets the type of the tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.ConnectStation; }
        }

        /// <summary>
        /// Called when [actived].
        /// </summary>
        /// <returns><c>true</c> if the tool was activated, <c>false</c> otherwise.</returns>
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            // The click handler is detached before it is attached, so reactivating the tool never
            // doubles it.
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MapClick += MapHook_MapClick;

            _curCursor = Cursors.Default;
            _snapCursor = Cursors.UpArrow;

            return true;
        }

        /// <summary>
        /// Determines whether this instance is enable.
        /// </summary>
        /// <returns><c>true</c> if this instance is enable; otherwise, <c>false</c>.</returns>
        protected override bool IsEnable()
        {
            // Short-circuiting means MuTable is read only after TargetDbLayer is known to be
            // non-null.
            return TargetDbLayer != null && MuTable.TableName == "m_Station";
        }

        /// <summary>
        /// Cancels the editing.
        /// </summary>
        protected override void CancelEditing()
        {
            // Returns the tool to station picking without writing anything, and puts back the
            // station-picking cursors.
            SnappingMuid = null;
            _isConnecting = false;
            _locationType = null;
            _stationMuid = null;

            _curCursor = Cursors.Default;
            _snapCursor = Cursors.UpArrow;
            MapCtrl.Cursor = _curCursor;
        }

        /// <summary>
        /// Commits the editing.
        /// </summary>
        protected override void CommitEditing()
        {
            // Without a snapped target this returns at once, so connecting mode and the stored
            // station stay as they are.
            if (string.IsNullOrEmpty(SnappingMuid))
                return;

            // UpdateDataBase reads _stationMuid and _locationType, so both must be reset only
            // after this call. Its returned command is not used here.
            UpdateDataBase(SnappingMuid);

            SnappingMuid = null;
            _isConnecting = false;
            _locationType = null;
            _stationMuid = null;

            _curCursor = Cursors.Default;
            _snapCursor = Cursors.UpArrow;
            MapCtrl.Cursor = _curCursor;
        }

        /// <summary>
        /// Called when [connect links].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MapClickWinformsMapEventArgs"/> instance containing the event data.</param>
        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // In connecting mode a click commits; a click on empty space does nothing and the tool
            // keeps waiting for a target.
            if (_isConnecting)
            {
                if (string.IsNullOrEmpty(SnappingMuid))
                    return;

                CommitEditing();
            }
            else
            {
                // In station-picking mode SnappingMuid is filled by base.MapHook_MouseMove.
                if (string.IsNullOrEmpty(SnappingMuid))
                    return;

                if (TargetDbLayer != null)
                {
                    _isConnecting = true;
                    _curCursor = Cursors.PanNorth;
                    _snapCursor = Cursors.Hand;
                    _stationMuid = SnappingMuid;
                    // The snap is cleared so that the station itself cannot be committed as its
                    // own location before a mouse move finds a target.
                    SnappingMuid = null;
                    _locationType = null;
                }
            }
        }

        /// <summary>
        /// Called when [map hook mouse move].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        protected override void MapHook_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isConnecting)
            {
                // Reset on every move, so a type found at an earlier position never pairs with a
                // later snap.
                _locationType = null;

                // Converts the mouse pixel position into world coordinates of the current extent,
                // which the nearest-MUID lookups need.
                PointShape worldPoint = ExtentHelper.ToWorldCoordinate(MapCtrl.CurrentExtent, e.X, e.Y,
                    MapCtrl.Width, MapCtrl.Height);

                // Tables are tried in priority order, each with the same search distance, and the
                // first hit wins. For example, with a node and a link both in range, the node is
                // taken with type 1.
                SnappingMuid = MapPresenter.DataTables["msm_Node"].GetNearestMUID(worldPoint.X, worldPoint.Y,
                    MapUtility.MapUtils.SelectionDistance(MapCtrl, 6), null);

                if (!string.IsNullOrEmpty(SnappingMuid))
                {
                    _locationType = 1;
                    SetToolCursor(true);
                }
                else
                {
                    SnappingMuid = MapPresenter.DataTables["msm_Link"].GetNearestMUID(worldPoint.X, worldPoint.Y,
                        MapUtility.MapUtils.SelectionDistance(MapCtrl, 6), null);
                    if (!string.IsNullOrEmpty(SnappingMuid))
                    {
                        _locationType = 2;
                        SetToolCursor(true);
                    }
                    else
                    {
                        SnappingMuid = MapPresenter.DataTables["msm_Pump"].GetNearestMUID(worldPoint.X, worldPoint.Y,
                            MapUtility.MapUtils.SelectionDistance(MapCtrl, 6), null);
                        if (!string.IsNullOrEmpty(SnappingMuid))
                        {
                            _locationType = 3;
                            SetToolCursor(true);
                        }
                        else
                        {
                            SnappingMuid = MapPresenter.DataTables["msm_Weir"].GetNearestMUID(worldPoint.X, worldPoint.Y,
                                MapUtility.MapUtils.SelectionDistance(MapCtrl, 6), null);
                            if (!string.IsNullOrEmpty(SnappingMuid))
                            {
                                _locationType = 4;
                                SetToolCursor(true);
                            }
                            else
                            {
                                SnappingMuid = MapPresenter.DataTables["msm_Orifice"]
                                    .GetNearestMUID(worldPoint.X, worldPoint.Y,
                                        MapUtility.MapUtils.SelectionDistance(MapCtrl, 6), null);
                                if (!string.IsNullOrEmpty(SnappingMuid))
                                {
                                    _locationType = 5;
                                    SetToolCursor(true);
                                }
                                else
                                {
                                    SnappingMuid = MapPresenter.DataTables["msm_Valve"]
                                        .GetNearestMUID(worldPoint.X, worldPoint.Y,
                                            MapUtility.MapUtils.SelectionDistance(MapCtrl, 6), null);
                                    if (!string.IsNullOrEmpty(SnappingMuid))
                                    {
                                        _locationType = 6;
                                        SetToolCursor(true);
                                    }
                                    else
                                    {
                                        // No table had a hit: SnappingMuid keeps the empty result
                                        // of the last lookup and _locationType stays null, so a
                                        // click now commits nothing.
                                        SetToolCursor(false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                base.MapHook_MouseMove(sender, e);
            }
        }

        /// <summary>
        /// Sets the tool cursor.
        /// </summary>
        /// <param name="bSet">set when bSet is true.</param>
        protected override void SetToolCursor(bool bSet)
        {
            // Picks the snap cursor or the normal cursor of the current mode; both fields are
            // swapped when the mode changes.
            MapCtrl.Cursor = bSet ? _snapCursor : _curCursor;
        }

        /// <summary>
        /// Updates the data base.
        /// </summary>
        /// <param name="locationMuid">The muid of the location the station is connected to.</param>
        protected override IDBCommand UpdateDataBase(object locationMuid)
        {
            // Without a location type this returns null before any transaction is opened.
            if (!_locationType.HasValue)
                return null;

            // Both writes share one transaction, and its result is returned. LocationType is
            // written as the decimal text of the code, for example "3" for a pump.
            MuTable.DataTables.BeginTransaction();
            MuTable.SetValueByCommand(_stationMuid, "LocationType", _locationType.ToString(), null, true, true);
            MuTable.SetValueByCommand(_stationMuid, "LocationID", (string) locationMuid, null, true, false);
            return MuTable.DataTables.EndTransaction();
        }

        /// <summary>
        /// Called when [disabled].
        /// </summary>
        protected override void OnDisabled()
        {
            // Detaches the click handler and restores default cursors before the base class
            // disables the tool.
            MapCtrl.MapClick -= MapHook_MapClick;

            _curCursor = Cursors.Default;
            _snapCursor = Cursors.Default;
            MapCtrl.Cursor = Cursors.Default;
            base.OnDisabled();
        }
    }
}
