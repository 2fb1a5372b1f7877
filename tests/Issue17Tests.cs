using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using LANNOLOR.Welrilio.MapView.Views.CSMap;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using Xunit;
using Xunit.Abstractions;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    [Collection("Host")]
    public class Issue17Tests
    {
        private readonly HostFixture _host;
        private readonly ITestOutputHelper _out;

        public Issue17Tests(HostFixture host, ITestOutputHelper output)
        {
            _host = host;
            _out = output;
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
    }
}
