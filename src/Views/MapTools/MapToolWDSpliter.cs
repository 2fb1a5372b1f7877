/*
 * Splits water distribution geometry along a track the user draws, in one of two modes chosen by
 * the active table. For pipes, the user places a point that must snap onto a pipe vertex or edge.
 * When that track ends, the snapped pipe is split there through a shared utility, with the
 * junction table used for the new node. For pump stations, the user draws a line, and every
 * station polygon it crosses is split. Each piece becomes a copy of the old row with copied
 * connections, and the old row is deleted, all in one transaction. Commit and cancel both end the
 * track with a synthetic double click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.SharedComponents;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    class MapToolWDSpliter : MapToolEditBase
    {
        /// <summary>
        /// Set from the tracked point just before a pipe split and read by UpdateDataBase; it is
        /// reset to null at each pipe track end.
        /// </summary>
        PointShape _splitPoint;                                                 //The point where split a line.

        public override MapToolType ToolType
        {
            get { return MapToolType.SpliterWD; }
        }

        protected override MUModelOption[] BelongingModels
        {
            get { return new MUModelOption[] { MUModelOption.WaterDistribution }; }
        }

        protected override bool IsSharedUIItem
        {
            get { return true; }
        }

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            // The cast throws if the map's track overlay is of another type, because the snapping
            // settings and snap results exist only on this subtype.
            var trackOverlay = (SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay;                        // this means that os targettable may only be molayer

            // Any other table leaves the track mode unchanged; IsEnable only allows these two
            // tables.
            switch (MuTable.TableName)
            {
                case "mw_Pipe":
                    MapCtrl.TrackOverlay.TrackMode = TrackMode.Point;
                    // Snapping targets only the pipe layer, and OnIsNeedToSnapping limits it to
                    // line vertices and edges, so an accepted point lies on a pipe.
                    trackOverlay.ToSnapOverlays = new List<FeatureLayer> { GetDbTargetLayer("mw_Pipe") };
                    trackOverlay.IsNeedToSnapping = OnIsNeedToSnapping;
                    break;
                case "mw_PumpStation":
                    MapCtrl.TrackOverlay.TrackMode = TrackMode.Line;
                    // Clearing both snapping settings keeps values left from a pipe session from
                    // affecting the drawn line.
                    trackOverlay.ToSnapOverlays = null;
                    trackOverlay.IsNeedToSnapping = null;
                    break;
            }
            MapCtrl.MouseMove -= MapHook_MouseMove;
            // Removing before adding keeps one TrackEnded subscription when the tool is activated
            // more than once.
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;
            return true;
        }

        protected override void CancelEditing()
        {
            // There is nothing to cancel when no track is in progress.
            if (!((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).IsTrackStarted) return;
            // The handler is detached while a synthetic double click ends the track, so cancelling
            // never splits anything. It is reattached afterwards for the next track.
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());
            MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;
            // The track layer is opened, cleared and closed to erase the half-drawn shape before
            // the overlay is redrawn.
            MapCtrl.TrackOverlay.TrackShapeLayer.Open();
            MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
            MapCtrl.TrackOverlay.TrackShapeLayer.Close();
            MapCtrl.Refresh(MapCtrl.TrackOverlay);
        }

        protected override void CommitEditing()
        {
            // An empty track is left alone. Otherwise the synthetic double click ends the track,
            // and TrackEnded performs the split.
            if (MapCtrl.TrackOverlay.IsEmpty) return;
            MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());
        }

        protected override void OnDisabled()
        {
            // Turning tracking off and dropping the snapping settings keeps them from lingering on
            // the shared track overlay after the tool is disabled.
            MapCtrl.TrackOverlay.TrackMode = TrackMode.None;
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).ToSnapOverlays = null;
            ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).IsNeedToSnapping = null;
            base.OnDisabled();
        }

        private bool OnIsNeedToSnapping(SnappingTargetInfo arg)
        {
            // Only snaps that land on a line's vertex or edge are accepted.
            return arg.SnappedPosition == SnappingPosition.LineVertex || arg.SnappedPosition == SnappingPosition.LineEdge;
        }

        protected override bool IsEnable()
        {
            // The tool is enabled only when there is a target layer and the active table is one of
            // the two handled here.
            return TargetDbLayer != null && (MuTable.TableName == "mw_Pipe" ||
                                             MuTable.TableName == "mw_PumpStation");
        }


        private void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            // The track layer is cleared before processing, so the drawn point or line does not
            // stay on the map after the split.
            if (MapCtrl.TrackOverlay.IsEmpty) return;
            MapCtrl.TrackOverlay.TrackShapeLayer.Open();
            MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
            MapCtrl.TrackOverlay.TrackShapeLayer.Close();
            if (TargetDbLayer == null) return;
            switch (MuTable.TableName)
            {
                case "mw_Pipe":
                    _splitPoint = null;
                    var trackOverlay = (SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay;
                    // Without a start snap on a pipe vertex or edge, the point is not on any pipe,
                    // so only the track overlay is redrawn.
                    if (trackOverlay.SnappedStartInfo != null)
                    {
                        if (trackOverlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex ||
                            trackOverlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineEdge)
                        {
                            var lineUID = trackOverlay.SnappedStartInfo.SnappedMuid;
                            // The snapped pipe's muid looks up its current geometry, and that
                            // geometry is split at the tracked point.
                            var lineFeature = TargetDbLayer.GetFeature(lineUID);
                            var shape = (LineShape)lineFeature.GetShape();
                            _splitPoint = (PointShape)e.TrackShape;


                            // UpdateDataBase reads SnappedStartInfo again; the checks above
                            // guarantee it is non-null here.
                            UpdateDataBase(shape);
                        }
                        else
                            MapCtrl.Refresh(MapCtrl.TrackOverlay);
                    }
                    else
                        MapCtrl.Refresh(MapCtrl.TrackOverlay);
                    break;
                case "mw_PumpStation":
                    var dbCommand = UpdateDataBase(e.TrackShape);
                    // A null command means nothing was split, so only the track overlay is
                    // redrawn.
                    if (dbCommand == null) MapCtrl.Refresh(MapCtrl.TrackOverlay);
                    else return;
                    break;
            }
        }

        /// <summary>
        /// Decodes the byte array returned by Split. A PostGIS source gives a geometry collection,
        /// and any other source is read as a multipolygon. Null is returned if that read raises
        /// InvalidCastException.
        /// </summary>
        private IEnumerable<BaseShape> GetSplitedShapes(byte[] splitedGeoms)
        {
            if (MuTable.DataTables.DataSource is IDataSourcePostGIS)
            {
                var combinedFeature = new GeometryCollectionShape(splitedGeoms); //output as geomcollection
                return combinedFeature.Shapes;
            }
            try
            {
                var multipolygonShape = new MultipolygonShape(splitedGeoms); //output as multipolygon
                return multipolygonShape.Polygons;
            }
            catch (InvalidCastException)
            {
                return null;
            }
        }

        protected override IDBCommand UpdateDataBase(object shape)
        {
            IDBCommand dbCommand = null;
            switch (MuTable.TableName)
            {
                case "mw_Pipe":
                    var trackOverlay = (SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay;    // this means that os targettable may only be molayer
                    // True when the point snapped to an existing vertex and false when it snapped
                    // onto an edge between vertices. The split utility receives this together with
                    // the pipe, the split point and mw_Junction as the node table.
                    var startSnapTop = trackOverlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex;

                    string currentPipeNode = null; //@all of the out variables: it might be a free outlet(father node), so cannot tell its ToNodeID by FromNodeID
                    string newPipeNode = null;
                    string newNodeName = null;

                    // The ref arguments start null and are filled by the utility, but this method
                    // does not use them afterwards. The command is kept only when it reports
                    // Executed, so a failed split returns null.
                    var splitCommand = LANNOLOR.Welrilio.MapView.Views.MapUtility.MapUtils.SplitLinkBase((IMUFromToNodesTable)MuTable, "mw_Junction", (LineShape)shape, _splitPoint, startSnapTop, ref currentPipeNode, ref newPipeNode, ref newNodeName, true);
                    if (splitCommand != null && splitCommand.Status == UndoCommandStatus.Executed)
                    {
                        dbCommand = splitCommand;
                    }
                    break;
                case "mw_PumpStation":
                    var lineShape = (LineShape)shape;
                    //Get point list of the lineshape for further processing.
                    var points = lineShape.Vertices.Select(t => new Point2D(t.X, t.Y)).ToList();

                    //Get intersect pipemuids;
                    var pipeMuids = MuTable.GetLineIntersectingMuids(points);
                    // One transaction wraps every station split, copy and delete, so
                    // EndTransaction yields a single command for the whole line.
                    MuTable.DataTables.BeginTransaction();

                    // The muids are those of the station polygons the drawn line intersects.
                    foreach (var oldMuid in pipeMuids)
                    {
                        var mutable = ((IMUGeomTable)MuTable).Split(oldMuid, GeoAPIHelper.GetWKBLinePoints(points));
                        //If split operation succeeded.
                        if (mutable != null && mutable.Any())
                        {
                            // A null result, or bytes that did not decode, leaves this station
                            // unchanged.
                            var geoms = GetSplitedShapes(mutable);
                            if (geoms != null)
                            {
                                // Example: a line across one station that yields 2 pieces and has
                                // 3 connections creates 2 station rows and 6 connection rows, then
                                // deletes the old station. A single piece leaves the station
                                // untouched.
                                var geometries = geoms.ToList();
                                //If geometry count is not greater than 1, means that no area has been separated from the old one.
                                //So just drop it.
                                if (geometries.Count > 1)
                                {
                                    var pumpStation = (IMwPumpStationTable)MuTable;
                                    // Connection ids are read before the old station is deleted,
                                    // so each copy can be linked to the same connections.
                                    var connectionMuids = pumpStation.GetConnectionIDsFromPolygonBasedID(oldMuid);
                                    foreach (var bs in geometries)
                                    {
                                        //newpump station muid
                                        string newPumpStationMuid = null;
                                        // The cast throws InvalidCastException if a part of a
                                        // PostGIS collection is not a polygon.
                                        var polygonShape = (PolygonShape)bs;
                                        var polyPoints = polygonShape.OuterRing.Vertices.Select(t => new Point2D(t.X, t.Y)).ToList();

                                        // Duplicates the old row with the piece's outer ring as
                                        // its geometry; newPumpStationMuid receives the id of the
                                        // new row.
                                        MuTable.DuplicateRowByCommand(oldMuid, ref newPumpStationMuid, GeoAPIHelper.GetWKBPolygonPoints(polyPoints), null);
                                        DuplicateConnections(newPumpStationMuid, connectionMuids);
                                    }
                                    // The old station is deleted only after all its pieces have
                                    // been copied.
                                    MuTable.DeleteByCommand(oldMuid, null, true, false);
                                }
                            }
                        }
                    }
                    var result = (IDBCommand)MuTable.DataTables.EndTransaction();
                    // Only an executed result is returned. Otherwise the method returns null, and
                    // TrackOverlay_TrackEnded redraws the track overlay.
                    if (result != null && result.Status == UndoCommandStatus.Executed)
                    {
                        dbCommand = result;
                    }
                    break;
            }
            return dbCommand;
        }


        /// <summary>
        /// Security duplicate connections between PumpStation and PumpStation Station, without getting refered column fields.
        /// </summary>
        /// <param name="newPumpStationMuid"></param>
        /// <param name="connectionMuids"></param>
        private void DuplicateConnections(string newPumpStationMuid, IEnumerable<string> connectionMuids)
        {
            // Called between BeginTransaction and EndTransaction in UpdateDataBase, so these
            // copies are made while that transaction is open.
            var connectionMutable = MuTable.DataTables["mw_PumpStationConn"];
            foreach (var oldMuid in connectionMuids)
            {
                string newmuid = null;
                //Duplicate each connection line first.
                connectionMutable.DuplicateRowByCommand(oldMuid, ref newmuid, null, null);
                //Then update new pumpstation muid.
                //This is for speed up the duplicating, or you can get each field values and use it each by each.
                connectionMutable.SetValueByCommand(newmuid, "PumpStationID", newPumpStationMuid);
            }
        }
    }
}
