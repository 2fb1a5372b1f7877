// Stand-in for ThinkGeo MapSuite Desktop Edition: the track overlay, which lets the user draw a shape with the mouse.
// Point, Line and Polygon tracks place a vertex on each left click and (line, polygon) end on a double click;
// Rectangle and StraightLine tracks are dragged (left down, move, up). The finished shape is added to TrackShapeLayer
// and reported by TrackEnded.
namespace ThinkGeo.MapSuite.DesktopEdition
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using ThinkGeo.MapSuite.Core;

    public enum TrackMode
    {
        None,
        Point,
        Line,
        Polygon,
        Rectangle,
        StraightLine,
    }

    public class TrackStartingTrackInteractiveOverlayEventArgs : EventArgs
    {
    }

    public class TrackStartedTrackInteractiveOverlayEventArgs : EventArgs
    {
        public TrackStartedTrackInteractiveOverlayEventArgs(Vertex startedVertex)
        {
            StartedVertex = startedVertex;
        }

        public Vertex StartedVertex { get; }
    }

    public class TrackEndedTrackInteractiveOverlayEventArgs : EventArgs
    {
        public TrackEndedTrackInteractiveOverlayEventArgs(BaseShape trackShape)
        {
            TrackShape = trackShape;
        }

        public BaseShape TrackShape { get; }
    }

    /// <summary>The vertex about to be added; a handler may replace it.</summary>
    public class VertexAddingTrackInteractiveOverlayEventArgs : EventArgs
    {
        public VertexAddingTrackInteractiveOverlayEventArgs(Vertex addingVertex)
        {
            AddingVertex = addingVertex;
        }

        public Vertex AddingVertex { get; set; }
    }

    /// <summary>The vertex following the mouse; a handler may replace it.</summary>
    public class MouseMovedTrackInteractiveOverlayEventArgs : EventArgs
    {
        public MouseMovedTrackInteractiveOverlayEventArgs(Vertex movedVertex)
        {
            MovedVertex = movedVertex;
        }

        public Vertex MovedVertex { get; set; }
    }

    /// <summary>
    /// Draws shapes with the mouse. While a track is in progress <see cref="Vertices"/> holds the placed vertices and
    /// the vertex following the mouse: Line and StraightLine <c>[v0..vn, moving]</c>; Polygon <c>[v0, moving]</c>
    /// after the first click and <c>[v0..vn, moving, v0]</c> after more; Rectangle <c>[corner, moving]</c>.
    /// </summary>
    public class TrackInteractiveOverlay : InteractiveOverlay
    {
        private readonly LineStyle _lineStyle = LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.Red, 2, true);
        private readonly AreaStyle _areaStyle =
            AreaStyles.CreateSimpleAreaStyle(GeoColor.FromArgb(60, GeoColor.StandardColors.Red), GeoColor.StandardColors.Red);
        private readonly PointStyle _vertexStyle = PointStyles.CreateSimpleCircleStyle(GeoColor.StandardColors.White, 6, GeoColor.StandardColors.Red);

        /// <summary>The mode the current track was started in.</summary>
        private TrackMode _trackingMode;

        public TrackInteractiveOverlay()
        {
            TrackShapeLayer = new InMemoryFeatureLayer();
            ZoomLevel level = TrackShapeLayer.ZoomLevelSet.ZoomLevel01;
            level.DefaultPointStyle = PointStyles.CreateSimpleCircleStyle(GeoColor.StandardColors.Orange, 8, GeoColor.StandardColors.Red);
            level.DefaultLineStyle = LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.Red, 2, true);
            level.DefaultAreaStyle = AreaStyles.CreateSimpleAreaStyle(GeoColor.FromArgb(60, GeoColor.StandardColors.Red), GeoColor.StandardColors.Red);
            level.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
        }

        public event EventHandler<TrackStartingTrackInteractiveOverlayEventArgs> TrackStarting;

        public event EventHandler<TrackStartedTrackInteractiveOverlayEventArgs> TrackStarted;

        public event EventHandler<TrackEndedTrackInteractiveOverlayEventArgs> TrackEnded;

        /// <summary>Raised on every click, whatever the button (a right click is how callers cancel).</summary>
        public event EventHandler<MapMouseClickInteractiveOverlayEventArgs> MapMouseClick;

        /// <summary>The finished shapes (callers clear it).</summary>
        public InMemoryFeatureLayer TrackShapeLayer { get; }

        public TrackMode TrackMode { get; set; }

        /// <summary>True while nothing is being tracked and no finished shape is kept (TrackEnded handlers still see theirs).</summary>
        public override bool IsEmpty => Vertices.Count == 0 && TrackShapeLayer.InternalFeatures.Count == 0;

        protected Collection<Vertex> Vertices { get; } = new Collection<Vertex>();

        /// <summary>The left mouse downs of the current track.</summary>
        protected int MouseDownCount { get; set; }

        /// <summary>Guards <see cref="Vertices"/>: writers take the write lock, drawing the read lock.</summary>
        protected ReaderWriterLockSlim Lock { get; } = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        protected override InteractiveResult MouseDownCore(InteractionArguments interactionArguments)
        {
            if (TrackMode == TrackMode.None || interactionArguments.MouseButton != MapMouseButton.Left)
            {
                return new InteractiveResult();
            }

            MouseDownCount++;
            OnMapMouseDown(new MapMouseDownInteractiveOverlayEventArgs(interactionArguments));
            if ((TrackMode == TrackMode.Rectangle || TrackMode == TrackMode.StraightLine) && Vertices.Count == 0 &&
                interactionArguments.CurrentExtent != null)
            {
                StartTrack(WorldVertex(interactionArguments));
            }

            return InteractiveResult.Handled();
        }

        protected override InteractiveResult MouseMoveCore(InteractionArguments interactionArguments)
        {
            if (Vertices.Count == 0 || TrackMode == TrackMode.None || interactionArguments.CurrentExtent == null)
            {
                return new InteractiveResult();
            }

            var e = new MouseMovedTrackInteractiveOverlayEventArgs(WorldVertex(interactionArguments));
            SetMoving(e.MovedVertex);
            OnMouseMoved(e);
            SetMoving(e.MovedVertex);
            return InteractiveResult.Handled();
        }

        protected override InteractiveResult MouseUpCore(InteractionArguments interactionArguments)
        {
            if (TrackMode == TrackMode.None || interactionArguments.MouseButton != MapMouseButton.Left)
            {
                return new InteractiveResult();
            }

            if ((_trackingMode == TrackMode.Rectangle || _trackingMode == TrackMode.StraightLine) && Vertices.Count > 0 &&
                interactionArguments.CurrentExtent != null)
            {
                SetMoving(AddingVertex(WorldVertex(interactionArguments)));
                EndTrack();
            }

            return InteractiveResult.Handled();
        }

        protected override InteractiveResult MouseClickCore(InteractionArguments interactionArguments)
        {
            MapMouseClick?.Invoke(this, new MapMouseClickInteractiveOverlayEventArgs(interactionArguments));
            if (TrackMode == TrackMode.None && Vertices.Count > 0 && interactionArguments.MouseButton == MapMouseButton.Right)
            {
                // A handler cancelled the track (it switched tracking off on a right click).
                ResetTrack();
                return InteractiveResult.Handled();
            }

            if (TrackMode == TrackMode.None || interactionArguments.MouseButton != MapMouseButton.Left)
            {
                return new InteractiveResult();
            }

            if (interactionArguments.CurrentExtent != null)
            {
                Vertex v = WorldVertex(interactionArguments);
                if (TrackMode == TrackMode.Point)
                {
                    StartTrack(v);
                    EndTrack();
                }
                else if (TrackMode == TrackMode.Line || TrackMode == TrackMode.Polygon)
                {
                    if (Vertices.Count == 0)
                    {
                        StartTrack(v);
                    }
                    else
                    {
                        List<Vertex> placed = PlacedVertices();
                        v = AddingVertex(v);
                        placed.Add(v);
                        SetVertices(placed, v);
                    }
                }
            }

            return InteractiveResult.Handled();
        }

        /// <summary>Ends the track in progress (also when called with empty arguments).</summary>
        protected override InteractiveResult MouseDoubleClickCore(InteractionArguments interactionArguments)
        {
            if (Vertices.Count > 0)
            {
                EndTrack();
                return InteractiveResult.Handled();
            }

            return TrackMode == TrackMode.None ? new InteractiveResult() : InteractiveResult.Handled();
        }

        /// <summary>Draws the finished shapes and the track in progress.</summary>
        protected override void DrawCore(GeoCanvas canvas)
        {
            var labels = new Collection<SimpleCandidate>();
            if (TrackShapeLayer.InternalFeatures.Count > 0)
            {
                TrackShapeLayer.Draw(canvas, labels);
            }

            BaseShape shape = null;
            List<Vertex> points;
            Lock.EnterReadLock();
            try
            {
                points = Vertices.ToList();
                if (points.Count >= 2)
                {
                    if (_trackingMode == TrackMode.Rectangle)
                    {
                        shape = Box(points[0], points[1]);
                    }
                    else if (_trackingMode == TrackMode.Polygon && points.Count >= 4)
                    {
                        shape = new PolygonShape(new RingShape(points));
                    }
                    else
                    {
                        shape = new LineShape(points);
                    }
                }
            }
            finally
            {
                Lock.ExitReadLock();
            }

            if (shape != null)
            {
                Style style = shape is LineShape ? (Style)_lineStyle : _areaStyle;
                style.Draw(new[] { new Feature(shape) }, canvas, labels, labels);
            }

            _vertexStyle.Draw(points.Select(v => new Feature(v)).ToList(), canvas, labels, labels);
        }

        protected virtual void OnTrackStarting(TrackStartingTrackInteractiveOverlayEventArgs e) => TrackStarting?.Invoke(this, e);

        protected virtual void OnTrackStarted(TrackStartedTrackInteractiveOverlayEventArgs e) => TrackStarted?.Invoke(this, e);

        protected virtual void OnTrackEnded(TrackEndedTrackInteractiveOverlayEventArgs e) => TrackEnded?.Invoke(this, e);

        protected virtual void OnMapMouseDown(MapMouseDownInteractiveOverlayEventArgs e)
        {
        }

        protected virtual void OnMouseMoved(MouseMovedTrackInteractiveOverlayEventArgs e)
        {
        }

        protected virtual void OnVertexAdding(VertexAddingTrackInteractiveOverlayEventArgs e)
        {
        }

        private static Vertex WorldVertex(InteractionArguments a) => new Vertex(a.ToWorld(a.ScreenX, a.ScreenY));

        private static RectangleShape Box(Vertex a, Vertex b) =>
            new RectangleShape(Math.Min(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.X, b.X), Math.Min(a.Y, b.Y));

        /// <summary>OnVertexAdding with the vertex; returns the vertex to add (a handler may have replaced it).</summary>
        private Vertex AddingVertex(Vertex v)
        {
            var e = new VertexAddingTrackInteractiveOverlayEventArgs(v);
            OnVertexAdding(e);
            return e.AddingVertex;
        }

        /// <summary>The first vertex: starting hooks and events, the vertex, then TrackStarted.</summary>
        private void StartTrack(Vertex v)
        {
            _trackingMode = TrackMode;
            OnTrackStarting(new TrackStartingTrackInteractiveOverlayEventArgs());
            v = AddingVertex(v);
            SetVertices(new List<Vertex> { v }, v);
            OnTrackStarted(new TrackStartedTrackInteractiveOverlayEventArgs(v));
        }

        /// <summary>The placed vertices, read off the layout of <see cref="Vertices"/>.</summary>
        private List<Vertex> PlacedVertices()
        {
            int n = Vertices.Count;
            if (_trackingMode == TrackMode.Polygon)
            {
                return Vertices.Take(n <= 2 ? 1 : n - 2).ToList();
            }

            return Vertices.Take(n - 1).ToList();
        }

        private int MovingIndex => _trackingMode == TrackMode.Polygon && Vertices.Count > 2 ? Vertices.Count - 2 : Vertices.Count - 1;

        private void SetVertices(List<Vertex> placed, Vertex moving)
        {
            Lock.EnterWriteLock();
            try
            {
                Vertices.Clear();
                foreach (Vertex v in placed)
                {
                    Vertices.Add(v);
                }

                Vertices.Add(moving);
                if (_trackingMode == TrackMode.Polygon && placed.Count > 1)
                {
                    Vertices.Add(placed[0]);
                }
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        private void SetMoving(Vertex moving)
        {
            Lock.EnterWriteLock();
            try
            {
                if (Vertices.Count > 0)
                {
                    Vertices[MovingIndex] = moving;
                }
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        private void ResetTrack()
        {
            Lock.EnterWriteLock();
            try
            {
                Vertices.Clear();
                MouseDownCount = 0;
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Builds the shape from the placed vertices (the moving vertex only makes up a line's second or a polygon's
        /// third vertex), adds it to <see cref="TrackShapeLayer"/> when it is a valid shape, resets and reports it.
        /// </summary>
        private void EndTrack()
        {
            List<Vertex> pts = PlacedVertices();
            Vertex moving = Vertices[MovingIndex];
            BaseShape shape;
            bool valid;
            switch (_trackingMode)
            {
                case TrackMode.Point:
                    shape = new PointShape(pts[0]);
                    valid = true;
                    break;
                case TrackMode.Rectangle:
                    shape = Box(pts[0], moving);
                    valid = true;
                    break;
                case TrackMode.Polygon:
                    if (pts.Count < 3 && pts.Last() != moving)
                    {
                        pts.Add(moving);
                    }

                    valid = pts.Count >= 3;
                    pts.Add(pts[0]);
                    shape = new PolygonShape(new RingShape(pts));
                    break;
                default:
                    if (pts.Count < 2)
                    {
                        pts.Add(moving);
                    }

                    shape = new LineShape(pts);
                    valid = true;
                    break;
            }

            ResetTrack();
            if (valid)
            {
                TrackShapeLayer.InternalFeatures.Add(shape.Id, new Feature(shape));
            }

            OnTrackEnded(new TrackEndedTrackInteractiveOverlayEventArgs(shape));
        }
    }
}
