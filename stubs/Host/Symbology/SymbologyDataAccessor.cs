// Stand-in for the symbology module's service (LANNOLOR.Welrilio.Symbology.Interface.Services): symbology nodes
// kept in memory; a new project's defaults: one single symbol for each database layer and each boundary layer of
// the CS map, and one for the polygons of its 2D boundary layers (the map draws the boundary layers beneath the database layers, so their points and lines are wider).
namespace LANNOLOR.Welrilio.Symbology.Interface.Services
{
    using System.Collections.Generic;
    using System.Drawing;
    using LANNOLOR.MapSuite.UserControls.Symbology.Data;
    using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
    using LANNOLOR.Welrilio.ProjectNodeData.Interface;

    public interface ISymbologyDataAccessor
    {
        /// <summary>Symbology node data by node key.</summary>
        Dictionary<string, IProjectData> GetAllBackNodeData();

        /// <summary>Layer display order per layer group.</summary>
        List<KeyValuePair<string, List<string>>> GetLayerOrder();
    }

    /// <summary>Symbology nodes in memory.</summary>
    public class SymbologyDataAccessor : ISymbologyDataAccessor
    {
        public SymbologyDataAccessor()
        {
            foreach (var layer in new[] { "NodesLayer", "LoadPointsLayer", "StationsLayer" })
                AddDefault(layer, new SymbologyPointFeatureStyle { FillColor = layer == "NodesLayer" ? Color.RoyalBlue : Color.DarkOrange });
            foreach (var layer in new[] { "LinksLayer", "WeirsLayer", "PumpsLayer", "ValvesLayer", "OrificesLayer", "CurbInletLayer" })
                AddDefault(layer, new SymbologyPolylineFeatureStyle { LineColor = layer == "LinksLayer" ? Color.Blue : Color.SlateGray });
            foreach (var layer in new[] { "LoadPointsConnLayer", "StationsConnLayer", "CatchConnsLayer" })
                AddDefault(layer, new SymbologyPolylineFeatureStyle { LineColor = Color.Gray, LineWidth = 1 });
            AddDefault("CatchmentsLayer", new SymbologyPolygonFeatureStyle());
            foreach (var layer in new[] { "boundaryRainfallLayer", "boundaryEvapoTransLayer", "boundaryAirTempLayer", "boundaryCatchDischargeLayer", "boundaryCatchDischgAreaLayer", "boundaryCatchDischgPELayer" })
                AddDefault(layer, new SymbologyPolygonFeatureStyle(), LayerCatogary.CSBoundary);
            foreach (var layer in new[] { "boundaryLoadPointDischarge", "boundaryLoadPointDischargePerUnit", "boundaryInflowToNodeLayer", "boundaryOutletWLLayer", "boundaryExfiltrationFromNodeLayer" })
                AddDefault(layer, new SymbologyPointFeatureStyle { Size = 16 }, LayerCatogary.CSBoundary);
            foreach (var layer in new[] { "boundaryInflowToLinkLayer", "boundaryExfiltrationFromLinkLayer" })
                AddDefault(layer, new SymbologyPolylineFeatureStyle { LineWidth = 6 }, LayerCatogary.CSBoundary);
            foreach (var layer in new[] { "GridBoundary2DOverlay", "MeshBoundary2DOverlay" })
                AddDefault(layer, new SymbologyPolygonFeatureStyle(), LayerCatogary.Flooding2D);
        }

        public Dictionary<string, IProjectData> Nodes { get; } = new Dictionary<string, IProjectData>();

        private void AddDefault(string layer, ISymbologyFeatureStyle style, LayerCatogary category = LayerCatogary.CSDbLayer)
        {
            Nodes.Add(layer, new ProjectSymbologyData
            {
                LayerCatogary = category, NodeKeyName = layer, NodeTitle = layer,
                SymbologyType = SymbologyOption.SingleSymbol, FeatureStyle = style
            });
        }

        public List<KeyValuePair<string, List<string>>> LayerOrder { get; } = new List<KeyValuePair<string, List<string>>>();

        public Dictionary<string, IProjectData> GetAllBackNodeData() => new Dictionary<string, IProjectData>(Nodes);

        public List<KeyValuePair<string, List<string>>> GetLayerOrder() => new List<KeyValuePair<string, List<string>>>(LayerOrder);
    }
}
