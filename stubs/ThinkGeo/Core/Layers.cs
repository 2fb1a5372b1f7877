// Stand-in for ThinkGeo MapSuite Core: layers, zoom levels, query and edit tools. A FeatureLayer draws the features of
// the canvas extent (fetched through its FeatureSource's ...Core methods) with the styles of the zoom level in effect;
// each default style is given the features of its own kind (areas, lines, points).
// Raster layers draw an image placed by a world file or a given extent, read with System.Drawing (no GDAL: formats
// System.Drawing cannot read are not drawn). OgrFeatureLayer reads shapefiles only. BingMapsLayer draws nothing (no network).
namespace ThinkGeo.MapSuite.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    public enum ApplyUntilZoomLevel
    {
        None, Level01, Level02, Level03, Level04, Level05, Level06, Level07, Level08, Level09, Level10,
        Level11, Level12, Level13, Level14, Level15, Level16, Level17, Level18, Level19, Level20,
    }

    public enum BingMapsMapType { Road, Aerial, AerialWithLabels, Birdseye, BirdseyeWithLabels }

    /// <summary>Base of the layers: open/close, visibility, bounding box and drawing.</summary>
    public abstract class Layer
    {
        public string Name { get; set; } = string.Empty;

        public bool IsVisible { get; set; } = true;

        public bool IsOpen { get; private set; }

        public virtual bool HasBoundingBox => false;

        public void Open()
        {
            if (!IsOpen)
            {
                OpenCore();
                IsOpen = true;
            }
        }

        public void Close()
        {
            if (IsOpen)
            {
                CloseCore();
                IsOpen = false;
            }
        }

        /// <summary>A new rectangle, or null when the layer has no extent.</summary>
        public RectangleShape GetBoundingBox()
        {
            Open();
            return GetBoundingBoxCore();
        }

        /// <summary>Draws the layer (opened if needed) when visible; its drawing is painted before the next layer's.</summary>
        public void Draw(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            if (!IsVisible)
            {
                return;
            }

            Open();
            DrawCore(canvas, labelsInAllLayers ?? new Collection<SimpleCandidate>());
            canvas.Flush();
        }

        protected virtual void OpenCore()
        {
        }

        protected virtual void CloseCore()
        {
        }

        protected virtual RectangleShape GetBoundingBoxCore() => null;

        protected abstract void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers);
    }

    /// <summary>Fills the whole canvas with a brush.</summary>
    public class BackgroundLayer : Layer
    {
        public BackgroundLayer() : this(new GeoSolidBrush(GeoColor.StandardColors.White))
        {
        }

        public BackgroundLayer(GeoBrush backgroundBrush)
        {
            BackgroundBrush = backgroundBrush;
        }

        public GeoBrush BackgroundBrush { get; set; }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var all = new[] { new PointF(0, 0), new PointF(canvas.Width, 0), new PointF(canvas.Width, canvas.Height), new PointF(0, canvas.Height) };
            canvas.DrawScreenArea(new[] { all }, null, BackgroundBrush, DrawingLevel.LevelOne, PenBrushDrawingOrder.BrushFirst);
        }
    }

    /// <summary>Styles for one scale; they also apply down to <see cref="ApplyUntilZoomLevel"/>.</summary>
    public class ZoomLevel
    {
        private AreaStyle _area = new AreaStyle();
        private LineStyle _line = new LineStyle();
        private PointStyle _point = new PointStyle();
        private TextStyle _text = new TextStyle();
        private bool _defaultsSet;

        public ZoomLevel(double scale)
        {
            Scale = scale;
        }

        public string Name { get; set; }

        public double Scale { get; set; }

        public ApplyUntilZoomLevel ApplyUntilZoomLevel { get; set; }

        public AreaStyle DefaultAreaStyle { get => _area; set => Set(ref _area, value); }

        public LineStyle DefaultLineStyle { get => _line; set => Set(ref _line, value); }

        public PointStyle DefaultPointStyle { get => _point; set => Set(ref _point, value); }

        public TextStyle DefaultTextStyle { get => _text; set => Set(ref _text, value); }

        public Collection<Style> CustomStyles { get; } = new Collection<Style>();

        internal bool HasStyles => _defaultsSet || CustomStyles.Count > 0;

        /// <summary>The custom styles when there are any, else the default ones.</summary>
        internal IEnumerable<Style> Styles => CustomStyles.Count > 0
            ? CustomStyles.ToList()
            : new Style[] { _area, _line, _point, _text }.Where(s => s != null);

        private void Set<T>(ref T field, T value)
        {
            field = value;
            _defaultsSet = true;
        }
    }

    /// <summary>The 20 zoom levels, scales halving from 1:590,591,790.</summary>
    public class ZoomLevelSet
    {
        private readonly Collection<ZoomLevel> _levels = new Collection<ZoomLevel>();

        public ZoomLevelSet()
        {
            for (int i = 0; i < 20; i++)
            {
                _levels.Add(new ZoomLevel(590591790.0 / Math.Pow(2, i)) { Name = "ZoomLevel" + (i + 1).ToString("00", CultureInfo.InvariantCulture) });
            }
        }

        public ZoomLevel ZoomLevel01 => _levels[0];

        /// <summary>The levels themselves (renaming them sticks).</summary>
        public Collection<ZoomLevel> GetZoomLevels() => _levels;

        /// <summary>The level whose scale is nearest (by ratio) to the scale of the extent.</summary>
        public ZoomLevel GetZoomLevel(RectangleShape worldExtent, float screenWidth, GeographyUnit mapUnit) =>
            _levels[IndexOf(ExtentHelper.GetScale(worldExtent, screenWidth, mapUnit))];

        /// <summary>The level whose styles draw at <paramref name="scale"/>: the nearest configured level at or above it that applies down to it.</summary>
        internal ZoomLevel GetZoomLevelForDrawing(double scale)
        {
            int k = IndexOf(scale);
            for (int j = k; j >= 0; j--)
            {
                ZoomLevel level = _levels[j];
                int until = Math.Max(j, (int)level.ApplyUntilZoomLevel - 1);
                if (level.HasStyles && until >= k)
                {
                    return level;
                }
            }

            return null;
        }

        private int IndexOf(double scale)
        {
            int best = 0;
            for (int i = 1; i < _levels.Count; i++)
            {
                if (Math.Abs(Math.Log(_levels[i].Scale / scale)) < Math.Abs(Math.Log(_levels[best].Scale / scale)))
                {
                    best = i;
                }
            }

            return best;
        }
    }

    /// <summary>A layer of features drawn with the styles of its <see cref="ZoomLevelSet"/>.</summary>
    public abstract class FeatureLayer : Layer
    {
        public FeatureSource FeatureSource { get; set; }

        public ZoomLevelSet ZoomLevelSet { get; set; } = new ZoomLevelSet();

        public QueryTools QueryTools => new QueryTools(FeatureSource);

        public EditTools EditTools => new EditTools(FeatureSource);

        public override bool HasBoundingBox => true;

        protected override void OpenCore() => FeatureSource.Open();

        protected override void CloseCore() => FeatureSource.Close();

        protected override RectangleShape GetBoundingBoxCore() => FeatureSource.GetBoundingBox();

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            ZoomLevel level = ZoomLevelSet.GetZoomLevelForDrawing(canvas.CurrentScale);
            if (level == null)
            {
                return;
            }

            List<Style> styles = level.Styles.Where(s => s.IsActive).ToList();
            List<string> columns = styles.SelectMany(s => s.GetRequiredColumnNames()).Distinct().ToList();
            if (!FeatureSource.IsOpen)
            {
                FeatureSource.Open();
            }

            Collection<Feature> features = FeatureSource.GetFeaturesInsideBoundingBox(canvas.CurrentWorldExtent, columns);
            var labelsInThisLayer = new Collection<SimpleCandidate>();
            foreach (Style style in styles)
            {
                style.Draw(level.CustomStyles.Count > 0 ? features : OfKind(features, style), canvas, labelsInThisLayer, labelsInAllLayers);
            }
        }

        /// <summary>The features a default style draws: areas, lines or points (collections go to each).</summary>
        private static IEnumerable<Feature> OfKind(Collection<Feature> features, Style style) =>
            style is AreaStyle ? features.Where(f => !(f.Geometry is NetTopologySuite.Geometries.ILineal || f.Geometry is NetTopologySuite.Geometries.IPuntal))
            : style is LineStyle ? features.Where(f => !(f.Geometry is NetTopologySuite.Geometries.IPolygonal || f.Geometry is NetTopologySuite.Geometries.IPuntal))
            : style is PointStyle ? features.Where(f => !(f.Geometry is NetTopologySuite.Geometries.IPolygonal || f.Geometry is NetTopologySuite.Geometries.ILineal))
            : features;
    }

    /// <summary>A feature layer over an <see cref="InMemoryFeatureSource"/>.</summary>
    public class InMemoryFeatureLayer : FeatureLayer
    {
        public InMemoryFeatureLayer() : this(new FeatureSourceColumn[0], new Feature[0])
        {
        }

        public InMemoryFeatureLayer(IEnumerable<FeatureSourceColumn> featureSourceColumns, IEnumerable<Feature> features)
        {
            FeatureSource = new InMemoryFeatureSource(featureSourceColumns, features);
        }

        public GeoCollection<Feature> InternalFeatures => ((InMemoryFeatureSource)FeatureSource).InternalFeatures;

        public Collection<FeatureSourceColumn> Columns => ((InMemoryFeatureSource)FeatureSource).Columns;

        public void Clear() => InternalFeatures.Clear();

        /// <summary>Nothing to do: queries scan the features.</summary>
        public void BuildIndex()
        {
        }
    }

    /// <summary>A read-only shapefile layer (the index file settings are kept but not needed).</summary>
    public class ShapeFileFeatureLayer : FeatureLayer
    {
        public ShapeFileFeatureLayer() : this(string.Empty)
        {
        }

        public ShapeFileFeatureLayer(string shapePathFileName)
        {
            FeatureSource = new ShapeFileFeatureSource(shapePathFileName);
        }

        public string ShapePathFileName
        {
            get => ((ShapeFileFeatureSource)FeatureSource).ShapePathFileName;
            set => ((ShapeFileFeatureSource)FeatureSource).ShapePathFileName = value;
        }

        public string IndexPathFileName { get; set; }

        public bool RequireIndex { get; set; }

        public ShapeFileReadWriteMode ReadWriteMode { get; set; }
    }

    /// <summary>A vector file layer; only shapefiles can be read here, other files give an empty layer.</summary>
    public class OgrFeatureLayer : FeatureLayer
    {
        public OgrFeatureLayer(string pathFilename, string featureIdColumn)
        {
            FeatureSource = string.Equals(Path.GetExtension(pathFilename), ".shp", StringComparison.OrdinalIgnoreCase)
                ? (FeatureSource)new ShapeFileFeatureSource(pathFilename)
                : new InMemoryFeatureSource(null, null);
        }
    }

    /// <summary>Online imagery; there is no network here, so it draws nothing.</summary>
    public class BingMapsLayer : Layer
    {
        public string CacheDirectory { get; set; }

        public BingMapsMapType MapType { get; set; }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
        }
    }

    /// <summary>
    /// An image placed in world coordinates (the given extent, else its world file), drawn with colour translation
    /// (-255..255 per channel) and transparency (0 clear .. 255 opaque), between the scale thresholds.
    /// </summary>
    public abstract class RasterLayer : Layer
    {
        private GeoImage _image;

        protected RasterLayer(string imagePathFilename, RectangleShape imageExtent)
        {
            PathFilename = imagePathFilename;
            ImageExtent = imageExtent;
        }

        public string PathFilename { get; }

        public RectangleShape ImageExtent { get; private set; }

        public float RedTranslation { get; set; }

        public float GreenTranslation { get; set; }

        public float BlueTranslation { get; set; }

        public float Transparency { get; set; } = 255;

        /// <summary>Largest scale at which the layer draws.</summary>
        public double UpperThreshold { get; set; } = double.MaxValue;

        /// <summary>Smallest scale at which the layer draws.</summary>
        public double LowerThreshold { get; set; }

        public override bool HasBoundingBox => true;

        protected override void OpenCore()
        {
            try
            {
                _image = new GeoImage(PathFilename);
            }
            catch (ArgumentException)
            {
                // Not a format System.Drawing reads: the layer stays empty.
                _image = null;
                return;
            }

            if (ImageExtent == null)
            {
                ImageExtent = ReadWorldFile(_image.GetWidth(), _image.GetHeight()) ?? new RectangleShape(0, _image.GetHeight(), _image.GetWidth(), 0);
            }
        }

        protected override void CloseCore()
        {
            _image?.Dispose();
            _image = null;
        }

        protected override RectangleShape GetBoundingBoxCore() =>
            ImageExtent == null ? null : new RectangleShape(ImageExtent.UpperLeftPoint, ImageExtent.LowerRightPoint);

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            double scale = canvas.CurrentScale;
            if (_image == null || scale > UpperThreshold || scale < LowerThreshold)
            {
                return;
            }

            var matrix = new ColorMatrix(new[]
            {
                new float[] { 1, 0, 0, 0, 0 },
                new float[] { 0, 1, 0, 0, 0 },
                new float[] { 0, 0, 1, 0, 0 },
                new float[] { 0, 0, 0, Math.Max(0, Math.Min(255, Transparency)) / 255f, 0 },
                new float[] { RedTranslation / 255f, GreenTranslation / 255f, BlueTranslation / 255f, 0, 1 },
            });
            var attributes = new ImageAttributes();
            attributes.SetColorMatrix(matrix);
            canvas.DrawWorldImage(_image, ImageExtent, DrawingLevel.LevelOne, attributes);
        }

        /// <summary>Reads the six-line world file next to the image (.pgw/.jgw/.tfw..., .pngw..., .wld); rotation is ignored.</summary>
        private RectangleShape ReadWorldFile(int width, int height)
        {
            string ext = Path.GetExtension(PathFilename);
            var candidates = new List<string> { ".wld" };
            if (ext.Length >= 3)
            {
                candidates.Insert(0, ext.Substring(0, 2) + ext.Substring(ext.Length - 1) + "w");
                candidates.Insert(1, ext + "w");
            }

            foreach (string candidate in candidates)
            {
                string file = Path.ChangeExtension(PathFilename, candidate);
                if (!File.Exists(file))
                {
                    continue;
                }

                double[] v = File.ReadAllLines(file).Where(l => l.Trim().Length > 0).Take(6)
                    .Select(l => double.Parse(l.Trim(), CultureInfo.InvariantCulture)).ToArray();
                if (v.Length < 6)
                {
                    continue;
                }

                double minX = v[4] - v[0] / 2, maxY = v[5] - v[3] / 2;
                return new RectangleShape(minX, maxY, minX + v[0] * width, maxY + v[3] * height);
            }

            return null;
        }
    }

    /// <summary>A raster read with GDI+.</summary>
    public class GdiPlusRasterLayer : RasterLayer
    {
        public GdiPlusRasterLayer(string imagePathFilename) : base(imagePathFilename, null)
        {
        }

        public GdiPlusRasterLayer(string imagePathFilename, RectangleShape imageExtent) : base(imagePathFilename, imageExtent)
        {
        }
    }

    /// <summary>A raster in a GDAL format; only the formats System.Drawing reads are drawn.</summary>
    public class GdalRasterLayer : RasterLayer
    {
        public GdalRasterLayer(string imagePathFilename) : base(imagePathFilename, null)
        {
        }
    }

    /// <summary>Spatial queries on a layer's feature source.</summary>
    public class QueryTools
    {
        private readonly FeatureSource _source;

        public QueryTools(FeatureSource featureSource)
        {
            _source = featureSource;
        }

        public Collection<Feature> GetFeaturesIntersecting(BaseShape targetShape, ReturningColumnsType returningColumnType) =>
            _source.GetFeaturesIntersecting(targetShape, returningColumnType == ReturningColumnsType.AllColumns ? _source.GetColumns().Select(c => c.ColumnName).ToList() : new List<string>());

        public Collection<Feature> GetFeaturesNearestTo(BaseShape targetShape, GeographyUnit unitOfData, int maxItemsToFind, IEnumerable<string> returningColumnNames, double searchRadius, DistanceUnit unitOfSearchRadius) =>
            _source.GetFeaturesNearestTo(targetShape, unitOfData, maxItemsToFind, returningColumnNames, searchRadius, unitOfSearchRadius);
    }

    /// <summary>Edits of a layer's feature source, collected in its transaction.</summary>
    public class EditTools
    {
        private readonly FeatureSource _source;

        public EditTools(FeatureSource featureSource)
        {
            _source = featureSource;
        }

        public void BeginTransaction() => _source.BeginTransaction();

        public TransactionResult CommitTransaction() => _source.CommitTransaction();

        public string Add(BaseShape shape) => Add(new Feature(shape));

        public string Add(Feature feature)
        {
            Buffer().AddBuffer[feature.Id] = feature;
            return feature.Id;
        }

        public void Delete(string id) => Buffer().DeleteBuffer.Add(id);

        private TransactionBuffer Buffer()
        {
            if (!_source.IsInTransaction)
            {
                throw new InvalidOperationException("BeginTransaction must be called first.");
            }

            return _source.TransactionBuffer;
        }
    }
}
