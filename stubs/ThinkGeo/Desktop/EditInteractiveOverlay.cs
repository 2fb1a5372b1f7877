// Stand-in for ThinkGeo MapSuite Desktop Edition: the edit overlay. The features in EditShapesLayer get control points
// (their vertices, resize corners, a rotate handle); dragging a vertex, a handle or the feature's body reshapes, resizes,
// rotates or moves it through the virtual ...Core methods, whose result replaces the feature (same Id). A click on an
// edge adds a vertex, a double click on a vertex removes it.
namespace ThinkGeo.MapSuite.DesktopEdition
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using ThinkGeo.MapSuite.Core;

    /// <summary>
    /// Lets the user edit the features held in EditShapesLayer with the mouse.
    /// CalculateAllControlPoints rebuilds one point per distinct vertex, the four bounding-box
    /// corners as resize handles and a top-centre rotate handle; only mouse events rebuild them, so
    /// call it after adding features. On mouse down the first hit among resize handles, rotate
    /// handles, vertices and then the feature body within 8 pixels records the feature and start
    /// point, and each later move runs the matching Core method on that recorded feature. Replace
    /// then swaps the result into the same key and position, keeping the Id and tag and any column
    /// values the result lacks, and mouse up clears the drag state. A click that stays within 3
    /// pixels and misses every vertex inserts a vertex on the first feature with an edge close
    /// enough. A double click on a vertex removes it only while its line keeps more than 2 entries
    /// or its ring more than 4.
    /// </summary>
    public enum ControlPointType
    {
        None,
        Vertex,
        Move,
        Resize,
        Rotate,
    }

    public class EditInteractiveOverlay : InteractiveOverlay
    {
        /// <summary>The column of <see cref="ExistingControlPointsLayer"/> features: "" or "selected".</summary>
        private const string StateColumn = "state";

        /// <summary>Pick distance in pixels.</summary>
        private const float Tolerance = 8;

        private readonly List<Feature> _resizePoints = new List<Feature>();
        private readonly List<Feature> _rotatePoints = new List<Feature>();
        private readonly PointStyle _resizeStyle = PointStyles.CreateSimpleCircleStyle(GeoColor.StandardColors.LightBlue, 9, GeoColor.StandardColors.Black);
        private readonly PointStyle _rotateStyle = PointStyles.CreateSimpleCircleStyle(GeoColor.StandardColors.Orange, 9, GeoColor.StandardColors.Black);
        private PointShape _source;
        private HashSet<Vertex> _originalVertices;
        private float _downX, _downY;
        private bool _moved;

        public EditInteractiveOverlay()
        {
            EditShapesLayer = new InMemoryFeatureLayer();
            ZoomLevel level = EditShapesLayer.ZoomLevelSet.ZoomLevel01;
            level.DefaultPointStyle = PointStyles.CreateSimpleCircleStyle(GeoColor.StandardColors.Yellow, 8, GeoColor.StandardColors.Black);
            level.DefaultLineStyle = LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.Blue, 2, true);
            level.DefaultAreaStyle = AreaStyles.CreateSimpleAreaStyle(GeoColor.FromArgb(80, GeoColor.StandardColors.LightBlue), GeoColor.StandardColors.Blue);
            level.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            ExistingControlPointsLayer = new InMemoryFeatureLayer();
            var items = new Collection<ValueItem>
            {
                new ValueItem(string.Empty, PointStyles.CreateSimpleCircleStyle(GeoColor.StandardColors.White, 8, GeoColor.StandardColors.Black)),
                new ValueItem("selected", PointStyles.CreateSimpleCircleStyle(GeoColor.StandardColors.Red, 10, GeoColor.StandardColors.Black)),
            };
            ExistingControlPointsLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(new ValueStyle(StateColumn, items));
            ExistingControlPointsLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
        }

        /// <summary>The features being edited.</summary>
        public InMemoryFeatureLayer EditShapesLayer { get; }

        public bool CanDrag { get; set; } = true;

        public bool CanReshape { get; set; } = true;

        public bool CanResize { get; set; } = true;

        public bool CanRotate { get; set; } = true;

        public bool CanAddVertex { get; set; } = true;

        public bool CanRemoveVertex { get; set; } = true;

        /// <summary>One point per vertex of the edited features (Id = the feature's Id), drawn by the ValueStyle in ZoomLevel01.CustomStyles[0].</summary>
        protected InMemoryFeatureLayer ExistingControlPointsLayer { get; }

        /// <summary>The feature as it was when the current drag began.</summary>
        protected Feature OriginalEditingFeature { get; private set; }

        /// <summary>What the current drag does (<see cref="ControlPointType.Move"/> = the whole feature).</summary>
        protected ControlPointType ControlPointType { get; private set; }

        /// <summary>Recomputes the control points of every feature in <see cref="EditShapesLayer"/>, as the Can* flags allow.</summary>
        public void CalculateAllControlPoints()
        {
            ExistingControlPointsLayer.InternalFeatures.Clear();
            _resizePoints.Clear();
            _rotatePoints.Clear();
            foreach (Feature feature in EditShapesLayer.InternalFeatures)
            {
                if (CanReshape || CanRemoveVertex)
                {
                    foreach (Vertex v in VerticesOf(feature.GetShape()).Distinct())
                    {
                        var point = new Feature(v, feature.Id);
                        point.ColumnValues[StateColumn] = _originalVertices != null && feature.Id == OriginalEditingFeature?.Id &&
                            !_originalVertices.Contains(v) ? "selected" : string.Empty;
                        ExistingControlPointsLayer.InternalFeatures.Add("cp" + ExistingControlPointsLayer.InternalFeatures.Count, point);
                    }
                }

                BaseShape shape = feature.GetShape();
                if (CanResize && !(shape is PointShape))
                {
                    _resizePoints.AddRange(CalculateResizeControlPointsCore(feature));
                }

                if (CanRotate && !(shape is PointShape))
                {
                    RectangleShape box = feature.GetBoundingBox();
                    _rotatePoints.Add(new Feature(new Vertex(box.GetCenterPoint().X, box.UpperLeftPoint.Y), feature.Id));
                }
            }
        }

        protected override InteractiveResult MouseDownCore(InteractionArguments interactionArguments)
        {
            var a = interactionArguments;
            if (a.MouseButton != MapMouseButton.Left || a.CurrentExtent == null)
            {
                return new InteractiveResult();
            }

            _downX = a.ScreenX;
            _downY = a.ScreenY;
            _moved = false;
            Feature point;
            if (CanResize && (point = Hit(_resizePoints, a)) != null)
            {
                Begin(ControlPointType.Resize, point.Id, (PointShape)point.GetShape());
            }
            else if (CanRotate && (point = Hit(_rotatePoints, a)) != null)
            {
                Begin(ControlPointType.Rotate, point.Id, (PointShape)point.GetShape());
            }
            else if (CanReshape && (point = Hit(ExistingControlPointsLayer.InternalFeatures, a)) != null)
            {
                Begin(ControlPointType.Vertex, point.Id, (PointShape)point.GetShape());
                point.ColumnValues[StateColumn] = "selected";
            }
            else if (CanDrag)
            {
                PointShape world = a.ToWorld(a.ScreenX, a.ScreenY);
                double tol = Tolerance * a.Resolution;
                var box = new RectangleShape(world.X - tol, world.Y + tol, world.X + tol, world.Y - tol);
                Feature body = EditShapesLayer.InternalFeatures.LastOrDefault(f => f.GetShape().Intersects(box));
                if (body == null)
                {
                    return new InteractiveResult();
                }

                Begin(ControlPointType.Move, body.Id, world);
            }

            return ControlPointType == ControlPointType.None ? new InteractiveResult() : InteractiveResult.Handled();
        }

        protected override InteractiveResult MouseMoveCore(InteractionArguments interactionArguments)
        {
            var a = interactionArguments;
            if (ControlPointType == ControlPointType.None || a.MouseButton != MapMouseButton.Left || a.CurrentExtent == null)
            {
                return new InteractiveResult();
            }

            _moved = true;
            PointShape target = a.ToWorld(a.ScreenX, a.ScreenY);
            Feature source = OriginalEditingFeature;
            switch (ControlPointType)
            {
                case ControlPointType.Move:
                    Replace(source, DragFeatureCore(source, _source, target));
                    break;
                case ControlPointType.Vertex:
                    Replace(source, MoveVertexCore(source, _source, target));
                    break;
                case ControlPointType.Resize:
                    Replace(source, ResizeFeatureCore(source, _source, target));
                    break;
                case ControlPointType.Rotate:
                    Replace(source, RotateFeatureCore(source, _source, target));
                    break;
            }

            CalculateAllControlPoints();
            return InteractiveResult.Handled();
        }

        protected override InteractiveResult MouseUpCore(InteractionArguments interactionArguments)
        {
            if (ControlPointType == ControlPointType.None)
            {
                return new InteractiveResult();
            }

            End();
            return InteractiveResult.Handled();
        }

        /// <summary>A click (not ending a drag) on an edge adds a vertex there.</summary>
        protected override InteractiveResult MouseClickCore(InteractionArguments interactionArguments)
        {
            var a = interactionArguments;
            if (!CanAddVertex || a.MouseButton != MapMouseButton.Left || a.CurrentExtent == null || _moved ||
                Math.Abs(a.ScreenX - _downX) > 3 || Math.Abs(a.ScreenY - _downY) > 3 || Hit(ExistingControlPointsLayer.InternalFeatures, a) != null)
            {
                return new InteractiveResult();
            }

            PointShape world = a.ToWorld(a.ScreenX, a.ScreenY);
            foreach (Feature feature in EditShapesLayer.InternalFeatures.ToList())
            {
                Feature result = AddVertexCore(feature, world, Tolerance * a.Resolution);
                if (result != null)
                {
                    Replace(feature, result);
                    End();
                    return InteractiveResult.Handled();
                }
            }

            return new InteractiveResult();
        }

        /// <summary>A double click on a vertex removes it.</summary>
        protected override InteractiveResult MouseDoubleClickCore(InteractionArguments interactionArguments)
        {
            var a = interactionArguments;
            Feature point;
            if (!CanRemoveVertex || a.MouseButton != MapMouseButton.Left || a.CurrentExtent == null ||
                (point = Hit(ExistingControlPointsLayer.InternalFeatures, a)) == null)
            {
                return new InteractiveResult();
            }

            Feature owner = Owner(point.Id);
            if (owner != null)
            {
                Replace(owner, RemoveVertexCore(owner, new Vertex((PointShape)point.GetShape())));
            }

            End();
            return InteractiveResult.Handled();
        }

        /// <summary>The feature moved by the offset between the two points.</summary>
        protected virtual Feature DragFeatureCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            double dx = targetControlPoint.X - sourceControlPoint.X, dy = targetControlPoint.Y - sourceControlPoint.Y;
            return Transformed(sourceFeature, v => new Vertex(v.X + dx, v.Y + dy));
        }

        /// <summary>The feature with its vertex at <paramref name="sourceControlPoint"/> moved to <paramref name="targetControlPoint"/>.</summary>
        protected virtual Feature MoveVertexCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            Vertex from = new Vertex(sourceControlPoint), to = new Vertex(targetControlPoint);
            return Transformed(sourceFeature, v => v == from ? to : v);
        }

        /// <summary>The feature scaled about its centre so that the source handle lands on the target.</summary>
        protected virtual Feature ResizeFeatureCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            PointShape c = sourceFeature.GetBoundingBox().GetCenterPoint();
            double d0 = Distance(c, sourceControlPoint);
            if (d0 == 0)
            {
                return sourceFeature;
            }

            double f = Distance(c, targetControlPoint) / d0;
            return Transformed(sourceFeature, v => new Vertex(c.X + (v.X - c.X) * f, c.Y + (v.Y - c.Y) * f));
        }

        /// <summary>The feature rotated about its centre by the angle the handle turned.</summary>
        protected virtual Feature RotateFeatureCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            PointShape c = sourceFeature.GetBoundingBox().GetCenterPoint();
            double angle = Math.Atan2(targetControlPoint.Y - c.Y, targetControlPoint.X - c.X) -
                           Math.Atan2(sourceControlPoint.Y - c.Y, sourceControlPoint.X - c.X);
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            return Transformed(sourceFeature, v => new Vertex(
                c.X + (v.X - c.X) * cos - (v.Y - c.Y) * sin, c.Y + (v.X - c.X) * sin + (v.Y - c.Y) * cos));
        }

        /// <summary>The feature with a vertex inserted on its edge nearest to the point, or null when no edge is within the tolerance.</summary>
        protected virtual Feature AddVertexCore(Feature targetFeature, PointShape targetPointShape, double searchingTolerance)
        {
            BaseShape shape = targetFeature.GetShape();
            Collection<Vertex> bestList = null;
            int bestIndex = 0;
            Vertex bestVertex = default(Vertex);
            double best = searchingTolerance;
            Walk(shape, (list, ring) =>
            {
                for (int i = 0; i + 1 < list.Count; i++)
                {
                    Vertex a = list[i], b = list[i + 1];
                    double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
                    double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((targetPointShape.X - a.X) * dx + (targetPointShape.Y - a.Y) * dy) / len2));
                    var p = new Vertex(a.X + t * dx, a.Y + t * dy);
                    double d = Math.Sqrt((p.X - targetPointShape.X) * (p.X - targetPointShape.X) + (p.Y - targetPointShape.Y) * (p.Y - targetPointShape.Y));
                    if (d <= best)
                    {
                        best = d;
                        bestList = list;
                        bestIndex = i + 1;
                        bestVertex = p;
                    }
                }
            }, p => { });
            if (bestList == null)
            {
                return null;
            }

            bestList.Insert(bestIndex, bestVertex);
            return new Feature(shape);
        }

        /// <summary>The feature without the vertex, or null when removing it would leave too few vertices.</summary>
        protected virtual Feature RemoveVertexCore(Feature targetFeature, Vertex selectedVertex)
        {
            BaseShape shape = targetFeature.GetShape();
            bool done = false;
            Walk(shape, (list, ring) =>
            {
                int i = list.IndexOf(selectedVertex);
                if (done || i < 0 || list.Count <= (ring ? 4 : 2))
                {
                    return;
                }

                if (ring && (i == 0 || i == list.Count - 1))
                {
                    list.RemoveAt(list.Count - 1);
                    list.RemoveAt(0);
                    list.Add(list[0]);
                }
                else
                {
                    list.RemoveAt(i);
                }

                done = true;
            }, p => { });
            return done ? new Feature(shape) : null;
        }

        /// <summary>The four corners of the feature's bounding box.</summary>
        protected virtual IEnumerable<Feature> CalculateResizeControlPointsCore(Feature feature)
        {
            RectangleShape box = feature.GetBoundingBox();
            return new[] { box.UpperLeftPoint, box.UpperRightPoint, box.LowerRightPoint, box.LowerLeftPoint }
                .Select(p => new Feature(new Vertex(p), feature.Id));
        }

        /// <summary>Draws the edited features and their control points.</summary>
        protected override void DrawCore(GeoCanvas canvas)
        {
            var labels = new Collection<SimpleCandidate>();
            if (EditShapesLayer.InternalFeatures.Count > 0)
            {
                EditShapesLayer.Draw(canvas, labels);
            }

            List<Feature> points = ExistingControlPointsLayer.InternalFeatures.ToList();
            foreach (Style style in ExistingControlPointsLayer.ZoomLevelSet.ZoomLevel01.CustomStyles)
            {
                style.Draw(points, canvas, labels, labels);
            }

            _resizeStyle.Draw(_resizePoints, canvas, labels, labels);
            _rotateStyle.Draw(_rotatePoints, canvas, labels, labels);
        }

        /// <summary>Calls back for every vertex list (with whether it is a closed ring) and every point of a shape.</summary>
        private static void Walk(BaseShape shape, Action<Collection<Vertex>, bool> list, Action<PointShape> point)
        {
            switch (shape)
            {
                case PointShape p:
                    point(p);
                    break;
                case MultipointShape mp:
                    foreach (PointShape p in mp.Points)
                    {
                        point(p);
                    }

                    break;
                case LineShape l:
                    list(l.Vertices, false);
                    break;
                case MultilineShape ml:
                    foreach (LineShape l in ml.Lines)
                    {
                        list(l.Vertices, false);
                    }

                    break;
                case PolygonShape pg:
                    list(pg.OuterRing.Vertices, true);
                    foreach (RingShape r in pg.InnerRings)
                    {
                        list(r.Vertices, true);
                    }

                    break;
                case MultipolygonShape mpg:
                    foreach (PolygonShape pg in mpg.Polygons)
                    {
                        Walk(pg, list, point);
                    }

                    break;
                case GeometryCollectionShape gc:
                    foreach (BaseShape part in gc.Shapes)
                    {
                        Walk(part, list, point);
                    }

                    break;
            }
        }

        private static List<Vertex> VerticesOf(BaseShape shape)
        {
            var all = new List<Vertex>();
            Walk(shape, (list, ring) => all.AddRange(list), p => all.Add(new Vertex(p)));
            return all;
        }

        /// <summary>A copy of the feature with every vertex mapped.</summary>
        private static Feature Transformed(Feature feature, Func<Vertex, Vertex> map)
        {
            BaseShape shape = feature.GetShape();
            Walk(shape, (list, ring) =>
            {
                for (int i = 0; i < list.Count; i++)
                {
                    list[i] = map(list[i]);
                }
            }, p =>
            {
                Vertex v = map(new Vertex(p));
                p.X = v.X;
                p.Y = v.Y;
            });
            return new Feature(shape);
        }

        private static double Distance(PointShape a, PointShape b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>The control point within the pick distance of the mouse.</summary>
        private static Feature Hit(IEnumerable<Feature> points, InteractionArguments a)
        {
            PointShape mouse = a.ToWorld(a.ScreenX, a.ScreenY);
            return points.FirstOrDefault(p => ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(
                a.CurrentExtent, (PointShape)p.GetShape(), mouse, a.MapWidth, a.MapHeight) <= Tolerance);
        }

        private Feature Owner(string id) => EditShapesLayer.InternalFeatures.FirstOrDefault(f => f.Id == id);

        private void Begin(ControlPointType type, string featureId, PointShape source)
        {
            OriginalEditingFeature = Owner(featureId);
            if (OriginalEditingFeature != null)
            {
                ControlPointType = type;
                _source = source;
                _originalVertices = type == ControlPointType.Vertex ? new HashSet<Vertex>(VerticesOf(OriginalEditingFeature.GetShape())) : null;
            }
        }

        private void End()
        {
            ControlPointType = ControlPointType.None;
            _originalVertices = null;
            CalculateAllControlPoints();
        }

        /// <summary>Puts <paramref name="result"/> in the place of <paramref name="original"/>, with its Id, key, tag and missing column values.</summary>
        private void Replace(Feature original, Feature result)
        {
            GeoCollection<Feature> features = EditShapesLayer.InternalFeatures;
            int i = features.ToList().FindIndex(f => f.Id == original.Id);
            if (result == null || i < 0)
            {
                return;
            }

            result.Id = original.Id;
            result.Tag = result.Tag ?? original.Tag;
            foreach (KeyValuePair<string, string> pair in original.ColumnValues.Where(p => !result.ColumnValues.ContainsKey(p.Key)))
            {
                result.ColumnValues[pair.Key] = pair.Value;
            }

            string key = features.GetKeys()[i];
            features.Remove(key);
            features.Insert(i, key, result);
        }
    }
}
