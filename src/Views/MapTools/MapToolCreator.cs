/*
 * Turns a shape drawn on the map's track overlay into a new row of the current table, and chooses
 * point, line or polygon tracking by table name when the tool is activated. Activation also sets
 * which layers the overlay snaps to and, for nodes, a callback that filters snaps. A finished
 * track raises TrackEnded, whose handler clears the drawn shape and passes it to UpdateDataBase.
 * For link-like tables, UpdateDataBase reads the overlay's start and end snapping info to pick the
 * from and to node ids, and may split an existing link or add a node at a snapped link end, all
 * inside one transaction. Holding Ctrl while drawing lines switches the overlay's consecutive mode
 * on. Disabling the tool cancels any pending track and resets the overlay state that activation
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using DevExpress.XtraEditors;
using LANNOLOR.Welrilio.DataModule.Interface;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.SharedComponents;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
	/// <summary>
	/// Several methods cast MapCtrl.TrackOverlay to SnapToLayerTrackInteractiveOverlay without
	/// checking, so the map's track overlay must be of that type or those casts throw.
	/// </summary>
	internal class MapToolCreator : MapToolEditBase
	{
		#region MapToolBase members

		public override MapToolType ToolType { get { return MapToolType.Create; } }

		protected override MUModelOption[] BelongingModels { get { return new[] { MUModelOption.MOUSE }; } }

		protected override bool IsSharedUIItem { get { return true; } }

		/// <summary>
		/// called when the tool is activated
		/// </summary>
		protected override bool OnActivated()
		{
			// If base activation fails, the overlay is left untouched and false is reported.
			if (!base.OnActivated())
			{
				return false;
			}
			var overlay = (SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay;
			// Clears any snapping filter left from an earlier activation; only the node case
			// installs one again below.
			overlay.IsNeedToSnapping = null;
			switch (MuTable.TableName)
			{
				// No snapping layers or filter are assigned for these point tables.
				case "msm_LoadPoint":
				case "m_Station":
					MapCtrl.TrackOverlay.TrackMode = TrackMode.Point;
					break;
				case "msm_Node":
					MapCtrl.TrackOverlay.TrackMode = TrackMode.Point;
					// Nodes snap only to links, and OnIsNeedToSnapping accepts or rejects each
					// candidate snap.
					overlay.ToSnapOverlays = new List<FeatureLayer> { (FeatureLayer)GetDbTargetLayer("msm_Link") };
					overlay.IsNeedToSnapping = OnIsNeedToSnapping;
					break;
				case "msm_Link":
				case "msm_Weir":
				case "msm_Pump":
				case "msm_Valve":
				case "msm_Orifice":
				case "msm_CurbInlet":
					// Link-like tables snap to both nodes and links, so the drawn line's ends can
					// be tied to existing features; consecutive mode starts off and the Ctrl key
					// handlers switch it.
					overlay.ToSnapOverlays = new List<FeatureLayer> { (FeatureLayer)GetDbTargetLayer("msm_Node"), (FeatureLayer)GetDbTargetLayer("msm_Link") };
					overlay.TrackMode = TrackMode.Line;
					overlay.LinkBaseConsecutiveMode = false; // default
					break;
				case "msm_Catchment":
					// Catchments snap only to the catchment layer itself.
					overlay.ToSnapOverlays = new List<FeatureLayer> { (FeatureLayer)TargetDbLayer };
					overlay.TrackMode = TrackMode.Polygon;
					break;
				default:
					// Any other table makes activation throw rather than return false.
					throw new InvalidOperationException("invalid layer.");
			}
			MapCtrl.MouseMove -= MapHook_MouseMove;
			MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
			// Removing the handler before adding it keeps a single registration when the tool is
			// activated repeatedly.
			MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;
			MapCtrl.Cursor = Cursors.Cross;
			overlay.DefaultMapCursor = Cursors.Cross;
			return true;
		}

		/// <summary>
		/// called when the tool must to be disabled.
		/// </summary>
		protected override void OnDisabled()
		{
			// Cancel while the track mode is still set, because CancelEditing picks its steps from
			// the current TrackMode.
			CancelEditing();
			MapCtrl.TrackOverlay.TrackMode = TrackMode.None;
			MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;
			((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).ToSnapOverlays = null;
			((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).LinkBaseConsecutiveMode = false;
			MapCtrl.Cursor = Cursors.Default;
			base.OnDisabled();
		}

		/// <summary>
		/// Returns true to accept a snap while drawing a node. A snap to a link vertex or edge is
		/// always accepted. For a link end, the end's node field is read, and the snap is accepted
		/// only when that field is empty or names a node that is not active. Example: snapping to
		/// the start of a link whose _FromNodeID holds an active node's muid returns false.
		/// </summary>
		private bool OnIsNeedToSnapping(SnappingTargetInfo arg)
		{
			if (arg.SnappedPosition == SnappingPosition.LineVertex || arg.SnappedPosition == SnappingPosition.LineEdge)
			{
				return true;
			}
			// Only LineStart reads _FromNodeID; any other position reads _ToNodeID.
			var fieldName = arg.SnappedPosition == SnappingPosition.LineStart ? "_FromNodeID" : "_ToNodeID";
			var nodeMuid = MuTable.DataTables["msm_Link"].GetString(arg.SnappedMuid, fieldName);
			//snapping target may be a node without link connection, we need to allow it
			return string.IsNullOrEmpty(nodeMuid) || !MuTable.DataTables["msm_Node"].IsMuidExistInActive(nodeMuid);
		}

		/// <summary>
		/// Change the cross curse
		/// </summary>
		/// <param name="bSet">true to set the tool cross cursor</param>
		protected override void SetToolCursor(bool bSet)
		{
			// The cursor is always set to the cross, whatever bSet is.
			MapCtrl.Cursor = Cursors.Cross;
		}

		protected override void MapHook_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl only matters in line mode: pressing it turns consecutive mode on, and the KeyUp
			// handler turns it off on release.
			if (MapCtrl.TrackOverlay.TrackMode == TrackMode.Line && e.KeyCode == Keys.ControlKey)
			{
				((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).LinkBaseConsecutiveMode = true;
			}
			base.MapHook_KeyDown(sender, e);
		}

		protected override void MapHook_KeyUp(object sender, KeyEventArgs e)
		{
			if (MapCtrl.TrackOverlay.TrackMode == TrackMode.Line && e.KeyCode == Keys.ControlKey)
			{
				((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).LinkBaseConsecutiveMode = false;
			}
			base.MapHook_KeyUp(sender, e);
		}

		protected override void CancelEditing()
		{
			// With no track in progress there is nothing to cancel.
			if (!((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).IsTrackStarted)
			{
				return;
			}
			// Only line and polygon tracks need to be forced to finish; a point track is left as
			// it is.
			if (MapCtrl.TrackOverlay.TrackMode == TrackMode.Polygon || MapCtrl.TrackOverlay.TrackMode == TrackMode.Line)
			{
				// The handler is detached so that the forced finish below does not reach
				// UpdateDataBase and create a record.
				MapCtrl.TrackOverlay.TrackEnded -= TrackOverlay_TrackEnded;

				if (MapCtrl.TrackOverlay.TrackMode == TrackMode.Polygon)
				{
					// A polygon gets one extra click before the finishing double click; a line
					// gets only the double click.
					MapCtrl.TrackOverlay.MouseClick(new InteractionArguments());
				}
				// Finish it twice to avoid that moving the last point.
				MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());

				// The handler is reattached so that later tracks are saved again.
				MapCtrl.TrackOverlay.TrackEnded += TrackOverlay_TrackEnded;

				// The forced-finished shape is then discarded from the track layer and the overlay
				// is redrawn.
				MapCtrl.TrackOverlay.TrackShapeLayer.Open();
				MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
				MapCtrl.TrackOverlay.TrackShapeLayer.Close();
				MapCtrl.Refresh(MapCtrl.TrackOverlay);
			}
		}

		protected override void CommitEditing()
		{
			// With nothing drawn there is nothing to commit; otherwise the double click ends the
			// track, which raises TrackEnded and saves the shape through the handler.
			if (MapCtrl.TrackOverlay.IsEmpty)
			{
				return;
			}
			MapCtrl.TrackOverlay.MouseDoubleClick(new InteractionArguments());
		}

		/// <summary>
		/// Event when drawing track complete
		/// </summary>
		private void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
		{
			// Clear shapes at once after completing drawing.
			MapCtrl.TrackOverlay.TrackShapeLayer.Open();
			MapCtrl.TrackOverlay.TrackShapeLayer.Clear();
			MapCtrl.TrackOverlay.TrackShapeLayer.Close();
			// The drawn shape is cleared even when there is no target layer, in which case nothing
			// is saved.
			if (TargetDbLayer == null)
			{
				return;
			}
			UpdateDataBase(e.TrackShape);
		}

		/// <summary>
		/// Builds the insert for the current table from the track shape and returns its command. It
		/// returns null when the user tries to start and end a link on the same link's interior.
		/// For link-like tables, the returned command is the link insert's own; the node inserts,
		/// splits and field updates made before it share the surrounding transaction.
		/// </summary>
		protected override IDBCommand UpdateDataBase(object shape)
		{
			IDBCommand command = null;
			// Collects the vertex coordinates passed to the insert: one point for point tables,
			// every vertex for lines.
			var nodes = new List<Point2D>();
			// Starts as null; each insert call writes the new row's muid into it by ref.
			string muid = null;

			SnapToLayerTrackInteractiveOverlay overlay = (SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay;
			switch (MuTable.TableName)
			{
				case "msm_LoadPoint":
				case "m_Station":
					nodes.Add(new Point2D { X = ((PointShape)shape).X, Y = ((PointShape)shape).Y });
					command = MuTable.InsertByCommand(ref muid, nodes);
					break;
				case "msm_Node":
					var point = (PointShape)shape;
					var p = new Point2D { X = point.X, Y = point.Y };
					nodes.Add(p);
					// Without a snap, the node is inserted plainly.
					if (overlay.SnappedStartInfo == null)
					{
						command = MuTable.InsertByCommand(ref muid, nodes);
						break;
					}

					if (overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex ||
						overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineEdge)
					{
						// If the user declines the split, the node is inserted without touching
						// the snapped link.
						if (MessageBox.Show("You are creating a node at mid of another link. \r\nWould you like to split the link at the node?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
						{
							command = MuTable.InsertByCommand(ref muid, nodes);
							break;
						}
						var linkMuidTobeSplitted = overlay.SnappedStartInfo.SnappedMuid;
						var feature = GetDbTargetLayer("msm_Link").GetFeature(linkMuidTobeSplitted);
						var lineShape = (LineShape)feature.GetShape();
						var positionIsVertex = overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex;
						var newVertex = (PointShape)shape;
						string newNewFromNodeMuid = null, newNewToNodeMuid = null;

						string newNodeMuid = null;
						// If the user accepts, the snapped link is split at the drawn point, and
						// positionIsVertex tells whether that point is an existing vertex; the
						// split's command becomes the result and its ref outputs are not used
						// here.
						command = MapUtils.SplitLinkBase((IMSMLinkTable)MuTable.DataTables["msm_Link"], MuTable.TableName, lineShape, newVertex, positionIsVertex, ref newNodeMuid, ref newNewFromNodeMuid, ref newNewToNodeMuid, true);
						break;
					}

					// For any other snap position, a new node is inserted and its muid is written
					// into the snapped link's _FromNodeID for LineStart, or _ToNodeID otherwise,
					// both within one transaction.
					string linkBaseMuidTobeUpdated = overlay.SnappedStartInfo.SnappedMuid;
					string fieldName = overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineStart ? "_FromNodeID" : "_ToNodeID";
					MuTable.DataTables.BeginTransaction();
					// This call must come first because it fills muid, which the next line stores
					// on the link.
					MuTable.InsertByCommand(ref muid, nodes);
					MuTable.DataTables["msm_Link"].SetValueByCommand(linkBaseMuidTobeUpdated, fieldName, muid);
					command = (IDBCommand)MuTable.DataTables.EndTransaction();
					break;
				case "msm_Link":
				case "msm_Weir":
				case "msm_Pump":
				case "msm_Valve":
				case "msm_Orifice":
				case "msm_CurbInlet":
					// Only the start position is checked for a mid-link snap; if both ends sit on
					// the same link, an error is shown and nothing is written.
					if (overlay.SnappedStartInfo != null && overlay.SnappedEndInfo != null)
					{
						if (overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineEdge ||
							   overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex)
						{
							if (overlay.SnappedStartInfo.SnappedMuid == overlay.SnappedEndInfo.SnappedMuid)
							{
								MessageBox.Show("Invalid operation: \r\nCan not split the same link with start and end node.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								return null;
							}
						}
					}

					var line = (LineShape)shape;
					// The drawn line's vertices are kept in drawing order, so the first one is the
					// start and the last one is the end.
					nodes.AddRange(line.Vertices.Select(t => new Point2D(t.X, t.Y)));

					// update in transaction
					MuTable.DataTables.BeginTransaction();
					// Stays empty if the start is not snapped or the user declines the split; an
					// empty id is stored on the new link.
					var fromNodeMuid = string.Empty;
					if (overlay.SnappedStartInfo != null)
					{
						switch (overlay.SnappedStartInfo.SnappedPosition)
						{
							// A snap to an existing node reuses that node's muid.
							case SnappingPosition.Point:
								fromNodeMuid = overlay.SnappedStartInfo.SnappedMuid;
								break;
							case SnappingPosition.LineVertex:
							case SnappingPosition.LineEdge:
								if (MessageBox.Show("You are creating a link starting at mid of another link. \r\nWould you like to split the link at starting node?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
								{
									break;
								}
								var linkTableName = overlay.SnappedStartInfo.SnappedTableName;
								var linkMuidTobeSplitted = overlay.SnappedStartInfo.SnappedMuid;
								var feature = GetDbTargetLayer(linkTableName).GetFeature(linkMuidTobeSplitted);
								var lineShape = (LineShape)feature.GetShape();
								var positionIsVertex = overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineVertex;
								var newVertex = new PointShape(line.Vertices.First()); // by using the first node of the line, no position correct will be needed.
								string newNodeMuid = null, newNewFromNodeMuid = null, newNewToNodeMuid = null;

								// The snapped link is split at the drawn line's first vertex, and
								// the node created by the split becomes the new link's from node.
								MapUtils.SplitLinkBase((IMSMLinkTable)MuTable.DataTables[linkTableName], "msm_Node", lineShape, newVertex, positionIsVertex, ref newNodeMuid, ref newNewFromNodeMuid, ref newNewToNodeMuid, true);
								fromNodeMuid = newNodeMuid;
								break;
							// A snap to a link end creates a node at that link's exact end
							// coordinate, links it through the matching field, and uses it as the
							// from node. Example: with LineEnd on a link whose last vertex is
							// (10,5), a node is inserted at (10,5) and that link's _ToNodeID gets
							// its muid.
							case SnappingPosition.LineStart:
							case SnappingPosition.LineEnd:
								var linkTableName3 = overlay.SnappedStartInfo.SnappedTableName;
								var linkMuid3 = overlay.SnappedStartInfo.SnappedMuid;
								var feature3 = GetDbTargetLayer(linkTableName3).GetFeature(linkMuid3);
								var lineShape3 = (LineShape)feature3.GetShape();
								var point2D3 = overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineStart ? new Point2D(lineShape3.Vertices.First().X, lineShape3.Vertices.First().Y) : new Point2D(lineShape3.Vertices.Last().X, lineShape3.Vertices.Last().Y);
								// Reset from the empty string; the insert below writes the new
								// node's muid into it.
								fromNodeMuid = null;
								MuTable.DataTables["msm_Node"].InsertByCommand(ref fromNodeMuid, new List<Point2D> { point2D3 });
								var fieldName3 = overlay.SnappedStartInfo.SnappedPosition == SnappingPosition.LineStart ? "_FromNodeID" : "_ToNodeID";
								MuTable.DataTables[linkTableName3].SetValueByCommand(linkMuid3, fieldName3, fromNodeMuid, null, true, true, null);
								break;
						}
					}
					// The end side mirrors the start side, using the drawn line's last vertex
					// instead of its first.
					var toNodeMuid = string.Empty;
					if (overlay.SnappedEndInfo != null)
					{
						switch (overlay.SnappedEndInfo.SnappedPosition)
						{
							case SnappingPosition.Point:
								toNodeMuid = overlay.SnappedEndInfo.SnappedMuid;
								break;
							case SnappingPosition.LineVertex:
							case SnappingPosition.LineEdge:
								if (MessageBox.Show("You are creating a link ending at mid of another link. \r\nWould you like to split the link at ending node?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
								{
									break;
								}

								var linkTableName = overlay.SnappedEndInfo.SnappedTableName;
								var linkMuidTobeSplitted = overlay.SnappedEndInfo.SnappedMuid;
								var feature = GetDbTargetLayer(linkTableName).GetFeature(linkMuidTobeSplitted);
								var lineShape = (LineShape)feature.GetShape();
								var positionIsVertex = overlay.SnappedEndInfo.SnappedPosition == SnappingPosition.LineVertex;
								var newVertex = new PointShape(line.Vertices.Last()); // with this we need no manually position correct.
								string newNodeMuid = null, newNewFromNodeMuid = null, newNewToNodeMuid = null;

								MapUtils.SplitLinkBase((IMSMLinkTable)MuTable.DataTables[linkTableName], "msm_Node", lineShape, newVertex, positionIsVertex, ref newNodeMuid, ref newNewFromNodeMuid, ref newNewToNodeMuid, true);
								toNodeMuid = newNodeMuid;
								break;
							case SnappingPosition.LineStart:
							case SnappingPosition.LineEnd:
								var linkTableName2 = overlay.SnappedEndInfo.SnappedTableName;
								var linkMuid2 = overlay.SnappedEndInfo.SnappedMuid;
								var feature2 = GetDbTargetLayer(linkTableName2).GetFeature(linkMuid2);
								var lineShape2 = (LineShape)feature2.GetShape();
								var point2D2 = overlay.SnappedEndInfo.SnappedPosition == SnappingPosition.LineStart ? new Point2D(lineShape2.Vertices.First().X, lineShape2.Vertices.First().Y) : new Point2D(lineShape2.Vertices.Last().X, lineShape2.Vertices.Last().Y);
								toNodeMuid = null;
								MuTable.DataTables["msm_Node"].InsertByCommand(ref toNodeMuid, new List<Point2D> { point2D2 });
								var fieldName2 = overlay.SnappedEndInfo.SnappedPosition == SnappingPosition.LineStart ? "_FromNodeID" : "_ToNodeID";
								MuTable.DataTables[linkTableName2].SetValueByCommand(linkMuid2, fieldName2, toNodeMuid, null, true, true, null);
								break;
						}
					}
					// Both node ids are stored on the new link; an empty string marks an end that
					// is not connected.
					var fields = new Dictionary<string, object> { { "_FromNodeID", fromNodeMuid }, { "_ToNodeID", toNodeMuid } };
					command = MuTable.InsertByCommand(ref muid, nodes, fields);

					//update LinkBaseMuidCreated and LinkBaseTableName
					if (((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).LinkBaseConsecutiveMode)
					{
						((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).LinkBaseMuidCreated = muid;
						((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).LinkBaseTableName = MuTable.TableName;
					}
					// The transaction's return value is not used here; the command returned is the
					// one from the link insert above.
					MuTable.DataTables.EndTransaction();
					break;

				case "msm_Catchment":
					var polygonShape = shape as PolygonShape;
					IGeometry geo = null;
					if (polygonShape != null)
					{
						// The polygon is converted to a GeoAPI geometry through its well-known
						// binary before the insert.
						geo = GeoAPIHelper.GetIGeometryFromWKB(polygonShape.GetWellKnownBinary());
					}

					command = MuTable.InsertByCommand(ref muid, geo);
					break;
			}
			return command;
		}
		#endregion Public method
	}
}
