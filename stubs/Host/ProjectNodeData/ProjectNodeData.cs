// Stand-in for the project tree's node data contracts (LANNOLOR.Welrilio.ProjectNodeData.*): symbology and setup
// data of the project nodes, plain data classes the host fills in, and the default-style lookup.
namespace LANNOLOR.Welrilio.ProjectNodeData.Interface
{
    using System.Collections.Generic;
    using LANNOLOR.Generic.MikeZero.MzChart;
    using LANNOLOR.MapSuite.UserControls.Symbology.Data;
    using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
    using LANNOLOR.UI.GoogleMap.MapSuite;

    /// <summary>Data of a project tree node.</summary>
    public interface IProjectData
    {
    }

    /// <summary>
    /// Kind of a symbology node. The modules name the same kinds differently; those names are aliases
    /// (feature files, images, dfs/grid rasters, colour rasters, background maps).
    /// </summary>
    public enum LayerCatogary
    {
        CSDbLayer,
        CSBoundary,
        Flooding2D,
        CSLiveFeeds,
        MapInfoFile,
        CsWater,

        ShapeLayer,
        CSShapFile = ShapeLayer,
        CsFile = ShapeLayer,
        FeatureFiles = ShapeLayer,
        FeatureFileLayer = ShapeLayer,

        ImageLayer,
        Image = ImageLayer,
        CSImageTile = ImageLayer,

        mzChartRasterLayer,
        MzChartRaster = mzChartRasterLayer,
        RasterBiteLayer = mzChartRasterLayer,
        CsDFS = mzChartRasterLayer,

        thinkgeoColorRasterLayer,
        ThinkGeoRasterProps = thinkgeoColorRasterLayer,
        RasterBiteThinkgeo = thinkgeoColorRasterLayer,

        TileImage,
        CsBasicMap = TileImage,
    }

    public enum CustomFeatureFileType
    {
        ESRIShapFile,
        OgrFile,
    }

    public enum CustomMzChartRasterType
    {
        Dfs2File,
        EsriGridFile,
    }

    public enum CustomThinkGeoRasterType
    {
        CommonFormat,
        DteedFormat,
    }

    /// <summary>Symbology of a map layer node.</summary>
    public interface IProjectSymbologyData : IProjectData
    {
        LayerCatogary LayerCatogary { get; }

        bool Visible { get; }

        string NodeKeyName { get; }

        string NodeTitle { get; }

        /// <summary>The single-symbol style.</summary>
        ISymbologyFeatureStyle FeatureStyle { get; }
    }

    public interface IFeatureFileLayerSymbology : IProjectSymbologyData
    {
        string FileName { get; }

        CustomFeatureFileType FeatureFileType { get; }

        ISymbologyFeatureStyle PolygonSymbology { get; }

        ISymbologyFeatureStyle PolylineSymbology { get; }

        ISymbologyFeatureStyle PointSymbology { get; }
    }

    public interface IImageLayerSymbology : IProjectSymbologyData
    {
        string FileName { get; }

        bool UseWorldFile { get; }

        double LowerLeftX { get; }

        double LowerLeftY { get; }

        double UpperRightX { get; }

        double UpperRightY { get; }
    }

    public interface IMzChartRasterSymbology : IProjectSymbologyData
    {
        string FileName { get; }

        /// <summary>1-based item number.</summary>
        int ItemNo { get; }

        CustomMzChartRasterType MzChartRasterType { get; }

        int ZValueUnitEnum { get; }
    }

    public interface IThinkGeoRasterProps : IProjectSymbologyData
    {
        string FileName { get; }

        CustomThinkGeoRasterType ColorRasterType { get; }

        double R { get; }

        double G { get; }

        double B { get; }

        /// <summary>Percent, 0-100.</summary>
        double Transparency { get; }
    }

    public interface ISymbologyPalette
    {
        MzPalette Palette { get; set; }

        float Transparency { get; }
    }

    /// <summary>Plain symbology node data the host fills in.</summary>
    public class ProjectSymbologyData : IProjectSymbologyData, ISymbologyBasicOptionScope, ISymbologyCategorySettings
    {
        public LayerCatogary LayerCatogary { get; set; }

        public bool Visible { get; set; } = true;

        public string NodeKeyName { get; set; }

        public string NodeTitle { get; set; }

        public ISymbologyFeatureStyle FeatureStyle { get; set; }

        public bool ShowSymbol { get; set; } = true;

        public SymbologyOption SymbologyType { get; set; }

        public string SymbolField { get; set; }

        public List<ISymbologyCategorySetting> SpecifiedSymbols { get; } = new List<ISymbologyCategorySetting>();
    }

