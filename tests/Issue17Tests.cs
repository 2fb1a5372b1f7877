using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.MapView.Views.CSMap;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    [Collection("Host")]
    public class Issue17Tests
    {
        private readonly HostFixture _host;

        public Issue17Tests(HostFixture host)
        {
            _host = host;
            // The pointer of the X display is moved off the map, so its moves do not mix with those of the tests.
            _host.Ui(() => Cursor.Position = new System.Drawing.Point(0, 0));
        }

        /// <summary>Clicks the ribbon check box with the caption, as the user does.</summary>
        private void Toggle(string caption)
        {
            _host.Ui(() =>
            {
                var box = Controls(_host.Shell).OfType<CheckBox>().Single(b => b.Text == caption);
                Assert.True(box.Enabled, caption + " is disabled");
                box.Checked = !box.Checked;
            });
        }

        private static IEnumerable<Control> Controls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        private FloodingMapManager Flooding => ActiveModel.MapPresenter.CsMapManager.FloodingMapManager;

        [Fact]
        public void J64TheDisplayTogglesShowAndHideTheDomainAndItsDefinitionItems()
        {
            _host.Reopen();
            Toggle("Show mesh");
            Assert.False(_host.Ui(() => Flooding.GridOverlay.IsVisible || Flooding.MeshOverlay.IsVisible));
            Toggle("Show definition items");
            Assert.False(_host.Ui(() => Flooding.GridExtentOverlay.IsVisible || Flooding.MeshArcsOverlay.IsVisible || Flooding.MeshLocalAreasOverlay.IsVisible));
            Toggle("Show mesh");
            Toggle("Show definition items");
            Assert.True(_host.Ui(() => Flooding.GridOverlay.IsVisible && Flooding.GridExtentOverlay.IsVisible && Flooding.MeshArcsOverlay.IsVisible));
            Assert.Equal(new[] { "GridBoundary2DOverlay", "GridExtentOverlay", "GridOverlay" }, _host.Ui(() => _host.Map.Overlays.GetKeys().Where(k => k.StartsWith("Grid")).OrderBy(k => k).ToArray()));
        }

        /// <summary>Asserts the values equal the expected ones within the few metres a map pixel spans.</summary>
        private static void Near(double[] expected, params double[] actual)
        {
            Assert.True(expected.Zip(actual, (e, a) => Math.Abs(e - a)).All(d => d < 3), "expected " + string.Join(" ", expected) + ", got " + string.Join(" ", actual));
        }

        /// <summary>The in-memory object operations the module published since the last clear.</summary>
        private InMemObjectOpEventArgs[] InMemOps() =>
            _host.Events.Fired.Where(p => p.Key == "InMemMapObjOperation").Select(p => (InMemObjectOpEventArgs)p.Value).ToArray();

        [Fact]
        public void J65TheGridExtentIsSelectedDrawnAndEditedOnTheMap()
        {
            _host.Reopen();
            var grid = _host.Shell.Flooding.GridDefinition;
            _host.Events.Clear();
            _host.Click("Select grid extent");
            _host.MouseClick(500050, 6200300);
            Assert.Equal(1, _host.Ui(() => Flooding.DomainDefinitionSelectionLayer.InternalFeatures.Count));
            Assert.Same(grid, ((object[])InMemOps().Single(o => o.Operation == InMemObjOperation.EditSelectFeatures).InMemObjects)[0]);

            _host.Click("Draw grid extent");
            _host.MouseDrag(500100, 6200100, 500100, 6200400); // no width: ignored
            Assert.Equal(500050, grid.Easting);
            _host.MouseDrag(500100, 6200100, 500500, 6200400);
            Near(new[] { 500100.0, 6200100, 500500, 6200400, 0 }, grid.Easting, grid.Northing, grid.UpperRightEasting, grid.UpperRightNorthing, grid.ProjNYCRotation);
            Assert.Contains(InMemOps(), o => o.Operation == InMemObjOperation.Replace);
            var box = _host.Ui(() => Flooding.GridExtentLayer.InternalFeatures.Single().GetBoundingBox());
            Near(new[] { 500100.0, 6200400 }, box.UpperLeftPoint.X, box.UpperLeftPoint.Y);

            _host.Click("Edit grid extent");
            _host.MouseClick(500100, 6200250);
            _host.MouseDrag(500500, 6200400, 500600, 6200450); // resize by the upper right corner
            _host.MouseDrag(500350, 6200450, 500400, 6200450); // rotate by the handle at the top
            _host.MouseClick(500000, 6200000, MouseButtons.Right);
            Near(new[] { 500061.6, 6200175.6, 500638.9, 6200375.2, 15.87 }, grid.Easting, grid.Northing, grid.UpperRightEasting, grid.UpperRightNorthing, grid.ProjNYCRotation);
            var corner = _host.Ui(() => ((PolygonShape)Flooding.GridExtentLayer.InternalFeatures.Single().GetShape()).OuterRing.Vertices[1]);
            Near(new[] { grid.Easting, grid.Northing }, corner.X, corner.Y);
            _host.Click("Pan Map");
        }
    }
}
