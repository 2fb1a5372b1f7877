/*
 * Keeps the in-memory map layers that draw a flooding model's 2D domain (grid extent and lines,
 * mesh arcs, local-area points, mesh element edges, and grid and mesh boundaries) and keeps them
 * in step with data changes. The constructor builds each overlay with a single feature layer and
 * default styles. Initialize must run before the update methods, AddOverlayToMap or any refresh of
 * MapSelectionOverlay, because it stores the presenter and flooding service and hooks two
 * selection layers into the shared selection overlay. Load methods rebuild whole layers without
 * refreshing the map. Update methods apply one insert, delete or update, drop any matching
 * selection feature, refresh, and for local areas and boundaries then notify the in-memory object
 * holders. AddOverlayToMap adds either the grid or the mesh overlays, in _overlaysDisplayOrder,
 * and ReorderLayers rewrites that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Welrilio.Flooding.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Views.CustomizedStyles;
using LANNOLOR.Welrilio.Navigator.Interface.Services;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.SetupCommon;
using LANNOLOR.Welrilio.ProjectNodeData.SymbologyCommon;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using LANNOLOR.MapSuite.UserControls.Symbology.Utility;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using Feature = ThinkGeo.MapSuite.Core.Feature;
using LineStyle = ThinkGeo.MapSuite.Core.LineStyle;
using PointStyle = ThinkGeo.MapSuite.Core.PointStyle;
using PolygonShape = ThinkGeo.MapSuite.Core.PolygonShape;
using RectangleShape = ThinkGeo.MapSuite.Core.RectangleShape;

namespace LANNOLOR.Welrilio.MapView.Views.CSMap
{
    public class FloodingMapManager
    {
        #region Properties
        /// <summary>
        /// Each overlay below gets exactly one layer in the constructor, and ClearLayers, GetExtent
        /// and ApplySymbology rely on that layer sitting at index 0 as an InMemoryFeatureLayer. The
        /// setters are public, but _floodingMapOverlays keeps the instances created in the
        /// constructor, so assigning a new overlay here is not seen by those methods.
        /// </summary>
        public LayerOverlay GridExtentOverlay { get; set; }
        public LayerOverlay GridOverlay { get; set; }
        public LayerOverlay MeshOverlay { get; set; }
        public LayerOverlay MeshArcsOverlay { get; set; }
        public LayerOverlay MeshLocalAreasOverlay { get; set; }
        /// <summary>
        /// Null until Initialize takes it from MapToolBase.Overlays["SelectionOverlay"]. The update
        /// methods refresh it along with their own overlay, because they may remove a selected
        /// feature.
        /// </summary>
        public LayerOverlay MapSelectionOverlay { get; set; }
        public LayerOverlay GridBoundary2DOverlay { get; set; }
        public LayerOverlay MeshBoundary2DOverlay { get; set; }

        public InMemoryFeatureLayer GridExtentLayer { get; set; }
        public InMemoryFeatureLayer GridLayer { get; set; }
        public InMemoryFeatureLayer MeshLayer { get; set; }
        public InMemoryFeatureLayer MeshArcsLayer { get; set; }
        public InMemoryFeatureLayer MeshLocalAreasLayer { get; set; }
        /// <summary>
        /// Holds highlighted copies of the grid extent, arcs and local areas, keyed by the Id of
        /// the data item. Whenever an item is replaced or deleted, its entry is removed here so no
        /// highlight remains for a shape that no longer exists.
        /// </summary>
        public InMemoryFeatureLayer DomainDefinitionSelectionLayer { get; set; }
        /// <summary>
        /// Same role as DomainDefinitionSelectionLayer, but for grid and mesh boundaries, keyed by
        /// boundary Id.
        /// </summary>
        public InMemoryFeatureLayer Boundary2DSelectionLayer { get; set; }
        public InMemoryFeatureLayer GridBoundary2DLayer { get; set; }
        public InMemoryFeatureLayer MeshBoundary2DLayer { get; set; }
        /// <summary>
        /// Filled by ResetMeshLayer with one point per mesh node. It is hidden and is in no overlay
        /// and not in _floodingMapOverlays, so ClearLayers, GetExtent and ApplySymbology never
        /// touch it.
        /// </summary>
        public InMemoryFeatureLayer MeshNodeLayer { get; set; }
        /// <summary>
        /// Maps the seven overlay names to their overlays. These names are the keys used by
        /// AddOverlayToMap, ApplySymbology and ReorderLayers, and also the keys under which
        /// overlays are added to MapToolBase.Overlays. The selection overlay is not among them.
        /// </summary>
        private readonly Dictionary<string, LayerOverlay> _floodingMapOverlays;
        public Dictionary<string, LayerOverlay> FloodingMapOverlays
        {
            get { return _floodingMapOverlays; }
        }

        /// <summary>
        /// Set by Initialize. AddOverlayToMap reads its WorkItem services, so it fails if
        /// Initialize has not run.
        /// </summary>
        private MapViewPresenter _mapPresenter;
        private IFloodingService _floodingService;
        /// <summary>
        /// Order in which AddOverlayToMap adds overlays to the map. The reference is readonly, but
        /// ReorderLayers replaces the contents. Every name it holds is a key of
        /// _floodingMapOverlays, because both the constructor and ReorderLayers only put known keys
        /// in it.
        /// </summary>
        private readonly List<string> _overlaysDisplayOrder;
        #endregion
        /// <summary>
        /// Initializes the component.
        /// </summary>
        public FloodingMapManager()
        {
            //Create overlays
            MeshArcsOverlay = new LayerOverlay();
            MeshLocalAreasOverlay = new LayerOverlay();
            GridExtentOverlay = new LayerOverlay();
            GridOverlay = new LayerOverlay();
            MeshOverlay = new LayerOverlay();
            GridBoundary2DOverlay = new LayerOverlay();
            MeshBoundary2DOverlay = new LayerOverlay();

            //Create InMemoryFeatureLayers.
            GridExtentLayer = new InMemoryFeatureLayer();
            GridLayer = new InMemoryFeatureLayer();
            MeshArcsLayer = new InMemoryFeatureLayer();
            MeshLocalAreasLayer = new InMemoryFeatureLayer();
            MeshLayer = new InMemoryFeatureLayer();
            GridBoundary2DLayer = new InMemoryFeatureLayer();
            MeshBoundary2DLayer = new InMemoryFeatureLayer();
            DomainDefinitionSelectionLayer = new InMemoryFeatureLayer();
            Boundary2DSelectionLayer = new InMemoryFeatureLayer();
            // Starts hidden and, unlike the other layers, is not added to any overlay below.
            MeshNodeLayer = new InMemoryFeatureLayer { IsVisible = false };

            //Add layers into overlays
            GridExtentOverlay.Layers.Add(GridExtentLayer);
            GridOverlay.Layers.Add(GridLayer);
            MeshArcsOverlay.Layers.Add(MeshArcsLayer);
            MeshLocalAreasOverlay.Layers.Add(MeshLocalAreasLayer);
            MeshOverlay.Layers.Add(MeshLayer);
            GridBoundary2DOverlay.Layers.Add(GridBoundary2DLayer);
            MeshBoundary2DOverlay.Layers.Add(MeshBoundary2DLayer);


            //Setup styles.
            GridExtentLayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = AreaStyles.CreateSimpleAreaStyle(
                GeoColor.StandardColors.Transparent, GeoColor.StandardColors.DarkGreen);
            // With ApplyUntilZoomLevel set to Level20, the styles on ZoomLevel01 are used from
            // level 1 through level 20, so one set of styles covers every standard zoom level. The
            // same pattern repeats for each layer below.
            GridExtentLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            // Arcs use the project's MeshArcStyle with a dark green 2-pixel pen. ApplySymbology
            // can later replace it with a plain LineStyle.
            MeshArcsLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle =
                new MeshArcStyle(new GeoPen(GeoColor.StandardColors.DarkGreen, 2));
            MeshArcsLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            MeshLocalAreasLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle =
                PointStyles.CreateSimplePointStyle(PointSymbolType.Circle,
                    GeoColor.StandardColors.Orange, GeoColor.StandardColors.DarkGoldenrod, 6);
            MeshLocalAreasLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            // Grid and mesh layers get both a line style and a transparent-fill area style, but
            // ResetGridLayer and ResetMeshLayer only ever add line features.
            GridLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle =
                LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.SteelBlue, 1, false);
            GridLayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = AreaStyles.CreateSimpleAreaStyle(GeoColor.StandardColors.Transparent, GeoColor.StandardColors.SteelBlue);
            GridLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            MeshLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle =
                LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.SteelBlue, 1, false);
            MeshLayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = AreaStyles.CreateSimpleAreaStyle(GeoColor.StandardColors.Transparent, GeoColor.StandardColors.SteelBlue);
            MeshLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            // Boundary layers get a point style for point and Q/H boundaries and a light coral
            // 4-pixel line for line boundaries. The mesh boundary layer below is set up
            // identically.
            GridBoundary2DLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle =
                PointStyles.CreateSimplePointStyle(PointSymbolType.Circle,
                    GeoColor.StandardColors.BlueViolet, GeoColor.StandardColors.Blue, 2, 8);
            GridBoundary2DLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.LightCoral, 4, false);
            GridBoundary2DLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            MeshBoundary2DLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle =
                PointStyles.CreateSimplePointStyle(PointSymbolType.Circle,
                    GeoColor.StandardColors.BlueViolet, GeoColor.StandardColors.Blue, 2, 8);
            MeshBoundary2DLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.LightCoral, 4, false);
            MeshBoundary2DLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            // Keys must match the names in _overlaysDisplayOrder and the names passed to
            // ApplySymbology and ReorderLayers, which silently ignore unknown names.
            _floodingMapOverlays = new Dictionary<string, LayerOverlay>
            {
                {"MeshArcsOverlay", MeshArcsOverlay},
                {"GridExtentOverlay", GridExtentOverlay},
                {"MeshLocalAreasOverlay", MeshLocalAreasOverlay},
                {"GridOverlay", GridOverlay},
                {"MeshOverlay", MeshOverlay},
                {"GridBoundary2DOverlay", GridBoundary2DOverlay},
                {"MeshBoundary2DOverlay", MeshBoundary2DOverlay}
            };

            // The default draw order: boundaries, grid/mesh lines, then the definition items on top.
            _overlaysDisplayOrder = new List<string>()
            {
                "GridBoundary2DOverlay", 
                "MeshBoundary2DOverlay", 
                "GridOverlay",
                "MeshOverlay",
                "GridExtentOverlay",
                "MeshArcsOverlay",
                "MeshLocalAreasOverlay"
            };

        }

        /// <summary>
        /// Call once after construction and before loading or updating data. It stores the
        /// presenter and flooding service that AddOverlayToMap and the Reset case of
        /// UpdateMeshLocalPolygon depend on.
        /// </summary>
        public void Initialize(MapViewPresenter presenter)
        {
            _mapPresenter = presenter;
            _floodingService = _mapPresenter.WorkItem.Services.Get<IFloodingService>(true);

            // The selection layers use preset library styles, so a selected item draws differently
            // from its normal layer style.
            DomainDefinitionSelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = PointStyles.Capital3;
            DomainDefinitionSelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = LineStyles.Pipeline2;
            DomainDefinitionSelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = AreaStyles.Evergreen2;
            DomainDefinitionSelectionLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            Boundary2DSelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = PointStyles.City1;
            Boundary2DSelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = LineStyles.MajorStreet3;
            Boundary2DSelectionLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            // The cast requires the shared overlay registered under "SelectionOverlay" to be a
            // LayerOverlay; any other overlay type throws InvalidCastException here.
            MapSelectionOverlay = (LayerOverlay)MapToolBase.Overlays["SelectionOverlay"];
            // The two selection layers are added under these keys into a collection shared with
            // the map tools.
            MapSelectionOverlay.Layers.Add("DomainDefinitionSelectionlayer", DomainDefinitionSelectionLayer);
            MapSelectionOverlay.Layers.Add("Boundary2DSelectionlayer", Boundary2DSelectionLayer);
        }



        /// <summary>
        /// Loads the grid mesh layers after Grid and Mesh Graphic Data is loaded
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        public void LoadGridMeshLayers(IFloodingDataContainer dataContainer)
        {
            // The selection is emptied first because every domain feature below is rebuilt. No
            // step refreshes the map, so the caller must refresh. The order matters:
            // ResetGridExtent empties GridLayer, so ResetGridLayer must run after it or the grid
            // lines would be lost. The container, its GridContainer, MdfContainer and
            // MeshDefinition must be non-null, since ResetMeshDefinition dereferences meshDef
            // without a check.
            DomainDefinitionSelectionLayer.InternalFeatures.Clear();

            // Add/Reset Grid Extent
            ResetGridExtent(dataContainer.GridContainer.GridDefinition, false);

            // Add/Reset Mesh Arcs and Local Areas
            ResetMeshDefinition(dataContainer.MdfContainer.MeshDefinition, false);

            //Add/Reset Mesh Nodes and Faces
            ResetMeshLayer(dataContainer.MdfContainer.MeshTopoData, false);

            //Add/Reset Grid Nodes and Faces
            ResetGridLayer(dataContainer.GridContainer.GridTopoData, false);
        }

        /// <summary>
        /// Loads M21 Boundaries after M21Boundary file is loaded
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        public void LoadBoundaryLayers(IFloodingDataContainer dataContainer)
        {
            // Boundary selection is cleared before both boundary layers are rebuilt, and the map
            // is not refreshed here.
            Boundary2DSelectionLayer.InternalFeatures.Clear();

            // Boundaries from M21Container go to the grid boundary layer and those from
            // M21FMContainer go to the mesh boundary layer, each through its own
            // AddBoundaryToLayer overload.
            ResetGridBoundaryLayer(dataContainer.M21Container.Boundaries, false);
            ResetMeshBoundaryLayer(dataContainer.M21FMContainer.Boundaries, false);
        }

        /// <summary>
        /// Recreate grid boundaries from boundaries list. And refresh map by default.
        /// </summary>
        /// <param name="boundaries">The input boundaries</param>
        /// <param name="refreshMap">If it's true, refresh map.</param>
        public void ResetGridBoundaryLayer(IM21BoundaryList boundaries, bool refreshMap = true)
        {
            // Unlike LoadBoundaryLayers, this does not clear Boundary2DSelectionLayer, so a
            // selection can outlive the features it matched. The list is enumerated as key/value
            // pairs, and each boundary is added under its own Id.
            GridBoundary2DLayer.InternalFeatures.Clear();

            foreach (var boundary in boundaries)
            {
                AddBoundaryToLayer(boundary.Value);
            }

            if (refreshMap)
            {
                MapToolBase.MapRefresh(GridBoundary2DOverlay);
            }
        }

        /// <summary>
        /// Recreate mesh boundaries from boundaries list. And refresh map by default.
        /// </summary>
        /// <param name="boundaries">The input boundaries</param>
        /// <param name="refreshMap">If it's true, refresh map.</param>
        public void ResetMeshBoundaryLayer(IM21FMBoundaryList boundaries, bool refreshMap = true)
        {
            // Same as ResetGridBoundaryLayer, but the IM21FMBoundary overload is used, so a line
            // or polygon boundary with a null Location is left out.
            MeshBoundary2DLayer.InternalFeatures.Clear();

            foreach (var boundary in boundaries)
            {
                AddBoundaryToLayer(boundary.Value);
            }

            if (refreshMap)
            {
                MapToolBase.MapRefresh(MeshBoundary2DOverlay);
            }
        }

        /// <summary>
        /// Resets the mesh layer.
        /// </summary>
        /// <param name="meshData">The mesh data.</param>
        public void ResetMeshLayer(IMeshTopoData meshData, bool refreshMap = true)
        {
            // Both layers are emptied before the null/empty check, so null or empty mesh data
            // leaves no edges and no nodes. Only MeshOverlay is refreshed, because MeshNodeLayer
            // belongs to no overlay.
            MeshLayer.InternalFeatures.Clear();
            MeshNodeLayer.InternalFeatures.Clear();
            if (meshData != null && !meshData.IsEmpty)
            {
                // Add mesh nodes first.
                foreach (var meshNode in meshData.Nodes.Values)
                {
                    //Add features
                    var feature = new Feature(new PointShape(meshNode.X, meshNode.Y));
                    // Nodes go into MeshNodeLayer, which is hidden and belongs to no overlay.
                    MeshNodeLayer.InternalFeatures.Add(feature);
                }

                //Add mesh elements
                foreach (var elem in meshData.MeshElemFaces)
                {
                    // Each element face becomes a two-vertex segment from Start to End. These
                    // features get no key, so single edges cannot be removed later; the layer is
                    // only ever rebuilt whole.
                    var vertex = new[]
                    {
                        new Vertex(elem.Start.X, elem.Start.Y),
                        new Vertex(elem.End.X, elem.End.Y)
                    };
                    var feature = new Feature(new LineShape(vertex));
                    MeshLayer.InternalFeatures.Add(feature);
                }
            }

            if (refreshMap)
            {
                MapToolBase.MapRefresh(MeshOverlay);
            }

        }

        /// <summary>
        /// Resets the grid layer.
        /// </summary>
        /// <param name="gridData">The grid data.</param>
        public void ResetGridLayer(IGridTopoData gridData, bool refreshMap = true)
        {
            // Null or empty grid data leaves the layer empty. Each line uses only Coordinates[0]
            // and Coordinates[1], so every line needs at least two coordinates and any further
            // ones are ignored. For example, a horizontal line with coordinates (0,0) and (100,0)
            // becomes one segment.
            GridLayer.InternalFeatures.Clear();

            if (gridData != null && !gridData.IsEmpty)
            {
                // Add horizontal lines
                foreach (var line in gridData.HorizantalLines)
                {
                    var vertexs = new[]
                    {
                        new Vertex(line.Coordinates[0].X, line.Coordinates[0].Y),
                        new Vertex(line.Coordinates[1].X, line.Coordinates[1].Y)
                    };
                    var feature = new Feature(new LineShape(vertexs));
                    GridLayer.InternalFeatures.Add(feature);
                }

                // Add vertical lines
                foreach (var line in gridData.VerticalLines)
                {
                    var vertexs = new[]
                    {
                        new Vertex(line.Coordinates[0].X, line.Coordinates[0].Y),
                        new Vertex(line.Coordinates[1].X, line.Coordinates[1].Y)
                    };
                    var feature = new Feature(new LineShape(vertexs));
                    GridLayer.InternalFeatures.Add(feature);
                }

            }
            if (refreshMap)
            {
                MapToolBase.MapRefresh(GridOverlay);
            }
        }

        /// <summary>
        /// Resets the mesh definition.
        /// </summary>
        /// <param name="meshDef">The mesh definition data.</param>
        public void ResetMeshDefinition(IMeshDefinition meshDef, bool refreshMap = true)
        {
            // meshDef must not be null. Arcs and local areas are rebuilt without refreshing, then
            // both overlays are refreshed in one call. The selection layer is not cleared here.
            ResetMeshArcs(meshDef.Arcs, false);
            ResetLocalArea(meshDef.PolygonIdentifiers, false);

            if (refreshMap)
            {
                MapToolBase.MapRefresh(MeshArcsOverlay, MeshLocalAreasOverlay);
            }
        }

        /// <summary>
        /// Rebuilds every arc as a polyline: First, then the inner Verticies in order, then Last.
        /// For example, First (0,0), one inner vertex (1,1) and Last (2,0) give a three-vertex
        /// line. Each feature is stored under arc.Id so UpdateMeshArc can remove it. AddArcToLayer
        /// builds the same shape, so a change to one must be matched in the other.
        /// </summary>
        private void ResetMeshArcs(IArcList arcList, bool refreshMap = true)
        {
            MeshArcsLayer.InternalFeatures.Clear();

            var vertexes = new List<Vertex>();

            foreach (var arc in arcList.Values)
            {
                vertexes.Clear();
                vertexes.Add(new Vertex(arc.First.X, arc.First.Y));
                foreach (var point in arc.Verticies)
                {
                    vertexes.Add(new Vertex(point.X, point.Y));
                }
                vertexes.Add(new Vertex(arc.Last.X, arc.Last.Y));
                var line = new LineShape(vertexes) {Id = arc.Id};
                MeshArcsLayer.InternalFeatures.Add(arc.Id, new Feature(line));
            }

            if (refreshMap)
            {
                MapToolBase.MapRefresh(MeshArcsOverlay);
            }
        }

        /// <summary>
        /// One point per polygon identifier, at its X,Y and keyed by its Id. UpdateMeshLocalPolygon
        /// uses that key to replace or delete single points.
        /// </summary>
        private void ResetLocalArea(IPolygonIdentifierList polygonIdentifierList, bool refreshMap = true)
        {
            MeshLocalAreasLayer.InternalFeatures.Clear();

            foreach (var polygon in polygonIdentifierList.Values)
            {
                var point = new PointShape(polygon.X, polygon.Y) {Id = polygon.Id};
                MeshLocalAreasLayer.InternalFeatures.Add(polygon.Id, new Feature(point));
            }

            if (refreshMap)
            {
                MapToolBase.MapRefresh(MeshLocalAreasOverlay);
            }
        }

        /// <summary>
        /// Resets the grid extent.
        /// </summary>
        /// <param name="gridDef">The grid definition data.</param>
        public void ResetGridExtent(IGridDefinition gridDef, bool refreshMap = true)
        {
            // GridLayer is emptied before the null check, so even a null gridDef removes the grid
            // lines, while the old extent feature stays. That is why LoadGridMeshLayers calls
            // ResetGridLayer after this method.
            GridLayer.InternalFeatures.Clear();

            if (gridDef == null)
                return;

            // When exactly one extent feature exists and it is selected, its selection copy is
            // removed first, so no highlight of the old extent remains after the rebuild.
            if (GridExtentLayer.InternalFeatures.Count == 1
                && DomainDefinitionSelectionLayer.InternalFeatures.Contains(GridExtentLayer.InternalFeatures[0].Id))
            {
                DomainDefinitionSelectionLayer.InternalFeatures.Remove(GridExtentLayer.InternalFeatures[0].Id);
            }
            GridExtentLayer.InternalFeatures.Clear();

            // CalculateWorkArea returns null for an invalid grid, which leaves the extent layer
            // empty.
            var area = CalculateWorkArea(gridDef);
            if (area != null)
                GridExtentLayer.InternalFeatures.Add(new Feature(area));

            if (refreshMap)
            {
                // GridOverlay is refreshed because its layer was cleared above, and
                // MapSelectionOverlay because the extent's selection copy may have been removed.
                MapToolBase.MapRefresh(GridExtentOverlay, GridOverlay, MapSelectionOverlay);
            }
        }

        /// <summary>
        /// Updates the mesh local polygon.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="polygonIdentifier">The polygon identifier.</param>
        public void UpdateMeshLocalPolygon(FloodingDataChangedAction action,
            IPolygonIdentifier polygonIdentifier)
        {
            // firstly, update mapping data
            switch (action)
            {
                // Clear and Modify both replace the point: the old one is removed by Id and a new
                // one is added at the current X,Y under the same Id. The selection copy is then
                // dropped.
                case FloodingDataChangedAction.Clear:
                case FloodingDataChangedAction.Modify:
                    MeshLocalAreasLayer.InternalFeatures.Remove(polygonIdentifier.Id);
                    MeshLocalAreasLayer.InternalFeatures.Add(polygonIdentifier.Id,
                        new Feature(new PointShape(polygonIdentifier.X, polygonIdentifier.Y)
                        { Id = polygonIdentifier.Id }));
                    if (DomainDefinitionSelectionLayer.InternalFeatures.Contains(polygonIdentifier.Id))
                    {
                        DomainDefinitionSelectionLayer.InternalFeatures.Remove(polygonIdentifier.Id);
                    }
                    break;
                // Insert only adds a point. Unlike Modify, it neither removes an existing feature
                // nor touches the selection.
                case FloodingDataChangedAction.Insert:
                    MeshLocalAreasLayer.InternalFeatures.Add(polygonIdentifier.Id,
                        new Feature(new PointShape(polygonIdentifier.X, polygonIdentifier.Y)
                        { Id = polygonIdentifier.Id }));
                    break;
                case FloodingDataChangedAction.Delete:
                    MeshLocalAreasLayer.InternalFeatures.Remove(polygonIdentifier.Id);
                    if (DomainDefinitionSelectionLayer.InternalFeatures.Contains(polygonIdentifier.Id))
                    {
                        DomainDefinitionSelectionLayer.InternalFeatures.Remove(polygonIdentifier.Id);
                    }
                    break;
                // Reset takes every local-area point off the selection, then rebuilds the whole
                // layer from the flooding service's current mesh definition. The polygonIdentifier
                // argument is not used for this step.
                case FloodingDataChangedAction.Reset:
                    foreach (var feature in MeshLocalAreasLayer.InternalFeatures)
                    {
                        if (DomainDefinitionSelectionLayer.InternalFeatures.Contains(feature.Id))
                        {
                            DomainDefinitionSelectionLayer.InternalFeatures.Remove(feature.Id);
                        }
                    }
                    ResetLocalArea(_floodingService.MeshDefinition.PolygonIdentifiers, false);
                    break;
            }
            // Runs for every action, including actions the switch does not handle.
            MapToolBase.MapRefresh(MeshLocalAreasOverlay, MapSelectionOverlay);

            // then, update temporary in mem obj holders
            switch (action)
            {
                // Only Insert, Delete and Reset notify the in-memory object holders; Clear and
                // Modify send nothing. Reset still passes the single polygonIdentifier to Remove,
                // even though the map step rebuilt every point.
                case FloodingDataChangedAction.Insert:
                    MapToolInMemLayerInteractiveBase.FireInMemObjOperation(InMemObjOperation.AddOrUpdate,
                        polygonIdentifier);
                    break;
                case FloodingDataChangedAction.Delete:
                case FloodingDataChangedAction.Reset:
                    MapToolInMemLayerInteractiveBase.FireInMemObjOperation(InMemObjOperation.Remove,
                        polygonIdentifier);
                    break;
            }
        }

        /// <summary>
        /// Updates the m21 boundary.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="boundary">The boundary.</param>
        public void UpdateM21Boundary(FloodingDataChangedAction action,
            IM21Boundary boundary)
        {
            // firstly, update mapping data
            switch (action)
            {
                // Both insert actions add the boundary to GridBoundary2DLayer through the
                // IM21Boundary overload, keyed by its Id.
                case FloodingDataChangedAction.Insert:
                case FloodingDataChangedAction.InsertNewMemoryObj:
                    AddBoundaryToLayer(boundary);
                    break;
                // Removal only touches GridBoundary2DLayer and its selection copy; the mesh
                // boundary layer is handled by UpdateM21FMBoundary.
                case FloodingDataChangedAction.Delete:
                case FloodingDataChangedAction.DeleteMemoryObj:
                    GridBoundary2DLayer.InternalFeatures.Remove(boundary.Id);
                    if (Boundary2DSelectionLayer.InternalFeatures.Contains(boundary.Id))
                    {
                        Boundary2DSelectionLayer.InternalFeatures.Remove(boundary.Id);
                    }
                    break;
                // Update removes and re-adds the feature so its shape follows any change of type
                // or coordinates, then drops the selection copy. A type that AddBoundaryToLayer
                // does not handle ends up with no feature at all.
                case FloodingDataChangedAction.Update:
                    GridBoundary2DLayer.InternalFeatures.Remove(boundary.Id);
                    AddBoundaryToLayer(boundary);
                    if (Boundary2DSelectionLayer.InternalFeatures.Contains(boundary.Id))
                    {
                        Boundary2DSelectionLayer.InternalFeatures.Remove(boundary.Id);
                    }
                    break;
            }
            // The refresh covers the selection overlay because a selection copy may have been
            // removed above.
            MapToolBase.MapRefresh(GridBoundary2DOverlay, MapSelectionOverlay);

            // then, update temporary in mem obj holders
            switch (action)
            {
                // Update sends no notification. Reset sends Remove even though the map step above
                // makes no change for Reset.
                case FloodingDataChangedAction.Insert:
                case FloodingDataChangedAction.InsertNewMemoryObj:
                    MapToolInMemLayerInteractiveBase.FireInMemObjOperation(InMemObjOperation.AddOrUpdate,
                        boundary);
                    break;
                case FloodingDataChangedAction.Delete:
                case FloodingDataChangedAction.DeleteMemoryObj:
                case FloodingDataChangedAction.Reset:
                    MapToolInMemLayerInteractiveBase.FireInMemObjOperation(InMemObjOperation.Remove,
                        boundary);
                    break;
            }
        }

        /// <summary>
        /// Updates the m21 fm boundary.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="boundary">The boundary.</param>
        public void UpdateM21FMBoundary(FloodingDataChangedAction action,
            IM21FMBoundary boundary)
        {
            // firstly, update mapping data
            switch (action)
            {
                // Insert adds through the IM21FMBoundary overload, which skips a line or polygon
                // boundary whose Location is null.
                case FloodingDataChangedAction.Insert:
                case FloodingDataChangedAction.InsertNewMemoryObj:
                    AddBoundaryToLayer(boundary);
                    break;
                case FloodingDataChangedAction.Delete:
                case FloodingDataChangedAction.DeleteMemoryObj:
                    // Removal is only tried when the mesh boundary layer has features. On an empty
                    // layer Delete does nothing, including to the selection.
                    if (MeshBoundary2DLayer.InternalFeatures.Count > 0)
                    {
                        MeshBoundary2DLayer.InternalFeatures.Remove(boundary.Id);
                        if (Boundary2DSelectionLayer.InternalFeatures.Contains(boundary.Id))
                        {
                            Boundary2DSelectionLayer.InternalFeatures.Remove(boundary.Id);
                        }
                    }
                    break;
                case FloodingDataChangedAction.Update:
                    // Under the same guard, Update on an empty layer neither removes nor adds
                    // anything, so the boundary is not drawn until a later insert or reset.
                    if (MeshBoundary2DLayer.InternalFeatures.Count > 0)
                    {
                        MeshBoundary2DLayer.InternalFeatures.Remove(boundary.Id);
                        AddBoundaryToLayer(boundary);
                        if (Boundary2DSelectionLayer.InternalFeatures.Contains(boundary.Id))
                        {
                            Boundary2DSelectionLayer.InternalFeatures.Remove(boundary.Id);
                        }
                    }
                    break;
            }
            MapToolBase.MapRefresh(MeshBoundary2DOverlay, MapSelectionOverlay);

            // then, update temporary in mem obj holders
            switch (action)
            {
                // Notification follows the same pattern as UpdateM21Boundary: insert actions send
                // AddOrUpdate, deletes and Reset send Remove, and Update sends nothing.
                case FloodingDataChangedAction.Insert:
                case FloodingDataChangedAction.InsertNewMemoryObj:
                    MapToolInMemLayerInteractiveBase.FireInMemObjOperation(InMemObjOperation.AddOrUpdate,
                        boundary);
                    break;
                case FloodingDataChangedAction.Delete:
                case FloodingDataChangedAction.DeleteMemoryObj:
                case FloodingDataChangedAction.Reset:
                    MapToolInMemLayerInteractiveBase.FireInMemObjOperation(InMemObjOperation.Remove,
                        boundary);
                    break;
            }
        }

        /// <summary>
        /// Updates the mesh arc.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="arc">The arc.</param>
        public void UpdateMeshArc(FloodingDataChangedAction action,
            IArc arc)
        {
            // Arcs have no in-memory notification step. Actions other than Insert, Delete and
            // Update only refresh the map.
            switch (action)
            {
                case FloodingDataChangedAction.Insert:
                    AddArcToLayer(arc);
                    break;
                case FloodingDataChangedAction.Delete:
                    MeshArcsLayer.InternalFeatures.Remove(arc.Id);
                    if (DomainDefinitionSelectionLayer.InternalFeatures.Contains(arc.Id))
                    {
                        DomainDefinitionSelectionLayer.InternalFeatures.Remove(arc.Id);
                    }
                    break;
                // The arc is replaced by Id, so its new vertices are drawn, and any selection copy
                // of the old shape is dropped.
                case FloodingDataChangedAction.Update:
                    MeshArcsLayer.InternalFeatures.Remove(arc.Id);
                    AddArcToLayer(arc);
                    if (DomainDefinitionSelectionLayer.InternalFeatures.Contains(arc.Id))
                    {
                        DomainDefinitionSelectionLayer.InternalFeatures.Remove(arc.Id);
                    }
                    break;
            }

            MapToolBase.MapRefresh(MeshArcsOverlay, MapSelectionOverlay);
        }

        /// <summary>
        /// Builds the same First, inner vertices, Last polyline as ResetMeshArcs and stores it
        /// under arc.Id.
        /// </summary>
        private void AddArcToLayer(IArc arc)
        {
            var vertexes = new List<Vertex> {new Vertex(arc.First.X, arc.First.Y)};
            foreach (var point in arc.Verticies)
            {
                vertexes.Add(new Vertex(point.X, point.Y));
            }
            vertexes.Add(new Vertex(arc.Last.X, arc.Last.Y));
            var line = new LineShape(vertexes) {Id = arc.Id};
            MeshArcsLayer.InternalFeatures.Add(arc.Id, new Feature(line));
        }

        /// <summary>
        /// Weir, pump, hydraulic-connection, side-weir, side-pipe, discharge and water-level boundaries
        /// become a two-point line from (FromX, FromY) to (ToX, ToY). A point or Q/H boundary uses
        /// SourceX/SourceY. A polygon boundary becomes a polygon of its LocationList.
        /// </summary>
        private void AddBoundaryToLayer(IM21Boundary boundary)
        {
            var vertexList = new List<Vertex>();
            BaseShape shape = null;
            switch (boundary.BndType)
            {
                case Boundary2DType.Weir:
                case Boundary2DType.Pump:
                case Boundary2DType.Hydraulic_Connection:
                case Boundary2DType.Sideweir:
                case Boundary2DType.Sidepipe:
                case Boundary2DType.Discharge:
                case Boundary2DType.WaterLevel:
                    vertexList.Add(new Vertex(boundary.FromX,boundary.FromY));
                    vertexList.Add(new Vertex(boundary.ToX, boundary.ToY));
                    shape = new LineShape(vertexList) { Id = boundary.Id };
                    break;
                case Boundary2DType.QH_Radiation:
                case Boundary2DType.Point:
                    shape = new PointShape(new Vertex(boundary.SourceX, boundary.SourceY)) { Id = boundary.Id };
                    break;
                case Boundary2DType.Polygon:
                    // Ring vertices follow LocationList order.
                    for (var i = 0; i < boundary.LocationList.Count; i++)
                    {
                        vertexList.Add(new Vertex(boundary.LocationList[i].X, boundary.LocationList[i].Y));
                    }
                    shape = new PolygonShape(new RingShape(vertexList)) { Id = boundary.Id };
                    break;
            }
            // Types not listed in the switch, such as Trunk_Sewer or Closed, leave shape null and
            // add nothing.
            if (shape != null)
            {
                // Feature key is the boundary Id, which the remove calls in UpdateM21Boundary rely
                // on.
                GridBoundary2DLayer.InternalFeatures.Add(boundary.Id, new Feature(shape));
            }
        }

        /// <summary>
        /// Unlike the grid overload, this one also handles Trunk_Sewer and Closed lines. A line or
        /// polygon boundary whose Location is null is skipped entirely, and leaves no feature.
        /// </summary>
        private void AddBoundaryToLayer(IM21FMBoundary boundary)
        {
            List<Vertex> vertexList = new List<Vertex>();
            BaseShape shape = null;
            switch (boundary.BndType)
            {
                case Boundary2DType.Weir:
                case Boundary2DType.Pump:
                case Boundary2DType.Hydraulic_Connection:
                case Boundary2DType.Sideweir:
                case Boundary2DType.Sidepipe:
                case Boundary2DType.Trunk_Sewer:
                case Boundary2DType.Discharge:
                case Boundary2DType.WaterLevel:
                case Boundary2DType.Closed:
                    if (boundary.Location == null) return;
                    // Every point in Location becomes a vertex, not just two endpoints as in the
                    // grid overload. For example, three locations give a line with two segments.
                    for (int i = 0; i < boundary.Location.Length; i++)
                    {
                        vertexList.Add(new Vertex(boundary.Location[i].X, boundary.Location[i].Y));
                    }
                    shape = new LineShape(vertexList) { Id = boundary.Id };
                    break;
                case Boundary2DType.QH_Radiation:
                case Boundary2DType.Point:
                    shape = new PointShape(new Vertex(boundary.SourceX, boundary.SourceY)) { Id = boundary.Id };
                    break;
                case Boundary2DType.Polygon:
                    {
                        if (boundary.Location == null) return;
                        for (int i = 0; i < boundary.Location.Length; i++)
                        {
                            vertexList.Add(new Vertex(boundary.Location[i].X, boundary.Location[i].Y));
                        }
                        shape = new PolygonShape(new RingShape(vertexList)) { Id = boundary.Id };
                    }
                    break;
            }
            if (shape != null)
            {
                // Stored under the boundary Id in MeshBoundary2DLayer, which UpdateM21FMBoundary
                // removes from by that key.
                MeshBoundary2DLayer.InternalFeatures.Add(boundary.Id, new Feature(shape));
            }
        }

        /// <summary>
        /// Gets the mesh area.
        /// </summary>
        /// <param name="x0">The x0.</param>
        /// <param name="y0">The y0.</param>
        /// <param name="x1">The x1.</param>
        /// <param name="y1">The y1.</param>
        /// <returns>Ture for success</returns>
        public bool GetMeshWrokArea(out double x0, out double y0, out double x1, out double y1)
        {
            // Outputs are zeroed first, so a false return leaves all four at 0.
            x0 = 0;
            y0 = 0;
            x1 = 0;
            y1 = 0;

            // Only arcs and local-area points count toward this box; mesh edges and boundaries are
            // ignored. For example, arcs spanning (0,0)-(10,5) plus a local-area point at (12,3)
            // give (0,0)-(12,5).
            RectangleShape boundingRect = null;
            //  Arc
            if (MeshArcsLayer.InternalFeatures.Count > 0)
            {
                // The layer is opened and closed around GetBoundingBox each time it is read.
                MeshArcsLayer.Open();
                boundingRect = MeshArcsLayer.GetBoundingBox();
                MeshArcsLayer.Close();
            }

            if (MeshLocalAreasLayer.InternalFeatures.Count > 0)
            {
                MeshLocalAreasLayer.Open();
                if (boundingRect == null)
                {
                    boundingRect = MeshLocalAreasLayer.GetBoundingBox();
                }
                else
                {
                    boundingRect.ExpandToInclude(MeshLocalAreasLayer.GetBoundingBox());
                }
                MeshLocalAreasLayer.Close();
            }

            // Neither layer has features, so there is no area to report.
            if (boundingRect == null)
                return false;

            x0 = boundingRect.LowerLeftPoint.X;
            y0 = boundingRect.LowerLeftPoint.Y;
            x1 = boundingRect.UpperRightPoint.X;
            y1 = boundingRect.UpperRightPoint.Y;

            return true;
        }

        /// <summary>
        /// Returns null for an invalid grid, and WorkArea must then hold at least four points. The
        /// ring runs WorkArea[1], origin (Easting, Northing), WorkArea[3], WorkArea[2], and back to
        /// WorkArea[1], closing it explicitly; WorkArea[0] is not read. For example, origin (0,0),
        /// [1]=(0,100), [2]=(50,100), [3]=(50,0) give the rectangle
        /// (0,100)-&gt;(0,0)-&gt;(50,0)-&gt;(50,100)-&gt;(0,100).
        /// </summary>
        private PolygonShape CalculateWorkArea(IGridDefinition gridDefinition)
        {
            var ox = gridDefinition.Easting;
            var oy = gridDefinition.Northing;

            if (!gridDefinition.IsGridValid)
                return null;

            var polygon = new PolygonShape();
            var x = gridDefinition.WorkArea[1].X;
            var y = gridDefinition.WorkArea[1].Y;
            var vertex = new Vertex(x, y);

            polygon.OuterRing.Vertices.Add(vertex);

            vertex = new Vertex(ox, oy);
            polygon.OuterRing.Vertices.Add(vertex);

            x = gridDefinition.WorkArea[3].X;
            y = gridDefinition.WorkArea[3].Y;
            vertex = new Vertex(x, y);
            polygon.OuterRing.Vertices.Add(vertex);

            x = gridDefinition.WorkArea[2].X;
            y = gridDefinition.WorkArea[2].Y;
            vertex = new Vertex(x, y);
            polygon.OuterRing.Vertices.Add(vertex);

            vertex = new Vertex(gridDefinition.WorkArea[1].X, gridDefinition.WorkArea[1].Y);
            polygon.OuterRing.Vertices.Add(vertex);

            return polygon;
        }

        public void AddOverlayToMap()
        {
            // Returns without adding anything when no setup accessor is registered or the
            // "Modules" node has 2D overland disabled. The node must be a ProjectSimulationModule,
            // or the cast throws.
            ISetupDataAccessor dataAccessor = _mapPresenter.WorkItem.Services.Get<ISetupDataAccessor>();
            if (dataAccessor == null) return;
            var backNodeData = dataAccessor.GetBackNodeData("Modules");
            var simuSetupData = (ProjectSimulationModule)backNodeData;
            if (!simuSetupData.Enable2DOverland) return;

            // Only overlays named in _overlaysDisplayOrder are added, in list order.
            foreach (var csLayerName in _overlaysDisplayOrder)
            {
                // Overlays are added in _overlaysDisplayOrder order, so the default list adds the
                // boundaries first and the local areas last.
                var layerOverlay = _floodingMapOverlays[csLayerName];
                switch (csLayerName)
                {
                    case "GridOverlay":
                    case "GridExtentOverlay":
                    case "GridBoundary2DOverlay":
                        // A Domain2DType below 4 adds the grid overlays and a value of exactly 4
                        // adds the mesh overlays. Any value above 4 adds neither set.
                        if (_floodingService.FloodingDataContainer.Domain2DType < 4)
                        {
                            MapToolBase.Overlays.Add(csLayerName, layerOverlay);
                        }
                        break;
                    case "MeshOverlay":
                    case "MeshArcsOverlay":
                    case "MeshLocalAreasOverlay":
                    case "MeshBoundary2DOverlay":
                        if (_floodingService.FloodingDataContainer.Domain2DType == 4)
                        {
                            MapToolBase.Overlays.Add(csLayerName, layerOverlay);
                        }
                        break;
                }
            }

        }

        public void ClearLayers()
        {
            // Empties the layer of each of the seven overlays plus the domain selection layer.
            // MeshNodeLayer and Boundary2DSelectionLayer keep their features, and the map is not
            // refreshed.
            foreach (var overlay in _floodingMapOverlays.Values)
            {
                ((InMemoryFeatureLayer)overlay.Layers[0]).InternalFeatures.Clear();
            }
            DomainDefinitionSelectionLayer.InternalFeatures.Clear();
        }

        public RectangleShape GetExtent()
        {
            RectangleShape extentRectangle = null;
            // Unions the bounding boxes of the non-empty layers in the seven overlays and returns
            // null when all are empty. MeshNodeLayer is not included.
            foreach (var feature in _floodingMapOverlays.Values)
            {
                var layer = feature.Layers[0] as InMemoryFeatureLayer;
                RectangleShape rec;
                if (layer.InternalFeatures.Count != 0)
                {
                    layer.Open();
                    rec = layer.GetBoundingBox();
                    layer.Close();
                    if (rec != null)
                    {
                        if (extentRectangle == null)
                        {
                            extentRectangle = rec;
                        }
                        else
                        {
                            extentRectangle.ExpandToInclude(rec);
                        }
                    }
                }
            }

            return extentRectangle;
        }

        public void ApplySymbology(string csLayerName, IProjectSymbologyData symbologyData)
        {
            // Names that are not overlay keys are ignored. Symbology that is not an
            // ISymbologyBasicOptionScope, or has ShowSymbol off, hides the overlay without
            // changing its styles.
            if (_floodingMapOverlays.ContainsKey(csLayerName))
            {
                var basicOptionScope = symbologyData as ISymbologyBasicOptionScope;
                if (basicOptionScope != null && basicOptionScope.ShowSymbol)
                {
                    // The kind of the created style decides which default slot is replaced: point,
                    // line or area. The other slots keep their earlier styles, and a style of
                    // another kind changes nothing but still makes the overlay visible below.
                    var style = SymbologyUtility.CreateBasicStyle(SymbologyHelper.GetDefaultFeatureStyle(symbologyData, basicOptionScope.SymbologyType));
                    var curlayer = (InMemoryFeatureLayer)_floodingMapOverlays[csLayerName].Layers[0];

                    if (style is PointStyle)
                    {
                        curlayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = (PointStyle)style;
                    }
                    else if (style is LineStyle)
                    {
                        // For the arcs overlay, this replaces the MeshArcStyle set in the
                        // constructor.
                        var lineStyle = (LineStyle)style;
                        curlayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = lineStyle;
                    }
                    else if (style is AreaStyle)
                    {
                        curlayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = (AreaStyle)style;
                    }

                    _floodingMapOverlays[csLayerName].IsVisible = true;
                }
                else
                {
                    _floodingMapOverlays[csLayerName].IsVisible = false;
                }
            }
        }

        public void ReorderLayers(List<string> layerOrder)
        {
            // layerOrder is read from its end, so its last name becomes the first one
            // AddOverlayToMap adds. For example, ["MeshOverlay", "GridOverlay"] gives the order
            // GridOverlay, MeshOverlay. Null, empty and unknown names are dropped, and any overlay
            // left out of layerOrder is no longer added by AddOverlayToMap. Overlays already on
            // the map are not moved.
            _overlaysDisplayOrder.Clear();
            for (int i = layerOrder.Count - 1; i >= 0; i--)
            {
                var lyName = layerOrder[i];
                if (!string.IsNullOrEmpty(lyName) && _floodingMapOverlays.ContainsKey(lyName))
                {
                    _overlaysDisplayOrder.Add(lyName);
                }
            }
        }
    }
}
