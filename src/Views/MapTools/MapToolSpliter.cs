/*
 * Splits a link or catchment feature using a shape the user draws on the map. Activation sets the
 * track overlay by table: links get point tracking that snaps onto the link layer, and catchments
 * get free line tracking. When a track ends, TrackOverlay_TrackEnded clears the drawn shape,
 * stores the split point for links, and calls UpdateDataBase. For links, UpdateDataBase delegates
 * to MapUtils.SplitLinkBase. For catchments, it replaces each crossed polygon with its pieces
 * inside one transaction, scaling Area and Persons by each piece's share of the area and copying
 * its catchment connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using LANNOLOR.Welrilio.SharedComponents;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// 分割工具：分割link和子流域等
    /// </summary>
    internal class MapToolSpliter : MapToolEditBase
    {
        /// <summary>
        /// Set by TrackOverlay_TrackEnded just before UpdateDataBase reads it for a link split, and
        /// reset to null at the start of each link track end.
        /// </summary>
        private PointShape _splitPoint;

        /// <summary>
        /// Gets the type of the tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.Spliter; }
        }

        /// <summary>
        /// 表所属的模型
        /// </summary>
        protected override MUModelOption[] BelongingModels
        {
            get { return new[] { MUModelOption.HD }; }
        }

        /// <summary>
        /// 是否可以被编辑工具使用
        /// </summary>
        protected override bool IsSharedUIItem
        {
            get { return true; }
        }

        /// <summary>
        /// Returns false without touching the overlay when the base refuses activation; other table
        /// names leave the track mode as it was.
        /// </summary>
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
            {
                return false;
            }
            // Assumes the map's track overlay is a SnapToLayerTrackInteractiveOverlay, since the
            // snapping properties exist only there; any other overlay type throws
            // InvalidCastException.
            var trackOverlay = (SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay;
            switch (MuTable.TableName)
            {
                case "msm_Link":
                    MapCtrl.TrackOverlay.TrackMode = TrackMode.Point;
                    // Only the link layer is a snap target, and OnIsNeedToSnapping keeps just
                    // snaps onto a line vertex or edge.
                    trackOverlay.ToSnapOverlays = new List<FeatureLayer> { (FeatureLayer)GetDbTargetLayer("msm_Link") };
                    trackOverlay.IsNeedToSnapping = OnIsNeedToSnapping;
                    break;
                case "msm_Catchment":
                    MapCtrl.TrackOverlay.TrackMode = TrackMode.Line;
                    // Clears snapping so link settings from an earlier activation do not carry
                    // over to catchment line drawing.
                    trackOverlay.ToSnapOverlays = null;
                    trackOverlay.IsNeedToSnapping = null;
                    break;
            }
            MapCtrl.MouseMove -= MapHook_MouseMove;
            // Removing before adding leaves exactly one TrackEnded subscription even when the tool
            // is activated repeatedly.
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;
            return true;
        }

        /// <summary>
        /// 取消编辑
        /// </summary>
        protected override void CancelEditing()
        {
            // Does nothing unless a track is in progress.
            if (!((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).IsTrackStarted)
            {
                return;
            }
            // The handler is detached while a simulated double click ends the track, so cancelling
            // does not run a split; it is reattached right after.
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            //退出编辑
            MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());
            //restore
            MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;
            // Empties the track layer and redraws so the half-drawn shape disappears.
            MapCtrl.TrackOverlay.TrackShapeLayer.Open();
            MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
            MapCtrl.TrackOverlay.TrackShapeLayer.Close();
            MapCtrl.Refresh(MapCtrl.TrackOverlay);
        }

        /// <summary>
        /// 保存编辑
        /// </summary>
        protected override void CommitEditing()
        {
            // Finishing the track with a double click raises TrackEnded, and
            // TrackOverlay_TrackEnded then performs the split; with nothing drawn there is nothing
            // to commit.
            if (MapCtrl.TrackOverlay.IsEmpty)
            {
                return;
            }
            MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());
        }

        /// <summary>
        /// Called when [disabled].
        /// </summary>
        protected override void OnDisabled()
        {
            // Undoes everything OnActivated set, including the snapping callback, before the base
            // class disables the tool.
            MapCtrl.TrackOverlay.TrackMode = TrackMode.None;
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).ToSnapOverlays = null;
            ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).IsNeedToSnapping = null;
            base.OnDisabled();
        }

        /// <summary>
        /// 是否需要进行Snapping
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool OnIsNeedToSnapping(SnappingTargetInfo arg)
        {
            // A snap counts only when it lands on a vertex or an edge of a line, so other snap
            // positions are ignored.
            return arg.SnappedPosition == SnappingPosition.LineVertex || arg.SnappedPosition == SnappingPosition.LineEdge;
        }

        /// <summary>
        /// 是否有效 
        /// </summary>
        /// <returns></returns>
        protected override bool IsEnable()
        {
            // Only the link and catchment tables can be split, and only when a target database
            // layer exists.
            return TargetDbLayer != null && (MuTable.TableName == "msm_Link" || MuTable.TableName == "msm_Catchment");
        }

        /// <summary>
        /// Handles the TrackEnded event of the TrackOverlay control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ThinkGeo.MapSuite.DesktopEdition.TrackEndedTrackInteractiveOverlayEventArgs"/> instance containing the event data.</param>
        private void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            // An empty overlay means no shape was finished, so nothing is cleared or split.
            if (MapCtrl.TrackOverlay.IsEmpty)
            {
                return;
            }
            //clears rather than reset all existing shapes in trackoverlay
            MapCtrl.TrackOverlay.TrackShapeLayer.Open();
            MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
            MapCtrl.TrackOverlay.TrackShapeLayer.Close();
            if (TargetDbLayer == null)
            {
                return;
            }
            switch (MuTable.TableName)
            {
                case "msm_Link":
                    _splitPoint = null;
                    var trackOverlay = (SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay;
                    // A link is split only when the track start snapped onto a link vertex or
                    // edge; otherwise the map is just redrawn and no data changes.
                    if (trackOverlay.SnappedStartInfo != null && 
                        (trackOverlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex ||
                         trackOverlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineEdge))
                    {
                        // The snapped feature id selects the link whose geometry is split at the
                        // tracked point.
                        var snappedFid = trackOverlay.SnappedStartInfo.SnappedMuid;
                        var feature = TargetDbLayer.GetFeature(snappedFid);
                        var targetLineShape = (LineShape)feature.GetShape();
                        _splitPoint = (PointShape)e.TrackShape;
                        UpdateDataBase(targetLineShape);
                    }
                    else
                    {
                        MapCtrl.Refresh(MapCtrl.TrackOverlay);
                    }
                    break;
                case "msm_Catchment":
                    // A null result means no command reached Executed status, so only the overlay
                    // is refreshed.
                    var result = UpdateDataBase(e.TrackShape);
                    if (result == null)
                    {
                        MapCtrl.Refresh(MapCtrl.TrackOverlay);
                    }
                    break;
            }
        }

        /// <summary>
        /// 获取分割后的子流域shape
        /// </summary>
        /// <param name="splitedGeoms"></param>
        /// <returns></returns>
        private IEnumerable<BaseShape> GetSplitedShapes(byte[] splitedGeoms)
        {
            IEnumerable<BaseShape> newPolygons;
            // PostGIS sources return the split result as a geometry collection, and other sources
            // as a multipolygon. A cast failure while parsing the multipolygon yields null, which
            // the caller skips.
            if (MuTable.DataTables.DataSource is IDataSourcePostGIS)
            {
                var multiPolygonShapes = new GeometryCollectionShape(splitedGeoms);
                newPolygons = multiPolygonShapes.Shapes;
            }
            else
            {
                try
                {
                    var multiPolygonShapes = new MultipolygonShape(splitedGeoms);
                    newPolygons = multiPolygonShapes.Polygons;
                }
                catch (InvalidCastException)
                {
                    return null;
                }
            }
            return newPolygons;
        }

        /// <summary>
        /// 更新数据库
        /// </summary>
        /// <param name="shape">Link的shape或者子流域的shape</param>
        protected override IDBCommand UpdateDataBase(object shape)
        {
            // Stays null unless the split command ends in Executed status, so callers can tell a
            // failed or empty split from a successful one.
            IDBCommand executedCommand = null;
            switch (MuTable.TableName)
            {
                case "msm_Link":
                    var trackOverlay = (SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay;
                    // True when the snap hit a vertex and false when it hit an edge; the flag is
                    // passed straight to SplitLinkBase.
                    bool isSnapLineStart = trackOverlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex;
                    string newLinkMuid1 = null, newLinkMuid2 = null;
                    string newNode = null;
                    // The ref arguments receive the ids of the two new links and the new node;
                    // this method does not use them after the call.
                    IDBCommand executedCommandRest = MapUtils.SplitLinkBase((IMSMLinkTable)MuTable, "msm_Node",
                                                           (LineShape)shape, _splitPoint, isSnapLineStart, ref newLinkMuid1, ref newLinkMuid2, ref newNode, true);
                    if (executedCommandRest != null && executedCommandRest.Status == UndoCommandStatus.Executed)
                    {
                        executedCommand = executedCommandRest;
                    }
                    break;
                case "msm_Catchment":
                    var shapeBase = (LineShape)shape;
                    List<Point2D> points = shapeBase.Vertices.Select(t => new Point2D(t.X, t.Y)).ToList();
                    // Every catchment crossed by the drawn line is a split candidate, and
                    // candidates the line does not divide are skipped below.
                    var muIds = MuTable.GetLineIntersectingMuids(points);
                    // The duplicates and deletes for all catchments are grouped, and
                    // EndTransaction returns them as one command.
                    MuTable.DataTables.BeginTransaction();
                    // 2.copy subcatch rows to new substition subcatch
                    foreach (string muid in muIds)
                    {
                        byte[] tempGeom = ((IMUGeomTable)MuTable).Split(muid, GeoAPIHelper.GetWKBLinePoints(points));
                        if (tempGeom == null || !tempGeom.Any())
                        {
                            continue;
                        }
                        IEnumerable<BaseShape> polygons = GetSplitedShapes(tempGeom);
                        if (polygons == null)
                        {
                            continue;
                        }
                        List<BaseShape> newPolygons = polygons.ToList();
                        // Fewer than two pieces means the line did not really divide this
                        // catchment, so the original row stays untouched.
                        if (newPolygons.Count() <= 1)
                        {
                            continue;
                        }
                        var catchTable = (IMSMCatchmentTable)MuTable;
                        var geom = catchTable.GetGeometryEx(muid);
                        var totalArea = geom == null ? 0 : geom.Area;
                        var cArea = catchTable.GetDouble(muid, "Area", true);
                        var cPersons = catchTable.GetInt(muid, "Persons");
                        var connMuids =
                            ((IMSMCatchmentTable) MuTable).GetConnectionIDsFromPolygonBasedID(muid);
                        foreach (var item in newPolygons)
                        {
                            string newMuid = null;
                            var polygon = (PolygonShape)item;
                            var wkb = polygon.GetWellKnownBinary();
                            var polygonGeom = GeoAPIHelper.GetIGeometryFromWKB(wkb, false);
                            // Each piece's share of the original geometry area drives the copied
                            // fields. For example, a 25 m² piece of a 100 m² catchment gives 0.25,
                            // so Area 8.0 becomes 2.0 and Persons 10 becomes 2.
                            var proprotion = polygonGeom == null ? 0 : polygonGeom.Area / totalArea;
                            var fieldDictionary = RecomputeSubCatchmentFields(cArea, cPersons, proprotion);
                            MuTable.DuplicateRowByCommand(muid, ref newMuid, wkb, fieldDictionary);
                            // Each new piece gets its own copies of the original catchment's
                            // connection rows.
                            DuplicateConnections(newMuid, connMuids);//注意复制Conn相关的数据
                        }
                        // The original catchment is deleted only after all of its pieces and their
                        // connections have been created.
                        MuTable.DeleteByCommand(muid);
                    }
                    var executedCommandRest1 = (IDBCommand)MuTable.DataTables.EndTransaction();
                    if (executedCommandRest1 != null && executedCommandRest1.Status == UndoCommandStatus.Executed)
                    {
                        executedCommand = executedCommandRest1;
                    }
                    break;
            }
            return executedCommand;
        }

        /// <summary>
        /// Builds only the fields whose source values exist, so a null Area or Persons adds no
        /// entry. Persons is truncated toward zero, so the pieces' totals can be less than the
        /// original.
        /// </summary>
        private Dictionary<string, object> RecomputeSubCatchmentFields(double? totalArea, int? totalPersons,
                                                                       double geomAreaProportion)
        {
            var dictionary = new Dictionary<string, object>();
            if (totalArea.HasValue)
            {
                var newArea = totalArea.Value*geomAreaProportion;
                dictionary.Add("Area", newArea);
            }
            if (totalPersons.HasValue)
            {
                var newPersons = (int)(totalPersons.Value * geomAreaProportion);
                dictionary.Add("Persons", newPersons);
            }
            return dictionary;
        }

        /// <summary>
        /// Copies every connection row of the split catchment and points the copy's CatchID at the
        /// new catchment; an empty id list copies nothing.
        /// </summary>
        private void DuplicateConnections(string newCatchMuid, IEnumerable<string> connectionMuids)
        {
            var connTable = (IMSMCatchConnTable)MuTable.DataTables["msm_CatchCon"];
            foreach (var connMuid in connectionMuids)
            {
                string newMuid = null;
                connTable.DuplicateRowByCommand(connMuid, ref newMuid);
                connTable.SetValueByCommand(newMuid, "CatchID", newCatchMuid);
            }
        }
    }
}
