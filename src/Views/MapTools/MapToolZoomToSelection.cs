using LANNOLOR.Welrilio.MapView.Views.MapUtility;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// 缩放至当前选择
    /// </summary>
    internal class MapToolZoomToSelection : MapToolBase
    {
        /// <summary>
        /// Gets the type of the tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.ZoomToSelection; }
        }

        /// <summary>
        /// Called when [clicked].
        /// </summary>
        protected override void OnClicked()
        {
            // A null extent means nothing is selected, so the view stays as it is.
            var extent = MapPresenter.View.GetSelectionLayerExtent();

            if (extent == null)
            {
                return;
            }

            SetMapCurrentExtent(extent, true);
        } 

        /// <summary>
        /// Determines whether this instance is enable.
        /// </summary>
        /// <returns></returns>
        protected override bool IsEnable()
        {
            // The tool is enabled only when database rows or other features are selected and the
            // base tool is also enabled.
            return (MapToolSelectorBase.SelectionMuids.Count + MapToolSelectorBase.SelectionNonDbFeatureIds.Count > 0) && base.IsEnable();
        }
    }
}
