/*
 * Edits mesh definition items of an unstructured-mesh flooding domain on the map: arcs, or the
 * point identifiers of local areas. SetupTarget picks the target layer and overlay from a layer
 * name. A left click moves the snapped feature out of the target layer into the edit overlay, a
 * right click writes the reshaped geometry back into the mesh definition, and disabling cancels
 * any open edit. _editingFeature holds the feature while it sits in the edit overlay and is null
 * otherwise. Mouse-move handling is dropped while editing and added again after a commit or
 * cancel, and _cursor tells SetToolCursor which cursor to show.
 */
#region Using Directives

using System.Windows.Forms;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Flooding.Interface.DataModule;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using GeoAPI.Geometries;
using LANNOLOR.Welrilio.MapView.Views.Overlays;

#endregion

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolFloodingMeshDefEdit : MapToolFloodingEditBase
    {
        #region Variables
        /// <summary>
        /// Feature taken out of TargetLayer and placed in the edit overlay; it is null when no edit
        /// is in progress.
        /// </summary>
        Feature _editingFeature;
        /// <summary>
        /// Cursor that SetToolCursor shows when asked to set one: UpArrow while waiting to pick a
        /// feature, and Default during an edit or after disabling.
        /// </summary>
        Cursor _cursor;

        #endregion

        #region Properties
        public override MapToolType ToolType { get { return MapToolType.EditMeshDefItem; } }

        protected override void SetupTarget(string layerName)
        {
            // A name that matches neither item type leaves TargetLayer and TargetOverlay unchanged
            // before the base call.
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

        #endregion

        #region Methods

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            //--Hook to MapControl events
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MapClick += MapHook_MapClick;

            //--Overlay for control point of edit
            var overlay = (SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay;
            // Snapping is switched off for the edit overlay. Vertices may be added, removed,
            // reshaped and dragged, but the shape cannot be resized or rotated.
            overlay.IsNeedToSnapping = null;
            overlay.ToSnapOverlays = null;
            MapCtrl.EditOverlay.CanAddVertex = true;
            MapCtrl.EditOverlay.CanRemoveVertex = true;
            MapCtrl.EditOverlay.CanReshape = true;
            MapCtrl.EditOverlay.CanDrag = true;
            MapCtrl.EditOverlay.CanResize = false;
            MapCtrl.EditOverlay.CanRotate = false;

            MapCtrl.Cursor = Cursors.Default;
            _cursor = Cursors.UpArrow;

            return true;
        }

        protected override void OnDisabled()
        {
            // Any open edit is cancelled first, so its feature goes back to the target layer
            // before the click handler is detached.
            CancelEditing();
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.Cursor = Cursors.Default;
            _cursor = Cursors.Default;
            base.OnDisabled();
        }

        protected override void SetToolCursor(bool bSet)
        {
            MapCtrl.Cursor = bSet ? _cursor : Cursors.Default;
        }

        protected override bool IsEnable()
        {
            return floodingService.FloodingDataContainer.Domain2DType == Domain2DTypeEnum.UnstructuredMesh && base.IsEnable();
        }

        #endregion

        #region Event Handlers

        void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // A right click commits an edit in progress. Any other button starts an edit only when
            // none is open, so a further left click during an edit does nothing here.
            if (e.MouseButton == MapMouseButton.Right)
            {
                if (TargetLayer != null && _editingFeature != null)
                    CommitEditing();
            }
            else
            {
                if (TargetLayer != null && _editingFeature == null)
                {
                    // A click with nothing snapped leaves the tool idle and waiting for a pick.
                    _editingFeature = SnappedFeature;
                    if (_editingFeature == null)
                        return;

                    // Mouse moves are no longer handled while editing, and the cursor stays
                    // Default until the edit ends.
                    MapCtrl.MouseMove -= MapHook_MouseMove;
                    MapCtrl.Cursor = Cursors.Default;
                    _cursor = Cursors.Default;

                    // The feature is added to the edit layer, which is re-indexed and gets control
                    // points, and is then removed from TargetLayer by id, so it lives in only one
                    // of the two layers at a time.
                    MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Add(_editingFeature);
                    MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                    MapCtrl.EditOverlay.CalculateAllControlPoints();
                    TargetLayer.InternalFeatures.Remove(_editingFeature.Id);
                    MapCtrl.Refresh(TargetOverlay);
                }
            }
        }

        #endregion

        #region Override Abstract and Virtual methods

        protected override void CancelEditing()
        {
            if (_editingFeature != null)
            {
                // The feature stored in _editingFeature is put back into TargetLayer under its id,
                // and the edit overlay is emptied and refreshed.
                TargetLayer.InternalFeatures.Add(_editingFeature.Id, _editingFeature);
                _editingFeature = null;

                MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
                MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                MapCtrl.EditOverlay.CalculateAllControlPoints();
                MapCtrl.Refresh(TargetOverlay);
            }
            // Mouse-move handling and the UpArrow cursor are restored even when no edit was open.
            MapCtrl.MouseMove += MapHook_MouseMove;
            MapCtrl.Cursor = Cursors.Default;
            _cursor = Cursors.UpArrow;
        }

        protected override void CommitEditing()
        {
            GeoCollection<Feature> features = MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures;
            // Nothing is committed when the edit overlay is empty or no target layer is set, and
            // _editingFeature is then left as it is.
            if (features.Count > 0 && TargetLayer != null)
            {
                // The feature from the overlay replaces _editingFeature, so its reshaped geometry
                // is what gets written back and re-added to TargetLayer.
                _editingFeature = features[0];

                MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
                MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                MapCtrl.EditOverlay.CalculateAllControlPoints();

                BaseShape baseShape = _editingFeature.GetShape();
                IGeometry geometry = MapUtils.ConvertToGeometry(baseShape);

                // Perform updating from map. Not to trigger any attribute change events.
                MapPresenter.UpdateFloodingDataFromMap = true;

                // A point geometry stands for a local-area identifier: its X and Y are set inside
                // one undo transaction, and an XY change notification is pushed. Any other
                // dimension is treated as an arc and replaced by id through UpdateArc.
                if (geometry.Dimension == Dimensions.Point)
                {
                    // A point whose id is not in PolygonIdentifiers causes no data change, but its
                    // feature still returns to TargetLayer.
                    if (floodingService.MdfContainer.MeshDefinition.PolygonIdentifiers.ContainsKey(baseShape.Id))
                    {
                        var iPolygonIdentifier = floodingService.MdfContainer.MeshDefinition.PolygonIdentifiers[baseShape.Id];
                        using (floodingService.FloodingUndoManager.CreateTransaction(null))
                        {
                            iPolygonIdentifier.X = ((IPoint)geometry).X;
                            iPolygonIdentifier.Y = ((IPoint)geometry).Y;
                            iPolygonIdentifier.PushTransactionEndNotification("XY");
                        }
                    }
                }
                else // Arcs
                {
                    floodingService.MdfContainer.MeshDefinition.Arcs.UpdateArc(baseShape.Id, geometry);
                }
                MapPresenter.UpdateFloodingDataFromMap = false;

                // Re-adding under the same id restores the edited feature to the target layer, and
                // the tool goes back to waiting for the next pick with the UpArrow cursor.
                TargetLayer.InternalFeatures.Add(_editingFeature.Id, _editingFeature);
                _editingFeature = null;

                MapCtrl.MouseMove += MapHook_MouseMove;
                MapCtrl.Cursor = Cursors.Default;
                _cursor = Cursors.UpArrow;
                MapCtrl.Refresh(TargetOverlay);
            }
        }

        #endregion
    }
}
