// Stand-in for ThinkGeo MapSuite Desktop Edition: the WinForms map control. It keeps the extent (fitted to the control's
// aspect ratio), scale, zoom levels and an extent history; draws each overlay into its own image (Overlays, then the
// interactive overlays, then the adornments), composes them and paints the result; and passes mouse events through
// its interactive overlays. Drawing happens on the UI thread, whatever ThreadingMode says.
namespace ThinkGeo.MapSuite.DesktopEdition
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Text;
    using System.Linq;
    using System.Windows.Forms;
    using ThinkGeo.MapSuite.Core;

    public enum MapFocusMode
    {
        Default,
        StayAtLocation,
    }

    public enum MapThreadingMode
    {
        Default,
        Single,
        Multiple,
    }

    public enum ZoomLevelSnappingMode
    {
        None,
        Snap,
    }

    public class CurrentExtentChangedWinformsMapEventArgs : EventArgs
    {
        public CurrentExtentChangedWinformsMapEventArgs(RectangleShape currentExtent, GeographyUnit mapUnit, int mapWidth, int mapHeight)
        {
            CurrentExtent = currentExtent;
            MapUnit = mapUnit;
            MapWidth = mapWidth;
            MapHeight = mapHeight;
        }

        public RectangleShape CurrentExtent { get; }

        public GeographyUnit MapUnit { get; }

        public int MapWidth { get; }

        public int MapHeight { get; }
    }

    public class CurrentScaleChangedWinformsMapEventArgs : EventArgs
    {
        public CurrentScaleChangedWinformsMapEventArgs(double currentScale)
        {
            CurrentScale = currentScale;
        }

        public double CurrentScale { get; }
    }

    public class MapClickWinformsMapEventArgs : EventArgs
    {
        public MapClickWinformsMapEventArgs(MapMouseButton mouseButton, float screenX, float screenY, double worldX, double worldY)
        {
            MouseButton = mouseButton;
            ScreenX = screenX;
            ScreenY = screenY;
            WorldX = worldX;
            WorldY = worldY;
        }

        public MapMouseButton MouseButton { get; }

        public float ScreenX { get; }

        public float ScreenY { get; }

        public double WorldX { get; }

        public double WorldY { get; }

        public PointShape WorldLocation => new PointShape(WorldX, WorldY);
    }

    /// <summary>The map control.</summary>
    public class WinformsMap : UserControl
    {
        private readonly Dictionary<Overlay, Bitmap> _images = new Dictionary<Overlay, Bitmap>();
        private readonly Stack<RectangleShape> _previousExtents = new Stack<RectangleShape>();
        private readonly Stack<RectangleShape> _nextExtents = new Stack<RectangleShape>();
        private RectangleShape _currentExtent = new RectangleShape(-180, 90, 180, -90);
        private bool _shown;
        private Bitmap _composite;
        private Size _lastSize;
        private TrackInteractiveOverlay _trackOverlay = new TrackInteractiveOverlay();
        private EditInteractiveOverlay _editOverlay = new EditInteractiveOverlay();
        private ExtentInteractiveOverlay _extentOverlay = new ExtentInteractiveOverlay();

        public WinformsMap()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            InteractiveOverlays.Add("EditOverlay", _editOverlay);
            InteractiveOverlays.Add("TrackOverlay", _trackOverlay);
            InteractiveOverlays.Add("ExtentOverlay", _extentOverlay);
            _lastSize = Size;
        }

        public event EventHandler<CurrentExtentChangedWinformsMapEventArgs> CurrentExtentChanged;

        public event EventHandler<CurrentScaleChangedWinformsMapEventArgs> CurrentScaleChanged;

        /// <summary>Raised after a click has gone through the interactive overlays.</summary>
        public event EventHandler<MapClickWinformsMapEventArgs> MapClick;

        /// <summary>The overlays drawn, first at the bottom.</summary>
        public GeoCollection<Overlay> Overlays { get; } = new GeoCollection<Overlay>();

        /// <summary>The overlays that get the mouse events, in this order (by default Edit, Track, Extent).</summary>
        public GeoCollection<InteractiveOverlay> InteractiveOverlays { get; } = new GeoCollection<InteractiveOverlay>();

        /// <summary>Drawn on top of everything.</summary>
        public AdornmentOverlay AdornmentOverlay { get; } = new AdornmentOverlay();

        public TrackInteractiveOverlay TrackOverlay
        {
            get => _trackOverlay;
            set => ReplaceInteractive(ref _trackOverlay, value);
        }

        public EditInteractiveOverlay EditOverlay
        {
            get => _editOverlay;
            set => ReplaceInteractive(ref _editOverlay, value);
        }

        public ExtentInteractiveOverlay ExtentOverlay
        {
            get => _extentOverlay;
            set => ReplaceInteractive(ref _extentOverlay, value);
        }

        /// <summary>The 20 zoom levels (scales halving from 1:590,591,790).</summary>
        public ZoomLevelSet ZoomLevelSet { get; } = new ZoomLevelSet();

        public GeographyUnit MapUnit { get; set; } = GeographyUnit.DecimalDegree;

        public double MinimumScale { get; set; }

        public double MaximumScale { get; set; } = double.MaxValue;

        /// <summary>With Snap, wheel and double-click zooms land on the scale of a zoom level.</summary>
        public ZoomLevelSnappingMode ZoomLevelSnapping { get; set; }

        public MapResizeMode MapResizeMode { get; set; }

        public DrawingQuality DrawingQuality { get; set; }

        public SmoothingMode SmoothingMode { get; set; }

        public CompositingQuality CompositingQuality { get; set; }

        public TextRenderingHint TextRenderingHint { get; set; }

        public MapFocusMode MapFocusMode { get; set; }

        public MapThreadingMode ThreadingMode { get; set; }

        /// <summary>The extent shown, fitted to the control's aspect ratio. Setting it records the old one, if the map has shown it, for <see cref="ZoomToPreviousExtent"/>; the caller refreshes.</summary>
        public RectangleShape CurrentExtent
        {
            get => _currentExtent;
            set => SetExtent(value, true);
        }

        public double CurrentScale
        {
            get => ExtentHelper.GetScale(_currentExtent, Math.Max(Width, 1), MapUnit);
            set => SetExtent(Scaled(_currentExtent, _currentExtent.GetCenterPoint(), value / CurrentScale), true);
        }

        public void CenterAt(PointShape worldPoint)
        {
            RectangleShape e = _currentExtent;
            SetExtent(new RectangleShape(worldPoint.X - e.Width / 2, worldPoint.Y + e.Height / 2, worldPoint.X + e.Width / 2, worldPoint.Y - e.Height / 2), true);
        }

        /// <summary>Widens the extent by <paramref name="percentage"/> percent.</summary>
        public void ZoomOut(int percentage) => SetExtent(Scaled(_currentExtent, _currentExtent.GetCenterPoint(), 1 + percentage / 100.0), true);

        /// <summary>Narrows the extent by <paramref name="percentage"/> percent.</summary>
        public void ZoomIn(int percentage) => SetExtent(Scaled(_currentExtent, _currentExtent.GetCenterPoint(), 1 - percentage / 100.0), true);

        public void ZoomToPreviousExtent()
        {
            if (_previousExtents.Count > 0)
            {
                _nextExtents.Push(_currentExtent);
                SetExtent(_previousExtents.Pop(), false);
            }
        }

        public void ZoomToNextExtent()
        {
            if (_nextExtents.Count > 0)
            {
                _previousExtents.Push(_currentExtent);
                SetExtent(_nextExtents.Pop(), false);
            }
        }

        /// <summary>Redraws every overlay.</summary>
        public override void Refresh()
        {
            ClearImages(_images.Keys.ToList());
            Compose();
            base.Refresh();
        }

        public void Refresh(Overlay overlay) => Refresh(new[] { overlay });

        public void Refresh(IEnumerable<Overlay> overlays)
        {
            ClearImages(overlays.Where(o => o != null).ToList());
            Compose();
            Invalidate();
            Update();
        }

        /// <summary>A snapshot of the map drawn at the given size.</summary>
        public Bitmap GetBitmap(int width, int height)
        {
            var bitmap = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(BackColor);
            }

            foreach (Overlay overlay in DrawOrder())
            {
                DrawOverlay(overlay, bitmap);
            }

            return bitmap;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_composite == null || _composite.Size != ClientSize)
            {
                Compose();
            }

            e.Graphics.Clear(BackColor);
            _shown = true;
            if (_composite != null)
            {
                e.Graphics.DrawImageUnscaled(_composite, _extentOverlay?.PanOffset ?? Point.Empty);
            }

            base.OnPaint(e);
        }

        /// <summary>Keeps the map as <see cref="MapResizeMode"/> says: PreserveScale keeps the upper-left corner and the scale, PreserveExtent refits the extent, the others keep the centre and the scale.</summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            if (Width > 0 && Height > 0)
            {
                RectangleShape old = _currentExtent;
                RectangleShape fitted;
                if (_lastSize.Width <= 0 || _lastSize.Height <= 0 || MapResizeMode == MapResizeMode.PreserveExtent)
                {
                    fitted = old;
                }
                else
                {
                    double r = old.Width / _lastSize.Width, w = r * Width, h = r * Height;
                    PointShape c = old.GetCenterPoint();
                    fitted = MapResizeMode == MapResizeMode.PreserveScale
                        ? new RectangleShape(old.LowerLeftPoint.X, old.UpperLeftPoint.Y, old.LowerLeftPoint.X + w, old.UpperLeftPoint.Y - h)
                        : new RectangleShape(c.X - w / 2, c.Y + h / 2, c.X + w / 2, c.Y - h / 2);
                }

                _lastSize = Size;
                _currentExtent = GetDrawing(fitted);
            }

            base.OnSizeChanged(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            Dispatch((o, a) => o.MouseDown(a), e, false);
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Dispatch((o, a) => o.MouseMove(a), e, false);
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            Dispatch((o, a) => o.MouseUp(a), e, false);
            base.OnMouseUp(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            InteractionArguments a = Dispatch((o, args) => o.MouseClick(args), e, false);
            if (a != null)
            {
                MapClick?.Invoke(this, new MapClickWinformsMapEventArgs(a.MouseButton, a.ScreenX, a.ScreenY, a.WorldX, a.WorldY));
            }

            base.OnMouseClick(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            Dispatch((o, a) => o.MouseDoubleClick(a), e, true);
            base.OnMouseDoubleClick(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            Dispatch((o, a) => o.MouseWheel(a), e, true);
            base.OnMouseWheel(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearImages(_images.Keys.ToList());
                _composite?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Passes the event to the interactive overlays in order until one says not to go on, then applies a new
        /// extent (snapped to a zoom level for wheel and double-click zooms when asked) or redraws the overlays that
        /// asked for it. Returns the arguments, or null when the map has no size yet.
        /// </summary>
        private InteractionArguments Dispatch(Func<InteractiveOverlay, InteractionArguments, InteractiveResult> handler, MouseEventArgs e, bool snap)
        {
            if (Width <= 0 || Height <= 0)
            {
                return null;
            }

            PointShape world = ExtentHelper.ToWorldCoordinate(_currentExtent, e.X, e.Y, Width, Height);
            var args = new InteractionArguments
            {
                ScreenX = e.X,
                ScreenY = e.Y,
                WorldX = world.X,
                WorldY = world.Y,
                MouseButton = e.Button == MouseButtons.Left ? MapMouseButton.Left
                    : e.Button == MouseButtons.Right ? MapMouseButton.Right
                    : e.Button == MouseButtons.Middle ? MapMouseButton.Middle : MapMouseButton.None,
                MouseWheelDelta = e.Delta,
                CurrentExtent = Copy(_currentExtent),
                MapWidth = Width,
                MapHeight = Height,
                MapUnit = MapUnit,
                CurrentScale = CurrentScale,
            };
            var redraw = new List<Overlay>();
            RectangleShape newExtent = null;
            foreach (InteractiveOverlay overlay in InteractiveOverlays.ToList())
            {
                InteractiveResult result = handler(overlay, args);
                if (result.DrawThisOverlay == InteractiveOverlayDrawType.Draw)
                {
                    redraw.Add(overlay);
                }

                newExtent = result.NewCurrentExtent ?? newExtent;
                if (result.ProcessOtherOverlaysMode == ProcessOtherOverlaysMode.DoNotProcessOtherOverlays)
                {
                    break;
                }
            }

            if (newExtent != null)
            {
                SetExtent(snap && ZoomLevelSnapping == ZoomLevelSnappingMode.Snap ? Snapped(newExtent, world) : newExtent, true);
                Refresh();
            }
            else if (redraw.Count > 0)
            {
                Refresh(redraw);
            }

            return args;
        }

        /// <summary>
        /// The extent scaled about the world point to the next zoom level scale in the direction of the zoom; unchanged
        /// when the zoom goes beyond the levels (so the map can zoom in past level 20).
        /// </summary>
        private RectangleShape Snapped(RectangleShape extent, PointShape anchor)
        {
            double scale = ExtentHelper.GetScale(GetDrawing(extent), Width, MapUnit), current = CurrentScale;
            List<double> scales = ZoomLevelSet.GetZoomLevels().Select(l => l.Scale).ToList();
            if (scale < scales.Min() * 0.99 || scale > scales.Max() * 1.01)
            {
                return extent;
            }

            List<double> candidates = scale > current
                ? scales.Where(s => s > current * 1.01).OrderBy(s => s).ToList()
                : scales.Where(s => s < current * 0.99).OrderByDescending(s => s).ToList();
            return candidates.Count == 0 ? extent : Scaled(extent, anchor, candidates[0] / scale);
        }

        /// <summary>A copy of the extent scaled by <paramref name="factor"/> about a world point.</summary>
        private static RectangleShape Scaled(RectangleShape e, PointShape anchor, double factor) => new RectangleShape(
            anchor.X - (anchor.X - e.LowerLeftPoint.X) * factor, anchor.Y + (e.UpperLeftPoint.Y - anchor.Y) * factor,
            anchor.X + (e.LowerRightPoint.X - anchor.X) * factor, anchor.Y - (anchor.Y - e.LowerLeftPoint.Y) * factor);

        private static RectangleShape Copy(RectangleShape e) => new RectangleShape(e.UpperLeftPoint, e.LowerRightPoint);

        private RectangleShape GetDrawing(RectangleShape e) =>
            Width > 0 && Height > 0 ? ExtentHelper.GetDrawingExtent(e, Width, Height) : Copy(e);

        /// <summary>Sets the extent (fitted to the control), recording the old one if asked, and raises the change events when it changed.</summary>
        private void SetExtent(RectangleShape extent, bool record)
        {
            if (extent == null)
            {
                return;
            }

            RectangleShape old = _currentExtent;
            double oldScale = CurrentScale;
            RectangleShape fitted = GetDrawing(extent);
            if (fitted.UpperLeftPoint.X == old.UpperLeftPoint.X && fitted.UpperLeftPoint.Y == old.UpperLeftPoint.Y &&
                fitted.LowerRightPoint.X == old.LowerRightPoint.X && fitted.LowerRightPoint.Y == old.LowerRightPoint.Y)
            {
                return;
            }

            // Only an extent the map has shown goes into the history.
            if (record && _shown)
            {
                _previousExtents.Push(old);
                _nextExtents.Clear();
            }

            _currentExtent = fitted;
            _shown = false;
            CurrentExtentChanged?.Invoke(this, new CurrentExtentChangedWinformsMapEventArgs(Copy(fitted), MapUnit, Width, Height));
            if (CurrentScale != oldScale)
            {
                CurrentScaleChanged?.Invoke(this, new CurrentScaleChangedWinformsMapEventArgs(CurrentScale));
            }
        }

        private void ReplaceInteractive<T>(ref T field, T value)
            where T : InteractiveOverlay
        {
            int i = InteractiveOverlays.IndexOf(field);
            if (i >= 0)
            {
                string key = InteractiveOverlays.GetKeys()[i];
                InteractiveOverlays.Remove(key);
                InteractiveOverlays.Insert(i, key, value);
            }
            else
            {
                InteractiveOverlays.Add(value);
            }

            field = value;
        }

        private IEnumerable<Overlay> DrawOrder() =>
            Overlays.Concat(InteractiveOverlays).Concat(new Overlay[] { AdornmentOverlay }).Where(o => o.IsVisible);

        private void ClearImages(IEnumerable<Overlay> overlays)
        {
            foreach (Overlay overlay in overlays)
            {
                if (_images.TryGetValue(overlay, out Bitmap image))
                {
                    image.Dispose();
                    _images.Remove(overlay);
                }
            }
        }

        /// <summary>Draws the visible overlays (each from its image, drawn if missing) into the image the control paints.</summary>
        private void Compose()
        {
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            List<Overlay> order = DrawOrder().ToList();
            ClearImages(_images.Keys.Where(o => !order.Contains(o) || _images[o].Size != ClientSize).ToList());
            if (_composite == null || _composite.Size != ClientSize)
            {
                _composite?.Dispose();
                _composite = new Bitmap(ClientSize.Width, ClientSize.Height);
            }

            using (Graphics g = Graphics.FromImage(_composite))
            {
                g.Clear(BackColor);
                foreach (Overlay overlay in order)
                {
                    if (!_images.TryGetValue(overlay, out Bitmap image))
                    {
                        image = new Bitmap(ClientSize.Width, ClientSize.Height);
                        DrawOverlay(overlay, image);
                        _images[overlay] = image;
                    }

                    g.DrawImageUnscaled(image, 0, 0);
                }
            }
        }

        /// <summary>Draws one overlay on a bitmap with a GdiPlusGeoCanvas over the current extent; a drawing error is traced, not thrown.</summary>
        private void DrawOverlay(Overlay overlay, Bitmap bitmap)
        {
            var canvas = new GdiPlusGeoCanvas { DrawingQuality = DrawingQuality };
            canvas.BeginDrawing(bitmap, _currentExtent, MapUnit);
            try
            {
                overlay.Draw(canvas);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Drawing overlay " + overlay.Name + " failed: " + ex);
            }
            finally
            {
                canvas.EndDrawing();
            }
        }
    }
}
