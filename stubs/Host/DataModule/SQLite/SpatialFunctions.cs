// Stand-in for the spatial SQL of a SpatiaLite model database: SQL functions over WKB geometry columns,
// registered with Mono.Data.Sqlite and computed by NetTopologySuite.
namespace LANNOLOR.Welrilio.DataModule.SQLite
{
    using System;
    using Mono.Data.Sqlite;
    using NetTopologySuite.Geometries;
    using NetTopologySuite.IO;
    using NetTopologySuite.Operation.Distance;

    /// <summary>WKB and WKT conversions.</summary>
    public static class Wkb
    {
        public static Geometry Read(byte[] wkb) => wkb == null || wkb.Length == 0 ? null : new WKBReader().Read(wkb);

        public static byte[] Write(Geometry geometry) => geometry == null ? null : new WKBWriter().Write(geometry);

        public static Geometry FromBox(double x1, double y1, double x2, double y2) =>
            GeometryFactory.Default.ToGeometry(new Envelope(x1, x2, y1, y2));

        /// <summary>Registers the SQL functions; connections opened afterwards have them.</summary>
        internal static void RegisterFunctions()
        {
            SqliteFunction.RegisterFunction(typeof(GeomFromTextFunction));
            SqliteFunction.RegisterFunction(typeof(BBoxIntersectsFunction));
            SqliteFunction.RegisterFunction(typeof(ConnectionLineFunction));
        }
    }

    /// <summary>GeomFromText(wkt): the WKB of a WKT geometry.</summary>
    [SqliteFunction(Name = "GeomFromText", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class GeomFromTextFunction : SqliteFunction
    {
        public override object Invoke(object[] args) =>
            args[0] is string wkt ? Wkb.Write(new WKTReader().Read(wkt)) : null;
    }

    /// <summary>BBoxIntersects(geometry, x1, y1, x2, y2): 1 if the geometry's box intersects the box.</summary>
    [SqliteFunction(Name = "BBoxIntersects", Arguments = 5, FuncType = FunctionType.Scalar)]
    public class BBoxIntersectsFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            var geometry = Wkb.Read(args[0] as byte[]);
            if (geometry == null)
                return 0;
            var box = new Envelope(Convert.ToDouble(args[1]), Convert.ToDouble(args[3]), Convert.ToDouble(args[2]), Convert.ToDouble(args[4]));
            return geometry.EnvelopeInternal.Intersects(box) ? 1 : 0;
        }
    }

    /// <summary>ConnectionLine(from, to): the line from the centre of one geometry to the nearest point of the other.</summary>
    [SqliteFunction(Name = "ConnectionLine", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class ConnectionLineFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            var from = Wkb.Read(args[0] as byte[]);
            var to = Wkb.Read(args[1] as byte[]);
            if (from == null || to == null)
                return null;
            var start = from is Point ? from : from.InteriorPoint;
            var points = DistanceOp.NearestPoints(start, to);
            return Wkb.Write(GeometryFactory.Default.CreateLineString(points));
        }
    }
}
