/*
 * Drives the flooding part of the map view end to end through a shared host: it clicks ribbon and
 * tool strip controls and mouse gestures at map coordinates, then checks two things. It checks the
 * flooding data objects the gestures change, and it checks the map layers, overlays and in-memory
 * operation events that follow. The host keeps its state between tests, so each test starts with
 * FreshFlooding, and tests that switch the domain type switch it back to 1 and end on "Pan Map" to
 * leave the next test a known tool. Reads of controls and layers go through the host's Ui helper.
 * Selection and add checks clear the recorded events first, so InMemOps only holds what the
 * gestures under test published.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.MapView.Views.CSMap;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>
    /// In xUnit, test classes in the same named collection do not run in parallel with each other,
    /// and they share the collection's fixture, which is what lets every test here reuse one
    /// HostFixture.
    /// </summary>
    [Collection("Host")]
    public class FloodingTests : IDisposable
    {
        /// <summary>
        /// One host serves all tests in the collection, so map, data and tool state left by one
        /// test is seen by the next unless reset.
        /// </summary>
        private readonly HostFixture _host;

        public FloodingTests(HostFixture host)
        {
            // xUnit builds a new instance of the class for each test, so this constructor and the
            // pointer reset run before every test.
            _host = host;
            // The pointer of the X display is moved off the map, so its moves do not mix with those of the tests.
            _host.Ui(() => Cursor.Position = new System.Drawing.Point(0, 0));
        }

        /// <summary>Leaves the host on the sample's flooding data.</summary>
        public void Dispose() => _host.FreshFlooding();

        /// <summary>Clicks the ribbon check box with the caption, as the user does.</summary>
        private void Toggle(string caption)
        {
            _host.Ui(() =>
            {
                // Single throws when no check box, or more than one, has this caption, so each
                // caption passed in must be unique among the shell's controls.
                var box = HostFixture.Controls(_host.Shell).OfType<CheckBox>().Single(b => b.Text == caption);
                // Fails with the caption in the message rather than flipping a box the user could
                // not click.
                Assert.True(box.Enabled, caption + " is disabled");
                // Inverts the current state, so two calls with the same caption return the box to
                // where it was.
                box.Checked = !box.Checked;
            });
        }

        /// <summary>The items of the ribbon combo box that offers the item with the text.</summary>
        private string[] ComboItems(string text)
        {
            // Picks the one combo box whose items include the text and returns all of its items as
            // strings; Single throws when no combo box, or several, offer that text.
            return _host.Ui(() => HostFixture.Controls(_host.Shell).OfType<ComboBox>().Select(b => b.Items.Cast<object>().Select(i => i.ToString()).ToArray()).Single(i => i.Contains(text)));
        }

        /// <summary>
        /// Evaluated on every access instead of cached, so after a reopen it reaches whatever
        /// manager the chain holds at that moment.
        /// </summary>
        private FloodingMapManager Flooding => ActiveModel.MapPresenter.CsMapManager.FloodingMapManager;

        /// <summary>Asserts the values equal the expected ones within the few metres a map pixel spans.</summary>
        private static void Near(double[] expected, params double[] actual)
        {
            // Zip stops at the shorter sequence, so extra values on either side go unchecked; with
            // expected 500100, an actual 500102.5 passes (difference 2.5) and 500103 fails
            // (difference 3, not below 3).
            Assert.True(expected.Zip(actual, (e, a) => Math.Abs(e - a)).All(d => d < 3), "expected " + string.Join(" ", expected) + ", got " + string.Join(" ", actual));
        }

        /// <summary>The in-memory object operations the module published since the last clear.</summary>
        private InMemObjectOpEventArgs[] InMemOps() =>
            _host.Events.Fired.Where(p => p.Key == "InMemMapObjOperation").Select(p => (InMemObjectOpEventArgs)p.Value).ToArray();

        /// <summary>
        /// Unchecking "Show mesh" hides both the grid and the mesh overlays whatever the domain
        /// type; checking both boxes again restores them.
        /// </summary>
        [Fact]
        public void TheDisplayTogglesShowAndHideTheDomainAndItsDefinitionItems()
        {
            _host.FreshFlooding();
            Toggle("Show mesh");
            Assert.False(_host.Ui(() => Flooding.GridOverlay.IsVisible || Flooding.MeshOverlay.IsVisible));
            Toggle("Show definition items");
            Assert.False(_host.Ui(() => Flooding.GridExtentOverlay.IsVisible || Flooding.MeshArcsOverlay.IsVisible || Flooding.MeshLocalAreasOverlay.IsVisible));
            Toggle("Show mesh");
            Toggle("Show definition items");
            Assert.True(_host.Ui(() => Flooding.GridOverlay.IsVisible && Flooding.GridExtentOverlay.IsVisible && Flooding.MeshArcsOverlay.IsVisible));
            // Exactly these three overlay keys start with "Grid"; the list is sorted so that the
            // order in which overlays were added does not matter.
            Assert.Equal(new[] { "GridBoundary2DOverlay", "GridExtentOverlay", "GridOverlay" }, _host.Ui(() => _host.Map.Overlays.GetKeys().Where(k => k.StartsWith("Grid")).OrderBy(k => k).ToArray()));
        }

        /// <summary>
        /// Covers select, draw and edit of the grid extent, each through its own tool, with the
        /// grid definition object checked after each gesture.
        /// </summary>
        [Fact]
        public void TheGridExtentIsSelectedDrawnAndEditedOnTheMap()
        {
            _host.FreshFlooding();
            var grid = _host.Shell.Flooding.GridDefinition;
            _host.Events.Clear();
            _host.Click("Select grid extent");
            // A click inside the extent selects it; the selection layer then holds one feature.
            _host.MouseClick(500050, 6200300);
            Assert.Equal(1, _host.Ui(() => Flooding.DomainDefinitionSelectionLayer.InternalFeatures.Count));
            // Same checks reference identity: the event carries the grid definition object itself,
            // and Single also requires that only one selection operation was published.
            Assert.Same(grid, ((object[])InMemOps().Single(o => o.Operation == InMemObjOperation.EditSelectFeatures).InMemObjects)[0]);

            _host.Click("Draw grid extent");
            _host.MouseDrag(500100, 6200100, 500100, 6200400); // no width: ignored
            // Checks that the zero-width drag left the easting at the value it held before.
            Assert.Equal(500050, grid.Easting);
            _host.MouseDrag(500100, 6200100, 500500, 6200400);
            // The drag corners become the lower-left (easting, northing) and upper-right of the
            // extent, with rotation 0 for a drag-drawn box.
            Near(new[] { 500100.0, 6200100, 500500, 6200400, 0 }, grid.Easting, grid.Northing, grid.UpperRightEasting, grid.UpperRightNorthing, grid.ProjNYCRotation);
            Assert.Contains(InMemOps(), o => o.Operation == InMemObjOperation.Replace);
            var box = _host.Ui(() => Flooding.GridExtentLayer.InternalFeatures.Single().GetBoundingBox());
            // The upper-left of the bounding box is the smallest X with the largest Y of the drag,
            // here (500100, 6200400).
            Near(new[] { 500100.0, 6200400 }, box.UpperLeftPoint.X, box.UpperLeftPoint.Y);

            _host.Click("Edit grid extent");
            // Clicks on the extent to pick it for editing before the handles below can be dragged.
            _host.MouseClick(500100, 6200250);
            _host.MouseDrag(500500, 6200400, 500600, 6200450); // resize by the upper right corner
            _host.MouseDrag(500350, 6200450, 500400, 6200450); // rotate by the handle at the top
            // A right click away from the extent ends the edit, and only then are the values below
            // checked.
            _host.MouseClick(500000, 6200000, MouseButtons.Right);
            Near(new[] { 500061.6, 6200175.6, 500638.9, 6200375.2, 15.87 }, grid.Easting, grid.Northing, grid.UpperRightEasting, grid.UpperRightNorthing, grid.ProjNYCRotation);
            var corner = _host.Ui(() => ((PolygonShape)Flooding.GridExtentLayer.InternalFeatures.Single().GetShape()).OuterRing.Vertices[1]);
            // The ring's second vertex is checked against the grid's easting and northing, so the
            // drawn polygon and the data agree on the rotated origin corner.
            Near(new[] { grid.Easting, grid.Northing }, corner.X, corner.Y);
            _host.Click("Pan Map");
        }

        /// <summary>
        /// Runs in mesh domain type 4 and walks arcs, then local areas, through select, add, edit
        /// and delete.
        /// </summary>
        [Fact]
        public void MeshDefinitionArcsAndLocalAreasAreSelectedAddedEditedAndDeleted()
        {
            _host.FreshFlooding();
            _host.SetDomainType(4);
            var mesh = _host.Shell.Flooding.MeshDefinition;
            _host.Events.Clear();
            Assert.True(_host.Ui(() => _host.Map.Overlays.Contains("MeshArcsOverlay") && _host.Map.Overlays.Contains("MeshLocalAreasOverlay")));
            // Sets the mesh definition item type that the following add, edit and delete tools act
            // on.
            _host.Choose("Arcs");
            _host.ClickHint("Select mesh definition items");
            _host.MouseClick(500050, 6200300);
            // The click lands on Arc_1 of the sample data, and the published object is that same
            // arc instance.
            Assert.Same(mesh.Arcs["Arc_1"], ((object[])InMemOps().Single(o => o.Operation == InMemObjOperation.EditSelectFeatures).InMemObjects)[0]);

            _host.ClickHint("Add mesh definition items");
            _host.MouseClick(500350, 6200050);
            // A first click starts the arc and a double click ends it, which gives a two-point
            // arc.
            _host.MouseDoubleClick(500350, 6200450);
            // The new arc is found as the only one that is neither of the two sample arcs.
            var arc = mesh.Arcs.Values.Single(a => a.Id != "Arc_1" && a.Id != "Arc_2");
            Near(new[] { 500350.0, 6200050, 500350, 6200450 }, arc.First.X, arc.First.Y, arc.Last.X, arc.Last.Y);
            Assert.True(_host.Ui(() => Flooding.MeshArcsLayer.InternalFeatures.Contains(arc.Id)));

            _host.ClickHint("Edit definition items");
            // A click at the arc's midpoint (500350, 6200250) picks it; the drag then moves its
            // end vertex from 6200450 to 500400.
            _host.MouseClick(500350, 6200250);
            _host.MouseDrag(500350, 6200450, 500400, 6200450);
            _host.MouseClick(500000, 6200000, MouseButtons.Right);
            Near(new[] { 500400.0, 6200450 }, mesh.Arcs[arc.Id].Last.X, mesh.Arcs[arc.Id].Last.Y);

            _host.ClickHint("Delete mesh definition items");
            // The first click lands away from any item; the second hits the moved arc at its new
            // midpoint: (500350+500400)/2 = 500375 and (6200050+6200450)/2 = 6200250.
            _host.MouseClick(500000, 6200000);
            _host.MouseClick(500375, 6200250);
            // The Arcs indexer gives null for an id it no longer holds instead of throwing.
            Assert.Null(mesh.Arcs[arc.Id]);
            Assert.False(_host.Ui(() => Flooding.MeshArcsLayer.InternalFeatures.Contains(arc.Id)));
            // Only the two sample arcs remain.
            Assert.Equal(2, mesh.Arcs.Values.Count());

            _host.Choose("Mark local area");
            _host.ClickHint("Add mesh definition items");
            _host.MouseClick(500200, 6200200);
            // A single click adds a local area point; it is found as the one that is not the
            // sample Area_1.
            var area = mesh.PolygonIdentifiers.Values.Single(a => a.Id != "Area_1");
            Near(new[] { 500200.0, 6200200 }, area.X, area.Y);
            // The Add event carries the new local area object itself, compared by reference.
            Assert.Contains(InMemOps(), o => o.Operation == InMemObjOperation.Add && ((object[])o.InMemObjects)[0] == area);

            _host.ClickHint("Edit definition items");
            _host.MouseClick(500200, 6200200);
            _host.MouseDrag(500200, 6200200, 500250, 6200300);
            _host.MouseClick(500000, 6200000, MouseButtons.Right);
            Near(new[] { 500250.0, 6200300 }, area.X, area.Y);

            _host.ClickHint("Delete mesh definition items");
            _host.MouseClick(500250, 6200300);
            // Local areas are checked by key, whereas arcs are checked through the indexer
            // returning null.
            Assert.False(mesh.PolygonIdentifiers.ContainsKey(area.Id));
            // Only the sample local area is left drawn.
            Assert.Equal(1, _host.Ui(() => Flooding.MeshLocalAreasLayer.InternalFeatures.Count));
            // Puts the shared host back on domain type 1 for the tests that follow.
            _host.SetDomainType(1);
            _host.Click("Pan Map");
        }

        /// <summary>
        /// The grid count is read right after the click, while mesh features are waited for, so the
        /// test accepts a mesh that is drawn some time after the click.
        /// </summary>
        [Fact]
        public void GeneratingTheDomainDrawsTheGridOrTheMeshOfTheFloodingGenerator()
        {
            _host.FreshFlooding();
            _host.Click("Generate domain");
            Assert.Equal(61 + 41, _host.Ui(() => Flooding.GridLayer.InternalFeatures.Count));

            _host.SetDomainType(4);
            _host.Click("Generate domain");
            Assert.True(_host.WaitUntil(() => Flooding.MeshLayer.InternalFeatures.Count > 0));
            var mesh = _host.Shell.Flooding.MdfContainer.MeshTopoData;
            // The mesh layer holds exactly one feature per element face of the generated topology.
            Assert.Equal(mesh.MeshElemFaces.Count, _host.Ui(() => Flooding.MeshLayer.InternalFeatures.Count));
            Assert.True(_host.Ui(() => _host.Map.Overlays.Contains("MeshOverlay")));
            _host.SetDomainType(1);
            _host.Click("Pan Map");
        }

        /// <summary>
        /// A click outside the mesh publishes nothing; a click on a generated node publishes that
        /// node instance and marks it in the selection layer.
        /// </summary>
        [Fact]
        public void SelectingADomainNodePublishesTheMeshNode()
        {
            _host.FreshFlooding();
            _host.SetDomainType(4);
            _host.Click("Generate domain");
            Assert.True(_host.WaitUntil(() => Flooding.MeshLayer.InternalFeatures.Count > 0));
            // Takes a node from the upper-right part of the generated mesh so the click below
            // lands on a real node.
            var node = _host.Shell.Flooding.MdfContainer.MeshTopoData.Nodes.Values.First(n => n.X > 500200 && n.Y > 6200200);
            _host.Events.Clear();
            _host.Click("Select domain node");
            _host.MouseClick(499900, 6200600);
            // The click at (499900, 6200600) hits no node, and no operation is published.
            Assert.Empty(InMemOps());
            _host.MouseClick(node.X, node.Y);
            Assert.Same(node, ((object[])InMemOps().Single(o => o.Operation == InMemObjOperation.EditSelectFeatures).InMemObjects)[0]);
            Assert.Equal(1, _host.Ui(() => Flooding.DomainDefinitionSelectionLayer.InternalFeatures.Count));
            _host.SetDomainType(1);
            _host.Click("Pan Map");
        }

        /// <summary>
        /// Deleting Arc_2 and generating again leaves an empty mesh, and a node position from the
        /// earlier mesh no longer selects anything.
        /// </summary>
        [Fact]
        public void AMeshGeneratedFromArcsEnclosingNothingClearsTheMeshAndItsNodes()
        {
            _host.FreshFlooding();
            _host.SetDomainType(4);
            _host.Click("Generate domain");
            Assert.True(_host.WaitUntil(() => Flooding.MeshLayer.InternalFeatures.Count > 0));
            var node = _host.Shell.Flooding.MdfContainer.MeshTopoData.Nodes.Values.First(n => n.X > 500200 && n.Y > 6200200);
            _host.Choose("Arcs");
            _host.ClickHint("Delete mesh definition items");
            // The click lands on Arc_2 of the sample data, as the next assertion confirms.
            _host.MouseClick(500650, 6200250);
            Assert.Null(_host.Shell.Flooding.MeshDefinition.Arcs["Arc_2"]);
            _host.Click("Generate domain");
            Assert.True(_host.WaitUntil(() => Flooding.MeshLayer.InternalFeatures.Count == 0));
            // The topology itself is empty, not only the drawn layer.
            Assert.True(_host.Shell.Flooding.MdfContainer.MeshTopoData.IsEmpty);
            _host.Events.Clear();
            _host.Click("Select domain node");
            _host.MouseClick(node.X, node.Y);
            // The old node's coordinates now hit nothing, so no selection operation is published.
            Assert.Equal(0, InMemOps().Length);
            _host.SetDomainType(1);
            _host.Click("Pan Map");
        }

        /// <summary>
        /// Adds a line, a point and a polygon boundary on the grid, then selects, edits and deletes
        /// them through the boundary tools.
        /// </summary>
        [Fact]
        public void GridBoundariesAreAddedSelectedEditedAndDeleted()
        {
            _host.FreshFlooding();
            _host.Click("Generate domain");
            var boundaries = _host.Shell.Flooding.M21Container.Boundaries;
            _host.Events.Clear();
            _host.Choose("Discharge");
            _host.ClickHint("Add boundary");
            // The "Discharge" choice yields a boundary of type SourceDischarge whose From and To
            // come from the drag's start and end.
            _host.MouseDrag(500300, 6200150, 500300, 6200250);
            var line = boundaries.Single().Value;
            Assert.Equal(Boundary2DType.SourceDischarge, line.BndType);
            Near(new[] { 500300.0, 6200150, 500300, 6200250 }, line.FromX, line.FromY, line.ToX, line.ToY);
            _host.Choose("Point source");
            _host.MouseClick(500500, 6200350);
            var point = boundaries.Single(b => b.Value.BndType == Boundary2DType.PointSource).Value;
            Near(new[] { 500500.0, 6200350 }, point.SourceX, point.SourceY);
            _host.Choose("Distributed source");
            _host.MouseClick(500100, 6200300);
            _host.MouseClick(500200, 6200300);
            // Two clicks and a closing double click give a three-vertex distributed source.
            _host.MouseDoubleClick(500200, 6200400);
            var polygon = boundaries.Single(b => b.Value.BndType == Boundary2DType.DistributedSource).Value;
            Assert.Equal(3, boundaries.Count());
            // The layer holds exactly the three new boundary ids, compared sorted so feature order
            // does not matter.
            Assert.Equal(new[] { line.Id, point.Id, polygon.Id }.OrderBy(i => i), _host.Ui(() => Flooding.GridBoundary2DLayer.InternalFeatures.Select(f => f.Id).OrderBy(i => i).ToArray()));
            Assert.Equal(3, InMemOps().Count(o => o.Operation == InMemObjOperation.Add));

            _host.ClickHint("Select boundary");
            // (500300, 6200200) is the midpoint of the line from 6200150 to 6200250.
            _host.MouseClick(500300, 6200200);
            Assert.Same(line, ((object[])InMemOps().Single(o => o.Operation == InMemObjOperation.EditSelectFeatures).InMemObjects)[0]);

            _host.ClickHint("Edit boundary");
            _host.MouseClick(500300, 6200200);
            // Dragging the To end from (500300, 6200250) to (500350, 6200300) moves only that end;
            // From stays at (500300, 6200150).
            _host.MouseDrag(500300, 6200250, 500350, 6200300);
            _host.MouseClick(500000, 6200000, MouseButtons.Right);
            Near(new[] { 500300.0, 6200150, 500350, 6200300 }, line.FromX, line.FromY, line.ToX, line.ToY);
            _host.MouseClick(500500, 6200350);
            // The point is picked with a click on it before the drag moves it.
            _host.MouseDrag(500500, 6200350, 500550, 6200300);
            _host.MouseClick(500000, 6200000, MouseButtons.Right);
            Near(new[] { 500550.0, 6200300 }, point.SourceX, point.SourceY);

            _host.ClickHint("Delete boundary");
            // Deletes the point at its moved position, so the hit test works on the updated
            // geometry.
            _host.MouseClick(500550, 6200300);
            // The boundaries indexer gives null for the removed id.
            Assert.Null(boundaries[point.Id]);
            Assert.False(_host.Ui(() => Flooding.GridBoundary2DLayer.InternalFeatures.Contains(point.Id)));
            _host.Click("Pan Map");
        }

        /// <summary>
        /// Changes made straight in the flooding data, with no map gesture, must reach the extent,
        /// arc, local area and boundary layers.
        /// </summary>
        [Fact]
        public void TheMapFollowsChangesMadeInTheFloodingData()
        {
            _host.FreshFlooding();
            var flooding = _host.Shell.Flooding;
            // Casts the setup data accessor service to its concrete type to read VisibleNodes,
            // which must list "M2DDischarge".
            Assert.Contains("M2DDischarge", ((Navigator.Interface.Services.SetupDataAccessor)_host.Shell.RootWorkItem.Services.Get<Navigator.Interface.Services.ISetupDataAccessor>()).VisibleNodes);
            var center = _host.Ui(() => _host.Map.CurrentExtent.GetCenterPoint());
            var boundary = flooding.M21Container.Boundaries.CreateItemObj("Bnd_1");
            // A newly created boundary starts at the map centre and ends 20 units north: centre
            // (x, y) gives From (x, y) and To (x, y + 20).
            Near(new[] { center.X, center.Y, center.X, center.Y + 20 }, boundary.FromX, boundary.FromY, boundary.ToX, boundary.ToY);
            _host.Ui(() =>
            {
                // Setting this property alone is enough for the extent layer to follow, as the
                // assertion below shows; no notification is pushed here.
                flooding.GridDefinition.UpperRightEasting = 500550;
                flooding.MeshDefinition.Arcs.RemoveArc("Arc_2");
                var area = flooding.MeshDefinition.PolygonIdentifiers["Area_1"];
                area.X = 500300;
                // The local area's new X reaches the layer once the transaction end notification
                // is pushed with "XY".
                area.PushTransactionEndNotification("XY");
            });
            Assert.Equal(500550, _host.Ui(() => Flooding.GridExtentLayer.InternalFeatures.Single().GetBoundingBox().UpperRightPoint.X));
            // Removing Arc_2 from the data leaves only Arc_1 drawn.
            Assert.Equal(new[] { "Arc_1" }, _host.Ui(() => Flooding.MeshArcsLayer.InternalFeatures.Select(f => f.Id).ToArray()));
            Assert.Equal(500300, _host.Ui(() => ((PointShape)Flooding.MeshLocalAreasLayer.InternalFeatures.Single().GetShape()).X));

            _host.Choose("Discharge");
            _host.ClickHint("Add boundary");
            _host.MouseDrag(500300, 6200150, 500300, 6200250);
            var line = flooding.M21Container.Boundaries.Single().Value;
            _host.Click("Pan Map");
            _host.Ui(() =>
            {
                line.ToX = 500400;
                // A line boundary is redrawn when "GeomUpdated" is pushed; the bounding box's
                // right edge then equals the new ToX.
                line.PushTransactionEndNotification("GeomUpdated");
            });
            Assert.Equal(500400, _host.Ui(() => Flooding.GridBoundary2DLayer.InternalFeatures[line.Id].GetBoundingBox().UpperRightPoint.X));
        }

        /// <summary>
        /// With the mesh domain, line boundaries snap to the mesh periphery and "Closed" becomes a
        /// type choice; point and polygon boundaries keep their clicked positions.
        /// </summary>
        [Fact]
        public void FlexibleMeshBoundariesLieOnTheMeshPeripheryAndTheTypeComboOffersClosed()
        {
            _host.FreshFlooding();
            // With the grid domain type left by FreshFlooding, the type combo offers no "Closed".
            Assert.DoesNotContain("Closed", ComboItems("Discharge"));
            _host.SetDomainType(4);
            Assert.Contains("Closed", ComboItems("Discharge"));
            _host.Click("Generate domain");
            Assert.True(_host.WaitUntil(() => Flooding.MeshLayer.InternalFeatures.Count > 0));
            // Takes the first periphery ring of the generated mesh; the drags below use its node
            // positions so they land on the periphery.
            var ring = _host.Shell.Flooding.MdfContainer.MeshTopoData.MeshDomainPeripheryNodes[0];
            var boundaries = _host.Shell.Flooding.M21FMContainer.Boundaries;
            _host.Choose("Discharge");
            _host.ClickHint("Add boundary");
            _host.MouseDrag(ring[2].X, ring[2].Y, ring[5].X, ring[5].Y);
            var line = boundaries.Single().Value;
            // A drag from ring node 2 to node 5 gives a line made of nodes 2, 3, 4 and 5, which is
            // Skip(2).Take(4).
            Assert.Equal(ring.Skip(2).Take(4), line.Location);
            _host.Choose("Point source");
            _host.MouseClick(500300, 6200300);
            var point = boundaries.Single(b => b.Value.BndType == Boundary2DType.PointSource).Value;
            Near(new[] { 500300.0, 6200300 }, point.SourceX, point.SourceY);
            _host.Choose("Distributed source");
            _host.MouseClick(500100, 6200300);
            _host.MouseClick(500200, 6200300);
            _host.MouseDoubleClick(500200, 6200400);
            var polygon = boundaries.Single(b => b.Value.BndType == Boundary2DType.DistributedSource).Value;
            Assert.True(_host.Ui(() => Flooding.MeshBoundary2DLayer.InternalFeatures.Contains(polygon.Id)));

            _host.ClickHint("Edit boundary");
            _host.MouseClick(500150, 6200300);
            // The polygon is picked and released with a right click before the line is edited.
            _host.MouseClick(500000, 6200000, MouseButtons.Right);
            _host.MouseClick(ring[3].X, ring[3].Y);
            // After picking the line at node 3, dragging its end from node 5 to node 7 extends it
            // to nodes 2 through 7, which is Skip(2).Take(6).
            _host.MouseDrag(ring[5].X, ring[5].Y, ring[7].X, ring[7].Y);
            _host.MouseClick(500000, 6200000, MouseButtons.Right);
            Assert.Equal(ring.Skip(2).Take(6), line.Location);
            _host.MouseClick(500300, 6200300);
            _host.MouseDrag(500300, 6200300, 500350, 6200250);
            _host.MouseClick(500000, 6200000, MouseButtons.Right);
            Near(new[] { 500350.0, 6200250 }, point.SourceX, point.SourceY);

            _host.ClickHint("Delete boundary");
            // Node 4 lies on the extended line, so this click deletes the line; the next click, on
            // the polygon's edge, deletes the polygon.
            _host.MouseClick(ring[4].X, ring[4].Y);
            _host.MouseClick(500150, 6200300);
            // Only the point source is left, in both the data and the layer.
            Assert.Equal(new[] { point.Id }, boundaries.Select(b => b.Key).ToArray());
            Assert.Equal(new[] { point.Id }, _host.Ui(() => Flooding.MeshBoundary2DLayer.InternalFeatures.Select(f => f.Id).ToArray()));
            _host.SetDomainType(1);
            _host.Click("Pan Map");
        }

        /// <summary>
        /// Domain types 1 and 3 enable the grid extent tools; type 4 enables the mesh definition
        /// tools instead.
        /// </summary>
        [Theory]
        [InlineData(1, true)]
        [InlineData(3, true)]
        [InlineData(4, false)]
        public void TheDomainTypeEnablesEitherTheGridOrTheMeshDefinitionTools(int domainType, bool grid)
        {
            _host.FreshFlooding();
            _host.SetDomainType(domainType);
            // Collects the tooltips of tool strip items that are both available and enabled; the
            // checks below match tools by tooltip.
            var enabled = _host.Ui(() => HostFixture.Controls(_host.Shell).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>())
                .Where(i => i.Available && i.Enabled).Select(i => i.ToolTipText).ToList());
            Assert.Equal(grid, enabled.Contains("Draw grid extent"));
            Assert.Equal(grid, enabled.Contains("Edit grid extent"));
            Assert.Equal(!grid, enabled.Contains("Add mesh definition items"));
            Assert.Equal(!grid, enabled.Contains("Mesh definition item type"));
            _host.SetDomainType(1);
        }

        /// <summary>
        /// After the upper-right easting is set to 500000, no extent is drawn and the "Generate
        /// domain" item is disabled.
        /// </summary>
        [Fact]
        public void AnInvalidGridDefinitionLeavesNoExtentAndDisablesGeneration()
        {
            _host.FreshFlooding();
            _host.Ui(() => _host.Shell.Flooding.GridDefinition.UpperRightEasting = 500000);
            Assert.Equal(0, _host.Ui(() => Flooding.GridExtentLayer.InternalFeatures.Count));
            // Single throws unless exactly one tool strip item has the text "Generate domain".
            Assert.False(_host.Ui(() => HostFixture.Controls(_host.Shell).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.Text == "Generate domain").Enabled));
        }

        /// <summary>
        /// A point boundary moved in the data is redrawn at its new X and can then be deleted at
        /// that position.
        /// </summary>
        [Fact]
        public void AGridPointBoundaryMovedInTheFloodingDataIsRedrawnAndCanBeDeleted()
        {
            _host.FreshFlooding();
            var boundaries = _host.Shell.Flooding.M21Container.Boundaries;
            _host.Choose("Point source");
            _host.ClickHint("Add boundary");
            _host.MouseClick(500500, 6200350);
            var point = boundaries.Single().Value;
            _host.Ui(() =>
            {
                point.SourceX = 500550;
                // The notification names the changed property; without it the layer is not shown
                // to follow.
                point.PushTransactionEndNotification("SourceX");
            });
            Assert.Equal(500550, _host.Ui(() => ((PointShape)Flooding.GridBoundary2DLayer.InternalFeatures[point.Id].GetShape()).X));
            _host.ClickHint("Delete boundary");
            // The click uses the moved position 500550, so the delete depends on the redraw above.
            _host.MouseClick(500550, 6200350);
            Assert.Empty(boundaries);
            Assert.Equal(0, _host.Ui(() => Flooding.GridBoundary2DLayer.InternalFeatures.Count));
            _host.Click("Pan Map");
        }

        [Fact]
        public void QHRelationAndClosedBoundariesAreAdded()
        {
            _host.FreshFlooding();
            // Each click with "Q/H relation" adds a boundary of type QH_Radiation, on the grid
            // here and on the mesh after the domain type switch.
            _host.Choose("Q/H relation");
            _host.ClickHint("Add boundary");
            _host.MouseClick(500500, 6200350);
            _host.MouseClick(500200, 6200300);
            // Ordering by SourceX puts the boundary clicked at 500200 first, ahead of the one at
            // 500500.
            var grid = _host.Shell.Flooding.M21Container.Boundaries.Select(b => b.Value).OrderBy(b => b.SourceX).ToArray();
            Assert.Equal(2, grid.Count(b => b.BndType == Boundary2DType.QH_Radiation));
            HostFixture.Near(500200, grid[0].SourceX, 3);

            _host.SetDomainType(4);
            _host.Click("Generate domain");
            Assert.True(_host.WaitUntil(() => Flooding.MeshLayer.InternalFeatures.Count > 0));
            var ring = _host.Shell.Flooding.MdfContainer.MeshTopoData.MeshDomainPeripheryNodes[0];
            _host.Choose("Closed");
            _host.ClickHint("Add boundary");
            // The closed boundary snaps to the periphery like the discharge line, giving ring
            // nodes 2 to 5.
            _host.MouseDrag(ring[2].X, ring[2].Y, ring[5].X, ring[5].Y);
            _host.Choose("Q/H relation");
            _host.MouseClick(500300, 6200300);
            var mesh = _host.Shell.Flooding.M21FMContainer.Boundaries.Select(b => b.Value).ToArray();
            Assert.Equal(ring.Skip(2).Take(4), mesh.Single(b => b.BndType == Boundary2DType.Closed).Location);
            HostFixture.Near(500300, mesh.Single(b => b.BndType == Boundary2DType.QH_Radiation).SourceX, 3);
            _host.Click("Pan Map");
            // The grid and mesh arrays were taken before the reopen; after it, both layers
            // together must hold exactly those ids, rebuilt from the stored data.
            _host.Reopen();
            Assert.Equal(grid.Select(b => b.Id).Concat(mesh.Select(b => b.Id)).OrderBy(i => i), _host.Ui(() =>
                Flooding.GridBoundary2DLayer.InternalFeatures.Concat(Flooding.MeshBoundary2DLayer.InternalFeatures).Select(f => f.Id).OrderBy(i => i).ToArray()));
            _host.SetDomainType(1);
        }

        /// <summary>
        /// One distributed source is added on the grid (type 1) and one on the mesh (type 4); after
        /// a reopen, each layer must hold its polygon again.
        /// </summary>
        [Fact]
        public void PolygonBoundariesAreRedrawnAfterTheDatabaseIsReopened()
        {
            _host.FreshFlooding();
            _host.Choose("Distributed source");
            foreach (var domainType in new[] { 1, 4 })
            {
                _host.SetDomainType(domainType);
                _host.ClickHint("Add boundary");
                _host.MouseClick(500100, 6200300);
                _host.MouseClick(500200, 6200300);
                _host.MouseDoubleClick(500200, 6200400);
            }

            _host.Click("Pan Map");
            _host.Reopen();
            // Each layer must hold exactly one polygon; the clicked vertices give an upper-left of
            // (500100, 6200400) and a lower-right of (500200, 6200300).
            foreach (var box in _host.Ui(() => new[] { Flooding.GridBoundary2DLayer, Flooding.MeshBoundary2DLayer }.Select(l => l.InternalFeatures.Single().GetShape()).Cast<PolygonShape>().Select(p => p.GetBoundingBox()).ToArray()))
            {
                HostFixture.Near(500100, box.UpperLeftPoint.X, 3);
                HostFixture.Near(6200400, box.UpperLeftPoint.Y, 3);
                HostFixture.Near(500200, box.LowerRightPoint.X, 3);
                HostFixture.Near(6200300, box.LowerRightPoint.Y, 3);
            }

            // Beyond the stored shapes, checks through the host's Drawn helper that both layers
            // render at a point within the polygons' bounds.
            Assert.True(_host.Drawn(() => Flooding.GridBoundary2DLayer, 500150, 6200350) && _host.Drawn(() => Flooding.MeshBoundary2DLayer, 500150, 6200350));

            _host.SetDomainType(1);
        }

        /// <summary>
        /// Boundaries added or removed through the container API, and a local area removed through
        /// the identifier list, show up in or leave the layers without any map gesture.
        /// </summary>
        [Fact]
        public void BoundariesAndLocalAreasAddedOrRemovedInTheFloodingDataAreDrawnOrRemoved()
        {
            _host.FreshFlooding();
            var flooding = _host.Shell.Flooding;
            _host.Ui(() =>
            {
                // This line boundary is added with only its type set, so it keeps the start
                // geometry CreateItemObj gives it.
                var line = flooding.M21Container.Boundaries.CreateItemObj("Bnd_Line");
                line.BndType = Boundary2DType.Discharge;
                flooding.M21Container.Boundaries.AddBoundary(line);
                var point = flooding.M21FMContainer.Boundaries.CreateItemObj("Bnd_Point");
                point.BndType = Boundary2DType.PointSource;
                point.SourceX = 500300;
                point.SourceY = 6200300;
                flooding.M21FMContainer.Boundaries.AddBoundary(point);
            });
            Assert.True(_host.Ui(() => Flooding.GridBoundary2DLayer.InternalFeatures.Contains("Bnd_Line") && Flooding.MeshBoundary2DLayer.InternalFeatures.Contains("Bnd_Point")));
            _host.Ui(() =>
            {
                flooding.M21Container.Boundaries.RemoveBoundary("Bnd_Line");
                flooding.M21FMContainer.Boundaries.RemoveBoundary("Bnd_Point");
                flooding.MeshDefinition.PolygonIdentifiers.RemoveIdentifier("Area_1");
            });
            // The sum is zero only if both boundary layers and the local area layer are all empty,
            // so Area_1 was the only local area drawn.
            Assert.Equal(0, _host.Ui(() => Flooding.GridBoundary2DLayer.InternalFeatures.Count + Flooding.MeshBoundary2DLayer.InternalFeatures.Count + Flooding.MeshLocalAreasLayer.InternalFeatures.Count));
        }
    }
}
