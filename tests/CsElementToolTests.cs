/*
 * Drives the map view's CS element editing tools end to end through the shared host fixture. Each
 * test picks an edit layer or selects features, clicks ribbon items and map points as a user
 * would, then reads back field values, geometries, map layer features and the recorded
 * synchronizing events. Every access to the shell, tables and controls goes through the fixture's
 * Ui call. Tests that count events call Reopen first, because it clears the log that Synchronized
 * reads. Many tests end by clicking Pan Map so the next test does not start with an editing tool
 * active.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using LANNOLOR.Welrilio.SharedComponents;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>Changing, moving, deleting, flipping, merging and connecting CS elements; snapping.</summary>
    [Collection("Host")]
    public class CsElementToolTests
    {
        /// <summary>
        /// xUnit shares one fixture across the "Host" collection, so the open database, selection
        /// and active tool carry over between tests unless a test reopens or resets them.
        /// </summary>
        private readonly HostFixture _host;

        public CsElementToolTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>A fresh sample database, with no events recorded yet.</summary>
        private void Reopen(MUModelOption model = MUModelOption.CSharp)
        {
            _host.Reopen(model);
            // Clearing after the reopen keeps the reopen's own events out of later event counts.
            _host.Events.Clear();
        }

        private IMUTable Table(string table)
        {
            return _host.Shell.DataTables[table];
        }

        private object Value(string table, string muid, string field)
        {
            // Builds a MUID filter, asks for the one requested field, then indexes the result by
            // the MUID and takes element 0, which is that field's value.
            return _host.Ui(() => Table(table).GetMuidAndFieldsWhereOrder(new List<string> { field }, "MUID = '" + muid + "'", null, false)[muid][0]);
        }

        private NetTopologySuite.Geometries.Coordinate[] Shape(string table, string muid)
        {
            // Only works for geometry tables, because of the cast to IMUGeomTable.
            return _host.Ui(() => ((IMUGeomTable)Table(table)).GetGeometry(muid).Coordinates);
        }

        private string[] LayerMuids(string table)
        {
            // Reads the map's target layer rather than the table, so assertions show whether the
            // map copy followed the database change; only ids are needed, hence NoColumns.
            return _host.Ui(() => ActiveModel.GetDbTargetLayer(table).FeatureSource.GetAllFeatures(ReturningColumnsType.NoColumns).Select(f => f.Id).ToArray());
        }

        /// <summary>The "DbTableSynchronizing" events since the last reopen: the tables each reported.</summary>
        private List<string[]> Synchronized()
        {
            // Holds the lock on Fired while the query enumerates it; ToList runs inside the lock,
            // so the caller gets a snapshot with one array of table names per event, in firing
            // order.
            lock (_host.Events.Fired)
                return _host.Events.Fired.Where(p => p.Key == "DbTableSynchronizing").Select(p => ((DbCmdEventArgs)p.Value).TableActionMuids.Keys.ToArray()).ToList();
        }

        /// <summary>Whether the ribbon or bar item with the caption is shown, and enabled.</summary>
        private bool[] Item(string caption)
        {
            return _host.Ui(() =>
            {
                var items = HostFixture.Controls(_host.Shell).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Where(i => i.Text == caption).ToList();
                // Index 0 means shown and index 1 means shown and enabled on the same item; with
                // no item of that caption both are false.
                return new[] { items.Any(i => i.Available), items.Any(i => i.Available && i.Enabled) };
            });
        }

        /// <summary>Picks the layer in the "Layer to edit" combo, as the user does.</summary>
        private void EditLayer(string layerId)
        {
            _host.Ui(() =>
            {
                // Finds the combo by its contents: the first ComboBoxEdit whose items include one
                // with that layer id.
                var combo = HostFixture.Controls(_host.Shell).OfType<ComboBoxEdit>().First(c => c.Properties.Items.OfType<MapToolManager.MyComboBoxItem>().Any(i => (string)i.Id == layerId));
                combo.SelectedItem = combo.Properties.Items.OfType<MapToolManager.MyComboBoxItem>().First(i => (string)i.Id == layerId);
            });
        }

        private void Select(string table, params string[] muids)
        {
            // Selections in different tables add up: the move test selects a node, a link and a
            // catchment with three calls and all three move.
            _host.Ui(() => MapToolSelectorBase.ShowSelection(table, muids.ToList()));
        }

        /// <summary>Presses and releases a key on the map.</summary>
        private void Key(Keys key)
        {
            _host.Ui(() =>
            {
                // OnKeyDown and OnKeyUp are protected members of Control, so reflection calls them
                // directly on the map control without needing keyboard focus.
                foreach (var method in new[] { "OnKeyDown", "OnKeyUp" })
                    typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_host.Map, new object[] { new KeyEventArgs(key) });
            });
        }

        /// <summary>The change-type tool's context menu.</summary>
        private ContextMenuStrip TypeMenu()
        {
            // The menu is a private field of the tool instance registered under ChangeElementType,
            // so it is read by reflection from the active model's tool collection.
            return _host.Ui(() => (ContextMenuStrip)typeof(MapToolChangeElementType).GetField("ChangeElementTypeContextMenu", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(ActiveModel.MapPresenter.MapToolManager.ToolsCollection[MapToolType.ChangeElementType]));
        }

        private void ChooseType(string caption)
        {
            var menu = TypeMenu();
            _host.Ui(() =>
            {
                menu.Items.Cast<ToolStripItem>().First(i => i.Text == caption).PerformClick();
                // Closed explicitly after the click so the menu is not left open for later steps.
                menu.Close();
            });
        }

        [Fact]
        public void ChangeTypeSetsANodeTypeAndMovesALinkIntoThePumpTable()
        {
            Reopen();
            EditLayer("NodesLayer");
            _host.Click("Change type");
            _host.MouseClick(500400, 6200300);
            // A right-click on an empty spot must not open the type menu.
            _host.MouseClick(500900, 6200900, MouseButtons.Right);
            Assert.False(_host.Ui(() => TypeMenu().Visible));
            // Right-clicking Node_4's point opens the menu for that node.
            _host.MouseClick(500400, 6200300, MouseButtons.Right);
            ChooseType("To Outlet");
            // The node keeps its MUID; only TypeNo changes, to the value written by "To Outlet".
            Assert.Equal(3, Value("msm_Node", "Node_4", "TypeNo"));
            Assert.Contains("msm_Node", Synchronized().Single());

            EditLayer("LinksLayer");
            _host.MouseClick(500150, 6200390, MouseButtons.Right);
            // With the links layer active the menu offers link conversions in this order.
            Assert.Equal(new[] { "To Pump", "To Weir", "To Valve", "To Orifice" }, _host.Ui(() => TypeMenu().Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
            var shape = Shape("msm_Link", "Link_1");
            ChooseType("To Pump");
            // The pump row gets a new MUID, so it is found by its from-node Node_1, which was
            // Link_1's from-node.
            var pump = _host.Ui(() => Table("msm_Pump").GetMUIDs("_FromNodeID", "Node_1")).Single();
            Assert.Equal("Node_2", Value("msm_Pump", pump, "_ToNodeID"));
            // The converted element keeps the link's geometry exactly.
            Assert.Equal(shape, Shape("msm_Pump", pump));
            Assert.DoesNotContain("Link_1", LayerMuids("msm_Link"));
            Assert.Contains(pump, LayerMuids("msm_Pump"));
            // The conversion reports both tables in one event: the link is removed and the pump
            // added.
            Assert.Equal(new[] { "msm_Link", "msm_Pump" }, Synchronized().Last().OrderBy(t => t));
            _host.Click("Pan Map");
        }

        [Fact]
        public void OpenCloseTogglesTheEnabledFlagOfTheClickedLink()
        {
            Reopen();
            EditLayer("LinksLayer");
            _host.Click("Open/Close element");
            // A click that hits no link changes nothing and raises no event.
            _host.MouseClick(500900, 6200900);
            Assert.Empty(Synchronized());
            _host.MouseClick(500150, 6200390);
            // The first click sets Enabled from 1 to 0 and the second sets it back, so it toggles
            // rather than sets.
            Assert.Equal(0, Value("msm_Link", "Link_1", "Enabled"));
            _host.MouseClick(500150, 6200390);
            Assert.Equal(1, Value("msm_Link", "Link_1", "Enabled"));
            // Each toggle raises its own synchronizing event.
            Assert.Equal(2, Synchronized().Count(t => t.Contains("msm_Link")));
            _host.Click("Pan Map");
        }

        [Fact]
        public void MoveSelectionMovesEverySelectedFeatureOnRightClickAndEscapeCancels()
        {
            Reopen();
            Select("msm_Node", "Node_10");
            Select("msm_Link", "Link_4");
            Select("msm_Catchment", "Catchment_2");
            _host.Click("Move selection");
            // The drag offset is +20 in X and -20 in Y.
            _host.MouseDrag(500150, 6200100, 500170, 6200080);
            // Escape before confirming leaves Node_10 at its starting X of 500150 and writes
            // nothing.
            Key(Keys.Escape);
            Assert.Equal(500150, Shape("msm_Node", "Node_10")[0].X);
            Assert.Empty(Synchronized());

            _host.Click("Move selection");
            _host.MouseDrag(500150, 6200100, 500170, 6200080);
            // A right-click confirms the pending move.
            _host.MouseClick(500900, 6200900, MouseButtons.Right);
            var node = Shape("msm_Node", "Node_10")[0];
            // Node_10 ends at 500150+20 = 500170 and 6200100-20 = 6200080.
            Assert.Equal(500170, node.X, 0);
            Assert.Equal(6200080, node.Y, 0);
            // The link's first vertex shifts by the same +20, from 500200 to 500220.
            Assert.Equal(500200 + node.X - 500150, Shape("msm_Link", "Link_4")[0].X, 6);
            // The catchment's first vertex shifts by the same -20, from 6200270 to 6200250.
            Assert.Equal(6200270 + node.Y - 6200100, Shape("msm_Catchment", "Catchment_2")[0].Y, 6);
            // All three tables are written in a single event.
            Assert.Equal(new[] { "msm_Catchment", "msm_Link", "msm_Node" }, Synchronized().Single().OrderBy(t => t));
            _host.Click("Pan Map");
        }

        [Fact]
        public void DeleteSelectionDeletesTheSelectedRowsByButtonAndByTheDeleteKey()
        {
            Reopen();
            Select("msm_Catchment", "Catchment_1");
            Select("msm_CatchCon", "CatchCon_1");
            Select("msm_Link", "Link_1");
            _host.Click("Delete selection");
            // Rows from three tables are deleted in one event.
            Assert.Equal(new[] { "msm_CatchCon", "msm_Catchment", "msm_Link" }, Synchronized().Single().OrderBy(t => t));
            Assert.DoesNotContain("Catchment_1", LayerMuids("msm_Catchment"));
            Assert.DoesNotContain("CatchCon_1", LayerMuids("msm_CatchCon"));
            Assert.DoesNotContain("Link_1", LayerMuids("msm_Link"));
            // With the selection gone, the delete item is disabled.
            Assert.False(Item("Delete selection")[1]);

            _host.Click("Pan Map");
            Select("msm_Node", "Node_10");
            // The Delete key deletes the selection even with Pan Map active.
            Key(Keys.Delete);
            Assert.DoesNotContain("Node_10", LayerMuids("msm_Node"));
            Assert.Empty(MapToolSelectorBase.SelectionMuids);
            _host.Click("Pan Map");
        }

        [Fact]
        public void FlipReversesEverySelectedLink()
        {
            Reopen();
            Select("msm_Link", "Link_1", "Link_7");
            _host.Click("Flip selected links");
            // From and to nodes swap: Link_1 becomes Node_2 to Node_1.
            Assert.Equal(new object[] { "Node_2", "Node_1", "Node_9", "Node_8" },
                new[] { Value("msm_Link", "Link_1", "_FromNodeID"), Value("msm_Link", "Link_1", "_ToNodeID"), Value("msm_Link", "Link_7", "_FromNodeID"), Value("msm_Link", "Link_7", "_ToNodeID") });
            // The vertices are reversed too, so Link_7 now starts at 500450.
            Assert.Equal(new[] { 500450d, 500380, 500300 }, Shape("msm_Link", "Link_7").Select(c => c.X));
            // Both links are flipped in one event.
            Assert.Contains("msm_Link", Synchronized().Single());
        }

        [Fact]
        public void UnionOfTwoLinksJoinsTheirEndsDropsTheInnerNodeAndMovesEveryAssociation()
        {
            Reopen();
            _host.Ui(() =>
            {
                // Setup through table commands: LoadPoint_3 is attached to Link_1 and Station_2 to
                // Link_2, so the union has associations on both links to move.
                Table("msm_Orifice").DeleteByCommand("Orifice_1");
                Table("msm_LoadPoint").SetValueByCommand("LoadPoint_3", "LoadConnectionTypeNo", "2");
                Table("msm_LoadPoint").SetValueByCommand("LoadPoint_3", "LinkId", "Link_1");
                Table("m_Station").SetValueByCommand("Station_2", "LocationID", "Link_2");
            });
            Select("msm_Link", "Link_1", "Link_2");
            _host.Click("Union selection");
            // The merged link has a new MUID and is found by Link_1's from-node Node_1.
            var link = _host.Ui(() => Table("msm_Link").GetMUIDs("_FromNodeID", "Node_1")).Single();
            // It ends at Node_3, and these are the level and diameter values it must carry.
            Assert.Equal(new object[] { "Node_3", 9.5, 8.6, 0.4 }, new[] { "_ToNodeID", "UpLevel", "DwLevel", "Diameter" }.Select(f => Value("msm_Link", link, f)));
            Assert.Equal(4, Shape("msm_Link", link).Length);
            // Associations from both source links now point at the merged link.
            Assert.Equal(new[] { link, link }, new[] { Value("msm_LoadPoint", "LoadPoint_3", "LinkId"), Value("m_Station", "Station_2", "LocationID") });
            // The node between the two links is deleted.
            Assert.DoesNotContain("Node_2", LayerMuids("msm_Node"));
            Assert.Contains(link, LayerMuids("msm_Link"));
            Assert.DoesNotContain("Link_1", LayerMuids("msm_Link"));
        }

        [Fact]
        public void UnionOfTwoCatchmentsSumsTheirAreasAndPersonsAndMovesEveryConnection()
        {
            Reopen();
            // Catchment_3 is reshaped to a 130 by 100 rectangle before the union.
            _host.Ui(() => ((IMUGeomTable)Table("msm_Catchment")).UpdateGeomByCommand("Catchment_3",
                new List<Point2D> { new Point2D(500170, 6200420), new Point2D(500300, 6200420), new Point2D(500300, 6200520), new Point2D(500170, 6200520) }));
            Select("msm_Catchment", "Catchment_1", "Catchment_3");
            _host.Click("Union selection");
            // The merged row is the only catchment left apart from the untouched Catchment_2, so
            // both sources are gone.
            var merged = LayerMuids("msm_Catchment").Except(new[] { "Catchment_2" }).Single();
            // Area and Persons hold 27000.0 and 270 after the merge.
            Assert.Equal(new object[] { 27000.0, 270 }, new[] { Value("msm_Catchment", merged, "Area"), Value("msm_Catchment", merged, "Persons") });
            // Connections from both source catchments are moved to the merged row.
            Assert.Equal(new[] { merged, merged }, new[] { Value("msm_CatchCon", "CatchCon_1", "CatchID"), Value("msm_CatchCon", "CatchCon_3", "CatchID") });
        }

        [Theory]
        [InlineData("msm_Link", "Link_1,Link_2")]
        [InlineData("msm_Link", "Link_1,Link_4")]
        [InlineData("msm_Catchment", "Catchment_1,Catchment_2")]
        public void UnionRefusesABranchedChainOrApartFeaturesWithAMessage(string table, string muids)
        {
            Reopen();
            Select(table, muids.Split(','));
            // Each invalid case must show exactly one dialog and write nothing.
            Assert.Single(_host.Dialogs(f => f.Close(), () => _host.Click("Union selection")));
            Assert.Empty(Synchronized());
            // Clears the selection so the refused features are not still selected in the next
            // test.
            _host.Ui(MapToolSelectorBase.ClearAllSelection);
            _host.Click("Pan Map");
        }

        [Fact]
        public void ConnectSelectedLoadPointsConnectsThemToTheClickedNode()
        {
            Reopen();
            Select("msm_LoadPoint", "LoadPoint_2", "LoadPoint_3");
            _host.Click("Connect selected load points");
            // A click that hits no node connects nothing.
            _host.MouseClick(500900, 6200900);
            Assert.Empty(Synchronized());
            _host.MouseClick(500500, 6200250);
            // Both load points get connection type 1 and Node_5.
            Assert.Equal(new object[] { 1, "Node_5", 1, "Node_5" }, new[] { "LoadPoint_2", "LoadPoint_3" }.SelectMany(m => new[] { Value("msm_LoadPoint", m, "LoadConnectionTypeNo"), Value("msm_LoadPoint", m, "NodeId") }));
            // The change is reported against msm_LoadPointConnection.
            Assert.Contains("msm_LoadPointConnection", Synchronized().Single());
            _host.Click("Pan Map");
        }

        /// <summary>Sets the snapping group's check box, distance and unit, as the user does.</summary>
        private void Snapping(bool enabled, int distance, ToleranceUnit unit)
        {
            _host.Ui(() =>
            {
                var controls = HostFixture.Controls(_host.Shell).ToList();
                controls.OfType<CheckBox>().First(c => c.Text == "Enable snapping").Checked = enabled;
                // The distance spin edit has no distinguishing text of its own, so it is found by
                // a sibling label "Distance".
                controls.OfType<SpinEdit>().First(c => c.Parent.Controls.OfType<Label>().Any(l => l.Text == "Distance")).Value = distance;
                // The unit combo is the one whose items include the enum value.
                controls.OfType<ComboBoxEdit>().First(c => c.Properties.Items.Contains(unit)).SelectedItem = unit;
            });
        }

        [Fact]
        public void SnappingSettingsReachBothSnappingOverlays()
        {
            var map = _host.Map;
            // Both casts fail unless the map's track and edit overlays are the snapping types.
            var track = _host.Ui(() => (SnapToLayerTrackInteractiveOverlay)map.TrackOverlay);
            var edit = _host.Ui(() => (SnapToLayerEditInteractiveOverlay)map.EditOverlay);
            try
            {
                // Run inside try so the finally block restores snapping on, 6 pixels, even when an
                // assertion fails.
                Snapping(false, 12, ToleranceUnit.Meter);
                Assert.False(track.SnappingEnabled || edit.SnappingEnabled);
                Assert.Equal(new[] { 12d, 12d }, new[] { track.Tolerance, edit.Tolerance });
                // The Meter unit maps to World tolerance coordinates and DistanceUnit.Meter on
                // both overlays.
                Assert.Equal(new[] { ToleranceCoordinates.World, ToleranceCoordinates.World }, new[] { track.ToleranceType, edit.ToleranceType });
                Assert.Equal(new[] { DistanceUnit.Meter, DistanceUnit.Meter }, new[] { track.ToleranceUnit, edit.ToleranceUnit });
            }
            finally
            {
                Snapping(true, 6, ToleranceUnit.Pixel);
            }

            Assert.True(track.SnappingEnabled && edit.SnappingEnabled);
            // The Pixel unit maps to Screen tolerance coordinates.
            Assert.Equal(new[] { ToleranceCoordinates.Screen, ToleranceCoordinates.Screen }, new[] { track.ToleranceType, edit.ToleranceType });
        }

        [Theory]
        [InlineData("msm_Link", "Link_1", "Flip selected links", true)]
        [InlineData("msm_Node", "Node_1", "Flip selected links", false)]
        [InlineData("msm_Link", "Link_1,Link_2", "Union selection", true)]
        [InlineData("msm_Link", "Link_1", "Union selection", false)]
        [InlineData("msm_Node", "Node_1,Node_2", "Union selection", false)]
        [InlineData("msm_LoadPoint", "LoadPoint_1", "Connect selected load points", true)]
        [InlineData("msm_Node", "Node_1", "Connect selected load points", false)]
        [InlineData("msm_Node", "Node_1", "Move selection", true)]
        [InlineData("msm_CatchCon", "CatchCon_1", "Move selection", false)]
        [InlineData("msm_CatchCon", "CatchCon_1", "Delete selection", true)]
        public void SelectionToolsAreEnabledOnlyForTheSelectionTheyWorkOn(string table, string muids, string caption, bool enabled)
        {
            // No reopen here: the cases use rows that exist in the sample database loaded by
            // earlier tests.
            Select(table, muids.Split(','));
            Assert.Equal(enabled, Item(caption)[1]);
            _host.Ui(MapToolSelectorBase.ClearAllSelection);
            // With an empty selection every one of these items is disabled.
            Assert.False(Item(caption)[1]);
        }

        [Theory]
        [InlineData("WeirsLayer", "Change type", true)]
        [InlineData("CatchmentsLayer", "Change type", false)]
        [InlineData("CurbInletLayer", "Change type", false)]
        [InlineData("LinksLayer", "Open/Close element", true)]
        [InlineData("PumpsLayer", "Open/Close element", false)]
        public void EditToolsAreEnabledOnlyForTheTablesTheyChange(string layer, string caption, bool enabled)
        {
            EditLayer(layer);
            Assert.Equal(enabled, Item(caption)[1]);
        }

        [Fact]
        public void TheCsOnlyEditToolsAreHiddenInTheWdModel()
        {
            var captions = new[] { "Change type", "Open/Close element", "Flip selected links", "Union selection", "Connect selected load points" };
            Reopen(MUModelOption.WaterDistribution);
            // In the WD model every CS-only tool is hidden, while Move selection stays shown.
            Assert.All(captions, c => Assert.False(Item(c)[0], c));
            Assert.True(Item("Move selection")[0]);
            // Reopening in the CS model shows the tools again and leaves the fixture in the CS
            // model for other tests.
            Reopen();
            Assert.All(captions, c => Assert.True(Item(c)[0], c));
        }
    }
}
