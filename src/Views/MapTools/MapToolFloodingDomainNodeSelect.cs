/*
 * Selection tool for nodes of the flooding mesh. It targets the mesh node layer and mesh overlay,
 * and highlights picks in the domain definition selection layer. It reports the clicked node,
 * which is looked up by position only when the domain is FM.
 */
using System.Windows.Forms;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.Navigator.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.MapView.Views.CSMap;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;

    internal class MapToolFloodingDomainNodeSelect : MapToolFloodingSelectionBase
    {
        #region MapTool members

        public override MapToolType ToolType
        {
            get { return MapToolType.SelectDomainNode; }
        }

        public override void Initialize()
        {
            TargetLayer = MapPresenter.CsMapManager.FloodingMapManager.MeshNodeLayer;
            TargetOverlay = MapPresenter.CsMapManager.FloodingMapManager.MeshOverlay;
            
            base.Initialize();
        }

        #endregion

        protected override object[] GetSelectedDataObject()
        {
            if (SnappedFeature == null)
            {
                return null;
            }

            // Always a one-element array; outside the FM domain its element stays null.
            var obj = new object[1];
            if (FMModel)
            {
                // Snapped features on the node layer are cast as points; their coordinates find
                // the matching mesh node in the topology data.
                var pt = (PointShape)SnappedFeature.GetShape();
                obj[0] = floodingService.MdfContainer.MeshTopoData.GetMeshNodeByPos(pt.X, pt.Y);
            }

            return obj;
        }

        protected override InMemoryFeatureLayer GetSelectionLayer()
        {
            return FloodingMapManager.DomainDefinitionSelectionLayer;
        }
    }
}
