/*
 * Deletes mesh definition items by clicking them on the map. A click on a snapped point feature
 * removes a polygon identifier, and any other shape removes an arc. Both are removed from the mesh
 * definition by feature Id, after which the feature is taken off the target layer and the overlay
 * is redrawn. SetupTarget chooses the arcs or local-area layer by name, and the tool is enabled
 * only for the unstructured mesh.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
	internal class MapToolFloodingMeshDefDelete : MapToolFloodingBase
	{
		public override MapToolType ToolType
		{
			get
			{
				return MapToolType.DeleteMeshDefItem;
			}
		}

		protected override bool OnActivated()
		{
			if (!base.OnActivated())
			{
				return false;
			}
			// Removing the handler before adding it stops repeated activations from attaching it
			// twice.
			MapToolBase.MapCtrl.MapClick -= new System.EventHandler<ThinkGeo.MapSuite.DesktopEdition.MapClickWinformsMapEventArgs>(this.MapHook_MapClick);
            MapToolBase.MapCtrl.MapClick += new System.EventHandler<ThinkGeo.MapSuite.DesktopEdition.MapClickWinformsMapEventArgs>(this.MapHook_MapClick);
			return true;
		}

		protected override void OnDisabled()
		{
			MapToolBase.MapCtrl.MapClick -= new System.EventHandler<ThinkGeo.MapSuite.DesktopEdition.MapClickWinformsMapEventArgs>(this.MapHook_MapClick);
			base.OnDisabled();
		}

		protected override bool IsEnable()
		{
			// Available only for the unstructured mesh, the complement of the grid extent tool.
			return MapToolBase.floodingService.FloodingDataContainer.Domain2DType == Infrastructure.Interface.Enum.Domain2DType.UnstructuredMesh && base.IsEnable();
		}

		protected override void SetToolCursor(bool bSet)
		{
			MapToolBase.MapCtrl.Cursor = (bSet ? System.Windows.Forms.Cursors.Cross : System.Windows.Forms.Cursors.Default);
		}

		private void MapHook_MapClick(object sender, ThinkGeo.MapSuite.DesktopEdition.MapClickWinformsMapEventArgs e)
		{
			if (this.SnappedFeature != null)
			{
				// The flag stays raised only while the mesh definition itself is being changed.
				MapToolBase.MapPresenter.UpdateFloodingDataFromMap = true;
				// Point features are treated as polygon identifiers, and all other shapes as arcs.
				if (this.SnappedFeature.GetShape() is ThinkGeo.MapSuite.Core.PointShape)
				{
					MapToolBase.floodingService.MdfContainer.MeshDefinition.PolygonIdentifiers.RemoveIdentifier(this.SnappedFeature.Id);
				}
				else
				{
					MapToolBase.floodingService.MdfContainer.MeshDefinition.Arcs.RemoveArc(this.SnappedFeature.Id);
				}
				MapToolBase.MapPresenter.UpdateFloodingDataFromMap = false;
				this.TargetLayer.InternalFeatures.Remove(this.SnappedFeature.Id);
				MapToolBase.MapCtrl.Refresh(this.TargetOverlay);
			}
		}

		/// <summary>
		/// The layer name is compared with the MeshDefItemType names. A name matching neither
		/// leaves the current target unchanged before base.SetupTarget runs.
		/// </summary>
		protected override void SetupTarget(string layerName)
		{
			if (layerName == MapToolFloodingMeshDefItemType.MeshDefItemType.Arcs.ToString())
			{
				this.TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshArcsLayer;
				this.TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshArcsOverlay;
			}
			else if (layerName == MapToolFloodingMeshDefItemType.MeshDefItemType.LocalArea.ToString())
			{
				this.TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshLocalAreasLayer;
				this.TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshLocalAreasOverlay;
			}
			base.SetupTarget(layerName);
		}
	}
}
