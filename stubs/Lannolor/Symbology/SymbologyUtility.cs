// Stand-in for the maker's symbology UI library, style part (LANNOLOR.MapSuite.UserControls.Symbology.Utility):
// builds ThinkGeo styles from symbology settings.
namespace LANNOLOR.MapSuite.UserControls.Symbology.Utility
{
    using System.Drawing;
    using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
    using ThinkGeo.MapSuite.Core;

    public static class SymbologyUtility
    {
        /// <summary>The point, line or area style of the feature style's kind (null for null).</summary>
        public static Style CreateBasicStyle(ISymbologyFeatureStyle featureStyle)
        {
            switch (featureStyle?.FeatureType)
            {
                case FeatureType.Point: return CreatePointStyle((ISymbologyPointFeatureStyle)featureStyle);
                case FeatureType.Polyline: return CreateLineStyle((ISymbologyPolylineFeatureStyle)featureStyle);
                case FeatureType.Polygon: return CreatePolygonStyle((ISymbologyPolygonFeatureStyle)featureStyle);
                default: return null;
            }
        }

        /// <summary>A filled, outlined circle.</summary>
        public static PointStyle CreatePointStyle(ISymbologyPointFeatureStyle style)
        {
            return new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(ToGeoColor(style.FillColor)),
                new GeoPen(ToGeoColor(style.OutlineColor), style.OutlineWidth), style.Size);
        }

        public static LineStyle CreateLineStyle(ISymbologyPolylineFeatureStyle style)
        {
            return new LineStyle(new GeoPen(ToGeoColor(style.LineColor), style.LineWidth));
        }

        public static AreaStyle CreatePolygonStyle(ISymbologyPolygonFeatureStyle style)
        {
            return new AreaStyle(new GeoPen(ToGeoColor(style.OutlineColor), style.OutlineWidth),
                new GeoSolidBrush(ToGeoColor(style.FillColor)));
        }

        /// <summary>Labels from the label field, in the label's font and colour.</summary>
        public static TextStyle CreateTextStyle(ISymbologyLabel label)
        {
            var font = label.LabelFont ?? SystemFonts.DefaultFont;
            return new TextStyle(label.LabelField, new GeoFont(font.Name, font.Size, font.Style),
                new GeoSolidBrush(ToGeoColor(label.LabelColor)));
        }

        private static GeoColor ToGeoColor(Color color) => GeoColor.FromArgb(color.A, color.R, color.G, color.B);
    }
}
