/*
 * On click, this tool inverts the selection table by table. For each table that has selected
 * MUIDs, the selection becomes every MUID of that table that was not selected. A table whose
 * inverse is empty is removed from SelectionMuids. When SelectionMuids has no keys at all, every
 * row of every database table mapped by the active model's map layers is selected instead. Either
 * way the layer is flushed and listeners get each changed table with its new list.
 */
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.DesktopEdition;
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// Class MapToolSwitchSelection.
    /// </summary>
    internal class MapToolSwitchSelection : MapToolBase
    {
        /// <summary>
        /// Gets the type of the tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.SwitchSelection; }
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
            // Stops the active tool and resets button checks before inverting, then refreshes the
            // control states.
            DisableCurrentTool();
            UpdateButtonsCheck(false);
            SwitchSelection();
            UpdateControlsStatus();
        }

        /// <summary>
        /// Switch Selection.
        /// </summary>
        /// <param name="overlays">The overlays.</param>
        protected void SwitchSelection(List<Overlay> overlays = null)
        {
            if (MapSelectionLayer == null)
                return;

            var notifyingSelection = new Dictionary<string, List<string>>();

            // The keys are copied first because the loop below removes and replaces entries of
            // SelectionMuids, which would break direct enumeration.
            var selectedTables = new HashSet<string>(SelectionMuids.Keys);
            foreach (string tableName in selectedTables)
            {
                SqlFeatureLayerEx targetDbLayer = GetDbTargetLayer(tableName);
                HashSet<string> selectedMuids = SelectionMuids[tableName];

                // A table that has a key but an empty set is skipped and left unchanged. Because
                // that key still counts in selectedTables, the select-all branch below is skipped
                // too.
                if (selectedMuids.Count == 0)
                    continue;

                {
                    var invertSelection = new List<string>();
                    List<string> allMuid = targetDbLayer.MuTable.GetMUIDs();
                    foreach (string muid in allMuid)
                    {
                        if (!selectedMuids.Contains(muid))
                            invertSelection.Add(muid);
                    }

                    // Example: a table with rows A, B and C and {A} selected becomes {B, C}. With
                    // all three selected, the table is removed and listeners get an empty list for
                    // it.
                    if (invertSelection.Count == 0)
                        SelectionMuids.Remove(tableName);
                    else
                        SelectionMuids[tableName] = new HashSet<string>(invertSelection);

                    notifyingSelection.Add(tableName, invertSelection);
                }
            }

            // Runs only when there were no selection keys at all, which turns an empty selection
            // into a full one.
            if (selectedTables.Count == 0)
            {
                Dictionary<string, string>.KeyCollection mapLayerNames =
                    ActiveModel.MapLayerNameToDbTableName.Keys;

                foreach (string mapLayerName in mapLayerNames)
                {
                    string dbTableName = ActiveModel.MapLayerNameToDbTableName[mapLayerName];
                    SqlFeatureLayerEx baseLayer = GetDbTargetLayer(dbTableName);
                    List<string> allMuid = baseLayer.MuTable.GetMUIDs();
                    if (allMuid.Count > 0)
                    {
                        // Tables without rows are left out of both the selection and the
                        // notification.
                        SelectionMuids.Add(dbTableName, new HashSet<string>(allMuid));
                        notifyingSelection.Add(dbTableName, allMuid);
                    }
                }
            }

            // Flush and notification run even when nothing changed; the notification is then
            // empty.
            FlushSelectionToLayer();
            NotifyingSelectionToOutside(notifyingSelection);
        }
    }
}
