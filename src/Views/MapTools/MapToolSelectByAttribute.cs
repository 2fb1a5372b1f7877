/*
 * Opens the attribute-selection dialog from the toolbar: the click ends the active tool, unchecks
 * the tool buttons, shows the dialog and then refreshes control states.
 */
using System.Collections.Generic;
using LANNOLOR.Welrilio.MapView.Views;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using ThinkGeo.MapSuite.DesktopEdition;
using ThinkGeo.MapSuite.Core;
using LANNOLOR.Projections;
using System.Windows.Forms;
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolSelectByAttribute : MapToolBase
    {
        public override MapToolType ToolType
        {
            get
            {
                return MapToolType.SelectByAttribute;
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
            SelectByAttribute();
            UpdateControlsStatus();
        }

        protected void SelectByAttribute(List<Overlay> overlays = null)
        {
            SelectByAttributeDialog selectAttributes = new SelectByAttributeDialog(MapPresenter, ShowSelection);
            // Show is modeless, so UpdateControlsStatus in OnClicked runs right after the dialog
            // appears, not after it closes; Application.OpenForms[0] must exist to act as the
            // dialog's owner.
            selectAttributes.Show(Application.OpenForms[0]);
        }
    }
}
