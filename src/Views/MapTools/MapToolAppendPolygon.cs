/*
 * Lets the user draw a polygon on the map and trims it against every catchment it intersects, so
 * that only the uncovered area remains. That area is then inserted as a new catchment row.
 * Activation hooks the track events and sets polygon tracking. TrackStarting clears any earlier
 * result, TrackEnded refines the drawn shape into _appendShape and previews it, and a right click
 * calls CommitEditing, which inserts the shape through UpdateDataBase. CancelEditing ends an
 * unfinished drawing without refining it, and OnDisabled cancels and unhooks the track events
 * before handing over to the base class.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using LANNOLOR.Welrilio.DataModule.Interface.DataType;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;
    using LANNOLOR.Welrilio.MapView.Interface;
    using LANNOLOR.Welrilio.Navigator.Interface;
    using LANNOLOR.Welrilio.SharedComponents;
    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;

    /// <summary>
    /// This class defines the map tool to append a polygon which is currently enclosed by two existing polygons.
    /// </summary>
    internal class MapToolAppendPolygon : MapToolEditBase
    {
        /// <summary>
        /// Gets tool type
        /// </summary>
        public override MapToolType ToolType
        {
            get { return MapToolType.AppendPolygon; }
        }

        /// <summary>
        /// Gets <see cref="BelongingModels" />
        /// </summary>
        protected override MUModelOption[] BelongingModels
        {
            get { return new[] { MUModelOption.MU }; }
        }

        /// <summary>
        /// The _append shape.
        /// </summary>
        private PolygonShape _appendShape;

        #region base class override methods

        /// <summary>
        /// The on activated.
        /// </summary>
        /// <returns>
        /// The <see cref="bool" />.
        /// </returns>
        protected override bool OnActivated()
        {
            // If the base class refuses activation, no handlers are attached and the tool stays
            // inactive.
            if (!base.OnActivated())
            {
                return false;
            }

            // Each activation starts with no pending shape, so a right click before the first
            // finished drawing commits nothing.
            this._appendShape = null;

            MapToolBase.MapCtrl.MouseMove -= this.MapHook_MouseMove;
            MapToolBase.MapCtrl.MouseClick += this.MapHook_MouseClick;
            // Each track handler is removed before it is added, so activating the tool again does
            // not leave a second subscription that would run the refinement twice per drawing.
            MapToolBase.MapCtrl.TrackOverlay.TrackEnded -= this.TrackOverlay_TrackEnded;
            MapToolBase.MapCtrl.TrackOverlay.TrackEnded += this.TrackOverlay_TrackEnded;
            MapToolBase.MapCtrl.TrackOverlay.TrackStarting -= this.TrackOverlay_TrackStarting;
            MapToolBase.MapCtrl.TrackOverlay.TrackStarting += this.TrackOverlay_TrackStarting;
            // Polygon mode makes TrackEnded deliver a PolygonShape, which is the only shape type
            // the refinement accepts.
            MapToolBase.MapCtrl.TrackOverlay.TrackMode = TrackMode.Polygon;
            return true;
        }

        /// <summary>
        /// The on is enable.
        /// </summary>
        /// <returns>
        /// The <see cref="bool" />.
        /// </returns>
        protected override bool IsEnable()
        {
            // The tool is offered only when the target layer's table is msm_Catchment, the table
            // the refined polygon is inserted into.
            return base.IsEnable() && this.TargetDbLayer.MuTable.TableName == "msm_Catchment";
        }

        /// <summary>
        /// The map hook mouse click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MapHook_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Right click is the commit gesture; with no refined shape pending, CommitEditing does
            // nothing.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                this.CommitEditing();
            }
        }

        /// <summary>
        /// The track overlay track starting.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TrackOverlay_TrackStarting(object sender, TrackStartingTrackInteractiveOverlayEventArgs e)
        {
            // A new drawing discards the previous refined shape and its preview, so only the most
            // recent drawing can be committed.
            this._appendShape = null;
            MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.InternalFeatures.Clear();
        }

        /// <summary>
        /// The track overlay track ended.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            // The raw drawn polygon is removed from the preview layer at once and only the refined
            // shape is added back at the end, so every early return leaves the preview empty.
            MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.InternalFeatures.Clear();

            if (this.TargetDbLayer == null)
            {
                return;
            }

            var gisParentShape = e.TrackShape as PolygonShape;
            if (gisParentShape == null)
            {
                return;
            }

            // The drawn shape reaches the table query as well-known binary converted into a GeoAPI
            // polygon.
            var parentShape = gisParentShape.GetWellKnownBinary();

            // Refine the input shape
            List<string> muids = this.MuTable.GetPolygonIntersectingMuids(GeoAPIHelper.GetIPolygonFromWKB(parentShape, false));
            // Each catchment that intersects the drawn polygon is subtracted in turn, and every
            // subtraction must leave exactly one polygon. Example: a drawing spans the gap between
            // catchments A and B; subtracting A leaves one piece, and subtracting B from that
            // leaves just the gap, which becomes the result. With no intersecting catchments the
            // drawing is used unchanged. The list of muids comes from the original drawing, not
            // from the shrinking shape.
            foreach (string muid in muids)
            {
                Feature targetFeature = this.TargetDbLayer.GetFeature(muid);
                var target = targetFeature.GetShape() as PolygonShape;
                Collection<PolygonShape> polygons;
                try
                {
                    // Any exception from the difference operation is reported as an invalid area
                    // and leaves no pending shape.
                    MultipolygonShape difference = gisParentShape.GetDifference(target);
                    polygons = difference.Polygons;
                }
                catch (Exception)
                {
                    System.Windows.Forms.MessageBox.Show("The selected area to append is invalid. Please try again.");
                    return;
                }

                // Zero pieces (the drawing is fully covered) and two or more pieces (a catchment
                // splits it) both abort with the same message.
                if (polygons.Count == 1)
                {
                    gisParentShape = polygons[0];
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("The selected area to append is invalid. Please try again.");
                    return;
                }
            }

            // The refined shape is kept for CommitEditing and shown in the track layer, so the
            // user can check it before right-clicking.
            this._appendShape = gisParentShape;
            MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.InternalFeatures.Add(new Feature(gisParentShape));
            MapToolBase.MapCtrl.Refresh(MapToolBase.MapCtrl.TrackOverlay);
        }

        /// <summary>
        /// The update data base.
        /// </summary>
        /// <param name="shape">
        /// The shape.
        /// </param>
        /// <returns>
        /// The <see cref="IDBCommand" />.
        /// </returns>
        protected override IDBCommand UpdateDataBase(object shape)
        {
            string errMsg;
            // Anything other than a PolygonShape inserts nothing and yields null.
            var polygonShape = shape as PolygonShape;
            if (polygonShape == null)
            {
                return null;
            }

            // The polygon goes back through well-known binary into a GeoAPI geometry, the form the
            // table insert takes, and the resulting command is returned to the caller.
            IDBCommand command = this.MuTable.InsertByCommand(out errMsg, GeoAPIHelper.GetIGeometryFromWKB(polygonShape.GetWellKnownBinary(), false), null, null, true);
            return command;
        }

        /// <summary>
        /// The commit editing.
        /// </summary>
        protected override void CommitEditing()
        {
            // Without a refined shape there is nothing to insert. The preview is cleared first and
            // the field is reset afterwards, so a second commit does not insert the same polygon
            // again.
            if (this._appendShape != null)
            {
                MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.InternalFeatures.Clear();
                this.UpdateDataBase(this._appendShape);
                this._appendShape = null;
            }
        }

        /// <summary>
        /// The cancel editing.
        /// </summary>
        protected override void CancelEditing()
        {
            // With nothing on the track overlay there is no drawing to cancel.
            if (MapToolBase.MapCtrl.TrackOverlay.IsEmpty)
            {
                return;
            }

            if (MapToolBase.MapCtrl.TrackOverlay.TrackMode == TrackMode.Polygon)
            {
                // No refined shape means a drawing may still be in progress. A simulated click and
                // double click end it, and TrackEnded is detached meanwhile so that the forced end
                // does not run the refinement and set a pending shape.
                if (this._appendShape == null)
                {
                    MapToolBase.MapCtrl.TrackOverlay.TrackEnded -= this.TrackOverlay_TrackEnded;
                    if (MapToolBase.MapCtrl.TrackOverlay.TrackMode == TrackMode.Polygon)
                    {
                        MapToolBase.MapCtrl.TrackOverlay.MouseClick(new InteractionArguments());
                    }

                    MapToolBase.MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());
                    MapToolBase.MapCtrl.TrackOverlay.TrackEnded += this.TrackOverlay_TrackEnded;
                }

                // Both the unfinished drawing and any refined preview are removed, and the pending
                // shape is dropped.
                MapToolBase.MapCtrl.TrackOverlay.TrackShapeLayer.InternalFeatures.Clear();
                MapToolBase.MapCtrl.Refresh(MapToolBase.MapCtrl.TrackOverlay);
                this._appendShape = null;
            }
        }

        /// <summary>
        /// The on disabled.
        /// </summary>
        protected override void OnDisabled()
        {
            // Cancelling runs first, while polygon mode is still set, because CancelEditing acts
            // only in polygon mode. Tracking is then switched off and the track handlers are
            // removed before the base class finishes.
            this.CancelEditing();
            MapToolBase.MapCtrl.TrackOverlay.TrackMode = TrackMode.None;
            MapToolBase.MapCtrl.TrackOverlay.TrackStarting -= this.TrackOverlay_TrackStarting;
            MapToolBase.MapCtrl.TrackOverlay.TrackEnded -= this.TrackOverlay_TrackEnded;
            base.OnDisabled();
        }

        #endregion
    }
}
