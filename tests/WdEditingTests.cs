/*
 * Edits the water-distribution network through the user interface. Tests pick a layer in the
 * layer-to-edit combo, click toolbar buttons by caption, send mouse input at world coordinates and
 * answer message boxes. They then read the tables to check which rows were added, how pipes
 * connect and what geometry was stored. xUnit creates a new instance per test, so the constructor
 * gives every test a freshly reopened WD database. Dispose reopens the default model for the other
 * classes sharing the fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>Editing the water-distribution network, in the WD model.</summary>
    [Collection("Host")]
    public class WdEditingTests : IDisposable
    {
        private readonly HostFixture _host;

        public WdEditingTests(HostFixture host)
        {
            _host = host;
            _host.Reopen(MUModelOption.WaterDistribution);
        }

        public void Dispose()
        {
            _host.Reopen();
        }

        internal static ToolStripItem Item(HostFixture host, string caption)
        {
            // Matches the first item by its visible text across all ToolStrips. First throws if no
            // item has that caption.
            return host.Ui(() => HostFixture.Controls(host.Shell).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).First(i => i.Text == caption));
        }

        /// <summary>Answers each message box the action shows with the button.</summary>
        private List<string> Answer(string button, Action action)
        {
            // Each message box is answered by clicking the button with that text. The returned
            // list holds what _host.Dialogs records for each box shown, compared below against
            // captions such as "Question" and "Error".
            return _host.Dialogs(box => HostFixture.Controls(box).OfType<Button>().First(b => b.Text == button).PerformClick(), action);
        }

        /// <summary>Picks the layer in the "Layer to edit" combo, as the user does.</summary>
        private void EditLayer(string layerId)
        {
            _host.Ui(() =>
            {
                // The combo is recognised as the one offering StationsLayer. Setting SelectedItem
                // goes through the combo exactly as a user choice would.
                var combo = HostFixture.Controls(_host.Shell).OfType<ComboBoxEdit>().First(c => c.Items.OfType<MapToolManager.MyComboBoxItem>().Any(i => i.Id.Equals("StationsLayer")));
                combo.SelectedItem = combo.Items.OfType<MapToolManager.MyComboBoxItem>().First(i => i.Id.Equals(layerId));
            });
        }

        private MapToolBase Tool(MapToolType type) => _host.Ui(() => ActiveModel.MapPresenter.MapToolManager.GetMapTool(type));

        private string Value(string table, string muid, string field) => _host.Ui(() => _host.Shell.DataTables[table].GetString(muid, field));

        /// <summary>
        /// Shows a pipe's connection as "from&gt;to". A missing node leaves that side empty, so a
        /// pipe ending in open space reads like "Junction_7&gt;".
        /// </summary>
        private string Ends(string pipe) => Value("mw_Pipe", pipe, "_FromNodeID") + ">" + Value("mw_Pipe", pipe, "_ToNodeID");

        /// <summary>Asserts the row's geometry is the given one, to a metre (the mouse works in pixels).</summary>
        private void Shape(string wkt, string table, string muid)
        {
            var geometry = _host.Ui(() => ((IMUGeomTable)_host.Shell.DataTables[table]).GetGeometry(muid).NtsGeometry);
            // Tolerance 1.5 absorbs rounding from pixel input. A 2-metre offset fails it, so an
            // exact expected point after an offset drag proves the tool snapped.
            Assert.True(geometry.EqualsExact(new NetTopologySuite.IO.WKTReader().Read(wkt), 1.5), table + " " + muid + ": " + geometry);
        }

        /// <summary>The rows the action added to the table.</summary>
        private List<string> Added(string table, Action action)
        {
            var before = _host.Ui(() => _host.Shell.DataTables[table].GetMUIDs());
            action();
            // Returns MUIDs present after the action but not before. Nesting two Added calls
            // collects new rows of two tables from one action.
            return _host.Ui(() => _host.Shell.DataTables[table].GetMUIDs()).Except(before).ToList();
        }

        private bool OnMap(string table, string muid) => _host.Ui(() => ActiveModel.GetDbTargetLayer(table).GetFeature(muid) != null);

        [Fact]
        public void DrawingAJunctionOnAPipeSplitsItAndNewPipesGetJunctionsAtTheirEnds()
        {
            EditLayer("WdJunctionsLayer");
            _host.Click("Drawing");
            // A click in open space adds one junction at the click.
            var free = Added("mw_Junction", () => _host.MouseClick(500150, 6200700)).Single();
            Shape("POINT (500150 6200700)", "mw_Junction", free);
            string split = null;
            // The click lands on Pipe_4. Answering Yes to the single question adds a junction
            // there and splits the pipe: Pipe_4 keeps Junction_2 and ends at the new junction, and
            // the new piece runs from it to Junction_3.
            var piece = Added("mw_Pipe", () => split = Added("mw_Junction", () => Assert.Equal(new[] { "Question" }, Answer("Yes", () => _host.MouseClick(500500, 6200900)))).Single()).Single();
            Assert.Equal("Junction_2>" + split, Ends("Pipe_4"));
            Assert.Equal(split + ">Junction_3", Ends(piece));
            Assert.True(OnMap("mw_Junction", split) && OnMap("mw_Pipe", piece));

            EditLayer("WdPipesLayer");
            // The pipe starts on the free junction and ends in open space, so its to-node stays
            // empty.
            var pipe = Added("mw_Pipe", () => { _host.MouseClick(500150, 6200700); _host.MouseDoubleClick(500100, 6200600); }).Single();
            Assert.Equal(free + ">", Ends(pipe));
            var ends = new List<string>();
            // This pipe starts at the previous pipe's open end and ends on Pipe_8. Two junctions
            // are added: the first becomes the earlier pipe's to-node, and the second splits
            // Pipe_8, which now ends there.
            var pipes = Added("mw_Pipe", () => ends = Added("mw_Junction", () => Answer("Yes", () =>
            {
                _host.MouseClick(500100, 6200600);
                _host.MouseDoubleClick(500650, 6200775);
            })));
            Assert.Equal(2, ends.Count);
            Assert.Equal(free + ">" + ends[0], Ends(pipe));
            Assert.Contains(ends[0] + ">" + ends[1], pipes.Select(Ends));
            Assert.Equal("Junction_5>" + ends[1], Ends("Pipe_8"));
            Assert.True(OnMap("mw_Pipe", pipes[0]) && OnMap("mw_Pipe", pipes[1]));
        }

        [Theory]
        [InlineData("WdTanksLayer", "mw_Tank", "Yes")]
        [InlineData("WdPumpsLayer", "mw_Pump", "No")]
        [InlineData("WdValvesLayer", "mw_Valve", "Yes")]
        public void DrawingANodeOnAPipeSplitsThePipeWhenTheUserAgrees(string layer, string table, string answer)
        {
            EditLayer(layer);
            _host.Click("Drawing");
            string node = null;
            var pieces = Added("mw_Pipe", () => node = Added(table, () => Answer(answer, () => _host.MouseClick(500850, 6200725))).Single());
            Shape("POINT (500850 6200725)", table, node);
            // With No the node is still added, but Pipe_9 keeps Junction_4>Junction_6 and no pipe
            // piece is created.
            Assert.Equal(answer == "Yes" ? "Junction_4>" + node : "Junction_4>Junction_6", Ends("Pipe_9"));
            Assert.Equal(answer == "Yes" ? new[] { node + ">Junction_6" } : new string[0], pieces.Select(Ends));
        }

        [Fact]
        public void DrawingPlacesDemandAllocationsStationsAndPumpStations()
        {
            EditLayer("WdDemAllocsLayer");
            _host.Click("Drawing");
            var demand = Added("mw_DemAlloc", () => _host.MouseClick(500700, 6200700)).Single();
            EditLayer("StationsLayer");
            var station = Added("m_Station", () => _host.MouseClick(500750, 6200700)).Single();
            EditLayer("WdPumpStationsLayer");
            // Two clicks and a double click give a triangle. The stored polygon closes back on its
            // first point.
            var pumpStation = Added("mw_PumpStation", () =>
            {
                _host.MouseClick(500600, 6200650);
                _host.MouseClick(500700, 6200650);
                _host.MouseDoubleClick(500650, 6200600);
            }).Single();
            Shape("POINT (500700 6200700)", "mw_DemAlloc", demand);
            Shape("POINT (500750 6200700)", "m_Station", station);
            Shape("POLYGON ((500600 6200650, 500700 6200650, 500650 6200600, 500600 6200650))", "mw_PumpStation", pumpStation);
            Assert.True(OnMap("mw_DemAlloc", demand) && OnMap("m_Station", station) && OnMap("mw_PumpStation", pumpStation));
        }

        [Fact]
        public void APipeStartingAndEndingInTheMiddleOfOnePipeIsRefused()
        {
            EditLayer("WdPipesLayer");
            _host.Click("Drawing");
            var captions = new List<string>();
            // A pipe with both ends inside Pipe_4 is refused with one Error box. Nothing is added
            // and Pipe_4 keeps its nodes.
            var added = Added("mw_Pipe", () => captions = Answer("OK", () => { _host.MouseClick(500450, 6200900); _host.MouseDoubleClick(500550, 6200900); }));
            Assert.Equal(new[] { "Error" }, captions);
            Assert.Empty(added);
            Assert.Equal("Junction_2>Junction_3", Ends("Pipe_4"));
        }

        [Fact]
        public void EditMovesAJunctionWithItsPipesAndReshapesAndReconnectsPipes()
        {
            EditLayer("WdJunctionsLayer");
            _host.Click("Edit");
            // Click selects the junction, the drag moves it and the right click finishes the edit.
            // Both connected pipes' end vertices follow the junction to (500520, 6200700).
            _host.MouseClick(500500, 6200750);
            _host.MouseDrag(500500, 6200750, 500520, 6200700);
            _host.MouseClick(500520, 6200700, MouseButtons.Right);
            Shape("POINT (500520 6200700)", "mw_Junction", "Junction_5");
            Shape("LINESTRING (500400 6200900, 500450 6200800, 500520 6200700)", "mw_Pipe", "Pipe_7");
            Shape("LINESTRING (500520 6200700, 500800 6200800)", "mw_Pipe", "Pipe_8");

            EditLayer("WdPipesLayer");
            // The click selects Pipe_7, then its middle vertex is dragged from (500450, 6200800)
            // to (500430, 6200830).
            _host.MouseClick(500440, 6200820);
            _host.MouseDrag(500450, 6200800, 500430, 6200830);
            _host.MouseClick(500430, 6200830, MouseButtons.Right);
            Shape("LINESTRING (500400 6200900, 500430 6200830, 500520 6200700)", "mw_Pipe", "Pipe_7");
            _host.MouseClick(500750, 6200825);
            // The end vertex is dropped at (500052, 6200948), 2 metres off. The stored (500050,
            // 6200950) and the new to-node Tank_1 show the end snapped onto the tank and
            // reconnected.
            _host.MouseDrag(500800, 6200800, 500052, 6200948);
            _host.MouseClick(500052, 6200948, MouseButtons.Right);
            Shape("LINESTRING (500700 6200850, 500050 6200950)", "mw_Pipe", "Pipe_6");
            Assert.Equal("Valve_1>Tank_1", Ends("Pipe_6"));
        }

        [Theory]
        [InlineData("Yes")]
        [InlineData("No")]
        public void MovingAJunctionOntoAPipeSplitsThePipeThereWhenTheUserAgrees(string answer)
        {
            EditLayer("WdJunctionsLayer");
            _host.Click("Edit");
            var captions = new List<string>();
            var pieces = Added("mw_Pipe", () => captions = Answer(answer, () =>
            {
                _host.MouseClick(500900, 6200650);
                // Dropped 2 metres from Pipe_4, yet stored on it at y 6200900. Snapping applies
                // whatever the answer, and only the split depends on it.
                _host.MouseDrag(500900, 6200650, 500500, 6200902);
                _host.MouseClick(500500, 6200902, MouseButtons.Right);
            }));
            Assert.Equal(new[] { "Question" }, captions);
            Shape("POINT (500500 6200900)", "mw_Junction", "Junction_6");
            // Pipe_9 keeps Junction_6 as its end, so it follows the moved junction.
            Assert.Equal("Junction_4>Junction_6", Ends("Pipe_9"));
            Assert.Equal(answer == "Yes" ? "Junction_2>Junction_6" : "Junction_2>Junction_3", Ends("Pipe_4"));
            Assert.Equal(answer == "Yes" ? new[] { "Junction_6>Junction_3" } : new string[0], pieces.Select(Ends));
        }

        [Fact]
        public void SplitCutsPipesAtTheClickAndAPumpStationAlongTheLine()
        {
            EditLayer("WdPipesLayer");
            _host.Click("Split");
            string node = null;
            // A click on Pipe_4 splits it with a new junction, like drawing a junction there and
            // answering Yes, but without a question.
            var piece = Added("mw_Pipe", () => node = Added("mw_Junction", () => _host.MouseClick(500500, 6200900)).Single()).Single();
            Assert.Equal("Junction_2>" + node, Ends("Pipe_4"));
            Assert.Equal(node + ">Junction_3", Ends(piece));
            piece = Added("mw_Pipe", () => node = Added("mw_Junction", () => _host.MouseClick(500450, 6200800)).Single()).Single();
            // Pipe_7 is cut at the click. The part beyond it becomes the new piece ending at
            // Junction_5.
            Shape("LINESTRING (500400 6200900, 500450 6200800)", "mw_Pipe", "Pipe_7");
            Assert.Equal(node + ">Junction_5", Ends(piece));
            // A click away from any pipe adds nothing.
            Assert.Empty(Added("mw_Pipe", () => _host.MouseClick(500150, 6200700)));

            EditLayer("WdPumpStationsLayer");
            // A line drawn with the pumps-station layer active cuts PumpStation_1, leaving exactly
            // PumpStation_2 and PumpStation_3. PumpStationConn_1 goes, and each new station gets
            // one connection to Pump_1.
            var stations = Added("mw_PumpStation", () => { _host.MouseClick(500300, 6201000); _host.MouseDoubleClick(500300, 6200920); });
            Assert.Equal(new[] { "PumpStation_2", "PumpStation_3" }, _host.Ui(() => _host.Shell.DataTables["mw_PumpStation"].GetMUIDs()));
            Assert.DoesNotContain("PumpStationConn_1", _host.Ui(() => _host.Shell.DataTables["mw_PumpStationConn"].GetMUIDs()));
            foreach (var station in stations)
                Assert.Equal("Pump_1", Value("mw_PumpStationConn", _host.Ui(() => _host.Shell.DataTables["mw_PumpStationConn"].GetMUIDs("PumpStationID", station).Single()), "PumpID"));
            // A line elsewhere adds no pump station.
            Assert.Empty(Added("mw_PumpStation", () => { _host.MouseClick(500500, 6201000); _host.MouseDoubleClick(500500, 6200950); }));
        }

        [Fact]
        public void MoveSelectionMovesEverySelectedWdRowByTheDrag()
        {
            // The button stays disabled until something is selected.
            Assert.False(Item(_host, "Move selection").Enabled);
            _host.Click("Select by Rectangle");
            _host.MouseDrag(500420, 6200730, 500560, 6200820);
            _host.Click("Move selection");
            Assert.True(Tool(MapToolType.MoveSelectionWD).IsActived);
            // The drag moves by (+10, −10). Selected rows shift by that amount, so Junction_5 goes
            // from (500500, 6200750) to (500510, 6200740). Junction_4, outside the rectangle,
            // stays at (500800, 6200800).
            _host.MouseDrag(500500, 6200750, 500510, 6200740);
            _host.MouseClick(500510, 6200740, MouseButtons.Right);
            Shape("POINT (500510 6200740)", "mw_Junction", "Junction_5");
            Shape("POINT (500440 6200750)", "mw_DemAlloc", "DemAlloc_2");
            Shape("LINESTRING (500510 6200740, 500810 6200790)", "mw_Pipe", "Pipe_8");
            Shape("POINT (500800 6200800)", "mw_Junction", "Junction_4");
        }

        [Fact]
        public void ConnectDemandAllocationToAJunctionAndToAPipe()
        {
            EditLayer("WdDemAllocsLayer");
            _host.Click("Connect demand allocation");
            // First click picks the demand allocation, second the junction it connects to, stored
            // as connection type 1.
            _host.MouseClick(500850, 6200900);
            _host.MouseClick(500800, 6200800);
            Assert.Equal("1 Junction_4", Value("mw_DemAlloc", "DemAlloc_3", "ConnectionTypeNo") + " " + Value("mw_DemAlloc", "DemAlloc_3", "JunctionID"));
            // A connection to a pipe is stored as connection type 2 with PipeID.
            _host.MouseClick(500620, 6200950);
            _host.MouseClick(500550, 6200700);
            _host.MouseClick(500560, 6200900);
            Assert.Equal("2 Pipe_4", Value("mw_DemAlloc", "DemAlloc_1", "ConnectionTypeNo") + " " + Value("mw_DemAlloc", "DemAlloc_1", "PipeID"));
            // The connection line lies in mw_DemAllocConn under the demand allocation's own MUID
            // and runs from it to the junction.
            Shape("LINESTRING (500850 6200900, 500800 6200800)", "mw_DemAllocConn", "DemAlloc_3");
            Assert.True(OnMap("mw_DemAllocConn", "DemAlloc_3"));
        }

        [Theory]
        [InlineData("Drawing", "WdJunctionsLayer", MapToolType.CreateWD, "NodesLayer", MapToolType.Create)]
        [InlineData("Edit", "WdJunctionsLayer", MapToolType.EditWD, "NodesLayer", MapToolType.Edit)]
        [InlineData("Split", "WdPipesLayer", MapToolType.SpliterWD, "LinksLayer", MapToolType.Spliter)]
        public void ASharedButtonRunsTheToolOfTheActiveModel(string caption, string wdLayer, MapToolType wdTool, string csLayer, MapToolType csTool)
        {
            EditLayer(wdLayer);
            _host.Click(caption);
            // The same caption starts the WD tool in the WD model and the collection-network tool
            // after Reopen, never both.
            Assert.True(Tool(wdTool).IsActived && !Tool(csTool).IsActived);
            Assert.True(Item(_host, "Connect demand allocation").Available);
            _host.Reopen();
            EditLayer(csLayer);
            _host.Click(caption);
            Assert.True(Tool(csTool).IsActived && !Tool(wdTool).IsActived);
            // The demand-allocation button is offered only while the WD model is active.
            Assert.False(Item(_host, "Connect demand allocation").Available);
        }

        [Fact]
        public void SwitchingToTheWdModelOffersItsLayersToEdit()
        {
            _host.Reopen();
            var count = _host.Events.Count("MapInitialized");
            // Switches model on the running shell instead of reopening the database.
            _host.Ui(() => _host.Shell.SetActiveModel(MUModelOption.WaterDistribution));
            // Editing must wait until the map has initialised again and the tables are writable,
            // or the drawing click below would add nothing.
            Assert.True(_host.WaitUntil(() => _host.Events.Count("MapInitialized") > count && !_host.Shell.DataTables.IsReadOnly));
            EditLayer("WdJunctionsLayer");
            _host.Click("Drawing");
            Assert.Single(Added("mw_Junction", () => _host.MouseClick(500150, 6200700)));
        }
    }
}
