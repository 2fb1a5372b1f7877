/*
 * A click moves the map forward to the next extent in the map's extent history, then redraws the
 * map.
 */
using ThinkGeo.MapSuite.DesktopEdition;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    class MapToolNextView : MapToolBase
    {
        #region Public Properties

        public override MapToolType ToolType
        {
            get { return MapToolType.NextView; }
        }

        #endregion Public Properties

		#region Protected Methods

        protected override void OnClicked()
        {
            MapCtrl.ZoomToNextExtent();
            MapRefresh();
        }

		#endregion Protected Methods
    }
}
