/*
 * Pan tool. Activating it sets single-click panning, left-drag pan and zoom with no modifier key,
 * and the pan cursor. Disabling it goes back to panning while the mouse button is down and to the
 * default cursor.
 */
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    class MapToolPan : MapToolBase
    {
        #region Public Properties

        public override MapToolType ToolType
        {
            get { return MapToolType.Pan; }
        }

        #endregion Public Properties

		#region Protected Methods

        protected override bool OnActivated()
        {
            // Panning is not set up when the base activation fails.
            if (!base.OnActivated())
                return false;
            MapCtrl.ExtentOverlay.PanMode = MapPanMode.SingleClick;
            MapCtrl.ExtentOverlay.LeftClickDragMode = MapLeftClickDragMode.PanAndZoom;
            MapCtrl.ExtentOverlay.LeftClickDragKey = System.Windows.Forms.Keys.None;

            MapCtrl.Cursor = MapToolBase.Pan;

            return true;
        }
        

        protected override void OnDisabled()
        {
            MapCtrl.ExtentOverlay.PanMode = MapPanMode.InteractivePanningWithMouseDown;
            MapCtrl.ExtentOverlay.LeftClickDragMode = MapLeftClickDragMode.PanAndZoom;
            MapCtrl.ExtentOverlay.LeftClickDragKey = System.Windows.Forms.Keys.None;

            MapCtrl.Cursor = System.Windows.Forms.Cursors.Default;

            // The base class is called only after the extent overlay and cursor are restored.
            base.OnDisabled();
        }
        #endregion Protected Methods
    }
}
