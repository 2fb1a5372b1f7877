/*
 * Selects 2D flooding boundaries on the map and maps the selected feature back to its boundary
 * data object. SetupTarget points the tool at the grid or mesh boundary layer depending on the
 * domain type. GetSelectedDataObject looks up the snapped feature's boundary in the container
 * chosen by FMModel. The static ShowSelectionOnMap copies the features with the given ids into the
 * shared boundary selection layer.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using System;
    using System.Linq;
    using System.Windows.Forms;

    using LANNOLOR.Welrilio.DataModule.Interface;
    using LANNOLOR.Welrilio.Flooding.Interface;
    using LANNOLOR.Flooding.Interface.DataModule;

    using ThinkGeo.MapSuite.Core;

    /// <summary>
    /// Map tool for selecting 2D boundaries.
    /// </summary>
    internal class MapToolFlooding2DBoundarySelect : MapToolFloodingSelectionBase
    {
        /// <summary>
        /// Gets tool type
        /// </summary>
        public override MapToolType ToolType
        {
            get { return MapToolType.Select2DBoundary; }
        }

        protected override void SetupTarget(string layerName)
        {
            // Domain types "1" to "3" use the grid boundary layer and overlay and "4" the mesh
            // ones; any other value leaves the current targets unchanged.
            switch (layerName)
            {
                case "1":
                case "2":
                case "3":
                    this.TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridBoundary2DLayer;
                    this.TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridBoundary2DOverlay;
                    break;
                case "4":
                    this.TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshBoundary2DLayer;
                    this.TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshBoundary2DOverlay;
                    break;
            }
        }

        /// <summary>
        /// Get selected map element.
        /// </summary>
        /// <returns>Selected data objects.</returns>
        /// <remarks>
        /// Only called when <see cref="SnappedFeature"/> is valid.
        /// </remarks>
        protected override object[] GetSelectedDataObject()
        {
            // No snapped feature yields null rather than an empty array.
            if (this.SnappedFeature == null)
            {
                return null;
            }

            var tmp = new object[1];
            // The feature id is the key into the boundary collection. FMModel chooses
            // M21FMContainer, just as it chooses the mesh layer in ShowSelectionOnMap; otherwise
            // M21Container is used.
            if (FMModel)
            {
                tmp[0] = MapToolBase.floodingService.M21FMContainer.Boundaries[this.SnappedFeature.Id];
            }
            else
            {
                tmp[0] = MapToolBase.floodingService.M21Container.Boundaries[this.SnappedFeature.Id];
            }
            return tmp;
        }

        /// <summary>
        /// Get the map selection layer associated with this map tool.
        /// </summary>
        /// <returns>Map selection layer.</returns>
        protected override InMemoryFeatureLayer GetSelectionLayer()
        {
            var layer = MapToolFloodingBase.FloodingMapManager.Boundary2DSelectionLayer;
            return layer;
        }

        /// <summary>
        /// Show selection on map for the given IDs.
        /// </summary>
        /// <param name="ids">Map element IDs.</param>
        internal static void ShowSelectionOnMap(string[] ids)
        {
            // The source layer follows FMModel: mesh boundaries when it is set, grid boundaries
            // otherwise.
            InMemoryFeatureLayer targetLayer = FMModel ?
                MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshBoundary2DLayer :
                MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridBoundary2DLayer;

            // The previous selection is replaced, not extended. Ids not present in the source
            // layer are skipped, so an empty array simply clears the selection.
            MapToolFloodingBase.FloodingMapManager.Boundary2DSelectionLayer.InternalFeatures.Clear();
            foreach (var id in ids)
            {
                if (targetLayer.InternalFeatures.Contains(id))
                {
                    var feature = targetLayer.InternalFeatures[id];
                    MapToolFloodingBase.FloodingMapManager.Boundary2DSelectionLayer.InternalFeatures.Add(feature.Id, feature);
                }
            }

            // Only the selection overlay is redrawn.
            MapToolBase.MapCtrl.Refresh(MapToolSelectorBase.MapSelectionOverlay);
        }
    }
}
