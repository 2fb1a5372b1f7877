/*
 * A map tool that lets the user drag a rectangle on the map and writes its corners and rotation
 * into the flooding grid definition. Initialize points the tool at the grid extent layer and
 * overlay. Activation switches the shared track overlay to rectangle mode with no snap overlays
 * and subscribes to TrackEnded; disabling undoes the mode, the handler and the cursor. Each
 * finished rectangle is wiped from the track layer, and near-zero rectangles are dropped. The rest
 * are applied inside one undo transaction, followed by an in-memory replace notification.
 */
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using System;
using System.Drawing;
using System.Windows.Forms;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// MapToolFloodingDefineGridExtent
    /// </summary>
    class MapToolFloodingDefineGridExtent : MapToolFloodingBase
    {
        #region Overrides

        /// <summary>
        /// Type of the tool
        /// </summary>
        public override MapToolType ToolType
        {
            get { return MapToolType.DefineGridExtent; }
        }

        /// <summary>
        /// Initialize map tool
        /// </summary>
        public override void Initialize()
        {
            // Both targets are assigned before base.Initialize() runs, so the base setup already
            // sees the grid extent layer and overlay.
            TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridExtentLayer;
            TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridExtentOverlay;
            base.Initialize();
        }

        /// <summary>
        /// Activate tool
        /// </summary>
        protected override bool OnActivated()
        {
            // If base activation refuses, nothing on the map control is changed and the tool stays
            // inactive.
            if (!base.OnActivated())
            {
                return false;
            }
            ((Overlays.SnapToLayerTrackInteractiveOverlay)MapToolBase.MapCtrl.TrackOverlay).ToSnapOverlays = null;
            MapToolBase.MapCtrl.TrackOverlay.TrackMode = TrackMode.Rectangle;
            // Removing the handler before adding it keeps a single subscription even when the tool
            // is activated again.
            MapToolBase.MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            MapToolBase.MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;
            // The inherited MouseMove handler is detached so it does not run while rectangles are
            // being tracked.
            MapToolBase.MapCtrl.MouseMove -= MapHook_MouseMove;
            MapToolBase.MapCtrl.Cursor = Cursors.Cross;
            return true;
        }

        /// <summary>
        /// Disable
        /// </summary>
        protected override void OnDisabled()
        {
            // Track mode goes back to None so further drags no longer draw rectangles once the
            // tool is off.
            MapToolBase.MapCtrl.TrackOverlay.TrackMode = TrackMode.None;
            MapToolBase.MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            MapToolBase.MapCtrl.Cursor = Cursors.Default;
            base.OnDisabled();
        }

        protected override bool IsEnable()
        {
            // This relies on enum declaration order: only domain types declared before
            // UnstructuredMesh enable the tool, and base.IsEnable() must also agree.
            return floodingService.FloodingDataContainer.Domain2DType < Domain2DType.UnstructuredMesh && base.IsEnable();
        }

        #endregion

        /// <summary>
        /// Track overlay TrackEnded
        /// </summary>
        private void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {    
            // The tracked outline is wiped from the track layer at once, even when the rectangle
            // is then ignored.
            MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Open();
            MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
            MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Close();

            // The cast relies on OnActivated having set TrackMode.Rectangle.
            RectangleShape shape = (RectangleShape)e.TrackShape;
            // A rectangle with no width or height, such as a plain click, is ignored so no transaction or
            // empty grid definition is created.
            if (Math.Abs(shape.LowerLeftPoint.X - shape.UpperRightPoint.X) < 0.00001 ||
                Math.Abs(shape.LowerLeftPoint.Y - shape.UpperRightPoint.Y) < 0.00001)
            {
                return;
            }

            PointShape lowerLeft = shape.LowerLeftPoint;
            PointShape upperRight = shape.UpperRightPoint;
            PointShape upperLeft = shape.UpperLeftPoint;

            using (IDisposable operation = floodingService.FloodingUndoManager.CreateTransaction(null))
            {
                floodingService.GridDefinition.Easting = lowerLeft.X;
                floodingService.GridDefinition.Northing = lowerLeft.Y;
                floodingService.GridDefinition.UpperRightEasting = upperRight.X;
                floodingService.GridDefinition.UpperRightNorthing = upperRight.Y;
                // For the axis-aligned rectangle tracked here, upperLeft.X equals lowerLeft.X, so
                // the result is atan(0 / height) = 0 degrees.
                double rotation = Math.Atan((upperLeft.X - lowerLeft.X) / (upperLeft.Y - lowerLeft.Y));
                floodingService.GridDefinition.ProjNYCRotation = rotation * 180 / Math.PI;

                // The end notification is pushed while the transaction is still open, before the
                // using block disposes it.
                floodingService.GridDefinition.PushTransactionEndNotification("Transaction");
            }

            // Listeners are told about the replaced grid definition only after the transaction has
            // closed.
            FireInMemObjOperation(InMemObjOperation.Replace, floodingService.GridDefinition);
        }
    }
}
