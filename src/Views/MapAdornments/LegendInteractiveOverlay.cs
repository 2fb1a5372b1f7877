/*
 * Lets the user drag a legend across the map with the mouse. The overlay draws nothing itself. It
 * holds a LegendAdornmentLayer, created hidden in the upper-left corner, and uses that layer's
 * pixel offsets and size as the hit box. A mouse-down inside the box starts a drag and records
 * where in the legend the press landed. Each later mouse-move places the legend so that this point
 * stays under the cursor and raises LegendMoved, and mouse-up ends the drag. The drag flag and
 * grab offsets are the state the three handlers share, so they rely on the order down, moves, up.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapAdornments
{
    using System;

    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;

    public class LegendInteractiveOverlay : InteractiveOverlay
    {
        /// <summary>
        /// Raised on each mouse-move step of a drag, with the legend layer as sender, so listeners
        /// can read its new offsets.
        /// </summary>
        public event EventHandler<DrawingOverlayEventArgs> LegendMoved;

        /// <summary>
        /// True from a mouse-down inside the legend until the next mouse-up; mouse-moves only
        /// reposition the legend while it is set.
        /// </summary>
        private bool _isMoveStarted;

        public LegendInteractiveOverlay()
        {
            _legendAdornmentLayer = new LegendAdornmentLayer
                                        {
                                            BackgroundMask =
                                                AreaStyles.CreateLinearGradientStyle(
                                                    new GeoColor(128, 255, 255, 255),
                                                    new GeoColor(128, 230, 230, 230), 90, GeoColor.SimpleColors.Black),
                                            Location = AdornmentLocation.UpperLeft,
                                            IsVisible = false
                                        };
        }

        public override bool IsEmpty
        {
            // Empty means the legend has no items, whether or not it is visible.
            get { return _legendAdornmentLayer.LegendItems.Count == 0; }
        }

        public LegendAdornmentLayer LegendAdornmentLayer
        {
            get { return _legendAdornmentLayer; }
        }

        /// <summary>
        /// The comparisons are strict, so a point exactly on the border counts as outside. For
        /// example, offsets (10, 20) and size 100 by 50 give the box (10, 20)-(110, 70): (10, 30)
        /// is outside and (11, 30) is inside.
        /// </summary>
        public bool CheckPointContainsByLegend(ScreenPointF point)
        {
            var isInLegend = false;
            var topLeft = new ScreenPointF(_legendAdornmentLayer.XOffsetInPixel, _legendAdornmentLayer.YOffsetInPixel);
            var bottomRight = new ScreenPointF(_legendAdornmentLayer.XOffsetInPixel + _legendAdornmentLayer.Width,
                                               _legendAdornmentLayer.YOffsetInPixel + _legendAdornmentLayer.Height);

            if (point.X > topLeft.X && point.X < bottomRight.X && point.Y > topLeft.Y && point.Y < bottomRight.Y)
            {
                isInLegend = true;
            }
            return isInLegend;
        }

        public void OnLegendMoved()
        {
            var handler = LegendMoved;
            if (handler != null)
            {
                LegendMoved(_legendAdornmentLayer, new DrawingOverlayEventArgs());
            }
        }

        protected override void DrawCore(GeoCanvas canvas)
        { }

        protected override InteractiveResult MouseDownCore(InteractionArguments interactionArguments)
        {
            if (IsVisible)
            {
                var point = new ScreenPointF(interactionArguments.ScreenX, interactionArguments.ScreenY);
                bool isInLegend = CheckPointContainsByLegend(point);
                if (isInLegend)
                {
                    _isMoveStarted = true;
                    // Stores the grab point relative to the legend's corner. For example, a legend
                    // at X 10 pressed at X 40 gives 30, so later moves put the legend at cursor X
                    // minus 30 and it does not jump.
                    _mouseXOffset = point.X - _legendAdornmentLayer.XOffsetInPixel;
                    _mouseYOffset = point.Y - _legendAdornmentLayer.YOffsetInPixel;
                }
            }

            var result = base.MouseMoveCore(interactionArguments);
            // A press that starts a drag is not passed on to the other overlays, as the moves of the drag are not.
            if (_isMoveStarted)
                result.ProcessOtherOverlaysMode = (ProcessOtherOverlaysMode)1;
            return result;
        }

        protected override InteractiveResult MouseMoveCore(InteractionArguments interactionArguments)
        {
            var result = new InteractiveResult();

            result.DrawThisOverlay = (InteractiveOverlayDrawType)2;
            if (_isMoveStarted)
            {
                // Applies the offsets stored at mouse-down, so the legend follows the cursor with
                // the same point kept under it.
                _legendAdornmentLayer.XOffsetInPixel = interactionArguments.ScreenX - _mouseXOffset;
                _legendAdornmentLayer.YOffsetInPixel = interactionArguments.ScreenY - _mouseYOffset;
                result.ProcessOtherOverlaysMode = (ProcessOtherOverlaysMode)1;
                OnLegendMoved();
            }

            return result;
        }

        protected override InteractiveResult MouseUpCore(InteractionArguments interactionArguments)
        {
            var result = base.MouseUpCore(interactionArguments);
            // The release that ends a drag is not passed on to the other overlays either.
            if (_isMoveStarted)
                result.ProcessOtherOverlaysMode = (ProcessOtherOverlaysMode)1;
            // We are no longer in the middle of dragging - so set this to false.
            _isMoveStarted = false;
            // Cleared so that the next drag always starts from offsets set by its own mouse-down.
            _mouseXOffset = 0;
            _mouseYOffset = 0;
            return result;
        }

        private float _mouseXOffset;
        private float _mouseYOffset;
        private readonly LegendAdornmentLayer _legendAdornmentLayer;
    }
}