    /// <summary>The background map node.</summary>
    public class ProjectBackgroundMapData : ProjectSymbologyData
    {
        public ProjectBackgroundMapData()
        {
            LayerCatogary = LayerCatogary.TileImage;
        }

        public BackgroundMapType MapType { get; set; }

        public GoogleMapStyle GoogleMapStyle { get; set; }

        public bool ShapeFileColorRamp { get; set; }

        public bool MapVisible { get; set; }
    }

    /// <summary>A custom layer node of a vector file (shapefile or another OGR file).</summary>
    public class ProjectFeatureFileData : ProjectSymbologyData, IFeatureFileLayerSymbology
    {
        public ProjectFeatureFileData()
        {
            LayerCatogary = LayerCatogary.ShapeLayer;
        }

        public string FileName { get; set; }

        public CustomFeatureFileType FeatureFileType { get; set; }

        public ISymbologyFeatureStyle PolygonSymbology { get; set; } = new SymbologyPolygonFeatureStyle();

        public ISymbologyFeatureStyle PolylineSymbology { get; set; } = new SymbologyPolylineFeatureStyle();

        public ISymbologyFeatureStyle PointSymbology { get; set; } = new SymbologyPointFeatureStyle();
    }

    /// <summary>A custom layer node of an image placed by its world file or by the given corners.</summary>
    public class ProjectImageLayerData : ProjectSymbologyData, IImageLayerSymbology
    {
        public ProjectImageLayerData()
        {
            LayerCatogary = LayerCatogary.ImageLayer;
        }

        public string FileName { get; set; }

        public bool UseWorldFile { get; set; } = true;

        public double LowerLeftX { get; set; }

        public double LowerLeftY { get; set; }

        public double UpperRightX { get; set; }

        public double UpperRightY { get; set; }
    }

    /// <summary>A custom layer node of a gridded raster (dfs2 item or ESRI ASCII grid) drawn by the chart engine.</summary>
    public class ProjectMzChartRasterData : ProjectSymbologyData, IMzChartRasterSymbology, ISymbologyPalette
    {
        public ProjectMzChartRasterData()
        {
            LayerCatogary = LayerCatogary.mzChartRasterLayer;
        }

        public string FileName { get; set; }

        public int ItemNo { get; set; } = 1;

        public CustomMzChartRasterType MzChartRasterType { get; set; }

        /// <summary>Unit code of the values (1000: metre).</summary>
        public int ZValueUnitEnum { get; set; } = 1000;

        public MzPalette Palette { get; set; } = new MzPalette();

        public float Transparency { get; set; }
    }

    /// <summary>A custom layer node of a colour raster (GDAL formats).</summary>
    public class ProjectThinkGeoRasterData : ProjectSymbologyData, IThinkGeoRasterProps
    {
        public ProjectThinkGeoRasterData()
        {
            LayerCatogary = LayerCatogary.thinkgeoColorRasterLayer;
        }

        public string FileName { get; set; }

        public CustomThinkGeoRasterType ColorRasterType { get; set; }

        public double R { get; set; }

        public double G { get; set; }

        public double B { get; set; }

        public double Transparency { get; set; }
    }
}

namespace LANNOLOR.Welrilio.ProjectNodeData.SetupCommon
{
    using LANNOLOR.Welrilio.ProjectNodeData.Interface;

    /// <summary>The "Modules" setup node: which simulation modules the project uses.</summary>
    public class ProjectSimulationModule : IProjectData
    {
        public bool Enable2DOverland { get; set; }
    }
}

namespace LANNOLOR.Welrilio.ProjectNodeData.SymbologyCommon
{
    using System.Linq;
    using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
    using LANNOLOR.Welrilio.ProjectNodeData.Interface;

    public static class SymbologyHelper
    {
        /// <summary>
        /// The style that stands for the layer under the given option: the single-symbol style, or for a category
        /// option its "others" style (else its first category style).
        /// </summary>
        public static ISymbologyFeatureStyle GetDefaultFeatureStyle(this IProjectSymbologyData data, SymbologyOption option)
        {
            if (option != SymbologyOption.SingleSymbol && data is ISymbologyCategorySettings settings && settings.SpecifiedSymbols != null)
            {
                var ofOption = settings.SpecifiedSymbols.Where(s => s.SymbolType == option).ToList();
                var style = (ofOption.FirstOrDefault(s => s.IsOthersStyle) ?? ofOption.FirstOrDefault())?.SymbolFeature;
                if (style != null)
                    return style;
            }

            return data.FeatureStyle;
        }
    }
}
