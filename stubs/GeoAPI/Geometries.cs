// Stand-in for GeoAPI.Geometries: the geometry interfaces the callers name, as thin wrappers over
// NetTopologySuite 2.x geometries (which no longer implement GeoAPI). Wrap an NTS geometry with
// GeometryWrap.Wrap(..) and get it back from IGeometry.NtsGeometry.
namespace GeoAPI.Geometries
{
    using NetTopologySuite.Geometries;

    /// <summary>Topological dimension of a geometry (the old GeoAPI name, plural).</summary>
    public enum Dimensions
    {
        Dontcare = -3,
        True = -2,
        False = -1,
        Point = 0,
        Curve = 1,
        Surface = 2,
    }

    /// <summary>A geometry.</summary>
    public interface IGeometry
    {
        /// <summary>The NetTopologySuite geometry behind this wrapper.</summary>
        Geometry NtsGeometry { get; }

        Dimensions Dimension { get; }

        double Area { get; }

        Coordinate[] Coordinates { get; }

        /// <summary>Well-known binary of the geometry.</summary>
        byte[] AsBinary();

        /// <summary>Reverses the order of the coordinates, in place; returns this geometry.</summary>
        IGeometry Reverse();
    }

    public interface IPoint : IGeometry
    {
        double X { get; }

        double Y { get; }
    }

    public interface ILineString : IGeometry
    {
    }

    public interface IPolygon : IGeometry
    {
    }

    /// <summary>Wraps a NetTopologySuite geometry as the matching GeoAPI interface.</summary>
    public class GeometryWrap : IGeometry
    {
        protected GeometryWrap(Geometry geometry)
        {
            NtsGeometry = geometry;
        }

        public Geometry NtsGeometry { get; private set; }

        public Dimensions Dimension => (Dimensions)(int)NtsGeometry.Dimension;

        public double Area => NtsGeometry.Area;

        public Coordinate[] Coordinates => NtsGeometry.Coordinates;

        public byte[] AsBinary() => NtsGeometry.AsBinary();

        public IGeometry Reverse()
        {
            NtsGeometry = NtsGeometry.Reverse();
            return this;
        }

        public override string ToString() => NtsGeometry.AsText();

        /// <summary>Wraps a geometry (null gives null): points as IPoint, lines as ILineString, polygons as IPolygon.</summary>
        public static IGeometry Wrap(Geometry geometry)
        {
            switch (geometry)
            {
                case null: return null;
                case Point p: return new PointWrap(p);
                case LineString l: return new LineStringWrap(l);
                case Polygon p: return new PolygonWrap(p);
                default: return new GeometryWrap(geometry);
            }
        }

        private sealed class PointWrap : GeometryWrap, IPoint
        {
            public PointWrap(Point p) : base(p) { }

            public double X => ((Point)NtsGeometry).X;

            public double Y => ((Point)NtsGeometry).Y;
        }

        private sealed class LineStringWrap : GeometryWrap, ILineString
        {
            public LineStringWrap(LineString l) : base(l) { }
        }

        private sealed class PolygonWrap : GeometryWrap, IPolygon
        {
            public PolygonWrap(Polygon p) : base(p) { }
        }
    }
}
