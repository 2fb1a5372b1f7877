/*
 * Tests that drive the map view inside a shared host the way a user or another module would: they
 * toggle ribbon check boxes, click context menu items, fire symbology event topics and move the
 * mouse, then check the overlays, layers and features that the presenter's managers hold. Every
 * read and write of UI state goes through _host.Ui so that it runs on the UI thread. All tests
 * share one host, so a test that changes the model, the projection, the extent or a toggle puts it
 * back at its end, usually with _host.Reopen() or "Full Extent". Values that are checked after
 * cleanup are captured first, and the assertions come after the cleanup, so a failing check does
 * not leave the host changed for later tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.MapView.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.Navigator.Interface.Services;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.SharedComponents;
using LANNOLOR.Welrilio.Tools.Interface.Services;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>
    /// Every test class in the "Host" collection gets the same HostFixture instance, and xUnit runs
    /// the tests of a collection one after another, which the shared map state relies on.
    /// </summary>
    [Collection("Host")]
    public class AdornmentsAndLayersTests
    {
        private readonly HostFixture _host;

        public AdornmentsAndLayersTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// Read anew on the UI thread each time, because Reopen can replace the active model and
        /// with it the presenter.
        /// </summary>
        private MapViewPresenter Presenter => _host.Ui(() => ActiveModel.MapPresenter);

        /// <summary>Clicks the ribbon check box with the caption, as the user does.</summary>
        private void Check(string caption)
        {
            _host.Ui(() =>
            {
                var box = HostFixture.Controls(_host.Shell).OfType<CheckBox>().Single(c => c.Text == caption && c.Enabled);
                // Control.OnClick is protected, so it is called through reflection; this raises
                // Click just as a mouse click would and runs the toggle handler. Single throws
                // when no enabled box, or more than one, has the caption, which makes a renamed or
                // disabled ribbon item fail the test.
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { EventArgs.Empty });
            });
        }

        /// <summary>Clicks the map's context menu item with the caption.</summary>
        private void ContextMenu(string caption)
        {
            // Single makes a missing or duplicated caption fail the test. PerformClick runs the
            // item's click handlers without the menu having to be opened.
            _host.Ui(() => _host.Map.ContextMenuStrip.Items.OfType<ToolStripItem>().Single(i => i.Text == caption).PerformClick());
        }

        /// <summary>Sends changed symbology nodes to the map, as the symbology module does.</summary>
        private void Symbology(string key, IProjectData node)
        {
            // Fired with global scope and a dictionary of one entry, keyed by the layer name that
            // the map later uses in GetTargetOverlay and GetSelectablelayer.
            _host.Ui(() => _host.Shell.RootWorkItem.EventTopics["topic://Symbology/SymbologySettingModified"].Fire(this,
                new DataEventArgs<Dictionary<string, IProjectData>>(new Dictionary<string, IProjectData> { { key, node } }), null, PublicationScope.Global));
        }

        /// <summary>Removes custom layers from the map, as the symbology module does.</summary>
        private void RemoveLayer(string key)
        {
            // A null node under the key is the removal request; the same key must be passed as in
            // the Symbology call that added the layer.
            _host.Ui(() => _host.Shell.RootWorkItem.EventTopics["topic://SymbologyViewModule/SymbologyRemoveLayerEvent"].Fire(this,
                new DataEventArgs<Dictionary<string, IProjectData>>(new Dictionary<string, IProjectData> { { key, null } }), null, PublicationScope.Global));
        }

        private static string TempFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so every call gets a new, empty
            // folder and tests never see each other's files.
            var folder = Path.Combine(Path.GetTempPath(), "MapViewTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private PointShape World(float screenX, float screenY)
        {
            // Converts a pixel of the map control to world coordinates for the current extent and
            // control size. The tests need this because _host.MouseDrag takes world coordinates
            // while the adornments are placed in pixels.
            return _host.Ui(() => ExtentHelper.ToWorldCoordinate(_host.Map.CurrentExtent, screenX, screenY, _host.Map.Width, _host.Map.Height));
        }

        [Fact]
        public void AdornmentChecksShowAndHideTheLegendScaleBarCompassAndGrid()
        {
            // Each Check is a toggle: in the first round the legend and the grid are turned on and
            // the scale bar and compass are turned off, which means the last two start out
            // visible. The second round flips all four back.
            var adornments = Presenter.AdornmentsManager;
            var grid = Presenter.BackgroundMapManager.MzGeoGridOverlay;
            Check("Show legend");
            // The legend must list the catchments layer of the opened model as well as being
            // visible.
            Assert.True(_host.Ui(() => adornments.LegendLayer.IsVisible && adornments.LegendLayer.LegendItems.Contains("CatchmentsLayer")));
            Check("Show scale bar");
            Check("Show combass");
            Check("Show long/lat grid");
            Assert.False(_host.Ui(() => adornments.ScaleBarLayer.IsVisible || adornments.CompassLayer.IsVisible));
            // The grid overlay must also have been added to the map's overlays, not just made
            // visible.
            Assert.True(_host.Ui(() => grid.IsVisible && _host.Map.Overlays.Contains(grid)));
            Check("Show legend");
            Check("Show scale bar");
            Check("Show combass");
            Check("Show long/lat grid");
            Assert.True(_host.Ui(() => !adornments.LegendLayer.IsVisible && adornments.ScaleBarLayer.IsVisible && adornments.CompassLayer.IsVisible && !grid.IsVisible));
        }

        [Fact]
        public void TheShownLegendIsDraggedAndAPressBesideItPansTheMap()
        {
            var legend = Presenter.AdornmentsManager.LegendLayer;
            Check("Show legend");
            // The legend's centre in pixels, from its offset plus half its size.
            var x = _host.Ui(() => legend.XOffsetInPixel + legend.Width / 2);
            var y = _host.Ui(() => legend.YOffsetInPixel + legend.Height / 2);
            var extent = _host.Ui(() => _host.Map.CurrentExtent);
            var from = World(x, y);
            var to = World(x + 100, y - 50);
            // Dragging from the legend's centre by +100, -50 pixels must move the legend by
            // exactly that much (precision 0) and leave the extent unchanged to six digits, so the
            // legend takes the drag and the map does not pan.
            _host.MouseDrag(from.X, from.Y, to.X, to.Y, click: true);
            Assert.Equal(x + 100, _host.Ui(() => legend.XOffsetInPixel + legend.Width / 2), 0);
            Assert.Equal(y - 50, _host.Ui(() => legend.YOffsetInPixel + legend.Height / 2), 0);
            Assert.Equal(extent.UpperLeftPoint.X, _host.Ui(() => _host.Map.CurrentExtent.UpperLeftPoint.X), 6);

            // A press 300 pixels right of and 200 above the legend's centre misses it, so this
            // drag pans the map and the legend stays where it was left.
            from = World(x + 300, y - 200);
            to = World(x + 350, y - 200);
            _host.MouseDrag(from.X, from.Y, to.X, to.Y, click: true);
            Assert.Equal(x + 100, _host.Ui(() => legend.XOffsetInPixel + legend.Width / 2), 0);
            Assert.NotEqual(extent.UpperLeftPoint.X, _host.Ui(() => _host.Map.CurrentExtent.UpperLeftPoint.X), 6);
            // Hides the legend again and restores the extent for the tests that follow.
            Check("Show legend");
            _host.Click("Full Extent");
        }

        [Fact]
        public void TheBackgroundMapChoiceOfTheSymbologyShowsOneBackground()
        {
            var background = Presenter.BackgroundMapManager;
            // Single makes the test fail unless the background overlay holds exactly one
            // BingMapsLayer.
            var bing = _host.Ui(() => background.BackgroundMapOverlay.Layers.OfType<BingMapsLayer>().Single());
            var google = background.GoogleMapOvelay;
            // Each choice must leave exactly one background visible; with BackgroundMapNone both
            // stay hidden even though MapVisible is true.
            Symbology("BackgroundMap", new ProjectBackgroundMapData { MapType = BackgroundMapType.BackgroundMapBing, MapVisible = true });
            Assert.True(_host.Ui(() => background.BackgroundMapOverlay.IsVisible && bing.IsVisible && !google.IsVisible));
            Symbology("BackgroundMap", new ProjectBackgroundMapData { MapType = BackgroundMapType.BackgroundMapGoogle, MapVisible = true });
            Assert.True(_host.Ui(() => !background.BackgroundMapOverlay.IsVisible && !bing.IsVisible && google.IsVisible));
            Symbology("BackgroundMap", new ProjectBackgroundMapData { MapType = BackgroundMapType.BackgroundMapNone, MapVisible = true });
            Assert.True(_host.Ui(() => !background.BackgroundMapOverlay.IsVisible && !bing.IsVisible && !google.IsVisible));
        }

        [Fact]
        public void TheWorldShapefileBackgroundIsDrawnInTheProjectProjection()
        {
            // The cast to SetupDataAccessor is needed to set MapProjection, which the test reads
            // as the project's projection; Reopen makes the map pick it up.
            var setup = (SetupDataAccessor)_host.Shell.RootWorkItem.Services.Get<ISetupDataAccessor>();
            // A WKT definition of UTM zone 32N on ETRS 1989, in metres, so the coordinates used
            // below are easting and northing.
            setup.MapProjection = "PROJCS[\"ETRS_1989_UTM_Zone_32N\",GEOGCS[\"GCS_ETRS_1989\",DATUM[\"D_ETRS_1989\",SPHEROID[\"GRS_1980\",6378137.0,298.257222101]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"False_Easting\",500000.0],PARAMETER[\"False_Northing\",0.0],PARAMETER[\"Central_Meridian\",9.0],PARAMETER[\"Scale_Factor\",0.9996],PARAMETER[\"Latitude_Of_Origin\",0.0],UNIT[\"Meter\",1.0]]";
            _host.Reopen();
            var background = Presenter.BackgroundMapManager;
            var world = background.ShapeFileLayer;
            Symbology("BackgroundMap", new ProjectBackgroundMapData { MapType = BackgroundMapType.Shapefile, ShapeFileColorRamp = true, MapVisible = true });
            // With ShapeFileColorRamp set, the second custom style of the world layer must be
            // active.
            Assert.True(_host.Ui(() => world.IsVisible && background.BackgroundMapOverlay.IsVisible && world.ZoomLevelSet.ZoomLevel01.CustomStyles[1].IsActive));
            // After reprojection, the country polygon named Denmark must contain the projected
            // point (500500, 6200500), which shows that the features were drawn in the project
            // projection and not in their source coordinates.
            Assert.True(_host.Ui(() => world.InternalFeatures.Single(f => f.ColumnValues["CNTRY_NAME"] == "Denmark").GetShape().Contains(new PointShape(500500, 6200500))));
            // The world layer must also be shared with the mini map adornment.
            Assert.Contains(world, _host.Ui(() => Presenter.AdornmentsManager.MiniMapAdornmentLayer.Layers));
            Symbology("BackgroundMap", new ProjectBackgroundMapData { MapType = BackgroundMapType.Shapefile, MapVisible = false });
            Assert.False(_host.Ui(() => world.IsVisible || background.BackgroundMapOverlay.IsVisible));
            // Clears the projection and reopens so later tests use the default.
            setup.MapProjection = string.Empty;
            _host.Reopen();
        }

        [Fact]
        public void AShapefileLayerOfTheSymbologyIsDrawnSelectableHiddenAndRemoved()
        {
            var file = Path.Combine(TempFolder(), "parcels.shp");
            var factory = new NetTopologySuite.Geometries.GeometryFactory();
            // Writes two 50 by 50 m squares with their lower left corners at x 500100 and 500300
            // and y 6200100, named "P500100" and "P500300", which gives the two selectable
            // features checked below.
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(new[] { 500100, 500300 }.Select(x => new NetTopologySuite.Features.Feature(
                factory.ToGeometry(new NetTopologySuite.Geometries.Envelope(x, x + 50, 6200100, 6200150)),
                new NetTopologySuite.Features.AttributesTable { { "Name", "P" + x } })), file);
            var manager = Presenter.CustomOverlaysManager;
            Symbology("Parcels", new ProjectFeatureFileData { LayerCatogary = LayerCatogary.CSShapFile, FileName = file });
            var overlay = _host.Ui(() => manager.GetTargetOverlay("Parcels"));
            Assert.True(_host.Ui(() => overlay.IsVisible && _host.Map.Overlays.Contains(overlay)));
            Assert.Equal(2, _host.Ui(() => manager.GetSelectablelayer("Parcels").InternalFeatures.Count));
            // The layer must also be offered as a selectable layer that is not backed by the
            // database.
            Assert.Contains("Parcels", _host.Ui(() => _host.Shell.RootWorkItem.Services.Get<IMapViewLayers>().GetNonDbSelectableLayerNames()));
            // The same node with Visible = false must hide the overlay but keep it, since removal
            // is a separate event.
            Symbology("Parcels", new ProjectFeatureFileData { LayerCatogary = LayerCatogary.CSShapFile, FileName = file, Visible = false });
            Assert.False(_host.Ui(() => overlay.IsVisible));
            RemoveLayer("Parcels");
            // Removal must drop both the manager's entry and the map overlay.
            Assert.False(_host.Ui(() => manager.CustomOverlays.ContainsKey("Parcels") || _host.Map.Overlays.Contains(overlay)));
        }

        /// <summary>
        /// Two world-file forms that must place the same image. The first text gives the corner
        /// coordinates directly: x0,y0 = 500100,6200100 and x1,y1 = 500300,6200200. The second is a
        /// six-line world file with a 10 m pixel, no rotation and 500105, 6200195 as the centre of
        /// the upper left pixel.
        /// </summary>
        [Theory]
        [InlineData(MUModelOption.CSharp, "photo.pngw", "[MIKE_0_Graphical_Images]\n [World_Coordinates]\n  x0 = 500100\n  y0 = 6200100\n  x1 = 500300\n  y1 = 6200200\n EndSect // World_Coordinates\nEndSect // MIKE_0_Graphical_Images\n")]
        [InlineData(MUModelOption.WaterDistribution, "photo.pgw", "10\n0\n0\n-10\n500105\n6200195\n")]
        public void AnImageLayerOfTheSymbologyIsPlacedByItsWorldFile(MUModelOption model, string worldFile, string text)
        {
            // Each model option reads its own world-file form, so the host is reopened with the
            // model under test.
            _host.Reopen(model);
            var folder = TempFolder();
            // A 20 by 10 pixel image. Under the six-line file it spans 20 × 10 = 200 m from 500105
            // − 5 = 500100 to 500300, and 10 × 10 = 100 m from 6200195 + 5 = 6200200 down to
            // 6200100, the same box as the corner form.
            using (var bitmap = new System.Drawing.Bitmap(20, 10))
                bitmap.Save(Path.Combine(folder, "photo.png"), System.Drawing.Imaging.ImageFormat.Png);
            File.WriteAllText(Path.Combine(folder, worldFile), text);
            Symbology("Photo", new ProjectImageLayerData { LayerCatogary = LayerCatogary.CSImageTile, FileName = Path.Combine(folder, "photo.png") });
            // The bounding box is read before the cleanup, and the comparison runs after it so
            // that a mismatch still leaves the host reset.
            var box = _host.Ui(() => ((LayerOverlay)Presenter.CustomOverlaysManager.GetTargetOverlay("Photo")).Layers[0].GetBoundingBox());
            RemoveLayer("Photo");
            _host.Reopen();
            // The expected values are upper left X, upper left Y, lower right X and lower right Y.
            Assert.Equal(new[] { 500100d, 6200200, 500300, 6200100 },
                new[] { box.UpperLeftPoint.X, box.UpperLeftPoint.Y, box.LowerRightPoint.X, box.LowerRightPoint.Y });
        }

        [Theory]
        [InlineData(MUModelOption.CSharp, "grid.asc", true)]
        [InlineData(MUModelOption.CSharp, "grid.dfs2", false)]
        [InlineData(MUModelOption.CSharp, "photo.png", true)]
        [InlineData(MUModelOption.CSharp, "missing.png", false)]
        [InlineData(MUModelOption.WaterDistribution, "photo.png", true)]
        public void RasterLayersOfTheSymbologyBecomeOverlaysWhenTheirFileIsRead(MUModelOption model, string fileName, bool added)
        {
            // The cases cover a readable ASCII grid, the same text saved under a .dfs2 name, a
            // real PNG under two models, and a PNG name for which no file is written.
            _host.Reopen(model);
            var file = Path.Combine(TempFolder(), fileName);
            if (fileName == "photo.png")
            {
                using (var bitmap = new System.Drawing.Bitmap(4, 4))
                    bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            else if (fileName.StartsWith("grid"))
                File.WriteAllText(file, "ncols 3\nnrows 2\nxllcorner 500100\nyllcorner 6200100\ncellsize 50\nNODATA_value -9999\n1 2 3\n4 5 -9999\n");
            // The node type follows the file: the PNG becomes a raster node, the missing PNG an
            // image layer node, and the grids chart raster nodes whose type is chosen by the
            // extension.
            var node = fileName == "photo.png" ? new ProjectThinkGeoRasterData { FileName = file }
                : fileName == "missing.png" ? new ProjectImageLayerData { FileName = file }
                : (ProjectSymbologyData)new ProjectMzChartRasterData { FileName = file, MzChartRasterType = fileName.EndsWith(".asc") ? CustomMzChartRasterType.EsriGridFile : CustomMzChartRasterType.Dfs2File };
            Symbology("Raster", node);
            // Both results are captured before the layer is removed and the host reopened, and are
            // compared only afterwards.
            var shown = _host.Ui(() => _host.Map.Overlays.Contains(Presenter.CustomOverlaysManager.GetTargetOverlay("Raster")));
            var rasters = _host.Ui(() => _host.Shell.RootWorkItem.Services.Get<IMapViewLayers>().GetRasterLayerNames());
            RemoveLayer("Raster");
            _host.Reopen();
            Assert.Equal(added, shown);
            // Only the ASCII grid is expected among the raster layer names; the PNG overlay is
            // shown without being listed there.
            Assert.Equal(fileName == "grid.asc", rasters.Contains("Raster"));
        }

        [Theory]
        [InlineData(MUModelOption.CSharp, "msm_Link")]
        [InlineData(MUModelOption.WaterDistribution, "mw_Pipe")]
        public void RecreateOverviewRebuildsTheOverviewOfTheModelsLinksAndTellsTheStatus(MUModelOption model, string linkTable)
        {
            _host.Reopen(model);
            // Each model keeps its overview of links or pipes in a different manager.
            var layer = model == MUModelOption.CSharp ? Presenter.CsMapManager.LinkOverViewLayer : Presenter.WdMapManager.PipeOverViewLayer;
            // Emptying the layer and the recorded events first makes the wait below and the count
            // of status events depend on this rebuild alone.
            _host.Ui(() => layer.InternalFeatures.Clear());
            _host.Events.Clear();
            ContextMenu("Recreate overview");
            // The rebuild completes later than the menu click, so the test polls with WaitUntil
            // rather than checking at once.
            Assert.True(_host.WaitUntil(() => layer.InternalFeatures.Count > 0));
            // The overview must hold exactly one feature per link row, with the link's MUID as the
            // feature Id; sorting both sides makes the order irrelevant.
            Assert.Equal(_host.Ui(() => _host.Shell.DataTables[linkTable].GetMUIDs().OrderBy(m => m).ToArray()),
                _host.Ui(() => layer.InternalFeatures.Select(f => f.Id).OrderBy(m => m).ToArray()));
            // Exactly two status updates are expected for one rebuild.
            Assert.Equal(2, _host.Events.Count("StatusUpdate"));
            _host.Reopen();
        }

        [Fact]
        public void DeletingManyLinksOfALargeNetworkRebuildsTheOverview()
        {
            _host.Reopen();
            // Adds 10100 links and reopens the database; the overview layer then holds 8 features,
            // and the added links are not among them.
            AddLinks(10100);
            var layer = Presenter.CsMapManager.LinkOverViewLayer;
            Assert.Equal(8, _host.Ui(() => layer.InternalFeatures.Count));
            _host.Events.Clear();
            var links = _host.Shell.DataTables["msm_Link"];
            _host.Ui(() => links.MultiDeleteByCommand(Enumerable.Range(1, 40).Select(i => "Extra_" + i).ToList(), null, false, false));
            // Deleting 40 links must not start a rebuild: no status update may arrive within one
            // second.
            Assert.False(_host.WaitUntil(() => _host.Events.Count("StatusUpdate") > 0, 1000));
            _host.Ui(() => links.MultiDeleteByCommand(Enumerable.Range(41, 60).Select(i => "Extra_" + i).ToList(), null, false, false));
            // A further 60 deletions, 100 in all, must make the overview rebuild with every
            // remaining link: 8 + 10100 − 100 = 10008 features.
            Assert.True(_host.WaitUntil(() => layer.InternalFeatures.Count == 10008));
            Assert.Equal(2, _host.Events.Count("StatusUpdate"));
            _host.Reopen();
        }

        [Fact]
        public void RefreshBoundaryVisualizationDrawsTheBoundariesOfTheModel()
        {
            _host.Reopen();
            var boundaries = Presenter.CsMapManager.BoundaryVisulization;
            ContextMenu("Refresh boundary visualization");
            // A local function, so each count is read on the UI thread at the moment of its
            // assertion.
            int Count(string layer) => _host.Ui(() => boundaries.GetTargetLayer(layer).InternalFeatures.Count);
            // The expected counts are those of the boundaries in the database that the host opens.
            Assert.Equal(3, Count("boundaryRainfallLayer"));
            Assert.Equal(1, Count("boundaryInflowToNodeLayer"));
            Assert.Equal(2, Count("boundaryInflowToLinkLayer"));
            Assert.Equal(1, Count("boundaryOutletWLLayer"));
            Assert.True(Count("boundaryLoadPointDischarge") > 0);
            // Drawn with the symbology module's symbols for these layers.
            foreach (var (layer, x, y) in new[] { ("boundaryInflowToNodeLayer", 500100, 6200400), ("boundaryInflowToLinkLayer", 500150, 6200390), ("boundaryRainfallLayer", 500150, 6200350) })
                Assert.True(_host.Drawn(() => boundaries.GetTargetLayer(layer), x, y), layer);
        }

        [Fact]
        public void ABoundaryOnAMissingItemDrawsNothingAfterTheRefresh()
        {
            _host.Reopen();
            var boundaries = Presenter.CsMapManager.BoundaryVisulization;
            ContextMenu("Refresh boundary visualization");
            // Points the node inflow at a node id that is not in the model; after the second
            // refresh its layer must be empty while the outlet boundary stays drawn.
            _host.Ui(() => _host.Shell.DataTables["msm_BBoundary"].SetValueByCommand("Inflow_1", "NodeID", "Node_99"));
            ContextMenu("Refresh boundary visualization");
            Assert.Equal(0, _host.Ui(() => boundaries.GetTargetLayer("boundaryInflowToNodeLayer").InternalFeatures.Count));
            Assert.Equal(1, _host.Ui(() => boundaries.GetTargetLayer("boundaryOutletWLLayer").InternalFeatures.Count));
            _host.Reopen();
        }

        [Fact]
        public void ABookmarkIsAddedShownAndZoomedTo()
        {
            var bookmarks = (BookmarkToolService)_host.Shell.RootWorkItem.Services.Get<IBookmarkToolService>();
            var manager = _host.Shell.RootWorkItem.Services.Get<IMapBookmarkManager>();
            _host.Click("Full Extent");
            var home = _host.Ui(() => _host.Map.CurrentExtent);
            ContextMenu("Add bookmark");
            // The new bookmark is taken to be the last key of the bookmark dictionary.
            var name = bookmarks.Bookmarks.Keys.Last();
            // Zooming to a box of 100 by 100 m makes the extent narrower than half of the full
            // extent, so the return to home checked below cannot pass by chance.
            _host.Ui(() => manager.ZoomTo(new Rectangle(new Point2D(500100, 6200100), new Point2D(500200, 6200200))));
            Assert.True(_host.Ui(() => _host.Map.CurrentExtent.Width) < home.Width / 2);
            ContextMenu("Show bookmarks");
            _host.Ui(() =>
            {
                var form = Application.OpenForms.OfType<Form>().Single(f => f.Text == "Bookmarks");
                var list = form.Controls.OfType<ListBox>().Single();
                list.SelectedItem = name;
                // OnDoubleClick is protected, so it is called through reflection on the list, with
                // the new bookmark selected, to jump to it as a double click would.
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
                form.Close();
            });
            // Centre X and width must match the full extent to three digits, which shows the
            // bookmark restored the extent it was saved with.
            Assert.Equal(home.GetCenterPoint().X, _host.Ui(() => _host.Map.CurrentExtent.GetCenterPoint().X), 3);
            Assert.Equal(home.Width, _host.Ui(() => _host.Map.CurrentExtent.Width), 3);
        }

        [Fact]
        public void TheBookmarkServicePansToAnExtentAndIgnoresAnUnknownBookmark()
        {
            var manager = _host.Shell.RootWorkItem.Services.Get<IMapBookmarkManager>();
            _host.Click("Full Extent");
            var home = _host.Ui(() => _host.Map.CurrentExtent);
            // An unknown name must leave the extent as it is, without throwing.
            _host.Ui(() => manager.ZoomTo("No such bookmark"));
            Assert.Equal(home.Width, _host.Ui(() => _host.Map.CurrentExtent.Width), 6);
            // PanTo centres the map on the 100 by 100 m box but keeps the current width, so the
            // resulting centre X is (501000 + 501100) / 2 = 501050 and the width stays that of the
            // full extent.
            _host.Ui(() => manager.PanTo(new Rectangle(new Point2D(501000, 6201000), new Point2D(501100, 6201100))));
            var extent = _host.Ui(() => manager.GetExtent());
            Assert.Equal(501050, (extent.LowerLeft.X + extent.UpperRight.X) / 2, 3);
            Assert.Equal(home.Width, extent.UpperRight.X - extent.LowerLeft.X, 3);
            _host.Click("Full Extent");
        }

        [Theory]
        [InlineData(MUModelOption.CSharp, "msm_Link", "msm_Node")]
        [InlineData(MUModelOption.WaterDistribution, "mw_Pipe", "mw_Junction")]
        public void ZoomedFarOutTheOverviewReplacesTheDetailedLayersAndZoomedInTheyComeBack(MUModelOption model, string linkTable, string nodeTable)
        {
            _host.Reopen(model);
            // Adds 150 links, enough for the map to switch between the overview and the detailed
            // layers.
            AddLinks(150, linkTable);
            var overview = model == MUModelOption.CSharp ? Presenter.CsMapManager.LinkOverViewOverlay : Presenter.WdMapManager.PipeOverViewOverlay;
            // A table counts as drawn only when both its overlay and its layer are visible.
            bool Drawn(string table) => ActiveModel.GetDbTableOverlay(table).IsVisible && ActiveModel.GetDbTargetLayer(table).IsVisible;
            bool OverviewDrawn() => overview.IsVisible && overview.Layers[0].IsVisible;
            _host.Click("Full Extent");
            Assert.True(_host.Ui(() => Drawn(linkTable) && Drawn(nodeTable) && !OverviewDrawn()));
            // Twenty zoom-out clicks go far enough out for the overview to replace the detailed
            // layers.
            for (int i = 0; i < 20; i++)
                _host.Click("Out");
            Assert.True(_host.Ui(() => !Drawn(linkTable) && !Drawn(nodeTable) && OverviewDrawn()));
            // Only the first model is checked for MapOverviewMode, which the presenter must report
            // while the overview is shown.
            Assert.True(model != MUModelOption.CSharp || Presenter.MapOverviewMode);
            _host.Click("Full Extent");
            Assert.True(_host.Ui(() => Drawn(linkTable) && Drawn(nodeTable) && !OverviewDrawn() && !Presenter.MapOverviewMode));
            // Zooming to a small box far from the network must leave the links, the nodes and the
            // overview all hidden.
            _host.Ui(() => _host.Shell.RootWorkItem.Services.Get<IMapViewLayers>().ZoomTo(new Rectangle(new Point2D(510000, 6210000), new Point2D(510100, 6210100))));
            Assert.True(_host.Ui(() => !Drawn(linkTable) && !Drawn(nodeTable) && !OverviewDrawn()));
            _host.Reopen();
        }

        /// <summary>Adds short links to the open database and opens it again, as after an import.</summary>
        private void AddLinks(int count, string table = "msm_Link")
        {
            var file = _host.Shell.DataSource.FileName;
            _host.Ui(() =>
            {
                // Inserts rows straight into the open database, so nothing in the application
                // learns of them until the database is opened again.
                using (var command = ((IDbConnection)_host.Shell.DataSource.DbConnection).CreateCommand())
                {
                    // A recursive query counts i from 1 to count and adds one link "Extra_i" per
                    // value as a short line: x steps through 400 columns by i % 400 and y by i /
                    // 400. For example, i = 401 gives a line from (500101, 6200051) to (500102,
                    // 6200061).
                    command.CommandText = "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < " + count + ") " +
                        "INSERT INTO " + table + " (MUID, Geometry) SELECT 'Extra_' || i, GeomFromText('LINESTRING(' || (500100 + i % 400) || ' ' || (6200050 + i / 400) || ', ' || (500101 + i % 400) || ' ' || (6200060 + i / 400) || ')') FROM n";
                    command.ExecuteNonQuery();
                }
            });
            // Opening again rebuilds the map; the test waits until one more MapInitialized event
            // has been recorded before it continues.
            var initialized = _host.Events.Count("MapInitialized");
            _host.Ui(() => _host.Shell.OpenDatabase(file));
            Assert.True(_host.WaitUntil(() => _host.Events.Count("MapInitialized") > initialized));
        }

        [Fact]
        public void CustomizeToolbarsHidesAndShowsTheBarsTheUserChecks()
        {
            var bar = _host.Ui(() =>
            {
                var view = HostFixture.Controls(_host.Shell).OfType<Views.MapView>().Single();
                // The bar manager sits in a private field of the view, so it is read through
                // reflection; the first bar is the one that is toggled.
                return ((DevExpress.XtraBars.BarManager)typeof(Views.MapView).GetField("mapBarManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view)).Bars.First();
            });
            // Cancel must keep the bar visible even though its entry was unchecked; only OK
            // applies the checks.
            Customize(0, false, DialogResult.Cancel);
            Assert.True(_host.Ui(() => bar.Visible));
            Customize(0, false, DialogResult.OK);
            Assert.False(_host.Ui(() => bar.Visible));
            Customize(0, true, DialogResult.OK);
            Assert.True(_host.Ui(() => bar.Visible));
        }

        /// <summary>Opens "Customize toolbars...", sets the check of one entry and closes the dialog.</summary>
        private void Customize(int entry, bool check, DialogResult result)
        {
            // BeginInvoke queues the menu click instead of running it inside the Ui call, because
            // the dialog it opens runs modally and would block that call until it is closed.
            _host.Ui(() => _host.Shell.BeginInvoke(new Action(() => ContextMenu("Customize toolbars..."))));
            Form dialog = null;
            // The dialog appears asynchronously, so it is found by polling the open forms for its
            // caption.
            Assert.True(_host.WaitUntil(() => (dialog = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Text == "Customize toolbars" && f.Visible)) != null));
            _host.Ui(() =>
            {
                dialog.Controls.OfType<CheckedListBox>().Single().SetItemChecked(entry, check);
                // For OK the dialog's single button is clicked so that its handler applies the
                // checks. Any other result is set as DialogResult, which closes a modal form
                // without that handler.
                if (result == DialogResult.OK)
                    dialog.Controls.OfType<Button>().Single().PerformClick();
                else
                    dialog.DialogResult = result;
            });
            // Waits for the dialog to close so the next step does not race it.
            Assert.True(_host.WaitUntil(() => !dialog.Visible));
        }
    }
}
