using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// The map tool for previous view.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This tool zoom in and zoom out map to previous view.
    /// </para>
    /// </remarks>
    /// <summary xml:lang="zh-cn">
    /// 视图是上一视图的工具。
    /// </summary>
    /// \ingroup MapViewTools
    internal class MapToolPreviousView : MapToolBase
    {
        #region public properties

        /// <summary>
        /// Gets the registration name of the map tool.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This is used to uniquely identify the tool, e.g when it gets invoked by a menu item.
        /// </para>
        /// </remarks>
        /// <summary xml:lang="zh-cn">
        /// 获取工具的注册名。
        /// </summary>
        public override MapToolType ToolType
        {
            get { return MapToolType.PreviousView; }
        }
        #endregion
        #region protected method
        /// <summary>
        /// Called when the tool was clicked by the user.
        /// </summary>
        /// <summary xml:lang="zh-cn">
        /// 当用户点击工具时被调用。
        /// </summary>
        protected override void OnClicked()
        {
            // Only the extent changes here; the refresh that follows redraws the map at that
            // extent.
            MapCtrl.ZoomToPreviousExtent();
            MapRefresh();
        }
        #endregion
    }
}
