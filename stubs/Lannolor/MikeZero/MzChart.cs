// Stand-in for the maker's chart/raster engine (LANNOLOR.Generic.MikeZero.MzChart). Plain stand-in: the engine
// (a native renderer) cannot be had, so the chart only keeps its layers, a grid layer only knows its extent and
// palette, and nothing is drawn.
namespace LANNOLOR.Generic.MikeZero.MzChart
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    public enum MzPlotType
    {
        ConstMap,
    }

    public enum EnumShadingType
    {
        PixelShaded,
    }

    public enum EnumIsolineType
    {
        NoIso,
    }

    /// <summary>A chart holding layers.</summary>
    public class MzChartWrapper
    {
        /// <summary>The layers, in drawing order.</summary>
        public List<MzLayerBase> Layers { get; } = new List<MzLayerBase>();

        /// <summary>Creates the chart in a window (no window here: nothing is drawn).</summary>
        public void Create(IntPtr hwnd, MzPlotType plotType, int left, int top, int width, int height,
            string title, string subTitle, bool showAxes, bool showLegend)
        {
        }

        public void AddLayer(MzLayerBase layer) => Layers.Add(layer);

        public void RemoveLayer(MzLayerBase layer) => Layers.Remove(layer);
    }

    /// <summary>Extent of a layer: X0/Y0 the lower-left, X1/Y1 the upper-right corner.</summary>
    public class MzExtent
    {
        public double X0 { get; set; }

        public double Y0 { get; set; }

        public double X1 { get; set; }

        public double Y1 { get; set; }
    }

    public abstract class MzLayerBase
    {
        /// <summary>Identifier of the layer in its chart (a new GUID until set).</summary>
        public string ID { get; set; } = Guid.NewGuid().ToString();

        public MzExtent Extent { get; protected set; } = new MzExtent();
    }

    /// <summary>A longitude/latitude and UTM graticule.</summary>
    public class GeoGridLayer : MzLayerBase
    {
        public bool UtmGrid { get; private set; }

        public bool LonLatGrid { get; private set; }

        public void EnableUtmGrid(bool enable) => UtmGrid = enable;

        public void EnableLonLatGrid(bool enable) => LonLatGrid = enable;
    }

    /// <summary>A layer showing a dfs2 file.</summary>
    public class Dfs2FileLayer : MzLayerBase
    {
    }

    /// <summary>A layer showing a mesh file.</summary>
    public class MeshFileLayer : MzLayerBase
    {
    }

    /// <summary>A regular grid of values, rotated about its lower-left corner.</summary>
    public class OrthoRotatedGridLayer : MzLayerBase
    {
        private MzPalette _palette;

        /// <param name="rotation">Counter-clockwise rotation of the grid in degrees.</param>
        public OrthoRotatedGridLayer(int nx, int ny, double dx, double dy, double rotation, double x0, double y0,
            float[] values, float deleteValue)
        {
            var a = rotation * Math.PI / 180;
            double w = nx * dx, h = ny * dy;
            var corners = new[] { new[] { 0.0, 0.0 }, new[] { w, 0.0 }, new[] { 0.0, h }, new[] { w, h } }
                .Select(c => new[] { x0 + c[0] * Math.Cos(a) - c[1] * Math.Sin(a), y0 + c[0] * Math.Sin(a) + c[1] * Math.Cos(a) })
                .ToList();
            Extent = new MzExtent
            {
                X0 = corners.Min(c => c[0]),
                Y0 = corners.Min(c => c[1]),
                X1 = corners.Max(c => c[0]),
                Y1 = corners.Max(c => c[1]),
            };
            _palette = MzPalette.CreateDefault();
        }

        public EnumShadingType ShadingType { get; set; }

        public EnumIsolineType IsolineType { get; set; }

        public MzPalette GetCurrentPalette() => _palette;

        /// <summary>Uses the palette (an empty one keeps the current colours) and returns the one used before.</summary>
        public MzPalette SwapCurrentPalette(MzPalette palette)
        {
            var old = _palette;
            if (palette != null && palette.ColorCount > 0)
                _palette = palette;
            return old;
        }
    }

    /// <summary>Colours a grid layer is shaded with.</summary>
    public class MzPalette
    {
        public enum MzPaletteType
        {
            Continuous,
            DiscreteInterval,
        }

        public List<Color> Colors { get; } = new List<Color>();

        public int ColorCount => Colors.Count;

        public MzPaletteType PaletteType { get; set; }

        /// <summary>A blue-to-red ramp of 8 colours.</summary>
        internal static MzPalette CreateDefault()
        {
            var palette = new MzPalette();
            for (var i = 0; i < 8; i++)
                palette.Colors.Add(Color.FromArgb(255 * i / 7, 64, 255 - 255 * i / 7));
            return palette;
        }
    }
}
