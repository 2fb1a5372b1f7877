// Stand-in for the maker's dfs file library (LANNOLOR.Generic.MikeZero.DFS, .DFS.dfs123, .DFS.Converters).
// Plain stand-in: the binary dfs format is proprietary and no served package reads it, so an opened dfs2 file
// has no items and no grid (empty data); a missing file still throws.
namespace LANNOLOR.Generic.MikeZero.DFS
{
    using System.Collections.Generic;
    using System.IO;
    using LANNOLOR.Generic.MikeZero.DFS.dfs123;

    public enum SpaceAxisType
    {
        Undefined,
        EqD2,
    }

    public interface IDfsSpatialAxis
    {
        SpaceAxisType AxisType { get; }
    }

    /// <summary>An equidistant 2-D grid axis.</summary>
    public interface IDfsAxisEqD2 : IDfsSpatialAxis
    {
        int XCount { get; }

        int YCount { get; }

        double Dx { get; }

        double Dy { get; }
    }

    public interface IDfsItemData
    {
        object Data { get; }
    }

    public interface IDfsSimpleItemInfo
    {
        string Name { get; }
    }

    /// <summary>Options for opening a file: value converters applied on read.</summary>
    public interface IDfsParameters
    {
        IList<object> Converters { get; }
    }

    public static class DfsFileFactory
    {
        public static IDfsParameters CreateDefaultParameters() => new DfsParameters();

        /// <summary>Opens a dfs2 file (as an empty file, see the top of this file).</summary>
        public static object Dfs2FileOpen(string fileName, IDfsParameters parameters)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("dfs2 file not found", fileName);
            return new Dfs2File();
        }

        private sealed class DfsParameters : IDfsParameters
        {
            public IList<object> Converters { get; } = new List<object>();
        }
    }
}

namespace LANNOLOR.Generic.MikeZero.DFS.dfs123
{
    using System;
    using System.Collections.Generic;

    /// <summary>A dfs2 file; here always without items or grid.</summary>
    public class Dfs2File
    {
        public IList<IDfsSimpleItemInfo> ItemInfo { get; } = new List<IDfsSimpleItemInfo>();

        public IDfsSpatialAxis SpatialAxis { get; } = new UndefinedAxis();

        public DfsFileInfo FileInfo { get; } = new DfsFileInfo();

        public IDfsItemData ReadItemTimeStep(int itemNumber, int timeStep)
        {
            throw new ArgumentOutOfRangeException(nameof(itemNumber), "the file has " + ItemInfo.Count + " items");
        }

        public void Close()
        {
        }

        private sealed class UndefinedAxis : IDfsSpatialAxis
        {
            public SpaceAxisType AxisType => SpaceAxisType.Undefined;
        }
    }

    public class DfsFileInfo
    {
        public DfsProjection Projection { get; } = new DfsProjection();

        public float DeleteValueFloat { get; set; } = 1e-35f;
    }

    /// <summary>Projection of a file and its grid origin (longitude, latitude) and orientation.</summary>
    public class DfsProjection
    {
        public string WKTString { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public double Orientation { get; set; }
    }
}

namespace LANNOLOR.Generic.MikeZero.DFS.Converters
{
    /// <summary>Converter that reads values in base units (marker for IDfsParameters.Converters).</summary>
    public class DfsConvertToBaseUnit
    {
    }
}
