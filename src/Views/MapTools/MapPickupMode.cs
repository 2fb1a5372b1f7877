/*
 * Lets the user pick one object on the map by pointing at it. While the mode is on, each mouse
 * move looks for the nearest object in the tables of DataTables and shows a hand cursor when one
 * is in reach. A left click passes the found id to the presenter through MapObjectIDPickedup.
 * Enabling hides every toolbar and the default context menu, and disabling brings them back; the
 * mode ends by Escape, by a right click or by a direct call. Until DataTables is set, both
 * handlers return without doing anything.
 */
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapPickupMode
    {
        #region Fields

        protected MapViewPresenter MapPresenter;
        protected WinformsMap MapHook;
        protected DevExpress.XtraBars.BarManager MainToolBarManager;
        /// <summary>
        /// Id found by the last mouse move, or null/empty when nothing was in reach; it sets the
        /// cursor shape.
        /// </summary>
        protected string SnappingMuid;
        /// <summary>
        /// Guards against double enable or disable, and makes late events return without effect
        /// once the mode is off.
        /// </summary>
        protected bool ModeEnable;
        protected MapView MapView;

        #endregion Fields

        #region Public Properties

        /// <summary>
        /// Table where the last hit was found, by mouse move or click; it keeps its old value when
        /// a lookup finds nothing.
        /// </summary>
        public IMUTable DataTable { get; protected set; }
        public IMUTable[] DataTables { get; set; }

        #endregion Public Properties

        #region Ctor

        public MapPickupMode(MapViewPresenter mapPresenter, MapView mapView,WinformsMap map, DevExpress.XtraBars.BarManager barManagerManager)
        {
            this.MapPresenter = mapPresenter;
            this.MapView = mapView;
            this.MapHook = map;
            this.MainToolBarManager = barManagerManager;
        }

        #endregion Ctor

        #region Public Control Methods

		public void EnableMode()
		{
			if (ModeEnable)
				return;

			ModeEnable = true;
			// Each handler is removed before it is added, so an event never gets two subscriptions
			// to the same handler.
			MapHook.MapClick -= MapHook_MapClick;
			MapHook.MapClick += MapHook_MapClick;
			MapHook.MouseMove -= MapHook_MouseMove;
			MapHook.MouseMove += MapHook_MouseMove;
			MapHook.KeyDown -= MapHook_KeyDown;
			MapHook.KeyDown += MapHook_KeyDown;

			// BeginUpdate/EndUpdate batch the bar visibility changes into one update of the bar
			// manager.
			MainToolBarManager.BeginUpdate();
            foreach (DevExpress.XtraBars.Bar bar in MainToolBarManager.Bars)
            {
                bar.Visible = false;
            }
			MainToolBarManager.EndUpdate();

            MapView.EnableDefaultContextMenu(false);
		}

        private void MapHook_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                DisableMode();
            }
        }

        public void DisableMode()
        {
            if (!ModeEnable)
                return;

            ModeEnable = false;
            MapHook.MapClick -= MapHook_MapClick;
            MapHook.MouseMove -= MapHook_MouseMove;
            MapHook.KeyDown -= MapHook_KeyDown;

            MainToolBarManager.BeginUpdate();
            for (int i = MainToolBarManager.Bars.Count - 1; i >= 0; i--)
            {
                MainToolBarManager.Bars[i].Visible = true;
            }
            MainToolBarManager.EndUpdate();
            // A mouse move may have left the hand cursor on, so the cursor is reset here.
            MapHook.Cursor = System.Windows.Forms.Cursors.Default;
            MapView.EnableDefaultContextMenu(true);
        }

        #endregion Public Control Methods

        #region Event Handlers

        protected virtual void MapHook_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (DataTables == null || !ModeEnable)
                return;

            // Turns the pixel position into world coordinates from the current extent and the
            // control's size.
            PointShape mapPoint = ThinkGeo.MapSuite.Core.ExtentHelper.ToWorldCoordinate(MapHook.CurrentExtent, e.X, e.Y, MapHook.Width, MapHook.Height);

            // Tables are tried in array order and the first hit wins, so earlier tables take
            // precedence where objects overlap; with no hit, SnappingMuid keeps the last table's
            // empty result.
            foreach (var dataTable in DataTables)
            {
                SnappingMuid = dataTable.GetNearestMUID(mapPoint.X, mapPoint.Y, MapUtils.SelectionDistance(MapHook, 6), null);
                if (!string.IsNullOrEmpty(SnappingMuid))
                {
                    DataTable = dataTable;
                    break;
                }
            }
            // For example, a hit in the second table gives a hand cursor, and no hit in any table
            // gives the default one.
            MapHook.Cursor = string.IsNullOrEmpty(SnappingMuid) ? System.Windows.Forms.Cursors.Default : System.Windows.Forms.Cursors.Hand;
        }
        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            if (DataTables == null || !ModeEnable)
                return;

            // A right click ends the mode without picking anything.
            if (e.MouseButton == MapMouseButton.Right)
            {
                DisableMode();

                return;
            }
            // The click does its own lookup at the clicked point rather than reusing SnappingMuid,
            // with the same table order and distance.
            foreach (var dataTable in DataTables)
            {
                string muid = dataTable.GetNearestMUID(e.WorldX, e.WorldY, MapUtils.SelectionDistance(MapHook, 6), null);
                if (!string.IsNullOrEmpty(muid))
                {
                    // The mode stays on after a pick, so several objects can be picked in turn; a
                    // click that finds nothing changes nothing.
                    MapPresenter.MapObjectIDPickedup(muid);
                    DataTable = dataTable;
                    return;
                }
            }
            return;
        }

        #endregion Event Handlers
    }
}
