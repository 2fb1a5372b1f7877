/*
 * Lets the user pick a 2D boundary on the map, move it onto the edit overlay, and write the
 * changed geometry back into the flooding model. A left click on a snapped boundary moves it from
 * the target layer into the edit overlay: line-type boundaries may be reshaped and point-type ones
 * dragged. A right click commits the edit, and disabling the tool cancels it. While a boundary is
 * being edited it is held in one field, and mouse-move tracking is unhooked until the edit ends.
 * When FMModel is set, line boundaries are cut down to their two end vertices for editing and
 * rebuilt from mesh nodes on commit or cancel.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
	internal class MapToolFlooding2DBoundaryEdit : MapToolFlooding2DBoundaryEditBase
	{
		/// <summary>
		/// Cursor that SetToolCursor applies. It is UpArrow while the tool is waiting for a pick
		/// and Default while a boundary is being edited.
		/// </summary>
		private System.Windows.Forms.Cursor _cursor;

		/// <summary>
		/// Boundary currently moved into the edit overlay, or null when none is. Its Id is also the
		/// key into the container's Boundaries collection.
		/// </summary>
		private ThinkGeo.MapSuite.Core.Feature _editingFeature;

		public override MapToolType ToolType
		{
			get
			{
				return MapToolType.Edit2DBoundary;
			}
		}

		protected override bool OnActivated()
		{
			if (!base.OnActivated())
			{
				return false;
			}
			// Removing the handler before adding it keeps repeated activations from attaching
			// MapHook_MapClick more than once.
			MapToolBase.MapCtrl.MapClick -= new System.EventHandler<ThinkGeo.MapSuite.DesktopEdition.MapClickWinformsMapEventArgs>(this.MapHook_MapClick);
            MapToolBase.MapCtrl.MapClick += new System.EventHandler<ThinkGeo.MapSuite.DesktopEdition.MapClickWinformsMapEventArgs>(this.MapHook_MapClick);
			// The cast throws if the edit overlay is not a SnapToLayerEditInteractiveOverlay.
			// Snapping and every edit ability are switched off here, so nothing can be edited
			// until PrepareEditMode runs for a picked boundary.
			LANNOLOR.Welrilio.MapView.Views.Overlays.SnapToLayerEditInteractiveOverlay snapToLayerEditInteractiveOverlay = (LANNOLOR.Welrilio.MapView.Views.Overlays.SnapToLayerEditInteractiveOverlay)MapToolBase.MapCtrl.EditOverlay;
			snapToLayerEditInteractiveOverlay.IsNeedToSnapping = null;
			snapToLayerEditInteractiveOverlay.ToSnapOverlays = null;
			MapToolBase.MapCtrl.EditOverlay.CanReshape = false;
			MapToolBase.MapCtrl.EditOverlay.CanDrag = false;
			MapToolBase.MapCtrl.EditOverlay.CanAddVertex = false;
			MapToolBase.MapCtrl.EditOverlay.CanRemoveVertex = false;
			MapToolBase.MapCtrl.EditOverlay.CanResize = false;
			MapToolBase.MapCtrl.EditOverlay.CanRotate = false;
			MapToolBase.MapCtrl.Cursor = System.Windows.Forms.Cursors.Default;
			this._cursor = System.Windows.Forms.Cursors.UpArrow;
			return true;
		}

		protected override void OnDisabled()
		{
			// Any boundary still being edited goes back to the target layer before the click
			// handler is removed.
			this.CancelEditing();
			MapToolBase.MapCtrl.MapClick -= new System.EventHandler<ThinkGeo.MapSuite.DesktopEdition.MapClickWinformsMapEventArgs>(this.MapHook_MapClick);
			MapToolBase.MapCtrl.Cursor = System.Windows.Forms.Cursors.Default;
			this._cursor = System.Windows.Forms.Cursors.Default;
			base.OnDisabled();
		}

		/// <summary>
		/// Sets the edit overlay's permissions for one boundary type. The six line types allow
		/// reshaping only, and QH_Radiation and Source allow dragging only. Any other type keeps
		/// the all-off settings from activation.
		/// </summary>
		private void PrepareEditMode(LANNOLOR.Flooding.Interface.DataModule.Boundary2DType boundaryType)
		{
			LANNOLOR.Welrilio.MapView.Views.Overlays.SnapToLayerEditInteractiveOverlay snapToLayerEditInteractiveOverlay = (LANNOLOR.Welrilio.MapView.Views.Overlays.SnapToLayerEditInteractiveOverlay)MapToolBase.MapCtrl.EditOverlay;
			LANNOLOR.Flooding.Interface.DataModule.Boundary2DType boundary2DType = boundaryType;
			switch (boundary2DType)
			{
			case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.C_ConnectedFluxCrossSection:
			case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.F_FluxCrossSection:
			case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.H_LevelCrossSection:
			case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.C_ConnectedFluxTimeseries:
			case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.F_FluxTimeseries:
			case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.H_LevelTimeseries:
				MapToolBase.MapCtrl.EditOverlay.CanReshape = true;
				MapToolBase.MapCtrl.EditOverlay.CanDrag = false;
				// Snapping to mesh periphery nodes is only set up when the snapping layer has
				// features. Otherwise ToSnapOverlays stays null from activation, and line ends
				// move freely.
				if (MapToolFloodingBase.FMModel && MapToolFlooding2DBoundaryEditBase.snappingFeatureLayer.InternalFeatures.Count > 0)
				{
					snapToLayerEditInteractiveOverlay.ToSnapOverlays = new System.Collections.Generic.List<ThinkGeo.MapSuite.Core.FeatureLayer>
					{
						MapToolFlooding2DBoundaryEditBase.snappingFeatureLayer
					};
					return;
				}
				break;
			case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.QH_Radiation:
			case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.Source:
				MapToolBase.MapCtrl.EditOverlay.CanReshape = false;
				MapToolBase.MapCtrl.EditOverlay.CanDrag = true;
				break;
            default:
                return;
			}
		}

		/// <summary>
		/// When FMModel is set, adds one point feature for each node across all periphery node
		/// lists; these become the snap targets for line-boundary ends. If the periphery list is
		/// null, the method returns before base.InitializeSnappingLayer is called.
		/// </summary>
		protected override void InitializeSnappingLayer()
		{
			if (MapToolFloodingBase.FMModel)
			{
                System.Collections.Generic.List<System.Collections.Generic.List<LANNOLOR.Flooding.Interface.DataModule.IMeshNode>> meshDomainPeripheryNodes = MapToolBase.floodingService.FloodingDataContainer.MdfContainer.MeshTopoData.MeshDomainPeripheryNodes;
				if (meshDomainPeripheryNodes == null)
				{
					return;
				}
				using (System.Collections.Generic.List<System.Collections.Generic.List<LANNOLOR.Flooding.Interface.DataModule.IMeshNode>>.Enumerator enumerator = meshDomainPeripheryNodes.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
                        System.Collections.Generic.List<LANNOLOR.Flooding.Interface.DataModule.IMeshNode> current = enumerator.Current;
                        foreach (LANNOLOR.Flooding.Interface.DataModule.IMeshNode current2 in current)
						{
							MapToolFlooding2DBoundaryEditBase.snappingFeatureLayer.InternalFeatures.Add(new ThinkGeo.MapSuite.Core.Feature(new ThinkGeo.MapSuite.Core.Vertex(current2.X, current2.Y)));
						}
					}
				}
			}
			base.InitializeSnappingLayer();
		}

		protected override void SetToolCursor(bool bSet)
		{
			MapToolBase.MapCtrl.Cursor = (bSet ? this._cursor : System.Windows.Forms.Cursors.Default);
		}

		private void MapHook_MapClick(object sender, ThinkGeo.MapSuite.DesktopEdition.MapClickWinformsMapEventArgs e)
		{
			// A right click commits only when a boundary is being edited and is otherwise ignored.
			// Every other button goes on to the pick logic.
			if (e.MouseButton == ThinkGeo.MapSuite.DesktopEdition.MapMouseButton.Right)
			{
				if (this.TargetLayer != null && this._editingFeature != null)
				{
					this.CommitEditing();
				}
				return;
			}
			// A pick happens only while nothing is being edited, so later left clicks during an
			// edit fall through to the edit overlay.
			if (this.TargetLayer != null && this._editingFeature == null)
			{
				this._editingFeature = this.SnappedFeature;
				if (this._editingFeature == null)
				{
					return;
				}
				// Hover tracking stays off during the edit; CancelEditing and CommitEditing hook
				// it back up.
				MapToolBase.MapCtrl.MouseMove -= new System.Windows.Forms.MouseEventHandler(this.MapHook_MouseMove);
				MapToolBase.MapCtrl.Cursor = System.Windows.Forms.Cursors.Default;
				this._cursor = System.Windows.Forms.Cursors.Default;
				if (MapToolFloodingBase.FMModel)
				{
					// The indexer lookup expects the feature Id to exist in
					// M21FMContainer.Boundaries.
					LANNOLOR.Flooding.Interface.DataModule.Boundary2DType bndType = MapToolBase.floodingService.M21FMContainer.Boundaries[this._editingFeature.Id].BndType;
					this.PrepareEditMode(bndType);
					LANNOLOR.Flooding.Interface.DataModule.Boundary2DType boundary2DType = bndType;
					switch (boundary2DType)
					{
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.C_ConnectedFluxCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.F_FluxCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.H_LevelCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.C_ConnectedFluxTimeseries:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.F_FluxTimeseries:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.H_LevelTimeseries:
					{
						// The line is cut to its first and last vertex, keeping the Id, so the
						// user moves only the ends. For example, a boundary drawn through five
						// mesh nodes becomes a two-vertex line. A shape that is not a LineShape is
						// edited unchanged.
						ThinkGeo.MapSuite.Core.LineShape lineShape = this._editingFeature.GetShape() as ThinkGeo.MapSuite.Core.LineShape;
						if (lineShape != null)
						{
                            this._editingFeature = new ThinkGeo.MapSuite.Core.Feature(new ThinkGeo.MapSuite.Core.LineShape(new ThinkGeo.MapSuite.Core.Vertex[]
                            {
                                System.Linq.Enumerable.First<ThinkGeo.MapSuite.Core.Vertex>(lineShape.Vertices),
                                System.Linq.Enumerable.Last<ThinkGeo.MapSuite.Core.Vertex>(lineShape.Vertices)
                            }))
                            {
                                Id = this._editingFeature.Id
                            };
						}
						break;
					}
					}
				}
				else
				{
					// No trimming happens in this branch, because CommitEditing reads only
					// vertices 0 and 1 here.
					LANNOLOR.Flooding.Interface.DataModule.Boundary2DType bndType2 = MapToolBase.floodingService.M21Container.Boundaries[this._editingFeature.Id].BndType;
					this.PrepareEditMode(bndType2);
				}
				// The feature is added to the edit layer, which is re-indexed and given control
				// points, before it is removed from the target layer. This way it is never drawn
				// in both places.
				MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Add(this._editingFeature);
				MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
				MapToolBase.MapCtrl.EditOverlay.CalculateAllControlPoints();
				this.TargetLayer.InternalFeatures.Remove(this._editingFeature.Id);
				MapToolBase.MapCtrl.Refresh(this.TargetOverlay);
			}
		}

		/// <summary>
		/// Ends an edit without writing it to the model. The edit layer is cleared and the boundary
		/// is returned to the target layer. For an FMModel line boundary, the feature is rebuilt
		/// from the stored Location, because the trimmed copy kept only the two ends.
		/// </summary>
		protected override void CancelEditing()
		{
			if (this._editingFeature != null)
			{
				if (MapToolFloodingBase.FMModel)
				{
					LANNOLOR.Flooding.Interface.DataModule.Boundary2DType bndType = MapToolBase.floodingService.M21FMContainer.Boundaries[this._editingFeature.Id].BndType;
					switch (bndType)
					{
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.C_ConnectedFluxCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.F_FluxCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.H_LevelCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.C_ConnectedFluxTimeseries:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.F_FluxTimeseries:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.H_LevelTimeseries:
					{
						// The Id is set on the shape, so the rebuilt feature is added back under
						// the same boundary key.
						ThinkGeo.MapSuite.Core.LineShape lineShape = new ThinkGeo.MapSuite.Core.LineShape
						{
							Id = this._editingFeature.Id
						};
						LANNOLOR.Flooding.Interface.DataModule.IMeshNode[] location = MapToolBase.floodingService.M21FMContainer.Boundaries[this._editingFeature.Id].Location;
						LANNOLOR.Flooding.Interface.DataModule.IMeshNode[] array = location;
						for (int i = 0; i < array.Length; i++)
						{
							LANNOLOR.Flooding.Interface.DataModule.IMeshNode current = array[i];
							lineShape.Vertices.Add(new ThinkGeo.MapSuite.Core.Vertex(current.X, current.Y));
						}
						this._editingFeature = new ThinkGeo.MapSuite.Core.Feature(lineShape);
						break;
					}
					}
				}
				this.TargetLayer.InternalFeatures.Add(this._editingFeature.Id, this._editingFeature);
				this._editingFeature = null;
				MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
				MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
				MapToolBase.MapCtrl.EditOverlay.CalculateAllControlPoints();
				MapToolBase.MapCtrl.Refresh(this.TargetOverlay);
			}
			// Hover tracking and the pick cursor come back so the next boundary can be chosen.
			MapToolBase.MapCtrl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MapHook_MouseMove);
			MapToolBase.MapCtrl.Cursor = System.Windows.Forms.Cursors.Default;
			this._cursor = System.Windows.Forms.Cursors.UpArrow;
		}

		/// <summary>
		/// Writes the edited geometry into the model, then returns a feature to the target layer.
		/// Nothing happens if the edit layer is empty or there is no target layer.
		/// </summary>
		protected override void CommitEditing()
		{
			ThinkGeo.MapSuite.Core.GeoCollection<ThinkGeo.MapSuite.Core.Feature> internalFeatures = MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures;
			if (internalFeatures.Count > 0 && this.TargetLayer != null)
			{
				// Only the first feature in the edit layer is read; the tool places just one
				// there.
				this._editingFeature = internalFeatures[0];
				MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
				MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
				MapToolBase.MapCtrl.EditOverlay.CalculateAllControlPoints();
				ThinkGeo.MapSuite.Core.BaseShape shape = this._editingFeature.GetShape();
                // The flag is raised while the model is changed from the map and lowered at the
                // end of this block.
                MapToolBase.MapPresenter.UpdateFloodingDataFromMap = true;
				if (MapToolFloodingBase.FMModel)
				{
					LANNOLOR.Flooding.Interface.DataModule.IM21FMBoundary iM21FMBoundary = MapToolBase.floodingService.M21FMContainer.Boundaries[shape.Id];
					LANNOLOR.Flooding.Interface.DataModule.Boundary2DType bndType = iM21FMBoundary.BndType;
					switch (bndType)
					{
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.C_ConnectedFluxCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.F_FluxCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.H_LevelCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.C_ConnectedFluxTimeseries:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.F_FluxTimeseries:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.H_LevelTimeseries:
					{
						ThinkGeo.MapSuite.Core.LineShape lineShape = (ThinkGeo.MapSuite.Core.LineShape)shape;
						// Vertices 0 and 1 are the two ends of the trimmed line, and
						// GetBoundaryMeshNodes turns them into a node sequence. A null result
						// keeps the old Location. The displayed line is then rebuilt from
						// Location; for example, ends placed on nodes A and D giving [A, B, C, D]
						// produce a four-vertex line.
						LANNOLOR.Flooding.Interface.DataModule.IMeshNode[] boundaryMeshNodes = this.GetBoundaryMeshNodes(lineShape.Vertices[0], lineShape.Vertices[1]);
						if (boundaryMeshNodes != null)
						{
							iM21FMBoundary.Location = boundaryMeshNodes;
						}
						ThinkGeo.MapSuite.Core.LineShape lineShape2 = new ThinkGeo.MapSuite.Core.LineShape
						{
							Id = shape.Id
						};
						lineShape = lineShape2;
						LANNOLOR.Flooding.Interface.DataModule.IMeshNode[] location = iM21FMBoundary.Location;
						LANNOLOR.Flooding.Interface.DataModule.IMeshNode[] array = location;
						for (int i = 0; i < array.Length; i++)
						{
							LANNOLOR.Flooding.Interface.DataModule.IMeshNode current = array[i];
							lineShape.Vertices.Add(new ThinkGeo.MapSuite.Core.Vertex(current.X, current.Y));
						}
						this._editingFeature = new ThinkGeo.MapSuite.Core.Feature(lineShape);
						break;
					}
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.QH_Radiation:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.Source:
					{
						ThinkGeo.MapSuite.Core.PointShape pointShape = (ThinkGeo.MapSuite.Core.PointShape)shape;
                        // The transaction groups the X and Y writes into one change, with the
                        // "GeomUpdated" notification pushed for its end.
                        using (MapToolBase.floodingService.FloodingUndoManager.CreateTransaction(null))
						{
							iM21FMBoundary.SourceX = pointShape.X;
							iM21FMBoundary.SourceY = pointShape.Y;
							iM21FMBoundary.PushTransactionEndNotification("GeomUpdated");
						}
						break;
					}
					}
				}
				else
				{
					// Boundaries in M21Container store a line as a From/To pair, so only vertices
					// 0 and 1 of the edited shape are written.
					LANNOLOR.Flooding.Interface.DataModule.IM21Boundary iM21Boundary = MapToolBase.floodingService.M21Container.Boundaries[shape.Id];
					LANNOLOR.Flooding.Interface.DataModule.Boundary2DType bndType2 = iM21Boundary.BndType;
					switch (bndType2)
					{
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.C_ConnectedFluxCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.F_FluxCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.H_LevelCrossSection:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.C_ConnectedFluxTimeseries:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.F_FluxTimeseries:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.H_LevelTimeseries:
					{
                        using (MapToolBase.floodingService.FloodingUndoManager.CreateTransaction(null))
						{
							iM21Boundary.FromX = ((ThinkGeo.MapSuite.Core.LineShape)shape).Vertices[0].X;
							iM21Boundary.FromY = ((ThinkGeo.MapSuite.Core.LineShape)shape).Vertices[0].Y;
							iM21Boundary.ToX = ((ThinkGeo.MapSuite.Core.LineShape)shape).Vertices[1].X;
							iM21Boundary.ToY = ((ThinkGeo.MapSuite.Core.LineShape)shape).Vertices[1].Y;
							iM21Boundary.PushTransactionEndNotification("GeomUpdated");
						}
						break;
					}
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.QH_Radiation:
					case LANNOLOR.Flooding.Interface.DataModule.Boundary2DType.Source:
					{
						ThinkGeo.MapSuite.Core.PointShape pointShape2 = (ThinkGeo.MapSuite.Core.PointShape)shape;
                        using (MapToolBase.floodingService.FloodingUndoManager.CreateTransaction(null))
						{
							iM21Boundary.SourceX = pointShape2.X;
							iM21Boundary.SourceY = pointShape2.Y;
							iM21Boundary.PushTransactionEndNotification("GeomUpdated");
						}
						break;
					}
					}
				}
				// For point types, and for every type outside FMModel, the feature from the edit
				// layer is added back unchanged. Line boundaries under FMModel use the rebuilt
				// line instead.
				this.TargetLayer.InternalFeatures.Add(this._editingFeature.Id, this._editingFeature);
                MapToolBase.MapPresenter.UpdateFloodingDataFromMap = false;
				this._editingFeature = null;
				// Hover tracking and the UpArrow pick cursor are restored for the next pick.
				MapToolBase.MapCtrl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MapHook_MouseMove);
				MapToolBase.MapCtrl.Cursor = System.Windows.Forms.Cursors.Default;
				this._cursor = System.Windows.Forms.Cursors.UpArrow;
				MapToolBase.MapCtrl.Refresh(this.TargetOverlay);
			}
		}
	}
}
