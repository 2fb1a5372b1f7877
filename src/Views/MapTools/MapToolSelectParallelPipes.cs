/*
 * Selects every msm_Link that shares both end nodes with another link, in either direction. Each
 * link's from and to node ids are read into two muid-keyed maps, and a lookup keyed by node id
 * records, for each node pair first seen, the partner node and that first link's muid. A later
 * link joining the same pair adds itself and the first link to the result, which replaces the link
 * selection and is reported to listeners; with no parallels nothing changes.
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
    internal class MapToolSelectParallelPipes : MapToolBase
    {
        public override MapToolType ToolType
        {
            get
            {
                return MapToolType.SelectParallelPipes;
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
            SelectParallelPipes();
            UpdateControlsStatus();
        }

        protected void SelectParallelPipes(List<Overlay> overlays = null)
        {
            if (MapSelectionLayer != null)
            {
                Dictionary<string, List<string>> foundSelection = new Dictionary<string, List<string>>();
                string linkLayerName = "msm_Link";
                SqlFeatureLayerEx dbLayerLinks = GetDbTargetLayer(linkLayerName);
                string fromNodeIdFieldName = "_FromNodeID";
                string toNodeIdFieldName = "_ToNodeID";
                // Despite the names, fromTo maps muid to from-node id and toFrom maps muid to
                // to-node id; every muid from GetMUIDs must be a key in both.
                Dictionary<string, string> fromTo = dbLayerLinks.MuTable.GetMuidStringFieldsWhereOrder(fromNodeIdFieldName);
                Dictionary<string, string> toFrom = dbLayerLinks.MuTable.GetMuidStringFieldsWhereOrder(toNodeIdFieldName);
                // Key: a node id; value: pairs of (other end node id, muid of the first link seen
                // between them). Each unordered node pair is stored once, under one of its ends.
                Dictionary<string, List<KeyValuePair<string, string>>> fromToLookup = new Dictionary<string, List<KeyValuePair<string, string>>>();
                List<string> parallelLinkIds = new List<string>();
                foreach (string muid in dbLayerLinks.MuTable.GetMUIDs())
                {
                    // Links missing either end node cannot be parallel and are skipped.
                    if (fromTo[muid] != null && toFrom[muid] != null)
                    {
                        if(fromToLookup.ContainsKey(fromTo[muid]) || fromToLookup.ContainsKey(toFrom[muid]))
                        {
                            bool parallelLinkIdExists = false;
                            List<KeyValuePair<string, string>> fromToLookupItem;
                            string toNodeId;
                            // Use the from-node's list when it exists and either the to-node has
                            // none or the list already names the to-node; otherwise search the
                            // to-node's list for the from-node, so a pair stored under either end
                            // is found.
                            if(fromToLookup.ContainsKey(fromTo[muid]) && (!fromToLookup.ContainsKey(toFrom[muid]) || fromToLookup[fromTo[muid]].Any(p => p.Key == toFrom[muid])))
                            {
                                fromToLookupItem=fromToLookup[fromTo[muid]];
                                toNodeId = toFrom[muid];
                            }
                            else
                            {
                                fromToLookupItem=fromToLookup[toFrom[muid]];
                                toNodeId = fromTo[muid];
                            }
                            foreach (KeyValuePair<string, string> kvp in fromToLookupItem)
                            {
                                if (kvp.Key == toNodeId)
                                {
                                    parallelLinkIdExists = true;
                                    // Example: L1 A to B creates A:[(B,L1)]; L2 B to A finds no
                                    // list for B, searches A's for B, and adds L2 and L1; L3 A to
                                    // B then adds L3 without adding L1 twice.
                                    parallelLinkIds.Add(muid);
                                    if (!parallelLinkIds.Contains(kvp.Value))
                                    {
                                        parallelLinkIds.Add(kvp.Value);
                                    }
                                }
                            }
                            if (!parallelLinkIdExists)
                            {
                                // New pair: remember it in the chosen bucket so later links
                                // between the same nodes can match.
                                fromToLookupItem.Add(new KeyValuePair<string, string>(toNodeId, muid));
                            }
                        }
                        else
                        {
                            var fromToLookupItem = new List<KeyValuePair<string, string>>();
                            fromToLookupItem.Add(new KeyValuePair<string, string>(toFrom[muid], muid));
                            // Neither end has a list yet, so the pair goes under the from-node.
                            fromToLookup.Add(fromTo[muid], fromToLookupItem);
                        }
                    }
                }
                if (parallelLinkIds.Count > 0)
                {
                    if (SelectionMuids.ContainsKey(linkLayerName))
                    {
                        SelectionMuids[linkLayerName] = new HashSet<string>(parallelLinkIds);
                    }
                    else
                    {
                        SelectionMuids.Add(linkLayerName, new HashSet<string>(parallelLinkIds));
                    }
                    foundSelection.Add(linkLayerName, parallelLinkIds);
                    FlushSelectionToLayer(true);
                    NotifyingSelectionToOutside(foundSelection);
                }
            }
        }
    }
}
