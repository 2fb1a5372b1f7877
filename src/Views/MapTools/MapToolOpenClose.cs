/*
 * Toggles the Enabled value of a link record when the user clicks it on the map. Activation hooks
 * the map click, the click uses the base class's SnappingMuid, and IsEnable limits the tool to the
 * msm_Link table.
 */
using System.Globalization;
using System.Windows.Forms;

using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;

using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolOpenClose : MapToolDbLayerInteractiveBase
    {
        public override MapToolType ToolType
        {
            get { return MapToolType.OpenCloseElement; }
        }

        protected override MUModelOption[] BelongingModels
        {
            get { return new[] { MUModelOption.HD }; }
        }

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MapClick += MapHook_MapClick;

            return true;
        }

        protected override void OnDisabled()
        {
            MapCtrl.MapClick -= MapHook_MapClick;

            base.OnDisabled();
        }

        protected override bool IsEnable()
        {
            // Only the msm_Link table can be toggled.
            return base.IsEnable() && MuTable.TableName == "msm_Link";
        }

        protected override void SetToolCursor(bool bSet)
        {
            MapCtrl.Cursor = bSet ? Cursors.Hand : Cursors.Default;
        }

        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // A click that snapped to no record does nothing.
            if (string.IsNullOrEmpty(SnappingMuid))
                return;

            if (TargetDbLayer != null)
                UpdateDataBase(SnappingMuid);
        }

        protected override IDBCommand UpdateDataBase(object muid)
        {
            // A stored 0 becomes 1, and any other value, including null, becomes 0. For example, a
            // link with Enabled 1 is written as 0.
            int? enabled = MuTable.GetInt((string)muid, "Enabled");
            int value = enabled == 0 ? 1 : 0;

            // The invariant culture writes the digit without any locale-specific formatting.
            return MuTable.SetValueByCommand((string)muid, "Enabled",
                value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
