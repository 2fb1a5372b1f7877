using System.Windows.Forms;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{

    /// <summary>
    /// 追踪放大
    /// </summary>
    internal class MapToolTrackZoomin : MapToolBase
    {
        /// <summary>
        /// Gets the type of the tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.TrackZoomIn; }
        }
        /// <summary>
        /// Called when [activated].
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
            {
                return false;
            }
            // Rubber-band tracking with left drag lets a dragged box set the new extent.
            MapCtrl.ExtentOverlay.PanMode = MapPanMode.TrackRubber;
            // These drag settings hold only while the tool is active; OnDisabled puts back
            // click-or-track with no drag key.
            MapCtrl.ExtentOverlay.LeftClickDragMode = MapLeftClickDragMode.Track;
            MapCtrl.ExtentOverlay.LeftClickDragKey = Keys.LButton;
            return true;
        }

        /// <summary>
        /// Called when [disabled].
        /// </summary>
        protected override void OnDisabled()
        {
            // Restores the default extent behaviour so later tools do not zoom on drag.
            MapCtrl.ExtentOverlay.PanMode = MapPanMode.ClickOrTrack;
            MapCtrl.ExtentOverlay.LeftClickDragMode = MapLeftClickDragMode.Pan;
            MapCtrl.ExtentOverlay.LeftClickDragKey = Keys.None;
            base.OnDisabled();
        }
    }
}
