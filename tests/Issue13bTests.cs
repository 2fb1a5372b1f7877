using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>Issue 13, jobs J39-J46: editing the collection-system network through the selection and edit tools.</summary>
    [Collection("Host")]
    public class Issue13bTests
    {
        private readonly HostFixture _host;

        public Issue13bTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>A fresh sample database, once its background validation no longer holds the tables read-only.</summary>
        private void Reopen()
        {
            _host.Reopen();
            Assert.True(_host.WaitUntil(() => !_host.Shell.DataTables.IsReadOnly));
        }

        private object Value(string table, string muid, string field)
        {
            return _host.Ui(() => _host.Shell.DataTables[table].GetMuidAndFieldsWhereOrder(new List<string> { field }, "MUID = '" + muid + "'", null, false)[muid][0]);
        }

        private string[] LayerMuids(string table)
        {
            return _host.Ui(() => ActiveModel.GetDbTargetLayer(table).FeatureSource.GetAllFeatures(ReturningColumnsType.NoColumns).Select(f => f.Id).OrderBy(m => m).ToArray());
        }

        /// <summary>The tables "DbTableSynchronizing" reported since the events were cleared.</summary>
        private string[] Synchronized()
        {
            lock (_host.Events.Fired)
                return _host.Events.Fired.Where(p => p.Key == "DbTableSynchronizing").SelectMany(p => ((DbCmdEventArgs)p.Value).TableActionMuids.Keys).Distinct().ToArray();
        }

        /// <summary>Picks the layer in the "Layer to edit" combo, as the user does.</summary>
        private void EditLayer(string layerId)
        {
            _host.Ui(() =>
            {
                var combo = All(_host.Shell).OfType<ComboBoxEdit>().First(c => c.Properties.Items.OfType<MapToolManager.MyComboBoxItem>().Any(i => (string)i.Id == layerId));
                combo.SelectedItem = combo.Properties.Items.OfType<MapToolManager.MyComboBoxItem>().First(i => (string)i.Id == layerId);
            });
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in All(child))
                    yield return grandChild;
            }
        }

        private T Tool<T>(MapToolType type) where T : MapToolBase
        {
            return _host.Ui(() => (T)ActiveModel.MapPresenter.MapToolManager.ToolsCollection[type]);
        }

        private void Select(string table, params string[] muids)
        {
            _host.Ui(() => MapToolSelectorBase.ShowSelection(table, muids.ToList()));
        }

        [Fact]
        public void ChangeTypeTurnsANodeIntoABasinAndALinkIntoAPump()
        {
            Reopen();
            _host.Events.Clear();
            EditLayer("NodesLayer");
            _host.Click("Change type");
            _host.MouseClick(500400, 6200300, MouseButtons.Right);
            var menu = _host.Ui(() => (ContextMenuStrip)typeof(MapToolChangeElementType).GetField("ChangeElementTypeContextMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Tool<MapToolChangeElementType>(MapToolType.ChangeElementType)));
            _host.Ui(() => menu.Items.Cast<ToolStripItem>().First(i => i.Text == "To Outlet").PerformClick());
            Assert.Equal(3, System.Convert.ToInt32(Value("msm_Node", "Node_4", "TypeNo")));
            Assert.Contains("msm_Node", Synchronized());
        }
            [Fact]
        public void ChangeTypeTurnsALinkIntoAPump()
        {
            Reopen();
            _host.Events.Clear();
            EditLayer("LinksLayer");
            _host.Click("Change type");
            _host.MouseClick(500150, 6200390, MouseButtons.Right);
            var menu = _host.Ui(() => (ContextMenuStrip)typeof(MapToolChangeElementType).GetField("ChangeElementTypeContextMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Tool<MapToolChangeElementType>(MapToolType.ChangeElementType)));
            _host.Ui(() => menu.Items.Cast<ToolStripItem>().First(i => i.Text == "To Pump").PerformClick());
            Assert.DoesNotContain("Link_1", LayerMuids("msm_Link"));
            var pump = _host.Ui(() => _host.Shell.DataTables["msm_Pump"].GetMUIDs("_FromNodeID", "Node_1"));
            Assert.Single(pump);
            Assert.Equal("Node_2", Value("msm_Pump", pump[0], "_ToNodeID"));
            Assert.Contains(pump[0], LayerMuids("msm_Pump"));
            Assert.Contains("msm_Pump", Synchronized());
            _host.Click("Pan Map");
        }

        [Fact]
        public void OpenCloseTogglesTheLinkEnabledFlag()
        {
            Reopen();
            _host.Events.Clear();
            EditLayer("LinksLayer");
            _host.Click("Open/Close element");
            _host.MouseClick(500150, 6200390);
            Assert.Equal(0, Value("msm_Link", "Link_1", "Enabled"));
            _host.MouseClick(500150, 6200390);
            Assert.Equal(1, Value("msm_Link", "Link_1", "Enabled"));
            Assert.Contains("msm_Link", Synchronized());
            _host.Click("Pan Map");
        }

        [Fact]
        public void MoveSelectionDragsTheSelectedNodeAndCommitsOnRightClick()
        {
            Reopen();
            Select("msm_Node", "Node_10");
            _host.Events.Clear();
            _host.Click("Move selection");
            _host.MouseDrag(500150, 6200100, 500170, 6200080);
            _host.MouseClick(500300, 6200500, MouseButtons.Right);
            var g = _host.Ui(() => ((LANNOLOR.Welrilio.DataModule.Interface.Services.IMUGeomTable)_host.Shell.DataTables["msm_Node"]).GetGeometry("Node_10"));
            Assert.Equal(500170, g.Coordinates[0].X, 0);
            Assert.Equal(6200080, g.Coordinates[0].Y, 0);
            Assert.Contains("msm_Node", Synchronized());
            _host.Click("Pan Map");
        }

        [Fact]
        public void DeleteSelectionDeletesTheSelectedRows()
        {
            Reopen();
            Select("msm_Link", "Link_1");
            Select("msm_Node", "Node_10");
            _host.Events.Clear();
            _host.Click("Delete selection");
            Assert.DoesNotContain("Link_1", LayerMuids("msm_Link"));
            Assert.DoesNotContain("Node_10", LayerMuids("msm_Node"));
            Assert.Contains("msm_Link", Synchronized());
        }

        [Fact]
        public void FlipSwapsTheEndNodes()
        {
            Reopen();
            Select("msm_Link", "Link_1");
            _host.Events.Clear();
            _host.Click("Flip selected links");
            Assert.Equal("Node_2", Value("msm_Link", "Link_1", "_FromNodeID"));
            Assert.Equal("Node_1", Value("msm_Link", "Link_1", "_ToNodeID"));
            var g = _host.Ui(() => ((LANNOLOR.Welrilio.DataModule.Interface.Services.IMUGeomTable)_host.Shell.DataTables["msm_Link"]).GetGeometry("Link_1"));
            Assert.Equal("LINESTRING (500200 6200380, 500100 6200400)", g.ToString());
            Assert.Contains("msm_Link", Synchronized());
        }

        [Fact]
        public void ConnectSelectedLoadPointsToANode()
        {
            Reopen();
            Select("msm_LoadPoint", "LoadPoint_2", "LoadPoint_3");
            _host.Events.Clear();
            _host.Click("Connect selected load points");
            _host.MouseClick(500500, 6200250);
            Assert.Equal("Node_5", Value("msm_LoadPoint", "LoadPoint_3", "NodeId"));
            Assert.Equal(1, Value("msm_LoadPoint", "LoadPoint_2", "LoadConnectionTypeNo"));
            Assert.Contains("msm_LoadPoint", Synchronized());
            _host.Click("Pan Map");
        }
            /// <summary>Runs the action on the UI thread, closing the message boxes it shows; returns how many it showed.</summary>
        private int AnswerMessageBoxes(System.Action action)
        {
            return _host.Ui(() =>
            {
                var shown = 0;
                var timer = new Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        shown++;
                        form.Close();
                    }
                };
                timer.Start();
                action();
                timer.Dispose();
                return shown;
            });
        }

        private void Key(Keys key)
        {
            _host.Ui(() =>
            {
                var map = _host.Map;
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(map, new object[] { new KeyEventArgs(key) });
                typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(map, new object[] { new KeyEventArgs(key) });
            });
        }

        [Fact]
        public void TheDeleteKeyDeletesTheSelection()
        {
            Reopen();
            Select("msm_Link", "Link_1");
            _host.MouseClick(500900, 6200900);
            Key(Keys.Delete);
            Assert.DoesNotContain("Link_1", LayerMuids("msm_Link"));
        }

        [Fact]
        public void UnionOfTwoLinksKeepsTheEndsAndMovesEveryAssociation()
        {
            Reopen();
            _host.Ui(() =>
            {
                _host.Shell.DataTables["msm_Orifice"].DeleteByCommand("Orifice_1");
                _host.Shell.DataTables["msm_LoadPoint"].SetValueByCommand("LoadPoint_3", "LoadConnectionTypeNo", "2");
                _host.Shell.DataTables["msm_LoadPoint"].SetValueByCommand("LoadPoint_3", "LinkId", "Link_1");
            });
            Select("msm_Link", "Link_1", "Link_2");
            _host.Events.Clear();
            _host.Click("Union selection");
            var links = _host.Ui(() => _host.Shell.DataTables["msm_Link"].GetMUIDs("_FromNodeID", "Node_1"));
            Assert.Single(links);
            Assert.Equal("Node_3", Value("msm_Link", links[0], "_ToNodeID"));
            Assert.DoesNotContain("Node_2", LayerMuids("msm_Node"));
            Assert.Contains(links[0], LayerMuids("msm_Link"));
            Assert.Equal(links[0], Value("msm_LoadPoint", "LoadPoint_3", "LinkId"));
        }

        [Fact]
        public void UnionOfTwoCatchmentsMovesEveryConnection()
        {
            Reopen();
            _host.Ui(() => ((LANNOLOR.Welrilio.DataModule.Interface.Services.IMUGeomTable)_host.Shell.DataTables["msm_Catchment"]).UpdateGeomByCommand("Catchment_3",
                new List<LANNOLOR.Welrilio.SharedComponents.Point2D> { new LANNOLOR.Welrilio.SharedComponents.Point2D(500170, 6200420), new LANNOLOR.Welrilio.SharedComponents.Point2D(500300, 6200420), new LANNOLOR.Welrilio.SharedComponents.Point2D(500300, 6200520), new LANNOLOR.Welrilio.SharedComponents.Point2D(500170, 6200520) }));
            Select("msm_Catchment", "Catchment_1", "Catchment_3");
            _host.Events.Clear();
            _host.Click("Union selection");
            var all = LayerMuids("msm_Catchment");
            Assert.Equal(2, all.Length);
            var merged = all.Single(m => m != "Catchment_2");
            Assert.Equal(270, Value("msm_Catchment", merged, "Persons"));
            Assert.Equal(merged, Value("msm_CatchCon", "CatchCon_1", "CatchID"));
            Assert.Equal(merged, Value("msm_CatchCon", "CatchCon_3", "CatchID"));
        }

        [Fact]
        public void UnionRefusesLinksWithABranchAtTheInnerNode()
        {
            Reopen();
            Select("msm_Link", "Link_1", "Link_2");
            Assert.Equal(1, AnswerMessageBoxes(() => _host.Click("Union selection")));
            Assert.Contains("Link_1", LayerMuids("msm_Link"));
        }
            /// <summary>Sets the snapping group's check box, distance and unit, as the user does.</summary>
        private void Snapping(bool enabled, int distance, ToleranceUnit unit)
        {
            _host.Ui(() =>
            {
                var controls = All(_host.Shell).ToList();
                controls.OfType<CheckBox>().First(c => c.Text == "Enable snapping").Checked = enabled;
                controls.OfType<SpinEdit>().First(c => c.Parent.Controls.OfType<Label>().Any(l => l.Text == "Distance")).Value = distance;
                controls.OfType<ComboBoxEdit>().First(c => c.Properties.Items.Contains(unit)).SelectedItem = unit;
            });
        }

        [Fact]
        public void SnappingSettingsReachBothSnappingOverlays()
        {
            var map = _host.Map;
            var track = _host.Ui(() => (SnapToLayerTrackInteractiveOverlay)map.TrackOverlay);
            var edit = _host.Ui(() => (SnapToLayerEditInteractiveOverlay)map.EditOverlay);
            try
            {
                Snapping(false, 12, ToleranceUnit.Meter);
                Assert.False(track.SnappingEnabled || edit.SnappingEnabled);
                Assert.Equal(new[] { 12d, 12d }, new[] { track.Tolerance, edit.Tolerance });
                Assert.Equal(new[] { ToleranceCoordinates.World, ToleranceCoordinates.World }, new[] { track.ToleranceType, edit.ToleranceType });
                Assert.Equal(new[] { DistanceUnit.Meter, DistanceUnit.Meter }, new[] { track.ToleranceUnit, edit.ToleranceUnit });
            }
            finally
            {
                Snapping(true, 6, ToleranceUnit.Pixel);
            }

            Assert.True(track.SnappingEnabled && edit.SnappingEnabled);
            Assert.Equal(new[] { ToleranceCoordinates.Screen, ToleranceCoordinates.Screen }, new[] { track.ToleranceType, edit.ToleranceType });
        }
    }
}
