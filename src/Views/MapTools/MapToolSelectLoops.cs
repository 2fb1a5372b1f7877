/*
 * Finds closed loops in the HD network and selects them. Links of the six network layers are
 * merged by AddNetworkLinks into one graph: node id to attached link keys, link key to its from
 * and to node, and a set of links not yet walked. A depth-first walk consumes that set; when an
 * unwalked link leads back to a node still on the current path, that link and the path segment
 * back to the node are recorded. Found link keys are split per layer by their layer-name prefix
 * and selected, together with the loop nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Welrilio.MapView.Views;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using ThinkGeo.MapSuite.DesktopEdition;
using ThinkGeo.MapSuite.Core;
using LANNOLOR.Projections;
using System.Windows.Forms;
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolSelectLoops : MapToolBase
    {
        public override MapToolType ToolType
        {
            get
            {
                return MapToolType.SelectLoops;
            }
        }

        /// <summary>
        /// Lists HD as the only model option this tool belongs to.
        /// </summary>
        protected override MUModelOption[] BelongingModels
        {
            get { return new[] { MUModelOption.HD }; }
        }

        protected override bool IsEnable()
        {
            return base.IsEnable();
        }

        protected override void OnClicked()
        {
            DisableCurrentTool();
            UpdateButtonsCheck(false);
            SelectLoops();
            UpdateControlsStatus();
        }

        protected void SelectLoops(List<Overlay> overlays = null)
        {
            if (MapSelectionLayer != null)
            {
                string nodeLayerName = "msm_Node";
                string linkLayerName = "msm_Link";
                string pumpLayerName = "msm_Pump";
                string weirLayerName = "msm_Weir";
                string orificeLayerName = "msm_Orifice";
                string valveLayerName = "msm_Valve";
                string curbInletLayerName = "msm_CurbInlet";

                Dictionary<string, List<string>> foundSelection = new Dictionary<string, List<string>>();
                // Store the link muids (and network link type) that are found to be in a loop
                List<string> foundNetworkLoopMuids = new List<string>();
                // Store the node muids that are found in a loop
                List<string> foundNodesInLoop = new List<string>();
                // Store the network links that can be used for path connectivity search
                HashSet<string> networkMuids = new HashSet<string>();
                // For each node muid there is a list of linked node muids, and each link has a type and muid
                Dictionary<string, List<string>> nodeNodeLoopLink = new Dictionary<string, List<string>>();
                // Maps each network link key to a two-item list read as from-node at index 0 and
                // to-node at index 1; the search casts both to string and treats an empty string
                // as a missing end.
                Dictionary<string, List<object>> muidFromTo = new Dictionary<string, List<object>>();
                // Collect the network links into one search table
                AddNetworkLinks(nodeNodeLoopLink, muidFromTo, networkMuids, linkLayerName);
                AddNetworkLinks(nodeNodeLoopLink, muidFromTo, networkMuids, pumpLayerName);
                AddNetworkLinks(nodeNodeLoopLink, muidFromTo, networkMuids, weirLayerName);
                AddNetworkLinks(nodeNodeLoopLink, muidFromTo, networkMuids, orificeLayerName);
                AddNetworkLinks(nodeNodeLoopLink, muidFromTo, networkMuids, valveLayerName);
                AddNetworkLinks(nodeNodeLoopLink, muidFromTo, networkMuids, curbInletLayerName);

                // Make a depth first search and detect loops of network connections
                List<string> searchStack = new List<string>();
                List<string> foundStack = new List<string>(); // each element match the searchStack, and will say the muid of the found network link
                // Node the walk stands on; an empty string means no walk is in progress and the
                // next one starts at the from-node of the first link left in networkMuids.
                string curNode = "";
                bool didFind = false;
                // Each pass walks one link and removes it, removes a link with an empty end, or
                // steps back one node, so the loop ends once every reachable link has been walked.
                while (networkMuids.Count > 0)
                {
                    // Either start the search with the first remaining muid or continue with the last node found
                    if (curNode == "")
                        curNode = (string)muidFromTo[networkMuids.First()][0];
                    didFind = false;
                    foreach (string link in nodeNodeLoopLink[curNode])
                    {
                        if (networkMuids.Contains(link))
                        {
                            string nextNode;
                            // The far end is whichever endpoint is not curNode. A link from a node
                            // to itself yields curNode, which is never on searchStack, so it is
                            // walked as an ordinary link, not reported as a loop.
                            if((string)muidFromTo[link][0]==curNode)
                            {
                                nextNode=(string)muidFromTo[link][1];
                            }
                            else
                            {
                                nextNode=(string)muidFromTo[link][0];
                            }
                            // Check to see if we have a null from or to node on the link, then don't follow search path
                            if (nextNode == "")
                            {
                                networkMuids.Remove(link);
                            }
                            else if (searchStack.Contains(nextNode))
                            {
                                // Found a loop, save it in the found results
                                if (!foundNetworkLoopMuids.Contains(link))
                                {
                                    // The closing link stays in networkMuids; it is walked later
                                    // from the other side, once the walk has backed up to nextNode
                                    // and it no longer closes a loop.
                                    foundNetworkLoopMuids.Add(link);
                                }
                                if (!foundNodesInLoop.Contains(curNode))
                                {
                                    foundNodesInLoop.Add(curNode);
                                }
                                // Extract the path from the search stack
                                int startIndex = searchStack.Count-1;
                                // foundStack[i] is the link that left searchStack[i]. Example:
                                // searchStack [A,B], foundStack [L1,L2], curNode C; link L3 from C
                                // to A adds L3 and C, this walk adds L2 and B, and the step below
                                // adds L1 and A.
                                while (searchStack[startIndex] != nextNode)
                                {
                                    if (!foundNetworkLoopMuids.Contains(foundStack[startIndex]))
                                    {
                                        foundNetworkLoopMuids.Add(foundStack[startIndex]);
                                    }
                                    if (!foundNodesInLoop.Contains(searchStack[startIndex]))
                                    {
                                        foundNodesInLoop.Add(searchStack[startIndex]);
                                    }
                                    startIndex--;
                                }
                                // This part of the node path was already followed as above but must be included
                                if (!foundNetworkLoopMuids.Contains(foundStack[startIndex]))
                                {
                                    // startIndex now points at nextNode itself, whose outgoing
                                    // path link belongs to the loop too. For two parallel links
                                    // between A and B, this step adds the first link and A.
                                    foundNetworkLoopMuids.Add(foundStack[startIndex]);
                                }
                                if (!foundNodesInLoop.Contains(searchStack[startIndex]))
                                {
                                    foundNodesInLoop.Add(searchStack[startIndex]);
                                }
                            }
                            else
                            {
                                // Continue the search from the new node
                                networkMuids.Remove(link);
                                // The link was already removed, so the far node won't see the link
                                // just used as a way back to curNode, which would otherwise look
                                // like a loop at every step.
                                searchStack.Add(curNode);
                                foundStack.Add(link);
                                curNode = nextNode;
                                didFind = true;
                                break;
                            }
                        }
                    }
                    // Reduces exhausted nodes from search stack
                    if (!didFind)
                    {
                        if (searchStack.Count > 0)
                        {
                            // No unwalked link leaves curNode, so the walk backs up one node and
                            // drops the link that led here, keeping searchStack and foundStack the
                            // same length.
                            curNode = searchStack.Last();
                            searchStack.RemoveAt(searchStack.Count - 1);
                            foundStack.RemoveAt(foundStack.Count - 1);
                        }
                        else
                        {
                            // The start node is exhausted too; the next pass begins a fresh walk
                            // from another remaining link.
                            curNode = "";
                        }
                    }
                }

                // When no loop is found, the selection and listeners are left untouched.
                if (foundNetworkLoopMuids.Count > 0)
                {
                    string[] networkLayerNames=new string[]{linkLayerName,pumpLayerName,weirLayerName,orificeLayerName,valveLayerName,curbInletLayerName};
                    foreach (string layerName in networkLayerNames)
                    {
                        HashSet<string> foundNetworkLoopMuidsWithoutLayerName = new HashSet<string>();
                        foreach (string muid in foundNetworkLoopMuids)
                        {
                            // Link keys carry their layer name as a prefix, and none of these six
                            // names is a prefix of another, so each key matches exactly one layer
                            // before the prefix is cut off.
                            if (muid.StartsWith(layerName))
                            {
                                foundNetworkLoopMuidsWithoutLayerName.Add(muid.Substring(layerName.Length));
                            }
                        }
                        // Layers without loop links keep whatever selection they had before.
                        if (foundNetworkLoopMuidsWithoutLayerName.Count > 0)
                        {
                            // First clear earlier selections
                            if (SelectionMuids.ContainsKey(layerName))
                            {
                                // The set itself is stored in SelectionMuids, while listeners get
                                // a List copy of it.
                                SelectionMuids[layerName] = foundNetworkLoopMuidsWithoutLayerName;
                            }
                            else
                            {
                                SelectionMuids.Add(layerName, foundNetworkLoopMuidsWithoutLayerName);
                            }
                            foundSelection.Add(layerName, foundNetworkLoopMuidsWithoutLayerName.ToList());
                        }
                    }

                    if (SelectionMuids.ContainsKey(nodeLayerName))
                    {
                        SelectionMuids[nodeLayerName] = new HashSet<string>(foundNodesInLoop);
                    }
                    else
                    {
                        SelectionMuids.Add(nodeLayerName, new HashSet<string>(foundNodesInLoop));
                    }
                    foundSelection.Add(nodeLayerName, foundNodesInLoop);
                    FlushSelectionToLayer(true);
                    NotifyingSelectionToOutside(foundSelection);
                }
            }
        }
    }
}
