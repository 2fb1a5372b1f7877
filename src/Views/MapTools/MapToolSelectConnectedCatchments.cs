/*
 * On click, this tool turns the current node and link selection into a selection of the catchments
 * connected to them. It reads the node ID, link ID and catchment ID of every row in the catchment
 * connection table. It keeps the rows whose node or link is currently selected. The matching
 * catchments replace the catchment entry of the shared SelectionMuids map. The selection layer is
 * then redrawn and listeners are told about the catchment table only. Nothing changes when there
 * is no map selection layer, when neither nodes nor links are selected, or when no connection row
 * matches.
 */
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using ThinkGeo.MapSuite.DesktopEdition;
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// Class MapToolSelectConnectedCatchments.
    /// </summary>
    internal class MapToolSelectConnectedCatchments : MapToolBase
    {
        /// <summary>
        /// Gets the type of the tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.SelectConnectedCatchments; }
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
            // Ends the active interactive tool and resets the button checks before the selection
            // changes. The control states are refreshed last, so they see the new selection.
            DisableCurrentTool();
            UpdateButtonsCheck(false);
            SelectConnectedCatchments();
            UpdateControlsStatus();
        }

        /// <summary>
        /// Selects the connected catchments.
        /// </summary>
        /// <param name="overlays">The overlays.</param>
        protected void SelectConnectedCatchments(List<Overlay> overlays = null)
        {
            if (MapSelectionLayer == null)
                return;

            const string nodeDbTableName = "msm_Node";
            const string linkDbTableName = "msm_Link";

            // A key that is present with an empty set still passes this check; that side then
            // simply matches no rows in the loop below.
            if (!SelectionMuids.ContainsKey(nodeDbTableName) && !SelectionMuids.ContainsKey(linkDbTableName))
            {
                return;
            }

            const string sDbTableCatchment = "msm_Catchment";
            const string sDbTableCatchCon = "msm_CatchCon";

            const string sFieldNodeID = "NodeID";
            const string sFieldLinkID = "LinkID";
            const string sFieldCatchID = "CatchID";

            SqlFeatureLayerEx catchConTable = GetDbTargetLayer(sDbTableCatchCon);
            var notifyingSelection = new Dictionary<string, List<string>>();

            HashSet<string> nodeMuids, linkMuids;
            List<string> catchConFields = new List<string> {sFieldNodeID, sFieldLinkID, sFieldCatchID};
            // Keyed by connection row MUID. Each value list holds the fields in the order of
            // catchConFields, so index 0 is the node, 1 the link and 2 the catchment, and the loop
            // below relies on that order.
            Dictionary<string, List<object>> catchConFieldValuesDict = catchConTable.MuTable.GetMuidAndFieldsWhereOrder(catchConFields); 
            var connectedCatchMuids = new List<string>();

            // A missing selection becomes an empty set, so the membership tests below need no null
            // checks.
            if (SelectionMuids.ContainsKey(nodeDbTableName))
                nodeMuids = SelectionMuids[nodeDbTableName];
            else
                nodeMuids = new HashSet<string>();

            if (SelectionMuids.ContainsKey(linkDbTableName))
                linkMuids = SelectionMuids[linkDbTableName];
            else
                linkMuids = new HashSet<string>();

            foreach (string muid in catchConFieldValuesDict.Keys)
            {
                // Contains<object> is LINQ's Enumerable.Contains with the default comparer, so a
                // field matches only when it equals a selected MUID string; a null field never
                // matches. Example: row (N1, null, C7) with N1 selected adds C7.
                if (nodeMuids.Contains<object>(catchConFieldValuesDict[muid][0])||linkMuids.Contains<object>(catchConFieldValuesDict[muid][1]))
                    connectedCatchMuids.Add(catchConFieldValuesDict[muid][2].ToString());
            }

            if (connectedCatchMuids.Count > 0)
            {
                if (SelectionMuids.ContainsKey(sDbTableCatchment))
                {
                    // Replaces, rather than merges with, any earlier catchment selection; the node
                    // and link selections are left as they were.
                    SelectionMuids[sDbTableCatchment] = new HashSet<string>(connectedCatchMuids);
                }
                else
                {
                    SelectionMuids.Add(sDbTableCatchment, new HashSet<string>(connectedCatchMuids));
                }
                notifyingSelection.Add(sDbTableCatchment, connectedCatchMuids);

                // The layer is flushed before listeners are notified, so they see the drawn state.
                FlushSelectionToLayer();
                NotifyingSelectionToOutside(notifyingSelection);
            }
        }
    }
}
