/*
 * Tests the map's navigation: tools on the shell's tool strips, simulated mouse drags, clicks and
 * key presses, and the quick lookup bar, checking the map extent and the topics published. The
 * class shares HostFixture with the other tests of the "Host" collection, so each test starts with
 * Reopen and most end by clicking Pan Map so the next one finds the default tool. Expected extents
 * are worked out from the drag distances in map units; HostFixture.Near compares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using LANNOLOR.Welrilio.CSEditors.Interface.Services;
using LANNOLOR.Welrilio.DbEditorCommon.Forms;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using Microsoft.Practices.CompositeUI.Utility;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>Navigation and lookup: the Navigate group, the view toolbar and the quick lookup bar.</summary>
    [Collection("Host")]
    public class NavigationTests
    {
        private readonly HostFixture _host;

        public NavigationTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// Built as a new rectangle from the corners, so a saved extent keeps its values when the
        /// map moves later.
        /// </summary>
        private RectangleShape Extent()
        {
            var e = _host.Map.CurrentExtent;
            return new RectangleShape(e.UpperLeftPoint.X, e.UpperLeftPoint.Y, e.LowerRightPoint.X, e.LowerRightPoint.Y);
        }

        /// <summary>
        /// Calls the map's protected key handler named by method, such as OnKeyDown or OnKeyUp,
        /// through reflection.
        /// </summary>
        private void Key(string method, Keys key)
        {
            _host.Ui(() => typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(_host.Map, new object[] { new KeyEventArgs(key) }));
        }

        private T Last<T>(string topic) where T : EventArgs
        {
            // The last payload for the topic is read while holding the list's lock; Last throws if
            // the topic never fired.
            lock (_host.Events.Fired)
                return (T)_host.Events.Fired.Last(p => p.Key == topic).Value;
        }

        private bool Enabled(string caption)
        {
            // Only top-level items count here, and an item must be both available and enabled.
            return _host.Ui(() => HostFixture.Controls(_host.Shell).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>())
                .Any(i => i.Text == caption && i.Available && i.Enabled));
        }

        private bool Checked(string caption)
        {
            // Only ToolStripButtons report a checked state.
            return _host.Ui(() => HostFixture.Controls(_host.Shell).OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripButton>()).Any(b => b.Text == caption && b.Checked));
        }

        /// <summary>The in-place editor of the bar edit item with the caption.</summary>
        private Control Editor(string caption)
        {
            // The bar edit item appears as a control whose first child is a label with the caption
            // and whose second child is the editor; First throws if none matches.
            return HostFixture.Controls(_host.Shell).First(c => c.Controls.Count > 1 && c.Controls[0] is Label && c.Controls[0].Text == caption).Controls[1];
        }

        [Fact]
        public void PanIsTheDefaultToolAndADragMovesTheMap()
        {
            _host.Reopen();
            Assert.True(Checked("Pan Map"));
            var before = Extent();
            // Dragging the map 100 right and 50 down moves the extent 100 left and 50 up, with the
            // width unchanged.
            _host.MouseDrag(500300, 6200300, 500400, 6200250);
            var after = Extent();
            HostFixture.Near(before.LowerLeftPoint.X - 100, after.LowerLeftPoint.X);
            HostFixture.Near(before.LowerLeftPoint.Y + 50, after.LowerLeftPoint.Y);
            HostFixture.Near(before.Width, after.Width);
            _host.MouseDown(500500, 6200350); // Mono raises a click before the release
            // A single click with the pan tool recentres the map at (500500, 6200350).
            _host.Mouse("OnMouseClick", 500500, 6200350, MouseButtons.Left, 1);
            _host.MouseUp(500500, 6200350);
            HostFixture.Near(500500, Extent().GetCenterPoint().X);
        }

        [Fact]
        public void ShiftDragPansInAnotherTool()
        {
            _host.Reopen();
            _host.Click("Zoom In");
            var before = Extent();
            // Holding Shift, with the Shift modifier set, makes the zoom tool pan for the drag.
            Key("OnKeyDown", Keys.ShiftKey | Keys.Shift);
            _host.MouseDrag(500300, 6200300, 500350, 6200300);
            Key("OnKeyUp", Keys.ShiftKey);
            var after = Extent();
            HostFixture.Near(before.Width, after.Width);
            // A 50-unit drag to the right moves the extent 50 left, with the width kept.
            HostFixture.Near(before.LowerLeftPoint.X - 50, after.LowerLeftPoint.X);
            _host.MouseDrag(500200, 6200200, 500400, 6200400);
            // The same tool zooms again once Shift is released.
            Assert.True(Extent().Width < after.Width / 2, "after Shift is released the tool zooms again");
            _host.Click("Pan Map");
        }

        [Fact]
        public void ZoomInDragsARubberBandAndZoomsToIt()
        {
            _host.Reopen();
            _host.Click("Zoom In");
            _host.MouseDrag(500200, 6200200, 500400, 6200400);
            var e = Extent();
            // Arguments are upper-left x, y then lower-right x, y, so this is the 200 by 200 box
            // dragged.
            Assert.True(e.Contains(new RectangleShape(500200, 6200400, 500400, 6200200)));
            // The map keeps its own proportions, so only one side fits the box and stays under
            // 201.
            Assert.True(Math.Min(e.Width, e.Height) < 201, "the box fills the map one way");
            _host.Click("Pan Map");
        }

        [Fact]
        public void ZoomOutThenPreviousAndNextView()
        {
            _host.Reopen();
            var first = Extent();
            // Out widens the extent by a factor of 1.3 around the same centre.
            _host.Click("Out");
            var second = Extent();
            HostFixture.Near(first.Width * 1.3, second.Width);
            HostFixture.Near(first.GetCenterPoint().X, second.GetCenterPoint().X);
            _host.Click("Prev. View");
            HostFixture.Near(first.Width, Extent().Width);
            _host.Click("Next View");
            HostFixture.Near(second.Width, Extent().Width);
            // A second Next View at the end of the history leaves the extent as it is.
            _host.Click("Next View");
            HostFixture.Near(second.Width, Extent().Width);
        }

        [Fact]
        public void PreviousViewsAreViewsTheMapHasShown()
        {
            // Formats an extent, or null, as its corners for the assertion messages.
            string Box(RectangleShape e) => e == null ? null : string.Join(" ", e.UpperLeftPoint.X, e.UpperLeftPoint.Y, e.LowerRightPoint.X, e.LowerRightPoint.Y);
            _host.Reopen();
            // Back through the whole history, to the first view the map showed; a step back can
            // land on the view already shown, so the steps go on past it.
            _host.Ui(() =>
            {
                for (var i = 0; i < 10000; i++)
                    _host.Map.ZoomToPreviousExtent();
            });
            var first = Extent();
            // The earliest view must be a real extent near the network, wider than 10 units and
            // centred east of 400000.
            Assert.True(first.Width > 10 && first.GetCenterPoint().X > 400000, Box(first));
            _host.Click("Prev. View");
            // Prev. View at the start of the history leaves the extent unchanged.
            Assert.Equal(Box(first), Box(Extent()));
            _host.Click("Full Extent");
        }

        [Fact]
        public void FullExtentShowsTheWholeNetwork()
        {
            _host.Reopen();
            _host.Click("Zoom In");
            // A small zoom box first, so Full Extent has to widen the map again.
            _host.MouseDrag(500200, 6200200, 500250, 6200250);
            _host.Click("Pan Map");
            _host.Click("Full Extent");
            var e = Extent();
            foreach (var table in new[] { "msm_Node", "msm_Catchment", "m_Station" })
            {
                // The data source gives each table's bounding box as well-known data, turned into
                // a rectangle here.
                var box = _host.Ui(() => BaseShape.CreateShapeFromWellKnownData(_host.Shell.DataSource.GetBoundingBox(table)).GetBoundingBox());
                Assert.True(e.Contains(box), table);
            }
        }
        [Fact]
        public void ZoomAndPanToTheSelection()
        {
            _host.Reopen();
            // The tool stays disabled until something is selected.
            Assert.False(Enabled("Zoom to Selection"));
            _host.Click("Select by click");
            // The click selects the link from (500300, 6200350) to (500400, 6200300).
            _host.MouseClick(500350, 6200325);
            _host.Click("Pan Map");
            Assert.True(Enabled("Zoom to Selection"));
            _host.Click("Zoom to Selection");
            var e = Extent();
            Assert.True(e.Contains(new RectangleShape(500300, 6200350, 500400, 6200300)));
            Assert.True(e.Width < 200, "the map zooms in to the selected link");
            // Panning 200 units away before Pan to Selection recentres on the link at x 500350,
            // keeping the zoomed width.
            _host.MouseDrag(500300, 6200300, 500500, 6200300);
            _host.Click("Pan to Selection");
            HostFixture.Near(500350, Extent().GetCenterPoint().X);
            HostFixture.Near(e.Width, Extent().Width);
        }

        [Fact]
        public void GotoOpensTheRecordEditorOfTheClickedFeature()
        {
            _host.Reopen();
            _host.Events.Clear();
            _host.Click("Goto");
            // A click on empty map publishes nothing.
            _host.MouseClick(500900, 6200900);
            Assert.Equal(0, _host.Events.Count("topic://MouseModule/CsEditorViewsActive"));
            _host.MouseClick(500300, 6200350);
            var data = Last<DataEventArgs<List<string>>>("topic://MouseModule/CsEditorViewsActive").Data;
            // Only the first word of the first entry is compared, the table name; then come the
            // MUID, the topic to return to and the view name.
            Assert.Equal(new[] { "msm_Node", "Node_3", "topic://MapViewModule/MapViewActive", "MapView" }, data.Select((d, i) => i == 0 ? d.Split(' ')[0] : d));
            _host.Click("Pan Map");
        }

        [Fact]
        public void IdentifyAddsTheClickedFeatureToTheDataViews()
        {
            _host.Reopen();
            _host.Events.Clear();
            _host.Click("Identify");
            // The click lands on Link_6, which is added to the data views with the Add operation.
            _host.MouseClick(500475, 6200200);
            var e = Last<DbViewOpEventArgs>("DbViewOperationNotification");
            Assert.Equal(DbViewOperation.Add, e.Operation);
            Assert.Equal(new[] { "Link_6" }, e.TableMuids["msm_Link"]);
            _host.Click("Pan Map");
        }

        /// <summary>Picks the search layer (unless null) and double-clicks the ID in the lookup's list.</summary>
        private void Lookup(string layer, string id)
        {
            _host.Ui(() =>
            {
                // A null layer keeps whatever search layer is already chosen.
                if (layer != null)
                {
                    var layers = (ComboBoxEdit)Editor("Search layers");
                    // The layer is chosen by its display text; FindIndex gives -1 if it is not
                    // listed.
                    layers.SelectedIndex = layers.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == layer);
                }
                var lookup = (PopupContainerEdit)Editor("Lookup");
                // The popup opens through the editor's single button.
                lookup.Controls.OfType<Button>().Single().PerformClick();
                var list = lookup.Properties.PopupControl.Controls.OfType<IDSelectionGrid>().Single().Controls.OfType<ListBox>().Single();
                list.SelectedItem = id;
                // OnDoubleClick is protected, so it is invoked by reflection on the ID list.
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
            });
        }

        private object LookupValue() => _host.Ui(() => ((PopupContainerEdit)Editor("Lookup")).EditValue);

        [Fact]
        public void QuickLookupZoomsToTheFeatureFoundInTheSearchLayer()
        {
            _host.Reopen();
            var before = Extent();
            Lookup("Catchments", "Catchment_2");
            Assert.Equal("Catchment_2", LookupValue());
            var e = Extent();
            // The extent must hold Catchment_2's box and be less than half as wide as before.
            Assert.True(e.Contains(new RectangleShape(500120, 6200360, 500260, 6200270)));
            Assert.True(e.Width < before.Width / 2);
        }

        [Fact]
        public void LookupDoesNothingBeforeALayerIsChosenAndClearsWhenAnotherIsChosen()
        {
            _host.Reopen();
            var before = Extent();
            // With no search layer chosen the lookup takes no value and the extent stays.
            Lookup(null, "Catchment_2");
            Assert.Null(LookupValue());
            HostFixture.Near(before.Width, Extent().Width);
            Lookup("Nodes", "Node_10");
            Assert.Equal("Node_10", LookupValue());
            HostFixture.Near(500150, Extent().GetCenterPoint().X);
            HostFixture.Near(6200100, Extent().GetCenterPoint().Y);
            // A point has no size to zoom to, so the map must stop at a scale above the minimum.
            Assert.True(_host.Ui(() => _host.Map.CurrentScale) > _host.Ui(() => _host.Map.MinimumScale), "a point is shown at the smallest scale allowed, not at none");
            _host.Ui(() =>
            {
                var layers = (ComboBoxEdit)Editor("Search layers");
                // Choosing another search layer clears the value found before.
                layers.SelectedIndex = layers.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == "Links");
            });
            Assert.Null(LookupValue());
        }

        [Theory]
        [InlineData("")]
        [InlineData(null)]
        public void GotoPublishesNothingForATableWithoutEditorView(string view)
        {
            _host.Reopen();
            var editors = (CsEditorAccessor)_host.Ui(() => _host.Shell.RootWorkItem.Services.Get<ICsEditorAccessor>());
            // An empty list and a single empty name both count as no editor view; the entry is
            // removed again before asserting so a failure does not leave it set.
            editors.Views["msm_Node"] = view == null ? new string[0] : new[] { view };
            _host.Events.Clear();
            _host.Click("Goto");
            _host.MouseClick(500300, 6200350);
            editors.Views.Remove("msm_Node");
            Assert.Equal(0, _host.Events.Count("topic://MouseModule/CsEditorViewsActive"));
            _host.Click("Pan Map");
        }

        [Fact]
        public void ClickingTheActiveToolSwitchesItOff()
        {
            _host.Reopen();
            _host.Click("Zoom In");
            // A second click on the active tool unchecks it; with no tool the drag below pans by
            // 200 instead of zooming.
            _host.Click("Zoom In");
            Assert.False(Checked("Zoom In"));
            var before = Extent();
            _host.MouseDrag(500200, 6200200, 500400, 6200400);
            HostFixture.Near(before.Width, Extent().Width);
            HostFixture.Near(before.LowerLeftPoint.X - 200, Extent().LowerLeftPoint.X);
        }

        [Fact]
        public void ShiftDoesNotPanWhileCtrlIsHeld()
        {
            _host.Reopen();
            _host.Click("Zoom In");
            var before = Extent();
            // Ctrl is held before Shift, and while it is held Shift does not turn the drag into a
            // pan, so the drag still zooms to the box.
            Key("OnKeyDown", Keys.ControlKey | Keys.Control);
            Key("OnKeyDown", Keys.ShiftKey | Keys.Shift | Keys.Control);
            _host.MouseDrag(500200, 6200200, 500400, 6200400);
            Key("OnKeyUp", Keys.ShiftKey | Keys.Control);
            Key("OnKeyUp", Keys.ControlKey);
            Assert.True(Extent().Width < before.Width / 2, "the drag zooms to the box");
            _host.Click("Pan Map");
        }
    }
}
