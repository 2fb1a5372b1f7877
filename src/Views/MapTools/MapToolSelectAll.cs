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
    /// Map tool that selects every feature in every layer of the active model.
    /// </summary>
    internal class MapToolSelectAll : MapToolBase
    {
        public override MapToolType ToolType
        {
            get
            {
                return MapToolType.SelectAll;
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
            SelectAll();
            UpdateControlsStatus();
        }

        public void SelectAll(List<Overlay> overlays = null)
        {
            if (MapSelectionLayer != null)
            {
                // so that we don't have data lingering and left that are outside of visual selection
                SelectionMuids.Clear();

                Dictionary<string, List<string>> tmpOut = new Dictionary<string, List<string>>();
                // the FdoFeatureLayer have attributes excluded that where not necessary for map rendering
                // use the SqlFeatureLayer which are fully loaded with muid,x,y and rest of attributes from the database
                Dictionary<string,string>.KeyCollection layerNames = MapUtility.ActiveModel.MapLayerNameToDbTableName.Keys;
                foreach(string mapLayerName in layerNames)
                {
                    string muidLayerName = MapUtility.ActiveModel.MapLayerNameToDbTableName[mapLayerName];
                    // Map layer names are turned into database table names because the selection
                    // is keyed by table name.
                    SqlFeatureLayerEx dbLayer = GetDbTargetLayer(muidLayerName);
                    List<string> selectionMuids = dbLayer.MuTable.GetMUIDs();
                    // Empty layers are left out of both the selection and the notification.
                    if (selectionMuids.Count > 0)
                    {
                        SelectionMuids.Add(muidLayerName, new HashSet<string>(selectionMuids));
                        tmpOut.Add(muidLayerName, selectionMuids);
                    }
                }
                FlushSelectionToLayer(true);
                NotifyingSelectionToOutside(tmpOut);
            }
        }
    }
}
