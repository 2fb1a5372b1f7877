/*
 * Drives the map's editing toolbar end to end through a shared host fixture and checks each edit
 * in both the data tables and the map layers that draw them. Each test picks the layer to edit in
 * the combo, activates a tool by its caption, and feeds mouse and key input in map coordinates. It
 * then reads the results back through `_host.Ui`. Dialogs the tools open are answered by handlers
 * passed to `_host.Dialogs`. "DbTableSynchronizing" events collected in `_host.Events` show which
 * tables the data module reported as changed. Every test starts from a reopened model with an
 * empty event log and ends with Pan Map active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>Editing the collection-system network.</summary>
    [Collection("Host")]
    public class CsEditingTests : IDisposable
    {
        /// <summary>
        /// One fixture instance is shared by every test in the "Host" collection, so its state must
        /// be reset per test rather than rebuilt.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit builds a new instance for each test, so this constructor runs before every test.
        /// </summary>
        public CsEditingTests(HostFixture host)
        {
            _host = host;
            // Reopening undoes the edits of the previous test, which the fixed MUIDs and
            // coordinates below rely on.
            _host.Reopen();
            // Clearing the log means `Synchronized` and `Events.Count` see only events fired by
            // the current test.
            _host.Events.Clear();
        }

        public void Dispose()
        {
            // Runs after each test and switches off whatever editing tool the test left active.
            _host.Click("Pan Map");
        }

        /// <summary>Equal within a metre (a click lands on a whole pixel).</summary>
        private class RoundedComparer : IEqualityComparer<double>
        {
            /// <summary>
            /// Values within 1 unit count as equal: 500180.4 matches 500180, but 500181.2 does not.
            /// </summary>
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1;

            /// <summary>
            /// The hash is constant so any two values within tolerance share a bucket. The relation
            /// is not transitive, so this comparer only suits element-by-element `Assert.Equal`.
            /// </summary>
            public int GetHashCode(double a) => 0;
        }

        /// <summary>Picks the layer in the "Layer to edit" combo, as the user does.</summary>
        private void ChooseLayer(string displayName)
        {
            _host.Ui(() =>
            {
                // Takes the first combo that lists the name and throws if no combo does. Setting
                // `SelectedItem` rather than the index goes through the same selection change a
                // user makes.
                var combo = HostFixture.Controls(_host.Shell).OfType<ComboBox>().First(c => c.Items.Cast<object>().Any(i => i.ToString() == displayName));
                combo.SelectedItem = combo.Items.Cast<object>().First(i => i.ToString() == displayName);
            });
        }

        /// <summary>A handler for <see cref="HostFixture.Dialogs"/> that answers the dialog (a message box or form) with the result.</summary>
        private static Action<Form> Answer(DialogResult result) => dialog => dialog.DialogResult = result;

        /// <summary>
        /// MUIDs of the rows currently in the data table, in the table's own order.
        /// </summary>
        private List<string> Muids(string table) => _host.Ui(() => _host.Shell.DataTables[table].GetMUIDs());

        /// <summary>
        /// Reads one field of one row as text. Tests compare it with "" for an unset field.
        /// </summary>
        private string Value(string table, string muid, string field) => _host.Ui(() => _host.Shell.DataTables[table].GetString(muid, field));

        /// <summary>
        /// Ids of the features in the map layer bound to the table, sorted so they can be compared
        /// with the sorted table MUIDs.
        /// </summary>
        private string[] LayerMuids(string table) =>
            _host.Ui(() => ActiveModel.GetDbTargetLayer(table).FeatureSource.GetAllFeatures(ReturningColumnsType.NoColumns).Select(f => f.Id).OrderBy(m => m).ToArray());

        /// <summary>
        /// Null when the layer has no feature with that id.
        /// </summary>
        private BaseShape LayerShape(string table, string muid) => _host.Ui(() => ActiveModel.GetDbTargetLayer(table).GetFeature(muid)?.GetShape());

        /// <summary>The tables the data module reported as changed in "DbTableSynchronizing".</summary>
        private List<string> Synchronized()
        {
            // Reads the log under a lock on the list itself. Each event's `TableActionMuids` keys
            // are flattened, so a table appears once per event that touched it. The cast throws if
            // such an event carries other args.
            lock (_host.Events.Fired)
                return _host.Events.Fired.Where(p => p.Key == "DbTableSynchronizing").SelectMany(p => ((DbCmdEventArgs)p.Value).TableActionMuids.Keys).ToList();
        }

        private void AssertLayerFollows(string table)
        {
            // Together these two checks require that the change was announced and that the layer
            // now holds exactly the table's rows.
            Assert.Contains(table, Synchronized());
            Assert.Equal(Muids(table).OrderBy(m => m), LayerMuids(table));
        }

        [Fact]
        public void ChoosingTheLayerToEditTargetsTheEditingTools()
        {
            // With no layer chosen, the editing tools stay disabled.
            Assert.False(_host.Ui(() => ToolItem("Delete").Enabled));
            ChooseLayer("Links");
            Assert.True(_host.Ui(() => ToolItem("Delete").Enabled));
            Assert.True(_host.Ui(() => ToolItem("Drawing").Enabled));
            // The connection tools fit only their own tables.
            Assert.False(_host.Ui(() => ToolItem("Connect load point").Enabled));
            ChooseLayer("Load points");
            Assert.True(_host.Ui(() => ToolItem("Connect load point").Enabled));
        }

        [Fact]
        public void TheActiveToolFollowsTheLayerChosenToEdit()
        {
            // The Drawing tool stays checked across the layer change and now draws load points. So
            // one click adds exactly one `msm_LoadPoint` row.
            ChooseLayer("Nodes");
            _host.Click("Drawing");
            ChooseLayer("Load points");
            var before = Muids("msm_LoadPoint");
            _host.MouseClick(500700, 6200300);
            Assert.Single(Muids("msm_LoadPoint").Except(before));
            // A tool that does not fit the new layer is switched off and disabled.
            _host.Click("Connect load point");
            ChooseLayer("Nodes");
            // Both flags must be false. The cast throws if the item is not a `ToolStripButton`.
            Assert.False(_host.Ui(() => ToolItem("Connect load point").Enabled || ((ToolStripButton)ToolItem("Connect load point")).Checked));
        }

        /// <summary>
        /// Searches the items of all tool strips. `Available` skips an item with the same caption
        /// that is not shown.
        /// </summary>
        private ToolStripItem ToolItem(string caption) =>
            HostFixture.Controls(_host.Shell).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).First(i => i.Text == caption && i.Available);

        /// <summary>
        /// Each point lies a little off its feature. For example, Link_1 runs from 500100,6200400
        /// to 500200,6200380, so at x 500150 it passes y 6200390, one unit below the click.
        /// </summary>
        [Theory]
        [InlineData("Nodes", "msm_Node", "Node_10", 500150, 6200100)]
        [InlineData("Links", "msm_Link", "Link_1", 500150, 6200391)]
        [InlineData("Catchments", "msm_Catchment", "Catchment_1", 500100, 6200421)]
        [InlineData("Load points", "msm_LoadPoint", "LoadPoint_1", 500320, 6200330)]
        public void DeleteRemovesTheClickedFeature(string layer, string table, string muid, double x, double y)
        {
            ChooseLayer(layer);
            // Deleting is done with the Delete tool's click, not a call into the table.
            _host.Click("Delete");
            // A click far from every feature deletes nothing.
            var count = Muids(table).Count;
            _host.MouseClick(500900, 6200900);
            Assert.Equal(count, Muids(table).Count);
            _host.MouseClick(x, y);
            // Exactly one row goes, and it is the expected one, not merely any row.
            Assert.Equal(count - 1, Muids(table).Count);
            Assert.DoesNotContain(muid, Muids(table));
            AssertLayerFollows(table);
        }

        [Fact]
        public void DeletingACatchmentDeletesItsConnectionInTheSameCommand()
        {
            // The click at 500100,6200421 hits Catchment_1, whose connection CatchCon_1 must go
            // with it.
            ChooseLayer("Catchments");
            _host.Click("Delete");
            _host.MouseClick(500100, 6200421);
            Assert.Equal(new[] { "CatchCon_2", "CatchCon_3" }, Muids("msm_CatchCon").OrderBy(m => m));
            // Both tables come from the one command. Only `msm_` tables are compared, so other
            // tables the event names do not matter.
            Assert.Equal(new[] { "msm_CatchCon", "msm_Catchment" }, Synchronized().Where(t => t.StartsWith("msm_")).OrderBy(t => t));
            // A single synchronizing event proves the two deletions were one command, not two.
            Assert.Equal(1, _host.Events.Count("DbTableSynchronizing"));
            AssertLayerFollows("msm_CatchCon");
        }

        /// <summary>The vertices of the feature as the map layer shows it, rounded to cm.</summary>
        private double[][] Xy(string table, string muid)
        {
            // The ThinkGeo shape is turned into WKB and parsed with NetTopologySuite. Rounding to
            // 2 decimals lets exact `Assert.Equal` match vertices at whole coordinates.
            var shape = LayerShape(table, muid);
            return shape == null ? null : new NetTopologySuite.IO.WKBReader().Read(shape.GetWellKnownBinary()).Coordinates
                .Select(c => new[] { Math.Round(c.X, 2), Math.Round(c.Y, 2) }).ToArray();
        }

        /// <summary>
        /// `Single` throws unless exactly one MUID is new, so this also checks that nothing else
        /// was added.
        /// </summary>
        private string NewMuid(string table, IEnumerable<string> before) => Muids(table).Except(before).Single();

        [Fact]
        public void ANodeDrawnMidLinkSplitsTheLinkWhenTheUserAgrees()
        {
            ChooseLayer("Nodes");
            _host.Click("Drawing");
            var nodes = Muids("msm_Node");
            var links = Muids("msm_Link");
            // The click lands mid Link_1, so a Yes/No question must appear. The handler answers
            // Yes, and the one dialog reported must be "Question".
            var question = _host.Dialogs(Answer(DialogResult.Yes), () => _host.MouseClick(500150, 6200391));
            Assert.Equal(new[] { "Question" }, question);
            var node = NewMuid("msm_Node", nodes);
            var link = NewMuid("msm_Link", links);
            // The new node is projected onto the link, not placed at the click. At x 500150 the
            // line y = 6200400 - (x - 500100) / 5 gives 6200390, checked to one decimal.
            var at = Xy("msm_Node", node)[0];
            Assert.InRange(at[0], 500148, 500152);
            Assert.Equal(6200400 - (at[0] - 500100) / 5, at[1], 1);
            // Link_1 is shortened to end at the new node. A new link carries on from the node to
            // Node_2 at 500200,6200380.
            Assert.Equal(node, Value("msm_Link", "Link_1", "_ToNodeID"));
            Assert.Equal(new[] { new[] { 500100.0, 6200400 }, at }, Xy("msm_Link", "Link_1"));
            Assert.Equal(new[] { node, "Node_2" }, new[] { Value("msm_Link", link, "_FromNodeID"), Value("msm_Link", link, "_ToNodeID") });
            Assert.Equal(new[] { at, new[] { 500200.0, 6200380 } }, Xy("msm_Link", link));
            AssertLayerFollows("msm_Node");
            AssertLayerFollows("msm_Link");
        }

        [Fact]
        public void ANodeDrawnMidLinkIsOnlyInsertedWhenTheUserDeclinesTheSplit()
        {
            ChooseLayer("Nodes");
            _host.Click("Drawing");
            var nodes = Muids("msm_Node");
            var links = Muids("msm_Link");
            // Answering No still inserts the node, but Link_1 keeps its rows and its end at
            // Node_2.
            _host.Dialogs(Answer(DialogResult.No), () => _host.MouseClick(500150, 6200391));
            NewMuid("msm_Node", nodes);
            Assert.Equal(links, Muids("msm_Link"));
            Assert.Equal("Node_2", Value("msm_Link", "Link_1", "_ToNodeID"));
            // Away from every link the node is inserted without a question.
            nodes = Muids("msm_Node");
            _host.MouseClick(500800, 6200700);
            // Away from links the node sits where clicked, within a unit because clicks land on
            // whole pixels.
            Assert.Equal(new[] { 500800.0, 6200700 }, Xy("msm_Node", NewMuid("msm_Node", nodes)).Single(), new RoundedComparer());
            AssertLayerFollows("msm_Node");
        }

        [Fact]
        public void ANodeDrawnOnAFreeLinkEndBecomesThatEnd()
        {
            // Removing Node_1 leaves Link_1's start at 500100,6200400 without a node, which makes
            // it a free end.
            _host.Ui(() => _host.Shell.DataTables["msm_Node"].DeleteByCommand("Node_1"));
            ChooseLayer("Nodes");
            _host.Click("Drawing");
            var nodes = Muids("msm_Node");
            // The click is one unit off in both axes, and the node snaps to the free end exactly.
            _host.MouseClick(500101, 6200401);
            var node = NewMuid("msm_Node", nodes);
            Assert.Equal(new[] { new[] { 500100.0, 6200400 } }, Xy("msm_Node", node));
            Assert.Equal(node, Value("msm_Link", "Link_1", "_FromNodeID"));
            AssertLayerFollows("msm_Node");
        }

        /// <summary>Draws a line: a click on each vertex, a double click on the last.</summary>
        private void DrawLine(params double[] xy)
        {
            // Clicks every vertex but the last. With six values, i takes 0 and 2. With only two
            // values there is no click at all, only the final double click.
            for (var i = 0; i < xy.Length - 2; i += 2)
                _host.MouseClick(xy[i], xy[i + 1]);
            // The mouse is moved to the last point before the double click, as a user's pointer
            // would be.
            _host.MouseMove(xy[xy.Length - 2], xy[xy.Length - 1]);
            _host.MouseDoubleClick(xy[xy.Length - 2], xy[xy.Length - 1]);
        }

        [Theory]
        [InlineData("Links", "msm_Link")]
        [InlineData("Weirs", "msm_Weir")]
        [InlineData("Pumps", "msm_Pump")]
        [InlineData("Valves", "msm_Valve")]
        [InlineData("Orifices", "msm_Orifice")]
        [InlineData("Curb inlets", "msm_CurbInlet")]
        public void ALinkLikeElementIsDrawnBetweenTheNodesItSnapsTo(string layer, string table)
        {
            ChooseLayer(layer);
            _host.Click("Drawing");
            var before = Muids(table);
            // The ends lie about 2 units from Node_10 at 500150,6200100 and Node_9 at
            // 500450,6200150, and both snap onto those nodes. The middle vertex is kept, which
            // gives 3 vertices.
            DrawLine(500152, 6200102, 500300, 6200120, 500448, 6200148);
            var muid = NewMuid(table, before);
            Assert.Equal(new[] { "Node_10", "Node_9" }, new[] { Value(table, muid, "_FromNodeID"), Value(table, muid, "_ToNodeID") });
            var xy = Xy(table, muid);
            Assert.Equal(new[] { 500150.0, 6200100 }, xy.First());
            Assert.Equal(new[] { 500450.0, 6200150 }, xy.Last());
            Assert.Equal(3, xy.Length);
            AssertLayerFollows(table);
        }

        [Fact]
        public void ALinkStartingMidLinkSplitsThatLinkAtANewNode()
        {
            ChooseLayer("Links");
            _host.Click("Drawing");
            var nodes = Muids("msm_Node");
            var links = Muids("msm_Link");
            // The line starts mid Link_1, so drawing it asks to split Link_1. It ends near
            // Node_10.
            var question = _host.Dialogs(Answer(DialogResult.Yes), () => DrawLine(500150, 6200391, 500152, 6200102));
            Assert.Equal(new[] { "Question" }, question);
            var node = NewMuid("msm_Node", nodes);
            var added = Muids("msm_Link").Except(links).ToList();
            Assert.Equal(2, added.Count);
            // Two links are new: the drawn one, which ends at Node_10, and the remainder of
            // Link_1, which runs to Node_2.
            var drawn = added.Single(l => Value("msm_Link", l, "_ToNodeID") == "Node_10");
            var rest = added.Single(l => l != drawn);
            Assert.Equal(node, Value("msm_Link", drawn, "_FromNodeID"));
            Assert.Equal(new[] { node, "Node_2" }, new[] { Value("msm_Link", rest, "_FromNodeID"), Value("msm_Link", rest, "_ToNodeID") });
            Assert.Equal(node, Value("msm_Link", "Link_1", "_ToNodeID"));
            // The drawn link starts at the split node, and Link_1 now ends there too.
            Assert.Equal(Xy("msm_Node", node)[0], Xy("msm_Link", drawn)[0]);
            Assert.Equal(Xy("msm_Node", node)[0], Xy("msm_Link", "Link_1").Last());
            AssertLayerFollows("msm_Link");
        }

        [Fact]
        public void ALinkStartingOnAFreeLinkEndMakesANodeThereForBoth()
        {
            _host.Ui(() => _host.Shell.DataTables["msm_Node"].DeleteByCommand("Node_1"));
            ChooseLayer("Links");
            _host.Click("Drawing");
            var nodes = Muids("msm_Node");
            var links = Muids("msm_Link");
            // The start is one unit off Link_1's free end. A node is created there and joined to
            // both Link_1 and the new link.
            DrawLine(500101, 6200401, 500152, 6200102);
            var node = NewMuid("msm_Node", nodes);
            var drawn = NewMuid("msm_Link", links);
            Assert.Equal(new[] { new[] { 500100.0, 6200400 } }, Xy("msm_Node", node));
            Assert.Equal(node, Value("msm_Link", "Link_1", "_FromNodeID"));
            Assert.Equal(new[] { node, "Node_10" }, new[] { Value("msm_Link", drawn, "_FromNodeID"), Value("msm_Link", drawn, "_ToNodeID") });
            AssertLayerFollows("msm_Node");
        }

        [Fact]
        public void ALinkStartingAndEndingOnTheSameLinkIsRefused()
        {
            ChooseLayer("Links");
            _host.Click("Drawing");
            var nodes = Muids("msm_Node");
            var links = Muids("msm_Link");
            // Both points lie on Link_2, which runs 500200,6200380 → 500260,6200375 →
            // 500300,6200350. At x 500230 the first segment gives 6200377.5, and at x 500280 the
            // second gives 6200362.5. The error dialog is closed with OK.
            var error = _host.Dialogs(Answer(DialogResult.OK), () => DrawLine(500230, 6200377.5, 500280, 6200362.5));
            Assert.Equal(new[] { "Error" }, error);
            Assert.Equal(nodes, Muids("msm_Node"));
            Assert.Equal(links, Muids("msm_Link"));
        }

        [Fact]
        public void ACatchmentIsDrawnAsAPolygon()
        {
            ChooseLayer("Catchments");
            _host.Click("Drawing");
            var before = Muids("msm_Catchment");
            // Four corners make a polygon. Its ring is closed, so it has 5 coordinates, with the
            // first repeated last.
            DrawLine(500600, 6200500, 500700, 6200500, 500700, 6200600, 500600, 6200600);
            var muid = NewMuid("msm_Catchment", before);
            var xy = Xy("msm_Catchment", muid);
            Assert.Equal(5, xy.Length);
            Assert.Equal(xy.First(), xy.Last());
            // `xy[2]` is the third corner clicked.
            Assert.Equal(new[] { 500700.0, 6200600 }, xy[2], new RoundedComparer());
            AssertLayerFollows("msm_Catchment");
        }

        [Theory]
        [InlineData("Load points", "msm_LoadPoint")]
        [InlineData("Stations", "m_Station")]
        public void ALoadPointOrStationIsDrawnWhereClicked(string layer, string table)
        {
            ChooseLayer(layer);
            _host.Click("Drawing");
            var before = Muids(table);
            _host.MouseClick(500700, 6200300);
            // The point must be where clicked, within a unit.
            Assert.Equal(new[] { 500700.0, 6200300 }, Xy(table, NewMuid(table, before)).Single(), new RoundedComparer());
            AssertLayerFollows(table);
        }

        private void Key(string method, Keys key)
        {
            // `OnKeyDown` and `OnKeyUp` are protected members of `Control`, so they are found by
            // reflection with their `KeyEventArgs` signature and invoked on the map control.
            _host.Ui(() => typeof(Control).GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(KeyEventArgs) }, null)
                .Invoke(_host.Map, new object[] { new KeyEventArgs(key) }));
        }

        [Fact]
        public void HoldingCtrlDrawsLinksOneAfterAnother()
        {
            ChooseLayer("Links");
            _host.Click("Drawing");
            var links = Muids("msm_Link");
            // While Ctrl is down, each finished link starts the next one at its end.
            Key("OnKeyDown", Keys.ControlKey);
            DrawLine(500152, 6200102, 500448, 6200148);
            var first = NewMuid("msm_Link", links);
            // The second double click finishes a link from Node_9 to the node near 500598,6200198.
            _host.MouseMove(500598, 6200198);
            _host.MouseDoubleClick(500598, 6200198);
            Key("OnKeyUp", Keys.ControlKey);
            // The next link already starts at the last end; the mouse moves on with it.
            _host.MouseMove(500700, 6200300);
            // The second link is the only MUID new beside the first.
            var second = NewMuid("msm_Link", links.Concat(new[] { first }));
            Assert.Equal(new[] { "Node_10", "Node_9" }, new[] { Value("msm_Link", first, "_FromNodeID"), Value("msm_Link", first, "_ToNodeID") });
            Assert.Equal(new[] { "Node_9", "Node_6" }, new[] { Value("msm_Link", second, "_FromNodeID"), Value("msm_Link", second, "_ToNodeID") });
        }

        [Fact]
        public void EscapeDropsTheLinkBeingDrawn()
        {
            ChooseLayer("Links");
            _host.Click("Drawing");
            var links = Muids("msm_Link");
            _host.MouseClick(500152, 6200102);
            _host.MouseMove(500300, 6200120);
            _host.MouseClick(500300, 6200120);
            // Escape drops the two clicked vertices of the unfinished link, so no row is added.
            Key("OnKeyDown", Keys.Escape);
            Key("OnKeyUp", Keys.Escape);
            Assert.Equal(links, Muids("msm_Link"));
            // The next drawing starts afresh.
            DrawLine(500600, 6200500, 500700, 6200500);
            // Only two vertices, so none of the dropped link's vertices leak into the next
            // drawing.
            Assert.Equal(2, Xy("msm_Link", NewMuid("msm_Link", links)).Length);
        }

        /// <summary>Picks the feature with the Edit tool, drags a point of it, does what is given before the commit, and commits with a right click.</summary>
        private void EditShape(string layer, double pickX, double pickY, double fromX, double fromY, double toX, double toY, Action beforeCommit = null)
        {
            // The tool expects pick, drag, then commit, in that order.
            ChooseLayer(layer);
            _host.Click("Edit");
            _host.MouseClick(pickX, pickY);
            _host.MouseDrag(fromX, fromY, toX, toY);
            beforeCommit?.Invoke();
            // The commit right click is 300 units from the drop point in x and y.
            _host.MouseClick(toX + 300, toY + 300, MouseButtons.Right);
        }

        [Fact]
        public void MovingANodeDragsItsLinksAlong()
        {
            // Picks Node_7 at 500200,6200250 and drags it 20 units left and 20 down.
            EditShape("Nodes", 500200, 6200250, 500200, 6200250, 500180, 6200230);
            var at = new[] { 500180.0, 6200230 };
            // Each element connected to Node_7 moves its end along: the starts of Link_4 and
            // Orifice_1, and the end of CurbInlet_1.
            Assert.Equal(at, Xy("msm_Node", "Node_7").Single(), new RoundedComparer());
            Assert.Equal(at, Xy("msm_Link", "Link_4").First(), new RoundedComparer());
            Assert.Equal(at, Xy("msm_Orifice", "Orifice_1").First(), new RoundedComparer());
            Assert.Equal(at, Xy("msm_CurbInlet", "CurbInlet_1").Last(), new RoundedComparer());
            AssertLayerFollows("msm_Node");
            // The moved curb inlet must be reported as changed too, not only the node.
            Assert.Contains("msm_CurbInlet", Synchronized());
        }

        [Fact]
        public void ShiftWhileMovingANodeKeepsTheMove()
        {
            // Shift is pressed and released between the drag and the commit. The dragged position
            // must still be committed.
            EditShape("Nodes", 500200, 6200250, 500200, 6200250, 500180, 6200230, () =>
            {
                Key("OnKeyDown", Keys.ShiftKey);
                Key("OnKeyUp", Keys.ShiftKey);
            });
            Assert.Equal(new[] { 500180.0, 6200230 }, Xy("msm_Node", "Node_7").Single(), new RoundedComparer());
        }

        [Fact]
        public void MovingALinkVertexReshapesTheLink()
        {
            // Picks Link_2 on its first segment and drags its middle vertex 500260,6200375 up to
            // 500260,6200400. Both ends stay put.
            EditShape("Links", 500230, 6200377.5, 500260, 6200375, 500260, 6200400);
            var xy = Xy("msm_Link", "Link_2");
            Assert.Equal(new[] { 500200.0, 6200380 }, xy[0]);
            Assert.Equal(new[] { 500260.0, 6200400 }, xy[1], new RoundedComparer());
            Assert.Equal(new[] { 500300.0, 6200350 }, xy[2]);
            Assert.Contains("msm_Link", Synchronized());
        }

        [Fact]
        public void MovingACatchmentCornerReshapesTheCatchment()
        {
            // Picks Catchment_2 and drags its corner 500260,6200360 to 500240,6200340.
            EditShape("Catchments", 500190, 6200270, 500260, 6200360, 500240, 6200340);
            var xy = Xy("msm_Catchment", "Catchment_2");
            // The moved corner is found within a unit, and the old corner is gone from the ring.
            Assert.Contains(xy, c => Math.Abs(c[0] - 500240) < 1 && Math.Abs(c[1] - 6200340) < 1);
            Assert.DoesNotContain(new[] { 500260.0, 6200360 }, xy);
            Assert.Contains("msm_Catchment", Synchronized());
        }

        [Fact]
        public void ANodeDroppedMidLinkSplitsTheLinkWhenTheUserAgrees()
        {
            var links = Muids("msm_Link");
            // Link_4 runs from 500200,6200250 toward 500300,6200200, and at x 500250 it passes y
            // 6200225. Node_10 is dropped one unit off it, and the answer Yes splits Link_4 there.
            var question = _host.Dialogs(Answer(DialogResult.Yes), () => EditShape("Nodes", 500150, 6200100, 500150, 6200100, 500250, 6200226));
            Assert.Equal(new[] { "Question" }, question);
            Assert.Equal("Node_10", Value("msm_Link", "Link_4", "_ToNodeID"));
            var rest = NewMuid("msm_Link", links);
            // The remainder of Link_4 carries on from Node_10 to Node_8. Both parts meet at the
            // node's new position.
            Assert.Equal(new[] { "Node_10", "Node_8" }, new[] { Value("msm_Link", rest, "_FromNodeID"), Value("msm_Link", rest, "_ToNodeID") });
            Assert.Equal(Xy("msm_Node", "Node_10").Single(), Xy("msm_Link", "Link_4").Last());
            Assert.Equal(Xy("msm_Node", "Node_10").Single(), Xy("msm_Link", rest).First());
        }

        [Fact]
        public void ALinkEndDraggedOntoANodeIsReconnectedToIt()
        {
            // Drags Link_4's end at 500300,6200200 to 3 units short of Node_9, where it snaps and
            // reconnects.
            EditShape("Links", 500250, 6200225, 500300, 6200200, 500447, 6200152);
            Assert.Equal(new[] { "Node_7", "Node_9" }, new[] { Value("msm_Link", "Link_4", "_FromNodeID"), Value("msm_Link", "Link_4", "_ToNodeID") });
            Assert.Equal(new[] { 500450.0, 6200150 }, Xy("msm_Link", "Link_4").Last());
        }

        /// <summary>
        /// The first row clicks mid segment, so the node adds 1 vertex. The second clicks Link_2's
        /// vertex 500260,6200375, so the vertex itself becomes the split point and nothing is
        /// added.
        /// </summary>
        [Theory]
        [InlineData("Link_1", 500150, 6200391, "Node_2", 1)]
        [InlineData("Link_2", 500260, 6200375, "Node_3", 0)]
        public void SplittingALinkPutsANodeBetweenItsTwoParts(string link, double x, double y, string toNode, int addedVertices)
        {
            ChooseLayer("Links");
            _host.Click("Split");
            var nodes = Muids("msm_Node");
            var links = Muids("msm_Link");
            // Vertices are turned into strings because `Intersect` would compare arrays by
            // reference.
            var vertices = Xy("msm_Link", link).Select(c => c[0] + " " + c[1]).ToList();
            _host.MouseClick(x, y);
            var node = NewMuid("msm_Node", nodes);
            var rest = NewMuid("msm_Link", links);
            Assert.Equal(node, Value("msm_Link", link, "_ToNodeID"));
            Assert.Equal(new[] { node, toNode }, new[] { Value("msm_Link", rest, "_FromNodeID"), Value("msm_Link", rest, "_ToNodeID") });
            Assert.Equal(Xy("msm_Node", node).Single(), Xy("msm_Link", link).Last());
            Assert.Equal(Xy("msm_Node", node).Single(), Xy("msm_Link", rest).First());
            // The two parts keep the link's vertices, split on a segment or at a vertex.
            var parts = Xy("msm_Link", link).Concat(Xy("msm_Link", rest).Skip(1)).Select(c => c[0] + " " + c[1]).ToList();
            Assert.Equal(vertices.Count + addedVertices, parts.Count);
            // `Intersect` keeps the order of `parts`, so all original vertices must appear in the
            // same order.
            Assert.Equal(vertices, parts.Intersect(vertices));
            AssertLayerFollows("msm_Link");
            // A click away from every link splits nothing.
            links = Muids("msm_Link");
            // With the Split tool still active, a click away from every link changes no link.
            _host.MouseClick(500800, 6200700);
            Assert.Equal(links, Muids("msm_Link"));
        }

        private NetTopologySuite.Geometries.Geometry Geometry(string table, string muid) =>
            new NetTopologySuite.IO.WKBReader().Read(LayerShape(table, muid).GetWellKnownBinary());

        /// <summary>
        /// Area in square map units from the shape as the layer shows it.
        /// </summary>
        private double Area(string catchment) => Geometry("msm_Catchment", catchment).Area;

        [Fact]
        public void SplittingACatchmentSharesItsAreaPersonsAndConnections()
        {
            ChooseLayer("Catchments");
            _host.Click("Split");
            var before = Muids("msm_Catchment");
            var connections = Muids("msm_CatchCon");
            // The vertical line along x 500100 from 6200400 to 6200540 cuts Catchment_1 in two.
            // The original row is replaced by two new ones.
            DrawLine(500100, 6200400, 500100, 6200540);
            Assert.DoesNotContain("Catchment_1", Muids("msm_Catchment"));
            var pieces = Muids("msm_Catchment").Except(before).ToList();
            Assert.Equal(2, pieces.Count);
            // Catchment_1 is 14000 m2 by its geometry and its Area, so each piece's Area is its own.
            Assert.All(pieces, p => Assert.Equal(Area(p), double.Parse(Value("msm_Catchment", p, "Area")), 3));
            // Persons are shared by area and truncated. A piece of 7000 m2 gets (int)(120 × 7000 /
            // 14000) = 60.
            Assert.All(pieces, p => Assert.Equal((int)(120 * Area(p) / 14000), int.Parse(Value("msm_Catchment", p, "Persons"))));
            Assert.DoesNotContain("CatchCon_1", Muids("msm_CatchCon"));
            var copies = Muids("msm_CatchCon").Except(connections).ToList();
            // Each piece gets one copy of the connection, and `CatchCon_1` is removed. The copies
            // keep the old node, Node_1.
            Assert.Equal(pieces.OrderBy(p => p), copies.Select(c => Value("msm_CatchCon", c, "CatchID")).OrderBy(p => p));
            Assert.All(copies, c => Assert.Equal("Node_1", Value("msm_CatchCon", c, "NodeID")));
            AssertLayerFollows("msm_Catchment");
        }

        [Fact]
        public void AnAppendedCatchmentFillsOnlyTheGapBesideTheOthers()
        {
            ChooseLayer("Catchments");
            _host.Click("Append catchment");
            var before = Muids("msm_Catchment");
            // The tool only collects the trace. No row appears until the right click below.
            DrawLine(500200, 6200200, 500300, 6200200, 500300, 6200300, 500200, 6200300);
            Assert.Equal(before, Muids("msm_Catchment"));
            _host.MouseClick(500500, 6200500, MouseButtons.Right);
            var muid = NewMuid("msm_Catchment", before);
            // The 100 x 100 m trace (to a pixel) minus its 60 x 30 m overlap with Catchment_2.
            Assert.InRange(Area(muid), 7800, 8600);
            // The appended catchment shares no area with Catchment_2, to 3 decimals.
            Assert.Equal(0, Geometry("msm_Catchment", muid).Intersection(Geometry("msm_Catchment", "Catchment_2")).Area, 3);
            AssertLayerFollows("msm_Catchment");
        }

        [Fact]
        public void ATraceThatACatchmentCutsInTwoIsRefused()
        {
            ChooseLayer("Catchments");
            _host.Click("Append catchment");
            var before = Muids("msm_Catchment");
            // The trace spans a catchment in the middle, and exactly one message box is shown and
            // closed with OK.
            var message = _host.Dialogs(Answer(DialogResult.OK), () => DrawLine(500100, 6200300, 500300, 6200300, 500300, 6200330, 500100, 6200330));
            Assert.Single(message);
            // The refused trace is not kept, so the commit click adds nothing.
            _host.MouseClick(500500, 6200500, MouseButtons.Right);
            Assert.Equal(before, Muids("msm_Catchment"));
        }

        [Fact]
        public void ATraceLeftWhenTheToolIsSwitchedOffIsNotAppendedLater()
        {
            ChooseLayer("Catchments");
            _host.Click("Append catchment");
            // Switching the tool off and on again means it has been activated twice before any
            // trace.
            _host.Click("Pan Map");
            _host.Click("Append catchment");
            var before = Muids("msm_Catchment");
            DrawLine(500600, 6200500, 500700, 6200500, 500700, 6200600);
            // Switching to Pan with a trace pending discards it, so the right click afterwards
            // appends nothing.
            _host.Click("Pan Map");
            _host.MouseClick(500500, 6200500, MouseButtons.Right);
            Assert.Equal(before, Muids("msm_Catchment"));
            // Activated twice, the tool still appends a trace once.
            _host.Click("Append catchment");
            DrawLine(500600, 6200500, 500700, 6200500, 500700, 6200600);
            _host.MouseClick(500500, 6200500, MouseButtons.Right);
            // Exactly one catchment results even though the tool has been activated more than
            // once.
            Assert.Single(Muids("msm_Catchment").Except(before));
        }

        /// <summary>Clicks a load point or station, then moves to and clicks its new location.</summary>
        private void Connect(double fromX, double fromY, double toX, double toY)
        {
            _host.MouseClick(fromX, fromY);
            _host.MouseMove(toX, toY);
            // The mouse is moved before the second click so the tool sees the pointer at the
            // target first.
            _host.MouseClick(toX, toY);
        }

        [Fact]
        public void ALoadPointIsConnectedToANode()
        {
            ChooseLayer("Load points");
            _host.Click("Connect load point");
            // Picks LoadPoint_3 at 500550,6200300 and clicks near Node_5. Type 1 and the node id
            // are written, and the connection layer gets a feature with the load point's id.
            Connect(500550, 6200300, 500501, 6200251);
            Assert.Equal(new[] { "1", "Node_5" }, new[] { Value("msm_LoadPoint", "LoadPoint_3", "LoadConnectionTypeNo"), Value("msm_LoadPoint", "LoadPoint_3", "NodeId") });
            Assert.Contains("LoadPoint_3", LayerMuids("msm_LoadPointConnection"));
            Assert.Contains("msm_LoadPointConnection", Synchronized());
        }

        /// <summary>A dialog handler that fills the chainage boxes of the load point connection form as the user types them, then clicks OK.</summary>
        private static Action<Form> Chainages(string start, string end)
        {
            return form =>
            {
                // Boxes are keyed by control name, so duplicate names on the form would throw
                // here.
                var boxes = HostFixture.Controls(form).OfType<TextBox>().ToDictionary(b => b.Name);
                var ok = HostFixture.Controls(form).OfType<Button>().Single(b => b.Text == "OK");
                // Focus is given before each text is set, so leaving the box later runs its
                // validation as typing would.
                boxes["textBoxStartChainage"].Focus();
                // With a null start, the start box keeps the value the form proposed.
                if (start != null)
                    boxes["textBoxStartChainage"].Text = start;
                boxes["textBoxEndChainage"].Focus();
                boxes["textBoxEndChainage"].Text = end;
                // The click on OK happens only when the focus may leave the box (its value
                // validated); else the user gives up with Cancel.
                ok.Focus();
                form.DialogResult = ok.Focused ? DialogResult.OK : DialogResult.Cancel;
            };
        }

        [Fact]
        public void ALoadPointIsConnectedToAPipeAtTheChainagesOfTheForm()
        {
            ChooseLayer("Load points");
            _host.Click("Connect load point");
            // Connecting to the pipe opens the form named "LoadPointConnectionForm". The handler
            // leaves the start chainage as proposed and enters 80 as the end.
            var form = _host.Dialogs(Chainages(null, "80"), () => Connect(500550, 6200300, 500350, 6200325));
            Assert.Equal(new[] { "LoadPointConnectionForm" }, form);
            Assert.Equal(new[] { "2", "Link_3", "80" }, new[] { "LoadConnectionTypeNo", "LinkId", "EndChainage" }.Select(f => Value("msm_LoadPoint", "LoadPoint_3", f)));
            // The form proposes the distance along the pipe to the clicked point (about 55.9 m).
            Assert.Equal(55.9, double.Parse(Value("msm_LoadPoint", "LoadPoint_3", "StartChainage")), 0);
        }

        [Theory]
        [InlineData("abc", "80")]
        [InlineData("20", "abc")]
        public void ChainagesThatAreNoNumbersAreNotWritten(string start, string end)
        {
            ChooseLayer("Load points");
            _host.Click("Connect load point");
            _host.Dialogs(Chainages(start, end), () => Connect(500550, 6200300, 500350, 6200325));
            // A chainage that is no number keeps the focus, so the handler cancels. `LinkId` stays
            // empty.
            Assert.Equal("", Value("msm_LoadPoint", "LoadPoint_3", "LinkId"));
        }

        [Theory]
        [InlineData(500501, 6200251, "1", "Node_5", "msm_Node")]
        [InlineData(500350, 6200325, "2", "Link_3", "msm_Link")]
        [InlineData(500550, 6200225, "3", "Pump_1", "msm_Pump")]
        [InlineData(500450, 6200275, "4", "Weir_1", "msm_Weir")]
        [InlineData(500200, 6200315, "5", "Orifice_1", "msm_Orifice")]
        [InlineData(500525, 6200175, "6", "Valve_1", "msm_Valve")]
        public void AStationIsConnectedToTheElementClicked(double x, double y, string type, string location, string table)
        {
            // Station_1 sits at 500420,6200330. Each row clicks a different element, and the row
            // gives the expected location type, the element id and its table.
            ChooseLayer("Stations");
            _host.Click("Connect station");
            // A click on empty space neither picks a station nor ends the connection.
            _host.MouseClick(500800, 6200700);
            // After the station is picked, the click on empty space must not end the connection.
            // The next click chooses the target.
            Connect(500420, 6200330, 500800, 6200700);
            _host.MouseMove(x, y);
            _host.MouseClick(x, y);
            Assert.Equal(new[] { type, location }, new[] { Value("m_Station", "Station_1", "LocationType"), Value("m_Station", "Station_1", "LocationID") });
            // The map draws the station's connection line to its new location.
            var line = Geometry("m_StationCon", "Station_1");
            // The connection line must end on the chosen element, to within 0.001 units.
            Assert.Equal(0, Geometry(table, location).Distance(line.Factory.CreatePoint(line.Coordinates.Last())), 3);
            Assert.Contains("m_StationCon", Synchronized());
        }
    }
}
