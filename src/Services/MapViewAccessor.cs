/*
 * Lets the rest of the application drive the map view. It highlights database and non-database
 * features, shows scenario differences, and forwards selection changes as a global
 * "DbViewOperationNotification" event. It also controls the flag-path tool, draws and reads track
 * polygons, and toggles catchment gap and overlap highlights. Initialize must run first: it stores
 * the presenter and looks up the highlight and scenario-difference overlays and layers by name
 * from MapToolBase.Overlays, and most other members use these fields. Highlight entries are keyed
 * by a table or layer name joined directly to the feature id. The map is refreshed through the
 * static MapToolBase helpers after each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.MapView.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.SharedComponents;
using LANNOLOR.Tracing;
using Microsoft.Practices.CompositeUI.EventBroker;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Services
{
    public sealed class MapViewAccessor : IMapViewAccessor
    {
        #region variables
        /// <summary>
        /// Static, so every instance shares it. DrawPolygonSelection sets it to true and then loops
        /// until TrackOverlay_TrackEnded or a right-click in TrackOverlay_TrackCancelled sets it
        /// back to false.
        /// </summary>
        private static bool _bWaingforPolygontoFinish;
        /// <summary>
        /// Holds highlighted features keyed by table (or layer) name plus feature id, and also the
        /// "Gap"/"Lap" catchment shapes. It stays null when Initialize finds no "HighLightLayer" in
        /// the overlay.
        /// </summary>
        private InMemoryFeatureLayer _highlightLayer;
        /// <summary>
        /// Holds the features marked "Updated", "Added" or "Deleted" by ShowScenarioDifference. It
        /// is only set if the "SceDiffOverlay" overlay exists.
        /// </summary>
        private InMemoryFeatureLayer _sceDiffLayer;
        private LayerOverlay _highlightOverlay;

        private LayerOverlay _sceDiffOverlay;
        private MapViewPresenter _mapPresenter;
        #endregion

        /// <summary>
        /// Must be called before any other member, since almost every member uses the presenter or
        /// these cached layers. If either named overlay is missing, the overlay is null and its
        /// layer field is left unassigned, so the highlight methods later return false.
        /// </summary>
        public void Initialize(MapViewPresenter mapViewPresenter)
        {
            _mapPresenter = mapViewPresenter;
            _bWaingforPolygontoFinish = false;
            _highlightOverlay = MapToolBase.Overlays["HighLightOverlay"] as LayerOverlay;
            if (_highlightOverlay != null)
                _highlightLayer = _highlightOverlay.Layers["HighLightLayer"] as InMemoryFeatureLayer;
            _sceDiffOverlay = MapToolBase.Overlays["SceDiffOverlay"] as LayerOverlay;
            if (_sceDiffOverlay != null)
                _sceDiffLayer = _sceDiffOverlay.Layers["SceDiffLayer"] as InMemoryFeatureLayer;
        }

        public Rectangle MapDbDataFullExtent
        {
            get
            {
                // Uses the water-distribution map manager when the active model is
                // WaterDistribution, and the CS manager for any other model option. In both cases
                // it asks for the whole database extent with the argument false.
                return MapUtils.GetRectangle(ActiveModel.Model == DataModule.Interface.DataType.MUModelOption.WaterDistribution
                    ? _mapPresenter.WdMapManager.UpdateWholeDbExtent(false) : _mapPresenter.CsMapManager.UpdateWholeDbExtent(false));
            }
        }

        public Rectangle CurrentMapExtent
        {
            get
            {
                // When MapUtils.GetRectangle returns null, a degenerate rectangle at (0,0)–(0,0)
                // is returned, so callers never get null.
                return MapUtils.GetRectangle(MapToolBase.MapCurrentExtent) ?? new Rectangle(new Point2D(0, 0), new Point2D(0, 0));
            }
        }

        /// <summary>
        /// Returns a new list filled from the shared selection store. The list is empty when
        /// Initialize has not run (no presenter) or when nothing is selected for that table.
        /// </summary>
        public List<string> GetSelectedMuids(string table)
        {
            List<string> obIds = new List<string>();
            if (this._mapPresenter != null && MapToolSelectorBase.SelectionMuids.ContainsKey(table))
            {
                obIds.AddRange(MapToolSelectorBase.SelectionMuids[table]);
            }
            return obIds;
        }

        public void SetSelectionMuids(string table, List<string> muids)
        {
            try
            {
                // The single-table call is wrapped into a one-entry dictionary so both overloads
                // publish the same event arguments.
                Dictionary<string, List<string>> muidDictionary = new Dictionary<string, List<string>> { { table, muids } };
                // Fired with global scope and the SkipLinkUI operation, so subscribers elsewhere
                // in the application apply the selection.
                _mapPresenter.WorkItem.EventTopics["DbViewOperationNotification"].Fire(
                    this,
                    new DbViewOpEventArgs(DbViewOperation.SkipLinkUI, muidDictionary),
                    null,
                    PublicationScope.Global);
            }
            catch (EventTopicException ex)
            {
                // The event broker wraps subscriber failures in an EventTopicException. The first
                // inner exception is rethrown so the caller sees the subscriber's own exception
                // type; if there are no inner exceptions, the wrapper itself is rethrown.
                if (ex.Exceptions.Count > 0)
                {
                    throw ex.Exceptions[0];
                }
                else
                {
                    throw;
                }
            }
        }

        public void SetSelectionMuids(Dictionary<string, List<string>> muidDictionary)
        {
            try
            {
                // Same as the single-table overload, but it can carry selections for several
                // tables in one event.
                _mapPresenter.WorkItem.EventTopics["DbViewOperationNotification"].Fire(
                    this,
                    new DbViewOpEventArgs(DbViewOperation.SkipLinkUI, muidDictionary),
                    null,
                    PublicationScope.Global);
            }
            catch (EventTopicException ex)
            {
                // Unwraps to the first subscriber exception, or rethrows the wrapper when it holds
                // none.
                if (ex.Exceptions.Count > 0)
                {
                    throw ex.Exceptions[0];
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds the database features with the given muids to the highlight layer and keeps any
        /// highlights already there. It returns false only when the highlight overlay, the layer or
        /// the muid list is missing.
        /// </summary>
        public bool Highlight(string table, List<string> muids, bool refreshMap = true)
        {
            if (_highlightOverlay == null)
                return false;
            if (_highlightLayer == null || muids == null)
                return false;
            SqlFeatureLayerEx tlayer = ActiveModel.GetDbTargetLayer(table);
            var features = tlayer.GetFeatures(muids);
            foreach (Feature feature in features)
            {
                // The key is the table name concatenated with the feature id, for example table
                // "msm_Node" and id "N1" give "msm_NodeN1". RemoveHighlight(table, muids) builds
                // the same string from table plus muid.
                string tag = table + feature.Id;
                // Checking first keeps a repeated highlight of the same feature from adding a
                // duplicate key.
                if (!_highlightLayer.InternalFeatures.Contains(tag))
                    _highlightLayer.InternalFeatures.Add(tag, feature);
            }

            // Callers highlighting several tables in a row can pass false and refresh once at the
            // end.
            if (refreshMap)
                MapToolBase.MapRefresh((Overlay)_highlightOverlay);
            return true;
        }

        /// <summary>
        /// This function is used to highight features in a layers that does not have SQL DB Connection
        /// </summary>
        /// <param name="layerName"></param>
        /// <param name="ids"></param>
        /// <param name="bRedraw"></param>
        /// <param name="refreshMap"></param>
        /// <returns></returns>
        public bool HighlightNonDbFeatures(string layerName, List<string> ids, bool bRedraw = true, bool refreshMap = true)
        {

            if (_highlightOverlay == null)
                return false;
            if (_highlightLayer == null || ids == null)
                return false;
            // The source is an in-memory selectable layer from the custom overlays manager, looked
            // up by name, instead of a database target layer.
            InMemoryFeatureLayer tlayer = this._mapPresenter.CustomOverlaysManager.GetSelectablelayer(layerName);
            // With bRedraw true (the default), every existing highlight is cleared first,
            // including those added by Highlight. With false, the new ids are added to what is
            // already shown.
            if(bRedraw)
                this._highlightLayer.InternalFeatures.Clear();
            foreach (string id in ids)
            {
                // Each id is used directly as the key into the source layer's InternalFeatures.
                Feature feature = tlayer.InternalFeatures[id];
                string tag = layerName + feature.Id;
                if (!this._highlightLayer.InternalFeatures.Contains(tag))
                    this._highlightLayer.InternalFeatures.Add(tag, feature);
            }

            if (refreshMap)
                MapToolBase.MapRefresh((Overlay)this._highlightOverlay);
            return true;
        }

        /// <summary>
        /// Multi-table form of Highlight. It uses the same key scheme and duplicate check, and
        /// always refreshes the highlight overlay once after all tables are processed.
        /// </summary>
        public bool Highlight(List<KeyValuePair<string, List<string>>> tableMuids)
        {
            if (_highlightOverlay == null || _highlightLayer == null)
                return false;

            foreach (KeyValuePair<string, List<string>> pair in tableMuids)
            {
                var table = pair.Key;
                var muids = pair.Value;
                SqlFeatureLayerEx tlayer = ActiveModel.GetDbTargetLayer(table);
                var features = tlayer.GetFeatures(muids);
                foreach (Feature feature in features)
                {
                    var tag = table + feature.Id; ;
                    if (!_highlightLayer.InternalFeatures.Contains(tag))
                        _highlightLayer.InternalFeatures.Add(tag, feature);
                }
            }
            MapToolBase.MapRefresh((Overlay)_highlightOverlay);
            return true;
        }

        /// <summary>
        /// Clears highlights
        /// </summary>
        /// <returns></returns>
        public bool RemoveHighlight()
        {
            // Clears every highlight, including catchment gap and overlap shapes, then also clears
            // and refreshes the track polygon layer.
            _highlightLayer.Clear();
            MapToolBase.MapRefresh((Overlay)_highlightOverlay);
            RemoveTrackPolygon();
            return true;
        }

        /// <summary>
        /// Removes entries whose key is the table name plus each muid. A muid with no matching key
        /// just has nothing removed. The overlay is refreshed once at the end, and true is returned
        /// even when the layer is missing.
        /// </summary>
        public bool RemoveHighlight(string table, List<string> muids)
        {
            if (_highlightLayer != null)
            {
                foreach (string muid in muids)
                {
                    _highlightLayer.InternalFeatures.Remove(table + muid);
                }
                MapToolBase.MapRefresh((Overlay)_highlightOverlay);
            }

            return true;
        }

        public bool RemoveHighlight(string table)
        {
            if (_highlightLayer != null)
            {
                // Matches on the feature's Tag compared as a string with the table name, not on
                // the dictionary key. ToArray takes a snapshot first, so removing items does not
                // change the collection being enumerated.
                var features = _highlightLayer.InternalFeatures.Where(internalFeature => internalFeature.Tag as string == table).ToArray();
                foreach (var feature in features)
                {
                    _highlightLayer.InternalFeatures.Remove(feature);
                }
                MapToolBase.MapRefresh((Overlay)this._highlightOverlay);
            }
            return true;
        }

        /// <summary>
        /// Shows the differences between current Working Scenario and Main scenario
        /// </summary>
        /// <param name="updatedFields">Updated data</param>
        /// <param name="addedRecords">Added records</param>
        /// <param name="deletedRecords">Deleted records</param>
        public void ShowScenarioDifference(List<IScenarioDifferenceItem> updatedFields, List<IScenarioDifferenceRow> addedRecords, List<IScenarioDifferenceRow> deletedRecords)
        {
            // clear the existing layer:
            _sceDiffLayer.InternalFeatures.Clear();
            // add updated items:
            foreach (var item in updatedFields)
            {
                // A difference item whose table has no database target layer is skipped.
                SqlFeatureLayerEx tlayer = ActiveModel.GetDbTargetLayer(item.TableName);
                if (tlayer != null)
                {
                    Feature feature = tlayer.GetFeature(item.MUID);
                    // The SceDiff column value records what kind of change each feature in the
                    // scenario-difference layer represents.
                    feature.ColumnValues["SceDiff"] = "Updated";
                    string tag = item.TableName + item.MUID;
                    // Only updated items are checked for an existing key. Several updated fields
                    // of the same record therefore add that record once.
                    if (!this._sceDiffLayer.InternalFeatures.Contains(tag))
                        this._sceDiffLayer.InternalFeatures.Add(tag, feature);
                }
            }
            // add new items:
            foreach (var item in addedRecords)
            {
                SqlFeatureLayerEx tlayer = ActiveModel.GetDbTargetLayer(item.TableName);
                if (tlayer != null)
                {
                    Feature feature = tlayer.GetFeature(item.MUID);
                    feature.ColumnValues["SceDiff"] = "Added";
                    string tag = item.TableName + item.MUID;
                    // Added records go into the layer without a key check.
                    this._sceDiffLayer.InternalFeatures.Add(tag, feature);
                }
            }

            // add deleted items:
            foreach (var item in deletedRecords)
            {
                SqlFeatureLayerEx tlayer = ActiveModel.GetDbTargetLayer(item.TableName);
                if (tlayer != null)
                {
                    // For deleted records, the geometry is rebuilt from the WKB bytes stored in
                    // the difference row's data rather than read from the target layer. The row
                    // data is cast to IMUGeomData.
                    var geomWkbBytes = ((IMUGeomData)item.Data).GeometryWKB;
                    BaseShape shape = BaseShape.CreateShapeFromWellKnownData(geomWkbBytes);
                    var feature = new Feature(shape);
                    feature.ColumnValues["SceDiff"] = "Deleted";
                    string tag = item.TableName + item.MUID;
                    this._sceDiffLayer.InternalFeatures.Add(tag, feature);

                }
            }
            // refresh the map:
            MapToolBase.MapRefresh(this._sceDiffOverlay);
        }
        /// <summary>
        /// Removes the scenario difference layer.
        /// </summary>
        public void RemoveScenarioDifference()
        {
            // clear the existing layer:
            _sceDiffLayer.InternalFeatures.Clear();
            // refresh the map:
            MapToolBase.MapRefresh(this._sceDiffOverlay);
        }


        /// <summary>
        /// A null or empty table name clears the selection of all tables; otherwise only that
        /// table's database selection is cleared.
        /// </summary>
        public void ClearSelection(string tablename = null)
        {
            if (string.IsNullOrEmpty(tablename))
            {
                MapToolSelectorBase.ClearAllSelection();
            }
            else
            {
                MapToolSelectorBase.ClearDbSelection(tablename);
            }

        }

        public void ClearNonDbSelection(string layerName, bool refresh = true)
        {
            // Nothing is cleared when no layer name is given.
            if (string.IsNullOrEmpty(layerName))
                return;
            MapToolSelectorBase.ClearNonDbSelection(layerName, refresh);
        }

        /// <summary>
        /// Each flag-path member looks up the CreateFlagPath tool from the presenter's tool
        /// manager. If the tool is not registered, the call does nothing, or returns null where a
        /// result is expected.
        /// </summary>
        public void AddFlag(string nodeMuid, bool refresh = true)
        {
            MapToolCreateFlagPath pathTool = this._mapPresenter.MapToolManager.GetMapTool(MapToolType.CreateFlagPath) as MapToolCreateFlagPath;
            if (pathTool != null)
                pathTool.AddFlag(nodeMuid, refresh);
        }

        /// <summary>
        /// The callback passed in is handed to the tool, which receives a list of strings and the
        /// path edges.
        /// </summary>
        public void StartFlagsTool(System.Action<List<string>, List<EdgeInShortestPath>> pathCreated)
        {
            MapToolCreateFlagPath pathTool = this._mapPresenter.MapToolManager.GetMapTool(MapToolType.CreateFlagPath) as MapToolCreateFlagPath;
            if (pathTool != null)
                pathTool.StartFlagsPathTool(pathCreated);
        }

        public void EndFlagsTool()
        {
            MapToolCreateFlagPath pathTool = this._mapPresenter.MapToolManager.GetMapTool(MapToolType.CreateFlagPath) as MapToolCreateFlagPath;
            if (pathTool != null)
                pathTool.EndFlagsPathTool();
        }

        public void ClearFlagsPath()
        {
            MapToolCreateFlagPath pathTool = this._mapPresenter.MapToolManager.GetMapTool(MapToolType.CreateFlagPath) as MapToolCreateFlagPath;
            if (pathTool != null)
                pathTool.OnClearFlagPath(this, null);
        }

        /// <summary>
        /// Get muid of each flag at the order of path
        /// </summary>
        /// <returns></returns>
        public List<string> GetFlagsMuid()
        {
            MapToolCreateFlagPath pathTool = this._mapPresenter.MapToolManager.GetMapTool(MapToolType.CreateFlagPath) as MapToolCreateFlagPath;
            if (pathTool != null)
                // Node layer name is msm_Node
                return pathTool.GetFlagMuids("msm_Node");
            return null;
        }

        public List<EdgeInShortestPath> GetPath()
        {
            MapToolCreateFlagPath pathTool = this._mapPresenter.MapToolManager.GetMapTool(MapToolType.CreateFlagPath) as MapToolCreateFlagPath;
            if (pathTool != null)
                return pathTool.GetPath();

            return null;
        }

        /// <summary>
        /// Adds a polygon in wkb format to the highlight layer
        /// Polygon is not redrawn
        /// </summary>
        /// <param name="geom">Polygon wkb byte array</param>
        public void AddTrackPolygon(byte[] geom)
        {
            // The WKB bytes are wrapped in a Feature and added straight to the track layer's
            // internal features, without opening the layer or refreshing the map. RefreshMap(true,
            // true) can be used later to rebuild the index and redraw.
            MapToolBase.TrackOverlay.TrackShapeLayer.InternalFeatures.Add(new Feature(geom));
        }

        /// <summary>
        /// 显示扫描范围
        /// </summary>
        /// <param name="sVertices"></param>
        public void DisplayTrackPolygon(Point2D[] sVertices, bool bRedraw = true, bool refreshMap = true)
        {
            // The polygon's outer ring takes the vertices in the order given. An empty array still
            // produces a polygon with an empty ring.
            var poly = new PolygonShape(new RingShape());
            foreach (Point2D element in sVertices)
            {
                var vertex = new Vertex(element.X, element.Y);
                poly.OuterRing.Vertices.Add(vertex);
            }

            // The track layer is opened and the polygon is added inside an edit transaction. It is
            // committed before the layer is closed so the shape is stored before any redraw.
            MapToolBase.TrackOverlay.TrackShapeLayer.Open();
            // With bRedraw false, the new polygon is added next to any polygons already on the
            // track layer.
            if (bRedraw) MapToolBase.TrackOverlay.TrackShapeLayer.Clear();
            MapToolBase.TrackOverlay.TrackShapeLayer.EditTools.BeginTransaction();
            MapToolBase.TrackOverlay.TrackShapeLayer.EditTools.Add(poly);
            MapToolBase.TrackOverlay.TrackShapeLayer.EditTools.CommitTransaction();
            MapToolBase.TrackOverlay.TrackShapeLayer.Close();

            if (refreshMap)
                MapToolBase.MapRefresh(MapToolBase.TrackOverlay);
        }

        /// <summary>
        /// Lets the user draw a polygon on the map and blocks until drawing ends. It returns the
        /// outer ring as "x,y;x,y;..." text, or an empty string when no polygon was drawn.
        /// </summary>
        public string DrawPolygonSelection()
        {
            // Disable current selected tool
            MapToolBase.DisableCurrentTool();
            // Stays empty on the early-return paths, and the method returns "" when the track
            // layer has no first feature or it is not a polygon.
            string strWkt = "";

            RemoveTrackPolygon();
            ((Control)_mapPresenter.View).Focus();
            MapToolBase.TrackOverlay.TrackMode = TrackMode.Polygon;
            _bWaingforPolygontoFinish = true;
            MapToolBase.TrackOverlay.TrackShapeLayer.Open();
            MapToolBase.TrackOverlay.TrackShapeLayer.Clear();
            // Both handlers are subscribed for this one drawing. Whichever of them ends the
            // drawing unsubscribes both, so a later call starts with a fresh pair.
            MapToolBase.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;
            MapToolBase.TrackOverlay.MapMouseClick += TrackOverlay_TrackCancelled;
            // Keeps pumping Windows messages so the user can keep drawing while this call has not
            // returned. The loop ends when either handler sets the flag to false.
            while (_bWaingforPolygontoFinish)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            PolygonShape trackShape;
            try
            {
                // A right-click cancel can leave the track layer empty, so indexing the first
                // feature throws; this is caught and turned into the empty string.
                trackShape = MapToolBase.TrackOverlay.TrackShapeLayer.InternalFeatures[0].GetShape() as PolygonShape;
            }
            catch
            {
                return "";
            }

            if (trackShape == null)
                return "";

            //set the strWkt
            //format: x,y;x1,y2;x2,y2
            System.Globalization.CultureInfo previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // An en-US culture with "." as the decimal separator is installed for the formatting
            // below. A vertex (12.5, 3) is then written as "12.5,3" in every locale, and a comma
            // in the number cannot clash with the comma between X and Y.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            System.Globalization.NumberFormatInfo nFormat = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat;
            nFormat.NumberDecimalSeparator = ".";

            int vertexCount = trackShape.OuterRing.Vertices.Count;
            for (int i = 0; i < vertexCount; i++)
            {
                strWkt += trackShape.OuterRing.Vertices[i].X;
                strWkt += ",";
                strWkt += trackShape.OuterRing.Vertices[i].Y;
                // Semicolons go only between vertices. Three vertices give "x0,y0;x1,y1;x2,y2"
                // with no trailing separator.
                if (i < vertexCount - 1)
                {
                    strWkt += ";";
                }
            }

            System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
            // Tracking is switched off after the string is built, so later clicks do not start a
            // new polygon.
            MapToolBase.TrackOverlay.TrackMode = TrackMode.None;

            return strWkt;
        }

        /// <summary>
        /// Empties the track layer and redraws only the track overlay. RemoveHighlight(),
        /// DrawPolygonSelection and any direct caller use it.
        /// </summary>
        public void RemoveTrackPolygon()
        {
            MapToolBase.TrackOverlay.TrackShapeLayer.Open();
            MapToolBase.TrackOverlay.TrackShapeLayer.Clear();
            MapToolBase.TrackOverlay.TrackShapeLayer.Close();
            MapToolBase.MapRefresh(MapToolBase.TrackOverlay);
        }

        /// <summary>
        /// Runs when the user finishes the polygon. Clearing the flag lets the waiting loop in
        /// DrawPolygonSelection go on and read the drawn shape.
        /// </summary>
        void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            MapToolBase.TrackOverlay.TrackShapeLayer.Close();
            _bWaingforPolygontoFinish = false;
            MapToolBase.TrackOverlay.MapMouseClick -= TrackOverlay_TrackCancelled;
            MapToolBase.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
        }

        void TrackOverlay_TrackCancelled(object sender, MapMouseClickInteractiveOverlayEventArgs e)
        {
            // Only a right mouse button cancels. Other clicks leave the polygon drawing and its
            // subscriptions in place.
            if (e.InteractionArguments.MouseButton.CompareTo(MapMouseButton.Right) == 0)
            {
                _bWaingforPolygontoFinish = false;
                // Tracking is turned off here as well, because on this path DrawPolygonSelection
                // usually returns before it reaches its own reset.
                MapToolBase.TrackOverlay.TrackMode = TrackMode.None;
                MapToolBase.TrackOverlay.TrackShapeLayer.Close();
                MapToolBase.TrackOverlay.MapMouseClick -= TrackOverlay_TrackCancelled;
                MapToolBase.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;

            }
        }

        public void UpdateFlagPath()
        {
            MapToolCreateFlagPath pathTool = this._mapPresenter.MapToolManager.GetMapTool(MapToolType.CreateFlagPath) as MapToolCreateFlagPath;
            if (pathTool != null)
                pathTool.UpdateMapPath();
        }

        /// <summary>
        /// Telling map to change node id in path from old to new
        /// rename the mapping pair in dictionary: nodeIdToFlag
        /// </summary>
        /// <param name="newId"></param>
        /// <param name="oldId"></param>
        public void FlagPathRenameNode(string newId, string oldId)
        {

            MapToolCreateFlagPath pathTool = this._mapPresenter.MapToolManager.GetMapTool(MapToolType.CreateFlagPath) as MapToolCreateFlagPath;
            if (pathTool != null)
                pathTool.UpdateMapPath(newId, oldId);

        }

        public void DisableMapTools()
        {
            // Events
            _mapPresenter.View.EnablePickupMode(null);
        }

        public void EnableMapTools()
        {
            _mapPresenter.View.DisablePickupMode();
        }

        /// <summary>
        /// Refresh the map
        /// </summary>
        public void RefreshMap(bool onlyTrackLayer = false, bool buildIndex = false)
        {
            // When onlyTrackLayer is true, only the track overlay is redrawn, and buildIndex then
            // first rebuilds the track layer's index. When onlyTrackLayer is false, buildIndex is
            // ignored and the whole map is refreshed.
            if (onlyTrackLayer)
            {
                if (buildIndex)
                {
                    MapToolBase.TrackOverlay.TrackShapeLayer.BuildIndex();
                }
                MapToolBase.MapRefresh(MapToolBase.TrackOverlay);
            }
            else
                MapToolBase.MapRefresh();
        }

        /// <summary>
        /// Displays saved Gaps in the UI
        /// </summary>
        public void DrawCatchmentGaps()
        {
            // Works as a toggle. If any "Gap" highlights exist they are removed and the method
            // returns; otherwise the gaps are computed and drawn.
            List<string> features2Delete = new List<string>();
            if (this._highlightLayer.InternalFeatures.Count > 0)
            {
                foreach (Feature feature in this._highlightLayer.InternalFeatures)
                {
                    if (feature.Id.StartsWith("Gap"))
                        features2Delete.Add(feature.Id);
                }
                foreach (string Id in features2Delete)
                {
                    this._highlightLayer.InternalFeatures.Remove(Id);
                }
                // This refresh runs whenever the highlight layer had any features, even if none of
                // them were gaps.
                MapToolBase.MapRefresh((Overlay)this._highlightOverlay);
            }
            if (features2Delete.Count > 0)
                return;

            // Reads every feature of the "msm_Catchment" database layer. With no features there is
            // nothing to union, so the method returns.
            var catchmentLayer = ActiveModel.GetDbTargetLayer("msm_Catchment");
            Collection<Feature> features = catchmentLayer.GetAllFeatures();

            if (features.Count == 0)//No features
                return;

            MultipolygonShape gaps;

            try
            {
                // Merges all catchments into one multipolygon. A hole left between catchments
                // becomes an inner ring of the result.
                gaps = AreaBaseShape.Union(features);
                if (gaps != null)
                    gaps = gaps.Buffer(MapToolBase.MapCurrentExtent.Width / 100000, MapToolBase.MapUnit, DistanceUnit.Meter);//Bring the gaps to zoom view.
            }
            catch
            {
                // Any failure in the union or the buffer is reported to the user once, and nothing
                // is drawn.
                MessageBox.Show("The catchment layer contains invalid/wrapped catchments that cannot be processed.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            int eleCount = 0;
            foreach (PolygonShape poly in gaps.Polygons)
            {
                if (poly == null)
                    continue;

                // Each inner ring of each merged polygon is drawn as one gap. Outer boundaries are
                // not highlighted.
                foreach (RingShape rs in poly.InnerRings)
                {
                    if (rs != null)
                    {
                        try
                        {
                            (rs as BaseShape).Id = "Gap" + eleCount;
                            this._highlightLayer.InternalFeatures.Add(rs.Id, new Feature(rs));
                            // The counter only advances after a successful add. A ring that fails
                            // to add is skipped silently, so the ids stay consecutive.
                            eleCount++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            MapToolBase.MapRefresh(this._highlightOverlay);
        }

        /// <summary>
        /// Displays saved Overlaps in the UI
        /// </summary>
        public void DrawCatchmentOverlaps()
        {
            // Works as a toggle like DrawCatchmentGaps, but with the "Lap" prefix. Existing
            // overlap highlights are removed and the method returns; otherwise the overlaps are
            // computed.
            List<string> features2Delete = new List<string>();
            if (this._highlightLayer.InternalFeatures.Count > 0)
            {
                foreach (Feature feature in this._highlightLayer.InternalFeatures)
                {
                    if (feature.Id.StartsWith("Lap"))
                        features2Delete.Add(feature.Id);
                }
                foreach (string Id in features2Delete)
                {
                    this._highlightLayer.InternalFeatures.Remove(Id);
                }
                MapToolBase.MapRefresh((Overlay)this._highlightOverlay);
            }
            if (features2Delete.Count > 0)
                return;

            var catchmentLayer = ActiveModel.GetDbTargetLayer("msm_Catchment");
            Collection<Feature> features = catchmentLayer.GetAllFeatures();

            // A second collection from the same layer is used as the comparison set, so items can
            // be removed from it while the first collection is enumerated.
            Collection<Feature> features2 = catchmentLayer.GetAllFeatures();

            MultipolygonShape gaps = null;
            int ele = 0;
            foreach (Feature feature in features)
            {
                // The removals add up over the loop, so each catchment is intersected with the
                // union of the catchments still in the comparison set.
                features2.Remove(feature);
                // The intersection is only recomputed while at least one other catchment remains
                // to compare against.
                if (features2.Count >= 1)
                {
                    try
                    {
                        gaps = AreaBaseShape.Union(features2).GetIntersection(feature);
                        if (gaps != null)
                            gaps = gaps.Buffer(-MapToolBase.MapWidth / 100000, MapToolBase.MapUnit, DistanceUnit.Meter);
                    }
                    catch
                    {
                        MessageBox.Show("The catchment layer contains invalid/wrapped catchments that cannot be processed.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                if (gaps != null)
                {
                    (gaps as BaseShape).Id = "Lap" + ele;
                    this._highlightLayer.InternalFeatures.Add((gaps as BaseShape).Id, new Feature(gaps));
                    ele++;
                }

            }
            // A single refresh of the highlight overlay after all overlaps have been added.
            MapToolBase.MapRefresh(this._highlightOverlay);
        }
    }
}
