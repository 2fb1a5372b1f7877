/*
 * Adds 2D flooding boundaries by letting the user draw on the map and turning each finished track
 * into a boundary record. Activation picks a track mode from the selected boundary type, fills a
 * snapping layer with mesh periphery nodes or the outer grid lines, and hooks TrackEnded. When a
 * track ends, the shape becomes a record in the mesh (FM) or grid container and is added to the
 * target layer under the track shape's Id, and an add operation is fired. Disabling first cancels
 * any unfinished polygon or line track so that no boundary is created from it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.MapView.Interface;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolFlooding2DBoundaryAdd : MapToolFlooding2DBoundaryEditBase
    {
        #region Implementation of IMapTool

        /// <summary>
        /// Gets the tool type (e.g. MapToolType.Pan)
        /// </summary>
        public override MapToolType ToolType
        {
            get { return MapToolType.Add2DBoundary; }
        }

        /// <summary>
        /// Executes the need when the tool is activated
        /// </summary>
        protected override bool OnActivated()
        {
            // When the base activation fails, the track mode, handlers and cursor are left
            // untouched.
            if (!base.OnActivated())
                return false;

            ((SnapToLayerTrackInteractiveOverlay)MapToolBase.MapCtrl.TrackOverlay).ToSnapOverlays = null;

            if (snappingFeatureLayer.InternalFeatures.Count > 0)
                ((SnapToLayerTrackInteractiveOverlay)MapToolBase.MapCtrl.TrackOverlay).ToSnapOverlays = new List<FeatureLayer>() { snappingFeatureLayer };

            // Line-type boundaries are drawn as a single straight segment, sources and Q/H relations
            // as a point and inflow areas as a polygon; TrackEnded casts the shape according to this
            // choice.
            switch (MapToolFloodingBoundaryType.BoundaryType)
            {
                case Boundary2DType.NormalDepth:
                case Boundary2DType.Discharge:
                case Boundary2DType.HycomFile:
                case Boundary2DType.Wave:
                case Boundary2DType.NautilusFile:
                case Boundary2DType.WaterLevel:
                case Boundary2DType.Closed:
                    MapToolBase.MapCtrl.TrackOverlay.TrackMode = TrackMode.StraightLine;
                    break;
                case Boundary2DType.QH_Radiation:
                case Boundary2DType.Source:
                    MapToolBase.MapCtrl.TrackOverlay.TrackMode = TrackMode.Point;
                    break;
                case Boundary2DType.InflowPolygon:
                    MapToolBase.MapCtrl.TrackOverlay.TrackMode = TrackMode.Polygon;
                    break;
            }

            // Removing before adding keeps a single TrackEnded subscription for this handler when
            // the tool is activated more than once.
            MapToolBase.MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            MapToolBase.MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;

            // Mouse-move handling is detached at start; MapHook_KeyUp detaches it again whenever
            // Shift is released.
            MapToolBase.MapCtrl.MouseMove -= MapHook_MouseMove;
            MapToolBase.MapCtrl.Cursor = Cursors.Cross;
            ((SnapToLayerTrackInteractiveOverlay)MapToolBase.MapCtrl.TrackOverlay).DefaultMapCursor = Cursors.Cross;

            return true;
        }

        /// <summary>
        /// Executes the need when the tool is disabled
        /// </summary>
        protected override void OnDisabled()
        {
            // Cancelling runs while TrackEnded is still attached; CancelEditing detaches it during
            // the forced finish, so an unfinished polygon or line is discarded rather than turned
            // into a boundary.
            CancelEditing();

            // Track mode None stops the overlay from collecting further clicks for this tool.
            MapToolBase.MapCtrl.TrackOverlay.TrackMode = TrackMode.None;
            MapToolBase.MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;

            MapToolBase.MapCtrl.Cursor = Cursors.Default;

            base.OnDisabled();
        }

        #endregion

        protected override void InitializeSnappingLayer()
        {
            // Mesh (FM) models snap to every node of every periphery node list, each added as a
            // point feature; grid models snap to the outer border lines.
            if (FMModel)
            {
                List<List<IMeshNode>> labelNodes = MapToolBase.floodingService.FloodingDataContainer.MdfContainer.MeshTopoData.MeshDomainPeripheryNodes;
                if (labelNodes == null)
                    return;

                foreach (List<IMeshNode> oneKind in labelNodes)
                {
                    foreach (IMeshNode meshNode in oneKind)
                    {
                        snappingFeatureLayer.InternalFeatures.Add(new Feature(new Vertex(meshNode.X, meshNode.Y)));
                    }
                }
            }
            else
            {
                if (MapToolBase.floodingService.FloodingDataContainer.GridContainer.GridTopoData.IsEmpty)
                    return;

                IList<ILineString> borderLines = MapToolBase.floodingService.FloodingDataContainer.GridContainer.GridTopoData.HorizantalLines;
                // Only the first and last horizontal lines, and below the first and last vertical
                // lines, are added, i.e. the outer edges of the grid; a grid with one line in a
                // direction adds that line twice.
                snappingFeatureLayer.InternalFeatures.Add(new Feature(new LineShape(borderLines[0].AsBinary())));
                snappingFeatureLayer.InternalFeatures.Add(new Feature(new LineShape(borderLines[borderLines.Count - 1].AsBinary())));

                borderLines = MapToolBase.floodingService.FloodingDataContainer.GridContainer.GridTopoData.VerticalLines;
                snappingFeatureLayer.InternalFeatures.Add(new Feature(new LineShape(borderLines[0].AsBinary())));
                snappingFeatureLayer.InternalFeatures.Add(new Feature(new LineShape(borderLines[borderLines.Count - 1].AsBinary())));
            }
            // Base setup runs after the snapping features have been added.
            base.InitializeSnappingLayer();
        }

        protected override void MapHook_KeyUp(object sender, KeyEventArgs e)
        {
            base.MapHook_KeyUp(sender, e);

            if (e.KeyCode == Keys.ShiftKey)
                MapToolBase.MapCtrl.MouseMove -= MapHook_MouseMove;
        }

        /// <summary>
        /// Turns a finished track into a boundary; the shape type is fixed by the track mode chosen
        /// in OnActivated, so the casts below rely on the boundary type not changing between
        /// activation and the end of the track.
        /// </summary>
        private void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            // The drawn track is cleared so that only the feature added to the target layer at the
            // end stays on screen.
            MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Open();
            MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
            MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Close();

            // The flag stays true until the container updates and the add notification below are
            // done.
            MapToolBase.MapPresenter.UpdateFloodingDataFromMap = true; //just to distinguish from import bnds
            BaseShape trackShape = null;
            if (FMModel)
            {
                IM21FMBoundary fmBnd = null;
                // Undo recording is paused only while the record's fields are filled in; the
                // record is added to the container after recording resumes.
                MapToolBase.floodingService.FloodingUndoManager.BeginDisableUndoRecord();
                switch (MapToolFloodingBoundaryType.BoundaryType)
                {
                    case Boundary2DType.NormalDepth:
                    case Boundary2DType.Discharge:
                    case Boundary2DType.HycomFile:
                    case Boundary2DType.Wave:
                    case Boundary2DType.NautilusFile:
                    case Boundary2DType.WaterLevel://1D-2D bnds
                    case Boundary2DType.Closed:
                        var lineShape = (LineShape)e.TrackShape;
                        // The straight line's two end points are passed to GetBoundaryMeshNodes; a
                        // null result means no record and no map feature are created.
                        IMeshNode[] bndNodes = GetBoundaryMeshNodes(lineShape.Vertices[0], lineShape.Vertices[1]);
                        if (bndNodes != null)
                        {
                            fmBnd = MapToolBase.floodingService.M21FMContainer.Boundaries.CreateItemObj(e.TrackShape.Id);
                            fmBnd.BndType = MapToolFloodingBoundaryType.BoundaryType;
                            fmBnd.Location = bndNodes;

                            // The drawn segment is replaced by a polyline through the returned
                            // mesh nodes, e.g. three nodes give a three-vertex line, and it keeps
                            // the track shape's Id so the map feature and the boundary record
                            // share one key, which the delete tool relies on.
                            var bndLine = new LineShape { Id = e.TrackShape.Id };
                            foreach (IMeshNode bndNode in bndNodes)
                            {
                                bndLine.Vertices.Add(new Vertex(bndNode.X, bndNode.Y));
                            }
                            trackShape = bndLine;
                        }
                        break;
                    case Boundary2DType.QH_Radiation:
                    case Boundary2DType.Source://point bnds
                        var pointShape = (PointShape)e.TrackShape;
                        trackShape = pointShape;
                        // Point boundaries store only the clicked coordinates as the source
                        // location.
                        fmBnd = MapToolBase.floodingService.M21FMContainer.Boundaries.CreateItemObj(e.TrackShape.Id);
                        fmBnd.BndType = MapToolFloodingBoundaryType.BoundaryType;
                        fmBnd.SourceX = pointShape.X;
                        fmBnd.SourceY = pointShape.Y;
                        break;
                    case Boundary2DType.InflowPolygon://polygon bnds
                        // As on the grid, an inflow polygon gets a boundary record with its type and
                        // the vertices of its ring.
                        trackShape = e.TrackShape as PolygonShape;
                        fmBnd = MapToolBase.floodingService.M21FMContainer.Boundaries.CreateItemObj(e.TrackShape.Id);
                        fmBnd.BndType = MapToolFloodingBoundaryType.BoundaryType;
                        // Each ring vertex is wrapped in a RingVertex so the coordinates fit the
                        // IMeshNode array that Location expects.
                        fmBnd.Location = ((PolygonShape)trackShape).OuterRing.Vertices.Select(v => (IMeshNode)new RingVertex { X = v.X, Y = v.Y }).ToArray();
                        break;
                }
                MapToolBase.floodingService.FloodingUndoManager.EndDisableUndoRecord();

                if (fmBnd != null)
                {
                    MapToolBase.floodingService.M21FMContainer.Boundaries.AddBoundary(fmBnd);
                }
                // Fires even when fmBnd is null, as for lines without mesh nodes.
                FireInMemObjOperation(InMemObjOperation.Add, fmBnd);
            }
            else
            {
                // On the grid a boundary record is always created and added, including for inflow
                // polygons, which keep the vertices of their ring.
                IM21Boundary grdBnd = MapToolBase.floodingService.M21Container.Boundaries.CreateItemObj(e.TrackShape.Id);
                MapToolBase.floodingService.FloodingUndoManager.BeginDisableUndoRecord();
                grdBnd.BndType = MapToolFloodingBoundaryType.BoundaryType;
                switch (MapToolFloodingBoundaryType.BoundaryType)
                {
                    case Boundary2DType.NormalDepth:
                    case Boundary2DType.Discharge:
                    case Boundary2DType.HycomFile:
                    case Boundary2DType.Wave:
                    case Boundary2DType.NautilusFile:
                    case Boundary2DType.WaterLevel://1D-2D bnds line
                        var lineShape = (LineShape)e.TrackShape;
                        // Grid line boundaries keep just the two end points as drawn; unlike the
                        // mesh branch, no nodes are looked up.
                        grdBnd.FromX = lineShape.Vertices[0].X;
                        grdBnd.FromY = lineShape.Vertices[0].Y;
                        grdBnd.ToX = lineShape.Vertices[1].X;
                        grdBnd.ToY = lineShape.Vertices[1].Y;
                        trackShape = lineShape;
                        break;
                    case Boundary2DType.QH_Radiation:
                    case Boundary2DType.Source://point bnds
                        var pointShape = (PointShape)e.TrackShape;
                        trackShape = pointShape;
                        grdBnd.BndType = MapToolFloodingBoundaryType.BoundaryType;
                        grdBnd.SourceX = pointShape.X;
                        grdBnd.SourceY = pointShape.Y;
                        break;
                    case Boundary2DType.InflowPolygon://polygon bnds
                        trackShape = e.TrackShape;
                        // The ring vertices are copied as coordinates into the record's location
                        // list in ring order.
                        foreach (Vertex vertex in ((PolygonShape)trackShape).OuterRing.Vertices)
                            grdBnd.LocationList.Add(new Coordinate(vertex.X, vertex.Y));
                        break;
                }
                MapToolBase.floodingService.FloodingUndoManager.EndDisableUndoRecord();

                MapToolBase.floodingService.M21Container.Boundaries.AddBoundary(grdBnd);
                FireInMemObjOperation(InMemObjOperation.Add, grdBnd);
            }

            MapToolBase.MapPresenter.UpdateFloodingDataFromMap = false;

            // The feature is keyed by the shape Id, the same Id used to create the record; when no
            // shape was produced, such as a mesh line without boundary nodes, nothing is added.
            if (trackShape != null)
                TargetLayer.InternalFeatures.Add(trackShape.Id, new Feature(trackShape));
            // Only the target overlay is redrawn.
            MapToolBase.MapCtrl.Refresh(TargetOverlay);
        }

        /// <summary>
        /// Does nothing unless a track has started, and also nothing in StraightLine or Point mode,
        /// since only polygon and line tracks are ended here.
        /// </summary>
        protected override void CancelEditing()
        {
            if (!((SnapToLayerTrackInteractiveOverlay)MapToolBase.MapCtrl.TrackOverlay).IsTrackStarted)
                return;

            if (MapToolBase.MapCtrl.TrackOverlay.TrackMode == TrackMode.Polygon || MapToolBase.MapCtrl.TrackOverlay.TrackMode == TrackMode.Line)
            {
                //a special tric used to cancel track editing
                MapToolBase.MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
                // A polygon track gets an extra simulated click before the double click that ends
                // it; both reach the overlay while TrackEnded is detached, so no boundary results.
                if (MapToolBase.MapCtrl.TrackOverlay.TrackMode == TrackMode.Polygon)
                {
                    MapToolBase.MapCtrl.TrackOverlay.MouseClick(new InteractionArguments());
                }
                MapToolBase.MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());
                MapToolBase.MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;

                // The leftover track is then erased, the overlay's tracking status reset and the
                // track overlay redrawn.
                MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Open();
                MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
                MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.Close();
                ((SnapToLayerTrackInteractiveOverlay)MapToolBase.MapCtrl.TrackOverlay).ResetStatus();
                MapToolBase.MapCtrl.Refresh(MapToolBase.MapCtrl.TrackOverlay);
            }
        }

        /// <summary>
        /// Boundaries are committed as soon as each track ends, so there is nothing left to commit.
        /// </summary>
        protected override void CommitEditing()
        {
            //do nothing here
        }

        /// <summary>A vertex of a drawn polygon boundary, kept in the mesh boundary's location.</summary>
        private class RingVertex : IMeshNode
        {
            public double X { get; set; }

            public double Y { get; set; }
        }
    }
}
