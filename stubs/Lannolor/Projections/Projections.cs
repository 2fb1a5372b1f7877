// Stand-in for the maker's projection library (LANNOLOR.Projections): coordinate systems read from WKT and
// converted with ProjNET. A projection string ProjNET cannot read as a geographic or projected system is "local".
namespace LANNOLOR.Projections
{
    using System;
    using System.IO;
    using ProjNet.CoordinateSystems;
    using ProjNet.CoordinateSystems.Transformations;

    /// <summary>A map projection (coordinate system) given as WKT.</summary>
    public class MapProjection
    {
        private readonly CoordinateSystem _system;

        /// <param name="projection">The WKT, or with <paramref name="isWkt"/> false, the path of a .prj file holding it.</param>
        public MapProjection(string projection, bool isWkt)
        {
            _system = ProjectionReader.Read(isWkt ? projection : File.ReadAllText(projection))
                      ?? throw new ArgumentException("Not a geographic or projected coordinate system: " + projection);
        }

        /// <summary>True when the string is empty or names no geographic or projected coordinate system.</summary>
        public static bool IsLocal(string wkt) => ProjectionReader.Read(wkt) == null;

        /// <summary>True when the string is a geographic or projected coordinate system.</summary>
        public static bool IsGeoreferenced(string wkt) => !IsLocal(wkt);

        /// <summary>
        /// The area the map shows when there is no data, in the projection's coordinates: the whole world for a
        /// geographic system, else the box spanned by the region 3 degrees around the projection's origin.
        /// </summary>
        public void GetDefaultArea(out double minX, out double maxX, out double minY, out double maxY)
        {
            var projected = _system as ProjectedCoordinateSystem;
            if (projected == null)
            {
                minX = -180; maxX = 180; minY = -90; maxY = 90;
                return;
            }
            var lon0 = Parameter(projected, "central_meridian", "longitude_of_center", "longitude_of_origin");
            var lat0 = Parameter(projected, "latitude_of_origin", "latitude_of_center", "standard_parallel_1");
            var toMap = ProjectionReader.FromWgs84(_system);
            minX = minY = double.MaxValue;
            maxX = maxY = double.MinValue;
            // Sample the edges of the geographic box and take the extent of their projections.
            for (var i = 0; i <= 8; i++)
            {
                for (var j = 0; j <= 8; j++)
                {
                    if (i != 0 && i != 8 && j != 0 && j != 8)
                        continue;
                    double x = lon0 - 3 + 6 * i / 8.0, y = Math.Max(-85, Math.Min(85, lat0 - 3 + 6 * j / 8.0));
                    toMap.Transform(ref x, ref y);
                    minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                    minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
                }
            }
        }

        private static double Parameter(ProjectedCoordinateSystem system, params string[] names)
        {
            foreach (var name in names)
            {
                var parameter = system.Projection.GetParameter(name);
                if (parameter != null)
                    return parameter.Value;
            }
            return 0;
        }
    }

    /// <summary>
    /// A local grid placed in a projection: its origin is at a geographic longitude/latitude and its y-axis is
    /// turned clockwise by an orientation.
    /// </summary>
    public class Cartography
    {
        private readonly double _originX;
        private readonly double _originY;

        /// <param name="wkt">The projection.</param>
        /// <param name="lon0">Longitude of the grid origin (WGS84 degrees).</param>
        /// <param name="lat0">Latitude of the grid origin (WGS84 degrees).</param>
        /// <param name="orientation">Clockwise angle in degrees of the grid's y-axis.</param>
        /// <param name="trueNorth">True if <paramref name="orientation"/> is measured from true north, false if from the projection's north.</param>
        public Cartography(string wkt, double lon0, double lat0, double orientation, bool trueNorth)
        {
            var toMap = ProjectionReader.FromWgs84(ProjectionReader.Read(wkt)
                ?? throw new ArgumentException("Not a geographic or projected coordinate system: " + wkt));
            double x0 = lon0, y0 = lat0;
            toMap.Transform(ref x0, ref y0);
            _originX = x0;
            _originY = y0;
            Orientation = orientation;
            if (trueNorth)
            {
                // Grid convergence: the direction of true north at the origin, clockwise from the projection's north.
                double x1 = lon0, y1 = Math.Min(lat0 + 1e-4, 90);
                toMap.Transform(ref x1, ref y1);
                Orientation += Math.Atan2(x1 - x0, y1 - y0) * 180 / Math.PI;
            }
        }

        /// <summary>Clockwise angle in degrees of the grid's y-axis from the projection's north.</summary>
        public double Orientation { get; }

        /// <summary>Converts grid coordinates to projection coordinates.</summary>
        public void Xy2Proj(double x, double y, out double east, out double north)
        {
            var a = Orientation * Math.PI / 180;
            east = _originX + x * Math.Cos(a) + y * Math.Sin(a);
            north = _originY - x * Math.Sin(a) + y * Math.Cos(a);
        }
    }

    /// <summary>Reads coordinate systems from WKT and makes transformations (shared with the ThinkGeo projection add-on).</summary>
    internal static class ProjectionReader
    {
        /// <summary>The geographic or projected system the WKT describes, or null.</summary>
        public static CoordinateSystem Read(string wkt)
        {
            if (string.IsNullOrWhiteSpace(wkt))
                return null;
            try
            {
                var system = new CoordinateSystemFactory().CreateFromWkt(wkt);
                return system is ProjectedCoordinateSystem || system is GeographicCoordinateSystem ? system : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static MathTransform Transform(CoordinateSystem from, CoordinateSystem to) =>
            new CoordinateTransformationFactory().CreateFromCoordinateSystems(from, to).MathTransform;

        public static MathTransform FromWgs84(CoordinateSystem to) => Transform(GeographicCoordinateSystem.WGS84, to);
    }
}
