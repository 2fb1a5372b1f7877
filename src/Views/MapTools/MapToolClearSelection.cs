/*
 * Clears every current map selection when clicked. The tool is enabled only while at least one
 * MUID or one non-database feature is selected and the base rules also allow it.
 */
#region Using Directives
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;
#endregion

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolClearSelection : MapToolBase
    {
        #region Properties

        public override MapToolType ToolType { get { return MapToolType.ClearSelection; } }

        #endregion

        #region Methods

        protected override bool IsEnable()
        {
            return (MapToolSelectorBase.SelectionMuids.Count + MapToolSelectorBase.SelectionNonDbFeatureIds.Count>0) && base.IsEnable();
        }

        #endregion

        #region Event Handlers

        protected override void OnClicked()
        {
            // The active tool is disabled and the button checks are reset before the selection is
            // cleared, and control status is updated only after the selection is empty.
            DisableCurrentTool();

            UpdateButtonsCheck(false);
            ClearAllSelection();

            UpdateControlsStatus();
        }

        #endregion
    }
}
