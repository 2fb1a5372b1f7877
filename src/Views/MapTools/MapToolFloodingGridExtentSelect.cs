/*
 * Selection tool that works on the grid extent layer and its overlay. It is enabled only for grid
 * domain types, and selecting a snapped extent yields the model's grid definition as the selected
 * object.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
	internal class MapToolFloodingGridExtentSelect : MapToolFloodingSelectionBase
	{
		public override MapToolType ToolType
		{
			get
			{
				return MapToolType.SelectGridExtent;
			}
		}

		public override void Initialize()
		{
			// The target layer and overlay are assigned before base.Initialize is called.
			base.TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridExtentLayer;
			base.TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridExtentOverlay;
			base.Initialize();
		}

		protected override bool IsEnable()
		{
			// Available only for the grid domain types; the mesh definition delete tool covers the
			// unstructured mesh.
			return MapToolBase.floodingService.FloodingDataContainer.Domain2DType < Infrastructure.Interface.Enum.Domain2DType.UnstructuredMesh && base.IsEnable();
		}

		/// <summary>
		/// Returns null when nothing is snapped. Otherwise it returns a one-element array holding
		/// the grid definition, whichever extent feature was hit.
		/// </summary>
		protected override object[] GetSelectedDataObject()
		{
			if (this.SnappedFeature == null)
			{
				return null;
			}
			object[] result = new object[]
			{
				MapToolBase.floodingService.GridDefinition
			};
			return result;
		}

		protected override ThinkGeo.MapSuite.Core.InMemoryFeatureLayer GetSelectionLayer()
		{
			return MapToolFloodingBase.FloodingMapManager.DomainDefinitionSelectionLayer;
		}
	}
}
