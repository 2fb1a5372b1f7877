/*
 * A click recomputes the active model's whole extent through UpdateWholeExtent and sets the map to
 * that extent.
 */
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    class MapToolFullExtent : MapToolBase
    {
        #region Public Properties

        public override MapToolType ToolType
        {
            get { return MapToolType.FullExtent; }
        }

        #endregion Public Properties

		#region Protected Methods

        protected override void OnClicked()
        {
            // The extent is recomputed on each click rather than cached.
            RectangleShape extend = MapUtility.ActiveModel.UpdateWholeExtent();
            SetMapCurrentExtent(extend, true);
        }

		#endregion Protected Methods
    }
}
