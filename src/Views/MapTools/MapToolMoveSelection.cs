/*
 * Lets the user drag all currently selected database features together and, on a right-click,
 * writes their moved geometry back to the data tables. Activation allows dragging only, collects
 * the selected features from each layer into _features, hides the originals from their own layers,
 * and places one combined collection feature in the edit overlay. _features and EditingFeature are
 * the state shared by every step, and the write-back relies on the i-th shape of the edited
 * collection matching the i-th entry of _features. Committing writes everything in one
 * transaction, then OnDisabled restores the display and unhooks the click handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.SharedComponents;

using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolMoveSelection : MapToolEditingSelectionBase
    {
        public override MapToolType ToolType
        {
            get { return MapToolType.MoveSelection; }
        }

        protected override MUModelOption[] BelongingModels
        {
            get { return new[] { MUModelOption.HD }; }
        }

        protected override bool IsSharedUIItem
        {
            get { return true; }
        }

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            // Only dragging is enabled, so the combined shape can be moved but not reshaped,
            // resized or rotated.
            MapCtrl.EditOverlay.CanDrag = true;
            MapCtrl.EditOverlay.CanAddVertex = false;
            MapCtrl.EditOverlay.CanRemoveVertex = false;
            MapCtrl.EditOverlay.CanReshape = false;
            MapCtrl.EditOverlay.CanResize = false;
            MapCtrl.EditOverlay.CanRotate = false;

            if (!PickupShapesForEditing())
                return false;

            // Removing before adding keeps the handler attached once even if the tool is activated
            // again.
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MapClick += MapHook_MapClick;

            return true;
        }

        protected override bool IsEnable()
        {
            // Each connection table present raises the required table count by one, so in effect
            // at least one other table must be selected. For example, a selection of only
            // msm_CatchCon gives requiredNum 2 against Count 1 and disables the tool, while
            // msm_CatchCon plus msm_Catchment gives 2 against 2 and enables it.
            int requiredNum = SelectionMuids.ContainsKey("msm_CatchCon") ? 2 : 1;
            requiredNum += SelectionMuids.ContainsKey("msm_LoadPointConnection") ? 1 : 0;
            requiredNum += SelectionMuids.ContainsKey("m_StationCon") ? 1 : 0;
            return SelectionMuids.Count >= requiredNum;
        }

        /// <summary>
        /// Ordered list of the features being moved; its order is the order of shapes in the edited
        /// collection, and each feature's Tag is read back as its table name.
        /// </summary>
        private readonly List<Feature> _features = new List<Feature>();
        private bool PickupShapesForEditing()
        {
            // An edit already in progress is kept rather than collected again.
            if (EditingFeature != null) return true;

            _features.Clear();
 
            var overlays = new List<Overlay>();

            foreach (var muidsList in SelectionMuids)
            {
                // Connection tables are left out of the move, matching how IsEnable does not count
                // them.
                if (muidsList.Key == "msm_CatchCon") continue;
                if (muidsList.Key == "msm_LoadPointConnection") continue;
                if (muidsList.Key == "m_StationCon") continue;

                var layer = MapToolBase.GetDbTargetLayer(muidsList.Key);

                _features.AddRange(layer.GetFeatures(muidsList.Value));

                // Hides the originals so only the dragged copy is visible during the move.
                layer.FeaturesToExcludeFromDrawing = new HashSet<string>(muidsList.Value);
                overlays.Add(MapUtility.ActiveModel.GetDbTableOverlay(layer.MuTable.TableName));
            }

            // Wrapping all shapes in one collection lets a single drag move every feature by the
            // same offset.
            EditingFeature = new Feature(new GeometryCollectionShape(_features));

            MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Add(EditingFeature);
            MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
            MapCtrl.EditOverlay.CalculateAllControlPoints();

            // Clears the selection highlight, since the originals are now shown through the edit
            // overlay.
            MapToolSelectorBase.MapSelectionLayer.InternalFeatures.Clear();

            overlays.Add(MapToolSelectorBase.MapSelectionOverlay);
            overlays.Add(MapCtrl.EditOverlay);
            MapCtrl.Refresh(overlays);

            return true;
        }

        private void RollBackEditing()
        {
            if (EditingFeature == null)
                return;

            var overlays = new List<Overlay>();

            // Each feature's layer is found from its Tag, and its hidden features are drawn again.
            foreach (var f in _features)
            {
                var layer = MapToolBase.GetDbTargetLayer((string)f.Tag);
                layer.FeaturesToExcludeFromDrawing = null;

                overlays.Add(MapUtility.ActiveModel.GetDbTableOverlay(layer.MuTable.TableName));
            }

            EditingFeature = null;
            MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
            MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();
            MapCtrl.EditOverlay.CalculateAllControlPoints();

            // Redraws the selection highlight that PickupShapesForEditing cleared.
            FlushSelectionToLayer(false);

            overlays.Add(MapToolSelectorBase.MapSelectionOverlay);
            overlays.Add(MapCtrl.EditOverlay);

            MapCtrl.Refresh(overlays);
        }

        protected override void CommitEditing()
        {
            if (EditingFeature != null)
            {
                // The edit overlay holds the dragged feature, which may be a different object from
                // the one added, so the first entry is taken as the result.
                GeoCollection<Feature> features = MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures;
                if (features.Count > 0)
                {
                    EditingFeature = features[0];
                    MapCtrl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
                    MapCtrl.EditOverlay.EditShapesLayer.BuildIndex();

                    UpdateDataBase(EditingFeature);

                    // Setting this to null before OnDisabled makes RollBackEditing return early;
                    // UpdateDataBase has already reset the hidden features.
                    EditingFeature = null;
                    MapCtrl.Refresh(MapCtrl.EditOverlay);
                }
            }

            // Runs whether or not anything was written, ending the edit either way.
            OnDisabled();
        }

        protected override void CancelEditing()
        {
            OnDisabled();
        }

        /// <summary>
        /// Returns null when nothing was collected or the shape is not a collection; otherwise it
        /// returns the command from the ended transaction.
        /// </summary>
        protected override ICommand UpdateDataBase(object shape)
        {
            var shapeCol = ((Feature)shape).GetShape() as GeometryCollectionShape;
            if (!_features.Any() || shapeCol == null)
                return null;

            // All updates are grouped in one transaction, so together they form a single command.
            MapPresenter.DataTables.BeginTransaction();
            // Index i pairs each original feature with the shape at the same position in the moved
            // collection.
            for (var i = 0; i < _features.Count(); i++)
            {
                string tableName = (string)_features[i].Tag;

                var layer = MapToolBase.GetDbTargetLayer(tableName);
                // Shows the original again before its record is updated.
                layer.FeaturesToExcludeFromDrawing = null;

                var mutable = MapPresenter.DataTables[tableName];

                switch (tableName)
                {
                    // Point tables store one vertex, taken from the moved point.
                    case "msm_Node":
                    case "msm_LoadPoint":
                    case "m_Station":
                        var pointShape = shapeCol.Shapes[i] as PointShape;
                        if (pointShape == null)
                            continue;

                        var pts = new List<Point2D> { new Point2D(pointShape.X, pointShape.Y) };
                        if (pts.Count <= 0)
                            continue;

                        ((IMUGeomTable)mutable).UpdateGeomByCommand(_features[i].Id, pts);

                        continue;
                    // Line-type tables store every vertex of the moved line, in order.
                    case "msm_Link":
                    case "msm_CurbInlet":
                    case "msm_Pump":
                    case "msm_Valve":
                    case "msm_Orifice":
                    case "msm_Weir":
                        var lineShape = shapeCol.Shapes[i] as LineShape;
                        if (lineShape == null)
                            continue;

                        var pts1 = new List<Point2D>();
                        pts1.AddRange(lineShape.Vertices.Select(point => new Point2D(point.X, point.Y)));
                        if (pts1.Count <= 0)
                            continue;

                        ((IMUGeomTable)mutable).UpdateGeomByCommand(_features[i].Id, pts1);

                        continue;
                    // Polygons are passed on as a geometry converted from their well-known binary,
                    // not as a point list.
                    case "msm_Catchment":
                        var polygonShape = shapeCol.Shapes[i] as PolygonShape;
                        if (polygonShape != null)
                        {
                            var g = GeoAPIHelper.GetIGeometryFromWKB(polygonShape.GetWellKnownBinary());
                            ((IMUGeomTable)mutable).UpdateGeomByCommand(_features[i].Id, g);
                        }
                        continue;
                }
            }
            return MapPresenter.DataTables.EndTransaction();
        }

        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // Only a right-click commits; other clicks leave the drag in progress.
            if (e.MouseButton == MapMouseButton.Right)
                CommitEditing();
        }

        protected override void OnDisabled()
        {
            // The display is restored first, then dragging and the click handler are turned off.
            RollBackEditing();

            MapCtrl.EditOverlay.CanDrag = false;
            MapCtrl.MapClick -= MapHook_MapClick;

            base.OnDisabled();
        }
    }
}
