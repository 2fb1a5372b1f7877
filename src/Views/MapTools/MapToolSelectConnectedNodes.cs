/*
 * Turns the current link selection into a node selection. For every selected msm_Link muid it
 * reads the _FromNodeID and _ToNodeID values and collects each distinct end node once. It then
 * replaces the msm_Node entry in SelectionMuids with them, redraws the selection layer and reports
 * only the node layer to listeners. The link selection and other layers' selections are left as
 * they were.
 */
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
    internal class MapToolSelectConnectedNodes : MapToolBase
    {
        public override MapToolType ToolType
        {
            get
            {
                return MapToolType.SelectConnectedNodes;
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
            SelectConnectedNodes();
            UpdateControlsStatus();
        }

        protected void SelectConnectedNodes(List<Overlay> overlays = null)
        {
            if (MapSelectionLayer != null)
            {
                string nodeLayerName = "msm_Node";
                string linkLayerName = "msm_Link";
                string fromNodeIdFieldName = "_FromNodeID";
                string toNodeIdFieldName = "_ToNodeID";
                List<string> nodeIds = new List<string>();// muids of nodes

                SqlFeatureLayerEx dbLayerLink = GetDbTargetLayer(linkLayerName);
                // Without selected links there are no end nodes to find, so the tool returns
                // without touching the selection or notifying anyone.
                if (!SelectionMuids.ContainsKey(linkLayerName)) { return; }
                Dictionary<string, List<string>> selectedLayerAndMuids = new Dictionary<string, List<string>>();
                // Fill the table with all objects and the tables they come from
                List<string> linkSelectFields = new List<string>();
                linkSelectFields.Add(fromNodeIdFieldName);
                linkSelectFields.Add(toNodeIdFieldName);

                // Each value list follows linkSelectFields order, so index 0 is the from-node id
                // and index 1 the to-node id; every selected muid must be a key here.
                Dictionary<string, List<object>> linkMuidAndFields = dbLayerLink.MuTable.GetMuidAndFieldsWhereOrder(linkSelectFields);
                // Find all the nodes from selected links
                foreach (string muid in SelectionMuids[linkLayerName])
                {
                    // Contains gets an object here, so it resolves to LINQ's Contains with Equals,
                    // and a string value matches an equal string already in nodeIds. Example:
                    // links L1 (N1 to N2) and L2 (N2 to N3) give N1, N2, N3.
                    if(!nodeIds.Contains(linkMuidAndFields[muid][0]))
                    {
                        nodeIds.Add(linkMuidAndFields[muid][0].ToString());
                    }
                    if (!nodeIds.Contains(linkMuidAndFields[muid][1]))
                    {
                        nodeIds.Add(linkMuidAndFields[muid][1].ToString());
                    }
                }
                // Send back these nodes
                if (nodeIds.Count > 0)
                {
                    // First clear earlier selections
                    SelectionMuids[nodeLayerName] = new HashSet<string>(nodeIds);
                    selectedLayerAndMuids.Add(nodeLayerName, nodeIds);
                    // Only the node layer goes into the notification dictionary, even though the
                    // link selection stays highlighted.
                    FlushSelectionToLayer(true);
                    NotifyingSelectionToOutside(selectedLayerAndMuids);
                }
            }
        }
    }
}
