/*
 * Centers the map on the extent of the current selection, keeping the current scale, and is
 * enabled only while something is selected.
 */
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{

    internal class MapToolPanToSelection : MapToolBase
    {
        public override MapToolType ToolType
        {
            get { return MapToolType.PanToSelection; }
        }

        protected override void OnClicked()
        {
            var newCenter = MapPresenter.View.GetSelectionLayerExtent();
            // A null extent leaves the map where it is.
            if (newCenter == null)
                return;

            MapCtrl.CenterAt(newCenter.GetCenterPoint());
            MapRefresh();
        }

        protected override bool IsEnable()
        {
            // Database and non-database selections both count.
            return MapToolSelectorBase.SelectionMuids.Count + MapToolSelectorBase.SelectionNonDbFeatureIds.Count > 0 && base.IsEnable();
        }
    }
}
