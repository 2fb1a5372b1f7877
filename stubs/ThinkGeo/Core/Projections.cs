// Stand-in for ThinkGeo MapSuite Core: projections. Proj4Projection hands the work to ProjNET; its parameter strings
// may be WKT (.prj text), "EPSG:n" for the codes GetEpsgParametersString knows, or proj4 strings of kind longlat,
// utm or merc (WGS84 datum assumed).
namespace ThinkGeo.MapSuite.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using NetTopologySuite.Geometries;
    using ProjNet.CoordinateSystems;
    using ProjNet.CoordinateSystems.Transformations;

    /// <summary>Converts shapes between the internal (data) and external (map) coordinate systems.</summary>
    public abstract class Projection
    {
        public bool IsOpen { get; private set; }

        public void Open()
        {
            if (!IsOpen)
            {
                OpenCore();
                IsOpen = true;
            }
        }

        public void Close()
        {
            if (IsOpen)
            {
                CloseCore();
                IsOpen = false;
            }
        }

        public BaseShape ConvertToExternalProjection(BaseShape baseShape) => Convert(baseShape, true);

        public BaseShape ConvertToInternalProjection(BaseShape baseShape) => Convert(baseShape, false);

        public Feature ConvertToExternalProjection(Feature feature) => Convert(feature, true);

        public Feature ConvertToInternalProjection(Feature feature) => Convert(feature, false);

        internal RectangleShape ConvertToExternalExtent(RectangleShape extent) => Convert(extent, true).GetBoundingBox();

        internal RectangleShape ConvertToInternalExtent(RectangleShape extent) => Convert(extent, false).GetBoundingBox();

        protected virtual void OpenCore()
        {
        }

        protected virtual void CloseCore()
        {
        }

        protected abstract Vertex[] ConvertToExternalProjectionCore(double[] x, double[] y);

        protected abstract Vertex[] ConvertToInternalProjectionCore(double[] x, double[] y);

        private Vertex ConvertVertex(Vertex v, bool toExternal)
        {
            double[] x = { v.X }, y = { v.Y };
            return (toExternal ? ConvertToExternalProjectionCore(x, y) : ConvertToInternalProjectionCore(x, y))[0];
        }

        private BaseShape Convert(BaseShape shape, bool toExternal)
        {
            BaseShape copy = Nts.FromGeometry(shape.ToGeometry());
            copy.Id = shape.Id;
            copy.MapVertices(v => ConvertVertex(v, toExternal));
            return copy;
        }

        private Feature Convert(Feature feature, bool toExternal)
        {
            Geometry g = feature.Geometry.Copy();
            g.Apply(new CoordinateAction(c =>
            {
                Vertex v = ConvertVertex(new Vertex(c.X, c.Y), toExternal);
                c.X = v.X;
                c.Y = v.Y;
            }));
            g.GeometryChanged();
            return feature.CloneWith(g);
        }

        private sealed class CoordinateAction : ICoordinateFilter
        {
            private readonly Action<Coordinate> _action;

            public CoordinateAction(Action<Coordinate> action)
            {
                _action = action;
            }

            public void Filter(Coordinate coord) => _action(coord);
        }
    }

    /// <summary>A projection between two coordinate systems given as parameter strings, computed by ProjNET.</summary>
    public class Proj4Projection : Projection
    {
        private const string LongLat = "+proj=longlat +ellps=WGS84 +datum=WGS84 +no_defs";
        private MathTransform _toExternal;
        private MathTransform _toInternal;

        public Proj4Projection()
        {
        }

        public Proj4Projection(string internalProjectionParametersString, string externalProjectionParametersString)
        {
            InternalProjectionParametersString = internalProjectionParametersString;
            ExternalProjectionParametersString = externalProjectionParametersString;
        }

        public string InternalProjectionParametersString { get; set; }

        public string ExternalProjectionParametersString { get; set; }

        /// <summary>The proj4 string of an EPSG code: 4326, 3857/900913, 32601-32660 and 32701-32760 (WGS84 UTM).</summary>
        public static string GetEpsgParametersString(int srid)
        {
            if (srid == 4326)
            {
                return LongLat;
            }

            if (srid == 3857 || srid == 900913)
            {
                return "+proj=merc +a=6378137 +b=6378137 +lat_ts=0.0 +lon_0=0.0 +x_0=0.0 +y_0=0 +k=1.0 +units=m +nadgrids=@null +no_defs";
            }

            if ((srid > 32600 && srid <= 32660) || (srid > 32700 && srid <= 32760))
            {
                return "+proj=utm +zone=" + (srid % 100).ToString(CultureInfo.InvariantCulture) + (srid > 32700 ? " +south" : string.Empty) + " +datum=WGS84 +units=m +no_defs";
            }

            // ThinkGeo resolves the full EPSG list. This stub knows only 4326, 3857, 900913 and
            // the WGS84 UTM zones, and throws for any other code, for example EPSG:2263.
            throw new NotSupportedException("EPSG:" + srid + " is not known here.");
        }

        /// <summary>The WKT (.prj text) of a proj4 string.</summary>
        public static string ConvertProj4ToPrj(string proj4String) => Parse(proj4String).WKT;

        protected override void OpenCore()
        {
            CoordinateSystem source = Parse(InternalProjectionParametersString);
            CoordinateSystem target = Parse(ExternalProjectionParametersString);
            ICoordinateTransformation transformation = new CoordinateTransformationFactory().CreateFromCoordinateSystems(source, target);
            _toExternal = transformation.MathTransform;
            _toInternal = new CoordinateTransformationFactory().CreateFromCoordinateSystems(target, source).MathTransform;
        }

        protected override void CloseCore()
        {
            _toExternal = null;
            _toInternal = null;
        }

        protected override Vertex[] ConvertToExternalProjectionCore(double[] x, double[] y) => Transform(_toExternal, x, y);

        protected override Vertex[] ConvertToInternalProjectionCore(double[] x, double[] y) => Transform(_toInternal, x, y);

        private static Vertex[] Transform(MathTransform transform, double[] x, double[] y)
        {
            if (transform == null)
            {
                throw new InvalidOperationException("The projection is not open.");
            }

            var result = new Vertex[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                double tx = x[i], ty = y[i];
                transform.Transform(ref tx, ref ty);
                result[i] = new Vertex(tx, ty);
            }

            return result;
        }

        /// <summary>Reads WKT, "EPSG:n" or a proj4 string of kind longlat, utm or merc.</summary>
        private static CoordinateSystem Parse(string parameters)
        {
            string text = (parameters ?? string.Empty).Trim();
            if (text.StartsWith("EPSG:", StringComparison.OrdinalIgnoreCase))
            {
                text = GetEpsgParametersString(int.Parse(text.Substring(5), CultureInfo.InvariantCulture));
            }

            if (!text.StartsWith("+", StringComparison.Ordinal))
            {
                return new CoordinateSystemFactory().CreateFromWkt(text);
            }

            Dictionary<string, string> p = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.TrimStart('+').Split(new[] { '=' }, 2))
                .GroupBy(kv => kv[0])
                .ToDictionary(g => g.Key, g => g.First().Length > 1 ? g.First()[1] : string.Empty);
            p.TryGetValue("proj", out string kind);
            // Only the proj value chooses the system here. ThinkGeo passes the whole string to
            // Proj4, whereas this stub ignores every other parameter, such as datum, ellps, lon_0,
            // x_0 and units; it keeps only zone and south for utm. Any other proj kind throws.
            switch (kind)
            {
                case "longlat":
                case "latlong":
                    return GeographicCoordinateSystem.WGS84;
                case "utm":
                    return ProjectedCoordinateSystem.WGS84_UTM(int.Parse(p["zone"], CultureInfo.InvariantCulture), !p.ContainsKey("south"));
                case "merc":
                    // Every merc string gives spherical Web Mercator, even when its parameters
                    // describe an ellipsoidal Mercator.
                    return ProjectedCoordinateSystem.WebMercator;
                default:
                    throw new NotSupportedException("Unsupported projection string: " + parameters);
            }
        }
    }
}

namespace ThinkGeo.MapSuite
{
    /// <summary>Gives the namespace ThinkGeo.MapSuite a member, so that <c>using ThinkGeo.MapSuite;</c> compiles.</summary>
    internal static class NamespaceAnchor
    {
    }
}
