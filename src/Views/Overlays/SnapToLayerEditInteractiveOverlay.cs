/*
 * Adjusts the point being dragged or moved during interactive feature editing so that it snaps
 * onto nearby features of the configured layers. DragFeatureCore and MoveVertexCore first pass the
 * target point through TryToSnapping, which decides whether the edited shape's control point may
 * snap and in which role. FindNearestSnappingPoint then asks each layer for its nearest feature
 * and hands it to a GetSnapToPointShape overload for points, lines or polygons, which tests
 * candidate positions against the tolerance and returns the first accepted point or null. Each
 * accepted snap is recorded in one of two candidate fields that callers read afterwards, and the
 * optional IsNeedToSnapping callback can veto any candidate. MapHook must be set before editing,
 * because every distance check reads its extent, size and map unit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.Overlays
{
    internal class SnapToLayerEditInteractiveOverlay : WelrilioEditInteractiveOverlay
    {
        #region Fields

        /// <summary>
        /// Layers searched for snap targets. When null, TryToSnapping does no snapping and clears
        /// both candidates.
        /// </summary>
        private List<FeatureLayer> _toSnapOverlays;
        /// <summary>
        /// Slot for the last accepted snap of any role other than LineEnd: a line's start point, or
        /// a point feature (role Point).
        /// </summary>
        private EditSnappingInfo _snappedCandidate1;
        private EditSnappingInfo _snappedCandidate2;
        /// <summary>
        /// Maximum snap distance. It is compared in screen pixels when _toleranceType is Screen,
        /// and otherwise in _toleranceUnit. With the default of 6 in pixel mode, a target 4 pixels
        /// from a vertex snaps and one 7 pixels away does not.
        /// </summary>
        private double _tolerance = 6;
        private DistanceUnit _toleranceUnit;
        /// <summary>
        /// Only the Screen value switches on pixel distances. Every other value makes the checks
        /// use map distance in _toleranceUnit.
        /// </summary>
        private ToleranceCoordinates _toleranceType;
        private bool _snappingEnabled;

        #endregion

        #region Public Members

        /// <summary>
        /// Optional veto for each candidate. The candidate is already stored in its slot when this
        /// is called. Returning false clears that slot and lets the search try the next position. A
        /// null callback accepts every candidate.
        /// </summary>
        public Func<EditSnappingInfo, bool> IsNeedToSnapping { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Write-only from outside. Every distance computation dereferences it, so it must be
        /// assigned before snapping is enabled.
        /// </summary>
        public WinformsMap MapHook { private get; set; }

        public bool SnappingEnabled
        {
            get { return _snappingEnabled; }
            set { _snappingEnabled = value; }
        }

        /// <summary>
        /// Replaces the set of layers to snap to. Setting null also drops the IsNeedToSnapping
        /// callback, and any assignment discards both recorded candidates.
        /// </summary>
        public List<FeatureLayer> ToSnapOverlays
        {
            get { return _toSnapOverlays; }
            set
            {
                _toSnapOverlays = value;
                if (_toSnapOverlays == null) IsNeedToSnapping = null;
                
                ClearSnappingData();
            }
        }

        /// <summary>
        /// Selects pixel or map-unit distance for the tolerance. TryToSnapping reads it on every
        /// drag.
        /// </summary>
        public ToleranceCoordinates ToleranceType
        {
            get { return _toleranceType; }
            set { _toleranceType = value; }
        }

        /// <summary>
        /// Read by FindNearestSnappingPoint for the layer search radius and by each
        /// GetSnapToPointShape overload for the final distance test.
        /// </summary>
        public double Tolerance
        {
            get { return _tolerance; }
            set { _tolerance = value; }
        }

        public DistanceUnit ToleranceUnit
        {
            get { return _toleranceUnit; }
            set { _toleranceUnit = value; }
        }

        /// <summary>
        /// Last accepted snap recorded in the non-LineEnd slot, or null.
        /// </summary>
        public EditSnappingInfo SnappedCandidate1
        {
            get { return _snappedCandidate1; }
            set { _snappedCandidate1 = value; }
        }

        public EditSnappingInfo SnappedCandidate2
        {
            get { return _snappedCandidate2; }
            set { _snappedCandidate2 = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Forgets both recorded snaps. ToSnapOverlays calls it on every assignment.
        /// </summary>
        public void ClearSnappingData()
        {
            _snappedCandidate1 = null;
            _snappedCandidate2 = null;
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Replaces the drop point with a snapped point when one is found, then lets the base class
        /// perform the move with it.
        /// </summary>
        protected override Feature DragFeatureCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            PointShape targetControlPointToUse = TryToSnapping(sourceFeature, sourceControlPoint, targetControlPoint);

            return base.DragFeatureCore(sourceFeature, sourceControlPoint, targetControlPointToUse);
        }

        /// <summary>
        /// Same as DragFeatureCore, but for moving a single vertex. The snapped point becomes the
        /// vertex's new position.
        /// </summary>
        protected override Feature MoveVertexCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            PointShape targetControlPointToUse = TryToSnapping(sourceFeature, sourceControlPoint, targetControlPoint);

            return base.MoveVertexCore(sourceFeature, sourceControlPoint, targetControlPointToUse);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Returns the point to use instead of targetControlPoint, or targetControlPoint itself
        /// when nothing is snapped. It also keeps the two candidate slots in step with what is
        /// being edited.
        /// </summary>
        private PointShape TryToSnapping(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            PointShape targetControlPointToUse = targetControlPoint;

            // Both a layer list and the enabled flag are needed. Otherwise the else branch clears
            // the candidates so that no stale snap survives a disabled edit.
            if (_toSnapOverlays != null && _snappingEnabled)
            {
                // Line shapes are handled by whether the control point is one of their end
                // vertices. Every other shape type takes the first branch.
                LineShape lineShape = sourceFeature.GetShape() as LineShape;

                if (lineShape == null)
                {
                    // In the event when the target is not a LineShape, we will just snap from the EndPoint continuesly
                    _snappedCandidate1 = null;
                    _snappedCandidate2 = null;

                    // Point features search with role Point, which records the snap in candidate
                    // 1. Any other non-line shape, such as a polygon, searches with role LineEnd
                    // and records it in candidate 2. A null result keeps the unsnapped target.
                    targetControlPointToUse = FindNearestSnappingPoint(targetControlPoint, _toleranceType == ToleranceCoordinates.Screen, sourceFeature.GetShape() is PointShape ? SnappingPosition.Point : SnappingPosition.LineEnd) ?? targetControlPoint;
                }
                else if (sourceControlPoint.IsTopologicallyEqual(new PointShape(lineShape.Vertices.First().X, lineShape.Vertices.First().Y)))
                {
                    _snappedCandidate1 = null;

                    // The control point is the line's first vertex, so the old start snap is
                    // dropped before searching with role LineStart. An interior vertex of the line
                    // matches neither branch and is not snapped, and both candidates stay as they
                    // were.
                    targetControlPointToUse = FindNearestSnappingPoint(targetControlPoint, _toleranceType == ToleranceCoordinates.Screen, SnappingPosition.LineStart) ?? targetControlPoint;
                }
                else if (sourceControlPoint.IsTopologicallyEqual(new PointShape(lineShape.Vertices.Last().X, lineShape.Vertices.Last().Y)))
                {
                    _snappedCandidate2 = null;

                    // The control point is the line's last vertex, so only the end slot is reset.
                    // A single-vertex line matches the first-vertex branch and never reaches this
                    // one.
                    targetControlPointToUse = FindNearestSnappingPoint(targetControlPoint, _toleranceType == ToleranceCoordinates.Screen, SnappingPosition.LineEnd) ?? targetControlPoint;
                }
            }
            else
            {
                // Snapping is off, so any earlier snap record is discarded along with it.
                _snappedCandidate1 = null;
                _snappedCandidate2 = null;
            }

            return targetControlPointToUse;
        }

        /// <summary>
        /// Snaps to a point feature. It returns pointShapeToSnap when it lies within tolerance and
        /// is not vetoed, and null otherwise.
        /// </summary>
        private PointShape GetSnapToPointShape(PointShape targetPointShape, PointShape pointShapeToSnap, SnappingPosition editSourcePos, bool bPixel = true)
        {
            // In pixel mode the two world points are projected through the current extent and
            // control size, so the same tolerance covers fewer map units when zoomed in.
            double distance = bPixel
                                  ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, pointShapeToSnap, targetPointShape, MapHook.Width, MapHook.Height)
                                  : pointShapeToSnap.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);

            if (distance <= _tolerance)
            {
                EditSnappingInfo snappedCandidatAddUsing;

                // The slot is chosen by role: LineEnd writes candidate 2, and every other role,
                // including Point, writes candidate 1.
                if (editSourcePos == SnappingPosition.LineEnd)
                {
                    _snappedCandidate2 = new EditSnappingInfo(OriginalEditingFeature.Id, pointShapeToSnap.Id, editSourcePos, SnappingPosition.Point);
                    snappedCandidatAddUsing = _snappedCandidate2;
                }
                else
                {
                    _snappedCandidate1 = new EditSnappingInfo(OriginalEditingFeature.Id, pointShapeToSnap.Id, editSourcePos, SnappingPosition.Point);
                    snappedCandidatAddUsing = _snappedCandidate1;
                }

                // The candidate is stored before the callback so the callback can inspect it. A
                // veto clears only the slot just written.
                if (IsNeedToSnapping == null || IsNeedToSnapping(snappedCandidatAddUsing))
                {
                    return pointShapeToSnap;
                }
                else
                {
                    if (editSourcePos == SnappingPosition.LineEnd)
                    {
                        _snappedCandidate2 = null;
                    }
                    else
                    {
                        _snappedCandidate1 = null;
                    }
                }
            }

            return null;
        }

        // This is for 2 scenario: 1)the feature's edit point is the either the start or end node of lineShapeToSnap 2) the feature's edit point is not node in lineShapeToSnap
        private PointShape GetSnapToPointShape(PointShape targetPointShape, LineShape lineShapeToSnap, SnappingPosition editSourcePos, bool bPixel = true)
        {
            // Tests the target against the line in a fixed order: first vertex, last vertex,
            // interior vertices, then the nearest point on an edge. The first position that is
            // within tolerance and not vetoed wins.
            Vertex firstVertex = lineShapeToSnap.Vertices.First();
            PointShape lineStart = new PointShape(firstVertex);
            double distance = bPixel
                                  ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, lineStart, targetPointShape, MapHook.Width, MapHook.Height)
                                  : lineStart.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);

            // A start point within tolerance but vetoed falls through to the end-point test
            // instead of ending the search.
            if (distance <= _tolerance)
            {
                EditSnappingInfo snappedCandidatAddUsing;

                if (editSourcePos == SnappingPosition.LineEnd)
                {
                    _snappedCandidate2 = new EditSnappingInfo(OriginalEditingFeature.Id, lineShapeToSnap.Id, editSourcePos, SnappingPosition.LineStart);
                    snappedCandidatAddUsing = _snappedCandidate2;
                }
                else
                {
                    _snappedCandidate1 = new EditSnappingInfo(OriginalEditingFeature.Id, lineShapeToSnap.Id, editSourcePos, SnappingPosition.LineStart);
                    snappedCandidatAddUsing = _snappedCandidate1;
                }

                if (IsNeedToSnapping == null || IsNeedToSnapping(snappedCandidatAddUsing))
                {
                    return lineStart;
                }
                else
                {
                    if (editSourcePos == SnappingPosition.LineEnd)
                    {
                        _snappedCandidate2 = null;
                    }
                    else
                    {
                        _snappedCandidate1 = null;
                    }
                }
            }

            // The end point is tested even if the start point was vetoed. A vetoed end still
            // leaves the interior vertices and the edge to try.
            Vertex lastVertex = lineShapeToSnap.Vertices.Last();
            PointShape lineEnd = new PointShape(lastVertex);
            distance = bPixel
                                  ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, lineEnd, targetPointShape, MapHook.Width, MapHook.Height)
                                  : lineEnd.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);

            if (distance <= _tolerance)
            {
                EditSnappingInfo snappedCandidatAddUsing;

                if (editSourcePos == SnappingPosition.LineEnd)
                {
                    _snappedCandidate2 = new EditSnappingInfo(OriginalEditingFeature.Id, lineShapeToSnap.Id, editSourcePos, SnappingPosition.LineEnd);
                    snappedCandidatAddUsing = _snappedCandidate2;
                }
                else
                {
                    _snappedCandidate1 = new EditSnappingInfo(OriginalEditingFeature.Id, lineShapeToSnap.Id, editSourcePos, SnappingPosition.LineEnd);
                    snappedCandidatAddUsing = _snappedCandidate1;
                }

                if (IsNeedToSnapping == null || IsNeedToSnapping(snappedCandidatAddUsing))
                {
                    return lineEnd;
                }
                else
                {
                    if (editSourcePos == SnappingPosition.LineEnd)
                    {
                        _snappedCandidate2 = null;
                    }
                    else
                    {
                        _snappedCandidate1 = null;
                    }
                }
            }

            // The range stops one short of each end because both ends were already tested. A
            // two-vertex line has no interior vertices, so this loop does not run.
            for (int i = 1; i < lineShapeToSnap.Vertices.Count - 1; i++)
            {
                PointShape lineVertex = new PointShape(lineShapeToSnap.Vertices[i]);
                distance = bPixel
                               ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, lineVertex, targetPointShape, MapHook.Width, MapHook.Height)
                               : lineVertex.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);

                if (distance <= _tolerance)
                {
                    EditSnappingInfo snappedCandidatAddUsing;

                    if (editSourcePos == SnappingPosition.LineEnd)
                    {
                        _snappedCandidate2 = new EditSnappingInfo(OriginalEditingFeature.Id, lineShapeToSnap.Id, editSourcePos, SnappingPosition.LineVertex);
                        snappedCandidatAddUsing = _snappedCandidate2;
                    }
                    else
                    {
                        _snappedCandidate1 = new EditSnappingInfo(OriginalEditingFeature.Id, lineShapeToSnap.Id, editSourcePos, SnappingPosition.LineVertex);
                        snappedCandidatAddUsing = _snappedCandidate1;
                    }

                    if (IsNeedToSnapping == null || IsNeedToSnapping(snappedCandidatAddUsing))
                    {
                        return lineVertex;
                    }
                    else
                    {
                        if (editSourcePos == SnappingPosition.LineEnd)
                            _snappedCandidate2 = null;
                        else
                            _snappedCandidate1 = null;
                    }
                }
            }

            // Returns null when the nearest point on the line is one of its vertices, so edge
            // snapping only yields points strictly between vertices. For example, with line
            // (0,0)-(10,0), target (5,2) gives (5,0), while target (12,1) projects onto the vertex
            // (10,0) and ends the search with null.
            PointShape closestPoint = _GetClosestEdgePointTo(lineShapeToSnap, targetPointShape, MapHook.MapUnit);
            if (closestPoint == null) return null;

            distance = bPixel
                         ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, closestPoint, targetPointShape, MapHook.Width, MapHook.Height)
                         : closestPoint.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);
            // A point found on an edge is recorded with role LineEdge. Its distance is measured
            // the same way as the vertex checks.
            if (distance <= _tolerance)
            {
                EditSnappingInfo snappedCandidatChangeUsing;

                if (editSourcePos == SnappingPosition.LineEnd)
                {
                    _snappedCandidate2 = new EditSnappingInfo(OriginalEditingFeature.Id, lineShapeToSnap.Id, editSourcePos, SnappingPosition.LineEdge);
                    snappedCandidatChangeUsing = _snappedCandidate2;
                }
                else
                {
                    _snappedCandidate1 = new EditSnappingInfo(OriginalEditingFeature.Id, lineShapeToSnap.Id, editSourcePos, SnappingPosition.LineEdge);
                    snappedCandidatChangeUsing = _snappedCandidate1;
                }

                if (IsNeedToSnapping == null || IsNeedToSnapping(snappedCandidatChangeUsing))
                {
                    return closestPoint;
                }
                else
                {
                    if (editSourcePos == SnappingPosition.LineEnd)
                    {
                        _snappedCandidate2 = null;
                    }
                    else
                    {
                        _snappedCandidate1 = null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Snaps to a polygon's outer ring only, trying every ring vertex first and then the edges
        /// between consecutive vertices. Inner rings are not considered.
        /// </summary>
        private PointShape GetSnapToPointShape(PointShape targetPointShape, PolygonShape polygonShapeToSnap, SnappingPosition editSourcePos, bool bPixel = true)
        {
            // Vertices are tried in ring order, so when two lie within tolerance the earlier one
            // wins even if it is farther away.
            foreach (Vertex vertex in polygonShapeToSnap.OuterRing.Vertices)
            {
                PointShape vertexPointShape = new PointShape(vertex);

                double distance = bPixel
                                      ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, vertexPointShape, targetPointShape, MapHook.Width, MapHook.Height)
                                      : vertexPointShape.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);

                if (distance <= _tolerance)
                {
                    EditSnappingInfo snappedCandidatAddUsing;

                    if (editSourcePos == SnappingPosition.LineEnd)
                    {
                        _snappedCandidate2 = new EditSnappingInfo(OriginalEditingFeature.Id, polygonShapeToSnap.Id, editSourcePos, SnappingPosition.PolygonVertex);
                        snappedCandidatAddUsing = _snappedCandidate2;
                    }
                    else
                    {
                        _snappedCandidate1 = new EditSnappingInfo(OriginalEditingFeature.Id, polygonShapeToSnap.Id, editSourcePos, SnappingPosition.PolygonVertex);
                        snappedCandidatAddUsing = _snappedCandidate1;
                    }

                    if (IsNeedToSnapping == null || IsNeedToSnapping(snappedCandidatAddUsing))
                    {
                        return vertexPointShape;
                    }
                    else
                    {
                        if (editSourcePos == SnappingPosition.LineEnd)
                            _snappedCandidate2 = null;
                        else
                            _snappedCandidate1 = null;
                    }
                }
            }

            // Edges run from vertices[i-1] to vertices[i] for i from 1. No edge is built from the
            // last vertex back to the first, so this relies on the ring listing its closing
            // vertex.
            var vertices = polygonShapeToSnap.OuterRing.Vertices;
            int count = vertices.Count;
            Vertex vertexStart = vertices[0];
            for (int i = 1; i < count; i++)
            {
                // Each edge is wrapped in its own two-vertex LineShape so _GetClosestEdgePointTo
                // can reuse the line logic. A projection that lands on a ring vertex yields null,
                // and that edge is skipped.
                LineShape line = new LineShape(new[] { vertexStart, vertices[i] });
                vertexStart = vertices[i];

                PointShape sPosition = _GetClosestEdgePointTo(line, targetPointShape, MapHook.MapUnit);
                if (sPosition != null)
                {
                    double dis = bPixel
                                     ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, sPosition, targetPointShape, MapHook.Width, MapHook.Height)
                                     : sPosition.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);

                    if (dis <= _tolerance)
                    {
                        EditSnappingInfo snappedCandidatAddUsing;

                        if (editSourcePos == SnappingPosition.LineEnd)
                        {
                            _snappedCandidate2 = new EditSnappingInfo(OriginalEditingFeature.Id, polygonShapeToSnap.Id, editSourcePos, SnappingPosition.PolygonEdge);
                            snappedCandidatAddUsing = _snappedCandidate2;
                        }
                        else
                        {
                            _snappedCandidate1 = new EditSnappingInfo(OriginalEditingFeature.Id, polygonShapeToSnap.Id, editSourcePos, SnappingPosition.PolygonEdge);
                            snappedCandidatAddUsing = _snappedCandidate1;
                        }

                        if (IsNeedToSnapping == null || IsNeedToSnapping(snappedCandidatAddUsing))
                        {
                            return sPosition;
                        }
                        else
                        {
                            if (editSourcePos == SnappingPosition.LineEnd)
                                _snappedCandidate2 = null;
                            else
                                _snappedCandidate1 = null;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the closest point on the line to the target, or null when that point coincides
        /// exactly with any of the line's vertices. The exact floating-point comparison means a
        /// point only slightly off a vertex still counts as an edge point.
        /// </summary>
        private PointShape _GetClosestEdgePointTo(LineShape toSnapLineShape, PointShape targetPointShape, GeographyUnit unit)
        {
            PointShape closestPoint = toSnapLineShape.GetClosestPointTo(targetPointShape, unit);

            foreach (Vertex vertex in toSnapLineShape.Vertices)
            {
                if (closestPoint.X == vertex.X && closestPoint.Y == vertex.Y) return null;
            }

            return closestPoint;
        }

        /// <summary>
        /// Searches the layers in list order and returns from the first layer whose nearest feature
        /// it can classify, even when that feature's tolerance test then yields null. Later layers
        /// are tried only when a layer has no nearby feature or an unrecognised table.
        /// </summary>
        private PointShape FindNearestSnappingPoint(PointShape targetPointShape, bool isPixel, SnappingPosition editSourcePos)
        {
            // In pixel mode the pixel tolerance is converted by MapUtils.SelectionDistance into a
            // search radius for the layer queries. The final per-shape test still compares screen
            // pixels against _tolerance.
            double tolerance = isPixel ? MapUtils.SelectionDistance(MapHook, (float)_tolerance) : _tolerance;
            foreach (FeatureLayer featureLayer in _toSnapOverlays)
            {
                // The list may hold only SqlFeatureLayerEx or InMemoryFeatureLayer instances.
                // Anything else reaches the direct cast in the else branch, which throws.
                SqlFeatureLayerEx sqlFl = featureLayer as SqlFeatureLayerEx;
                if (sqlFl != null)
                {
                    // The editing feature's own Id is passed to the nearest-feature lookup, and a
                    // missing result skips to the next layer.
                    string fid = sqlFl.MuTable.GetNearestMUID(targetPointShape.X, targetPointShape.Y, tolerance, OriginalEditingFeature.Id);
                    Feature featureToSnap = sqlFl.GetFeature(fid);
                    if (featureToSnap == null) continue;

                    // The table name decides the geometry cast. A table not listed here matches no
                    // case and falls through to the next layer.
                    switch (sqlFl.MuTable.TableName)
                    {
                        // These tables are treated as point geometry; the cast throws if a
                        // feature's shape is of another type.
                        case "msm_Node":
                        case "mw_Junction":
                        case "mw_Tank":
                        case "mw_Pump":
                        case "mw_Valve":
                            PointShape pointShapeToSnap = (PointShape)featureToSnap.GetShape();
                            return GetSnapToPointShape(targetPointShape, pointShapeToSnap, editSourcePos, isPixel);
                        // These tables are treated as line geometry and go through the
                        // vertex-then-edge line search.
                        case "msm_Link":
                        case "msm_Pump":
                        case "msm_Valve":
                        case "msm_Weir":
                        case "msm_Orifice":
                        case "mw_Pipe":
                            LineShape lineShapeToSnap = (LineShape)featureToSnap.GetShape();
                            return GetSnapToPointShape(targetPointShape, lineShapeToSnap, editSourcePos, isPixel);
                        // Catchments are treated as polygons and use the outer-ring search.
                        case "msm_Catchment":
                            PolygonShape polygonShapeToSnap = (PolygonShape)featureToSnap.GetShape();
                            return GetSnapToPointShape(targetPointShape, polygonShapeToSnap, editSourcePos, isPixel);
                    }
                }
                else
                {
                    // Opened for the query and closed right after it. A query that throws skips
                    // the Close call.
                    InMemoryFeatureLayer inMemFl = (InMemoryFeatureLayer) featureLayer;
                    inMemFl.Open();
                    // Asks for at most one feature within the search radius, ignoring no columns.
                    // The radius is always given in meters here, whatever _toleranceUnit is.
                    Collection<Feature> features = inMemFl.FeatureSource.GetFeaturesNearestTo(targetPointShape, MapHook.MapUnit, 1, new List<string>(),
                        tolerance, DistanceUnit.Meter);
                    inMemFl.Close();
                    // With no feature in range the count is 0 and the next layer is tried. Shapes
                    // other than point, line or polygon are also passed over.
                    if (features.Count == 1)
                    {
                        BaseShape shape = features[0].GetShape();
                        if (shape is PointShape)
                        {
                            PointShape pointShapeToSnap = (PointShape)shape;
                            return GetSnapToPointShape(targetPointShape, pointShapeToSnap, editSourcePos, isPixel);
                        }
                        else if (shape is LineShape)
                        {
                            LineShape lineShapeToSnap = (LineShape) shape;
                            return GetSnapToPointShape(targetPointShape, lineShapeToSnap, editSourcePos, isPixel);
                        }
                        else if (shape is PolygonShape)
                        {
                            PolygonShape polygonShapeToSnap = (PolygonShape) shape;
                            return GetSnapToPointShape(targetPointShape, polygonShapeToSnap, editSourcePos, isPixel);
                        }
                    }
                }
            }
            
            // Reached when no layer returned a result. TryToSnapping then keeps the unsnapped
            // target.
            return null;
        }
        #endregion
    }
}
