// Stand-in for the symbology module's service (LANNOLOR.Welrilio.Symbology.Interface.Services): symbology nodes
// kept in memory; none unless the host sets some.
namespace LANNOLOR.Welrilio.Symbology.Interface.Services
{
    using System.Collections.Generic;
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
        public Dictionary<string, IProjectData> Nodes { get; } = new Dictionary<string, IProjectData>();

        public List<KeyValuePair<string, List<string>>> LayerOrder { get; } = new List<KeyValuePair<string, List<string>>>();

        public Dictionary<string, IProjectData> GetAllBackNodeData() => new Dictionary<string, IProjectData>(Nodes);

        public List<KeyValuePair<string, List<string>>> GetLayerOrder() => new List<KeyValuePair<string, List<string>>>(LayerOrder);
    }
}
