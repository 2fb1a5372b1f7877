using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// 追踪缩小
    /// </summary>
    internal class MapToolTrackZoomout : MapToolBase
    {
        /// <summary>
        /// Gets the type of the tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.ZoomOut; }
        }

        /// <summary>
        /// 当被点击时
        /// </summary>
        protected override void OnClicked()
        {
            // Each click zooms out by a fixed 30 percent and then redraws.
            MapCtrl.ZoomOut(30);
            MapRefresh();
        }
    }
}
