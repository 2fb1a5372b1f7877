// Stand-in for ThinkGeo MapSuite Desktop Edition: the extent overlay. A left drag pans the map (the image follows the
// mouse, the extent is set on release) or, with PanMode TrackRubber, draws a rubber band and zooms to it; the wheel and
// double clicks zoom about the mouse; PanMode SingleClick centres the map on a click.
namespace ThinkGeo.MapSuite.DesktopEdition
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using ThinkGeo.MapSuite.Core;

    public enum MapPanMode
    {
        InteractivePanningWithMouseDown,
        Grab,
        Grabbing,
        SingleClick,
        ClickOrTrack,
        TrackRubber,
    }

    public enum MapLeftClickDragMode
    {
        PanAndZoom,
        Pan,
        Track,
        Disabled,
    }

    public enum MapRightClickDragMode
    {
        Default,
        Disabled,
    }

    public enum MapDoubleLeftClickMode
    {
        ZoomIn,
        Disabled,
    }

    public enum MapDoubleRightClickMode
    {
        ZoomOut,
        Disabled,
    }

    /// <summary>Pans and zooms the map with the mouse; every handler reports the new extent in <see cref="InteractiveResult.NewCurrentExtent"/>.</summary>
    public class ExtentInteractiveOverlay : InteractiveOverlay
    {
        private const float DragThreshold = 3;

        private InteractionArguments _down;
        private bool _dragged;
        private bool _clicked;
        private PointShape _rubberEnd;

        /// <summary>What a left drag does: TrackRubber zooms to a rubber band, every other mode pans.</summary>
        public MapPanMode PanMode { get; set; }

        /// <summary>Kept for the callers; the drag action follows <see cref="PanMode"/>.</summary>
        public MapLeftClickDragMode LeftClickDragMode { get; set; }

        public Keys LeftClickDragKey { get; set; }

        public MapRightClickDragMode RightClickDragMode { get; set; }

        public MapDoubleLeftClickMode DoubleLeftClickMode { get; set; }

        public MapDoubleRightClickMode DoubleRightClickMode { get; set; }

        /// <summary>How far the map image is dragged while panning (the map paints its image shifted by it).</summary>
        internal Point PanOffset { get; private set; }

        protected override InteractiveResult MouseDownCore(InteractionArguments interactionArguments)
        {
            if (interactionArguments.MouseButton == MapMouseButton.Left && interactionArguments.CurrentExtent != null)
            {
                _down = interactionArguments;
                _dragged = false;
            }

            return new InteractiveResult();
        }

        protected override InteractiveResult MouseMoveCore(InteractionArguments interactionArguments)
        {
            var result = new InteractiveResult();
            _clicked = false;
            if (_down == null || interactionArguments.MouseButton != MapMouseButton.Left)
            {
                return result;
            }

            float dx = interactionArguments.ScreenX - _down.ScreenX, dy = interactionArguments.ScreenY - _down.ScreenY;
            if (!_dragged && Math.Abs(dx) < DragThreshold && Math.Abs(dy) < DragThreshold)
            {
                return result;
            }

            _dragged = true;
            if (PanMode == MapPanMode.TrackRubber)
            {
                _rubberEnd = _down.ToWorld(interactionArguments.ScreenX, interactionArguments.ScreenY);
            }
            else
            {
                PanOffset = new Point((int)dx, (int)dy);
            }

            result.DrawThisOverlay = InteractiveOverlayDrawType.Draw;
            return result;
        }

        protected override InteractiveResult MouseUpCore(InteractionArguments interactionArguments)
        {
            var result = new InteractiveResult();
            if (_down == null)
            {
                return result;
            }

            if (_dragged)
            {
                RectangleShape e = _down.CurrentExtent;
                if (PanMode == MapPanMode.TrackRubber)
                {
                    PointShape a = _down.ToWorld(_down.ScreenX, _down.ScreenY);
                    if (_rubberEnd != null && a.X != _rubberEnd.X && a.Y != _rubberEnd.Y)
                    {
                        result.NewCurrentExtent = new RectangleShape(
                            Math.Min(a.X, _rubberEnd.X), Math.Max(a.Y, _rubberEnd.Y), Math.Max(a.X, _rubberEnd.X), Math.Min(a.Y, _rubberEnd.Y));
                    }
                }
                else
                {
                    double r = _down.Resolution, rx = PanOffset.X * r, ry = PanOffset.Y * e.Height / _down.MapHeight;
                    result.NewCurrentExtent = new RectangleShape(
                        e.LowerLeftPoint.X - rx, e.UpperLeftPoint.Y + ry, e.LowerRightPoint.X - rx, e.LowerLeftPoint.Y + ry);
                }

                result.DrawThisOverlay = InteractiveOverlayDrawType.Draw;
            }

            // A click follows a press of this overlay's own without a drag: before its release (Mono) or after it.
            _clicked = !_dragged;
            _down = null;
            _rubberEnd = null;
            PanOffset = Point.Empty;
            return result;
        }

        protected override InteractiveResult MouseClickCore(InteractionArguments interactionArguments)
        {
            var result = new InteractiveResult();
            if (PanMode == MapPanMode.SingleClick && interactionArguments.MouseButton == MapMouseButton.Left &&
                interactionArguments.CurrentExtent != null && (_clicked || (_down != null && !_dragged)))
            {
                RectangleShape e = interactionArguments.CurrentExtent;
                PointShape c = interactionArguments.ToWorld(interactionArguments.ScreenX, interactionArguments.ScreenY);
                result.NewCurrentExtent = new RectangleShape(c.X - e.Width / 2, c.Y + e.Height / 2, c.X + e.Width / 2, c.Y - e.Height / 2);
            }

            _clicked = false;
            return result;
        }

        protected override InteractiveResult MouseDoubleClickCore(InteractionArguments interactionArguments)
        {
            var result = new InteractiveResult();
            if (interactionArguments.CurrentExtent == null)
            {
                return result;
            }

            if (interactionArguments.MouseButton == MapMouseButton.Left && DoubleLeftClickMode == MapDoubleLeftClickMode.ZoomIn)
            {
                result.NewCurrentExtent = ZoomAbout(interactionArguments, 0.5);
            }
            else if (interactionArguments.MouseButton == MapMouseButton.Right && DoubleRightClickMode == MapDoubleRightClickMode.ZoomOut)
            {
                result.NewCurrentExtent = ZoomAbout(interactionArguments, 2);
            }

            return result;
        }

        protected override InteractiveResult MouseWheelCore(InteractionArguments interactionArguments)
        {
            var result = new InteractiveResult();
            if (interactionArguments.CurrentExtent != null && interactionArguments.MouseWheelDelta != 0)
            {
                result.NewCurrentExtent = ZoomAbout(interactionArguments, interactionArguments.MouseWheelDelta > 0 ? 0.5 : 2);
            }

            return result;
        }

        /// <summary>Draws the rubber band while zooming to a box.</summary>
        protected override void DrawCore(GeoCanvas canvas)
        {
            if (_down != null && _rubberEnd != null)
            {
                PointShape a = _down.ToWorld(_down.ScreenX, _down.ScreenY);
                var box = new RectangleShape(
                    Math.Min(a.X, _rubberEnd.X), Math.Max(a.Y, _rubberEnd.Y), Math.Max(a.X, _rubberEnd.X), Math.Min(a.Y, _rubberEnd.Y));
                canvas.DrawArea(box, new GeoPen(GeoColor.StandardColors.Red, 1), DrawingLevel.LevelFour);
            }
        }

        /// <summary>The extent <paramref name="factor"/> times as wide, keeping the world point under the mouse in place.</summary>
        private static RectangleShape ZoomAbout(InteractionArguments a, double factor)
        {
            RectangleShape e = a.CurrentExtent;
            PointShape p = a.ToWorld(a.ScreenX, a.ScreenY);
            double w = e.Width * factor, h = e.Height * factor;
            double minX = p.X - a.ScreenX / a.MapWidth * w, maxY = p.Y + a.ScreenY / a.MapHeight * h;
            return new RectangleShape(minX, maxY, minX + w, maxY - h);
        }
    }
}
