/*
 * Makes a drawing track jump to nearby features of chosen layers while the user draws. Before a
 * track starts, MouseMoveCore searches for a target under the cursor and shows a marker. While the
 * track is drawn, OnMouseMoved replaces the moving vertex with the snapped one, and OnVertexAdding
 * puts it into clicks. FindNearestSnappingPoint picks one candidate feature per layer. The
 * GetSnapToPointShape overloads then test that feature's vertices and edges against Tolerance and
 * record the hit in _snappedEndInfo, which IsNeedToSnapping can veto. OnTrackStarting turns the
 * last hit into the start info, and OnTrackEnded resets everything.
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
    /// <summary>
    /// Describes one snap hit; the GetSnapToPointShape overloads fill it in, and its table name is
    /// null when the hit came from an in-memory layer.
    /// </summary>
    public class SnappingTargetInfo
    {
        /// <summary>
        /// it is an id of snapping layer table.
        /// e.g.mw_Pipe,msm_Link.
        /// </summary>
        public string SnappedTableName { get; set; }

        /// <summary>
        /// Holds the Id of the snapped shape, or in consecutive mode the "_ToNodeID" value of the
        /// record just created.
        /// </summary>
        public string SnappedMuid { get; set; }

        /// <summary>
        /// Tells which part was hit: a point, a line start, end, inner vertex or edge, or a polygon
        /// vertex or edge.
        /// </summary>
        public SnappingPosition SnappedPosition { get; set; }
    }

    /// <summary>
    /// The snap to layer tracking overlay.
    /// </summary>
    class SnapToLayerTrackInteractiveOverlay : WelrilioTrackInteractiveOverlay
    {
        #region Fields

        /// <summary>
        /// Added to the map only for the moment of a refresh in MouseMoveCore; ResetStatus removes
        /// it.
        /// </summary>
        private readonly LayerOverlay _trackSnappingOverlay;
        /// <summary>
        /// Holds at most one marker feature, because every add is preceded by a clear; DrawCore
        /// draws feature 0.
        /// </summary>
        private readonly InMemoryFeatureLayer _trackSnappingLayer;
        /// <summary>
        /// Compared with screen pixels when ToleranceType is Screen, otherwise with world distance
        /// in ToleranceUnit.
        /// </summary>
        private double _tolerance = 6;
        /// <summary>
        /// Searched in list order; the first layer that yields a candidate feature decides the
        /// result, even when that candidate then fails the tolerance test.
        /// </summary>
        private List<FeatureLayer> _toSnapOverlays;
        private DistanceUnit _toleranceUnit;
        private ToleranceCoordinates _toleranceType;
        private Cursor _defaultMapCursor = Cursors.Default;
        /// <summary>
        /// True while _snappedVertex is the current snap, so that OnVertexAdding substitutes it for
        /// the clicked vertex.
        /// </summary>
        private bool _isSnapped;
        private Vertex _snappedVertex;
        /// <summary>
        /// Counts left presses; polygon mode uses it to choose which vertex to replace, and
        /// ResetStatus sets it back to 0.
        /// </summary>
        private int _polygonTrackClickCount;
        /// <summary>
        /// Set by the first OnMouseMoved with snapping on; while it is true, MouseMoveCore skips
        /// its hover search.
        /// </summary>
        private bool _isTrackStarted;
        private SnappingTargetInfo _snappedStartInfo;
        /// <summary>
        /// The latest hit; it is cleared at the start of every search, so null means the last
        /// search found nothing accepted.
        /// </summary>
        private SnappingTargetInfo _snappedEndInfo;
        private bool _snappingEnabled;
        /// <summary>
        /// When false, the next MouseMoveCore that changes the marker skips the map refresh once
        /// and sets the flag back to true; a double-click clears it.
        /// </summary>
        private bool _trackingOverlayRefresh;

        #endregion

        /// <summary>
        /// Filter over candidate hits; null accepts every hit, and a false result drops the
        /// candidate so the overload tries the shape's next vertex or edge.
        /// </summary>
        public Func<SnappingTargetInfo,bool> IsNeedToSnapping { get; set; }

        /// <summary>
        /// Together with LinkBaseMuidCreated, makes a double-click chain the next track from the
        /// end node of the record just created.
        /// </summary>
        public bool LinkBaseConsecutiveMode { get; set; }

        public string LinkBaseMuidCreated { get; set; }
        public string LinkBaseTableName { get; set; }

        public Cursor DefaultMapCursor
        {
            get { return _defaultMapCursor; }
            set { _defaultMapCursor = value; }
        }

        public bool SnappingEnabled
        {
            get { return _snappingEnabled; }
            set { _snappingEnabled = value; }
        }

        /// <summary>
        /// Overlays that the track operate on will snapping to.
        /// </summary>
        public List<FeatureLayer> ToSnapOverlays
        {
            get { return _toSnapOverlays; }

            set
            {
                // Every assignment resets the status and clears both snap infos, and that reset
                // uses MapHook, so MapHook must be set before this property. Assigning null also
                // drops the filter and the custom cursor.
                _toSnapOverlays = value;
                if (_toSnapOverlays == null)
                {
                    IsNeedToSnapping = null;
                    _defaultMapCursor = Cursors.Default;
                }
                ResetStatus();
                ClearSnappingData();
            }
        }

        /// <summary>
        /// The type of tolerance should be pixel or coordinate.
        /// </summary>
        public ToleranceCoordinates ToleranceType
        {
            get { return _toleranceType; }
            set { _toleranceType = value; }
        }

        /// <summary>
        /// The Snap tolerance.
        /// </summary>
        public double Tolerance
        {
            get { return _tolerance; }
            set { _tolerance = value; }
        }

        /// <summary>
        /// The DistanceUnit of tolerance.
        /// </summary>
        public DistanceUnit ToleranceUnit
        {
            get { return _toleranceUnit; }
            set { _toleranceUnit = value; }
        }

        public SnappingTargetInfo SnappedStartInfo
        {
            get { return _snappedStartInfo; }
        }

        public SnappingTargetInfo SnappedEndInfo
        {
            get { return _snappedEndInfo; }
        }

        /// <summary>
        /// The map which the overlay located it.
        /// </summary>
        public WinformsMap MapHook { private get; set; }

        public bool IsTrackStarted
        {
            get { return _isTrackStarted; }
        }

        public PointStyle TrackSnappingLayerPointStyle
        {
            // Write-only; DrawCore reads this same style back when it paints the marker.
            set { _trackSnappingLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = value; }
        }

        #region Ctor

        public SnapToLayerTrackInteractiveOverlay()
        {
            // The refresh flag starts true so the first marker change repaints. The marker style
            // applies from zoom level 1 through level 20.
            _trackingOverlayRefresh = true;
            _trackSnappingLayer = new InMemoryFeatureLayer();
            _trackSnappingOverlay = new LayerOverlay();
            _trackSnappingOverlay.Layers.Add(_trackSnappingLayer);

            _trackSnappingLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = PointStyles.City2;
            _trackSnappingLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
        }
        #endregion

        /// <summary>
        /// Clear Snapping data.
        /// </summary>
        public void ClearSnappingData()
        {
            _snappedStartInfo = null;
            _snappedEndInfo = null;
        }

        /// <summary>
        /// Clear track feature layer snapping data and reset the status.
        /// </summary>
        public void ResetStatus()
        {
            // Does not touch the snap infos; ClearSnappingData handles those, so a finished
            // track's start and end info stay readable after OnTrackEnded.
            _isSnapped = false;
            _polygonTrackClickCount = 0;
            _isTrackStarted = false;

            _trackSnappingLayer.InternalFeatures.Clear();
            MapHook.Overlays.Remove(_trackSnappingOverlay);
        }

        /// <summary>
        /// Get the snapping point to the targetPointShape.
        /// </summary>
        /// <param name="tableNameToSnap"></param>
        /// <param name="targetPointShape"></param>
        /// <param name="pointShapeToSnap"></param>
        /// <param name="bPixel"></param>
        /// <returns></returns>
        PointShape GetSnapToPointShape(string tableNameToSnap, PointShape targetPointShape, PointShape pointShapeToSnap, bool bPixel = true)
        {
            // A pixel distance comes from ExtentHelper using the current extent and control size.
            // For example, with Tolerance 6 a node 4 pixels away snaps and one 7 pixels away
            // returns null.
            var distance = bPixel
                        ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, pointShapeToSnap, targetPointShape, MapHook.Width, MapHook.Height)
                        : pointShapeToSnap.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);
            if (distance <= _tolerance)
            {
                // Written before the filter call because the filter receives this object; it is
                // set back to null on rejection so callers see no hit.
                _snappedEndInfo = new SnappingTargetInfo(){SnappedTableName = tableNameToSnap, SnappedMuid = pointShapeToSnap.Id, SnappedPosition = SnappingPosition.Point};
                if (IsNeedToSnapping==null || (IsNeedToSnapping(_snappedEndInfo)))
                {
                    return pointShapeToSnap;
                }
                _snappedEndInfo = null;
            }
            return null;
        }

        /// <summary>
        /// Get the snapping point to the targetPointShape.
        /// </summary>
        /// <param name="tableNameToSnap"></param>
        /// <param name="targetPointShape"></param>
        /// <param name="lineShapeToSnap"></param>
        /// <param name="bPixel"></param>
        /// <returns></returns>
        PointShape GetSnapToPointShape(string tableNameToSnap, PointShape targetPointShape, LineShape lineShapeToSnap, bool bPixel = true)
        {
            // Tries, in order, the first vertex, the last vertex, the inner vertices and the
            // nearest edge point, and returns the first one within tolerance. If the target is 5
            // px from the start and 2 px from the middle vertex, the result is still LineStart.
            var vertex = lineShapeToSnap.Vertices.First();
            var vertexPointShape = new PointShape(vertex);
            var distance = bPixel
                        ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, vertexPointShape, targetPointShape, MapHook.Width, MapHook.Height)
                        : vertexPointShape.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);
            if (distance <= _tolerance)
            {
                _snappedEndInfo = new SnappingTargetInfo(){SnappedTableName = tableNameToSnap, SnappedMuid = lineShapeToSnap.Id, SnappedPosition = SnappingPosition.LineStart};
                if (IsNeedToSnapping == null || (IsNeedToSnapping(_snappedEndInfo)))
                {
                    return vertexPointShape;
                }
                _snappedEndInfo = null;
            }

            // For a one-vertex line this tests the same vertex again, now tagged LineEnd.
            vertex = lineShapeToSnap.Vertices.Last();
            vertexPointShape = new PointShape(vertex);
            distance = bPixel
                        ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, vertexPointShape, targetPointShape, MapHook.Width, MapHook.Height)
                        : vertexPointShape.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);
            if (distance <= _tolerance)
            {
                _snappedEndInfo = new SnappingTargetInfo(){SnappedTableName = tableNameToSnap, SnappedMuid = lineShapeToSnap.Id, SnappedPosition = SnappingPosition.LineEnd};
                if (IsNeedToSnapping == null || (IsNeedToSnapping(_snappedEndInfo)))
                {
                    return vertexPointShape;
                }
                _snappedEndInfo = null;
            }

            // Runs from 1 to Count-2 because both endpoints were already tested; a two-vertex line
            // makes no passes.
            for (var i = 1; i < (lineShapeToSnap.Vertices.Count - 1); i++)
            {
                vertexPointShape = new PointShape(lineShapeToSnap.Vertices[i]);
                distance = bPixel
                            ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, vertexPointShape, targetPointShape, MapHook.Width, MapHook.Height)
                            : vertexPointShape.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);
                if (distance <= _tolerance)
                {
                    _snappedEndInfo = new SnappingTargetInfo(){SnappedTableName = tableNameToSnap, SnappedMuid = lineShapeToSnap.Id, SnappedPosition = SnappingPosition.LineVertex};
                    if (IsNeedToSnapping == null || (IsNeedToSnapping(_snappedEndInfo)))
                    {
                        return vertexPointShape;
                    }
                    _snappedEndInfo = null;
                }
            }

            // Null means the closest point lies exactly on a vertex, and every vertex has already
            // been tested, so there is nothing left to try.
            vertexPointShape = _GetClosestEdgePointTo(lineShapeToSnap, targetPointShape, MapHook.MapUnit);
            if (vertexPointShape == null)
            {
                return null;
            }
            distance = bPixel
                        ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, vertexPointShape, targetPointShape, MapHook.Width, MapHook.Height)
                        : vertexPointShape.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);
            if (distance <= _tolerance)
            {
                _snappedEndInfo = new SnappingTargetInfo(){SnappedTableName = tableNameToSnap, SnappedMuid = lineShapeToSnap.Id, SnappedPosition = SnappingPosition.LineEdge};
                if (IsNeedToSnapping == null || (IsNeedToSnapping(_snappedEndInfo)))
                {
                    return vertexPointShape;
                }
                _snappedEndInfo = null;
            }
            return null;
        }

        /// <summary>
        /// Get the snapping point to the targetPointShape.
        /// </summary>
        /// <param name="tableNameToSnap"></param>
        /// <param name="targetPointShape"></param>
        /// <param name="polygonShapeToSnap"></param>
        /// <param name="bPixel"></param>
        /// <returns></returns>
        PointShape GetSnapToPointShape(string tableNameToSnap, PointShape targetPointShape, PolygonShape polygonShapeToSnap, bool bPixel = true)
        {
            // Only the outer ring is used, so points near inner rings never snap; its vertices are
            // all tested before any edge.
            foreach (Vertex vertex in polygonShapeToSnap.OuterRing.Vertices)
            {
                var vertexPointShape = new PointShape(vertex);
                var distance = bPixel
                            ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, vertexPointShape, targetPointShape, MapHook.Width, MapHook.Height)
                            : vertexPointShape.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);
                if (distance <= _tolerance)
                {
                    _snappedEndInfo = new SnappingTargetInfo() { SnappedTableName = tableNameToSnap, SnappedMuid = polygonShapeToSnap.Id, SnappedPosition = SnappingPosition.PolygonVertex };
                    if (IsNeedToSnapping == null || (IsNeedToSnapping(_snappedEndInfo)))
                    {
                        return vertexPointShape;
                    }
                    _snappedEndInfo = null;
                }
            }

            // Builds one segment per pair of consecutive ring vertices, vertices[i-1] to
            // vertices[i]; 5 vertices give 4 segments, and vertex0 trails one step behind i.
            var vertices = polygonShapeToSnap.OuterRing.Vertices;
            int count = vertices.Count;
            Vertex vertex0 = vertices[0];
            for (int i = 1; i < count; i++)
            {
                var lineShape = new LineShape(new[] { vertex0, vertices[i] });
                vertex0 = vertices[i];
                // Null when the segment's closest point is one of its ends, which the vertex loop
                // above already judged.
                PointShape closestShape = _GetClosestEdgePointTo(lineShape, targetPointShape, MapHook.MapUnit);
                if (closestShape == null)
                {
                    continue;
                }

                var distance = bPixel
                            ? ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(MapHook.CurrentExtent, closestShape, targetPointShape, MapHook.Width, MapHook.Height)
                            : closestShape.GetDistanceTo(targetPointShape, MapHook.MapUnit, _toleranceUnit);
                if (distance <= _tolerance)
                {
                    _snappedEndInfo = new SnappingTargetInfo() { SnappedTableName = tableNameToSnap, SnappedMuid = polygonShapeToSnap.Id, SnappedPosition = SnappingPosition.PolygonEdge };
                    if (IsNeedToSnapping == null || IsNeedToSnapping(_snappedEndInfo))
                    {
                        return closestShape;
                    }
                    _snappedEndInfo = null;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Gets the point on the edge of a line closest to the target shape.
        /// </summary>
        /// <param name="toSnapLineShape"></param>
        /// <param name="targetPointShape">The target shape.</param>
        /// <param name="unit">The unit of measurement for the distance.</param>
        /// <returns>The closest point to the target.</returns>
        PointShape _GetClosestEdgePointTo(LineShape toSnapLineShape, PointShape targetPointShape, GeographyUnit unit)
        {
            // Compares coordinates exactly, so a projected point that only nearly matches a vertex
            // still counts as an edge point.
            PointShape pointShape = toSnapLineShape.GetClosestPointTo(targetPointShape, unit);
            foreach (var vertex in toSnapLineShape.Vertices)
            {
                if (pointShape.X == vertex.X && pointShape.Y == vertex.Y)
                {
                    return null;
                }
            }

            return pointShape;
        }

        /// <summary>
        /// Find the nearest snapping point to the passed in point.
        /// </summary>
        /// <param name="targetPointShape">The point on screen.</param>
        /// <param name="isPixel">Whether the tolerance is in pixels.</param>
        /// <returns></returns>
        private PointShape FindNearestSnappingPoint(PointShape targetPointShape, bool isPixel = true)
        {
            // The spatial query needs a radius in map units, so a pixel tolerance is converted
            // with MapUtils.SelectionDistance; the final test in GetSnapToPointShape measures in
            // pixels again.
            var toleranceInMapUnit = isPixel
                                            ? MapUtils.SelectionDistance(MapHook, (float) _tolerance)
                                            : _tolerance;

            foreach (FeatureLayer featureLayer in _toSnapOverlays)
            {
                var sqlFeatureLayer = featureLayer as SqlFeatureLayerEx;
                if (sqlFeatureLayer != null)
                {
                    // The table's own query returns the nearest id within the radius; when no
                    // feature exists for it, the search moves on to the next layer.
                    var muIdNear = sqlFeatureLayer.MuTable.GetNearestMUID(targetPointShape.X, targetPointShape.Y, toleranceInMapUnit, null);
                    var feature = sqlFeatureLayer.GetFeature(muIdNear);
                    if (feature == null)
                    {
                        continue;
                    }
                    // The table name chooses the shape cast; a table not listed here falls
                    // through, and the next layer is searched.
                    switch (sqlFeatureLayer.MuTable.TableName)
                    {
                        case "msm_Node":
                        case "mw_Junction":
                        case "mw_Tank":
                        case "mw_Pump":
                        case "mw_Valve":
                            var suitabled = (PointShape)feature.GetShape();
                            return GetSnapToPointShape(sqlFeatureLayer.MuTable.TableName, targetPointShape, suitabled, isPixel);
                        case "mw_Pipe":
                        case "msm_Link":
                        case "msm_Pump":
                        case "msm_Valve":
                        case "msm_Weir":
                        case "msm_Orifice":
                            var lineShapeToSnap = (LineShape)feature.GetShape();
                            return GetSnapToPointShape(sqlFeatureLayer.MuTable.TableName, targetPointShape, lineShapeToSnap, isPixel);
                        case "msm_Catchment":
                            var polygonShape = (PolygonShape)feature.GetShape();
                            return GetSnapToPointShape(sqlFeatureLayer.MuTable.TableName, targetPointShape, polygonShape, isPixel);
                    }

                }
                else
                {
                    // Any layer that is not a SqlFeatureLayerEx must be an InMemoryFeatureLayer or
                    // this cast throws. The layer is opened only for the query and closed right
                    // after.
                    var inMemoryFeatureLayer = (InMemoryFeatureLayer)featureLayer;
                    inMemoryFeatureLayer.Open();
                    // Asks for one feature and passes the radius in meters, whatever ToleranceUnit
                    // is set to.
                    var collection = inMemoryFeatureLayer.FeatureSource.GetFeaturesNearestTo(targetPointShape, MapHook.MapUnit, 1, new List<string>(), toleranceInMapUnit, DistanceUnit.Meter);
                    inMemoryFeatureLayer.Close();

                    // An empty result moves on to the next layer; a shape that is not a point,
                    // line or polygon does too.
                    if (collection.Count == 1)
                    {
                        BaseShape closestShape = collection[0].GetShape();
                        if (closestShape is PointShape)
                        {
                            var suitabled = (PointShape)closestShape;
                            return GetSnapToPointShape(null, targetPointShape, suitabled, isPixel);
                        }

                        if (closestShape is LineShape)
                        {
                            var lineShapeToSnap = (LineShape)closestShape;
                            return GetSnapToPointShape(null, targetPointShape, lineShapeToSnap, isPixel);
                        }

                        if (closestShape is PolygonShape)
                        {
                            var polygonShape = (PolygonShape)closestShape;
                            return GetSnapToPointShape(null, targetPointShape, polygonShape, isPixel);
                        }
                    }
                }
               
            }
            return null;
        }

        protected override void OnTrackStarting(TrackStartingTrackInteractiveOverlayEventArgs e)
        {
            // The hit found under the cursor when the track begins becomes the start info, and the
            // end info is cleared so later hits describe the track's end. The hover marker is
            // dropped at the same time.
            _snappedStartInfo = _snappedEndInfo;
            _snappedEndInfo = null;
            if (_trackSnappingLayer.InternalFeatures.Count > 0)
            {
                _trackSnappingLayer.InternalFeatures.Clear();
            }
            base.OnTrackStarting(e);
        }

        protected override void OnTrackEnded(TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            // Resets before the base raises its event, so handlers already see a cleared marker
            // and IsTrackStarted false.
            ResetStatus();
            base.OnTrackEnded(e);
        }

        /// <summary>
        ///     Handles the MouseDoubleClick event.
        /// </summary>
        /// <param name="interactionArguments">
        ///     The interaction arguments of the double click.
        /// </param>
        /// <returns>
        ///     The interactive result.
        /// </returns>
        protected override InteractiveResult MouseDoubleClickCore(InteractionArguments interactionArguments)
        {
            // The base handling runs first; snapping is skipped when no layers are set, snapping
            // is off or no track mode is active.
            InteractiveResult result = base.MouseDoubleClickCore(interactionArguments);
            if (_toSnapOverlays == null || !_snappingEnabled || TrackMode == TrackMode.None)
            {
                return result;
            }
            // Keeps the next hover pass from refreshing the map right after the double-click.
            _trackingOverlayRefresh = false;
            // In consecutive mode the double-click also counts as a click. The next start info
            // then comes from the "_ToNodeID" column of LinkBaseTableName, read through the first
            // snap layer, which must be a SqlFeatureLayerEx. Clearing LinkBaseMuidCreated makes
            // this happen once per created record.
            if (LinkBaseConsecutiveMode && !string.IsNullOrEmpty(LinkBaseMuidCreated))
            {
                result = MouseClick(interactionArguments);
                var sqlLayer = (SqlFeatureLayerEx)_toSnapOverlays[0];
                var muidCreated = sqlLayer.MuTable.DataTables[LinkBaseTableName].GetString(LinkBaseMuidCreated, "_ToNodeID");
                _snappedStartInfo = new SnappingTargetInfo() { SnappedMuid = muidCreated, SnappedPosition = SnappingPosition.Point };
                LinkBaseMuidCreated = null;
                result.DrawThisOverlay = InteractiveOverlayDrawType.DoNotDraw;
                return result;
            }
            // Otherwise it searches at the double-click point; a hit sets the snapped vertex, so a
            // vertex added after this uses it.
            _snappedEndInfo = null;
            PointShape touchPointShape = ExtentHelper.ToWorldCoordinate(MapHook.CurrentExtent, interactionArguments.ScreenX, interactionArguments.ScreenY, MapHook.Width, MapHook.Height);
            PointShape pointShape = FindNearestSnappingPoint(touchPointShape, _toleranceType == ToleranceCoordinates.Screen);
            if (pointShape != null && _snappedEndInfo != null)
            {
                _isSnapped = true;
                _snappedVertex = new Vertex(pointShape.X, pointShape.Y);
            }
            result.DrawThisOverlay = InteractiveOverlayDrawType.DoNotDraw;
            return result;
        }

        protected override void OnMapMouseDown(MapMouseDownInteractiveOverlayEventArgs e)
        {
            // Only left presses count, because right presses add no vertex.
            if (e.InteractionArguments.MouseButton == MapMouseButton.Left)
            {
                _polygonTrackClickCount++;
            }
            base.OnMapMouseDown(e);
        }

        protected override void OnMouseMoved(MouseMovedTrackInteractiveOverlayEventArgs e)
        {
            _snappedEndInfo = null;
            if (_toSnapOverlays != null && _snappingEnabled)
            {
                // Reaching this handler means a track is being drawn, so the hover search in
                // MouseMoveCore stops from here on.
                _isTrackStarted = true;
                PointShape movedPointShape, snappedPointShape;

                var movedVertex = e.MovedVertex;
                movedPointShape = new PointShape(movedVertex.X, e.MovedVertex.Y);

                snappedPointShape = FindNearestSnappingPoint(movedPointShape, _toleranceType == ToleranceCoordinates.Screen);
                if (snappedPointShape != null)
                {
                    // Vertices is shared with the base overlay, so the write lock guards the
                    // replacement and marker update, and finally releases it even on failure.
                    Lock.EnterWriteLock();
                    try
                    {
                        _snappedVertex = new Vertex(snappedPointShape.X, snappedPointShape.Y);
                        e.MovedVertex = _snappedVertex;

                        // Polygon mode: after the first click the moving vertex is index 1, and
                        // after that it is Count-2 while the last entry stays unchanged; with 5
                        // vertices, index 3 is replaced.
                        if (TrackMode == TrackMode.Polygon)
                        {
                            if (_polygonTrackClickCount == 1)
                            {
                                Vertices[1] = _snappedVertex;
                            }
                            else
                            {
                                Vertices[Vertices.Count - 2] = _snappedVertex;
                            }

                        }
                        else
                        {
                            // Other modes keep the moving vertex last.
                            Vertices[Vertices.Count - 1] = _snappedVertex;
                        }

                        _isSnapped = true;

                        //for snapping mark
                        _trackSnappingLayer.InternalFeatures.Clear();

                        _snappedVertex = new Vertex(snappedPointShape.X, snappedPointShape.Y);
                        _trackSnappingLayer.InternalFeatures.Add(new Feature(snappedPointShape));
                        MapHook.Cursor = Cursors.Default;
                    }
                    finally
                    {
                        Lock.ExitWriteLock();
                    }
                }
                else
                {
                    // Clears the marker and restores the custom cursor only when a marker was
                    // shown, so plain moves don't reset the cursor each time.
                    _isSnapped = false;
                    if (_trackSnappingLayer.InternalFeatures.Count > 0)
                    {
                        _trackSnappingLayer.InternalFeatures.Clear();
                        MapHook.Cursor = _defaultMapCursor;
                    }
                }

            }
            base.OnMouseMoved(e);
        }

        protected override void OnVertexAdding(VertexAddingTrackInteractiveOverlayEventArgs e)
        {
            // Replaces the clicked position with the snapped one so the stored vertex lands
            // exactly on the target.
            if (_isSnapped)
            {
                e.AddingVertex = _snappedVertex;
            }
            base.OnVertexAdding(e);
        }

        protected override InteractiveResult MouseMoveCore(InteractionArguments interactionArguments)
        {
            // With snapping off, stale snap info is dropped so SnappedStartInfo and SnappedEndInfo
            // read null.
            if (_toSnapOverlays == null || !_snappingEnabled)
            {
                _snappedStartInfo = null;
                _snappedEndInfo = null;
                return base.MouseMoveCore(interactionArguments);
            }
            // Hover search runs only before a track starts; during tracking OnMouseMoved does the
            // snapping.
            if (TrackMode != TrackMode.None && !_isTrackStarted)
            {
                _snappedEndInfo = null;
                _isSnapped = false;
                PointShape touchPointShape = ExtentHelper.ToWorldCoordinate(MapHook.CurrentExtent, interactionArguments.ScreenX, interactionArguments.ScreenY, MapHook.Width, MapHook.Height);
                PointShape pointShape = FindNearestSnappingPoint(touchPointShape, _toleranceType == ToleranceCoordinates.Screen);
                // No target: the marker is removed, and the map refreshes unless a double-click
                // just asked to skip one.
                if (pointShape == null)
                {
                    if (_trackSnappingLayer.InternalFeatures.Count > 0)
                    {
                        _trackSnappingLayer.InternalFeatures.Clear();
                        if (_trackingOverlayRefresh)
                        {
                            MapHook.Refresh(_trackSnappingOverlay);
                        }
                        else
                        {
                            _trackingOverlayRefresh = true;
                        }
                        MapHook.Cursor = _defaultMapCursor;
                    }
                }
                else
                {
                    // A non-null point with a null end info cannot happen here, since each
                    // returned point comes with accepted info; the check keeps the marker tied to
                    // an accepted hit.
                    if (_snappedEndInfo != null)
                    {
                        _isSnapped = true;
                        _snappedVertex = new Vertex(pointShape.X, pointShape.Y);
                        _trackSnappingLayer.InternalFeatures.Clear();
                        _trackSnappingLayer.InternalFeatures.Add(new Feature(pointShape));
                        if (_trackingOverlayRefresh)
                        {
                            // The overlay is added, refreshed and removed, so the marker is
                            // painted once without staying in the map's overlay list.
                            MapHook.Overlays.Add(_trackSnappingOverlay);
                            MapHook.Refresh(_trackSnappingOverlay);
                            MapHook.Overlays.Remove(_trackSnappingOverlay);
                        }
                        else
                        {
                            _trackingOverlayRefresh = true;
                        }

                        MapHook.Cursor = Cursors.Default;
                    }
                }
            }
            return base.MouseMoveCore(interactionArguments);
        }

        protected override void DrawCore(GeoCanvas canvas)
        {
            // Paints only the first marker feature on this overlay's canvas so the marker stays
            // visible while tracking; the empty callouts collection serves as both label argument
            // lists.
            if (_trackSnappingLayer.InternalFeatures.Count > 0)
            {
                var callouts = new Collection<SimpleCandidate>();
                var features = new[] { _trackSnappingLayer.InternalFeatures[0] };
                _trackSnappingLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle.Draw(
                    features, canvas, callouts, callouts);
            }
            base.DrawCore(canvas);
        }
    }
}
