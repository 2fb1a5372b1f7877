/*
 * Deletes a 2D boundary when the map is clicked while a feature is snapped, removing it from the
 * mesh or grid boundary container and from the target layer by the same Id. The click handler is
 * attached on activation and detached on disable, and SetupTarget picks which layer and overlay
 * the tool works on.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using LANNOLOR.Welrilio.MapView.Interface;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolFlooding2DBoundaryDelete : MapToolFloodingBase
    {
        #region Implementation of IMapTool

        /// <summary>
        /// Gets the tool type (e.g. MapToolType.Pan)
        /// </summary>
        public override MapToolType ToolType
        {
            get { return MapToolType.Delete2DBoundary; }
        }

        /// <summary>
        /// Executes the need when the tool is activated
        /// </summary>
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            // Removing before adding keeps a single click subscription if the tool is activated
            // twice.
            MapToolBase.MapCtrl.MapClick -= MapHook_MapClick;
            MapToolBase.MapCtrl.MapClick += MapHook_MapClick;

            return true;
        }

        /// <summary>
        /// Executes the need when the tool is disabled
        /// </summary>
        protected override void OnDisabled()
        {
            MapToolBase.MapCtrl.MapClick -= MapHook_MapClick;

            base.OnDisabled();
        }

        #endregion

        protected override void SetToolCursor(bool bSet)
        {
            MapToolBase.MapCtrl.Cursor = bSet ? Cursors.Cross : Cursors.Default;
        }

        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // SnappedFeature comes from the base tool; a click with nothing snapped changes
            // nothing.
            if (SnappedFeature != null)
            {
                MapToolBase.MapPresenter.UpdateFloodingDataFromMap = true;
                // The feature Id is the key of the boundary record, so the same Id removes both
                // the record and the map feature.
                if (FMModel)
                    MapToolBase.floodingService.M21FMContainer.Boundaries.RemoveBoundary(SnappedFeature.Id);
                else
                    MapToolBase.floodingService.M21Container.Boundaries.RemoveBoundary(SnappedFeature.Id);

                MapToolBase.MapPresenter.UpdateFloodingDataFromMap = false;
                TargetLayer.InternalFeatures.Remove(SnappedFeature.Id);
                MapToolBase.MapCtrl.Refresh(TargetOverlay);
            }
            
        }

        protected override void SetupTarget(string layerName)
        {
            // Layer names 1 to 3 select the grid boundary layer and overlay, 4 the mesh ones; any
            // other name leaves both targets as they were.
            switch (layerName)
            {
                case "1":
                case "2":
                case "3":
                    TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridBoundary2DLayer;
                    TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridBoundary2DOverlay;
                    return;
                case "4":
                    TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshBoundary2DLayer;
                    TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshBoundary2DOverlay;
                    break;
            }
        }
    }
}
