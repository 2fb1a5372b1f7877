/*
 * This tool selects features inside a polygon the user draws on the map. Activation switches the
 * track overlay to polygon mode and hooks the track-ended event. Each finished, valid polygon is
 * first cleared from the track layer. It is then intersected with every database table in
 * TableToLayerDict and every non-database feature layer in LayerNameToLayerDict. For a new
 * selection, all previously selected tables and layers are queued with empty lists and the shared
 * selection maps are cleared. The hits are merged in, the layer is flushed and listeners are
 * notified. Disabling unhooks the event and turns tracking off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// Class MapToolSelectorPolygon.
    /// </summary>
    internal class MapToolSelectorPolygon : MapToolSelectorBase
    {
        /// <summary>
        /// Gets the type of the tool.
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.SelectorPolygon; }
        }

        /// <summary>
        /// Called when [activated].
        /// </summary>
        /// <returns><c>true</c> if the tool was activated, <c>false</c> otherwise.</returns>
        protected override bool OnActivated()
        {
            // When base activation fails, the track mode and handler are left unchanged.
            if (!base.OnActivated())
                return false;

            MapCtrl.TrackOverlay.TrackMode = TrackMode.Polygon;
            // OldTrackMode is kept in step with the overlay's mode so that it can be restored to
            // polygon.
            OldTrackMode = TrackMode.Polygon;

            // Detaching first means repeated activation never attaches the handler twice, so each
            // drawn polygon is processed once.
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;

            return true;
        }

        /// <summary>
        /// Handles the TrackEnded event of the TrackOverlay control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TrackEndedTrackInteractiveOverlayEventArgs" /> instance containing the event data.</param>
        private void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            // Any other shape type, or a self-intersecting or otherwise invalid polygon, is
            // ignored and stays on the track layer.
            var poly = e.TrackShape as PolygonShape;

            if (poly == null)
                return;

            if (!poly.Validate(ShapeValidationMode.Simple).IsValid)
                return;

            // The layer must be opened to be cleared and closed afterwards. Clearing happens
            // before any hit test, so the drawn shape disappears even when nothing is selected.
            MapCtrl.TrackOverlay.TrackShapeLayer.Open();
            MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
            MapCtrl.TrackOverlay.TrackShapeLayer.Close();

            int nCountDb = 0;
            int nCountNonDb = 0;
            var dbSelectionResult = new Dictionary<string, IEnumerable<string>>();
            var nonDbSelectionResult = new Dictionary<string, IEnumerable<string>>();

            // Database tables are queried with a GeoAPI geometry, while ThinkGeo feature layers
            // take the original PolygonShape.
            GeoAPI.Geometries.IPolygon geomPoly = MapPresenter.GetPolygon(poly);

            foreach (KeyValuePair<IMUTable, SqlFeatureLayerEx> kv in TableToLayerDict)
            {
                IMUTable table = kv.Key;
                List<string> muids = table.GetPolygonIntersectingMuids(geomPoly);
                // Tables with no hits get no entry, so later steps only touch tables that actually
                // intersect.
                if (muids == null || muids.Count == 0)
                    continue;

                nCountDb += muids.Count;
                dbSelectionResult.Add(table.TableName, muids);
            }

            foreach (KeyValuePair<string, FeatureLayer> kv in LayerNameToLayerDict)
            {
                FeatureLayer layer = kv.Value;
                Collection<Feature> featuresIntersecting = layer.QueryTools.GetFeaturesIntersecting(poly,
                    ReturningColumnsType.NoColumns);

                if (featuresIntersecting == null || featuresIntersecting.Count == 0)
                    continue;

                nCountNonDb += featuresIntersecting.Count;
                // Select is deferred, so the feature IDs are produced when the result is
                // enumerated later.
                nonDbSelectionResult.Add(kv.Key, featuresIntersecting.Select(feature => feature.Id));
            }

            // With no hit anywhere, the previous selection is kept even under NewSelection.
            if (nCountDb + nCountNonDb == 0)
                return;

            var notifyingSelection = new Dictionary<string, List<string>>();
            if (SelectionOption == SelectionOptionEnum.NewSelection)
            {
                // Every previously selected table and layer is queued with an empty list before
                // the maps are cleared, so listeners learn to drop those selections.
                foreach (KeyValuePair<string, HashSet<string>> kv in SelectionMuids)
                    notifyingSelection.Add(kv.Key, new List<string>());

                foreach (KeyValuePair<string, HashSet<string>> kv in SelectionNonDbFeatureIds)
                    notifyingSelection.Add(kv.Key, new List<string>());

                SelectionMuids.Clear();
                SelectionNonDbFeatureIds.Clear();
            }
            // Each merge step is skipped when its side had no hits.
            if (nCountDb > 0)
                UpdateDbMuids(dbSelectionResult);

            if (nCountNonDb > 0)
                UpdateNonDbFeatureIds(nonDbSelectionResult);

            FlushSelectionToLayer();
            // The names of the hit tables and layers go to BuildNodifyParameters, which completes
            // the notification dictionary that already holds any cleared entries.
            BuildNodifyParameters(notifyingSelection, dbSelectionResult.Keys, nonDbSelectionResult.Keys);
            NotifyingSelectionToOutside(notifyingSelection);
        }

        /// <summary>
        /// Called when [disabled].
        /// </summary>
        protected override void OnDisabled()
        {
            // Undoes activation: the handler is detached and tracking is turned off before the
            // base class disables the tool.
            MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
            MapCtrl.TrackOverlay.TrackMode = TrackMode.None;

            OldTrackMode = TrackMode.None;
            base.OnDisabled();
        }
    }
}
