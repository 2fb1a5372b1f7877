/*
 * Base for flooding map tools, plus static handlers that tie flooding data events to the map tool
 * manager. Initialize caches the flooding map manager in a static property that every flooding
 * tool shares. When flooding data is ready, OnFloodingDataReady subscribes to domain type, mesh
 * and grid definition changes. It then points the four 2D boundary tools at the layer named after
 * the current domain type, and updates the boundary type options and navigator node visibility. A
 * later domain type change disables any active flooding tool, retargets those tools, refreshes
 * tool UI status and clears the flooding overlays. Mesh and grid changes only refresh the
 * GenerateDomain tool.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.XtraEditors.Repository;
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
    using LANNOLOR.Welrilio.MapView.Views.CSMap;
    using LANNOLOR.Flooding.Interface.DataModule;
    using Microsoft.Practices.CompositeUI;
    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;
    using IFloodingDataContainer = LANNOLOR.Flooding.Interface.DataModule.IFloodingDataContainer;

    /// <summary>
    /// Base class for all flooding map tool.
    /// </summary>
    /// <remarks>
    /// It will help user to operate mouse events (mouse down, mouse move, mouse up) easier.
    /// </remarks>
    internal abstract class MapToolFloodingBase : MapToolInMemLayerInteractiveBase
    {
        /// <summary>
        /// Static and shared by all flooding tools; each Initialize call overwrites it with the
        /// presenter's current manager.
        /// </summary>
        protected static FloodingMapManager FloodingMapManager { get; set; }

        /// <summary>
        /// Read live from the flooding service on each access, so it follows domain type changes
        /// without caching.
        /// </summary>
        protected static bool FMModel
        {
            get { return floodingService.FloodingDataContainer.Domain2DType == Domain2DType.FM; }
        }

        /// <summary>
        /// Initialize the basic tool resource, please call it first in its derived method after
        /// setup the specificed data.
        /// </summary>
        public override void Initialize()
        {
            // Assigned before base.Initialize runs, so the manager is in place for the rest of
            // initialization.
            FloodingMapManager = MapPresenter.CsMapManager.FloodingMapManager;

            base.Initialize();
        }

        internal static void OnFloodingDataReady(object sender, EventArgs<IFloodingDataContainer> e)
        {
            // Each pair removes before adding, so a repeated data-ready notification never
            // subscribes a handler twice.
            e.Data.Domain2DTypeChanged -= OnDomain2DTypeChanged;
            e.Data.Domain2DTypeChanged += OnDomain2DTypeChanged;
            e.Data.MdfContainer.MeshDefinition.MeshDefinitionChanged -= OnFloodingMeshDefinitionChanged;
            e.Data.MdfContainer.MeshDefinition.MeshDefinitionChanged += OnFloodingMeshDefinitionChanged;
            e.Data.GridContainer.GridDefinition.GridDefinitionChanged -= OnFloodingGridDefinitionChanged;
            e.Data.GridContainer.GridDefinition.GridDefinitionChanged += OnFloodingGridDefinitionChanged;

            // The layer ID is the domain type's enum name, for example FM gives "FM".
            var strLayerID = floodingService.FloodingDataContainer.Domain2DType.ToString(CultureInfo.InvariantCulture);
            MapPresenter.MapToolManager.GetMapTool(MapToolType.Select2DBoundary).TargetLayerAttaching(strLayerID);
            MapPresenter.MapToolManager.GetMapTool(MapToolType.Add2DBoundary).TargetLayerAttaching(strLayerID);
            MapPresenter.MapToolManager.GetMapTool(MapToolType.Edit2DBoundary).TargetLayerAttaching(strLayerID);
            MapPresenter.MapToolManager.GetMapTool(MapToolType.Delete2DBoundary).TargetLayerAttaching(strLayerID);

            ((MapToolFloodingBoundaryType)MapPresenter.MapToolManager.GetMapTool(MapToolType.Bnd2DDefType)).UpdateOptions(
                    floodingService.FloodingDataContainer.Domain2DType == Domain2DType.FM);
            e.Data.M21Container.Boundaries.BoundaryDefaultLocation += On2DBoundaryDefaultLocation;
            MapPresenter.WorkItem.Services.Get<Navigator.Interface.Services.ISetupDataAccessor>(true).CheckNodeVisibility("M2DDischarge");
        }

        // the fromXY of discharge should be located within mesh domain area due to save constrain
        private static void On2DBoundaryDefaultLocation(object sender, M21BoundaryDefaultFromToEventArgs e)
        {
            // Both points start at the view center, and the to point is 20 map units further
            // north, for example a center of (100, 200) gives from (100, 200) and to (100, 220).
            var centerPt = MapCtrl.CurrentExtent.GetCenterPoint();
            e.FromX = centerPt.X;
            e.FromY = centerPt.Y;
            e.ToX = centerPt.X;
            e.ToY = centerPt.Y + 20;
        }

        private static void OnFloodingGridDefinitionChanged(object sender, FloodingDataChangedEventArgs e)
        {
            var name = e.Name;
            // Because && binds tighter than ||, a Loaded action always refreshes, while a Changed
            // action refreshes only for the four corner coordinate names.
            if (e.Action == FloodingDataChangedAction.Loaded
                || e.Action == FloodingDataChangedAction.Changed
                    && (name == "Easting" || name == "Northing" || name == "UpperRightEasting" || name == "UpperRightNorthing"))
            {
                MapPresenter.MapToolManager.GetMapTool(MapToolType.GenerateDomain).UpdateControlsStatus();
            }
        }

        private static void OnFloodingMeshDefinitionChanged(object sender, FloodingDataChangedEventArgs e)
        {
            // Only mesh changes raised by an arc list refresh the domain generation tool.
            if (sender is IArcList)
            {
                MapPresenter.MapToolManager.GetMapTool(MapToolType.GenerateDomain).UpdateControlsStatus();
            }
        }

        // In:
        // 1. should disable current active flooding map tool
        // 2. switch target selection layer of Select2DBoundary
        private static void OnDomain2DTypeChanged(object sender, FloodingDataChangedEventArgs e)
        {
            // The active flooding tool is disabled first, so it does not keep working on the
            // previous domain's layer after retargeting.
            if (CurrentTool is MapToolFloodingBase)
            {
                DisableCurrentTool();
            }

            var strLayerID = floodingService.FloodingDataContainer.Domain2DType.ToString(CultureInfo.InvariantCulture);
            MapPresenter.MapToolManager.GetMapTool(MapToolType.Select2DBoundary).TargetLayerAttaching(strLayerID);
            MapPresenter.MapToolManager.GetMapTool(MapToolType.Add2DBoundary).TargetLayerAttaching(strLayerID);
            MapPresenter.MapToolManager.GetMapTool(MapToolType.Edit2DBoundary).TargetLayerAttaching(strLayerID);
            MapPresenter.MapToolManager.GetMapTool(MapToolType.Delete2DBoundary).TargetLayerAttaching(strLayerID);
            // Refreshes the enabled state of the UI items bound to flooding tools, since several
            // depend on the domain type.
            MapPresenter.MapToolManager.ToolsUIItemsStatusUpdate(typeof(MapToolFloodingBase));
            MapPresenter.MapToolManager.GetMapTool(MapToolType.MeshDefItemType).UpdateControlsStatus();
            MapPresenter.MapToolManager.GetMapTool(MapToolType.GenerateDomain).UpdateControlsStatus();
            ((MapToolFloodingBoundaryType)MapPresenter.MapToolManager.GetMapTool(MapToolType.Bnd2DDefType)).UpdateOptions(
                floodingService.FloodingDataContainer.Domain2DType == Domain2DType.FM);

            // Clear up 2d boundaries and refresh overlay
            MapPresenter.View.ResetOverlaysRefresh(MapPresenter.CsMapManager.FloodingMapManager.FloodingMapOverlays.Values.ToArray());
            MapPresenter.WorkItem.Services.Get<Navigator.Interface.Services.ISetupDataAccessor>(true).CheckNodeVisibility("M2DDischarge");
        }
    }
}
