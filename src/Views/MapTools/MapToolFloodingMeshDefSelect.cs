/*
 * Selects mesh definition items of an unstructured-mesh domain. Depending on the layer name given
 * to SetupTarget, it targets arcs or local-area identifiers. It returns the flooding data object
 * behind the snapped feature for the base selection logic and uses the domain definition selection
 * layer for the selection.
 */
#region Using Directives
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using LANNOLOR.Flooding.Interface.DataModule;
#endregion

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolFloodingMeshDefSelect : MapToolFloodingSelectionBase
    {
        public override MapToolType ToolType { get { return MapToolType.SelectMeshDefItem; } }

        protected override bool IsEnable()
        {   
            return floodingService.FloodingDataContainer.Domain2DType == Domain2DTypeEnum.UnstructuredMesh && base.IsEnable();
        }

        protected override object[] GetSelectedDataObject()
        {
            // With nothing snapped, null is returned instead of an array.
            if (SnappedFeature == null)
                return null;

            var dataObjects = new object[1];
            // The feature id is the key into PolygonIdentifiers for the local-area layer, and into
            // Arcs for every other target layer.
            if (TargetLayer == MapPresenter.CsMapManager.FloodingMapManager.MeshLocalAreasLayer)
            {
                dataObjects[0] = floodingService.MdfContainer.MeshDefinition.PolygonIdentifiers[SnappedFeature.Id];
            }
            else
            {
                dataObjects[0] = floodingService.MdfContainer.MeshDefinition.Arcs[SnappedFeature.Id];
            }
            return dataObjects;
        }

        protected override InMemoryFeatureLayer GetSelectionLayer()
        {
            return FloodingMapManager.DomainDefinitionSelectionLayer;
        }

        protected override void SetupTarget(string layerName)
        {
            // A name that matches neither item type keeps the previous targets.
            if (layerName == MapToolFloodingMeshDefItemType.MeshDefItemType.Arcs.ToString())
            {
                TargetLayer = MapPresenter.CsMapManager.FloodingMapManager.MeshArcsLayer;
                TargetOverlay = MapPresenter.CsMapManager.FloodingMapManager.MeshArcsOverlay;
            }
            else if (layerName == MapToolFloodingMeshDefItemType.MeshDefItemType.LocalArea.ToString())
            {
                TargetLayer = MapPresenter.CsMapManager.FloodingMapManager.MeshLocalAreasLayer;
                TargetOverlay = MapPresenter.CsMapManager.FloodingMapManager.MeshLocalAreasOverlay;
            }
            base.SetupTarget(layerName);
        }
    }
}
