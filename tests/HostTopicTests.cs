/*
 * Drives the map view through the host shell and checks how it reacts to the event topics other
 * modules publish: bringing the view to the front, switching the active model, edits and
 * selections made in the data tables, symbology and layer order, custom image layers, node pickup,
 * validation markers and flooding overlays. Every test works on the one injected HostFixture, so
 * map, tables and selection carry over from test to test. For that reason most tests begin with
 * _host.Reopen(), and those that change styles, layer order, tools or boundaries put things back
 * at the end. Helpers wrap each read of controls, layers or tables in _host.Ui, and Fire publishes
 * a topic with global scope from the shell's root work item, so the tests never call the presenter
 * directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.MapSuite.UserControls.Symbology.Data;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using LANNOLOR.Welrilio.Navigator.Interface.Services;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.SetupCommon;
using LANNOLOR.Welrilio.MapView.Views;
using LANNOLOR.Welrilio.MapView.Views.CSMap;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.SharedComponents;
using LANNOLOR.Welrilio.SimulationModule.Interface;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using ThinkGeo.MapSuite.Core;
using Xunit;
using Boundary2DType = LANNOLOR.Flooding.Interface.DataModule.Boundary2DType;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>Showing the map and the events the host sends it.</summary>
    [Collection("Host")]
    public class HostTopicTests
    {
        /// <summary>
        /// The shell, map, event log and open project live here and are shared by every test in the
        /// class, so one test's leftovers are the next test's starting state.
        /// </summary>
        private readonly HostFixture _host;

        public HostTopicTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// Expression-bodied, so it is read again on every use; after a Reopen or a model switch
        /// the tests see the presenter of whatever model is active now, not one captured earlier.
        /// </summary>
        private MapViewPresenter Presenter => ActiveModel.MapPresenter;

        /// <summary>
        /// Cast to the concrete view because the tests compare it by reference with the control the
        /// workspace shows on top.
        /// </summary>
        private Views.MapView View => (Views.MapView)Presenter.View;

        /// <summary>Fires the topic as the host module that owns it does.</summary>
        private void Fire(string topic, object sender, EventArgs args) =>
            _host.Ui(() => _host.Shell.RootWorkItem.EventTopics[topic].Fire(sender, args, null, PublicationScope.Global));

        /// <summary>
        /// The tests take the first control of the view's parent as the one currently on top of the
        /// workspace.
        /// </summary>
        private Control TopSmartPart => _host.Ui(() => View.Parent.Controls[0]);

        /// <summary>
        /// ToList runs inside Ui, so the whole query is evaluated there and the caller gets a
        /// finished list rather than a lazy sequence.
        /// </summary>
        private IEnumerable<ToolStripItem> Items(string caption) =>
            _host.Ui(() => HostFixture.Controls(_host.Shell).OfType<ToolStrip>().SelectMany(t => HostFixture.Items(t.Items)).Where(i => i.Text == caption).ToList());

        /// <summary>
        /// Showing another control in the MDI content workspace puts it above the map view, which
        /// the tests then check was undone.
        /// </summary>
        private void ShowOtherView(Control other) => _host.Ui(() => _host.Shell.RootWorkItem.Workspaces["ShellMdiContentWorkspace"].Show(other));

        [Fact]
        public void TheMapItemsAndTheMapViewActiveTopicShowTheMainMap()
        {
            var other = _host.Ui(() => new Label { Text = "Another view" });
            var items = Items("Map").ToList();
            // Exactly three tool strip items carry the caption "Map"; each one on its own must
            // bring the map back.
            Assert.Equal(3, items.Count);
            foreach (var item in items)
            {
                // The other view is put on top before each click, so a click that did nothing
                // would leave the label there and fail the next check.
                ShowOtherView(other);
                Assert.Same(other, TopSmartPart);
                _host.Ui(() => item.PerformClick());
                Assert.Same(View, TopSmartPart);
            }

            ShowOtherView(other);
            // The topic is fired with the other view as sender, yet the map still comes to the
            // front, so the handler does not depend on who sends it.
            Fire("topic://MapViewModule/MapViewActive", other, EventArgs.Empty);
            Assert.Same(View, TopSmartPart);
        }

        [Fact]
        public void ActivatingTheMapViewPublishesMapViewActivatedButOtherViewsDoNot()
        {
            var other = _host.Ui(() => new Label { Text = "Another view" });
            // Clearing the log first makes the counts below reflect only this test.
            _host.Events.Clear();
            ShowOtherView(other);
            // Showing an unrelated view must not publish MapViewActivated; only bringing the map
            // itself forward does, exactly once.
            Assert.Equal(0, _host.Events.Count("MapViewActivated"));
            _host.Click("Map");
            Assert.Equal(1, _host.Events.Count("MapViewActivated"));
        }

        /// <summary>
        /// Feature ids of the table's layer, read without columns and sorted, so they can be
        /// compared with the sorted MUIDs of the table.
        /// </summary>
        private string[] LayerMuids(string table) =>
            _host.Ui(() => ActiveModel.GetDbTargetLayer(table).FeatureSource.GetAllFeatures(ReturningColumnsType.NoColumns).Select(f => f.Id).OrderBy(m => m).ToArray());

        private IMUTable Table(string table) => _host.Shell.DataTables[table];

        private BaseShape Drawn(string table, string muid) => _host.Ui(() => ActiveModel.GetDbTargetLayer(table).GetFeature(muid).GetShape());

        /// <summary>
        /// Publishes a SelectionChanged for one table as another view would; called with no MUIDs
        /// it clears that table's selection.
        /// </summary>
        private void SelectElsewhere(string table, params string[] muids) =>
            Fire("DbViewOperationNotification", this, new DbViewOpEventArgs(DbViewOperation.SelectionChanged, new Dictionary<string, List<string>> { { table, muids.ToList() } }));

        /// <summary>
        /// A table missing from the selector's selection map counts as having no selection, so an
        /// empty array comes back instead of an exception.
        /// </summary>
        private string[] Selected(string table) =>
            _host.Ui(() => MapToolSelectorBase.SelectionMuids.TryGetValue(table, out var s) ? s.OrderBy(m => m).ToArray() : new string[0]);

        [Fact]
        public void TheShellModelChoiceSwitchesTheMapBetweenCsAndWd()
        {
            // The model choice is the single combo box on the shell's single status strip; Single
            // throws if either is missing or doubled.
            var choice = _host.Ui(() => _host.Shell.Controls.OfType<StatusStrip>().Single().Items.OfType<ToolStripComboBox>().Single());
            // The count is taken first so the wait below is satisfied only by a MapInitialized
            // published after this switch.
            var count = _host.Events.Count("MapInitialized");
            _host.Ui(() => choice.SelectedIndex = 1);
            // The map may finish initialising after SelectedIndex returns, so the test polls
            // rather than asserting at once.
            Assert.True(_host.WaitUntil(() => _host.Events.Count("MapInitialized") > count));
            Assert.Equal(InvokeReason.ActiveModelChanged, ((EventArgs<InvokeReason>)_host.Events.Fired.Last(p => p.Key == "MapInitialized").Value).Data);
            Assert.Equal(MUModelOption.WaterDistribution, _host.Ui(() => ActiveModel.Model));
            // Index 1 is water distribution: the pipe layer then holds exactly the pipe table's
            // MUIDs and the collection-system link layer no longer exists.
            Assert.Equal(_host.Ui(() => Table("mw_Pipe").GetMUIDs().OrderBy(m => m).ToArray()), LayerMuids("mw_Pipe"));
            Assert.Null(_host.Ui(() => ActiveModel.GetDbTargetLayer("msm_Link")));
            count = _host.Events.Count("MapInitialized");
            // Index 0 returns to the collection system, the model the other tests expect.
            _host.Ui(() => choice.SelectedIndex = 0);
            Assert.True(_host.WaitUntil(() => _host.Events.Count("MapInitialized") > count));
            Assert.Equal(_host.Ui(() => Table("msm_Link").GetMUIDs().OrderBy(m => m).ToArray()), LayerMuids("msm_Link"));
        }

        [Fact]
        public void InsertsDeletesAndGeometryUpdatesMadeElsewhereShowOnTheMap()
        {
            // Reopen restores the sample data so edits from earlier tests do not shift the node
            // count.
            _host.Reopen();
            var nodes = _host.Ui(() => ActiveModel.NetNodeTotalCount);
            Drawn("msm_Node", "Node_2");
            Drawn("msm_Link", "Link_1");
            _host.Ui(() =>
            {
                string muid = "Node_New";
                // InsertByCommand takes the MUID by ref; here the new node is named Node_New and
                // placed at (500700, 6200300).
                Table("msm_Node").InsertByCommand(ref muid, new List<Point2D> { new Point2D(500700, 6200300) });
                ((IMUGeomTable)Table("msm_Node")).UpdateGeomByCommand("Node_2", new List<Point2D> { new Point2D(500210, 6200420) });
            });
            Assert.Equal(nodes + 1, _host.Ui(() => ActiveModel.NetNodeTotalCount));
            Assert.Contains("Node_New", LayerMuids("msm_Node"));
            // Node_2 was moved to Y 6200420; the drawn point must follow, and so must the last
            // vertex of Link_1, which ends at Node_2.
            Assert.Equal(6200420, ((PointShape)Drawn("msm_Node", "Node_2")).Y);
            Assert.Equal(6200420, ((LineShape)Drawn("msm_Link", "Link_1")).Vertices.Last().Y);

            // Two nodes are selected first so that deleting one shows whether the selection and
            // the selection layer shrink to the survivor.
            SelectElsewhere("msm_Node", "Node_5", "Node_6");
            _host.Ui(() => Table("msm_Node").DeleteByCommand("Node_5"));
            Assert.Equal(nodes, _host.Ui(() => ActiveModel.NetNodeTotalCount));
            Assert.Equal(new[] { "Node_6" }, Selected("msm_Node"));
            // The selection layer holds one multipoint feature per table, keyed by table name;
            // after the delete it must hold one point.
            Assert.Equal(1, _host.Ui(() => ((MultipointShape)MapToolSelectorBase.MapSelectionLayer.InternalFeatures["msm_Node"].GetShape()).Points.Count));
        }

        [Fact]
        public void ASelectionMadeElsewhereShowsOnTheMap()
        {
            _host.Reopen();
            // Two nodes selected elsewhere appear both in the selector's map and as two points in
            // the selection layer.
            SelectElsewhere("msm_Node", "Node_1", "Node_2");
            Assert.Equal(new[] { "Node_1", "Node_2" }, Selected("msm_Node"));
            Assert.Equal(2, _host.Ui(() => ((MultipointShape)MapToolSelectorBase.MapSelectionLayer.InternalFeatures["msm_Node"].GetShape()).Points.Count));
            // One payload, a node plus a row of m_Selection, is sent first as Add and then as
            // SelectionChanged.
            var others = new Dictionary<string, List<string>> { { "msm_Node", new List<string> { "Node_3" } }, { "m_Selection", new List<string> { "Selection_1" } } };
            // Add is not a selection change, so the earlier selection of Node_1 and Node_2 stays.
            Fire("DbViewOperationNotification", this, new DbViewOpEventArgs(DbViewOperation.Add, others));
            Assert.Equal(new[] { "Node_1", "Node_2" }, Selected("msm_Node"));
            Fire("DbViewOperationNotification", this, new DbViewOpEventArgs(DbViewOperation.SelectionChanged, others));
            Assert.Equal(new[] { "Node_3" }, Selected("msm_Node"));
            // Rows of m_Selection never enter the map selection, even when a SelectionChanged
            // lists them.
            Assert.Empty(Selected("m_Selection"));
            // An empty list clears the node selection and removes the table's feature from the
            // selection layer rather than leaving an empty multipoint.
            SelectElsewhere("msm_Node");
            Assert.Empty(Selected("msm_Node"));
            Assert.False(_host.Ui(() => MapToolSelectorBase.MapSelectionLayer.InternalFeatures.Contains("msm_Node")));
        }

        [Fact]
        public void EveryRunOfEqualActionsInOneTransactionReachesTheMap()
        {
            _host.Reopen();
            var nodes = _host.Ui(() => ActiveModel.NetNodeTotalCount);
            // Three nodes are selected so the result shows which deletes reached the map.
            SelectElsewhere("msm_Node", "Node_1", "Node_7", "Node_9");
            _host.Ui(() =>
            {
                var data = _host.Shell.DataTables;
                string muid = null;
                // Delete, insert, delete inside one transaction: the two deletes are equal actions
                // split by an insert, and both must reach the map, giving a net change of -2 + 1 =
                // -1 nodes.
                data.BeginTransaction();
                Table("msm_Node").DeleteByCommand("Node_1");
                Table("msm_Node").InsertByCommand(ref muid, new List<Point2D> { new Point2D(500700, 6200300) });
                Table("msm_Node").DeleteByCommand("Node_7");
                data.EndTransaction();
            });
            Assert.Equal(nodes - 1, _host.Ui(() => ActiveModel.NetNodeTotalCount));
            // Node_1 and Node_7 were deleted, so only Node_9 stays selected.
            Assert.Equal(new[] { "Node_9" }, Selected("msm_Node"));
        }

        [Fact]
        public void RenamesAndRefreshesMadeElsewhereKeepTheSelection()
        {
            _host.Reopen();
            SelectElsewhere("msm_Node", "Node_4", "Node_6");
            // Renaming through the MUID column must carry the selection along: Node_4 becomes
            // Node_40 in both the selection and the layer.
            _host.Ui(() => Table("msm_Node").SetValueByCommand("Node_4", "MUID", "Node_40"));
            Assert.Equal(new[] { "Node_40", "Node_6" }, Selected("msm_Node"));
            Assert.Contains("Node_40", LayerMuids("msm_Node"));
            var refresh = new List<DbActionResult> { new DbActionResult(DbAction.Refresh, "Node_6") };
            // A Refresh action sent on DbTableSynchronizing, with the data tables as sender, must
            // leave the selection of the refreshed row as it was.
            Fire("DbTableSynchronizing", _host.Shell.DataTables, new DbCmdEventArgs(new Dictionary<string, List<DbActionResult>> { { "msm_Node", refresh } }));
            Assert.Equal(new[] { "Node_40", "Node_6" }, Selected("msm_Node"));
        }

        /// <summary>
        /// A collection-system database layer entry keyed and titled by the layer name; show set to
        /// false hides the layer.
        /// </summary>
        private static ProjectSymbologyData Symbology(string layer, ISymbologyFeatureStyle style, bool show = true) =>
            new ProjectSymbologyData { LayerCatogary = LayerCatogary.CSDbLayer, NodeKeyName = layer, NodeTitle = layer, FeatureStyle = style, ShowSymbol = show };

        /// <summary>
        /// The entries are keyed by NodeKeyName, so two entries for the same layer would make
        /// ToDictionary throw.
        /// </summary>
        private void FireSymbology(string topic, params ProjectSymbologyData[] data) =>
            Fire(topic, this, new DataEventArgs<Dictionary<string, IProjectData>>(data.ToDictionary(d => d.NodeKeyName, d => (IProjectData)d)));

        /// <summary>
        /// The tests read a higher index in the map's overlay list as higher in the drawing order.
        /// </summary>
        private int OverlayIndex(string table) => _host.Ui(() => _host.Map.Overlays.IndexOf(ActiveModel.GetDbTableOverlay(table)));

        [Fact]
        public void SymbologyTopicsStyleHideAndOrderTheLayersAndTheLegend()
        {
            _host.Reopen();
            // The catchment legend entry exists at the start, so its loss below comes from hiding
            // the layer.
            Assert.True(_host.Ui(() => Presenter.AdornmentsManager.LegendLayer.LegendItems.Contains("CatchmentsLayer")));
            // NodesLayer styles the msm_Node layer and CatchmentsLayer, sent hidden, the
            // msm_Catchment overlay.
            FireSymbology("topic://Symbology/SymbologySettingModified", Symbology("NodesLayer", new SymbologyPointFeatureStyle { FillColor = Color.Red }),
                Symbology("CatchmentsLayer", new SymbologyPolygonFeatureStyle(), false));
            var nodeStyle = _host.Ui(() => (PointStyle)ActiveModel.GetDbTargetLayer("msm_Node").ZoomLevelSet.ZoomLevel01.CustomStyles[0]);
            // A red fill arrives as an opaque red brush on the first custom style of zoom level 1.
            Assert.Equal(GeoColor.FromArgb(255, 255, 0, 0), nodeStyle.SymbolSolidBrush.Color);
            Assert.False(_host.Ui(() => ActiveModel.GetDbTableOverlay("msm_Catchment").IsVisible));
            Assert.False(_host.Ui(() => Presenter.AdornmentsManager.LegendLayer.LegendItems.Contains("CatchmentsLayer")));

            Assert.True(OverlayIndex("msm_Node") > OverlayIndex("msm_Link"));
            // LinksLayer is listed first; afterwards the link overlay sits above the node overlay,
            // so the first entry of the order is the topmost layer.
            var order = new List<KeyValuePair<string, List<string>>> { new KeyValuePair<string, List<string>>("LinksLayer", null), new KeyValuePair<string, List<string>>("NodesLayer", null) };
            Fire("topic://SymbologyViewModule/SymbologyLayerOrderChangedEvent", this, new DataEventArgs<List<KeyValuePair<string, List<string>>>>(order));
            Assert.True(OverlayIndex("msm_Link") > OverlayIndex("msm_Node"));
            // Reopen again so the changed styles and order do not reach later tests.
            _host.Reopen();
        }

        [Theory]
        [InlineData("CatchmentsLayer", true)]
        [InlineData("LoadPointsLayer", true)]
        [InlineData("NodesLayer", false)]
        public void OnlyCatchmentAndLoadPointLayersHaveLegendEntries(string layer, bool entry)
        {
            // Each case sends one layer entry with a point style; only catchment and load point
            // layers gain a legend item from it.
            FireSymbology("topic://Symbology/SymbologySettingModified", Symbology(layer, new SymbologyPointFeatureStyle()));
            Assert.Equal(entry, _host.Ui(() => Presenter.AdornmentsManager.LegendLayer.LegendItems.Contains(layer)));
            _host.Reopen();
        }

        /// <summary>An image layer placed over the sample network.</summary>
        private class ImageSymbology : ProjectSymbologyData, IImageLayerSymbology
        {
            /// <summary>
            /// No world file is used, so the image is placed by the fixed corners, a box from
            /// (500100, 6200100) to (500600, 6200400).
            /// </summary>
            public string FileName { get; set; }
            public bool UseWorldFile => false;
            public double LowerLeftX => 500100;
            public double LowerLeftY => 6200100;
            public double UpperRightX => 500600;
            public double UpperRightY => 6200400;
        }

        [Fact]
        public void ClosingTheProjectClearsTheCustomLayers()
        {
            _host.Reopen();
            // GetTempFileName creates an empty file; appending ".png" gives a second, new path
            // that the bitmap is saved to.
            var file = System.IO.Path.GetTempFileName() + ".png";
            using (var image = new Bitmap(8, 8))
                image.Save(file);
            // Both image entries point at the same file and differ only in name.
            ImageSymbology Image(string name) => new ImageSymbology { LayerCatogary = LayerCatogary.CSImageTile, NodeKeyName = name, FileName = file };
            FireSymbology("topic://Symbology/SymbologySettingModified", Image("Aerial"), Image("Scan"));
            // Each overlay is looked up by name in the custom overlays manager and must be on the
            // map before the project closes.
            var overlays = _host.Ui(() => new[] { "Aerial", "Scan" }.Select(n => Presenter.CustomOverlaysManager.GetTargetOverlay(n)).ToList());
            Assert.All(overlays, o => Assert.Contains(o, _host.Ui(() => _host.Map.Overlays.ToList())));
            // The shell's "Open database..." closes the project before it opens the other database.
            _host.Reopen();
            // After closing, no custom overlay remains and Aerial has left the display order.
            Assert.Empty(_host.Ui(() => Presenter.CustomOverlaysManager.CustomOverlays));
            Assert.DoesNotContain("Aerial", _host.Ui(() => ActiveModel.OverlaysDisplayOrder.ToList()));
            // The next project brings a custom layer of the same name.
            FireSymbology("topic://Symbology/SymbologySettingModified", Image("Aerial"));
            var drawn = _host.Ui(() => _host.Map.Overlays.ToList());
            Assert.Contains(_host.Ui(() => Presenter.CustomOverlaysManager.GetTargetOverlay("Aerial")), drawn);
            // The new Aerial is drawn, but the old Scan overlay object must not come back with it.
            Assert.DoesNotContain(overlays[1], drawn);
            // Closing twice in a row, with nothing left to clear, must not throw.
            Fire("topic://Shell/ProjectClosing", _host.Shell, EventArgs.Empty);
            Fire("topic://Shell/ProjectClosing", _host.Shell, EventArgs.Empty);
        }

        [Fact]
        public void TheWdLayerOrderFollowsTheSymbologyModule()
        {
            // The water distribution model is opened so its pipe and junction layers exist.
            _host.Reopen(MUModelOption.WaterDistribution);
            foreach (var top in new[] { "Pipe", "Junction" })
            {
                // The other of the two layers, so each pass swaps which one is on top.
                var bottom = top == "Pipe" ? "Junction" : "Pipe";
                // Names are built as "Wd" + name + "sLayer", for example WdPipesLayer, which the
                // map shows as the mw_Pipe overlay.
                var order = new List<KeyValuePair<string, List<string>>> { new KeyValuePair<string, List<string>>("Wd" + top + "sLayer", null), new KeyValuePair<string, List<string>>("Wd" + bottom + "sLayer", null) };
                Fire("topic://SymbologyViewModule/SymbologyLayerOrderChangedEvent", this, new DataEventArgs<List<KeyValuePair<string, List<string>>>>(order));
                // The top name is the failure message, telling which of the two orders broke.
                Assert.True(OverlayIndex("mw_" + top) > OverlayIndex("mw_" + bottom), top);
            }

            // Reopen with no model returns to the default model for the other tests.
            _host.Reopen();
        }

        /// <summary>An editor that asks the map for a node and takes the replies sent to it.</summary>
        public class Editor
        {
            public readonly List<string> Picked = new List<string>();

            /// <summary>
            /// The method is wired once the editor is added to the root work item's items.
            /// </summary>
            [EventSubscription("MapNodePickedup")]
            public void OnMapNodePickedup(object sender, EventArgs<string> e)
            {
                // Replies meant for other requesters are ignored, so only picks sent back to this
                // editor are recorded.
                if (sender == this)
                    Picked.Add(e.Data);
            }
        }

        /// <summary>
        /// Reads the map view's private bar manager by reflection; true only when every bar is
        /// visible. Pickup mode hides the bars and leaving it shows them again.
        /// </summary>
        private bool BarsVisible => _host.Ui(() =>
            ((DevExpress.XtraBars.BarManager)typeof(Views.MapView).GetField("mapBarManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(View)).Bars.Cast<DevExpress.XtraBars.Bar>().All(b => b.Visible));

        /// <summary>
        /// Calls the protected OnKeyDown of the map by reflection, as a key press would.
        /// </summary>
        private void Key(Keys key) => _host.Ui(() =>
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_host.Map, new object[] { new KeyEventArgs(key) }));

        [Fact]
        public void AnEditorPicksANodeOnTheMapAndEscOrARightClickLeaves()
        {
            _host.Reopen();
            var editor = new Editor();
            // Adding the editor to the root work item is what hooks up its subscription.
            _host.Ui(() => _host.Shell.RootWorkItem.Items.Add(editor));
            // The pickup request names the tables a pick may come from.
            var pickup = new EventArgs<IMUTable[]>(new[] { Table("msm_Node"), Table("msm_Link") });
            Fire("EditorPickupNode", editor, pickup);
            Assert.False(BarsVisible);
            // A left click at Node_3's position picks it, ends pickup and shows the bars.
            _host.MouseClick(500300, 6200350);
            Assert.Equal(new[] { "Node_3" }, editor.Picked);
            Assert.True(BarsVisible);

            Fire("EditorPickupNode", editor, pickup);
            // Escape leaves pickup mode without a pick.
            Key(Keys.Escape);
            Assert.True(BarsVisible);
            Fire("EditorPickupNode", editor, pickup);
            _host.MouseClick(500300, 6200350, MouseButtons.Right);
            Assert.True(BarsVisible);
            // After a right click has left pickup mode, a left click picks nothing, so Picked
            // still holds one entry.
            _host.MouseClick(500300, 6200350);
            Assert.Equal(new[] { "Node_3" }, editor.Picked);
            // Switching back to Pan Map leaves the default tool for later tests.
            _host.Click("Pan Map");
        }

        private class Item : IValidationItem
        {
            public string MUID { get; set; }
            public double Chainage { get; set; }
            public ValidationItemType Type { get; set; }
            public string LocationTable { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Clicks a context menu item by caption; Single throws if it is missing or doubled.
        /// </summary>
        private void ClickMenu(string caption) => _host.Ui(() => _host.Map.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == caption).PerformClick());

        /// <summary>Checks or unchecks the map's context menu item "Show validation items on map" as the user does.</summary>
        private void ShowValidation(bool show)
        {
            // The menu item toggles, so it is clicked only when the current state differs from the
            // one wanted.
            if (_host.Ui(() => ((IMapView)View).ShowValidation) != show)
                ClickMenu("Show validation items on map");
        }

        /// <summary>
        /// Reads a private layer field of MapViewValidation by its name and returns the layer's
        /// features.
        /// </summary>
        private GeoCollection<Feature> Markers(string layer) => _host.Ui(() =>
            ((InMemoryFeatureLayer)typeof(MapViewValidation).GetField(layer, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Presenter.MapViewValidation)).InternalFeatures);

        [Fact]
        public void EngineValidationItemsShowOnTheMapWhileValidationIsShown()
        {
            _host.Reopen();
            var items = new List<IValidationItem>
            {
                new Item { MUID = "Node_3", LocationTable = "msm_Node", Type = ValidationItemType.Error, Text = "Node too deep" },
                new Item { MUID = "Link_1", LocationTable = "msm_Link", Type = ValidationItemType.Warning, Text = "Link too steep" },
                new Item { MUID = "Basin_9", LocationTable = "msm_Basin", Type = ValidationItemType.Error, Text = "Not on the map" },
            };
            ShowValidation(true);
            Fire("topic://SimulationModule/ShowEngineValidation", this, new EventArgs<List<IValidationItem>>(items));
            // The one error marker is Node_3's, at (500300, 6200350); the warning for Link_1 gives
            // the single warning marker.
            var error = Assert.Single(Markers("_validationErrorsLayer"));
            Assert.Equal(new[] { 500300d, 6200350d }, new[] { ((PointShape)error.GetShape()).X, ((PointShape)error.GetShape()).Y });
            Assert.Single(Markers("_validationWarningsLayer"));
            ShowValidation(false);
            // Hiding validation clears the markers, and a later event while hidden adds none.
            Assert.Empty(Markers("_validationErrorsLayer"));
            Fire("topic://SimulationModule/ShowEngineValidation", this, new EventArgs<List<IValidationItem>>(items));
            Assert.Empty(Markers("_validationErrorsLayer"));
        }

        [Fact]
        public void DatabaseValidationShowsAndUpdatesMarkersOfInvalidRows()
        {
            _host.Reopen();
            ShowValidation(true);
            // A from-node id that matches no node makes Link_4 invalid.
            _host.Ui(() => Table("msm_Link").SetValueByCommand("Link_4", "_FromNodeID", "Nowhere"));
            ClickMenu("Run database validation");
            // Marker ids join table and MUID with nothing between them, so msm_Link and Link_4
            // give msm_LinkLink_4.
            Assert.True(_host.WaitUntil(() => Markers("_dataTableValidationErrorsLayer").Contains("msm_LinkLink_4")));
            // true clears Link_4's marker and false adds one for Link_5, as the next check shows.
            var update = new List<TableValidationInfo> { new TableValidationInfo(Table("msm_Link"), new Dictionary<string, bool> { { "Link_4", true }, { "Link_5", false } }) };
            Fire("DataTablesValidationUpdated", _host.Shell.DataTables, new EventArgs<List<TableValidationInfo>>(update));
            // The ErrorMark column joins table and MUID with a semicolon.
            Assert.Equal(new[] { "msm_Link;Link_5" }, Markers("_dataTableValidationErrorsLayer").Select(f => f.ColumnValues["ErrorMark"]).ToArray());
            ShowValidation(false);
        }

        [Fact]
        public void TheTwoDOverlandSettingAddsOrDropsTheFloodingOverlays()
        {
            _host.Reopen();
            // The modules settings are read from the setup data accessor and changed in place
            // before each notification.
            var modules = (ProjectSimulationModule)_host.Ui(() => _host.Shell.RootWorkItem.Services.Get<ISetupDataAccessor>().GetBackNodeData("Modules"));
            Assert.True(_host.Ui(() => _host.Map.Overlays.Contains("GridBoundary2DOverlay")));
            modules.Enable2DOverland = false;
            // A change to another property leaves the overlay even though the flag is now false;
            // only an Enable2DOverland change is acted on.
            Fire("topic://Navigator/M1DSettingsUpdateEvent", modules, new PropertyChangedEventArgs("Other"));
            Assert.True(_host.Ui(() => _host.Map.Overlays.Contains("GridBoundary2DOverlay")));
            Fire("topic://Navigator/M1DSettingsUpdateEvent", modules, new PropertyChangedEventArgs("Enable2DOverland"));
            Assert.False(_host.Ui(() => _host.Map.Overlays.Contains("GridBoundary2DOverlay")));
            modules.Enable2DOverland = true;
            Fire("topic://Navigator/M1DSettingsUpdateEvent", modules, new PropertyChangedEventArgs("Enable2DOverland"));
            Assert.True(_host.Ui(() => _host.Map.Overlays.Contains("GridBoundary2DOverlay")));
        }

        [Fact]
        public void AFloodingEditorSelectsABoundaryOnTheMap()
        {
            // A weir boundary is added before Reopen so the reopened map loads it.
            var boundaries = _host.Shell.Flooding.M21Container.Boundaries;
            var weir = _host.Ui(() => boundaries.CreateItemObj("Weir_2D"));
            weir.BndType = Boundary2DType.Weir;
            _host.Ui(() => boundaries.AddBoundary(weir));
            _host.Reopen();
            var selected = _host.Ui(() => Presenter.CsMapManager.FloodingMapManager.Boundary2DSelectionLayer.InternalFeatures);
            // Selection follows the boundary object in the first entry; Weir_2D is selected
            // although the second entry is just "no id".
            Fire("InMemMapObjOperation", boundaries, new InMemObjectOpEventArgs(InMemObjOperation.SelectThis, new object[] { weir, "no id" }));
            Assert.Equal(new[] { "Weir_2D" }, _host.Ui(() => selected.Select(f => f.Id).ToArray()));
            // Sent with the view as sender, an empty request leaves the selection, so the map
            // ignores notifications it sent itself.
            Fire("InMemMapObjOperation", View, new InMemObjectOpEventArgs(InMemObjOperation.SelectThis, new object[0]));
            Assert.Single(selected);
            // From the boundary container, an empty request clears the selection.
            Fire("InMemMapObjOperation", boundaries, new InMemObjectOpEventArgs(InMemObjOperation.SelectThis, new object[0]));
            Assert.Empty(selected);
            // The weir is removed and the project reopened so later tests see the sample data
            // unchanged.
            _host.Ui(() => boundaries.RemoveBoundary("Weir_2D"));
            _host.Reopen();
        }
    }
}
