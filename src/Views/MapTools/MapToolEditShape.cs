/*
 * Reshapes one existing feature of the active table interactively. Once the tool is active, a left
 * click picks the nearest feature, copies it into the edit overlay and hides the original in the
 * database layer. The user then drags, reshapes or adds and removes vertices, with snapping set
 * per table. A right click commits the edit: the new geometry is written and, for nodes and
 * link-like tables, the connection fields as well, all through table commands. CancelEditing and
 * OnDisabled roll back by dropping the edit copy and showing the original again. _editingFeature
 * is the shared state: null means no edit is in progress.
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
    internal class MapToolEditShape : MapToolEditBase
    {
        #region Fields

        /// <summary>
        /// Null between edits. The click handler sets it, UpdateDataBase reads its geometry, and
        /// commit or rollback clears it.
        /// </summary>
        private Feature _editingFeature;
        /// <summary>
        /// Cursor that SetToolCursor restores when the tool cursor is turned back on.
        /// </summary>
        private System.Windows.Forms.Cursor _cursor;

        #endregion

        #region Public Properties

        public override MapToolType ToolType
        {
            get { return MapToolType.Edit; }
        }

        #endregion

        #region Protected Properties

		protected override MUModelOption[] BelongingModels
        {
            get { return new MUModelOption[] {MUModelOption.Branch}; }
        }

        protected Feature EditingFeature
        {
            get { return _editingFeature; }
        }

        #endregion

        #region Control Methods

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;
            //enable snapping
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MapClick += MapHook_MapClick;
            SnapToLayerEditInteractiveOverlay editInteractiveOverlay = (SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay;
            // The snapping filter is cleared so the last table's filter does not stay in place;
            // only nodes set it again below.
            editInteractiveOverlay.IsNeedToSnapping = null;

            MapCtrl.EditOverlay.CanDrag = true;
	        MapCtrl.EditOverlay.CanAddVertex = true;
	        MapCtrl.EditOverlay.CanReshape = true;
            MapCtrl.EditOverlay.CanRemoveVertex = true;

            // The table decides the snap targets. Nodes snap onto links, link-like tables onto
            // nodes, and catchments onto their own layer; load points and stations set none here.
            // Any other table throws, so the tool cannot be activated for it.
            switch (MuTable.TableName)
            {
                case "msm_Node":
                    // The filter limits which link positions a dragged node may snap to.
                    editInteractiveOverlay.IsNeedToSnapping = OnIsNeedToSnapping;

                    editInteractiveOverlay.ToSnapOverlays =
                        new List<FeatureLayer>() { GetDbTargetLayer("msm_Link") };

                    _cursor = System.Windows.Forms.Cursors.UpArrow;
                    MapCtrl.Cursor = _cursor;
                    break;
                case "msm_Link":
                case "msm_Weir":
                case "msm_Pump":
                case "msm_Valve":
                case "msm_Orifice":
                case "msm_CurbInlet":
                    editInteractiveOverlay.ToSnapOverlays =
                        new List<FeatureLayer>() { GetDbTargetLayer("msm_Node") };
                    _cursor = System.Windows.Forms.Cursors.UpArrow;
                    MapCtrl.Cursor = _cursor;
                    break;
                case "msm_Catchment":
                    editInteractiveOverlay.ToSnapOverlays =
                        new List<FeatureLayer>() { TargetDbLayer };
                    _cursor = System.Windows.Forms.Cursors.UpArrow;
                    MapCtrl.Cursor = _cursor;
                    break;
                case "msm_LoadPoint":
                    _cursor = System.Windows.Forms.Cursors.UpArrow;
                    MapCtrl.Cursor = _cursor;
                    break;
                case "m_Station":
                    _cursor = System.Windows.Forms.Cursors.UpArrow;
                    MapCtrl.Cursor = _cursor;
                    break;
                default:
                    throw new InvalidOperationException("invalid layer.");
            }
            return true;
        }
        
        /// <summary>
        /// A node may always snap to a link's edge or vertex. At a link end, it may snap only while
        /// the link's matching node field is empty. For example, snapping to the start of a link
        /// whose _FromNodeID is "N1" returns false, and returns true when that field is empty.
        /// </summary>
        private bool OnIsNeedToSnapping(EditSnappingInfo arg)
        {
            if (arg.SnappingPos == SnappingPosition.LineEdge ||
                    arg.SnappingPos == SnappingPosition.LineVertex)
                return true;

            // Any position other than LineStart maps to _ToNodeID.
            var fromOrToFld = arg.SnappingPos == SnappingPosition.LineStart ? "_FromNodeID" : "_ToNodeID";

            string otherSnappedMuid =
                MuTable.DataTables["msm_Link"].GetString(arg.SnappingToMuid, fromOrToFld);

            return string.IsNullOrEmpty(otherSnappedMuid);
        }

        protected override void SetToolCursor(bool bSet)
        {
            // Turning the cursor off shows the default one, while _cursor keeps the tool cursor
            // for later.
            if (bSet)
                MapCtrl.Cursor = _cursor;
            else
                MapCtrl.Cursor = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Runs only while the edit layer holds a feature, and takes its first feature as the
        /// edited shape.
        /// </summary>
        protected override void CommitEditing()
        {
            GeoCollection<Feature> editingFeatures = MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures;
            if (editingFeatures.Count > 0 && TargetDbLayer != null)
            {
                // The original feature becomes drawable again.
                TargetDbLayer.FeaturesToExcludeFromDrawing = null;

                _editingFeature = editingFeatures[0];

                // The edit layer is emptied, and its index and control points are rebuilt, so no
                // edit handles stay drawn for the old shape.
                editingFeatures.Clear();
                MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                MapCtrl.EditOverlay.CalculateAllControlPoints();
                
                // _editingFeature must still be set here, because UpdateDataBase reads the
                // geometry from it.
                UpdateDataBase(_editingFeature.Id);

                // Cleared after the write, so the next left click starts a new pick.
                _editingFeature = null;

                SnapToLayerEditInteractiveOverlay snappingOverlay = (SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay;
                // The snap candidates of this edit are cleared so they cannot affect the next
                // write.
                snappingOverlay.ClearSnappingData();

                // Mouse move handling, removed when a feature was picked, is turned back on.
                MapCtrl.MouseMove -= MapHook_MouseMove;
                MapCtrl.MouseMove += MapHook_MouseMove;
                MapCtrl.Cursor = System.Windows.Forms.Cursors.Default;
                _cursor = System.Windows.Forms.Cursors.UpArrow;
                MapCtrl.Refresh(MapCtrl.EditOverlay);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the database command from _editingFeature's geometry, in a way that depends on
        /// the table. It returns the command, or null when there is nothing to write. The snap
        /// cases wrap the geometry update and the connection changes in one transaction.
        /// </summary>
        protected override IDBCommand UpdateDataBase(object muid)
        {
            var points = new List<Point2D>();

            switch (MuTable.TableName)
            {
                case "msm_LoadPoint":
                case "m_Station":
                    // Point tables store one vertex, which the shared write at the end saves.
                    if (_editingFeature != null)
                    {
                        var shape = _editingFeature.GetShape() as PointShape;
                        if (shape != null)
                        {
                            var pt = new Point2D() { X = shape.X, Y = shape.Y };
                            points.Add(pt);
                        }
                    }
                    break;
                case "msm_Node":
                    if (_editingFeature != null)
                    {
                        var toSnapOverlay = ((SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay);

                        var shape = _editingFeature.GetShape() as PointShape;
                        if (shape != null)
                        {
                            var pt = new Point2D() {X = shape.X, Y = shape.Y};
                            points.Add(pt);
                        }

                        // SnappedCandidate1 tells where on a link the node was dropped.
                        if (toSnapOverlay.SnappedCandidate1 != null)
                        {
                            var snappingToMuid =
                                toSnapOverlay.SnappedCandidate1.SnappingToMuid;
                            
                            var iMUTable = MuTable.DataTables["msm_Link"];
                            // If the link already runs into or out of this node, no link change is
                            // needed, and the break leads to the plain geometry write at the end.
                            var downstreamLinks = ((IMSMNodeTable) MuTable).GetDownstreamLinks((string) muid);
                            var upstreamLinks = ((IMSMNodeTable) MuTable).GetUpstreamLinks((string) muid);
                            if (downstreamLinks.Contains(snappingToMuid) ||
                                upstreamLinks.Contains(snappingToMuid))
                                break;

                            // On a drop onto a link's middle, the user is asked whether to split
                            // the link. Yes splits it at the node's position, with isMidSplit true
                            // for a vertex and false for an edge. The node's geometry is updated
                            // either way, inside the same transaction.
                            if (
                                toSnapOverlay.SnappedCandidate1.SnappingPos == SnappingPosition.LineVertex ||
                                toSnapOverlay.SnappedCandidate1.SnappingPos == SnappingPosition.LineEdge)
                            {
                                MuTable.DataTables.BeginTransaction();

                                if (System.Windows.Forms.MessageBox.Show("You are moving a node ending at mid of another link. \r\nWould you like to split the link by this node?", "Question", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    var isMidSplit =
                                        (toSnapOverlay.SnappedCandidate1.SnappingPos ==
                                         SnappingPosition.LineVertex);

                                    var feature = GetDbTargetLayer("msm_Link").GetFeature(snappingToMuid);

                                    string muidOfBegin = muid as string;
                                    string muidBefore = null;
                                    string muidAfter = null;
                                    MapUtils.SplitLinkBase((IMSMLinkTable)iMUTable, "msm_Node", (LineShape)feature.GetShape(), shape, isMidSplit, ref muidOfBegin, ref muidBefore, ref muidAfter, false);
                                }

                                ((IMUGeomTable) MuTable).UpdateGeomByCommand((string) muid, points);
                                return MuTable.DataTables.EndTransaction();
                            }
                            else if (
                                toSnapOverlay.SnappedCandidate1.SnappingPos == SnappingPosition.LineStart ||
                                toSnapOverlay.SnappedCandidate1.SnappingPos == SnappingPosition.LineEnd)
                            {
                                MuTable.DataTables.BeginTransaction();
                                // On a drop onto a link's end, that end is connected to this node.
                                // For example, a drop on the LineEnd of link L sets L's _ToNodeID
                                // to the node's id.
                                var otherLinkEdgeFldName =
                                    toSnapOverlay.SnappedCandidate1.SnappingPos == SnappingPosition.LineStart
                                        ? "_FromNodeID"
                                        : "_ToNodeID";

                                ((IMUGeomTable) MuTable).UpdateGeomByCommand((string) muid, points);

                                iMUTable.SetValueByCommand(snappingToMuid,
                                    otherLinkEdgeFldName,
                                    (string) muid, null, true, true, null);

                                return MuTable.DataTables.EndTransaction();
                            }
                        }
                    }
                    // A node with no snap, or with an unhandled snap position, goes on to the
                    // shared write below.
                    break;

                case "msm_Link":
                case "msm_Weir":
                case "msm_Pump":
                case "msm_Valve":
                case "msm_Orifice":
                case "msm_CurbInlet":
                    if (_editingFeature != null)
                    {
                        var shape = _editingFeature.GetShape() as LineShape;
                        if (shape != null)
                        {
                            // Every vertex of the reshaped line is kept, in order.
                            points.AddRange(shape.Vertices.Select(t => new Point2D(t.X, t.Y)));
                        }
                        var toSnapOverlay =
                            ((SnapToLayerEditInteractiveOverlay) (MapCtrl.EditOverlay));

                        var snappedCandidate1 = toSnapOverlay.SnappedCandidate1;
                        var snappedCandidate2 = toSnapOverlay.SnappedCandidate2;
                        // A link field is set only for an end that snapped: candidate 1 counts
                        // only at the start, candidate 2 only at the end. With no snap at all, the
                        // shared write below runs instead.
                        if (snappedCandidate1 != null || snappedCandidate2 != null)
                        {
                            MuTable.DataTables.BeginTransaction();

                            if (snappedCandidate1 != null
                                && snappedCandidate1.EditingPos == SnappingPosition.LineStart)
                            {
                                MuTable.SetValueByCommand(snappedCandidate1.EditingMuid,
                                    "_FromNodeID", snappedCandidate1.SnappingToMuid);
                            }
                            if (snappedCandidate2 != null
                                && snappedCandidate2.EditingPos == SnappingPosition.LineEnd)
                            {
                                MuTable.SetValueByCommand(snappedCandidate2.EditingMuid,
                                    "_ToNodeID", snappedCandidate2.SnappingToMuid);
                            }

                            ((IMUGeomTable) MuTable).UpdateGeomByCommand((string)muid, points);
                            return MuTable.DataTables.EndTransaction();
                        }
                    }
                    break;
                case "msm_Catchment":
                    if (_editingFeature != null)
                    {
                        var shape = _editingFeature.GetShape() as PolygonShape;
                        if (shape != null)
                        {
                            // The polygon goes through WKB into a geometry object. Catchments
                            // return their own command and never reach the shared write.
                            var geom = GeoAPIHelper.GetIGeometryFromWKB(shape.GetWellKnownBinary(), false);
                            shape.Id = (string)muid;
                            
                            return ((IMUGeomTable)MuTable).UpdateGeomByCommand((string)muid, geom);
                        }
                    }
                    break;
                default:
                    break;
            }

            // Shared write for the cases that did not return: it saves the collected points, or
            // returns null when none were collected, such as for a shape of the wrong type.
            if (_editingFeature != null)
            {
                if (points.Count > 0)
                {
                    _editingFeature.GetShape().Id = (string)muid;
                    
                    return ((IMUGeomTable) MuTable).UpdateGeomByCommand((string)muid, points);
                }
            }
            return null;
        }
        #endregion

        #region Event Handlers

        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // A right click commits only while an edit is in progress; otherwise it does nothing.
            if (e.MouseButton == MapMouseButton.Right)
            {
                if (TargetDbLayer != null && _editingFeature != null)
                {
                    CommitEditing();
                }

                return;
            }

            // A left click picks only when no edit is in progress; while editing, clicks are left
            // to the edit overlay.
            if (TargetDbLayer != null && _editingFeature == null)
            {
                var searchTolerance = MapUtils.SelectionDistance(MapCtrl, 6);
                var muid = MuTable.GetNearestMUID(e.WorldX, e.WorldY, searchTolerance);

                // If no feature is found at the click, no edit starts and the state stays
                // unchanged.
                _editingFeature = TargetDbLayer.GetFeature(muid);
                if (_editingFeature == null)
                    return;

                // Mouse move handling is switched off during the edit; commit and cancel turn it
                // back on.
                MapCtrl.MouseMove -= MapHook_MouseMove;
                MapCtrl.Cursor = System.Windows.Forms.Cursors.Default;
                _cursor = System.Windows.Forms.Cursors.Default;

                List<Overlay> needRefreshOverlays = new List<Overlay>();

                MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Add(_editingFeature);
                MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                MapCtrl.EditOverlay.CalculateAllControlPoints();
                // The original feature is hidden so that only the edit copy is drawn.
                TargetDbLayer.FeaturesToExcludeFromDrawing = new HashSet<string> { muid };

                needRefreshOverlays.Add(MapCtrl.EditOverlay);
                needRefreshOverlays.Add(ActiveModel.GetDbTableOverlay(MuTable.TableName));
                MapCtrl.Refresh(needRefreshOverlays);
            }
        }

        /// <summary>
        /// Does nothing when no edit is in progress. Otherwise it drops the edit copy and redraws
        /// the original, writing nothing to the database.
        /// </summary>
        private void RollbackEditing()
        {
            if (_editingFeature != null)
            {
                List<Overlay> needRefreshOverlays = new List<Overlay>();

                TargetDbLayer.FeaturesToExcludeFromDrawing = null;
                needRefreshOverlays.Add(ActiveModel.GetDbTableOverlay(MuTable.TableName));

                _editingFeature = null;
                MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
                MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                MapCtrl.EditOverlay.CalculateAllControlPoints();
                needRefreshOverlays.Add(MapCtrl.EditOverlay);

                MapCtrl.Refresh(needRefreshOverlays);
            }
        }
        protected override void CancelEditing()
        {
            RollbackEditing();
            // After a cancel the tool waits for a new pick: mouse moves are handled again and the
            // UpArrow cursor is shown.
            MapCtrl.MouseMove -= MapHook_MouseMove;
            MapCtrl.MouseMove += MapHook_MouseMove;
            MapCtrl.Cursor = System.Windows.Forms.Cursors.UpArrow;
            _cursor = System.Windows.Forms.Cursors.UpArrow;
        }
        /// <summary>
        /// Rolls back any edit and also clears the drawing exclusion and the snap targets. It
        /// unhooks the click handler, and calls the base class last.
        /// </summary>
        protected override void OnDisabled()
        {
            RollbackEditing();

            TargetDbLayer.FeaturesToExcludeFromDrawing = null;

            ((SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay).ToSnapOverlays = null;
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.Cursor = System.Windows.Forms.Cursors.Default;

            _cursor = System.Windows.Forms.Cursors.Default;

            base.OnDisabled();
        }

        #endregion
    }
}
