/*
 * On click, this tool selects the end links of the network, in the HD model only. Every node
 * starts with a connection count of zero. AddNodeConnections then fills the counts from the links,
 * pumps, weirs, orifices, valves and curb inlets. Next, each link from the link table whose
 * from-node or to-node has a count of exactly one is collected. That set replaces the link
 * selection, the layer is flushed and listeners are notified with the link table. The current
 * selection is not read; when no end link is found, nothing changes.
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
    /// Class MapToolSelectEndLinks.
    /// </summary>
    internal class MapToolSelectEndLinks : MapToolBase
    {
        /// <summary>
        /// Gets the type of the tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.SelectEndLinks; }
        }

        /// <summary>
        /// Names HD as the only model option this tool belongs to.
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
            // Stops the active tool and resets the button checks before selecting, then refreshes
            // control states afterwards.
            DisableCurrentTool();
            UpdateButtonsCheck(false);
            SelectEndLinks();
            UpdateControlsStatus();
        }

        /// <summary>
        /// Selects the end links.
        /// </summary>
        /// <param name="overlays">The overlays.</param>
        protected void SelectEndLinks(List<Overlay> overlays = null)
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

            // Every node MUID is seeded with zero, so a node with no connections still has a key.
            // Dictionary.Add throws if the node table returns the same MUID twice.
            SqlFeatureLayerEx targetDbLayer = GetDbTargetLayer(nodeDbTableName);
            var countingNodeMuids = new Dictionary<string, int>();

            List<string> nodeMuids = targetDbLayer.MuTable.GetMUIDs();
            foreach (string nodeMuid in nodeMuids)
            {
                countingNodeMuids.Add(nodeMuid, 0);
            }

            const string fromConn = "_FromNodeID";
            const string toConn = "_ToNodeID";

            // All six element tables feed the same dictionary. A node joined to one link and one
            // pump ends with a count of 2 and so is not treated as an end node.
            AddNodeConnections(countingNodeMuids, linkDbTableName, fromConn, toConn);
            AddNodeConnections(countingNodeMuids, pumpDbTableName, fromConn, toConn);
            AddNodeConnections(countingNodeMuids, weirDbTableName, fromConn, toConn);
            AddNodeConnections(countingNodeMuids, orificeDbTableName, fromConn, toConn);
            AddNodeConnections(countingNodeMuids, valveDbTableName, fromConn, toConn);
            AddNodeConnections(countingNodeMuids, curbInletDbTableName, fromConn, toConn);

            {
                SqlFeatureLayerEx linkLayer = GetDbTargetLayer(linkDbTableName);
                List<string> nodes = new List<string>();
                nodes.Add(fromConn);
                nodes.Add(toConn);

                // Values come back keyed by link MUID, with the fields in list order: index 0 is
                // the from-node and index 1 the to-node.
                Dictionary<string, List<object>> muidAndFromToNodeMuids = linkLayer.MuTable.GetMuidAndFieldsWhereOrder(
                    nodes);

                var endLinkMuids = new List<string>();
                foreach (string linkMuid in muidAndFromToNodeMuids.Keys)
                {
                    // Links with a missing end, or with an end that is not a key in the node
                    // table, are skipped; this also keeps the lookups below from throwing.
                    if (muidAndFromToNodeMuids[linkMuid][0] == null || muidAndFromToNodeMuids[linkMuid][1] == null
                        || !countingNodeMuids.ContainsKey((string) muidAndFromToNodeMuids[linkMuid][0])
                        || !countingNodeMuids.ContainsKey((string) muidAndFromToNodeMuids[linkMuid][1]))
                    {
                        continue;
                    }

                    // Example: link L1 from N1 (count 1) to N2 (count 3) is selected. A link whose
                    // two ends both have count 1 is selected once. Only links are tested here,
                    // although pumps and other elements add to the counts.
                    if (countingNodeMuids[(string) muidAndFromToNodeMuids[linkMuid][0]] == 1
                        || countingNodeMuids[(string) muidAndFromToNodeMuids[linkMuid][1]] == 1)
                    {
                        endLinkMuids.Add(linkMuid);
                    }
                }

                if (endLinkMuids.Count > 0)
                {
                    if (SelectionMuids.ContainsKey(linkDbTableName))
                    {
                        // Replaces the existing link selection wholesale; other tables are not
                        // touched.
                        SelectionMuids[linkDbTableName] = new HashSet<string>(endLinkMuids);
                    }
                    else
                    {
                        SelectionMuids.Add(linkDbTableName, new HashSet<string>(endLinkMuids));
                    }
                    notifyingSelection.Add(linkDbTableName, endLinkMuids);

                    FlushSelectionToLayer();
                    NotifyingSelectionToOutside(notifyingSelection);
                }
            }
        }
    }
}
