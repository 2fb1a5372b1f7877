/*
 * On click, this tool turns the current node and link selection into a selection of the load
 * points connected to them. It reads the location ID and load point ID of every row in the load
 * point connection table. A row matches when its location is a selected node or a selected link.
 * The matches replace the load point entry of the shared SelectionMuids map, then the selection
 * layer is flushed and listeners hear about the load point table only. Nothing happens without a
 * map selection layer, without a node or link selection, or without a match.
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
    /// Class MapToolSelectConnectedLoadPoints.
    /// </summary>
    internal class MapToolSelectConnectedLoadPoints : MapToolBase
    {
        /// <summary>
        /// Gets the type of the tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.SelectConnectedLoadPoints; }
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
            // Ends the active tool and resets the button checks first, then selects, then
            // refreshes control states against the new selection.
            DisableCurrentTool();
            UpdateButtonsCheck(false);
            SelectConnectedLoadPoints();
            UpdateControlsStatus();
        }

        /// <summary>
        /// Selects the connected load points.
        /// </summary>
        /// <param name="overlays">The overlays.</param>
        protected void SelectConnectedLoadPoints(List<Overlay> overlays = null)
        {
            if (MapSelectionLayer == null)
                return;

            const string nodeDbTableName = "msm_Node";
            const string linkDbTableName = "msm_Link";

            // Returns early only when both keys are missing; an empty set under either key still
            // proceeds.
            if (!SelectionMuids.ContainsKey(nodeDbTableName) && !SelectionMuids.ContainsKey(linkDbTableName))
            {
                return;
            }

            const string sDbTableLoadPoint = "msm_LoadPoint";
            const string sDbTableLoadPointCon = "msm_LoadPointConnection";

            const string sFieldLocationId = "LocationId";
            const string sFieldLoadPointId = "LoadPointId";

            SqlFeatureLayerEx loadPointConTable = GetDbTargetLayer(sDbTableLoadPointCon);
            var notifyingSelection = new Dictionary<string, List<string>>();

            HashSet<string> nodeMuids, linkMuids;
            List<string> loadPointConFields = new List<string>();
            loadPointConFields.Add(sFieldLocationId);
            loadPointConFields.Add(sFieldLoadPointId);
            // Keyed by connection row MUID. Each value lists the fields in the order of
            // loadPointConFields, so index 0 is LocationId and index 1 is LoadPointId.
            Dictionary<string, List<object>> loadPointConFieldValuesDict = loadPointConTable.MuTable.GetMuidAndFieldsWhereOrder(loadPointConFields); 
            var connectedLoadPointMuids = new List<string>();

            // Missing selections become empty sets so the membership tests below need no null
            // checks.
            if (SelectionMuids.ContainsKey(nodeDbTableName))
                nodeMuids = SelectionMuids[nodeDbTableName];
            else
                nodeMuids = new HashSet<string>();

            if (SelectionMuids.ContainsKey(linkDbTableName))
                linkMuids = SelectionMuids[linkDbTableName];
            else
                linkMuids = new HashSet<string>();

            foreach (string muid in loadPointConFieldValuesDict.Keys)
            {
                // The single LocationId value (index 0) is tested against both selected nodes and
                // selected links. The default comparer of Enumerable.Contains matches only equal
                // MUID strings. Example: row (L4, P2) with link L4 selected adds load point P2.
                if (nodeMuids.Contains<object>(loadPointConFieldValuesDict[muid][0])||linkMuids.Contains<object>(loadPointConFieldValuesDict[muid][0]))
                    connectedLoadPointMuids.Add(loadPointConFieldValuesDict[muid][1].ToString());
            }

            if (connectedLoadPointMuids.Count > 0)
            {
                if (SelectionMuids.ContainsKey(sDbTableLoadPoint))
                {
                    // Overwrites any previous load point selection instead of adding to it; other
                    // tables keep their selections.
                    SelectionMuids[sDbTableLoadPoint] = new HashSet<string>(connectedLoadPointMuids);
                }
                else
                {
                    SelectionMuids.Add(sDbTableLoadPoint, new HashSet<string>(connectedLoadPointMuids));
                }
                notifyingSelection.Add(sDbTableLoadPoint, connectedLoadPointMuids);

                // The layer is flushed first, then listeners get only the load point entry.
                FlushSelectionToLayer();
                NotifyingSelectionToOutside(notifyingSelection);
            }
        }
    }
}
