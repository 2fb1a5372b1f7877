/*
 * Drives the map view's flag-path tool and its database validation end to end through the shared
 * host, whose shell runs on its own UI thread, so every read or call on UI objects goes through
 * _host.Ui. Tests click ribbon and context-menu items and simulate mouse events at world
 * coordinates. They then check flag ids from the tool, feature ids in the highlight overlay's
 * layers, validation errors on the tables and marker positions in the validation overlay. The
 * constructor and Dispose both reopen the sample database, so edits such as a broken link never
 * reach the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.MapView.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.SimulationModule.Interface;
using Microsoft.Practices.CompositeUI.EventBroker;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>Flag path (shortest path) and validation.</summary>
    [Collection("Host")]
    public class FlagPathAndValidationTests : IDisposable
    {
        /// <summary>
        /// One fixture shared by the "Host" collection, so these tests run one at a time against
        /// the same shell and event recorder.
        /// </summary>
        private readonly HostFixture _host;

        public FlagPathAndValidationTests(HostFixture host)
        {
            _host = host;
            _host.Reopen();
        }

        public void Dispose()
        {
            // Leaves the test's map tool by selecting Pan Map, and unticks the validation markers
            // before the database is reopened.
            _host.Click("Pan Map");
            ShowValidation(false);
            _host.Reopen();
        }

        /// <summary>
        /// Looked up on the UI thread at each use and cast to the concrete tool to reach
        /// GetFlagMuids and IsActived.
        /// </summary>
        private MapToolCreateFlagPath FlagTool => _host.Ui(() => (MapToolCreateFlagPath)ActiveModel.MapPresenter.MapToolManager.GetMapTool(MapToolType.CreateFlagPath));

        /// <summary>
        /// Flag node ids in the tool's order, which the re-order and remove steps change.
        /// </summary>
        private List<string> Flags => _host.Ui(() => FlagTool.GetFlagMuids());

        /// <summary>The features of a layer of the highlight overlay ("FlagLayer", "PathLayer").</summary>
        private List<string> Drawn(string layer)
        {
            // Feature ids in the layer's stored order; a layer name the overlay lacks makes the
            // indexer fail rather than return empty.
            return _host.Ui(() => ((InMemoryFeatureLayer)((LayerOverlay)_host.Map.Overlays["HighLightOverlay"]).Layers[layer]).InternalFeatures.Select(f => f.Id).ToList());
        }

        /// <summary>Opens the menu of the map view (the flag tool's while it is active) and clicks the item.</summary>
        private void Menu(string text, Action<Form> dialog = null, ContextMenuStrip menu = null)
        {
            // Without a handler, dialogs are still waited on with a no-op. The view's menu is read
            // inside the UI action, so it reflects the tool active at that moment. Text must match
            // an item exactly, or First throws.
            _host.Dialogs(dialog ?? (f => { }), () =>
            {
                menu = menu ?? ((Control)ActiveModel.MapPresenter.View).ContextMenuStrip;
                menu.Show(_host.Map, 10, 10);
                menu.Items.Cast<ToolStripItem>().First(i => i.Text == text).PerformClick();
                menu.Close();
            });
        }

        /// <summary>Types the file name into the file dialog and presses its button.</summary>
        private static void FileDialog(Form dialog, string file, string button)
        {
            // Takes the second control whose type is exactly ComboBox in depth-first control
            // order, which excludes derived combo boxes. ElementAt throws if fewer than two exist.
            HostFixture.Controls(dialog).OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = file;
            HostFixture.Controls(dialog).OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        [Fact]
        public void FlagsSetReorderedAndRemovedGiveTheShortestPathOnDoubleClick()
        {
            // Four clicks give only three flags, so the click at (500250, 6200600) adds none. The
            // double-click on Node_9's point then draws a five-edge path.
            _host.Click("Set flag");
            _host.MouseClick(500100, 6200400);
            _host.MouseClick(500400, 6200300);
            _host.MouseClick(500450, 6200150);
            _host.MouseClick(500250, 6200600);
            Assert.Equal(new[] { "Node_1", "Node_4", "Node_9" }, Flags);
            _host.MouseDoubleClick(500450, 6200150);
            Assert.Equal(new[] { "Link_1", "Link_2", "Link_3", "Weir_1", "Link_6" }, Drawn("PathLayer"));

            Menu("Re-order Flags");
            // Hovering Node_9's flag and clicking it opens the "Flag order" dialog, where Up moves
            // Node_9 ahead of Node_4.
            _host.MouseMove(500450, 6200150);
            Assert.Equal(new[] { "Flag order" }, _host.Dialogs(f =>
            {
                HostFixture.Controls(f).OfType<Button>().First(b => b.Text == "Up").PerformClick();
                f.Close();
            }, () => _host.MouseClick(500450, 6200150)));
            Assert.Equal(new[] { "Node_1", "Node_9", "Node_4" }, Flags);
            Menu("Remove Flag");
            // Clicking Node_1's point while Remove Flag is chosen drops it and keeps the other two
            // in order.
            _host.MouseClick(500100, 6200400);
            Assert.Equal(new[] { "Node_9", "Node_4" }, Flags);
            Menu("Create Flag to Restrict the Simulation Period");
            _host.MouseClick(500600, 6200200);
            _host.MouseDoubleClick(500600, 6200200);
            // Weir_1 is expected twice in this path.
            Assert.Equal(new[] { "Link_6", "Weir_1", "Weir_1", "Pump_1" }, Drawn("PathLayer"));
            Menu("Clear");
            // Clear empties both the flag layer and the path layer.
            Assert.Empty(Drawn("FlagLayer").Concat(Drawn("PathLayer")));
        }

        [Fact]
        public void FlagsWrittenToAPathFileLoadBack()
        {
            // A unique temp name keeps runs from reading each other's files.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".path");
            _host.Click("Set flag");
            Menu("Write path file", f => FileDialog(f, file, "Save"));
            // With no flags set, writing the path file creates no file.
            Assert.False(File.Exists(file));
            _host.MouseClick(500300, 6200200);
            _host.MouseClick(500200, 6200380);
            Menu("Write path file", f => FileDialog(f, file, "Save"));
            Assert.True(File.Exists(file));
            Menu("Clear");
            Menu("Load path file", f => FileDialog(f, file, "Open"));
            Assert.Equal(new[] { "Node_8", "Node_2" }, Flags);
            // A file holding only an unrelated section loads without replacing the current flags.
            File.WriteAllText(file, "[Other]\n   Count = 1\nEndSect  // Other\n");
            Menu("Load path file", f => FileDialog(f, file, "Open"));
            Assert.Equal(new[] { "Node_8", "Node_2" }, Flags);
            File.Delete(file);
        }

        [Fact]
        public void TheMapViewAccessorDrivesTheFlagPath()
        {
            var accessor = _host.Ui(() => _host.Shell.RootWorkItem.Services.Get<IMapViewAccessor>());
            var created = new List<string>();
            _host.Ui(() =>
            {
                // The callback records each path the tool reports as "nodes: edges", and is
                // checked in full at the end.
                accessor.StartFlagsTool((nodes, path) => created.Add(string.Join(",", nodes) + ": " + string.Join(",", path.Select(p => p.EdgeMUID))));
                // The duplicate Node_4 and Node_99 leave the flags unchanged, as the next
                // assertions show.
                foreach (var node in new[] { "Node_1", "Node_4", "Node_4", "Node_99" })
                    accessor.AddFlag(node);
            });
            Assert.True(FlagTool.IsActived);
            Assert.Equal(new[] { "Node_1", "Node_4" }, _host.Ui(() => accessor.GetFlagsMuid()));
            Assert.Equal(new[] { "msm_Link:Link_1", "msm_Link:Link_2", "msm_Link:Link_3" }, _host.Ui(() => accessor.GetPath()).Select(p => p.TableName + ":" + p.EdgeMUID));
            _host.Ui(() => accessor.UpdateFlagPath());
            Assert.Equal(new[] { "Link_1", "Link_2", "Link_3" }, Drawn("PathLayer"));
            // The new id comes first and the old id second.
            _host.Ui(() => accessor.FlagPathRenameNode("Node_1a", "Node_1"));
            Assert.Equal(new[] { "Node_1a", "Node_4" }, _host.Ui(() => accessor.GetFlagsMuid()));
            _host.Ui(() =>
            {
                accessor.ClearFlagsPath();
                accessor.AddFlag("Node_10");
                accessor.AddFlag("Node_1");
                accessor.UpdateFlagPath();
            });
            // Node_10 and Node_1 give an empty path, so nothing is drawn, yet the callback still
            // fires with no edges.
            Assert.Empty(Drawn("PathLayer"));
            // The Node_1,Node_4 path was reported twice before the clear; the third entry has an
            // empty edge list.
            Assert.Equal(new[] { "Node_1,Node_4: Link_1,Link_2,Link_3", "Node_1,Node_4: Link_1,Link_2,Link_3", "Node_10,Node_1: " }, created);
            _host.Ui(() => accessor.EndFlagsTool());
            Assert.False(FlagTool.IsActived);
            Assert.Empty(Drawn("FlagLayer"));
            // A flagged node renamed in the database is known as flagged under its new id.
            _host.Ui(() =>
            {
                accessor.StartFlagsTool(null);
                accessor.AddFlag("Node_1");
                // The row is renamed in the table first, then the tool is told. Adding the new id
                // afterwards finds it already flagged, so no duplicate appears.
                _host.Shell.DataTables["msm_Node"].SetValueByCommand("Node_1", "MUID", "Node_1a");
                accessor.FlagPathRenameNode("Node_1a", "Node_1");
                accessor.AddFlag("Node_1a");
            });
            Assert.Equal(new[] { "Node_1a" }, _host.Ui(() => accessor.GetFlagsMuid()));
            _host.Ui(() => accessor.EndFlagsTool());
        }

        /// <summary>Makes the link invalid (an end names no node), as another editor would.</summary>
        private void BreakLink(string table, string muid)
        {
            // Node_99 is not a node of the sample, so validation reports the row's _ToNodeID
            // field.
            _host.Ui(() => _host.Shell.DataTables[table].SetValueByCommand(muid, "_ToNodeID", "Node_99"));
        }

        private void RunValidation()
        {
            // Waits until the tables are writable before starting, and clears the recorder so the
            // completion count sees only this run.
            Assert.True(_host.WaitUntil(() => !_host.Shell.DataTables.IsReadOnly));
            _host.Events.Clear();
            _host.Ui(() => _host.Map.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Run database validation").PerformClick());
            // A run counts as done only when its completion event arrived and the tables are
            // writable again.
            Assert.True(_host.WaitUntil(() => _host.Events.Count("DataTablesValidationCompleted") > 0 && !_host.Shell.DataTables.IsReadOnly));
        }

        /// <summary>Ticks or unticks "Show validation items on map" in the map's context menu.</summary>
        private void ShowValidation(bool show)
        {
            // Clicks only when the tick differs from the wanted state, so calling it twice is
            // harmless. The map's own context menu is passed, not the view's.
            var item = _host.Ui(() => (ToolStripMenuItem)_host.Map.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Show validation items on map"));
            if (_host.Ui(() => item.Checked) != show)
                Menu(item.Text, null, _host.Ui(() => _host.Map.ContextMenuStrip));
        }

        private List<string> Markers()
        {
            // One "x y" string per marker centre, rounded to whole map units. For example, the
            // broken Link_4 gives "500250 6200225".
            return _host.Ui(() => ((LayerOverlay)_host.Map.Overlays["ValidationOverlay"]).Layers.OfType<InMemoryFeatureLayer>()
                .SelectMany(l => l.InternalFeatures).Select(f => f.GetShape().GetCenterPoint()).Select(p => Math.Round(p.X) + " " + Math.Round(p.Y)).ToList());
        }

        [Theory]
        [InlineData(MUModelOption.CSharp, "msm_Link", "Link_4")]
        [InlineData(MUModelOption.WaterDistribution, "mw_Pipe", "Pipe_8")]
        public void RunDatabaseValidationFindsTheInvalidRows(MUModelOption model, string table, string muid)
        {
            // The untouched sample must validate clean in either model. After one link is broken,
            // exactly one error is expected, keyed "table muid _ToNodeID".
            _host.Reopen(model);
            RunValidation();
            Assert.Empty(_host.Ui(() => _host.Shell.DataTables.GetTableHasValidationErrors()));
            BreakLink(table, muid);
            RunValidation();
            Assert.Equal(new[] { table + " " + muid + " _ToNodeID" }, _host.Ui(() => _host.Shell.DataTables.GetTableHasValidationErrors()
                .SelectMany(t => t.ValidationInfo.SelectMany(r => r.Value.Keys.Select(f => t.TableName + " " + r.Key + " " + f))).ToList()));
        }

        [Fact]
        public void ValidationMarkersShowAndHideWithTheRepairTool()
        {
            // Publishes an empty list of engine validation items before the database validation
            // runs.
            _host.Ui(() => _host.Shell.RootWorkItem.EventTopics["topic://SimulationModule/ShowEngineValidation"].Fire(this,
                new EventArgs<List<IValidationItem>>(new List<IValidationItem>()), null, PublicationScope.Global));
            RunValidation();
            ShowValidation(true);
            Assert.Empty(Markers());
            // Repair is disabled while no markers are shown, enabled while one is, and disabled
            // again once they are hidden.
            Assert.False(WdEditingTests.Item(_host, "Repair").Enabled);
            BreakLink("msm_Link", "Link_4");
            RunValidation();
            Assert.Equal(new[] { "500250 6200225" }, Markers());
            Assert.True(WdEditingTests.Item(_host, "Repair").Enabled);
            ShowValidation(false);
            Assert.Empty(Markers());
            Assert.False(WdEditingTests.Item(_host, "Repair").Enabled);
        }

        [Fact]
        public void RepairShowsTheInvalidItemUnderTheMouseAndOpensItsEditor()
        {
            BreakLink("msm_Link", "Link_4");
            RunValidation();
            ShowValidation(true);
            _host.Click("Repair");
            // A click away from the marker must open no editor.
            _host.MouseClick(500500, 6200500);
            Assert.Equal(0, _host.Events.Count("topic://MouseModule/CsEditorViewsActive"));
            System.Threading.Thread.Sleep(300);
            // Hovering the marker reports its table and id in the last status update.
            _host.MouseMove(500250, 6200225);
            Assert.Equal("Error table: msm_Link, error muid: Link_4", ((StatusInfoEventArgs)_host.Events.Fired.Last(p => p.Key == "StatusUpdate").Value).Text);
            _host.MouseClick(500250, 6200225);
            // Single requires that exactly one editor event fired, namely from the click on the
            // marker. Its first two data entries name the editor and the row.
            var editor = (Microsoft.Practices.CompositeUI.Utility.DataEventArgs<List<string>>)_host.Events.Fired.Single(p => p.Key == "topic://MouseModule/CsEditorViewsActive").Value;
            Assert.Equal(new[] { "msm_Link editor", "Link_4" }, editor.Data.Take(2));
        }
    }
}
