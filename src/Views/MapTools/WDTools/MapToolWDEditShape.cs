/*
 * Moves and reshapes water distribution features while keeping pipe-to-node topology in step. A
 * left click picks the nearest feature of the active table, puts it into the map's edit overlay
 * and hides the stored copy. The overlay then handles dragging and vertex edits, with snapping
 * configured per table in OnActivated. A right click commits: the edited shape is taken from the
 * overlay, UpdateDataBase writes its geometry plus any node ids or link split implied by a snap,
 * and the overlay is cleared. Cancel and disable roll back by discarding the overlay copy and
 * redrawing the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using LANNOLOR.Welrilio.SharedComponents;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools.WDTools
{
    class MapToolWDEditShape : MapToolEditBase
    {
        /// <summary>
        /// Feature being edited, null when no edit is in progress. It decides whether a left click
        /// starts an edit and whether a right click commits.
        /// </summary>
        private Feature _editingFeature;
        /// <summary>
        /// Cursor that SetToolCursor shows on a snap: UpArrow while idle and Default while a
        /// feature is in the overlay.
        /// </summary>
        private Cursor _cursor;

        public override MapToolType ToolType { get { return MapToolType.EditWD; } }

        protected override MUModelOption[] BelongingModels
        {
            get { return new[] { MUModelOption.WaterDistribution }; }
        }

        /// <summary>
        /// When map tool is Shared, the shared ui item will be activated with the tool.
        /// </summary>
        protected override bool IsSharedUIItem
        {
            get { return true; }
        }

        protected Feature EditingFeature { get { return _editingFeature; } }

        #region Override of MapToolBase

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MapClick += MapHook_MapClick;

            // The snapping filter is cleared first so that only the node tables below install one;
            // every table allows drag, reshape and vertex add and remove.
            var editOl = (SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay;
            editOl.IsNeedToSnapping = null;
            MapCtrl.EditOverlay.CanDrag = true;
            MapCtrl.EditOverlay.CanAddVertex = true;
            MapCtrl.EditOverlay.CanReshape = true;
            MapCtrl.EditOverlay.CanRemoveVertex = true;
            switch (MuTable.TableName)
            {
                case "mw_Junction":
                case "mw_Pump":
                case "mw_Valve":
                case "mw_Tank":
                    editOl.IsNeedToSnapping = OnIsNeedToSnapping;
                    editOl.ToSnapOverlays = new List<FeatureLayer> { GetDbTargetLayer("mw_Pipe") };
                    // goto case gives explicit fall-through to the shared cursor setup. Node types
                    // snap only to pipes, filtered by OnIsNeedToSnapping.
                    goto case "m_Station";
                case "mw_Pipe":
                    // Pipes snap to any of the four node layers, so either end can be attached to
                    // a node.
                    editOl.ToSnapOverlays = new List<FeatureLayer> {  GetDbTargetLayer("mw_Junction"), GetDbTargetLayer("mw_Tank"), GetDbTargetLayer("mw_Pump"), GetDbTargetLayer("mw_Valve"), };
                    goto case "m_Station";
                case "mw_PumpStation":
                    editOl.ToSnapOverlays = new List<FeatureLayer> { TargetDbLayer};
                    goto case "m_Station";
                // Stations and demand allocations only set the cursor; any other table makes
                // activation throw.
                case "m_Station":
                case "mw_DemAlloc":
                    MapCtrl.Cursor = Cursors.UpArrow;
                    _cursor = Cursors.UpArrow;
                    return true;
                default:
                    throw new InvalidOperationException("invalid layer.");
            }
        }

        /// <summary>
        /// Decides whether a node may snap to a pipe. Edges and interior vertices always qualify,
        /// but a pipe end qualifies only if that end's node id column is empty. For example, a
        /// junction dragged onto the start of a pipe whose _FromNodeID is already set is refused.
        /// Any position other than LineStart is checked against _ToNodeID.
        /// </summary>
        private bool OnIsNeedToSnapping(EditSnappingInfo arg)
        {
            if (arg.SnappingPos == SnappingPosition.LineEdge || arg.SnappingPos == SnappingPosition.LineVertex)
                return true;

            var str = arg.SnappingPos == SnappingPosition.LineStart ? "_FromNodeID" : "_ToNodeID";
            var nodeID = MuTable.DataTables["mw_Pipe"].GetString(arg.SnappingToMuid, str);
            return string.IsNullOrEmpty(nodeID);
            
        }

        protected override void SetToolCursor(bool bSet)
        {
            MapCtrl.Cursor = bSet ? _cursor : Cursors.Default;
        }

        protected override void CommitEditing()
        {
            // Only the first overlay feature is used; with an empty overlay or no target layer
            // nothing is written and the edit stays open.
            var editingFeatures = MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures;
            if (editingFeatures.Count > 0 && TargetDbLayer != null)
            {
                TargetDbLayer.FeaturesToExcludeFromDrawing = null;
                // The overlay's copy, which carries the edited geometry, replaces the picked
                // feature before the write.
                _editingFeature = editingFeatures[0];
                MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
                MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                MapCtrl.EditOverlay.CalculateAllControlPoints();
                // This runs before ClearSnappingData because UpdateDataBase reads the snap
                // candidates from the overlay.
                UpdateDataBase(_editingFeature.Id);
                _editingFeature = null;
                var editOl = (SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay;
                editOl.ClearSnappingData();

                // Mouse-move tracking, detached while editing, is restored; removing it first
                // avoids a double subscription.
                MapCtrl.MouseMove -= MapHook_MouseMove;
                MapCtrl.MouseMove += MapHook_MouseMove;
                MapCtrl.Cursor = Cursors.Default;
                _cursor = Cursors.UpArrow;

                MapCtrl.Refresh(MapCtrl.EditOverlay);
            }
        }

        /// <summary>
        /// Builds the vertex list from the edited shape according to the table and writes it,
        /// returning the resulting command, or null when there is nothing to write. Branches that
        /// change topology run in their own transaction and return early. The rest fall through to
        /// a plain geometry update at the end. muid must be a string.
        /// </summary>
        protected override DataModule.Interface.Services.IDBCommand UpdateDataBase(object muid)
        {
            var pnts = new List<Point2D>();
            switch (MuTable.TableName)
            {
                case "mw_DemAlloc":
                case "m_Station":
                    if (_editingFeature != null)
                    {
                        // A shape of an unexpected type leaves pnts empty, so the final update is
                        // skipped and null is returned.
                        var shp = _editingFeature.GetShape() as PointShape;
                        if (shp != null)
                        {
                            var pnt = new Point2D { X = shp.X, Y = shp.Y };
                            pnts.Add(pnt);
                        }
                    }
                    break;
                case "mw_Junction":
                case "mw_Pump":
                case "mw_Valve":
                case "mw_Tank":
                    if (_editingFeature != null)
                    {
                        var editOl = (SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay;
                        var shp = _editingFeature.GetShape() as PointShape;
                        Point2D pnt;
                        if (shp != null)
                        {
                            pnt = new Point2D { X = shp.X, Y = shp.Y };
                            pnts.Add(pnt);
                        }
                        // Without a snap candidate, only the node's geometry is written by the
                        // final update.
                        if (editOl.SnappedCandidate1 == null)
                            break;

                        // logic for handling connected links.
                        var linkMuid = editOl.SnappedCandidate1.SnappingToMuid;
                        var mutable = MuTable.DataTables["mw_Pipe"];
                        var upstreamLinks = ((IMUNodeBasedTable)MuTable).GetDownstreamLinks((string)muid);
                        var downstreamLinks = ((IMUNodeBasedTable)MuTable).GetUpstreamLinks((string)muid);
                        // If the snapped pipe is already attached to this node in either
                        // direction, no topology change is made and only the geometry is updated.
                        if (upstreamLinks.Contains(linkMuid) || downstreamLinks.Contains(linkMuid))
                            break;

                        switch (editOl.SnappedCandidate1.SnappingPos)
                        {
                            case SnappingPosition.LineVertex:
                            case SnappingPosition.LineEdge:
                                {
                                    // The transaction opens before the prompt, so answering No
                                    // still commits the geometry update inside it.
                                    MuTable.DataTables.BeginTransaction();
                                    if (MessageBox.Show("You are moving a node ending at mid of another link. \r\nWould you like to split the link by this node?", "Question",
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                    {
                                        // isToID is true for an interior vertex and false for a
                                        // point on an edge. It is passed with the node's shape to
                                        // SplitLinkBase, which receives the muids by reference.
                                        var isToID = editOl.SnappedCandidate1.SnappingPos == SnappingPosition.LineVertex;
                                        var linkFeature = GetDbTargetLayer("mw_Pipe").GetFeature(linkMuid);
                                        var muid1 = muid as string;
                                        string muid2 = null, muid3 = null;
                                        MapUtility.MapUtils.SplitLinkBase((IMUFromToNodesTable)mutable, MuTable.TableName, (LineShape)linkFeature.GetShape(), shp, isToID, ref muid1, ref muid2, ref muid3, false);
                                    }
                                    ((IMUGeomTable)MuTable).UpdateGeomByCommand((string)muid, pnts, null, true, false);
                                    return (IDBCommand)MuTable.DataTables.EndTransaction();
                                }
                            case SnappingPosition.LineStart:
                            case SnappingPosition.LineEnd:
                                {
                                    MuTable.DataTables.BeginTransaction();
                                    // find the link FromNodeID/ToNodeID column and set its value as Junction muid.
                                    var endStr = editOl.SnappedCandidate1.SnappingPos == SnappingPosition.LineStart ? "_FromNodeID" : "_ToNodeID";
                                    ((IMUGeomTable)MuTable).UpdateGeomByCommand((string)muid, pnts, null, true, false);
                                    // The pipe end the node was dropped on now points at this node
                                    // through _FromNodeID or _ToNodeID.
                                    mutable.SetValueByCommand(linkMuid, endStr, (string)muid, null, true, true, null);
                                    return (IDBCommand)MuTable.DataTables.EndTransaction();
                                }
                        }
                        // Other snap positions leave the switch and fall through to the plain
                        // geometry update.
                        break;
                    }
                    break;
                case "mw_Pipe":
                    if (_editingFeature != null)
                    {
                        var shp = _editingFeature.GetShape() as LineShape;
                        // All pipe vertices are written, in order, as the new geometry.
                        if (shp != null) pnts.AddRange(shp.Vertices.Select(t => new Point2D(t.X, t.Y)));

                        var editOl = (SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay;
                        var lineSnapCandidate1 = editOl.SnappedCandidate1;
                        var lineSnapCandidate2 = editOl.SnappedCandidate2;
                        // With no snap at either end, only the geometry is updated, at the end of
                        // the method.
                        if (lineSnapCandidate1 == null && lineSnapCandidate2 == null)
                            break;
                        // update
                        MuTable.DataTables.BeginTransaction();
                        // Candidate 1 sets the start node only when the pipe's start was snapped,
                        // and candidate 2 sets the end node only when its end was. Each edited
                        // pipe end gets the MUID of the node it snapped to.
                        if (lineSnapCandidate1 != null && lineSnapCandidate1.EditingPos == SnappingPosition.LineStart)
                        {
                            MuTable.SetValueByCommand(lineSnapCandidate1.EditingMuid, "_FromNodeID", lineSnapCandidate1.SnappingToMuid, null, true, false, null);
                        }
                        if (lineSnapCandidate2 != null && lineSnapCandidate2.EditingPos == SnappingPosition.LineEnd)
                        {
                            MuTable.SetValueByCommand(lineSnapCandidate2.EditingMuid, "_ToNodeID", lineSnapCandidate2.SnappingToMuid, null, true, false, null);
                        }
                        ((IMUGeomTable)MuTable).UpdateGeomByCommand((string)muid, pnts, null, true, false);
                        return (IDBCommand)MuTable.DataTables.EndTransaction();
                    }
                    break;
                case "mw_PumpStation":
                    if (_editingFeature != null)
                    {
                        var shp = _editingFeature.GetShape() as PolygonShape;
                        // Only the outer ring's vertices are collected for the pump station
                        // geometry.
                        if (shp != null) pnts.AddRange(shp.OuterRing.Vertices.Select(t => new Point2D(t.X, t.Y)));
                    }
                    break;
            }

            // Fallback for every branch that did not return: it needs a feature and at least one
            // point, and otherwise returns null.
            if (_editingFeature != null && pnts.Count > 0)
            {
                _editingFeature.GetShape().Id = (string)muid;
                // 单独设置点的ID
                return ((IMUGeomTable)MuTable).UpdateGeomByCommand((string)muid, pnts, null, true, false);
            }
            return null;
        }
        
        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // A right click is the commit gesture and never starts a new edit.
            if (e.MouseButton == MapMouseButton.Right)
            {
                if (TargetDbLayer != null)
                {
                    if (_editingFeature != null)
                    {
                        CommitEditing();
                    }
                }
                return;
            }

            if (TargetDbLayer != null)
            {
                // A left click while a feature is already in the overlay does nothing here.
                if (_editingFeature == null)
                {
                    // Picks the nearest record of the active table within the selection distance;
                    // if no feature matches, the click is ignored.
                    var selMuid = MuTable.GetNearestMUID(e.WorldX, e.WorldY, MapUtility.MapUtils.SelectionDistance(MapCtrl, 6));
                    _editingFeature = TargetDbLayer.GetFeature(selMuid);
                    if (_editingFeature == null) return;

                    // Mouse-move tracking is detached for the duration of the edit; CommitEditing
                    // and CancelEditing reattach it.
                    MapCtrl.MouseMove -= MapHook_MouseMove;
                    MapCtrl.Cursor = Cursors.Default;
                    _cursor = Cursors.Default;
                    var ols = new List<Overlay>();

                    MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Add(_editingFeature);
                    MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                    MapCtrl.EditOverlay.CalculateAllControlPoints();

                    // The stored copy is hidden so that only the overlay copy is drawn while it is
                    // moved; both overlays are refreshed to show the swap.
                    TargetDbLayer.FeaturesToExcludeFromDrawing = new HashSet<string>(new string[] { selMuid });

                    ols.Add(MapCtrl.EditOverlay);
                    ols.Add(MapUtility.ActiveModel.GetDbTableOverlay(MuTable.TableName));
                    MapCtrl.Refresh(ols);
                }
            }
        }

        /// <summary>
        /// Discards the overlay copy without writing anything and makes the stored feature visible
        /// again; does nothing when no edit is open.
        /// </summary>
        private void RollbackEditing()
        {
            if (_editingFeature != null)
            {
                var ols = new List<Overlay>();
                TargetDbLayer.FeaturesToExcludeFromDrawing = null;

                ols.Add(MapUtility.ActiveModel.GetDbTableOverlay(MuTable.TableName));
                _editingFeature = null;
                MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
                MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                MapCtrl.EditOverlay.CalculateAllControlPoints();

                ols.Add(MapCtrl.EditOverlay);
                MapCtrl.Refresh(ols);              
            }
        }

        /// <summary>
        /// Unlike commit, cancel always restores mouse tracking and the UpArrow cursor, even when
        /// no edit was open.
        /// </summary>
        protected override void CancelEditing()
        {
            RollbackEditing();
            MapCtrl.MouseMove -= MapHook_MouseMove;
            MapCtrl.MouseMove += MapHook_MouseMove;
            MapCtrl.Cursor = Cursors.UpArrow;
            _cursor = Cursors.UpArrow;
        }

        protected override void OnDisabled()
        {
            RollbackEditing();
            TargetDbLayer.FeaturesToExcludeFromDrawing = null;
            var editOl = (SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay;
            // The snap list is dropped so the next activation starts from the list its table sets.
            editOl.ToSnapOverlays = null;

            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.Cursor = Cursors.Default;
            _cursor = Cursors.Default;
            base.OnDisabled();
        }

        #endregion
    }
}
