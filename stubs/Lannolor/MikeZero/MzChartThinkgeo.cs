// Stand-in for the maker's chart-to-ThinkGeo bridge (LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo). Plain stand-in:
// the chart engine cannot be had (see MzChart.cs), so the overlay names its chart layer and draws nothing.
namespace LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo
{
    using LANNOLOR.Generic.MikeZero.MzChart;
    using ThinkGeo.MapSuite.DesktopEdition;

    /// <summary>A map overlay showing one layer of a chart.</summary>
    public class MzChartThinkgeoOverlay : Overlay
    {
        public MzChartWrapper MzChart { get; set; }

        /// <summary>ID of the chart layer shown.</summary>
        public string LayerID { get; set; }

        /// <summary>Transparency in percent (0 opaque, 100 invisible).</summary>
        public double Transparency { get; set; }
    }
}
