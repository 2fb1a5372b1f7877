/*
 * Lets the user drag every selected water distribution feature together as one shape, then writes
 * the moved geometry back to the database. On activation the selected features are hidden from
 * their own layers, and one combined geometry collection is put into the edit overlay, where only
 * dragging is allowed. A right click commits: the dragged collection is split back into its parts
 * by position, and each part updates its source row inside one transaction. Disabling the tool
 * rolls back any uncommitted edit, restoring the hidden features, the edit overlay and the
 * selection drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.SharedComponents;
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    class MapToolWDMoveSelection : MapToolEditingSelectionBase
    {
        /// <summary>
        /// Holds the features picked up from the selection, in the order the combined shape was
        /// built from. UpdateDataBase pairs them with the moved parts by index, so this list must
        /// not change between pickup and commit.
        /// </summary>
        private readonly List<Feature> _features = new List<Feature>();

        public override MapToolType ToolType
        {
            get { return MapToolType.MoveSelectionWD; }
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

            // Only whole-shape dragging stays on, so the combined collection can be moved but its
            // vertices, size and rotation stay as they were.
            MapCtrl.EditOverlay.CanDrag = true;
            MapCtrl.EditOverlay.CanAddVertex = false;
            MapCtrl.EditOverlay.CanRemoveVertex = false;
            MapCtrl.EditOverlay.CanReshape = false;
            MapCtrl.EditOverlay.CanResize = false;
            MapCtrl.EditOverlay.CanRotate = false;


            // The pickup result gates activation: on false the click handler is never attached.
            if (!PickupShapesForEditing())
                return false;

            // Removing before adding keeps a single subscription if the tool is activated again
            // without being disabled.
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MapClick += MapHook_MapClick;
            return true;
        }

        /// <summary>
        /// Requires at least one selected table besides the connection tables: one key is needed
        /// normally, plus one more for each connection key present. Example: keys
        /// mw_PumpStationConn and mw_PumpStation need 2 against a count of 2, so the tool is
        /// enabled; mw_PumpStationConn alone needs 2 against a count of 1, so it is disabled.
        /// </summary>
        protected override bool IsEnable()
        {
            var numConnections = SelectionMuids.ContainsKey("mw_PumpStationConn") ? 2 : 1;
            numConnections += SelectionMuids.ContainsKey("mw_DemAllocConn") ? 1 : 0;
            return SelectionMuids.Count >= numConnections;
        }

        private bool PickupShapesForEditing()
        {
            // Runs only when no edit is in progress, so a second call keeps the current combined
            // shape instead of rebuilding it.
            if (EditingFeature == null)
            {
                _features.Clear();
                //Set original features to draw by editingoverlay
                var overlaysToRefresh = new List<Overlay>();
                foreach (var kv in SelectionMuids)
                {
                    // Connection tables are skipped, so their lines are neither moved nor hidden.
                    if (kv.Key == "mw_PumpStationConn" || kv.Key == "mw_DemAllocConn")
                        continue;

                    var dblayer = GetDbTargetLayer(kv.Key);
                    // Later steps read each feature's Tag as the table name, both to find its
                    // layer and to find its table.
                    _features.AddRange(dblayer.GetFeatures(kv.Value));
                    // Hiding the originals means only the draggable copy in the edit overlay is
                    // drawn, so each feature is not shown twice.
                    dblayer.FeaturesToExcludeFromDrawing = new HashSet<string>(kv.Value);
                    overlaysToRefresh.Add(ActiveModel.GetDbTableOverlay(dblayer.MuTable.TableName));
                }
                // UpdateDataBase pairs Shapes[i] with _features[i], which relies on the collection
                // keeping the order it was built in.
                var combined = new GeometryCollectionShape(_features);
                EditingFeature = new Feature(combined);
                MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Add(EditingFeature);
                // The index is rebuilt and the control points recalculated after the feature is
                // added, so the edit overlay's index and drag handles match its new content.
                MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                MapCtrl.EditOverlay.CalculateAllControlPoints();

                //combine overlays to be refreshed
                MapSelectionLayer.InternalFeatures.Clear();
                // The cleared selection overlay and the edit overlay are redrawn together with
                // every affected table overlay in one refresh call.
                overlaysToRefresh.Add(MapSelectionOverlay);
                overlaysToRefresh.Add(MapCtrl.EditOverlay);
                MapCtrl.Refresh(overlaysToRefresh);
            }
            return true;
        }

        private void RollBackEditing()
        {

            // After a successful commit EditingFeature is already null, so rollback only runs for
            // a cancelled or empty edit.
            if (EditingFeature != null)
            {
                var overlaysToRefresh = new List<Overlay>();
                SqlFeatureLayerEx dblayer;
                foreach (var feature in _features)
                {
                    // Each layer is found through the table name stored in the feature's Tag.
                    dblayer = GetDbTargetLayer(feature.Tag as string); //refresh orinal features, so that db features can be drawn
                    dblayer.FeaturesToExcludeFromDrawing = null;
                    overlaysToRefresh.Add(ActiveModel.GetDbTableOverlay(dblayer.MuTable.TableName));
                }

                // Clearing EditingFeature lets the next PickupShapesForEditing build a fresh
                // combined shape.
                EditingFeature = null;
                MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
                MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
                MapCtrl.EditOverlay.CalculateAllControlPoints();
                FlushSelectionToLayer(false);               //flush the feature in layer to view, so that the feature in edit will be seleted by new selection event.

                //combine overlays to be refreshed
                overlaysToRefresh.Add(MapSelectionOverlay);
                overlaysToRefresh.Add(MapCtrl.EditOverlay);
                MapCtrl.Refresh(overlaysToRefresh);
            }
        }

        protected override void CommitEditing()
        {
            if (EditingFeature != null)
            {
                // The edit overlay holds the dragged copy, and pickup added exactly one feature,
                // so its first feature is taken as the moved result.
                var features = MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures;
                if (features.Count > 0)
                {
                    EditingFeature = features[0];
                    MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
                    MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();

                    // Writing back also clears each layer's exclusion set, so the updated
                    // originals are drawn again.
                    UpdateDataBase(EditingFeature);
                    EditingFeature = null;
                    MapCtrl.Refresh(MapCtrl.EditOverlay);
                }
            }
            // A commit always ends in OnDisabled, which rolls back whatever this commit left in
            // place.
            OnDisabled();
        }

        protected override void CancelEditing()
        {
            OnDisabled();
        }

        /// <summary>
        /// Returns null without opening a transaction when nothing was picked up or the shape is
        /// not a geometry collection. Otherwise every part is written inside one transaction, and
        /// the command that transaction returns is passed back.
        /// </summary>
        protected override ICommand UpdateDataBase(object shape)
        {
            var combinedFeature = ((Feature)shape).GetShape() as GeometryCollectionShape;
            if (!_features.Any() || combinedFeature == null) return null;
            MapPresenter.DataTables.BeginTransaction();

            // Part i of the moved collection belongs to _features[i]. For example, with a junction
            // and then a pipe picked up, Shapes[0] moves the junction row and Shapes[1] moves the
            // pipe row.
            for (var i = 0; i < _features.Count(); i++)
            {
                //refresh orinal features, so that the changed features not draw by editing overlay
                var overlayName = (string)_features[i].Tag;
                var dblayer = GetDbTargetLayer(overlayName);
                dblayer.FeaturesToExcludeFromDrawing = null;

                var mutable = MapPresenter.DataTables[overlayName];
                // Tables not listed here only get their drawing restored; their rows are not
                // written.
                switch (overlayName)
                {
                    case "mw_Junction":
                    case "mw_Pump":
                    case "mw_Valve":
                    case "mw_DemAlloc":
                    case "mw_Tank":
                    case "m_Station":
                        //update changed shapes
                        var mPoint = combinedFeature.Shapes[i] as PointShape;
                        // A part of the wrong kind is skipped, leaving that row unchanged.
                        if (mPoint == null) continue;
                        var points = new List<Point2D> { new Point2D(mPoint.X, mPoint.Y) };
                        if (points.Count > 0)
                        {
                            ((IMUGeomTable)mutable).UpdateGeomByCommand(_features[i].Id, points, null, true, false);
                        }
                        break;
                    case "mw_Pipe":
                        var mLine = combinedFeature.Shapes[i] as LineShape;
                        if (mLine == null) continue;
                        var polyline = new List<Point2D>();
                        // Every vertex of the moved line is written, so the whole pipe geometry is
                        // replaced.
                        polyline.AddRange(mLine.Vertices.Select(point => new Point2D(point.X, point.Y)));
                        if (polyline.Count > 0)
                        {
                            ((IMUGeomTable)mutable).UpdateGeomByCommand(_features[i].Id, polyline, null, true, false);
                        }
                        break;
                    case "mw_PumpStation":
                        var mPolygon = combinedFeature.Shapes[i] as PolygonShape;
                        if (mPolygon != null)
                        {
                            var polyPoints = new List<Point2D>();
                            // Only the outer ring is written, so any holes in the moved polygon
                            // are not carried over.
                            polyPoints.AddRange(mPolygon.OuterRing.Vertices.Select(point => new Point2D(point.X, point.Y)));

                            if (polyPoints.Count > 0)
                            {
                                ((IMUGeomTable)mutable).UpdateGeomByCommand(_features[i].Id, polyPoints, null, true, false);
                            }
                        }
                        break;
                }
            }
            return MapPresenter.DataTables.EndTransaction();
        }

        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // Only the right button commits; other clicks are ignored by this handler.
            if (e.MouseButton == MapMouseButton.Right)
            {
                CommitEditing();
            }
        }

        protected override void OnDisabled()
        {
            // Rollback comes first, so the hidden features are restored before dragging is
            // switched off and base.OnDisabled runs.
            RollBackEditing();
            MapCtrl.EditOverlay.CanDrag = false;
            MapCtrl.MapClick -= MapHook_MapClick;
            base.OnDisabled();
        }
    }
}
