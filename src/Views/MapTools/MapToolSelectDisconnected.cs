using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Welrilio.MapView.Views;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using ThinkGeo.MapSuite.DesktopEdition;
using ThinkGeo.MapSuite.Core;
using LANNOLOR.Projections;
using System.Windows.Forms;
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// Map tool that selects every node and link that cannot be reached from the current selection
    /// by walking through link end nodes.
    /// </summary>
    internal class MapToolSelectDisconnected : MapToolBase
    {
        public override MapToolType ToolType
        {
            get
            {
                return MapToolType.SelectDisconnected;
            }
        }

        protected override bool IsEnable()
        {
            return base.IsEnable();
        }

        protected override void OnClicked()
        {
            DisableCurrentTool();
            UpdateButtonsCheck(false);
            SelectDisconnected();
            UpdateControlsStatus();
        }

        protected void SelectDisconnected(List<Overlay> overlays = null)
        {
            if (MapSelectionLayer != null)
            {
                string nodeLayerName = "msm_Node";
                string linkLayerName = "msm_Link";
                // At least one node or link must be selected to seed the search; otherwise the
                // user is told and nothing changes.
                if (!SelectionMuids.ContainsKey(nodeLayerName) && !SelectionMuids.ContainsKey(linkLayerName))
                {
                    MessageBox.Show(Properties.Resources.SelectDisconnectedNoSelection);
                    return;
                }
                string fromNodeIdFieldName = "_FromNodeID";
                string toNodeIdFieldName = "_ToNodeID";
                SqlFeatureLayerEx dbLayerLink = GetDbTargetLayer(linkLayerName);
                SqlFeatureLayerEx dbLayerNode = GetDbTargetLayer(nodeLayerName);
                Dictionary<string, List<string>> foundSelection = new Dictionary<string, List<string>>();

                List<string> linkSelectFields = new List<string>();
                linkSelectFields.Add(fromNodeIdFieldName);
                linkSelectFields.Add(toNodeIdFieldName);

                // Index 0 is the from node and index 1 is the to node, in the order of
                // linkSelectFields.
                Dictionary<string, List<object>> linkMuidAndFields = dbLayerLink.MuTable.GetMuidAndFieldsWhereOrder(linkSelectFields);

                HashSet<string> nodeIds = new HashSet<string>();// memorize all selected and found node ids (nodeIdSelectionToBeFound points into here)
                if (SelectionMuids.ContainsKey(nodeLayerName))
                {
                    // These are copies, so the walk below can empty them without changing the live
                    // selection.
                    nodeIds = new HashSet<string>(SelectionMuids[nodeLayerName]); // will initialize with input selection if any
                }

                HashSet<string> linkIds = new HashSet<string>(); // memorize all selected and found link ids (linkIdSelectionToBeFound points into here)
                if (SelectionMuids.ContainsKey(linkLayerName))
                {
                    linkIds = new HashSet<string>(SelectionMuids[linkLayerName]); // will initialize with input selection if any
                }

                HashSet<string> nodeIdSelectionToBeFound = new HashSet<string>(); // node ids to search neighbours
                HashSet<string> linkIdSelectionToBeFound = new HashSet<string>(); // link ids to search neighbours

                // Lookup table for Node Ids to connected link Ids
                Dictionary<string, List<string>> nodeIdToLinkIdLookup = new Dictionary<string, List<string>>();
                foreach (KeyValuePair<string, List<object>> linkMuid in linkMuidAndFields)
                {
                    // Links that are missing an end node are left out of the lookup, so the walk
                    // can never cross them.
                    if (linkMuid.Value[0] != null && linkMuid.Value[1] != null)
                    {
                        foreach (object nodes in linkMuid.Value) // nodes is always from and to nodes connected to a link
                        {
                            if (!nodeIdToLinkIdLookup.ContainsKey(nodes.ToString()))
                            {
                                var linkIdList = new List<string>();
                                linkIdList.Add(linkMuid.Key);
                                nodeIdToLinkIdLookup.Add(nodes.ToString(), linkIdList);
                            }
                            else if(!nodeIdToLinkIdLookup[nodes.ToString()].Contains(linkMuid.Key))
                            {
                                nodeIdToLinkIdLookup[nodes.ToString()].Add(linkMuid.Key);
                            }
                        }
                    }
                }
                /* A seed fill algorithm to find all connected nodes and connected links
                 * we start with input selection
                 * remove one node id from input selection and add to discovered nodes
                 * find all connected link ids to that node id
                 * remove one link id from selection of connected link ids and add to discovered links
                 * find all node ids connected to that link id and add these to selection of connected nodes ids
                 * remove on node id from selection of connected nodes ids and add to discovered nodes
                 * find all link ids connected to that node id and add these to selection of connected link ids
                 * so, we keep on going like that until no more connected link ids and node ids in our seeding selection 
                 */
                while ((nodeIds.Count > 0) || (linkIds.Count > 0))
                {
                    if (nodeIds.Count > 0)
                    {
                        string nodeId = nodeIds.First();// remove a node id from selection and add this node id to list of discovered nodes ids
                        nodeIds.Remove(nodeId);
                        nodeIdSelectionToBeFound.Add(nodeId);

                        // get all the links found for that node id (nodeId2LinkIdLookup) and connected node ids so far (nodeIdSelectionToBeFound and selection)
                        if (nodeIdToLinkIdLookup.ContainsKey(nodeId))
                        {
                            foreach (string linkId in nodeIdToLinkIdLookup[nodeId])
                            {
                                if (!linkIds.Contains(linkId) && !linkIdSelectionToBeFound.Contains(linkId))
                                {
                                    linkIds.Add(linkId);
                                }
                            }
                        }
                    }
                    if (linkIds.Count > 0)
                    {
                        // get one link id to search for node in connected nodes
                        string linkId = linkIds.First();
                        linkIds.Remove(linkId);
                        linkIdSelectionToBeFound.Add(linkId);

                        // Add all nodes to connected nodes selection if they haven't already been found
                        if (linkMuidAndFields[linkId][0] != null && !nodeIds.Contains(linkMuidAndFields[linkId][0]) && !nodeIdSelectionToBeFound.Contains(linkMuidAndFields[linkId][0]))
                        {
                            nodeIds.Add(linkMuidAndFields[linkId][0].ToString());
                        }
                        if (linkMuidAndFields[linkId][1] != null && !nodeIds.Contains(linkMuidAndFields[linkId][1]) && !nodeIdSelectionToBeFound.Contains(linkMuidAndFields[linkId][1]))
                        {
                            nodeIds.Add(linkMuidAndFields[linkId][1].ToString());
                        }
                    }
                }
                // Now remove the spaghetti heap of possible connected nodes and links
                var NotConnectedNodeIds = new List<string>(dbLayerNode.MuTable.GetMUIDs().Except(nodeIdSelectionToBeFound));
                var NotConnectedLinkIds = new List<string>(dbLayerLink.MuTable.GetMUIDs().Except(linkIdSelectionToBeFound));

                if (NotConnectedNodeIds.Count > 0)
                {
                    // First clear earlier selections
                    if (SelectionMuids.ContainsKey(nodeLayerName))
                    {
                        SelectionMuids[nodeLayerName] = new HashSet<string>(NotConnectedNodeIds);
                    }
                    else
                    {
                        SelectionMuids.Add(nodeLayerName, new HashSet<string>(NotConnectedNodeIds));
                    }
                    foundSelection.Add(nodeLayerName, NotConnectedNodeIds);
                }
                else
                {
                    // When everything is connected, the layer's selection is removed, and an empty
                    // list is still reported so that outside listeners clear it too.
                    if (SelectionMuids.ContainsKey(nodeLayerName))
                    {
                        SelectionMuids.Remove(nodeLayerName);
                    }
                    foundSelection.Add(nodeLayerName, new List<string>());
                }

                if (NotConnectedLinkIds.Count > 0)
                {
                    // First clear earlier selections
                    if (SelectionMuids.ContainsKey(linkLayerName))
                    {
                        SelectionMuids[linkLayerName] = new HashSet<string>(NotConnectedLinkIds);
                    }
                    else
                    {
                        SelectionMuids.Add(linkLayerName, new HashSet<string>(NotConnectedLinkIds));
                    }
                    foundSelection.Add(linkLayerName, NotConnectedLinkIds);
                }
                else
                {
                    if (SelectionMuids.ContainsKey(linkLayerName))
                    {
                        SelectionMuids.Remove(linkLayerName);
                    }
                    foundSelection.Add(linkLayerName, new List<string>());
                }
                FlushSelectionToLayer(true);
                NotifyingSelectionToOutside(foundSelection);
            }
        }
    }
}
