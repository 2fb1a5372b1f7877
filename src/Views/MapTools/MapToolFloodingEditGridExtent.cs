/*
 * A map tool for moving, resizing and rotating the existing grid extent rectangle, writing the
 * result back into the grid definition. On activation it installs its own rectangle edit overlay
 * in place of the control's edit overlay, and keeps the old one so it can be restored on disable.
 * A left click moves the snapped feature out of the target layer into the edit layer. A right
 * click commits the edited shape's corners and rotation in one undo transaction, while cancelling
 * puts the original feature back. _editingFeature marks whether an edit is in progress.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ThinkGeo.MapSuite.DesktopEdition;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// MapToolFloodingEditGridExtent
    /// </summary>
    class MapToolFloodingEditGridExtent : MapToolFloodingEditBase
    {
        /// <summary>
        /// Non-null from the left click that picks a feature until commit or cancel; during that
        /// time the feature has been removed from TargetLayer and sits in the edit layer.
        /// </summary>
        private Feature _editingFeature;
        /// <summary>
        /// Vertex adding, removing and reshaping are off, which keeps the ring layout that
        /// CommitEditing reads by index; only drag, resize and rotate are allowed.
        /// </summary>
        private readonly EditInteractiveOverlay _rectEditOverlay = new Views.Overlays.RectangleEditInteractiveOverlay
        {
            CanAddVertex = false,
            CanRemoveVertex = false,
            CanReshape = false,
            CanDrag = true,
            CanResize = true,
            CanRotate = true,
        };
        
        /// <summary>
        /// Cursor that SetToolCursor shows when asked to set the tool cursor: UpArrow while
        /// picking, Default while editing.
        /// </summary>
        private Cursor _cursor;
        /// <summary>
        /// The map control's previous edit overlay, put back in OnDisabled.
        /// </summary>
        private EditInteractiveOverlay _snappingEditOverlay;

        #region Overrides

        /// <summary>
        /// Type of the tool
        /// </summary>
        public override MapToolType ToolType
        {
            get { return MapToolType.EditGridExtent; }
        }

        /// <summary>
        /// Initialize map tool
        /// </summary>
        public override void Initialize()
        {
            TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridExtentLayer;
            TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridExtentOverlay;
            base.Initialize();
        }

        /// <summary>
        /// Activate tool
        /// </summary>
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
            {
                return false;
            }
            // Remove-then-add keeps exactly one MapClick subscription across repeated activations.
            MapToolBase.MapCtrl.MapClick -= MapHook_MapClick;
            MapToolBase.MapCtrl.MapClick += MapHook_MapClick;
            // The current overlay is saved before being replaced, so OnDisabled can restore it.
            _snappingEditOverlay = MapToolBase.MapCtrl.EditOverlay;
            MapToolBase.MapCtrl.EditOverlay = this._rectEditOverlay;
            MapToolBase.MapCtrl.Cursor = Cursors.Default;
            // The control cursor stays Default here; UpArrow only appears when SetToolCursor(true)
            // is called.
            _cursor = Cursors.UpArrow;
            return true;
        }

        /// <summary>
        /// Disable
        /// </summary>
        protected override void OnDisabled()
        {
            // Cancelling runs first, while the rectangle overlay is still installed, so any
            // feature being edited goes back to the target layer before the previous overlay
            // returns.
            CancelEditing();
            MapToolBase.MapCtrl.MapClick -= MapHook_MapClick;
            MapToolBase.MapCtrl.Cursor = Cursors.Default;
            _cursor = Cursors.Default;
            MapToolBase.MapCtrl.EditOverlay = _snappingEditOverlay;
            base.OnDisabled();
        }
        protected override void SetToolCursor(bool bSet)
        {
            // Passing false always yields the default cursor, whatever _cursor holds.
            MapToolBase.MapCtrl.Cursor = bSet ? _cursor : Cursors.Default;
        }

        protected override bool IsEnable()
        {
            // Same rule as the define tool: only domain types declared before UnstructuredMesh,
            // together with the base check.
            return floodingService.FloodingDataContainer.Domain2DType < Infrastructure.Interface.Enum.Domain2DType.UnstructuredMesh && base.IsEnable();
        }
        #endregion

        /// <summary>
        /// Map has been clicked.
        /// </summary>
        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // A right click commits only while an edit is running; otherwise it does nothing.
            if (e.MouseButton == MapMouseButton.Right)
            {
                if (TargetLayer != null && _editingFeature != null)
                {
                    CommitEditing();
                }
            }
            else
            {
                // Other buttons start an edit only when none is running; clicks during an edit are
                // left to the edit overlay.
                if (TargetLayer != null && _editingFeature == null)
                {
                    // A click that snapped to nothing leaves the tool in picking state.
                    _editingFeature = SnappedFeature;
                    if (_editingFeature == null)
                    {
                        return;
                    }

                    // MouseMove handling stops for the duration of the edit and is attached again
                    // by CancelEditing or CommitEditing.
                    MapToolBase.MapCtrl.MouseMove -= MapHook_MouseMove;
                    MapToolBase.MapCtrl.Cursor = Cursors.Default;
                    _cursor = Cursors.Default;
                    // Set Shape to EdtingLayer
                    MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Add(_editingFeature.Id, _editingFeature);
                    // Rebuilding the index and control points makes the edit overlay show handles
                    // for the shape just added.
                    MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                    MapToolBase.MapCtrl.EditOverlay.CalculateAllControlPoints();  //Show vertex type

                    //Remove the shape.
                    TargetLayer.InternalFeatures.Remove(_editingFeature.Id);
                    // The redraw removes the original from view, so only the editable copy is
                    // visible.
                    MapToolBase.MapCtrl.Refresh(TargetOverlay);
                }
            }
        }

        /// <summary>
        /// Returns the feature to the target layer under its own Id, empties the edit layer and
        /// redraws. The MouseMove re-attach and cursor reset run even when no edit was active,
        /// putting the tool back into picking state.
        /// </summary>
        protected override void CancelEditing()
        {
            if (_editingFeature != null)
            {
                TargetLayer.InternalFeatures.Add(_editingFeature.Id, _editingFeature);
                _editingFeature = null;
                MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
                MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                MapToolBase.MapCtrl.EditOverlay.CalculateAllControlPoints();
                MapToolBase.MapCtrl.Refresh(TargetOverlay);     
            }
            // Remove-then-add prevents a second MouseMove subscription when cancel is called
            // repeatedly.
            MapToolBase.MapCtrl.MouseMove -= MapHook_MouseMove;
            MapToolBase.MapCtrl.MouseMove += MapHook_MouseMove;
            MapToolBase.MapCtrl.Cursor = Cursors.Default;
            _cursor = Cursors.UpArrow;
        }

        /// <summary>
        /// Does nothing when the edit layer is empty or there is no target layer; otherwise it
        /// takes only the first edited feature.
        /// </summary>
        protected override void CommitEditing()
        {
            var editingFeatures = MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures;

            if (editingFeatures.Count > 0 && TargetLayer != null)
            {
                _editingFeature = editingFeatures[0];
                MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
                MapToolBase.MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                MapToolBase.MapCtrl.EditOverlay.CalculateAllControlPoints();

                
                // The cast assumes the edited feature is a polygon whose outer ring has at least
                // five vertices. Indices 1, 3 and 4 are read as lower-left, upper-right and
                // upper-left.
                PolygonShape shape = (PolygonShape)_editingFeature.GetShape();
                Vertex lowerLeft = shape.OuterRing.Vertices[1];
                Vertex upperRight = shape.OuterRing.Vertices[3];
                Vertex upperLeft = shape.OuterRing.Vertices[4];
                using (IDisposable operation = floodingService.FloodingUndoManager.CreateTransaction(null))
                {
                    floodingService.GridDefinition.Easting = lowerLeft.X;
                    floodingService.GridDefinition.Northing = lowerLeft.Y;
                    floodingService.GridDefinition.UpperRightEasting = upperRight.X;
                    floodingService.GridDefinition.UpperRightNorthing = upperRight.Y;
                    // Example: lowerLeft (0,0) and upperLeft (-1, 1.732) give atan(-0.577) =
                    // -0.5236 rad, stored as -30 degrees. Equal Y values make the divisor zero,
                    // which yields ±90 degrees, or NaN when X is also equal.
                    double rotation = Math.Atan((upperLeft.X - lowerLeft.X) / (upperLeft.Y - lowerLeft.Y));
                    floodingService.GridDefinition.ProjNYCRotation = rotation*180/Math.PI;

                    floodingService.GridDefinition.PushTransactionEndNotification("Transaction");
                }

                // Clearing the field marks the edit as finished, so the next left click picks a
                // feature again.
                _editingFeature = null;
                MapToolBase.MapCtrl.MouseMove += MapHook_MouseMove;
                MapToolBase.MapCtrl.Cursor = Cursors.Default;
                _cursor = Cursors.UpArrow;
            }
        }
    }
}
