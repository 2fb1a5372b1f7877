/*
 * Drives the map module's IMapViewAccessor and IMapViewLayers services the way other modules do,
 * by fetching them from the shell's root work item inside _host.Ui. Each test first calls
 * _host.Reopen, then makes a service call and checks the outcome against visible map state:
 * feature keys in named overlay layers, the current extent, or pixel colours of the drawn map. The
 * class is in the xUnit "Host" collection, so it shares one HostFixture and runs one test at a
 * time with the other classes of that collection. Tests that switch model or leave extra layers or
 * track shapes undo this before they end, so later tests see the default model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.Flooding;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.MapView.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using GeoAPI.Geometries;
using LANNOLOR.Welrilio.SharedComponents;
using NetTopologySuite.Geometries;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>The services the module gives other modules, resolved from the root work item as they do.</summary>
    [Collection("Host")]
    public class ServicesTests
    {
        /// <summary>
        /// Shared fixture injected by xUnit. Map, shell and tables persist across tests and classes
        /// of the collection, so anything a test leaves behind is seen by the next test unless
        /// Reopen resets it.
        /// </summary>
        private readonly HostFixture _host;

        public ServicesTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// Resolves the service again on every call, so after a Reopen the call reaches the
        /// accessor the shell currently registers rather than one cached in the test.
        /// </summary>
        private T Accessor<T>(Func<IMapViewAccessor, T> call) => _host.Ui(() => call(_host.Shell.RootWorkItem.Services.Get<IMapViewAccessor>()));

        private void Accessor(Action<IMapViewAccessor> call) => _host.Ui(() => call(_host.Shell.RootWorkItem.Services.Get<IMapViewAccessor>()));

        /// <summary>
        /// Same pattern as Accessor, for IMapViewLayers.
        /// </summary>
        private T Layers<T>(Func<IMapViewLayers, T> call) => _host.Ui(() => call(_host.Shell.RootWorkItem.Services.Get<IMapViewLayers>()));

        private void Layers(Action<IMapViewLayers> call) => _host.Ui(() => call(_host.Shell.RootWorkItem.Services.Get<IMapViewLayers>()));

        /// <summary>
        /// Both casts are unchecked. An overlay that is not a LayerOverlay, or a layer that is not
        /// an InMemoryFeatureLayer, throws InvalidCastException.
        /// </summary>
        private InMemoryFeatureLayer OverlayLayer(string overlay, string layer) =>
            _host.Ui(() => (InMemoryFeatureLayer)((LayerOverlay)_host.Map.Overlays[overlay]).Layers[layer]);

        /// <summary>
        /// Sorted so that array comparisons do not depend on the order features were added.
        /// </summary>
        private string[] Ids(InMemoryFeatureLayer layer) => _host.Ui(() => layer.InternalFeatures.Select(f => f.Id).OrderBy(i => i).ToArray());

        /// <summary>
        /// Keys of InternalFeatures can differ from feature Ids. Highlight keys are the table or
        /// layer name followed by the MUID, so msm_Node plus Node_1 gives "msm_NodeNode_1", as the
        /// tests below expect.
        /// </summary>
        private string[] Keys(InMemoryFeatureLayer layer) => _host.Ui(() => layer.InternalFeatures.GetKeys().OrderBy(i => i).ToArray());

        private RectangleShape Extent() => _host.Ui(() => _host.Map.CurrentExtent);

        /// <summary>
        /// The data source returns the table's bounding box as well-known data. It is parsed into a
        /// shape and reduced to its bounding box, so callers can use RectangleShape.Contains.
        /// </summary>
        private RectangleShape Box(string table) => _host.Ui(() => BaseShape.CreateShapeFromWellKnownData(_host.Shell.DataSource.GetBoundingBox(table)).GetBoundingBox());

        /// <summary>
        /// RectangleShape takes upper-left then lower-right (minX, maxY, maxX, minY). Lower-left
        /// (500000,6200000) and upper-right (500100,6200100) become RectangleShape(500000, 6200100,
        /// 500100, 6200000).
        /// </summary>
        private static RectangleShape Box(Rectangle r) => new RectangleShape(r.LowerLeft.X, r.UpperRight.Y, r.UpperRight.X, r.LowerLeft.Y);

        /// <summary>The colour the user sees on the map at a world point.</summary>
        private System.Drawing.Color Pixel(double x, double y) => _host.Ui(() =>
        {
            var map = _host.Map;
            using (var bitmap = new System.Drawing.Bitmap(map.Width, map.Height))
            {
                // Renders the whole control, so the sample includes every overlay exactly as the
                // user sees it.
                map.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, map.Width, map.Height));
                // The world point is converted with the current extent and the control size. A
                // point outside the extent gives coordinates outside the bitmap, and GetPixel then
                // throws ArgumentOutOfRangeException.
                var p = ExtentHelper.ToScreenCoordinate(map.CurrentExtent, x, y, map.Width, map.Height);
                return bitmap.GetPixel((int)p.X, (int)p.Y);
            }
        });

        /// <summary>
        /// One type implements all three interfaces, so the same class can fill every list
        /// ShowScenarioDifference takes. Data returns the row itself, and GeometryWKB is set only
        /// where a row must bring its own geometry.
        /// </summary>
        private sealed class Row : IScenarioDifferenceItem, IScenarioDifferenceRow, IMUGeomData
        {
            public string TableName { get; set; }

            public string MUID { get; set; }

            public object Data => this;

            public byte[] GeometryWKB { get; set; }
        }

        [Fact]
        public void ExtentsOfTheDataAndOfTheMap()
        {
            _host.Reopen();
            // Width and centre Y are compared with HostFixture.Near rather than exactly, because
            // the accessor's Rectangle is rebuilt into a RectangleShape through Box.
            var current = Box(Accessor(a => a.CurrentMapExtent));
            HostFixture.Near(Extent().Width, current.Width);
            HostFixture.Near(Extent().GetCenterPoint().Y, current.GetCenterPoint().Y);
            // In the default model the full data extent must cover the node and catchment tables
            // but not mw_Pipe. The extent is therefore expected to come only from tables of the
            // active model.
            var data = Box(Accessor(a => a.MapDbDataFullExtent));
            Assert.True(data.Contains(Box("msm_Node")) && data.Contains(Box("msm_Catchment")));
            Assert.False(data.Contains(Box("mw_Pipe")));
            // Switching to the water-distribution model reverses this. The WD tables are covered
            // and msm_Catchment is not, and the initial view starts on WD data.
            _host.Reopen(MUModelOption.WaterDistribution);
            Assert.True(Extent().Contains(Box("mw_Tank")), "the WD map starts on the WD data");
            data = Box(Accessor(a => a.MapDbDataFullExtent));
            Assert.True(data.Contains(Box("mw_Pipe")) && data.Contains(Box("mw_Junction")));
            Assert.False(data.Contains(Box("msm_Catchment")));
            // Reopens in the default model so that later tests in the shared fixture do not start
            // in WD.
            _host.Reopen();
        }

        [Fact]
        public void SetGetAndClearTheSelectionShownOnTheMap()
        {
            _host.Reopen();
            Accessor(a => a.SetSelectionMuids("msm_Node", new List<string> { "Node_1", "Node_2" }));
            Assert.Equal(new[] { "Node_1", "Node_2" }, Accessor(a => a.GetSelectedMuids("msm_Node")).OrderBy(m => m));
            // Counts points across all multipoint features of the static selection layer. Two
            // selected nodes must give 2, however the layer groups them into features.
            Assert.Equal(2, _host.Ui(() => MapToolSelectorBase.MapSelectionLayer.InternalFeatures.Sum(f => ((MultipointShape)f.GetShape()).Points.Count)));
            // Dictionary overload: selects per table in a single call.
            Accessor(a => a.SetSelectionMuids(new Dictionary<string, List<string>> { { "msm_Link", new List<string> { "Link_3" } } }));
            Assert.Equal(new[] { "Link_3" }, Accessor(a => a.GetSelectedMuids("msm_Link")));
            // Clearing one table leaves the others. The parameterless ClearSelection empties every
            // table and the selection layer itself.
            Accessor(a => a.ClearSelection("msm_Link"));
            Assert.Empty(Accessor(a => a.GetSelectedMuids("msm_Link")));
            Accessor(a => a.ClearSelection());
            Assert.Empty(Accessor(a => a.GetSelectedMuids("msm_Node")));
            Assert.Empty(_host.Ui(() => MapToolSelectorBase.MapSelectionLayer.InternalFeatures));
        }

        [Fact]
        public void HighlightAndRemoveHighlights()
        {
            _host.Reopen();
            var layer = OverlayLayer("HighLightOverlay", "HighLightLayer");
            // Both Highlight overloads add to the same layer instead of replacing it, so keys from
            // both calls appear together.
            Assert.True(Accessor(a => a.Highlight("msm_Node", new List<string> { "Node_1", "Node_2" })));
            Assert.True(Accessor(a => a.Highlight(new List<KeyValuePair<string, List<string>>> { new KeyValuePair<string, List<string>>("msm_Link", new List<string> { "Link_1" }) })));
            Assert.Equal(new[] { "msm_LinkLink_1", "msm_NodeNode_1", "msm_NodeNode_2" }, Keys(layer));
            // Three removal granularities follow: listed MUIDs of one table, a whole table, then
            // everything.
            Accessor(a => a.RemoveHighlight("msm_Node", new List<string> { "Node_1" }));
            Assert.Equal(new[] { "msm_LinkLink_1", "msm_NodeNode_2" }, Keys(layer));
            Accessor(a => a.RemoveHighlight("msm_Link"));
            Assert.Equal(new[] { "msm_NodeNode_2" }, Keys(layer));
            Accessor(a => a.RemoveHighlight());
            Assert.Empty(Keys(layer));
        }

        [Fact]
        public void HighlightFeaturesOfALayerWithoutDatabase()
        {
            _host.Reopen();
            // Two adjacent 100×100 parcels in a layer with no database table behind it, identified
            // only by feature Id.
            var parcels = new InMemoryFeatureLayer();
            parcels.InternalFeatures.Add(new Feature(new RectangleShape(500000, 6200100, 500100, 6200000)) { Id = "P1" });
            parcels.InternalFeatures.Add(new Feature(new RectangleShape(500100, 6200100, 500200, 6200000)) { Id = "P2" });
            var custom = _host.Ui(() => ActiveModel.MapPresenter.CustomOverlaysManager.CustomOverlays);
            // Registers the layer as a custom overlay named "Parcels". The service finds it by
            // that name, and highlight keys use it as prefix, giving "ParcelsP2".
            _host.Ui(() => custom.Add("Parcels", new LayerOverlay { Layers = { parcels } }));
            var layer = OverlayLayer("HighLightOverlay", "HighLightLayer");
            Assert.True(Accessor(a => a.HighlightNonDbFeatures("Parcels", new List<string> { "P2" })));
            Assert.Equal(new[] { "ParcelsP2" }, Keys(layer));
            Assert.Equal(new[] { "Parcels" }, Layers(l => l.GetNonDbSelectableLayerNames()));
            Assert.Equal(new[] { "Parcels" }, Layers(l => l.GetCustomLayerNames()));
            // Returns every feature of the layer (2), not only the highlighted one.
            Assert.Equal(2, Layers(l => l.GetNonDbSelectableLayerFeatures("Parcels")).Count);
            Accessor(a => a.RemoveHighlight());
            Assert.Empty(Keys(layer));
            // Removes the custom overlay so it does not linger in the shared fixture.
            _host.Ui(() => custom.Remove("Parcels"));
        }
        [Fact]
        public void ScenarioDifferenceShownAndRemoved()
        {
            _host.Reopen();
            var layer = OverlayLayer("SceDiffOverlay", "SceDiffLayer");
            // Sampled where the third row's geometry places a point, so the drawn difference
            // changes this pixel.
            var before = Pixel(500600, 6200500);
            Accessor(a => a.ShowScenarioDifference(
                new List<IScenarioDifferenceItem> { new Row { TableName = "msm_Node", MUID = "Node_1" } },
                new List<IScenarioDifferenceRow> { new Row { TableName = "msm_Link", MUID = "Link_1" } },
                new List<IScenarioDifferenceRow> { new Row { TableName = "msm_Node", MUID = "Node_11", GeometryWKB = new PointShape(500600, 6200500).GetWellKnownBinary() } }));
            // Each list yields one feature tagged in its SceDiff column. Sorted, the three tags
            // are Added, Deleted and Updated.
            Assert.Equal(new[] { "Added", "Deleted", "Updated" }, _host.Ui(() => layer.InternalFeatures.Select(f => f.ColumnValues["SceDiff"]).OrderBy(v => v).ToArray()));
            Assert.NotEqual(before, Pixel(500600, 6200500));
            Accessor(a => a.RemoveScenarioDifference());
            Assert.Empty(Keys(layer));
            // After removal the pixel must return to its original colour, so the difference
            // overlay is really cleared from the drawing, not only from the layer.
            Assert.Equal(before, Pixel(500600, 6200500));
        }

        [Fact]
        public void TrackPolygonAddedDisplayedAndRemoved()
        {
            _host.Reopen();
            // Track shapes live in the map's track overlay, not in the highlight overlay.
            var track = _host.Ui(() => _host.Map.TrackOverlay.TrackShapeLayer);
            var before = Pixel(500650, 6200550);
            Accessor(a => a.AddTrackPolygon(new RectangleShape(500600, 6200600, 500700, 6200500).GetWellKnownBinary()));
            // AddTrackPolygon does not redraw by itself. The pixel inside the polygon only changes
            // after RefreshMap(true, true).
            Assert.Equal(before, Pixel(500650, 6200550));
            Accessor(a => a.RefreshMap(true, true));
            Assert.NotEqual(before, Pixel(500650, 6200550));
            // With false the triangle is added next to the existing polygon, giving 2 features.
            // The default argument on the next call leaves only 1.
            Accessor(a => a.DisplayTrackPolygon(new[] { new Point2D(500100, 6200600), new Point2D(500200, 6200600), new Point2D(500150, 6200700) }, false));
            Assert.Equal(2, _host.Ui(() => track.InternalFeatures.Count));
            Accessor(a => a.DisplayTrackPolygon(new[] { new Point2D(500100, 6200600), new Point2D(500200, 6200600), new Point2D(500150, 6200700) }));
            Assert.Equal(1, _host.Ui(() => track.InternalFeatures.Count));
            Accessor(a => a.RemoveTrackPolygon());
            Assert.Equal(0, _host.Ui(() => track.InternalFeatures.Count));
            // RemoveTrackPolygon clears the layer and the map is redrawn without it.
            Assert.Equal(before, Pixel(500650, 6200550));
        }

        /// <summary>
        /// Expected polygon text is "x,y" pairs separated by ';', ending with the first point
        /// again. A right click cancels and yields an empty string.
        /// </summary>
        [Theory]
        [InlineData(false, "500100,6200600;500300,6200600;500300,6200800;500100,6200600")]
        [InlineData(true, "")]
        public void DrawPolygonSelectionWaitsForTheUserPolygon(bool cancel, string expected)
        {
            _host.Reopen();
            // Resolved once, because the call below runs through Shell.BeginInvoke on the shell's
            // thread. DrawPolygonSelection only returns after the user finishes the polygon, so
            // the test thread meanwhile sends the clicks.
            var accessor = _host.Ui(() => _host.Shell.RootWorkItem.Services.Get<IMapViewAccessor>());
            // The user's culture, here a German one, is the same after the selection as before.
            var drawing = _host.Shell.BeginInvoke(new Func<string>(() =>
            {
                var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                // de-DE uses a comma as decimal separator. The invariant parse and the ','
                // coordinate split below therefore only succeed if the polygon text is formatted
                // independently of the current culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                // Appends the culture name seen after the call, so the test can check the method
                // put the thread's culture back.
                try { return accessor.DrawPolygonSelection() + "|" + System.Threading.Thread.CurrentThread.CurrentCulture.Name; }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            }));
            _host.MouseClick(500100, 6200600);
            _host.MouseClick(500300, 6200600);
            if (cancel)
                _host.MouseClick(500300, 6200800, MouseButtons.Right);
            else
                _host.MouseDoubleClick(500300, 6200800);
            // EndInvoke blocks until the delegate has returned its combined string.
            var result = ((string)_host.Shell.EndInvoke(drawing)).Split('|');
            Assert.Equal("de-DE", result[1]);
            var polygon = result[0];
            // Rounds each coordinate to the nearest 10 to absorb pixel-to-world error. For
            // example, 500299.7 / 10 = 50029.97 rounds to 50030, times 10 gives 500300.
            var rounded = string.Join(";", polygon.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => string.Join(",", p.Split(',').Select(v => Math.Round(double.Parse(v, System.Globalization.CultureInfo.InvariantCulture) / 10) * 10))));
            Assert.Equal(expected, rounded);
            Accessor(a => a.RemoveTrackPolygon());
            _host.Reopen();
        }

        [Fact]
        public void DisableAndEnableTheMapTools()
        {
            _host.Reopen();
            // Counts visible ToolStrips hosted in the dock controls. More than two counts as the
            // map tool toolbars being shown.
            Func<bool> toolbarShown = () => _host.Ui(() => HostFixture.Controls(_host.Shell).OfType<DevExpress.XtraBars.BarDockControl>().SelectMany(d => d.Controls.OfType<ToolStrip>()).Count(t => t.Visible) > 2);
            Assert.True(toolbarShown());
            Accessor(a => a.DisableMapTools());
            Assert.False(toolbarShown());
            // Reads the non-public static CurrentTool by reflection. Null means disabling also
            // deactivated the running tool.
            Assert.Null(_host.Ui(() => typeof(MapToolBase).GetField("CurrentTool", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)));
            Accessor(a => a.EnableMapTools());
            Assert.True(toolbarShown());
            _host.Reopen();
        }

        [Fact]
        public void CatchmentGapsAndOverlapsDrawnAndToggledOff()
        {
            _host.Reopen();
            var table = _host.Ui(() => _host.Shell.DataTables["msm_Catchment"]);
            // Turns flat offset pairs into points relative to (500000, 6200000). For example,
            // {600, 400} becomes (500600, 6200400).
            Func<double[], List<Point2D>> ring = xy => Enumerable.Range(0, xy.Length / 2).Select(i => new Point2D(500000 + xy[2 * i], 6200000 + xy[2 * i + 1])).ToList();
            _host.Ui(() =>
            {
                // InsertByCommand takes the MUID by ref, so each name needs its own variable.
                string a = "Gap_A", b = "Gap_B", c = "Lap_C";
                // Gap_A spans 600..900 × 400..600 with a notch 650..900 × 450..550. Gap_B fills
                // 850..900 of the notch, leaving an empty 650..850 × 450..550. That gap has width
                // 200 and centre x 500750, as asserted below.
                table.InsertByCommand(ref a, ring(new double[] { 600, 400, 900, 400, 900, 450, 650, 450, 650, 550, 900, 550, 900, 600, 600, 600, 600, 400 }));
                table.InsertByCommand(ref b, ring(new double[] { 850, 450, 900, 450, 900, 550, 850, 550, 850, 450 }));
                table.InsertByCommand(ref c, ring(new double[] { 150, 450, 200, 450, 200, 500, 150, 500, 150, 450 }));
            });
            var layer = OverlayLayer("HighLightOverlay", "HighLightLayer");
            Accessor(a => a.DrawCatchmentGaps());
            Assert.Equal(new[] { "Gap0" }, Keys(layer));
            var gap = _host.Ui(() => layer.InternalFeatures["Gap0"].GetBoundingBox());
            HostFixture.Near(500750, gap.GetCenterPoint().X);
            HostFixture.Near(200, gap.Width, 2);
            Accessor(a => a.DrawCatchmentOverlaps());
            // Only "Lap" features with at least one polygon are counted, since the layer may also
            // hold overlap features whose multipolygon is empty.
            var laps = _host.Ui(() => layer.InternalFeatures.Where(f => f.Id.StartsWith("Lap") && ((MultipolygonShape)f.GetShape()).Polygons.Count > 0).Select(f => f.GetBoundingBox()).ToList());
            Assert.Single(laps);
            HostFixture.Near(20, laps[0].Width);
            HostFixture.Near(50, laps[0].Height);
            // Calling DrawCatchmentGaps again toggles the gaps off while the overlaps stay. A
            // second DrawCatchmentOverlaps then leaves the layer empty.
            Accessor(a => a.DrawCatchmentGaps());
            Assert.DoesNotContain("Gap0", Keys(layer));
            Assert.NotEmpty(Keys(layer));
            Accessor(a => a.DrawCatchmentOverlaps());
            Assert.Empty(Keys(layer));
        }
        [Fact]
        public void ZoomAndPanToALayerARectangleTheSelectionAndAFeature()
        {
            _host.Reopen();
            Layers(l => l.ZoomTo("CatchmentsLayer"));
            var e = Extent();
            // Zooming to a layer fits its data extent; width under 600 shows it fits catchments,
            // not the whole map.
            Assert.True(e.Contains(Box("msm_Catchment")) && e.Width < 600);
            // Panning keeps the width and only moves the centre, here onto the pumps at x 500550.
            Layers(l => l.PanTo("PumpsLayer"));
            HostFixture.Near(500550, Extent().GetCenterPoint().X);
            HostFixture.Near(e.Width, Extent().Width);
            // An unknown layer name leaves the view where it was.
            Layers(l => l.ZoomTo("NoSuchLayer"));
            HostFixture.Near(500550, Extent().GetCenterPoint().X);
            Layers(l => l.ZoomTo(new Rectangle(new Point2D(500000, 6200000), new Point2D(500100, 6200100))));
            // Height under 101 shows the zoom fits the 100×100 rectangle rather than just
            // containing it.
            Assert.True(Extent().Contains(new RectangleShape(500000, 6200100, 500100, 6200000)) && Extent().Height < 101);
            Layers(l => l.PanTo(new Rectangle(new Point2D(500400, 6200400), new Point2D(500600, 6200600))));
            HostFixture.Near(500500, Extent().GetCenterPoint().X);
            Accessor(a => a.SetSelectionMuids("msm_Link", new List<string> { "Link_3" }));
            Layers(l => l.ZoomToSelection());
            // The link bounding box is clipped to 500300..500400 × 6200300..6200350, and the new
            // extent must contain that part. The centre x of 500350 is asserted next.
            Assert.True(Extent().Contains(Box("msm_Link").GetIntersection(new RectangleShape(500300, 6200350, 500400, 6200300))));
            HostFixture.Near(500350, Extent().GetCenterPoint().X);
            Layers(l => l.ZoomTo("LinksLayer"));
            // Starting from the whole links layer, panning to the selection recentres on the
            // selected link without zooming.
            Layers(l => l.PanToSelection());
            HostFixture.Near(500350, Extent().GetCenterPoint().X);
            Layers(l => l.ZoomToFeature("msm_Catchment", "Catchment_3"));
            Assert.True(Extent().Contains(new RectangleShape(500250, 6200480, 500400, 6200390)) && Extent().Width < 400);
            Layers(l => l.PanToFeature("msm_Node", "Node_10"));
            // Panning to a single node centres exactly on it, at (500150, 6200100).
            HostFixture.Near(500150, Extent().GetCenterPoint().X);
            HostFixture.Near(6200100, Extent().GetCenterPoint().Y);
        }

        [Fact]
        public void LayerNamesTablesAndTheMapBitmap()
        {
            _host.Reopen();
            Assert.Equal("msm_Node", Layers(l => l.GetDbTableNameByLayerName("NodesLayer")));
            // Unknown names give null or empty results rather than exceptions. The database
            // NodesLayer has no file path.
            Assert.Null(Layers(l => l.GetDbTableNameByLayerName("NoSuchLayer")));
            Assert.Empty(Layers(l => l.GetMzLayerNames()));
            Assert.Empty(Layers(l => l.GetRasterLayerNames()));
            Assert.Null(Layers(l => l.GetRasterLayerData("NoSuchLayer")));
            Assert.Empty(Layers(l => l.GetNonDbSelectedFeatures("NoSuchLayer")));
            Assert.Null(Layers(l => l.GetLayerFilePath("NodesLayer")));
            Assert.Null(Layers(l => l.GetLayerFilePath(null)));
            var size = _host.Ui(() => _host.Map.Size);
            // The Bitmap property returns a new image of the control's size, so the test disposes
            // it.
            using (var bitmap = (System.Drawing.Bitmap)Layers(l => l.Bitmap))
            {
                Assert.Equal(size, bitmap.Size);
                var node = _host.Ui(() => ExtentHelper.ToScreenCoordinate(_host.Map.CurrentExtent, 500300, 6200350, size.Width, size.Height));
                // The pixel at a node must differ from a left-edge pixel, so the image really
                // contains drawn features.
                Assert.NotEqual(bitmap.GetPixel(5, size.Height / 2), bitmap.GetPixel((int)node.X, (int)node.Y));
            }
        }

        [Fact]
        public void FloodingLayersReset()
        {
            _host.Reopen();
            var flooding = _host.Ui(() => ActiveModel.MapPresenter.CsMapManager.FloodingMapManager);
            var grid = new GridTopoData();
            var f = NetTopologySuite.Geometries.GeometryFactory.Default;
            // GeometryWrap.Wrap converts the NTS line strings for the grid. One horizontal and one
            // vertical line give 2 grid features.
            grid.HorizantalLines.Add((GeoAPI.Geometries.ILineString)GeometryWrap.Wrap(f.CreateLineString(new[] { new Coordinate(500000, 6200600), new Coordinate(500200, 6200600) })));
            grid.VerticalLines.Add((GeoAPI.Geometries.ILineString)GeometryWrap.Wrap(f.CreateLineString(new[] { new Coordinate(500100, 6200550), new Coordinate(500100, 6200650) })));
            Layers(l => l.ResetGridLayer(grid));
            Assert.Equal(2, _host.Ui(() => flooding.GridLayer.InternalFeatures.Count));
            // A single triangle of three coordinates is expected to give 3 mesh features.
            var mesh = new MeshTopoData(new[] { new[] { new Coordinate(500000, 6200600), new Coordinate(500100, 6200600), new Coordinate(500050, 6200700) } });
            Layers(l => l.ResetMeshLayer(mesh));
            Assert.Equal(3, _host.Ui(() => flooding.MeshLayer.InternalFeatures.Count));
            var boundaries = _host.Ui(() => _host.Shell.Flooding.M21FMContainer.Boundaries);
            _host.Ui(() =>
            {
                // A point boundary source placed inside the triangle's area.
                var b = boundaries.CreateItemObj("Source_1");
                b.BndType = Boundary2DType.Point;
                b.SourceX = 500050;
                b.SourceY = 6200650;
                boundaries.AddBoundary(b);
            });
            Layers(l => l.ResetMeshBoundaryLayer(boundaries));
            Assert.Equal(new[] { "Source_1" }, Ids(_host.Ui(() => flooding.MeshBoundary2DLayer)));
            var arcs = _host.Ui(() => _host.Shell.Flooding.MeshDefinition.Arcs);
            // An arc far outside everything else, so the work area must grow to exactly this arc's
            // extent: 499000..502000 × 6199000..6202000.
            _host.Ui(() => arcs.AddArc("Arc_Far", GeometryWrap.Wrap(f.CreateLineString(new[] { new Coordinate(499000, 6199000), new Coordinate(502000, 6202000) })), 0));
            double x0 = 0, y0 = 0, x1 = 0, y1 = 0;
            Assert.True(Layers(l => l.GetMeshWrokArea(out x0, out y0, out x1, out y1)));
            Assert.Equal(new[] { 499000.0, 6199000, 502000, 6202000 }, new[] { x0, y0, x1, y1 });
            _host.Ui(() => arcs.RemoveArc("Arc_Far"));
            // Null resets the grid and mesh layers. The boundary layer is cleared by resetting it
            // after the boundary's removal, and all three layers end empty.
            Layers(l => l.ResetGridLayer(null));
            Layers(l => l.ResetMeshLayer(null));
            _host.Ui(() => boundaries.RemoveBoundary("Source_1"));
            Layers(l => l.ResetMeshBoundaryLayer(boundaries));
            Assert.Equal(0, _host.Ui(() => flooding.GridLayer.InternalFeatures.Count + flooding.MeshLayer.InternalFeatures.Count + flooding.MeshBoundary2DLayer.InternalFeatures.Count));
        }

        [Fact]
        public void Dfs2SamplingThroughItsPlainStandIn()
        {
            _host.Reopen();
            // GetTempFileName creates an empty file. A path that does not exist throws
            // FileNotFoundException, and the empty file is still refused with some exception.
            var file = Path.GetTempFileName();
            var layers = _host.Shell.RootWorkItem.Services.Get<IMapViewLayers>();
            Assert.Throws<FileNotFoundException>(() => layers.ReadFile(file + ".missing.dfs2", 1, 0));
            Assert.ThrowsAny<Exception>(() => layers.ReadFile(file, 1, 0));
            // After the failed reads, Dx is 0 and both sampling methods return the delete value
            // instead of a number.
            Assert.Equal(0, Layers(l => l.GetDx));
            Assert.Equal(Layers(l => l.GetDeleteValue), Layers(l => l.GetCellValue(500100, 6200100)));
            Assert.Equal(Layers(l => l.GetDeleteValue), Layers(l => l.GetInterpolatedValue(500100, 6200100)));
            File.Delete(file);
        }
        [Fact]
        public void SelectionOfATableTheMapDoesNotShowIsIgnoredAndAnEmptyListClearsTheTable()
        {
            _host.Reopen();
            Accessor(a => a.SetSelectionMuids("msm_Node", new List<string> { "Node_1" }));
            // mw_Junction is not shown in the default model, so this selection is ignored and does
            // not disturb msm_Node.
            Accessor(a => a.SetSelectionMuids("mw_Junction", new List<string> { "Junction_1" }));
            Assert.Empty(Accessor(a => a.GetSelectedMuids("mw_Junction")));
            Assert.Equal(new[] { "Node_1" }, Accessor(a => a.GetSelectedMuids("msm_Node")));
            // An empty list clears that table's selection and removes its points from the
            // selection layer.
            Accessor(a => a.SetSelectionMuids("msm_Node", new List<string>()));
            Assert.Empty(Accessor(a => a.GetSelectedMuids("msm_Node")));
            Assert.Empty(_host.Ui(() => MapToolSelectorBase.MapSelectionLayer.InternalFeatures));
        }

        [Fact]
        public void HighlightsAreNotRepeatedAndMissingArgumentsAreRefused()
        {
            _host.Reopen();
            var layer = OverlayLayer("HighLightOverlay", "HighLightLayer");
            Accessor(a => a.Highlight("msm_Node", new List<string> { "Node_1" }));
            // Passing false adds only Node_3. Node_1 already has a key, so the layer holds one key
            // per highlighted row.
            Accessor(a => a.Highlight("msm_Node", new List<string> { "Node_1", "Node_3" }, false));
            Assert.Equal(new[] { "msm_NodeNode_1", "msm_NodeNode_3" }, Keys(layer));
            // A null list is refused with false rather than an exception, for both database and
            // non-database layers.
            Assert.False(Accessor(a => a.Highlight("msm_Node", null)));
            Assert.False(Accessor(a => a.HighlightNonDbFeatures("Parcels", null)));
            Accessor(a => a.RemoveHighlight());
        }

        [Fact]
        public void ZoomingToNothingLeavesTheMapAsItIs()
        {
            _host.Reopen();
            var before = Extent();
            // With nothing selected, no such table or a null rectangle, none of these calls moves
            // or rescales the view.
            Layers(l => l.ZoomToSelection());
            Layers(l => l.PanToSelection());
            Layers(l => l.ZoomToFeature("no_table", "X"));
            Layers(l => l.ZoomTo((Rectangle)null));
            HostFixture.Near(before.Width, Extent().Width);
            HostFixture.Near(before.GetCenterPoint().X, Extent().GetCenterPoint().X);
        }
    }
}
