// Stand-in for ThinkGeo MapSuite Core: shapes, held as vertex lists and handed to NetTopologySuite for every
// geometric operation (WKB, predicates, distance, buffer, overlay, validation).
namespace ThinkGeo.MapSuite.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using NetTopologySuite.Geometries;
    using NetTopologySuite.IO;
    using NetTopologySuite.LinearReferencing;
    using NetTopologySuite.Operation.Distance;
    using NetTopologySuite.Operation.Union;

    /// <summary>An x/y pair; compared exactly.</summary>
    public struct Vertex : IEquatable<Vertex>
    {
        public Vertex(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Vertex(PointShape point) : this(point.X, point.Y)
        {
        }

        public double X { get; }

        public double Y { get; }

        public bool Equals(Vertex other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is Vertex v && Equals(v);

        public override int GetHashCode() => X.GetHashCode() * 397 ^ Y.GetHashCode();

        public static bool operator ==(Vertex a, Vertex b) => a.Equals(b);

        public static bool operator !=(Vertex a, Vertex b) => !a.Equals(b);
    }

    public enum ShapeValidationMode { Simple, Advanced }

    public enum StartingPoint { FirstPoint, LastPoint }

    /// <summary>Result of <see cref="BaseShape.Validate"/>.</summary>
    public class ShapeValidationResult
    {
        public ShapeValidationResult(bool isValid, string validationErrors)
        {
            IsValid = isValid;
            ValidationErrors = validationErrors;
        }

        public bool IsValid { get; }

        public string ValidationErrors { get; }
    }

    /// <summary>Base of all shapes: an Id (a new Guid by default) and the operations, done by NetTopologySuite.</summary>
    public abstract class BaseShape
    {
        protected BaseShape()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }

        /// <summary>The shape as an NTS geometry (a new object).</summary>
        internal abstract Geometry ToGeometry();

        /// <summary>Replaces every vertex in place.</summary>
        internal abstract void MapVertices(Func<Vertex, Vertex> map);

        public byte[] GetWellKnownBinary() => Nts.Write(ToGeometry());

        public static BaseShape CreateShapeFromWellKnownData(byte[] wellKnownBinary) => Nts.FromGeometry(Nts.Read(wellKnownBinary));

        public RectangleShape GetBoundingBox() => RectangleShape.FromEnvelope(ToGeometry().EnvelopeInternal);

        public PointShape GetCenterPoint()
        {
            Geometry g = ToGeometry();
            if (g.IsEmpty)
            {
                return new PointShape(double.NaN, double.NaN);
            }

            Point c = g.Centroid;
            return c.IsEmpty ? new PointShape(g.EnvelopeInternal.Centre.X, g.EnvelopeInternal.Centre.Y) : new PointShape(c.X, c.Y);
        }

        public bool IsTopologicallyEqual(BaseShape targetShape) => ToGeometry().EqualsTopologically(targetShape.ToGeometry());

        public bool Intersects(BaseShape targetShape) => ToGeometry().Intersects(targetShape.ToGeometry());

        public bool Intersects(Feature targetFeature) => ToGeometry().Intersects(targetFeature.Geometry);

        public bool Contains(BaseShape targetShape) => ToGeometry().Contains(targetShape.ToGeometry());

        /// <summary>Distance between the nearest points of the two shapes, both in <paramref name="shapeUnit"/>.</summary>
        public double GetDistanceTo(BaseShape targetShape, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            Coordinate[] nearest = DistanceOp.NearestPoints(ToGeometry(), targetShape.ToGeometry());
            return Units.GetDistance(nearest[0].X, nearest[0].Y, nearest[1].X, nearest[1].Y, shapeUnit, distanceUnit);
        }

        /// <summary>The point of this shape nearest to <paramref name="targetShape"/>; a vertex is returned exactly.</summary>
        public PointShape GetClosestPointTo(BaseShape targetShape, GeographyUnit shapeUnit)
        {
            Geometry g = ToGeometry();
            Coordinate c = DistanceOp.NearestPoints(g, targetShape.ToGeometry())[0];
            double tolerance = 1e-10 * Math.Max(1, Math.Max(Math.Abs(c.X), Math.Abs(c.Y)));
            foreach (Coordinate v in g.Coordinates)
            {
                if (Math.Abs(v.X - c.X) <= tolerance && Math.Abs(v.Y - c.Y) <= tolerance)
                {
                    return new PointShape(v.X, v.Y);
                }
            }

            return new PointShape(c.X, c.Y);
        }

        /// <summary>Simple mode checks validity (areas) or simplicity (lines and points).</summary>
        public ShapeValidationResult Validate(ShapeValidationMode validationMode)
        {
            try
            {
                Geometry g = ToGeometry();
                // This stub never reads validationMode, so Simple and Advanced run the same
                // NetTopologySuite validity check; in ThinkGeo the two modes differ, and Advanced
                // validates more thoroughly than Simple.
                bool ok = g is IPolygonal ? g.IsValid : g.IsValid && g.IsSimple;
                return new ShapeValidationResult(ok, ok ? string.Empty : "The shape is not valid.");
            }
            catch (Exception ex)
            {
                return new ShapeValidationResult(false, ex.Message);
            }
        }
    }

    /// <summary>Base of point shapes.</summary>
    public abstract class PointBaseShape : BaseShape
    {
    }

    /// <summary>Base of line shapes.</summary>
    public abstract class LineBaseShape : BaseShape
    {
        public double GetLength(GeographyUnit shapeUnit, DistanceUnit returningUnit)
        {
            double length = 0;
            Geometry g = ToGeometry();
            for (int i = 0; i < g.NumGeometries; i++)
            {
                Coordinate[] cs = g.GetGeometryN(i).Coordinates;
                for (int j = 1; j < cs.Length; j++)
                {
                    length += Units.GetDistance(cs[j - 1].X, cs[j - 1].Y, cs[j].X, cs[j].Y, shapeUnit, returningUnit);
                }
            }

            return length;
        }
    }

    /// <summary>Base of area shapes: overlay operations (always returning a multipolygon), buffer, scaling, area.</summary>
    public abstract class AreaBaseShape : BaseShape
    {
        public static MultipolygonShape Union(IEnumerable<Feature> areaFeatures) =>
            MultipolygonShape.FromAreaGeometry(UnaryUnionOp.Union(areaFeatures.Select(f => f.Geometry).ToList()));

        public MultipolygonShape GetIntersection(Feature targetFeature) =>
            MultipolygonShape.FromAreaGeometry(ToGeometry().Intersection(targetFeature.Geometry));

        public MultipolygonShape GetDifference(AreaBaseShape targetShape) =>
            MultipolygonShape.FromAreaGeometry(ToGeometry().Difference(targetShape.ToGeometry()));

        /// <summary>Buffers by <paramref name="distance"/> (negative shrinks) given in <paramref name="distanceUnit"/>.</summary>
        public MultipolygonShape Buffer(double distance, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            Geometry g = ToGeometry();
            if (g.IsEmpty)
                return new MultipolygonShape();
            double d = Units.ToShapeUnits(distance, distanceUnit, shapeUnit, g.EnvelopeInternal.Centre.Y);
            return MultipolygonShape.FromAreaGeometry(g.Buffer(d));
        }

        /// <summary>Area in <paramref name="returningUnit"/>.</summary>
        public double GetArea(GeographyUnit shapeUnit, AreaUnit returningUnit)
        {
            Geometry g = ToGeometry();
            double squareMeters = g.Area * Math.Pow(Units.MetersPerShapeUnit(shapeUnit, g.EnvelopeInternal.Centre.Y), 2);
            return squareMeters / Units.SquareMetersPer(returningUnit);
        }

        /// <summary>Grows the shape in place about its bounding-box centre by <paramref name="percentage"/> percent.</summary>
        public void ScaleUp(double percentage) => Scale(1 + percentage / 100);

        /// <summary>Shrinks the shape in place about its bounding-box centre by <paramref name="percentage"/> percent.</summary>
        public void ScaleDown(double percentage) => Scale(1 - percentage / 100);

        /// <summary>A shrunk copy of <paramref name="targetShape"/>.</summary>
        public static AreaBaseShape ScaleDown(AreaBaseShape targetShape, double percentage)
        {
            AreaBaseShape copy = (AreaBaseShape)Nts.FromGeometry(targetShape.ToGeometry());
            if (targetShape is RectangleShape)
            {
                copy = copy.GetBoundingBox();
            }

            copy.ScaleDown(percentage);
            return copy;
        }

        private void Scale(double factor)
        {
            Coordinate c = ToGeometry().EnvelopeInternal.Centre;
            if (factor > 1 && this is RectangleShape r && r.Width == 0 && r.Height == 0)
            {
                // A point-sized extent could never grow; give it a unit size first.
                r.Set(c.X - 0.5, c.Y - 0.5, c.X + 0.5, c.Y + 0.5);
            }

            MapVertices(v => new Vertex(c.X + (v.X - c.X) * factor, c.Y + (v.Y - c.Y) * factor));
        }
    }

    /// <summary>A point with settable X and Y.</summary>
    public class PointShape : PointBaseShape
    {
        public PointShape()
        {
        }

        public PointShape(double x, double y)
        {
            X = x;
            Y = y;
        }

        public PointShape(Vertex vertex) : this(vertex.X, vertex.Y)
        {
        }

        public double X { get; set; }

        public double Y { get; set; }

        internal override Geometry ToGeometry() => Nts.Factory.CreatePoint(new Coordinate(X, Y));

        internal override void MapVertices(Func<Vertex, Vertex> map)
        {
            Vertex v = map(new Vertex(X, Y));
            X = v.X;
            Y = v.Y;
        }
    }

    /// <summary>Several points.</summary>
    public class MultipointShape : PointBaseShape
    {
        public Collection<PointShape> Points { get; } = new Collection<PointShape>();

        internal override Geometry ToGeometry() =>
            Nts.Factory.CreateMultiPoint(Points.Select(p => (Point)p.ToGeometry()).ToArray());

        internal override void MapVertices(Func<Vertex, Vertex> map)
        {
            foreach (PointShape p in Points)
            {
                p.MapVertices(map);
            }
        }
    }

    /// <summary>A polyline; <see cref="Vertices"/> is live.</summary>
    public class LineShape : LineBaseShape
    {
        public LineShape()
        {
        }

        public LineShape(IEnumerable<Vertex> vertices)
        {
            foreach (Vertex v in vertices)
            {
                Vertices.Add(v);
            }
        }

        public LineShape(byte[] wellKnownBinary)
        {
            LineString line = Nts.Read(wellKnownBinary) as LineString ?? throw new InvalidCastException("The well-known binary is not a line.");
            Nts.AddVertices(Vertices, line.Coordinates);
        }

        public Collection<Vertex> Vertices { get; } = new Collection<Vertex>();

        /// <summary>The part of this line from its first (or last) vertex to the point on it nearest <paramref name="endPointShape"/>.</summary>
        public LineShape GetLineOnALine(StartingPoint startingPoint, PointShape endPointShape)
        {
            Geometry g = ToGeometry();
            var indexed = new LengthIndexedLine(g);
            double at = indexed.Project(new Coordinate(endPointShape.X, endPointShape.Y));
            Geometry part = startingPoint == StartingPoint.FirstPoint ? indexed.ExtractLine(0, at) : indexed.ExtractLine(at, g.Length);
            var result = new LineShape();
            Nts.AddVertices(result.Vertices, part.Coordinates);
            return result;
        }

        internal override Geometry ToGeometry() => Nts.Factory.CreateLineString(Nts.Coordinates(Vertices, false));

        internal override void MapVertices(Func<Vertex, Vertex> map) => Nts.MapAll(Vertices, map);
    }

    /// <summary>Several lines.</summary>
    public class MultilineShape : LineBaseShape
    {
        public Collection<LineShape> Lines { get; } = new Collection<LineShape>();

        internal override Geometry ToGeometry() =>
            Nts.Factory.CreateMultiLineString(Lines.Select(l => (LineString)l.ToGeometry()).ToArray());

        internal override void MapVertices(Func<Vertex, Vertex> map)
        {
            foreach (LineShape l in Lines)
            {
                l.MapVertices(map);
            }
        }
    }

    /// <summary>A closed ring (first vertex repeated last once built from NTS); an area on its own.</summary>
    public class RingShape : AreaBaseShape
    {
        public RingShape()
        {
        }

        public RingShape(IEnumerable<Vertex> vertices)
        {
            foreach (Vertex v in vertices)
            {
                Vertices.Add(v);
            }
        }

        public Collection<Vertex> Vertices { get; } = new Collection<Vertex>();

        internal LinearRing ToRing() => Nts.Factory.CreateLinearRing(Nts.Coordinates(Vertices, true));

        internal override Geometry ToGeometry() => Nts.Factory.CreatePolygon(ToRing());

        internal override void MapVertices(Func<Vertex, Vertex> map) => Nts.MapAll(Vertices, map);
    }

    /// <summary>A polygon: an outer ring and holes.</summary>
    public class PolygonShape : AreaBaseShape
    {
        public PolygonShape() : this(new RingShape())
        {
        }

        public PolygonShape(RingShape outerRing)
        {
            OuterRing = outerRing ?? new RingShape();
        }

        public RingShape OuterRing { get; set; }

        public Collection<RingShape> InnerRings { get; } = new Collection<RingShape>();

        internal Polygon ToPolygon() => OuterRing.Vertices.Count == 0
            ? Nts.Factory.CreatePolygon()
            : Nts.Factory.CreatePolygon(OuterRing.ToRing(), InnerRings.Select(r => r.ToRing()).ToArray());

        internal override Geometry ToGeometry() => ToPolygon();

        internal override void MapVertices(Func<Vertex, Vertex> map)
        {
            OuterRing.MapVertices(map);
            foreach (RingShape r in InnerRings)
            {
                r.MapVertices(map);
            }
        }
    }

    /// <summary>Several polygons.</summary>
    public class MultipolygonShape : AreaBaseShape
    {
        public MultipolygonShape()
        {
        }

        /// <summary>Reads a multipolygon; any other geometry type throws <see cref="InvalidCastException"/>.</summary>
        public MultipolygonShape(byte[] wellKnownBinary)
        {
            var multi = (MultiPolygon)Nts.Read(wellKnownBinary);
            foreach (Geometry p in multi.Geometries)
            {
                Polygons.Add((PolygonShape)Nts.FromGeometry(p));
            }
        }

        public Collection<PolygonShape> Polygons { get; } = new Collection<PolygonShape>();

        /// <summary>The polygons of any geometry (other parts dropped).</summary>
        internal static MultipolygonShape FromAreaGeometry(Geometry g)
        {
            var result = new MultipolygonShape();
            for (int i = 0; g != null && i < g.NumGeometries; i++)
            {
                Geometry part = g.GetGeometryN(i);
                if (part is Polygon p && !p.IsEmpty)
                {
                    result.Polygons.Add((PolygonShape)Nts.FromGeometry(p));
                }
                else if (part is GeometryCollection)
                {
                    foreach (PolygonShape inner in FromAreaGeometry(part).Polygons)
                    {
                        result.Polygons.Add(inner);
                    }
                }
            }

            return result;
        }

        internal override Geometry ToGeometry() => Nts.Factory.CreateMultiPolygon(Polygons.Select(p => p.ToPolygon()).ToArray());

        internal override void MapVertices(Func<Vertex, Vertex> map)
        {
            foreach (PolygonShape p in Polygons)
            {
                p.MapVertices(map);
            }
        }
    }

    /// <summary>An axis-aligned rectangle, kept as its min/max coordinates.</summary>
    public class RectangleShape : AreaBaseShape
    {
        private double _minX, _minY, _maxX, _maxY;

        public RectangleShape()
        {
        }

        /// <summary>Argument order as in the library: (minX, maxY, maxX, minY).</summary>
        public RectangleShape(double minX, double maxY, double maxX, double minY)
        {
            Set(minX, minY, maxX, maxY);
        }

        public RectangleShape(PointShape upperLeftPoint, PointShape lowerRightPoint)
            : this(upperLeftPoint.X, upperLeftPoint.Y, lowerRightPoint.X, lowerRightPoint.Y)
        {
        }

        /// <summary>The bounding box of the geometry in the well-known binary.</summary>
        public RectangleShape(byte[] wellKnownBinary)
        {
            Envelope e = Nts.Read(wellKnownBinary).EnvelopeInternal;
            Set(e.MinX, e.MinY, e.MaxX, e.MaxY);
        }

        public double Width => _maxX - _minX;

        public double Height => _maxY - _minY;

        public PointShape UpperLeftPoint => new PointShape(_minX, _maxY);

        public PointShape UpperRightPoint => new PointShape(_maxX, _maxY);

        public PointShape LowerLeftPoint => new PointShape(_minX, _minY);

        public PointShape LowerRightPoint => new PointShape(_maxX, _minY);

        internal Envelope Envelope => new Envelope(_minX, _maxX, _minY, _maxY);

        internal static RectangleShape FromEnvelope(Envelope e) =>
            e.IsNull ? null : new RectangleShape(e.MinX, e.MaxY, e.MaxX, e.MinY);

        /// <summary>Grows this rectangle in place to cover <paramref name="targetShape"/>.</summary>
        public void ExpandToInclude(BaseShape targetShape)
        {
            if (targetShape != null)
            {
                Include(targetShape.ToGeometry().EnvelopeInternal);
            }
        }

        public void ExpandToInclude(Feature targetFeature)
        {
            if (targetFeature != null)
            {
                Include(targetFeature.Geometry.EnvelopeInternal);
            }
        }

        /// <summary>The overlap of the two rectangles, or null when they do not meet.</summary>
        public RectangleShape GetIntersection(RectangleShape targetShape) => FromEnvelope(Envelope.Intersection(targetShape.Envelope));

        internal override Geometry ToGeometry() => Nts.Factory.CreatePolygon(new[]
        {
            new Coordinate(_minX, _maxY), new Coordinate(_maxX, _maxY), new Coordinate(_maxX, _minY),
            new Coordinate(_minX, _minY), new Coordinate(_minX, _maxY),
        });

        internal override void MapVertices(Func<Vertex, Vertex> map)
        {
            Vertex a = map(new Vertex(_minX, _minY));
            Vertex b = map(new Vertex(_maxX, _maxY));
            Set(a.X, a.Y, b.X, b.Y);
        }

        private void Include(Envelope e)
        {
            if (!e.IsNull)
            {
                Set(Math.Min(_minX, e.MinX), Math.Min(_minY, e.MinY), Math.Max(_maxX, e.MaxX), Math.Max(_maxY, e.MaxY));
            }
        }

        internal void Set(double x1, double y1, double x2, double y2)
        {
            _minX = Math.Min(x1, x2);
            _maxX = Math.Max(x1, x2);
            _minY = Math.Min(y1, y2);
            _maxY = Math.Max(y1, y2);
        }
    }

    /// <summary>A mixed collection of shapes.</summary>
    public class GeometryCollectionShape : BaseShape
    {
        public GeometryCollectionShape()
        {
        }

        public GeometryCollectionShape(IEnumerable<BaseShape> shapes)
        {
            foreach (BaseShape s in shapes)
            {
                Shapes.Add(s);
            }
        }

        public GeometryCollectionShape(IEnumerable<Feature> features)
        {
            foreach (Feature f in features)
            {
                Shapes.Add(f.GetShape());
            }
        }

        /// <summary>The members of the collection in the well-known binary (a single geometry becomes one member).</summary>
        public GeometryCollectionShape(byte[] wellKnownBinary)
        {
            Geometry g = Nts.Read(wellKnownBinary);
            if (g is GeometryCollection)
            {
                foreach (Geometry part in ((GeometryCollection)g).Geometries)
                {
                    Shapes.Add(Nts.FromGeometry(part));
                }
            }
            else
            {
                Shapes.Add(Nts.FromGeometry(g));
            }
        }

        public Collection<BaseShape> Shapes { get; } = new Collection<BaseShape>();

        internal override Geometry ToGeometry() => Nts.Factory.CreateGeometryCollection(Shapes.Select(s => s.ToGeometry()).ToArray());

        internal override void MapVertices(Func<Vertex, Vertex> map)
        {
            foreach (BaseShape s in Shapes)
            {
                s.MapVertices(map);
            }
        }
    }

    /// <summary>Conversions between the shapes and NetTopologySuite geometries.</summary>
    internal static class Nts
    {
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        internal static Geometry Read(byte[] wkb) => new WKBReader().Read(wkb);

        internal static byte[] Write(Geometry g) => new WKBWriter().Write(g);

        internal static Coordinate[] Coordinates(IList<Vertex> vertices, bool close)
        {
            var cs = new List<Coordinate>(vertices.Count + 1);
            foreach (Vertex v in vertices)
            {
                cs.Add(new Coordinate(v.X, v.Y));
            }

            if (close && cs.Count > 0 && !cs[0].Equals2D(cs[cs.Count - 1]))
            {
                cs.Add(cs[0].Copy());
            }

            return cs.ToArray();
        }

        internal static void AddVertices(Collection<Vertex> target, IEnumerable<Coordinate> cs)
        {
            foreach (Coordinate c in cs)
            {
                target.Add(new Vertex(c.X, c.Y));
            }
        }

        internal static void MapAll(Collection<Vertex> vertices, Func<Vertex, Vertex> map)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                vertices[i] = map(vertices[i]);
            }
        }

        internal static BaseShape FromGeometry(Geometry g)
        {
            switch (g)
            {
                case Point p:
                    return p.IsEmpty ? new PointShape(double.NaN, double.NaN) : new PointShape(p.X, p.Y);
                case LineString l:
                    var line = new LineShape();
                    AddVertices(line.Vertices, l.Coordinates);
                    return line;
                case Polygon p:
                    var polygon = new PolygonShape();
                    if (!p.IsEmpty)
                    {
                        AddVertices(polygon.OuterRing.Vertices, p.ExteriorRing.Coordinates);
                        foreach (LineString hole in p.InteriorRings)
                        {
                            var ring = new RingShape();
                            AddVertices(ring.Vertices, hole.Coordinates);
                            polygon.InnerRings.Add(ring);
                        }
                    }

                    return polygon;
                case MultiPoint mp:
                    var points = new MultipointShape();
                    foreach (Geometry p in mp.Geometries)
                    {
                        points.Points.Add((PointShape)FromGeometry(p));
                    }

                    return points;
                case MultiLineString ml:
                    var lines = new MultilineShape();
                    foreach (Geometry l in ml.Geometries)
                    {
                        lines.Lines.Add((LineShape)FromGeometry(l));
                    }

                    return lines;
                case MultiPolygon mpg:
                    var polygons = new MultipolygonShape();
                    foreach (Geometry p in mpg.Geometries)
                    {
                        polygons.Polygons.Add((PolygonShape)FromGeometry(p));
                    }

                    return polygons;
                case GeometryCollection gc:
                    var collection = new GeometryCollectionShape();
                    foreach (Geometry part in gc.Geometries)
                    {
                        collection.Shapes.Add(FromGeometry(part));
                    }

                    return collection;
                default:
                    throw new NotSupportedException("Unsupported geometry type " + g.GeometryType);
            }
        }
    }
}
