// Stand-in for the maker's shared components (LANNOLOR.Welrilio.SharedComponents): a plain 2-D point,
// an axis-aligned box, and WKB <-> GeoAPI conversions done by NetTopologySuite.
namespace LANNOLOR.Welrilio.SharedComponents
{
    using System.Collections.Generic;
    using System.Linq;
    using GeoAPI.Geometries;
    using NetTopologySuite.Geometries;
    using NetTopologySuite.IO;

    /// <summary>A 2-D coordinate.</summary>
    public class Point2D
    {
        public Point2D()
        {
        }

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public override string ToString() => X + ", " + Y;
    }

    /// <summary>An axis-aligned box given by its lower-left and upper-right corners.</summary>
    public class Rectangle
    {
        public Rectangle(Point2D lowerLeft, Point2D upperRight)
        {
            LowerLeft = lowerLeft;
            UpperRight = upperRight;
        }

        public Point2D LowerLeft { get; set; }

        public Point2D UpperRight { get; set; }

        public override string ToString() => "(" + LowerLeft + ") - (" + UpperRight + ")";
    }

    /// <summary>Converts between well-known binary and GeoAPI geometries, and point lists to WKB.</summary>
    public static class GeoAPIHelper
    {
        /// <summary>Reads a geometry from WKB; with <paramref name="makeValid"/> an invalid geometry is repaired (Buffer(0)).</summary>
        public static IGeometry GetIGeometryFromWKB(byte[] wkb, bool makeValid = false)
        {
            if (wkb == null || wkb.Length == 0)
                return null;
            var geometry = new WKBReader().Read(wkb);
            if (makeValid && !geometry.IsValid)
                geometry = geometry.Buffer(0);
            return GeometryWrap.Wrap(geometry);
        }

        /// <summary>Reads a polygon from WKB (null if the WKB holds no polygon).</summary>
        public static IPolygon GetIPolygonFromWKB(byte[] wkb, bool makeValid = false)
        {
            return GetIGeometryFromWKB(wkb, makeValid) as IPolygon;
        }

        /// <summary>WKB of the line string through the points.</summary>
        public static byte[] GetWKBLinePoints(List<Point2D> points)
        {
            return GeometryFactory.Default.CreateLineString(ToCoordinates(points, false)).AsBinary();
        }

        /// <summary>WKB of the polygon whose shell runs through the points (closed if it is not).</summary>
        public static byte[] GetWKBPolygonPoints(List<Point2D> points)
        {
            return GeometryFactory.Default.CreatePolygon(ToCoordinates(points, true)).AsBinary();
        }

        private static Coordinate[] ToCoordinates(List<Point2D> points, bool closed)
        {
            var coordinates = points.Select(p => new Coordinate(p.X, p.Y)).ToList();
            if (closed && coordinates.Count > 0 && !coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
                coordinates.Add(coordinates[0].Copy());
            return coordinates.ToArray();
        }
    }
}
