/*
 * A map editing tool that turns shapes drawn on the map into new records in the WD model tables.
 * On activation it picks a track mode (point, line or polygon) and the layers to snap to, based on
 * the active table's name, then subscribes to the track overlay's TrackEnded event. When a track
 * ends, the handler clears the drawn sketch and passes the shape to UpdateDataBase, which inserts
 * the record. For pipes and node tables, UpdateDataBase also uses the overlay's SnappedStartInfo
 * and SnappedEndInfo to link or split pipes and to fill their from and to node ids. The Ctrl key
 * toggles the overlay's consecutive link mode while drawing lines, and cancel and commit both
 * finish an open track by simulating mouse input on the overlay.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using LANNOLOR.Welrilio.SharedComponents;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools.WDTools
{
    /// <summary>
    /// Map tool for Creating WD object
    /// </summary>
    internal class MapToolWDCreator : MapToolEditBase
    {
        #region Fields

        /// <summary>
        /// Gets the type of the map tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.CreateWD; }
        }

        /// <summary>
        /// The only model this tool belongs to is WD.
        /// </summary>
        protected override MUModelOption[] BelongingModels
        {
            get
            {
                return new[]
                {
                    MUModelOption.WD,
                }; 
            }
        }

        /// <summary>
        /// Always true for this tool.
        /// </summary>
        protected override bool IsSharedUIItem
        {
            get { return true; }
        }

        #endregion
        #region Protected Methods
        /// <summary>
        /// Returns false without changing the overlay when base activation fails, and otherwise
        /// returns true once the overlay is configured for the active table.
        /// </summary>
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            // The cast assumes the map's track overlay is a SnapToLayerTrackInteractiveOverlay,
            // and it throws if it is not.
            var overlay = (SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay;
            // Resets the snapping callback so one set by an earlier node-table activation does not
            // carry over to tables that set none.
            overlay.IsNeedToSnapping = null;

            switch (MuTable.TableName)
            {
                // Demand allocations and stations are drawn as single points, with no snap layers
                // set here.
                case "mw_DemAlloc":
                case "m_Station":
                    MapCtrl.TrackOverlay.TrackMode = TrackMode.Point;
                    break;

                // Node tables are drawn as points that snap to pipes, and OnIsNeedToSnapping
                // decides whether a snap to a pipe end counts.
                case "mw_Junction":
                case "mw_Tank":
                case "mw_Pump":
                case "mw_Valve":
                    MapCtrl.TrackOverlay.TrackMode = TrackMode.Point;
                    overlay.ToSnapOverlays = new List<FeatureLayer> { GetDbTargetLayer("mw_Pipe") }; // add snap to layer
                    overlay.IsNeedToSnapping = OnIsNeedToSnapping;
                    break;

                // Pipes snap to all four node layers and to other pipes, and consecutive mode
                // starts off until Ctrl is pressed.
                case "mw_Pipe":
                    overlay.ToSnapOverlays = new List<FeatureLayer>
                        {
                            GetDbTargetLayer("mw_Junction"),
                            GetDbTargetLayer("mw_Tank"),
                            GetDbTargetLayer("mw_Pump"),
                            GetDbTargetLayer("mw_Valve"),
                            GetDbTargetLayer("mw_Pipe"),
                        }; // add snap to layer
                    MapCtrl.TrackOverlay.TrackMode = TrackMode.Line;
                    overlay.LinkBaseConsecutiveMode = false;
                    break;

                // Pump stations are polygons that snap only to the tool's own target layer.
                case "mw_PumpStation":
                    overlay.ToSnapOverlays = new List<FeatureLayer> { TargetDbLayer }; // add snap to layer
                    MapCtrl.TrackOverlay.TrackMode = TrackMode.Polygon;
                    break;

                // Any other table name stops activation with an exception, so UpdateDataBase never
                // sees an unknown table.
                default:
                    throw new System.InvalidOperationException("invalid layer.");
            }

            // The TrackEnded handler is removed before it is added, so repeated activations leave
            // exactly one subscription.
            MapCtrl.MouseMove -= MapHook_MouseMove;
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;
            MapCtrl.Cursor = Cursors.Cross;
            overlay.DefaultMapCursor = Cursors.Cross;
            return true;
        }

        /// <summary>
        /// CancelEditing runs first, while TrackMode still holds the line or polygon mode it
        /// checks. The overlay is then reset and the handler detached.
        /// </summary>
        protected override void OnDisabled()
        {
            CancelEditing();
           
            MapCtrl.TrackOverlay.TrackMode = TrackMode.None;
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).ToSnapOverlays = null;
            ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).LinkBaseConsecutiveMode = false;
            MapCtrl.Cursor = Cursors.Default;

            base.OnDisabled();
        }

        /// <summary>
        /// Snaps to a pipe's vertex or edge always give true. For a pipe end, the result is true
        /// only when that end's node field is empty or its node id resolves to no node.
        /// </summary>
        private bool OnIsNeedToSnapping(SnappingTargetInfo arg)
        {
            // if point is snapped to the line and reach vertex or edge, not need further snapping
            if (arg.SnappedPosition == SnappingPosition.LineVertex
                || arg.SnappedPosition == SnappingPosition.LineEdge)
                return true;

            // LineStart reads _FromNodeID and any other end position reads _ToNodeID. So snapping
            // to the end of pipe P whose _ToNodeID is empty yields true.
            var fromTotoNodeFieldName = arg.SnappedPosition == SnappingPosition.LineStart ? "_FromNodeID" : "_ToNodeID";
            var nodeId = MuTable.DataTables["mw_Pipe"].GetString(arg.SnappedMuid, fromTotoNodeFieldName);
            return string.IsNullOrEmpty(nodeId) 
                || ((IMUFromToNodesTable)MuTable.DataTables["mw_Pipe"]).FromToNodeTable(nodeId) == null;
        }
        #endregion Protected Methods

        /// <summary>
        /// Ignores bSet and always shows the cross cursor.
        /// </summary>
        protected override void SetToolCursor(bool bSet)
        {
            MapCtrl.Cursor = Cursors.Cross;
        }

        /// <summary>
        /// Consecutive mode only applies to line drawing, so Ctrl is ignored in point and polygon
        /// modes. The base handler still runs afterwards.
        /// </summary>
        protected override void MapHook_KeyDown(object sender, KeyEventArgs e)
        {
            if (MapCtrl.TrackOverlay.TrackMode == TrackMode.Line && e.KeyCode == Keys.ControlKey)
            {
                // hold control key to enable consecutive mode
                ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).LinkBaseConsecutiveMode = true;
            }
            base.MapHook_KeyDown(sender, e);
        }

        /// <summary>
        /// Releasing Ctrl turns consecutive mode off again. A pipe inserted after that no longer
        /// reports its muid back to the overlay.
        /// </summary>
        protected override void MapHook_KeyUp( object sender, KeyEventArgs e )
        {
            if (MapCtrl.TrackOverlay.TrackMode == TrackMode.Line && e.KeyCode == Keys.ControlKey)
            {
                // release control key to disable consecutive mode
                ((SnapToLayerTrackInteractiveOverlay) MapCtrl.TrackOverlay).LinkBaseConsecutiveMode = false;
            }
            base.MapHook_KeyUp(sender, e);   
        }

        #region Private Methods

        /// <summary>
        /// Does nothing unless a track has started. Point tracks are left alone, and line or
        /// polygon tracks are finished and then discarded.
        /// </summary>
        protected override void CancelEditing()
        {
            if (!((SnapToLayerTrackInteractiveOverlay) MapCtrl.TrackOverlay).IsTrackStarted)
                return;

            // The handler is detached while the track is forced to finish, so the abandoned shape
            // is not written to the database.
            if (MapCtrl.TrackOverlay.TrackMode == TrackMode.Polygon
                || MapCtrl.TrackOverlay.TrackMode == TrackMode.Line)
            {
                // don't raise the TrackEnded event
                MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;

                // A polygon gets one extra click before the double-click that ends it.
                if (MapCtrl.TrackOverlay.TrackMode == TrackMode.Polygon)
                {
                    MapCtrl.TrackOverlay.MouseClick(new InteractionArguments());
                }

                MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());

                // The handler is reattached so later tracks are saved again.
                MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;

                // remove last track shape
                MapCtrl.TrackOverlay.TrackShapeLayer.Open();
                MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
                MapCtrl.TrackOverlay.TrackShapeLayer.Close();
                // Redraws the track overlay so the cleared sketch disappears from the map.
                MapCtrl.Refresh(MapCtrl.TrackOverlay);
            }
        }

        /// <summary>
        /// When shapes are pending, the simulated double-click ends the track with the handler
        /// attached, so TrackEnded fires and the shape is saved.
        /// </summary>
        protected override void CommitEditing()
        {
            if (MapCtrl.TrackOverlay.IsEmpty)
                return;

            MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());
        }
        #endregion

        #region Event processing - TrackOverlay_TrackEnded
        /// <summary>
        /// The sketch is cleared before the null check, so it disappears even when there is no
        /// target layer to write to.
        /// </summary>
        private void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            // clear the track shapes
            MapCtrl.TrackOverlay.TrackShapeLayer.Open();
            MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
            MapCtrl.TrackOverlay.TrackShapeLayer.Close();

            if (TargetDbLayer == null)
                return;

            UpdateDataBase(e.TrackShape);
        }
        #endregion Event processing - TrackOverlay_TrackEnded

        #region Data Handling - UpdateDataBase

        /// <summary>
        /// Updates the data base.
        /// </summary>
        /// <param name="shape">The input shape.</param>
        /// <returns>Database Command</returns>
        protected override IDBCommand UpdateDataBase(object shape)
        {
            // Builds the vertex list from the shape and inserts it into MuTable. It returns the
            // insert, split or transaction command, or null when a pipe is refused or the table
            // matches no case. Pipe inserts run inside one transaction together with any node
            // inserts they need.
            IDBCommand cmd = null;

            // Convert shape to target layer type
            // For now all shapes are 2D, no vertical coordinate value
            var vertices = new List<Point2D>();
            // Starts null and is filled by InsertByCommand through ref with the new record's muid.
            // Later steps use it to link the new node or pipe.
            string muid = null;
            var overlay = (SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay;
            switch (MuTable.TableName)
            {
                case "mw_DemAlloc":
                case "m_Station":
                    // The shape is cast directly to PointShape, which the point track mode set on
                    // activation provides.
                    vertices.Add(new Point2D { X = ((PointShape)shape).X, Y = ((PointShape)shape).Y });
                    cmd = MuTable.InsertByCommand(ref muid, vertices);
                    break;

                case "mw_Junction":
                case "mw_Tank":
                case "mw_Pump":
                case "mw_Valve":
                    {
                        var shapeTemp = (PointShape)shape;
                        var point = new Point2D { X = shapeTemp.X, Y = shapeTemp.Y };
                        vertices.Add(point);

                        // With no snap, the node is inserted on its own and no pipe is touched.
                        if (overlay.SnappedStartInfo == null) // not snapped to the pipe, just create one Junction node
                        {
                            cmd = MuTable.InsertByCommand(ref muid, vertices);
                            break;
                        }

                        // or snapped to the pipe, check if pipe should be split, default is to snap
                        if (overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex
                            || overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineEdge)
                        { // snapping position is middle of the pipe, check if split should be done
                            // A node dropped on a pipe's vertex or edge asks whether to split that
                            // pipe. Choosing No inserts the node unconnected.
                            var result = MessageBox.Show("You are creating a node at mid of another link. \r\nWould you like to split the link at the node?", 
                                "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            if (result == DialogResult.Yes)
                            {
                                var snapTableName = overlay.SnappedStartInfo.SnappedTableName;
                                var snapMuid = overlay.SnappedStartInfo.SnappedMuid;
                                var snapFeature = GetDbTargetLayer("mw_Pipe").GetFeature(snapMuid);
                                var snapPipe = (LineShape) snapFeature.GetShape();
                                // True means the node sits on an existing vertex of the pipe, and
                                // false means it sits on an edge between vertices.
                                var mode = overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex;
                                string createdNodeId = null;
                                string createdLinkId = null;
                                string otherLinkId = null;
                                // SplitLinkBase is given the active table's name, so the node
                                // created at the split point is of the type being drawn, such as a
                                // tank.
                                cmd = MapUtils.SplitLinkBase((IMUFromToNodesTable)MuTable.DataTables[snapTableName], MuTable.TableName, snapPipe, shapeTemp, mode,
                                    ref createdNodeId, ref createdLinkId, ref otherLinkId, true);
                            }
                            else
                            {
                                // nothing else to do but create new one Junction node
                                cmd = MuTable.InsertByCommand(ref muid, vertices);
                            }
                        }
                        else // snapping position is start/end node of the pipe, just update it's from/to node information like snap to end nodes
                        {
                            // Snapping to a pipe end attaches the new node to that end instead of
                            // splitting the pipe.
                            var snapTableName = overlay.SnappedStartInfo.SnappedTableName;
                            var snapMuid = overlay.SnappedStartInfo.SnappedMuid;
                            var fromTupNodeFieldName = overlay.SnappedStartInfo.SnappedPosition ==
                                                       SnappingPosition.LineStart
                                                           ? "_FromNodeID"
                                                           : "_ToNodeID";
                            // Inserting the node and writing its muid into the pipe's _FromNodeID
                            // or _ToNodeID happen in one transaction. The command returned by
                            // EndTransaction is this case's result.
                            MuTable.DataTables.BeginTransaction();
                            MuTable.InsertByCommand(ref muid, vertices);
                            MuTable.DataTables[snapTableName].SetValueByCommand(snapMuid, fromTupNodeFieldName, muid);
                            cmd = (IDBCommand)MuTable.DataTables.EndTransaction();
                        }
                    }
                    break;

                case "mw_Pipe":

                    // A pipe whose start and end both land mid-way on the same pipe is refused
                    // before any transaction begins, and null is returned.
                    if (overlay.SnappedStartInfo != null && overlay.SnappedEndInfo != null)
                    {
                        if (overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineEdge
                            || overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex)
                        {
                            if (overlay.SnappedStartInfo.SnappedMuid == overlay.SnappedEndInfo.SnappedMuid)
                            {
                                MessageBox.Show("Invalid operation: \r\nCan not split the same pipe with start and end node.",
                                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return null;
                            }
                        }
                    }

                    // Every vertex of the drawn polyline is kept in order, so the first and last
                    // vertices are the pipe's start and end.
                    var polyline = (LineShape)shape;
                    vertices.AddRange(from t in polyline.Vertices
                                      select new Point2D(t.X, t.Y));

                    // The node inserts, pipe splits and end-field updates below, plus the pipe
                    // insert, all fall inside this transaction until EndTransaction.
                    MuTable.DataTables.BeginTransaction();

                    // Add from link base, if the link base connected with this link base, split it
                    var fromNodeId = string.Empty;
                    // An unsnapped start leaves fromNodeId as the empty string.
                    if (overlay.SnappedStartInfo != null)
                    {
                        switch (overlay.SnappedStartInfo.SnappedPosition)
                        {
                            case SnappingPosition.Point:
                                // Snapping to a node uses that node's muid directly as the start
                                // node.
                                fromNodeId = overlay.SnappedStartInfo.SnappedMuid;
                                break;

                            case SnappingPosition.LineVertex:
                            case SnappingPosition.LineEdge:
                                // If the user declines the split, fromNodeId stays empty and the
                                // other pipe is left unchanged.
                                var promptResult = MessageBox.Show("You are creating a link starting at mid of another link. \r\nWould you like to split the link at starting node?", 
                                    "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (promptResult == DialogResult.Yes)
                                {
                                    var snapTableName = overlay.SnappedStartInfo.SnappedTableName;
                                    var snapMuid = overlay.SnappedStartInfo.SnappedMuid;
                                    var feature = GetDbTargetLayer(snapTableName).GetFeature(snapMuid);
                                    var shapeTemp = (LineShape)feature.GetShape();
                                    var vertextType = overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex;

                                    // The split happens at the new pipe's first vertex, and a
                                    // junction is always what gets created there.
                                    var firstPointShape = new PointShape(polyline.Vertices.First());

                                    string createdNodeId = null;
                                    string createdLinkId = null;
                                    string otherLinkId = null;
                                    MapUtils.SplitLinkBase((IMUFromToNodesTable)MuTable.DataTables[snapTableName], "mw_Junction", shapeTemp, firstPointShape, vertextType,
                                        ref createdNodeId, ref createdLinkId, ref otherLinkId, true);
                                    fromNodeId = createdNodeId;
                                }
                                break;

                            // Snapping to another pipe's end creates a junction at that pipe's own
                            // end vertex, not at the drawn point. The junction is then written
                            // into that pipe's from or to field.
                            case SnappingPosition.LineStart:
                            case SnappingPosition.LineEnd:
                                {
                                    var snapTableName = overlay.SnappedStartInfo.SnappedTableName;
                                    var snapMuid = overlay.SnappedStartInfo.SnappedMuid;
                                    var feature = GetDbTargetLayer(snapTableName).GetFeature(snapMuid);
                                    var shapeTemp = (LineShape)feature.GetShape();
                                    var targetPoint = overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineStart
                                                          ? new Point2D(shapeTemp.Vertices.First().X, shapeTemp.Vertices.First().Y)
                                                          : new Point2D(shapeTemp.Vertices.Last().X, shapeTemp.Vertices.Last().Y);

                                    fromNodeId = null;
                                    // fromNodeId was set to null just above, so InsertByCommand
                                    // fills it with the new junction's muid.
                                    MuTable.DataTables["mw_Junction"].InsertByCommand(ref fromNodeId, new List<Point2D> { targetPoint });
                                    var fromTupNodeFieldName = overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineStart ? "_FromNodeID" : "_ToNodeID";
                                    MuTable.DataTables[snapTableName].SetValueByCommand(snapMuid, fromTupNodeFieldName, fromNodeId, null, true, true);
                                }
                                break;
                        }
                    }

                    // The end is resolved the same way as the start, but from SnappedEndInfo and
                    // the polyline's last vertex.
                    var toNodeId = string.Empty;
                    if (overlay.SnappedEndInfo != null)
                    {
                        switch (overlay.SnappedEndInfo.SnappedPosition)
                        {
                            case SnappingPosition.Point:
                                toNodeId = overlay.SnappedEndInfo.SnappedMuid;
                                break;

                            case SnappingPosition.LineVertex:
                            case SnappingPosition.LineEdge:
                                // For example, ending on the edge of pipe P2 and answering Yes
                                // splits P2 there. The junction created by the split becomes
                                // toNodeId.
                                var promptResult = MessageBox.Show("You are creating a link ending at mid of another link. \r\nWould you like to split the link at ending node?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (promptResult == DialogResult.Yes)
                                {
                                    var snapTableName = overlay.SnappedEndInfo.SnappedTableName;
                                    var snapMuid = overlay.SnappedEndInfo.SnappedMuid;
                                    var feature = GetDbTargetLayer(snapTableName).GetFeature(snapMuid);
                                    var shapeTemp = (LineShape)feature.GetShape();
                                    var vertextType = overlay.SnappedEndInfo.SnappedPosition == SnappingPosition.LineVertex;

                                    // The split point is the last vertex of the drawn polyline.
                                    var targetPointShape = new PointShape(polyline.Vertices.Last());

                                    string createdNodeId = null;
                                    string createdLinkId = null;
                                    string otherLinkId = null;
                                    MapUtils.SplitLinkBase((IMUFromToNodesTable)MuTable.DataTables[snapTableName], "mw_Junction", shapeTemp, targetPointShape, vertextType,
                                        ref createdNodeId, ref createdLinkId, ref otherLinkId, true);
                                    toNodeId = createdNodeId;
                                }
                                break;

                            // Mirrors the start case. It inserts a junction at the snapped pipe's
                            // end vertex and links that pipe to it.
                            case SnappingPosition.LineStart:
                            case SnappingPosition.LineEnd:
                                {
                                    var snapTableName = overlay.SnappedEndInfo.SnappedTableName;
                                    var snapMuid = overlay.SnappedEndInfo.SnappedMuid;
                                    var feature = GetDbTargetLayer(snapTableName).GetFeature(snapMuid);
                                    var shapeTemp = (LineShape)feature.GetShape();
                                    var targetPoint = overlay.SnappedEndInfo.SnappedPosition == SnappingPosition.LineStart
                                                          ? new Point2D(shapeTemp.Vertices.First().X, shapeTemp.Vertices.First().Y)
                                                          : new Point2D(shapeTemp.Vertices.Last().X, shapeTemp.Vertices.Last().Y);

                                    toNodeId = null;
                                    MuTable.DataTables["mw_Junction"].InsertByCommand(ref toNodeId, new List<Point2D> { targetPoint });
                                    var fromTupNodeFieldName = overlay.SnappedEndInfo.SnappedPosition == SnappingPosition.LineStart ? "_FromNodeID" : "_ToNodeID";
                                    MuTable.DataTables[snapTableName].SetValueByCommand(snapMuid, fromTupNodeFieldName, toNodeId, null, true, true);
                                }
                                break;
                        }
                    }
                                    
            // Each id here is either the empty string (unsnapped or split declined) or a node muid
            // resolved above. For example, starting on junction J1 and ending on P2's edge with
            // Yes gives J1 and the split junction.
            var values = new Dictionary<string, object>
                    {{"_FromNodeID", fromNodeId},
                    {"_ToNodeID", toNodeId}};
                    // This pipe insert's command becomes the method's result for the pipe case.
                    cmd = MuTable.InsertByCommand(ref muid, vertices, values);
                    // In consecutive mode the overlay receives the new pipe's muid and table,
                    // presumably so the next line can continue from it.
                    if (overlay.LinkBaseConsecutiveMode)
                    {
                        overlay.LinkBaseMuidCreated = muid;
                        overlay.LinkBaseTableName = MuTable.TableName;
                    }
                    // Closes the transaction opened before the start-node handling.
                    MuTable.DataTables.EndTransaction();

                    break;

                case "mw_PumpStation":
                    // A shape that is not a polygon leaves the vertex list empty, and the insert
                    // is still called with it.
                    var polygon = shape as PolygonShape;
                    if (polygon != null)
                    {
                        vertices.AddRange(from t in polygon.OuterRing.Vertices
                                          select new Point2D(t.X, t.Y));
                    }
                    cmd = MuTable.InsertByCommand(ref muid, vertices);
                    break;
            }
            // Null when the table name matched no case.
            return cmd;
        }

        #endregion Data Handling - UpdateDataBase
    }
}
