using System;
using System.Collections.Generic;
using System.Linq;

using LANNOLOR.Welrilio.MapView.Views;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.MapView.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.SharedComponents;
using LANNOLOR.Welrilio.Symbology.Interface.Services;
using LANNOLOR.Welrilio.Symbology.Interface;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using LANNOLOR.Generic.MikeZero.DFS;
using LANNOLOR.Generic.MikeZero.DFS.dfs123;
using LANNOLOR.Generic.MikeZero.DFS.Converters;
using System.IO;
using LANNOLOR.MHydro.CatchmentDelineation.Data;
using LANNOLOR.Projections;

using ThinkGeo.MapSuite.DesktopEdition;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Welrilio.MapView.Services
{
    /// <summary>
    /// MapViewLayers
    /// </summary>
    public class MapViewLayers : IMapViewLayers
    {
        /// <summary>
        /// Set by Initialize; every member that goes through the presenter needs Initialize to have
        /// run first.
        /// </summary>
        private MapViewPresenter _mapPresenter;
        private double _dx;
        private double _dy;
        /// <summary>
        /// Grid size read by ReadFile; GetZValue uses it to keep indices inside _Arr.
        /// </summary>
        private Int64 _nx, _ny;
        private double _easting;
        private double _northing;
        private double _rotation;
        /// <summary>
        /// Cell values of the last item and time step read, stored row by row with x running
        /// fastest.
        /// </summary>
        private float[] _Arr;
        /// <summary>
        /// Returned in place of a value for cells outside the grid and for interpolation touching a
        /// missing cell.
        /// </summary>
        private float _DelVal;

        #region Public properties

        /// <summary>
        /// GetDx
        /// </summary>
        public double GetDx
        {
            get
            {
                return _dx;
            }
        }

        /// <summary>
        /// GetDeleteValue
        /// </summary>
        public float GetDeleteValue
        {
            get
            {
                return _DelVal;
            }
        }

        #endregion
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="mapPresenter">MapViewPresenter</param>
        internal void Initialize(MapViewPresenter mapPresenter)
        {
            _mapPresenter = mapPresenter;
        }

        /// <summary>
        /// Gets the Bitmap for the current map
        /// </summary>
        public object Bitmap
        {
            get { return MapToolBase.MapBitmap; }
        }

        /// <summary>
        /// Zoom in / out to the extent of a target layer
        /// </summary>
        /// <param name="layerName">Layer name</param>
        /// <exception cref="ArgumentNullException">Layer names are null</exception>
        /// <exception cref="ArgumentException">Layer name doesn't exist or the layer doesn't have data</exception>
        public void ZoomTo(string layerName)
        {
            RectangleShape extent = GetTargetLayerExtent(layerName);
            // A null extent is skipped, so nothing changes on the map.
            if (extent != null) ZoomTo(extent);
        }

        /// <summary>
        /// Pan to the center of the target layer
        /// </summary>
        /// <param name="layerName">Layer name</param>
        /// <exception cref="ArgumentNullException">Layer names are null</exception>
        /// <exception cref="ArgumentException">Layer name doesn't exist or the layer doesn't have data</exception>
        public void PanTo(string layerName)
        {
            RectangleShape extent = GetTargetLayerExtent(layerName);
            if (extent != null) PanTo(extent);
        }

        /// <summary>
        /// Zoom in / out to a given extent
        /// </summary>
        /// <param name="extent">Rectangle</param>
        public void ZoomTo(Rectangle extent)
        {
            if (extent == null) return;
            MapToolBase.SetMapCurrentExtent(MapUtils.GetRectangleShape(extent), true);
        }

        /// <summary>
        /// Pan to the center of a given extent
        /// </summary>
        /// <param name="extent">Rectangle</param>
        public void PanTo(Rectangle extent)
        {
            if (extent == null) return;
            // Centring alone does not redraw, so the refresh follows it.
            MapToolBase.MapCenterAt(MapUtils.GetRectangleShape(extent).GetCenterPoint());
            MapToolBase.MapRefresh();
        }

        /// <summary>
        /// Zoom in / out to the area of selection (and move other objects off the screen)
        /// </summary>
        public void ZoomToSelection()
        {
            ThinkGeo.MapSuite.Core.RectangleShape worldBounds = _mapPresenter.View.GetSelectionLayerExtent();
            ZoomTo(worldBounds);
        }

        /// <summary>
        /// Pan to the center of the area of selection
        /// </summary>
        public void PanToSelection()
        {
            ThinkGeo.MapSuite.Core.RectangleShape worldBounds = _mapPresenter.View.GetSelectionLayerExtent();
            PanTo(worldBounds);
        }

        /// <summary>
        /// Zoom to a given feature
        /// </summary>
        /// <param name="tableName">DbTableName</param>
        /// <param name="muid">Muid</param>
        public void ZoomToFeature(string tableName, string muid)
        {
            SqlFeatureLayerEx featureLayer = ActiveModel.GetDbTargetLayer(tableName);
            if (featureLayer == null) return;
            // GetFeature is called without a check, so the muid is expected to exist in the layer.
            Feature feature = featureLayer.GetFeature(muid);
            ZoomTo(feature.GetBoundingBox());
        }

        /// <summary>
        /// Pan to a given feature
        /// </summary>
        /// <param name="tableName">DbTableName</param>
        /// <param name="muid">Muid</param>
        public void PanToFeature(string tableName, string muid)
        {
            SqlFeatureLayerEx featureLayer = ActiveModel.GetDbTargetLayer(tableName);
            if (featureLayer == null) return;
            Feature feature = featureLayer.GetFeature(muid);
            PanTo(feature.GetBoundingBox());
        }

        /// <summary>
        /// Gets the database table name of the target layer
        /// </summary>
        /// <param name="layerName">Layer name</param>
        /// <returns>Database table name</returns>
        public string GetDbTableNameByLayerName(string layerName)
        {
            // Gives null rather than throwing for a layer with no database table.
            if (ActiveModel.MapLayerNameToDbTableName.ContainsKey(layerName))
                return ActiveModel.MapLayerNameToDbTableName[layerName];
            return null;
        }

        /// <summary>
        /// Gets the extent of the target layer
        /// </summary>
        /// <param name="layerName">Layer name</param>
        /// <returns>Extent (RectangleShape) of the target layer</returns>
        /// <exception cref="ArgumentNullException">Layer names are null</exception>
        /// <exception cref="ArgumentException">Layer name doesn't exist or the layer doesn't have data</exception>
        private RectangleShape GetTargetLayerExtent(string layerName)
        {
            return ActiveModel.GetTargetLayerExtent(layerName);
        }

        /// <summary>
        /// Zoom in / out to a given extent
        /// </summary>
        /// <param name="extent">RectangleShape</param>
        private void ZoomTo(RectangleShape extent)
        {
            if (extent == null) return;
            MapToolBase.SetMapCurrentExtent(extent, true);
        }

        /// <summary>
        /// Pan to the center of a given extent
        /// </summary>
        /// <param name="extent">RectangleShape</param>
        private void PanTo(RectangleShape extent)
        {
            if (extent == null) return;
            MapToolBase.MapCenterAt(extent.GetCenterPoint());
            MapToolBase.MapRefresh();
        }

        /// <summary>
        /// Get the names of the Mz Layers
        /// </summary>
        /// <returns>A string array of layer names</returns>
        public string[] GetMzLayerNames()
        {
            var mzlayerNames = new List<string>();
            // Only chart overlays are listed; other custom overlays with the same manager are left
            // out.
            foreach (var item in _mapPresenter.CustomOverlaysManager.CustomOverlays)
            {
                if (item.Value is MzChartThinkgeoOverlay)
                    mzlayerNames.Add(item.Key);
            }

            return mzlayerNames.ToArray();
        }

        /// <summary>
        /// Get the names of the Raster Layers
        /// </summary>
        /// <returns>A string array of layer names</returns>
        public string[] GetRasterLayerNames()
        {
            return _mapPresenter.CustomOverlaysManager.GetRasterLayerNames();
        }

        /// <summary>
        /// Get a raster layer data with a given layer name
        /// </summary>
        /// <param name="layerName">Layer name</param>
        /// <returns>Raster layer data</returns>
        public ElevationRaster GetRasterLayerData(string layerName)
        {
            return _mapPresenter.CustomOverlaysManager.GetRasterLayerData(layerName);
        }

        /// <summary>
        /// Get the names of the custom overlay Layers
        /// </summary>
        /// <returns>A string array of layer names</returns>
        public string[] GetCustomLayerNames()
        {
            return _mapPresenter.CustomOverlaysManager.CustomOverlays.Keys.ToArray();
        }

        /// <summary>
        /// Get the names of the selectable Layers, which is not bound a database
        /// </summary>
        /// <returns>A string array of layer names</returns>
        public string[] GetNonDbSelectableLayerNames()
        {
            return _mapPresenter.CustomOverlaysManager.GetSelectablelayerNames();
        }

        /// <summary>
        /// Get the selected Features in the given Selectable layer
        /// </summary>
        /// <param name="layerName">Layer name</param>
        /// <returns></returns>
        public List<byte[]> GetNonDbSelectedFeatures(string layerName)
        {
            List<byte[]> features = new List<byte[]>();
            // With no recorded selection for the layer, the result is an empty list rather than
            // null.
            if (MapToolSelectorBase.SelectionNonDbFeatureIds.ContainsKey(layerName))
            {
                InMemoryFeatureLayer layer = _mapPresenter.CustomOverlaysManager.GetSelectablelayer(layerName);
                Feature tmpFeature;
                foreach (string osmId in MapToolSelectorBase.SelectionNonDbFeatureIds[layerName])
                {
                    // Each selected id is looked up in the layer's feature collection, so ids must
                    // still be present in the layer.
                    tmpFeature = layer.InternalFeatures[osmId];
                    // Each feature is returned as well-known binary, so callers need no ThinkGeo
                    // types.
                    features.Add(tmpFeature.GetWellKnownBinary());
                }
            }
            return features;
        }
        /// <summary>
        /// Get the features in the given selectable Layer
        /// </summary>
        /// <param name="layerName">Layer name</param>
        /// <returns></returns>
        public List<byte[]> GetNonDbSelectableLayerFeatures(string layerName)
        {
            List<byte[]> features = new List<byte[]>();
            InMemoryFeatureLayer layer = _mapPresenter.CustomOverlaysManager.GetSelectablelayer(layerName);
            // Returns every feature of the layer, selected or not, as well-known binary.
            foreach (Feature tmpFeature in layer.InternalFeatures)
            {
                features.Add(tmpFeature.GetWellKnownBinary());
            }
            return features;
        }

        /// <summary>
        /// Reset mesh layer
        /// </summary>
        /// <param name="meshData">Mesh data</param>
        /// <param name="refreshMap">would refresh the map after setting the mesh layer</param>
        public void ResetMeshLayer(IMeshTopoData meshData, bool refreshMap = true)
        {
            _mapPresenter.CsMapManager.FloodingMapManager.ResetMeshLayer(meshData, refreshMap);
        }

        /// <summary>
        /// Reset flooding mesh boundary layer
        /// </summary>
        /// <param name="boundaries">IM21FMBoundaryList</param>
        /// <param name="refreshMap">would refresh the map after setting the grid layer</param>
        public void ResetMeshBoundaryLayer(IM21FMBoundaryList boundaries, bool refreshMap = true)
        {
            _mapPresenter.CsMapManager.FloodingMapManager.ResetMeshBoundaryLayer(boundaries, refreshMap);
        }

        /// <summary>
        /// Reset grid layer
        /// </summary>
        /// <param name="gridData">Grid data</param>
        /// <param name="refreshMap">would refresh the map after setting the grid layer</param>
        public void ResetGridLayer(IGridTopoData gridData, bool refreshMap = true)
        {
            _mapPresenter.CsMapManager.FloodingMapManager.ResetGridLayer(gridData, refreshMap);
        }

        /// <summary>
        /// Get mesh work area
        /// </summary>
        /// <param name="x0">x0</param>
        /// <param name="y0">y0</param>
        /// <param name="x1">x1</param>
        /// <param name="y1">y1</param>
        /// <returns>returns false if no valid area</returns>
        public bool GetMeshWrokArea(out double x0, out double y0, out double x1, out double y1)
        {
            return _mapPresenter.CsMapManager.FloodingMapManager.GetMeshWrokArea(out x0, out y0, out x1, out y1);
        }

        /// <summary>
        /// Retrieve the layer file path of open layer given node
        /// </summary>
        /// <param name="layerName">layer name</param>
        /// <returns>returns null if no valid feature layer</returns>
        public string GetLayerFilePath(string layerName)
        {
            // Null or empty names, a missing symbology service, an unknown layer and any other
            // layer category all give null.
            if (string.IsNullOrEmpty(layerName))
                return null;
            var symbologyDataAccessor =
                _mapPresenter.WorkItem.Services.Get<ISymbologyDataAccessor>();

            if (null == symbologyDataAccessor)
                return null;

            var layerDataDictionary = symbologyDataAccessor.GetAllBackNodeData();
            if (layerDataDictionary.ContainsKey(layerName))
            {
                IProjectSymbologyData backNodeData = (IProjectSymbologyData)layerDataDictionary[layerName];
                // Each file-backed category is cast to its own symbology interface; the category
                // value decides which cast is valid.
                switch (backNodeData.LayerCatogary)
                {
                    case LayerCatogary.RasterBiteLayer:
                        IMzChartRasterSymbology rasterBiteLayerSym = (IMzChartRasterSymbology)backNodeData;
                        return rasterBiteLayerSym.FileName;
                    case LayerCatogary.RasterBiteThinkgeo:
                        IThinkGeoRasterProps rasterBiteThinkGeo = (IThinkGeoRasterProps)backNodeData;
                        return rasterBiteThinkGeo.FileName;
                    case LayerCatogary.ImageLayer:
                        IImageLayerSymbology imageLayer = (IImageLayerSymbology)backNodeData;
                        return imageLayer.FileName;
                    case LayerCatogary.FeatureFiles:
                        IFeatureFileLayerSymbology featureFile = (IFeatureFileLayerSymbology)backNodeData;
                        return featureFile.FileName;
                    default:
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Read file
        /// </summary>
        /// <param name="Dfs2FilePath">Dfs2FilePath</param>
        /// <param name="itemNumber">itemNumber</param>
        /// <param name="timeStep">timeStep</param>
        /// <returns></returns>
        public bool ReadFile(string Dfs2FilePath, int itemNumber, int timeStep)
        {
            // Values are converted to base units on read, so cell values are in base units, not
            // file units.
            IDfsParameters parameter = DfsFileFactory.CreateDefaultParameters();
            parameter.Converters.Add(new DfsConvertToBaseUnit());
            Dfs2File file = DfsFileFactory.Dfs2FileOpen(Dfs2FilePath, parameter) as Dfs2File;
            try
            {

            // itemNumber is 1-based: it must be from 1 to the item count, and the item info lookup
            // below subtracts one.
            if (itemNumber <= 0 || itemNumber > file.ItemInfo.Count)
            {
                throw new Exception();// "Item number out of range"
            }

            // Only equidistant 2D grids are read, because the cell lookup assumes constant Dx and
            // Dy.
            if (file.SpatialAxis.AxisType != SpaceAxisType.EqD2)
            {
                throw new Exception();
            }



            // Grid size, spacing, corner and delete value are stored in fields, so a later call
            // replaces the grid the sampling methods use.
            IDfsAxisEqD2 A = ((IDfsAxisEqD2)file.SpatialAxis);
            _nx = A.XCount;
            _ny = A.YCount;
            _dx = A.Dx;
            _dy = A.Dy;
            string wkt = file.FileInfo.Projection.WKTString;
            double long0 = file.FileInfo.Projection.Longitude;
            double lat0 = file.FileInfo.Projection.Latitude;
            double orientation = file.FileInfo.Projection.Orientation;
            // The corner is computed from the projection before any data is read; GetCellValue and
            // GetInterpolatedValue measure from it.
            GetLowerLeftCorner(_dx, _dy, wkt, long0, lat0, orientation, out _easting, out _northing, out _rotation);
            _DelVal = file.FileInfo.DeleteValueFloat;

            // ready to read the item data
            IDfsItemData iData = file.ReadItemTimeStep(itemNumber, timeStep);
            string itemName = ((IDfsSimpleItemInfo)(file.ItemInfo[itemNumber - 1])).Name;

            // Returns false when no data array comes back; the grid geometry fields are already
            // replaced at that point.
            _Arr = (float[])iData.Data;
            if (null != _Arr)    //Might have weird time stamps in there
                return true;

            return false;
            }
            finally
            {
                if (file != null) file.Close();
            }
        }

        /// <summary>
        /// Returns the lower left corner of a dfs2 grid in projected coordinates given the lon, lat in WGS84 (geographic longitude and latitude of origin)
        /// </summary>
        public static void GetLowerLeftCorner(double dx, double dy, string sProjStr, double long0, double lat0, double orientation, out double easting, out double northing, out double rotation)
        {
            // For a real projection the origin is taken as the centre of the first cell, so
            // stepping back half a cell gives the lower-left corner.
            if (!string.IsNullOrEmpty(sProjStr) && !MapProjection.IsLocal(sProjStr))
            {
                // Example: dx = 10 and dy = 20 give the local point (-5, -10), which is then
                // converted to projected easting and northing.
                Cartography cart = new Cartography(sProjStr, long0, lat0, orientation, true);
                cart.Xy2Proj(-dx / 2, -dy / 2, out easting, out northing);
                // Rotation is returned with its sign flipped in both branches.
                rotation = -cart.Orientation;
            }
            else
            {
                // For an empty or local projection the origin values are used as coordinates
                // unchanged, with no half-cell shift.
                rotation = -orientation;
                easting = long0;
                northing = lat0;
            }
        }

        public float GetInterpolatedValue(double x, double y)
        {
            // Index of the cell containing the point, counted from the lower-left corner; needs a
            // successful ReadFile first.
            int ix = (int)((x - _easting) / _dx);
            int iy = (int)((y - _northing) / _dy);
            // Samples the cell and its right, upper and upper-right neighbours; any of them
            // outside the grid gives the delete value.
            float z11 = GetZValue(ix, iy + 1);
            float z21 = GetZValue(ix + 1, iy + 1);
            float z12 = GetZValue(ix, iy);
            float z22 = GetZValue(ix + 1, iy);
            // A missing neighbour makes the whole result missing rather than weighting it in.
            if (z11 == _DelVal || z21 == _DelVal || z12 == _DelVal || z22 == _DelVal)
                return _DelVal;

            double dy = (y - _northing) / _dy - iy;
            double dx = (x - _easting) / _dx - ix;

            double z = (z11) * (1 - dx) * (dy) + (z21) * (dx) * (dy) + (z12) * (1 - dx) * (1 - dy) + (z22) * (dx) * (1 - dy);
            return Convert.ToSingle(z);
        }

        public float GetCellValue(double x, double y)
        {
            // The cast truncates toward zero, so a point up to one cell left of or below the
            // corner still maps to index 0.
            int ix = (int)((x - _easting) / _dx);
            // Example: _easting = 1000, _dx = 10 and x = 1025 give ix = 2, the third column.
            int iy = (int)((y - _northing) / _dy);

            return GetZValue(ix, iy);
        }

        private float GetZValue(int ix, int iy)
        {
            // Indices outside 0 to count - 1 return the delete value instead of reading past the
            // array.
            if (ix < 0 || ix >= _nx) return _DelVal;
            if (iy < 0 || iy >= _ny) return _DelVal;

            // Row-major index: with _nx = 100, cell (3, 2) is element 203.
            return _Arr[ix + iy * _nx];
        }
    }
}
