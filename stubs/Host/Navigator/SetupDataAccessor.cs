// Stand-in for the project navigator's setup service (LANNOLOR.Welrilio.Navigator.Interface.Services): the
// project's map projection and setup nodes, kept in memory.
namespace LANNOLOR.Welrilio.Navigator.Interface.Services
{
    using System.Collections.Generic;
    using LANNOLOR.Welrilio.ProjectNodeData.Interface;
    using LANNOLOR.Welrilio.ProjectNodeData.SetupCommon;

    public interface ISetupDataAccessor
    {
        /// <summary>WKT of the project's map projection (empty: local coordinates).</summary>
        string GetMapProjectionString();

        /// <summary>Setup data of a node, e.g. "Modules"; null for an unknown key.</summary>
        IProjectData GetBackNodeData(string nodeKey);

        /// <summary>Re-evaluates whether the tree node is shown.</summary>
        void CheckNodeVisibility(string nodeKey);
    }

    /// <summary>Setup data in memory; "Modules" is a ProjectSimulationModule (2D overland on).</summary>
    public class SetupDataAccessor : ISetupDataAccessor
    {
        public string MapProjection { get; set; } = string.Empty;

        public Dictionary<string, IProjectData> Nodes { get; } = new Dictionary<string, IProjectData>
        {
            { "Modules", new ProjectSimulationModule { Enable2DOverland = true } },
        };

        /// <summary>Nodes the navigator shows; CheckNodeVisibility keeps a node listed.</summary>
        public HashSet<string> VisibleNodes { get; } = new HashSet<string>();

        public string GetMapProjectionString() => MapProjection;

        public IProjectData GetBackNodeData(string nodeKey) => Nodes.TryGetValue(nodeKey, out var data) ? data : null;

        public void CheckNodeVisibility(string nodeKey) => VisibleNodes.Add(nodeKey);
    }
}
