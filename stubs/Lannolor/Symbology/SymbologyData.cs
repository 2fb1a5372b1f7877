// Stand-in for the maker's symbology UI library, data part (LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface):
// the symbology settings contracts the map reads, and plain feature-style settings (…Symbology.Data) the host's
// symbology stand-in can hand out.
namespace LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface
{
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>How a layer is symbolised. Single and SingleSymbol are the same option.</summary>
    public enum SymbologyOption
    {
        SingleSymbol,
        Single = SingleSymbol,
        ClassBreakSymbols,
        RangeSymbols,
        UniqueValueSymbols,
    }

    public enum FeatureType
    {
        Point,
        Polyline,
        Polygon,
    }

    /// <summary>Background map kinds. Shapefile and BackgroundMapShapeFile are the same kind.</summary>
    public enum BackgroundMapType
    {
        BackgroundMapNone,
        BackgroundMapGoogle,
        BackgroundMapBing,
        BackgroundMapShapeFile,
        Shapefile = BackgroundMapShapeFile,
    }

    /// <summary>Whether a layer is shown and which symbology option it uses.</summary>
    public interface ISymbologyBasicOptionScope
    {
        bool ShowSymbol { get; }

        SymbologyOption SymbologyType { get; }
    }

    /// <summary>Category symbols (class breaks, ranges, unique values) of a layer.</summary>
    public interface ISymbologyCategorySettings
    {
        /// <summary>Field whose value picks the category.</summary>
        string SymbolField { get; }

        List<ISymbologyCategorySetting> SpecifiedSymbols { get; }
    }

    /// <summary>One category: its value (or the "others" entry) and its feature style.</summary>
    public interface ISymbologyCategorySetting
    {
        SymbologyOption SymbolType { get; }

        ISymbologyFeatureStyle SymbolFeature { get; }

        bool IsOthersStyle { get; }

        /// <summary>The category value; for class breaks and ranges, the lower bound as a number.</summary>
        string Value { get; }
    }

    public interface ISymbologyFeatureStyle
    {
        FeatureType FeatureType { get; }
    }

    /// <summary>A point drawn as a filled circle.</summary>
    public interface ISymbologyPointFeatureStyle : ISymbologyFeatureStyle
    {
        Color FillColor { get; }

        Color OutlineColor { get; }

        float OutlineWidth { get; }

        /// <summary>Diameter in pixels.</summary>
        float Size { get; }
    }

    public interface ISymbologyPolylineFeatureStyle : ISymbologyFeatureStyle
    {
        Color LineColor { get; }

        /// <summary>Width in pixels.</summary>
        float LineWidth { get; }
    }

    public interface ISymbologyPolygonFeatureStyle : ISymbologyFeatureStyle
    {
        Color FillColor { get; }

        Color OutlineColor { get; }

        float OutlineWidth { get; }
    }

    /// <summary>Label settings of a layer.</summary>
    public interface ISymbologyLabel
    {
        bool LabelVisible { get; }

        string LabelField { get; }

        Font LabelFont { get; }

        Color LabelColor { get; }
    }
}

namespace LANNOLOR.MapSuite.UserControls.Symbology.Data
{
    using System.Drawing;
    using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;

    public class SymbologyPointFeatureStyle : ISymbologyPointFeatureStyle
    {
        public FeatureType FeatureType => FeatureType.Point;

        public Color FillColor { get; set; } = Color.Red;

        public Color OutlineColor { get; set; } = Color.Black;

        public float OutlineWidth { get; set; } = 1;

        public float Size { get; set; } = 8;
    }

    public class SymbologyPolylineFeatureStyle : ISymbologyPolylineFeatureStyle
    {
        public FeatureType FeatureType => FeatureType.Polyline;

        public Color LineColor { get; set; } = Color.Blue;

        public float LineWidth { get; set; } = 2;
    }

    public class SymbologyPolygonFeatureStyle : ISymbologyPolygonFeatureStyle
    {
        public FeatureType FeatureType => FeatureType.Polygon;

        public Color FillColor { get; set; } = Color.FromArgb(100, Color.LightGreen);

        public Color OutlineColor { get; set; } = Color.DarkGreen;

        public float OutlineWidth { get; set; } = 1;
    }
}
