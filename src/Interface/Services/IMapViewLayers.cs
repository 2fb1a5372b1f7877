/*
 * Declares the map's layer services for other modules: zooming and panning to a layer, an extent,
 * the selection or one feature found by table and MUID, and mapping layer names to database
 * tables. Layer names are listed by kind, raster data comes back as an ElevationRaster, and
 * non-database features come back as byte arrays. Mesh, mesh boundary and grid layers are replaced
 * wholesale from topology data, and the mesh work area comes back through out parameters with a
 * bool result. The dfs2 sampling calls take only coordinates, so GetInterpolatedValue and
 * GetCellValue read whatever file, item and time step ReadFile last loaded, which makes ReadFile
 * the first call.
 */
using System.Collections.Generic;
using LANNOLOR.Welrilio.SharedComponents;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.MHydro.CatchmentDelineation.Data;

namespace LANNOLOR.Welrilio.MapView.Interface.Services
{
    /// <summary>
    /// The map's layers for other modules: zooming and panning, layer and table names, custom
    /// and raster layers, the flooding layers and dfs2 sampling.
    /// </summary>
    public interface IMapViewLayers
    {
        double GetDx { get; }

        float GetDeleteValue { get; }

        object Bitmap { get; }

        void ZoomTo(string layerName);

        void PanTo(string layerName);

        void ZoomTo(Rectangle extent);

        void PanTo(Rectangle extent);

        void ZoomToSelection();

        void PanToSelection();

        void ZoomToFeature(string tableName, string muid);

        void PanToFeature(string tableName, string muid);

        string GetDbTableNameByLayerName(string layerName);

        string[] GetMzLayerNames();

        string[] GetRasterLayerNames();

        ElevationRaster GetRasterLayerData(string layerName);

        string[] GetCustomLayerNames();

        string[] GetNonDbSelectableLayerNames();

        List<byte[]> GetNonDbSelectedFeatures(string layerName);

        List<byte[]> GetNonDbSelectableLayerFeatures(string layerName);

        void ResetMeshLayer(IMeshTopoData meshData, bool refreshMap = true);

        void ResetMeshBoundaryLayer(IM21FMBoundaryList boundaries, bool refreshMap = true);

        void ResetGridLayer(IGridTopoData gridData, bool refreshMap = true);

        bool GetMeshWrokArea(out double x0, out double y0, out double x1, out double y1);

        string GetLayerFilePath(string layerName);

        bool ReadFile(string Dfs2FilePath, int itemNumber, int timeStep);

        float GetInterpolatedValue(double x, double y);

        float GetCellValue(double x, double y);
    }
}
