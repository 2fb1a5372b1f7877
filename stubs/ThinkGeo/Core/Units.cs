// Stand-in for ThinkGeo MapSuite Core: units, unit conversions and the screen/world extent arithmetic.
namespace ThinkGeo.MapSuite.Core
{
    using System;

    /// <summary>
    /// Converts between distance, area and map units by going through meters, square meters or
    /// inches per unit, and maps a world extent onto a pixel screen. The screen's y axis runs down
    /// while the world's runs up, so both coordinate conversions flip y against the extent's upper
    /// edge. Scale comes from extent width, inches per map unit and a fixed 96 dpi, and zooming
    /// inverts that formula around the extent's centre. World distances between screen points go
    /// through ToWorldCoordinate, then a great-circle formula on a sphere when the unit is
    /// DecimalDegree.
    /// </summary>
    public enum GeographyUnit { Unknown, DecimalDegree, Feet, Meter }

    public enum DistanceUnit { Meter, Feet, Kilometer, Mile }

    public enum AreaUnit { SquareMeters, Acres, Hectares, SquareKilometers }

    /// <summary>A point in screen pixels.</summary>
    public struct ScreenPointF
    {
        public ScreenPointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }
    }

    /// <summary>Unit arithmetic shared by the shapes, the canvas and the scale bar.</summary>
    internal static class Units
    {
        internal const double Dpi = 96;

        private const double EarthRadius = 6378137;

        private const double MetersPerDegree = Math.PI * EarthRadius / 180;

        internal static double MetersPer(DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Feet: return 0.3048;
                case DistanceUnit.Kilometer: return 1000;
                case DistanceUnit.Mile: return 1609.344;
                default: return 1;
            }
        }

        internal static double SquareMetersPer(AreaUnit unit)
        {
            switch (unit)
            {
                case AreaUnit.Acres: return 4046.8564224;
                case AreaUnit.Hectares: return 10000;
                case AreaUnit.SquareKilometers: return 1e6;
                default: return 1;
            }
        }

        /// <summary>Inches in one map unit, for the scale.</summary>
        internal static double InchesPer(GeographyUnit unit)
        {
            switch (unit)
            {
                case GeographyUnit.DecimalDegree: return MetersPerDegree / 0.0254;
                case GeographyUnit.Feet: return 12;
                default: return 1 / 0.0254;
            }
        }

        /// <summary>Meters in one map unit (a degree is taken at <paramref name="latitude"/>).</summary>
        internal static double MetersPerShapeUnit(GeographyUnit unit, double latitude)
        {
            switch (unit)
            {
                case GeographyUnit.DecimalDegree: return MetersPerDegree * Math.Sqrt(Math.Max(Math.Cos(latitude * Math.PI / 180), 1e-6));
                case GeographyUnit.Feet: return 0.3048;
                default: return 1;
            }
        }

        /// <summary>A distance in <paramref name="distanceUnit"/> expressed in map units.</summary>
        internal static double ToShapeUnits(double distance, DistanceUnit distanceUnit, GeographyUnit shapeUnit, double latitude) =>
            distance * MetersPer(distanceUnit) / MetersPerShapeUnit(shapeUnit, latitude);

        /// <summary>The distance between two points given in <paramref name="shapeUnit"/>, in <paramref name="distanceUnit"/>.</summary>
        internal static double GetDistance(double x1, double y1, double x2, double y2, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            double meters;
            if (shapeUnit == GeographyUnit.DecimalDegree)
            {
                double la1 = y1 * Math.PI / 180, la2 = y2 * Math.PI / 180;
                double dLat = la2 - la1, dLon = (x2 - x1) * Math.PI / 180;
                double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(la1) * Math.Cos(la2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
                meters = 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            }
            else
            {
                meters = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)) * MetersPerShapeUnit(shapeUnit, 0);
            }

            return meters / MetersPer(distanceUnit);
        }
    }

    /// <summary>Conversions between a world extent and the screen it is drawn on.</summary>
    public static class ExtentHelper
    {
        /// <summary>Map scale (1:n) of <paramref name="worldExtent"/> drawn <paramref name="screenWidth"/> pixels wide at 96 dpi.</summary>
        public static double GetScale(RectangleShape worldExtent, float screenWidth, GeographyUnit worldExtentUnit) =>
            worldExtent.Width * Units.InchesPer(worldExtentUnit) * Units.Dpi / screenWidth;

        /// <summary>The extent with the same centre and scale <paramref name="targetScale"/>, fitted to the screen.</summary>
        public static RectangleShape ZoomToScale(double targetScale, RectangleShape worldExtent, GeographyUnit worldExtentUnit, float screenWidth, float screenHeight)
        {
            PointShape c = worldExtent.GetCenterPoint();
            double width = targetScale * screenWidth / (Units.InchesPer(worldExtentUnit) * Units.Dpi);
            double height = width * screenHeight / screenWidth;
            return new RectangleShape(c.X - width / 2, c.Y + height / 2, c.X + width / 2, c.Y - height / 2);
        }

        /// <summary>The extent widened in one direction so that it has the screen's aspect ratio.</summary>
        public static RectangleShape GetDrawingExtent(RectangleShape worldExtent, float screenWidth, float screenHeight)
        {
            PointShape c = worldExtent.GetCenterPoint();
            double width = worldExtent.Width, height = worldExtent.Height;
            if (screenWidth <= 0 || screenHeight <= 0)
            {
                return new RectangleShape(worldExtent.UpperLeftPoint, worldExtent.LowerRightPoint);
            }

            double ratio = screenWidth / (double)screenHeight;
            if (height * ratio < width)
            {
                height = width / ratio;
            }
            else
            {
                width = height * ratio;
            }

            return new RectangleShape(c.X - width / 2, c.Y + height / 2, c.X + width / 2, c.Y - height / 2);
        }

        public static PointShape ToWorldCoordinate(RectangleShape worldExtent, float screenX, float screenY, float screenWidth, float screenHeight) =>
            new PointShape(
                worldExtent.LowerLeftPoint.X + screenX * worldExtent.Width / screenWidth,
                worldExtent.UpperLeftPoint.Y - screenY * worldExtent.Height / screenHeight);

        public static ScreenPointF ToScreenCoordinate(RectangleShape worldExtent, double worldX, double worldY, float screenWidth, float screenHeight) =>
            new ScreenPointF(
                (float)((worldX - worldExtent.LowerLeftPoint.X) * screenWidth / worldExtent.Width),
                (float)((worldExtent.UpperLeftPoint.Y - worldY) * screenHeight / worldExtent.Height));

        public static float GetScreenDistanceBetweenTwoWorldPoints(RectangleShape worldExtent, PointShape worldPoint1, PointShape worldPoint2, float screenWidth, float screenHeight)
        {
            ScreenPointF a = ToScreenCoordinate(worldExtent, worldPoint1.X, worldPoint1.Y, screenWidth, screenHeight);
            ScreenPointF b = ToScreenCoordinate(worldExtent, worldPoint2.X, worldPoint2.Y, screenWidth, screenHeight);
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        public static double GetWorldDistanceBetweenTwoScreenPoints(RectangleShape worldExtent, float screenPoint1X, float screenPoint1Y, float screenPoint2X, float screenPoint2Y, float screenWidth, float screenHeight, GeographyUnit worldExtentUnit, DistanceUnit distanceUnit)
        {
            PointShape a = ToWorldCoordinate(worldExtent, screenPoint1X, screenPoint1Y, screenWidth, screenHeight);
            PointShape b = ToWorldCoordinate(worldExtent, screenPoint2X, screenPoint2Y, screenWidth, screenHeight);
            return Units.GetDistance(a.X, a.Y, b.X, b.Y, worldExtentUnit, distanceUnit);
        }
    }
}
