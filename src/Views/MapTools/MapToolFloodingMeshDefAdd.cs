/*
 * Lets the user draw mesh-definition items on the flooding map. Lines become arcs and single
 * points become polygon identifiers, depending on the layer name given to SetupTarget. SetupTarget
 * picks the target layer, the target overlay and the track mode, and OnActivated then configures
 * the snapping track overlay for that mode and subscribes to its track events. While a shape is
 * being drawn, a temporary "SnappingTrackStart" feature marks its first vertex. When the track
 * ends, the shape is written into the mesh definition and then shown in the target layer under its
 * own id.
 */
using LANNOLOR.Welrilio.MapView.Views.Overlays;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools {
	using LANNOLOR.Welrilio.DataModule.Interface.DataType;
	using LANNOLOR.Welrilio.DataModule.Interface.Services;
	using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
	using LANNOLOR.Welrilio.MapView.Views.MapUtility;
	using LANNOLOR.Welrilio.ProjectNodeData;
	using LANNOLOR.Flooding.Interface.DataModule;
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using ThinkGeo.MapSuite.DesktopEdition;

	internal class MapToolFloodingMeshDefAdd : MapToolFloodingEditBase {
		/// <summary>
		/// Set by SetupTarget to Line for arcs, Point for local areas, or None for any other layer
		/// name; OnActivated and TrackOverlay_TrackEnded both branch on it.
		/// </summary>
		private TrackMode _currentMode;

		public override MapToolType ToolType => MapToolType.AddMeshDefItem;

		protected override bool OnActivated() {
			if (!base.OnActivated()) {
				return false;
			}

			// Snap targets are cleared first so that point mode does not keep the layer list left
			// over from an earlier line session.
			Overlays.SnapToLayerTrackInteractiveOverlay overlay = MapToolBase.MapCtrl.TrackOverlay as Overlays.SnapToLayerTrackInteractiveOverlay;
			overlay.ToSnapOverlays = null;
			if (this._currentMode == TrackMode.Line) {
				// In line mode only features of the arcs layer are snap targets, and
				// OnIsNeedToSnapping further limits which snap positions are accepted.
				overlay.ToSnapOverlays = new List<ThinkGeo.MapSuite.Core.FeatureLayer> { this.TargetLayer as ThinkGeo.MapSuite.Core.FeatureLayer };
				overlay.IsNeedToSnapping = this.OnIsNeedToSnapping;
			}

			MapToolBase.MapCtrl.TrackOverlay.TrackMode = this._currentMode;
			// Removing each handler before adding it keeps exactly one subscription when the tool
			// is activated more than once.
			MapToolBase.MapCtrl.TrackOverlay.TrackStarted -= TrackOverlay_TrackStarted;
			MapToolBase.MapCtrl.TrackOverlay.TrackStarted += TrackOverlay_TrackStarted;
			MapToolBase.MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
			MapToolBase.MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;

			// Only removes the mouse-move handler, so pointer movement is left to the track
			// overlay; MapHook_KeyUp removes it again when Shift is released.
			MapToolBase.MapCtrl.MouseMove -= MapHook_MouseMove;
			MapToolBase.MapCtrl.Cursor = Cursors.Cross;
			overlay.DefaultMapCursor = Cursors.Cross;
			return true;
		}

		protected override void OnDisabled() {
			// Cancelling first matters because CancelEditing reads IsTrackStarted and the current
			// track mode, which is reset to None on the next line.
			CancelEditing();
			MapToolBase.MapCtrl.TrackOverlay.TrackMode = TrackMode.None;
			MapToolBase.MapCtrl.TrackOverlay.TrackStarted -= TrackOverlay_TrackStarted;
			MapToolBase.MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
			MapToolBase.MapCtrl.Cursor = Cursors.Default;
			base.OnDisabled();
		}

		protected override void MapHook_KeyUp(object sender, KeyEventArgs e) {
			base.MapHook_KeyUp(sender, e);
			if (e.KeyCode == Keys.ShiftKey) {
				MapToolBase.MapCtrl.MouseMove -= MapHook_MouseMove;
			}
		}

		protected override bool IsEnable() {
			// Adding mesh items is offered only for an irregular 2D domain, and only if the base
			// class also allows it.
			return floodingService.FloodingDataContainer.Domain2DType == MU2DModelType.Irregular && base.IsEnable();
		}

		protected override void CancelEditing() {
			// Nothing is in progress, so there is nothing to cancel.
			if (!(MapToolBase.MapCtrl.TrackOverlay as Overlays.SnapToLayerTrackInteractiveOverlay).IsTrackStarted) {
				return;
			}

			if (MapToolBase.MapCtrl.TrackOverlay.TrackMode == TrackMode.Polygon || MapToolBase.MapCtrl.TrackOverlay.TrackMode == TrackMode.Line) {
				this.TargetLayer.InternalFeatures.Remove("SnappingTrackStart");
				// TrackEnded is detached while synthetic clicks force the overlay to finish the
				// shape, so the abandoned shape is never written to the mesh definition; a polygon
				// needs one extra click before the closing double-click.
				MapToolBase.MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
				if (MapToolBase.MapCtrl.TrackOverlay.TrackMode == TrackMode.Polygon) {
					MapToolBase.MapCtrl.TrackOverlay.MouseClick(new InteractionArguments());
				}
				MapToolBase.MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());
				MapToolBase.MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;
				// The forced shape is then wiped from the track layer and the snapping state is
				// reset before the overlay is redrawn.
				MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Open();
				MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
				MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Close();
				(MapToolBase.MapCtrl.TrackOverlay as Overlays.SnapToLayerTrackInteractiveOverlay).ResetStatus();
				MapToolBase.MapCtrl.Refresh(MapToolBase.MapCtrl.TrackOverlay);
			}

		}
		protected override void CommitEditing() {
			// A non-empty track is finished with a double-click, which raises TrackEnded and
			// stores the shape like a normal finish.
			if (MapToolBase.MapCtrl.TrackOverlay.IsEmpty) {
				return;
			}
			MapToolBase.MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());
		}

		/// <summary>
		/// Returns true for no snap position or for a line's start or end, and false for any other
		/// position, so new arcs can join existing arcs only at their endpoints.
		/// </summary>
		private bool OnIsNeedToSnapping(SnappingTargetInfo arg) {
			if (arg.SnappedPosition == SnappingPosition.None || arg.SnappedPosition == SnappingPosition.LineStart || arg.SnappedPosition == SnappingPosition.LineEnd) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// The mode is reset to None before matching; an unknown name keeps None and leaves
		/// TargetLayer and TargetOverlay unchanged before the base call.
		/// </summary>
		protected override void SetupTarget(string layerName) {
			this._currentMode = TrackMode.None;
			if (layerName == MapToolFloodingMeshDefItemType.MeshDefItemType.Arcs.ToString()) {
				TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshArcsLayer;
				TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshArcsOverlay;
				this._currentMode = TrackMode.Line;
			} else if (layerName == MapToolFloodingMeshDefItemType.MeshDefItemType.LocalArea.ToString()) {
				TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshLocalAreasLayer;
				TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshLocalAreasOverlay;
				this._currentMode = TrackMode.Point;
			}
			base.SetupTarget(layerName);
		}

		private void TrackOverlay_TrackStarted(object sender, TrackStartedTrackInteractiveOverlayEventArgs e) {
			// The marker sits in the target layer under a fixed key, and both
			// TrackOverlay_TrackEnded and CancelEditing remove it.
			TargetLayer.InternalFeatures.Add("SnappingTrackStart", new ThinkGeo.MapSuite.Core.Feature(new ThinkGeo.MapSuite.Core.PointShape(e.StartedVertex)));
		}

		private void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e) {
			// The track layer is emptied so that the finished shape appears only once, in the
			// target layer.
			MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Open();
			MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
			MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Close();

			var geomentry = MapUtils.ConvertToGeometry(e.TrackShape);
			// The flag is true only while the mesh definition is being changed, and is set back to
			// false right after the write.
			MapToolBase.MapPresenter.UpdateFloodingDataFromMap = true;
			if (this._currentMode == TrackMode.Point) {
				// In point mode the point becomes a polygon identifier keyed by the track shape
				// id, and an Addition operation is fired for it; every other mode stores an arc
				// with the geometry and 0 as its last argument.
				var identifier = MapToolBase.floodingService.MdfContainer.MeshDefinition.PolygonIdentifiers.AddIdentifier(e.TrackShape.Id, geomentry as GeoAPI.Geometries.IPoint);
				FireInMemObjOperation(LANNOLOR.Welrilio.Infrastructure.Interface.Enum.InMemObjOperation.Addition, identifier);
			} else {
				MapToolBase.floodingService.MdfContainer.MeshDefinition.Arcs.AddArc(e.TrackShape.Id, geomentry, 0);
			}
			MapToolBase.MapPresenter.UpdateFloodingDataFromMap = false;

			//modeling editing layer
			TargetLayer.InternalFeatures.Remove("SnappingTrackStart");
			// The drawn feature is keyed by the same shape id used in the mesh definition, and
			// only the target overlay is refreshed.
			TargetLayer.InternalFeatures.Add(e.TrackShape.Id, new ThinkGeo.MapSuite.Core.Feature(e.TrackShape));
			MapToolBase.MapCtrl.Refresh(TargetOverlay);
		}
	}
}
