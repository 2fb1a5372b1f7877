using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.Welrilio.MapView.Views.CSMap;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    [Collection("Host")]
    public class Issue25Tests : IDisposable
    {
        private readonly HostFixture _host;

        public Issue25Tests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>Leaves the host on a fresh sample database and the sample's flooding data.</summary>
        public void Dispose() => _host.FreshFlooding();

        private FloodingMapManager Flooding => ActiveModel.MapPresenter.CsMapManager.FloodingMapManager;

        /// <summary>Whether the layer, drawn as the map draws it, colours the map point.</summary>
        private bool Drawn(Func<Layer> layer, double x, double y) => _host.Ui(() =>
        {
            var map = _host.Map;
            using (var bitmap = new System.Drawing.Bitmap(map.Width, map.Height))
            {
                var canvas = new GdiPlusGeoCanvas();
                canvas.BeginDrawing(bitmap, map.CurrentExtent, map.MapUnit);
                layer().Draw(canvas, new Collection<SimpleCandidate>());
                canvas.EndDrawing();
                var point = ExtentHelper.ToScreenCoordinate(map.CurrentExtent, x, y, map.Width, map.Height);
                return bitmap.GetPixel((int)point.X, (int)point.Y).A > 0;
            }
        });

        [Fact]
        public void J60RefreshedBoundaryVisualizationIsDrawnOnTheMap()
        {
            _host.Reopen();
            _host.Ui(() => _host.Shell.DataTables["msm_BBoundary"].SetValueByCommand("Inflow_1", "NodeID", "Node_3"));
            _host.Ui(() => _host.Map.ContextMenuStrip.Items.OfType<ToolStripItem>().Single(i => i.Text == "Refresh boundary visualization").PerformClick());
            Layer Visualization(string layer) => ActiveModel.MapPresenter.CsMapManager.BoundaryVisulization.GetTargetLayer(layer);
            Assert.True(Drawn(() => Visualization("boundaryInflowToNodeLayer"), 500300, 6200350));
            Assert.False(Drawn(() => Visualization("boundaryInflowToNodeLayer"), 500100, 6200400));
            Assert.True(Drawn(() => Visualization("boundaryInflowToLinkLayer"), 500150, 6200390));
            Assert.True(Drawn(() => Visualization("boundaryRainfallLayer"), 500150, 6200350));
        }

        [Fact]
        public void J69QHRelationAndClosedBoundariesAreAdded()
        {
            _host.FreshFlooding();
            _host.Choose("Q/H relation");
            _host.ClickHint("Add boundary");
            _host.MouseClick(500500, 6200350);
            _host.MouseClick(500200, 6200300);
            var grid = _host.Shell.Flooding.M21Container.Boundaries.Select(b => b.Value).OrderBy(b => b.SourceX).ToArray();
            Assert.Equal(2, grid.Count(b => b.BndType == Boundary2DType.QH_Radiation));
            HostFixture.Near(500200, grid[0].SourceX, 3);

            _host.SetDomainType(4);
            _host.Click("Generate domain");
            Assert.True(_host.WaitUntil(() => Flooding.MeshLayer.InternalFeatures.Count > 0));
            var ring = _host.Shell.Flooding.MdfContainer.MeshTopoData.MeshDomainPeripheryNodes[0];
            _host.Choose("Closed");
            _host.ClickHint("Add boundary");
            _host.MouseDrag(ring[2].X, ring[2].Y, ring[5].X, ring[5].Y);
            _host.Choose("Q/H relation");
            _host.MouseClick(500300, 6200300);
            var mesh = _host.Shell.Flooding.M21FMContainer.Boundaries.Select(b => b.Value).ToArray();
            Assert.Equal(ring.Skip(2).Take(4), mesh.Single(b => b.BndType == Boundary2DType.Closed).Location);
            HostFixture.Near(500300, mesh.Single(b => b.BndType == Boundary2DType.QH_Radiation).SourceX, 3);
            _host.Click("Pan Map");
            _host.Reopen();
            Assert.Equal(grid.Select(b => b.Id).Concat(mesh.Select(b => b.Id)).OrderBy(i => i), _host.Ui(() =>
                Flooding.GridBoundary2DLayer.InternalFeatures.Concat(Flooding.MeshBoundary2DLayer.InternalFeatures).Select(f => f.Id).OrderBy(i => i).ToArray()));
            _host.SetDomainType(1);
        }

        [Fact]
        public void J69PolygonBoundariesAreRedrawnAfterTheDatabaseIsReopened()
        {
            _host.FreshFlooding();
            _host.Choose("Distributed source");
            foreach (var domainType in new[] { 1, 4 })
            {
                _host.SetDomainType(domainType);
                _host.ClickHint("Add boundary");
                _host.MouseClick(500100, 6200300);
                _host.MouseClick(500200, 6200300);
                _host.MouseDoubleClick(500200, 6200400);
            }

            _host.Click("Pan Map");
            _host.Reopen();
            foreach (var box in _host.Ui(() => new[] { Flooding.GridBoundary2DLayer, Flooding.MeshBoundary2DLayer }.Select(l => l.InternalFeatures.Single().GetShape()).Cast<PolygonShape>().Select(p => p.GetBoundingBox()).ToArray()))
            {
                HostFixture.Near(500100, box.UpperLeftPoint.X, 3);
                HostFixture.Near(6200400, box.UpperLeftPoint.Y, 3);
                HostFixture.Near(500200, box.LowerRightPoint.X, 3);
                HostFixture.Near(6200300, box.LowerRightPoint.Y, 3);
            }

            Assert.True(Drawn(() => Flooding.GridBoundary2DLayer, 500150, 6200350) && Drawn(() => Flooding.MeshBoundary2DLayer, 500150, 6200350));

            _host.SetDomainType(1);
        }

        [Fact]
        public void J70BoundariesAndLocalAreasAddedOrRemovedInTheFloodingDataAreDrawnOrRemoved()
        {
            _host.FreshFlooding();
            var flooding = _host.Shell.Flooding;
            _host.Ui(() =>
            {
                var line = flooding.M21Container.Boundaries.CreateItemObj("Bnd_Line");
                line.BndType = Boundary2DType.Discharge;
                flooding.M21Container.Boundaries.AddBoundary(line);
                var point = flooding.M21FMContainer.Boundaries.CreateItemObj("Bnd_Point");
                point.BndType = Boundary2DType.PointSource;
                point.SourceX = 500300;
                point.SourceY = 6200300;
                flooding.M21FMContainer.Boundaries.AddBoundary(point);
            });
            Assert.True(_host.Ui(() => Flooding.GridBoundary2DLayer.InternalFeatures.Contains("Bnd_Line") && Flooding.MeshBoundary2DLayer.InternalFeatures.Contains("Bnd_Point")));
            _host.Ui(() =>
            {
                flooding.M21Container.Boundaries.RemoveBoundary("Bnd_Line");
                flooding.M21FMContainer.Boundaries.RemoveBoundary("Bnd_Point");
                flooding.MeshDefinition.PolygonIdentifiers.RemoveIdentifier("Area_1");
            });
            Assert.Equal(0, _host.Ui(() => Flooding.GridBoundary2DLayer.InternalFeatures.Count + Flooding.MeshBoundary2DLayer.InternalFeatures.Count + Flooding.MeshLocalAreasLayer.InternalFeatures.Count));
        }
    }
}
