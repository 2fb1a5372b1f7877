/*
 * On click, this tool selects the end nodes of the network, in the HD model only. Every node
 * starts with a count of zero. AddNodeConnections then adds to the counts for the links, pumps,
 * weirs, orifices, valves and curb inlets that use the node as their from-node or to-node. Nodes
 * left with a count of exactly one become the node selection. The layer is then flushed and
 * listeners are notified with the node table. The previous selection is not consulted, and nothing
 * changes when no node qualifies.
 */
using System.Collections.Generic;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using ThinkGeo.MapSuite.DesktopEdition;
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// Class MapToolSelectEndNodes.
    /// </summary>
    internal class MapToolSelectEndNodes : MapToolBase
    {
        /// <summary>
        /// Gets the type of the tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.SelectEndNodes; }
        }

        /// <summary>
        /// Lists HD as the only model option this tool belongs to.
        /// </summary>
        protected override MUModelOption[] BelongingModels
        {
            get { return new[] { MUModelOption.HD }; }
        }

        /// <summary>
        /// Determines whether this instance is enable.
        /// </summary>
        /// <returns><c>true</c> if this instance is enable; otherwise, <c>false</c>.</returns>
        // ReSharper disable once RedundantOverriddenMember
        protected override bool IsEnable()
        {
            return base.IsEnable();
        }

        /// <summary>
        /// Called when [clicked].
        /// </summary>
        protected override void OnClicked()
        {
            // Ends the active tool and resets button checks before selecting, then refreshes the
            // controls against the result.
            DisableCurrentTool();
            UpdateButtonsCheck(false);
            SelectEndNodes();
            UpdateControlsStatus();
        }

        /// <summary>
        /// Selects the end nodes.
        /// </summary>
        /// <param name="overlays">The overlays.</param>
        protected void SelectEndNodes(List<Overlay> overlays = null)
        {
            if (MapSelectionLayer == null)
                return;

            var notifyingSelection = new Dictionary<string, List<string>>();
            
            const string nodeDbTableName = "msm_Node";
            const string linkDbTableName = "msm_Link";
            const string pumpDbTableName = "msm_Pump";
            const string weirDbTableName = "msm_Weir";
            const string orificeDbTableName = "msm_Orifice";
            const string valveDbTableName = "msm_Valve";
            const string curbInletDbTableName = "msm_CurbInlet";

            // Seeding every node with zero means nodes that no element references stay at zero and
            // are not selected. Duplicate node MUIDs would make Dictionary.Add throw.
            SqlFeatureLayerEx targetDbLayer = GetDbTargetLayer(nodeDbTableName);
            var countingNodeMuids = new Dictionary<string, int>();

            List<string> nodeMuids = targetDbLayer.MuTable.GetMUIDs();
            foreach (string nodeMuid in nodeMuids)
            {
                countingNodeMuids.Add(nodeMuid, 0);
            }

            const string fromConn = "_FromNodeID";
            const string toConn = "_ToNodeID";

            // The counts from all six element tables accumulate in one dictionary. For example, a
            // node used by one weir and nothing else ends at 1 and counts as an end node.
            AddNodeConnections(countingNodeMuids, linkDbTableName, fromConn, toConn);
            AddNodeConnections(countingNodeMuids, pumpDbTableName, fromConn, toConn);
            AddNodeConnections(countingNodeMuids, weirDbTableName, fromConn, toConn);
            AddNodeConnections(countingNodeMuids, orificeDbTableName, fromConn, toConn);
            AddNodeConnections(countingNodeMuids, valveDbTableName, fromConn, toConn);
            AddNodeConnections(countingNodeMuids, curbInletDbTableName, fromConn, toConn);

            {
                var endMuids = new List<string>();

                foreach(KeyValuePair<string, int> kv in countingNodeMuids)
                {
                    // Only an exact count of 1 qualifies: isolated nodes (0) and through or
                    // junction nodes (2 or more) are left out.
                    if (kv.Value == 1)
                        endMuids.Add(kv.Key);
                }
                
                if (endMuids.Count > 0)
                {
                    if (SelectionMuids.ContainsKey(nodeDbTableName))
                    {
                        // Replaces the whole node selection; selections in other tables stay as
                        // they are.
                        SelectionMuids[nodeDbTableName] = new HashSet<string>(endMuids);
                    }
                    else
                    {
                        SelectionMuids.Add(nodeDbTableName, new HashSet<string>(endMuids));
                    }
                    notifyingSelection.Add(nodeDbTableName, endMuids);

                    // Flushing precedes the notification, so listeners observe the already drawn
                    // selection.
                    FlushSelectionToLayer();
                    NotifyingSelectionToOutside(notifyingSelection);
                }
            }
        }
    }
}
