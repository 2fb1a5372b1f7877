/*
 * Drives the map view's selection tools through the shared host fixture the way a user would:
 * toolbar clicks, mouse clicks and drags at map coordinates, Ctrl key events, and dialog controls
 * found by name. Each test calls Reopen first, acts, and then reads the result from several
 * places: the static MapToolSelectorBase state, the last published DbViewOperationNotification,
 * the enabled state of toolbar items, or what the selection layer draws. Every read or write of UI
 * state goes through _host.Ui. Most tests end by clicking "Pan Map" or calling Reopen() without
 * arguments, which leaves the fixture with the pan tool active or that model open again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using Microsoft.Practices.CompositeUI.EventBroker;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>Selection.</summary>
    [Collection("Host")]
    public class SelectionTests
    {
        /// <summary>
        /// One fixture is shared by every test in the "Host" collection, and MapToolSelectorBase
        /// keeps its selection in static members, so state can outlive a single test; that is why
        /// each test begins with Reopen.
        /// </summary>
        private readonly HostFixture _host;

        public SelectionTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>Whether the selection layer, drawn as the map draws it, colours the map point.</summary>
        private bool Highlighted(double x, double y) => _host.Drawn(() => MapToolSelectorBase.MapSelectionLayer, x, y);

        /// <summary>
        /// Returns the selected muids of one table, sorted, and an empty array when the table has
        /// no entry in SelectionMuids. Sorting lets Assert.Equal compare in order. For example,
        /// Node_10 sorts before Node_6 because '1' comes before '6', which is why
        /// TopologicalSelection lists them that way.
        /// </summary>
        private string[] Selected(string table)
        {
            return _host.Ui(() => MapToolSelectorBase.SelectionMuids.TryGetValue(table, out var set) ? set.OrderBy(m => m).ToArray() : new string[0]);
        }

        /// <summary>The tables and muids of the last selection the map published.</summary>
        private Dictionary<string, List<string>> LastPublished()
        {
            // Enumerates Fired while holding its lock. Only DbViewOperationNotification entries
            // are cast, so the cast never meets another topic's payload. Last throws when no
            // SelectionChanged was published, so the caller must have caused a publication before
            // calling this.
            lock (_host.Events.Fired)
                return _host.Events.Fired.Where(p => p.Key == "DbViewOperationNotification").Select(p => (DbViewOpEventArgs)p.Value)
                    .Last(e => e.Operation == DbViewOperation.SelectionChanged).TableMuids;
        }

        /// <summary>Picks an entry of the ribbon's "Selection method" combo as the user does.</summary>
        private void Method(int index)
        {
            // Finds the combo by the fact that one of its items reads as the SelectionTypeNew
            // resource, then sets SelectedIndex. The index meanings are traced in
            // ClickSelectsInEachMethod.
            _host.Ui(() => HostFixture.Controls(_host.Shell).OfType<ComboBoxEdit>()
                .First(c => c.Properties.Items.Cast<object>().Any(i => i.ToString() == Properties.Resources.SelectionTypeNew)).SelectedIndex = index);
        }

        /// <summary>A click on the map with Ctrl held.</summary>
        private void CtrlClick(double x, double y)
        {
            // Raising OnKeyDown through reflection makes the map see Ctrl as held for the
            // following click. The matching OnKeyUp releases it, and
            // ReleasingCtrlGivesBackTheMethodOfTheCombo depends on that release.
            _host.Ui(() => Call(typeof(Control), _host.Map, "OnKeyDown", new KeyEventArgs(Keys.ControlKey)));
            _host.MouseClick(x, y);
            _host.Ui(() => Call(typeof(Control), _host.Map, "OnKeyUp", new KeyEventArgs(Keys.ControlKey)));
        }

        /// <summary>
        /// Sorted the same way as Selected, so the two can be compared or combined with Except
        /// directly.
        /// </summary>
        private string[] All(string table)
        {
            return _host.Ui(() => _host.Shell.DataTables[table].GetMUIDs().OrderBy(m => m).ToArray());
        }

        /// <summary>
        /// True only when every toolbar item with this caption is enabled. Because All over no
        /// items is true, a caption that matches no item counts as enabled.
        /// </summary>
        private bool Enabled(string caption)
        {
            return _host.Ui(() => HostFixture.Controls(_host.Shell).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>())
                .Where(i => i.Text == caption).All(i => i.Enabled));
        }

        /// <summary>
        /// Searches all descendants that HostFixture.Controls yields. First throws when no control
        /// has the name, and the cast throws when the control is of another type.
        /// </summary>
        private static T Part<T>(Control parent, string name) where T : Control
        {
            return (T)HostFixture.Controls(parent).First(c => c.Name == name);
        }

        /// <summary>Calls a protected On... method, as the control does on user input.</summary>
        private static void Call(Type type, object target, string method, object args)
        {
            // Looks up the method on the given type by the exact runtime type of args, so the args
            // must match the parameter type exactly. Invoke still dispatches to the target's
            // override. When no overload matches, GetMethod returns null and the call fails.
            type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null).Invoke(target, new[] { args });
        }

        [Fact]
        public void ClickSelectsInEachMethod()
        {
            _host.Reopen();
            _host.Click("Select by click");
            // Index 0 replaces: this click selects Node_1 and the next click replaces it with
            // Node_2.
            _host.MouseClick(500100, 6200400);
            Assert.Equal(new[] { "Node_1" }, Selected("msm_Node"));
            _host.MouseClick(500200, 6200380);
            Assert.Equal(new[] { "Node_2" }, Selected("msm_Node"));
            // With index 1 the click on Node_3 adds it to Node_2.
            Method(1);
            _host.MouseClick(500300, 6200350);
            Assert.Equal(new[] { "Node_2", "Node_3" }, Selected("msm_Node"));
            // With index 2 a second click on Node_3 removes it again.
            Method(2);
            _host.MouseClick(500300, 6200350);
            Assert.Equal(new[] { "Node_2" }, Selected("msm_Node"));
            // With index 3 a click on the only selected node, Node_2, leaves it selected.
            Method(3);
            _host.MouseClick(500200, 6200380);
            Assert.Equal(new[] { "Node_2" }, Selected("msm_Node"));
            Method(0);
            // Back on index 0, holding Ctrl adds Node_1 instead of replacing the selection.
            CtrlClick(500100, 6200400);
            Assert.Equal(new[] { "Node_1", "Node_2" }, Selected("msm_Node"));
            _host.Click("Pan Map");
        }

        [Fact]
        public void RectangleAndPolygonSelect()
        {
            _host.Reopen();
            _host.Click("Select by Rectangle");
            // A box of 20 by 20 map units around Node_1 catches Node_1 and also Link_1, which is
            // drawn in the layer of another table.
            _host.MouseDrag(500090, 6200390, 500110, 6200410);
            Assert.Equal(new[] { "Node_1" }, Selected("msm_Node"));
            Assert.Equal(new[] { "Link_1" }, Selected("msm_Link"));
            // 500150 lies between Node_1 and Node_2 on Link_1, so it is drawn as selected. 500250
            // is on no selected feature.
            Assert.True(Highlighted(500150, 6200390));
            Assert.False(Highlighted(500250, 6200378));
            // A drag over an empty area under index 0 leaves the previous selection in place.
            _host.MouseDrag(500700, 6200500, 500800, 6200600);
            Assert.Equal(new[] { "Node_1" }, Selected("msm_Node"));
            Method(1);
            // The previous Method(1) carries over to the polygon tool, so the polygon's hit is
            // added to the selection.
            _host.Click("Select by Polygon");
            _host.MouseClick(500290, 6200340);
            _host.MouseClick(500310, 6200340);
            // Two clicks and a double click give a triangle around 500300,6200350. The double
            // click closes it, and only Node_3 falls inside it.
            _host.MouseDoubleClick(500300, 6200360);
            Assert.Equal(new[] { "Node_1", "Node_3" }, Selected("msm_Node"));
            Assert.Equal(new[] { "Node_1", "Node_3" }, LastPublished()["msm_Node"].OrderBy(m => m));
            Method(0);
            _host.Click("Pan Map");
        }

        [Fact]
        public void ReleasingCtrlGivesBackTheMethodOfTheCombo()
        {
            _host.Reopen();
            _host.Click("Select by click");
            _host.MouseClick(500100, 6200400);
            Method(1);
            // Ctrl adds Node_2. After Ctrl is released, the combo's index 1 adds again, so the
            // plain click on Node_3 also joins and the selection grows to three nodes.
            CtrlClick(500200, 6200380);
            _host.MouseClick(500300, 6200350);
            Assert.Equal(new[] { "Node_1", "Node_2", "Node_3" }, Selected("msm_Node"));
            Method(0);
            _host.Click("Pan Map");
        }

        [Fact]
        public void ClearSelectionEmptiesEveryTable()
        {
            _host.Reopen();
            _host.Click("Select by Rectangle");
            _host.MouseDrag(500090, 6200390, 500110, 6200410);
            _host.Click("Clear selection");
            Assert.Empty(_host.Ui(() => MapToolSelectorBase.SelectionMuids));
            Assert.Empty(_host.Ui(() => MapToolSelectorBase.MapSelectionLayer.InternalFeatures));
            // After clearing, the published selection keeps a key for each table that had a
            // selection, each with an empty list.
            var published = LastPublished();
            Assert.Contains("msm_Node", published.Keys);
            Assert.Contains("msm_Link", published.Keys);
            Assert.All(published.Values, Assert.Empty);
            _host.Click("Pan Map");
        }

        [Fact]
        public void InvertSelection()
        {
            _host.Reopen();
            _host.Click("Select by click");
            _host.MouseClick(500100, 6200400);
            CtrlClick(500200, 6200380);
            // Only Node_1 and Node_2 are selected, so inversion fills the node table with the
            // other nodes while the link table stays empty.
            _host.Click("Invert selection");
            Assert.Equal(All("msm_Node").Except(new[] { "Node_1", "Node_2" }), Selected("msm_Node"));
            Assert.Empty(Selected("msm_Link"));
            _host.Click("Clear selection");
            // With nothing selected, inversion selects every element of the tables checked here,
            // links and catchments.
            _host.Click("Invert selection");
            Assert.Equal(All("msm_Link"), Selected("msm_Link"));
            Assert.Equal(All("msm_Catchment"), LastPublished()["msm_Catchment"].OrderBy(m => m));
        }

        [Fact]
        public void SelectAllSelectsEveryMapTable()
        {
            _host.Reopen();
            _host.Click("Select All");
            // Each of these tables must be both selected in full and published in full.
            foreach (var table in new[] { "msm_Node", "msm_Link", "msm_Catchment", "msm_LoadPoint", "m_Station" })
            {
                Assert.Equal(All(table), Selected(table));
                Assert.Equal(All(table), LastPublished()[table].OrderBy(m => m));
            }
        }

        [Fact]
        public void SelectByAttributeAppliesTheQueryInEachMethod()
        {
            _host.Reopen();
            _host.Click("Select by Attributes");
            // Single fails unless exactly one such dialog is open.
            var dialog = _host.Ui(() => Application.OpenForms.OfType<SelectByAttributeDialog>().Single());
            var query = _host.Ui(() => Part<TextBox>(dialog, "queryTextBox"));
            // Sets the dialog's own method combo and query text, then applies, all in one UI call.
            void Apply(int method, string text)
            {
                _host.Ui(() =>
                {
                    Part<ComboBox>(dialog, "methodComboBox").SelectedIndex = method;
                    query.Text = text;
                    Part<Button>(dialog, "applyButton").PerformClick();
                });
            }

            _host.Ui(() =>
            {
                var layers = Part<ComboBox>(dialog, "layerComboBox");
                // The layer combo lists the keys of MapLayerNameToDbTableName in their order.
                Assert.Equal(ActiveModel.MapLayerNameToDbTableName.Keys, layers.Items.Cast<string>());
                layers.SelectedItem = "NodesLayer";
                var fields = Part<ListBox>(dialog, "fieldListBox");
                Assert.Contains("GroundLevel", fields.Items.Cast<string>());
                fields.SelectedItem = "TypeNo";
                Part<Button>(dialog, "uniqueValuesButton").PerformClick();
                var values = Part<ListBox>(dialog, "uniqueValuesListBox");
                Assert.Equal(new[] { "1 - Manhole", "2 - Basin", "3 - Outlet", "5 - Soakaway" }, values.Items.Cast<string>());
                // A double click on the field inserts TypeNo, the equal button inserts the
                // operator, and a double click on "2 - Basin" inserts only its code 2, which gives
                // "TypeNo = 2".
                Call(typeof(Control), fields, "OnDoubleClick", EventArgs.Empty);
                Part<Button>(dialog, "equalButton").PerformClick();
                values.SelectedIndex = 1;
                Call(typeof(Control), values, "OnDoubleClick", EventArgs.Empty);
                Assert.Equal("TypeNo = 2", query.Text);
                Part<Button>(dialog, "applyButton").PerformClick();
            });
            Assert.Equal(new[] { "Node_4" }, Selected("msm_Node"));
            // Index 1 adds the TypeNo = 1 nodes to Node_4.
            Apply(1, "TypeNo = 1");
            Assert.Equal(new[] { "Node_1", "Node_2", "Node_3", "Node_4", "Node_5", "Node_7", "Node_8", "Node_9" }, Selected("msm_Node"));
            // Index 2 with GroundLevel > 11.5 narrows the eight nodes to Node_1, Node_2 and
            // Node_7.
            Apply(2, "GroundLevel > 11.5");
            Assert.Equal(new[] { "Node_1", "Node_2", "Node_7" }, Selected("msm_Node"));
            // Index 3 with MUID = 'Node_2' leaves Node_1 and Node_7, read here from the published
            // selection.
            Apply(3, "MUID = 'Node_2'");
            Assert.Equal(new[] { "Node_1", "Node_7" }, LastPublished()["msm_Node"].OrderBy(m => m));
            // A malformed query brings up exactly one dialog, which is closed, and the selection
            // stays as it was.
            Assert.Single(_host.Dialogs(f => f.Close(), () => Apply(0, "TypeNo = = 1")));
            Assert.Equal(new[] { "Node_1", "Node_7" }, Selected("msm_Node"));
            // On a German system decimals are still listed with a point, and such a value goes
            // into the query whole after a domain field is picked.
            _host.Ui(() =>
            {
                var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var fields = Part<ListBox>(dialog, "fieldListBox");
                fields.SelectedItem = "GroundLevel";
                Part<Button>(dialog, "uniqueValuesButton").PerformClick();
                // The culture is put back right after the value list is built, so later steps and
                // tests on this thread run under the culture they started with.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                var values = Part<ListBox>(dialog, "uniqueValuesListBox");
                fields.SelectedItem = "TypeNo";
                values.SelectedItem = "11.8";
                // The query is emptied first, so after trimming it holds only the inserted value.
                query.Text = string.Empty;
                Call(typeof(Control), values, "OnDoubleClick", EventArgs.Empty);
                Assert.Equal("11.8", query.Text.Trim());
            });
            _host.Ui(() => Part<Button>(dialog, "closeButton").PerformClick());
        }

        [Fact]
        public void SelectByAttributeWorksOnTheWaterNetwork()
        {
            _host.Reopen(MUModelOption.WaterDistribution);
            _host.Click("Select by Attributes");
            _host.Ui(() =>
            {
                var dialog = Application.OpenForms.OfType<SelectByAttributeDialog>().Single();
                // The layer is picked by the map layer name whose table is mw_Pipe, not by a fixed
                // caption.
                Part<ComboBox>(dialog, "layerComboBox").SelectedItem = ActiveModel.MapLayerNameToDbTableName.First(p => p.Value == "mw_Pipe").Key;
                Part<TextBox>(dialog, "queryTextBox").Text = "Diameter < 0.2";
                Part<Button>(dialog, "applyButton").PerformClick();
                dialog.Close();
            });
            Assert.Equal(new[] { "Pipe_8", "Pipe_9" }, Selected("mw_Pipe"));
            // Reopen without an argument after the water distribution model.
            _host.Reopen();
        }

        [Fact]
        public void SelectableLayersAndTheirMenus()
        {
            _host.Reopen();
            _host.Click("Show Map Layers");
            var form = _host.Ui(() => HostFixture.Controls(_host.Shell).OfType<SelectionLayersForm>().Single(f => f.Visible));
            var tree = _host.Ui(() => Part<TreeList>(form, "selectionTree"));
            // Maps a table to its tree row by looking up each node's Tag, a layer name, in
            // MapLayerNameToDbTableName. The result is -1 when no row matches.
            int Row(string table) => _host.Ui(() => tree.Nodes.Cast<TreeListNode>().ToList().FindIndex(n => ActiveModel.MapLayerNameToDbTableName[(string)n.Tag] == table));
            // Column 2 of a row holds that layer's count of selected elements.
            object Count(string table) => _host.Ui(() => tree.Nodes[Row(table)].GetValue(2));
            void Menu(string table, string item)
            {
                _host.Ui(() =>
                {
                    // Right-clicks 5 pixels inside column 0 of the table's row. It then reads the
                    // form's private contextMenuStrip, clicks the named item and closes the menu.
                    var cell = tree.GetCellDisplayRectangle(0, Row(table), false);
                    Call(typeof(Control), tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, cell.X + 5, cell.Y + 5, 0));
                    var menu = (ContextMenuStrip)typeof(SelectionLayersForm).GetField("contextMenuStrip", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                    menu.Items.Cast<ToolStripItem>().Single(i => i.Text == item).PerformClick();
                    menu.Close();
                });
            }

            // The tree has one row per map layer.
            Assert.Equal(ActiveModel.MapLayerNameToDbTableName.Count, _host.Ui(() => tree.Nodes.Count));
            _host.Ui(() => Part<Button>(form, "btnUnselectAll").PerformClick());
            // With no layer selectable, the rectangle tool is disabled.
            Assert.False(Enabled("Select by Rectangle"));
            _host.Ui(() =>
            {
                // Clicking the cell in column 1 of the link row makes links selectable again, and
                // only links.
                tree.CurrentCell = tree.Rows[Row("msm_Link")].Cells[1];
                Call(typeof(DataGridView), tree, "OnCellMouseClick", new DataGridViewCellMouseEventArgs(1, Row("msm_Link"), 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            });
            _host.Click("Select by Rectangle");
            _host.MouseDrag(500090, 6200390, 500110, 6200410);
            // The same drag as in RectangleAndPolygonSelect now selects Link_1 but not Node_1,
            // because the node layer is not selectable.
            Assert.Empty(Selected("msm_Node"));
            Assert.Equal(new[] { "Link_1" }, Selected("msm_Link"));
            Assert.Equal(1, Count("msm_Link"));
            // "Revert selection" inverts within the link table only.
            Menu("msm_Link", "Revert selection");
            Assert.Equal(All("msm_Link").Except(new[] { "Link_1" }), Selected("msm_Link"));
            Menu("msm_Node", "Select all");
            Assert.Equal(All("msm_Node"), Selected("msm_Node"));
            Assert.Equal(All("msm_Node").Length, Count("msm_Node"));
            Menu("msm_Link", "Clear selection");
            Assert.Empty(Selected("msm_Link"));
            Assert.Equal(0, Count("msm_Link"));
            // Makes every layer selectable again for later tests.
            _host.Ui(() => Part<Button>(form, "btnSelectAll").PerformClick());
            _host.Click("Pan Map");
        }

        [Fact]
        public void ExpandSelectionFromSelectedNodesAndLinks()
        {
            _host.Reopen();
            _host.Click("Select by click");
            _host.MouseClick(500100, 6200400);
            // Ctrl adds the element at 500220,6200240 to Node_1, and together they lead to the
            // catchments and load points below.
            CtrlClick(500220, 6200240);
            _host.Click("Select catchments connected to selected nodes/links");
            Assert.Equal(new[] { "Catchment_1", "Catchment_2" }, Selected("msm_Catchment"));
            Assert.Equal(new[] { "Catchment_1", "Catchment_2" }, LastPublished()["msm_Catchment"].OrderBy(m => m));
            _host.Click("Select load points connected to selected nodes/links");
            Assert.Equal(new[] { "LoadPoint_2" }, Selected("msm_LoadPoint"));
            // This step replaces the node selection with the end nodes of Link_4, so Node_1 is no
            // longer selected.
            _host.Click("Select nodes connected to selected links");
            Assert.Equal(new[] { "Node_7", "Node_8" }, Selected("msm_Node"));
            Assert.Equal(new[] { "Link_4" }, Selected("msm_Link"));
            _host.Click("Clear selection");
            // Clearing the recorded events first lets the count below see only what the next two
            // clicks publish. With an empty selection they publish nothing.
            _host.Events.Clear();
            _host.Click("Select catchments connected to selected nodes/links");
            _host.Click("Select nodes connected to selected links");
            Assert.Empty(_host.Ui(() => MapToolSelectorBase.SelectionMuids));
            Assert.Equal(0, _host.Events.Count("DbViewOperationNotification"));
        }

        [Fact]
        public void TopologicalSelection()
        {
            _host.Reopen();
            // Without its curb inlet, Node_1 hangs on Link_1 alone.
            _host.Ui(() => _host.Shell.DataTables["msm_CurbInlet"].DeleteByCommand("CurbInlet_1"));
            // Node_1 is the only node left with one connection.
            _host.Click("Select end nodes");
            Assert.Equal(new[] { "Node_1" }, Selected("msm_Node"));
            _host.Click("Select end pipes");
            Assert.Equal(new[] { "Link_1" }, Selected("msm_Link"));
            // Loops take every link but Link_1, every node but Node_1 and Node_10, and also
            // Pump_1.
            _host.Click("Select loops");
            Assert.Equal(All("msm_Link").Except(new[] { "Link_1" }), Selected("msm_Link"));
            Assert.Equal(All("msm_Node").Except(new[] { "Node_1", "Node_10" }), Selected("msm_Node"));
            Assert.Equal(new[] { "Pump_1" }, Selected("msm_Pump"));
            _host.Click("Select parallel pipes");
            Assert.Equal(new[] { "Link_7", "Link_8" }, Selected("msm_Link"));
            _host.Click("Select by click");
            _host.MouseClick(500100, 6200400);
            _host.Click("Select disconnected elements");
            // Starting from Node_1, the disconnected elements are Node_10 and Node_6, and the
            // published link list is empty.
            Assert.Equal(new[] { "Node_10", "Node_6" }, Selected("msm_Node"));
            Assert.Empty(LastPublished()["msm_Link"]);
            // A selected link without a start node takes only its end node into the connected part.
            _host.Ui(() => _host.Shell.DataTables["msm_Link"].SetValueByCommand("Link_1", "_FromNodeID", null));
            _host.Click("Clear selection");
            _host.Click("Select by click");
            // This point is on Link_1, so the selection starts from the link and not from a node.
            _host.MouseClick(500150, 6200390);
            _host.Click("Select disconnected elements");
            Assert.Equal(new[] { "Node_1", "Node_10", "Node_6" }, Selected("msm_Node"));
            _host.Click("Clear selection");
            // With nothing selected, the tool shows one dialog and selects nothing.
            Assert.Single(_host.Dialogs(f => f.Close(), () => _host.Click("Select disconnected elements")));
            Assert.Empty(_host.Ui(() => MapToolSelectorBase.SelectionMuids));
            _host.Click("Pan Map");
        }

        [Fact]
        public void SelectionColourRecoloursTheSelectionStyles()
        {
            _host.Reopen();
            var before = _host.Ui(() => MapToolSelectorBase.MapSelectionColour);
            // Cancel leaves MapSelectionColour unchanged.
            Assert.Single(_host.Dialogs(d => d.Controls.OfType<Button>().Single(b => b.Text == "Cancel").PerformClick(), () => _host.Click("Selection Colour")));
            Assert.Equal(before, _host.Ui(() => MapToolSelectorBase.MapSelectionColour));
            Assert.Single(_host.Dialogs(dialog =>
            {
                // The user clicks the first basic colour, then OK.
                var swatch = dialog.Controls.Cast<Control>().Single(c => c.GetType().Name == "BaseColorControl").Controls[0];
                // OnClick is found on the swatch's runtime type and invoked as a click would
                // invoke it.
                swatch.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(swatch, new object[] { EventArgs.Empty });
                dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            }, () => _host.Click("Selection Colour")));
            _host.Ui(() =>
            {
                var chosen = MapToolSelectorBase.MapSelectionColour;
                Assert.NotEqual(before, chosen);
                // The line, area and point styles of ZoomLevel01 must all take the chosen colour.
                var styles = MapToolSelectorBase.MapSelectionLayer.ZoomLevelSet.ZoomLevel01;
                Assert.Equal(chosen, styles.DefaultLineStyle.InnerPen.Color);
                Assert.Equal(chosen, styles.DefaultAreaStyle.FillSolidBrush.Color);
                Assert.Equal(chosen, styles.DefaultPointStyle.CustomPointStyles[0].SymbolSolidBrush.Color);
            });
        }

        [Fact]
        public void SelectionToolsFollowTheSelection()
        {
            _host.Reopen();
            var items = new[] { "Clear selection", "Zoom to Selection", "Pan to Selection", "Delete selection" };
            // The second argument names the failing caption in the assertion message.
            Assert.All(items, c => Assert.False(Enabled(c), c));
            _host.Click("Select by click");
            _host.MouseClick(500100, 6200400);
            Assert.All(items, c => Assert.True(Enabled(c), c));
            // A click that selects only Node_1 leaves the link tool disabled, while the rectangle
            // catches Link_1 and enables it.
            Assert.False(Enabled("Flip selected links"));
            _host.Click("Select by Rectangle");
            _host.MouseDrag(500090, 6200390, 500110, 6200410);
            Assert.True(Enabled("Flip selected links"));
            _host.Click("Clear selection");
            Assert.All(items, c => Assert.False(Enabled(c), c));
            // A selection made outside the map, as the host's editors publish it.
            _host.Ui(() => _host.Shell.RootWorkItem.EventTopics["DbViewOperationNotification"].Fire(_host.Shell,
                new DbViewOpEventArgs(DbViewOperation.SelectionChanged, new Dictionary<string, List<string>> { { "msm_Link", new List<string> { "Link_2" } } }), null, PublicationScope.Global));
            // A publication by another part of the shell enables the same items, and Flip enables
            // because the selection holds a link.
            Assert.All(items, c => Assert.True(Enabled(c), c));
            Assert.True(Enabled("Flip selected links"));
            _host.Click("Pan Map");
        }

        [Fact]
        public void SelectedWdFeaturesAreDrawnInTheSelectionLayer()
        {
            _host.Reopen(MUModelOption.WaterDistribution);
            _host.Click("Select All");
            var tables = _host.Ui(() => MapToolSelectorBase.SelectionMuids.Keys.ToList());
            // Every selected table must be one of these four.
            Assert.Superset(new HashSet<string> { "mw_Junction", "mw_Pipe", "mw_PumpStation", "mw_PumpStationConn" }, new HashSet<string>(tables));
            // Each selected table has a feature in the selection layer whose key is the table's
            // name.
            Assert.All(tables, t => Assert.True(_host.Ui(() => MapToolSelectorBase.MapSelectionLayer.InternalFeatures.Contains(t)), t));
            Assert.True(Highlighted(500400, 6200900));
            _host.Reopen();
        }

        [Fact]
        public void TheTopologicalToolsReadingCsTablesAreDisabledInWd()
        {
            // Unlike Enabled, this walks items through HostFixture.Items and needs an item that is
            // both available and enabled, so a missing caption counts as not offered.
            bool Offered(string caption) => _host.Ui(() => HostFixture.Controls(_host.Shell).OfType<ToolStrip>().SelectMany(t => HostFixture.Items(t.Items))
                .Any(i => i.Text == caption && i.Available && i.Enabled));
            var tools = new[] { "Select end nodes", "Select end pipes", "Select loops", "Select parallel pipes" };
            _host.Reopen(MUModelOption.WaterDistribution);
            Assert.All(tools, c => Assert.False(Offered(c), c));
            _host.Reopen();
            Assert.All(tools, c => Assert.True(Offered(c), c));
        }

        [Fact]
        public void TheSelectionToolsAreDisabledAfterDeleteSelection()
        {
            _host.Reopen();
            _host.Click("Select by click");
            _host.MouseClick(500100, 6200400);
            // Move selection is enabled while a node is selected.
            Assert.True(Enabled("Move selection"));
            _host.Click("Delete selection");
            Assert.All(new[] { "Zoom to Selection", "Pan to Selection", "Move selection", "Delete selection" }, c => Assert.False(Enabled(c), c));
            _host.Click("Pan Map");
        }

        [Fact]
        public void ZoomAndPanToSelection()
        {
            _host.Reopen();
            _host.Click("Select by click");
            _host.MouseClick(500100, 6200400);
            var full = _host.Ui(() => _host.Map.CurrentExtent);
            _host.Click("Zoom to Selection");
            var zoomed = _host.Ui(() => _host.Map.CurrentExtent);
            // The zoomed extent must be less than a tenth of the full width and centred on
            // Node_1's X to three decimal places.
            Assert.True(zoomed.Width < full.Width / 10);
            Assert.Equal(500100, zoomed.GetCenterPoint().X, 3);
            _host.Click("Full Extent");
            full = _host.Ui(() => _host.Map.CurrentExtent);
            _host.Click("Pan to Selection");
            var panned = _host.Ui(() => _host.Map.CurrentExtent);
            // Panning keeps the width and moves the centre to Node_1's Y.
            Assert.Equal(full.Width, panned.Width, 3);
            Assert.Equal(6200400, panned.GetCenterPoint().Y, 3);
            _host.Click("Pan Map");
        }
    }
}
