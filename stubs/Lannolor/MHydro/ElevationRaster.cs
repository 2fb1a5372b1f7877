// Stand-in for the maker's catchment delineation library (LANNOLOR.MHydro.CatchmentDelineation.Data/.Util):
// elevation rasters. ESRI ASCII grids (a plain text format) are read for real; dfs2 files (a proprietary binary
// format no served package reads) give no raster.
namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    using LANNOLOR.Welrilio.SharedComponents;

    /// <summary>A regular grid of elevations.</summary>
    public class ElevationRaster
    {
        /// <summary>Number of columns.</summary>
        public int nx { get; set; }

        /// <summary>Number of rows.</summary>
        public int ny { get; set; }

        public double dx { get; set; }

        public double dy { get; set; }

        /// <summary>Counter-clockwise rotation of the grid in degrees about its lower-left corner.</summary>
        public double Rotation { get; set; }

        public Point2D LowerLeftCorner { get; set; }

        /// <summary>Values row by row from the bottom row up: value (i, j) is at j * nx + i.</summary>
        public float[] fArrar { get; set; }

        /// <summary>The value that marks a cell without data.</summary>
        public float DelVal { get; set; }
    }
}

namespace LANNOLOR.MHydro.CatchmentDelineation.Util
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using LANNOLOR.MHydro.CatchmentDelineation.Data;
    using LANNOLOR.Welrilio.SharedComponents;

    public static class Dfs2FileRasterElevationFactory
    {
        /// <summary>Reads an item of a dfs2 file: always null with no data here (see the top of this file).</summary>
        public static ElevationRaster OpenDfs2File(string fileName, int itemNumber, out bool hasData)
        {
            hasData = false;
            return null;
        }
    }

    public static class EsriRasterASCII_DEMFactory
    {
        /// <summary>Unit codes ConvertRasterUnit knows, with their length in metres (1000 = metre).</summary>
        private static readonly Dictionary<int, double> UnitLengths = new Dictionary<int, double>
        {
            { 1000, 1.0 },    // metre
            { 1001, 1000.0 }, // kilometre
            { 1002, 0.01 },   // centimetre
            { 1003, 0.001 },  // millimetre
            { 1014, 0.3048 }, // foot
            { 1015, 0.0254 }, // inch
        };

        /// <summary>
        /// Reads an ESRI ASCII grid (header ncols, nrows, xllcorner|xllcenter, yllcorner|yllcenter, cellsize or dx/dy,
        /// optional nodata_value; then the rows from the top). <paramref name="hasData"/> tells whether any cell has a value.
        /// </summary>
        public static ElevationRaster ReadEsriRasterAsciifile(string fileName, out bool hasData)
        {
            var tokens = File.ReadAllText(fileName).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var header = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            var t = 0;
            while (t + 1 < tokens.Length && char.IsLetter(tokens[t][0]))
            {
                header[tokens[t]] = double.Parse(tokens[t + 1], CultureInfo.InvariantCulture);
                t += 2;
            }
            int nx = (int)header["ncols"], ny = (int)header["nrows"];
            double dx = header.ContainsKey("cellsize") ? header["cellsize"] : header["dx"];
            double dy = header.ContainsKey("cellsize") ? header["cellsize"] : header["dy"];
            double x = header.ContainsKey("xllcorner") ? header["xllcorner"] : header["xllcenter"] - dx / 2;
            double y = header.ContainsKey("yllcorner") ? header["yllcorner"] : header["yllcenter"] - dy / 2;
            var delete = header.ContainsKey("nodata_value") ? (float)header["nodata_value"] : -9999f;
            if (tokens.Length - t < nx * ny)
                throw new FormatException(fileName + ": " + (tokens.Length - t) + " values for a " + nx + " x " + ny + " grid");
            var values = new float[nx * ny];
            for (var row = 0; row < ny; row++)
            {
                for (var i = 0; i < nx; i++)
                    values[(ny - 1 - row) * nx + i] = float.Parse(tokens[t++], CultureInfo.InvariantCulture);
            }
            hasData = values.Any(v => v != delete);
            return new ElevationRaster
            {
                nx = nx,
                ny = ny,
                dx = dx,
                dy = dy,
                LowerLeftCorner = new Point2D(x, y),
                fArrar = values,
                DelVal = delete,
            };
        }

        /// <summary>Converts the raster's values (not its delete values) from one length unit code to another.</summary>
        public static void ConvertRasterUnit(int fromUnit, int toUnit, ElevationRaster raster)
        {
            if (!UnitLengths.ContainsKey(fromUnit) || !UnitLengths.ContainsKey(toUnit))
                throw new NotSupportedException("unit code " + fromUnit + " or " + toUnit + " is not a known length unit");
            var factor = (float)(UnitLengths[fromUnit] / UnitLengths[toUnit]);
            for (var i = 0; i < raster.fArrar.Length; i++)
            {
                if (raster.fArrar[i] != raster.DelVal)
                    raster.fArrar[i] *= factor;
            }
        }
    }
}
