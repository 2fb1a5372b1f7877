// Stand-in for ThinkGeo MapSuite Core: feature sources. The public methods call the protected virtual ...Core methods
// (which derived sources override), reproject through the optional Projection, and build the spatial queries
// (nearest, intersecting) on top of GetFeaturesInsideBoundingBoxCore. In-memory and shapefile sources are included.
namespace ThinkGeo.MapSuite.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using NetTopologySuite.Geometries;
    using NetTopologySuite.Operation.Distance;

    public enum ReturningColumnsType { NoColumns, AllColumns }

    public enum ShapeFileReadWriteMode { ReadOnly, ReadWrite }

    public enum DbfColumnType { Character, Numeric, Float, Date, Logical }

    /// <summary>Pending edits of a feature source, keyed by feature id.</summary>
    public class TransactionBuffer
    {
        public Dictionary<string, Feature> AddBuffer { get; } = new Dictionary<string, Feature>();

        public Collection<string> DeleteBuffer { get; } = new Collection<string>();

        public Dictionary<string, Feature> EditBuffer { get; } = new Dictionary<string, Feature>();
    }

    /// <summary>Outcome of a commit.</summary>
    public class TransactionResult
    {
        public int TotalSuccessCount { get; set; }

        public int TotalFailureCount { get; set; }
    }

    /// <summary>Base of the feature sources.</summary>
    public abstract class FeatureSource
    {
        public bool IsOpen { get; private set; }

        /// <summary>Converts between the source's coordinates (internal) and the map's (external).</summary>
        public Projection Projection { get; set; }

        public virtual bool IsEditable => false;

        public bool IsInTransaction { get; private set; }

        public TransactionBuffer TransactionBuffer { get; private set; } = new TransactionBuffer();

        public void Open()
        {
            if (!IsOpen)
            {
                if (Projection != null && !Projection.IsOpen)
                {
                    Projection.Open();
                }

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

        public Collection<Feature> GetAllFeatures(ReturningColumnsType returningColumnType) => GetAllFeatures(ColumnNames(returningColumnType));

        public Collection<Feature> GetAllFeatures(IEnumerable<string> returningColumnNames)
        {
            EnsureOpen();
            return ToExternal(GetAllFeaturesCore(returningColumnNames ?? new string[0]));
        }

        public Collection<Feature> GetFeaturesInsideBoundingBox(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            EnsureOpen();
            RectangleShape box = Projection == null ? boundingBox : Projection.ConvertToInternalExtent(boundingBox);
            return ToExternal(GetFeaturesInsideBoundingBoxCore(box, returningColumnNames ?? new string[0]));
        }

        /// <summary>Features meeting <paramref name="targetShape"/> (in map coordinates).</summary>
        public Collection<Feature> GetFeaturesIntersecting(BaseShape targetShape, IEnumerable<string> returningColumnNames)
        {
            Geometry target = targetShape.ToGeometry();
            Collection<Feature> candidates = GetFeaturesInsideBoundingBox(targetShape.GetBoundingBox(), returningColumnNames);
            return new Collection<Feature>(candidates.Where(f => f.Geometry.Intersects(target)).ToList());
        }

        /// <summary>Up to <paramref name="maxItemsToFind"/> features within <paramref name="searchRadius"/> of the shape, nearest first.</summary>
        public Collection<Feature> GetFeaturesNearestTo(BaseShape targetShape, GeographyUnit unitOfData, int maxItemsToFind, IEnumerable<string> returningColumnNames, double searchRadius, DistanceUnit unitOfSearchRadius)
        {
            Geometry target = targetShape.ToGeometry();
            double radius = Units.ToShapeUnits(searchRadius, unitOfSearchRadius, unitOfData, target.EnvelopeInternal.Centre.Y);
            RectangleShape box = targetShape.GetBoundingBox();
            box.Set(box.LowerLeftPoint.X - radius, box.LowerLeftPoint.Y - radius, box.UpperRightPoint.X + radius, box.UpperRightPoint.Y + radius);
            double limit = searchRadius * Units.MetersPer(unitOfSearchRadius);
            return new Collection<Feature>(GetFeaturesInsideBoundingBox(box, returningColumnNames)
                .Select(f => new { Feature = f, Meters = Meters(target, f.Geometry, unitOfData) })
                .Where(x => x.Meters <= limit)
                .OrderBy(x => x.Meters)
                .Take(Math.Max(0, maxItemsToFind))
                .Select(x => x.Feature)
                .ToList());
        }

        public Collection<FeatureSourceColumn> GetColumns()
        {
            EnsureOpen();
            return GetColumnsCore();
        }

        public int GetCount()
        {
            EnsureOpen();
            return GetCountCore();
        }

        /// <summary>A new rectangle covering the features, or null when there are none.</summary>
        public RectangleShape GetBoundingBox()
        {
            EnsureOpen();
            RectangleShape box = GetBoundingBoxCore();
            return box == null || Projection == null ? box : Projection.ConvertToExternalExtent(box);
        }

        public void BeginTransaction()
        {
            TransactionBuffer = new TransactionBuffer();
            IsInTransaction = true;
        }

        public TransactionResult CommitTransaction()
        {
            if (!IsInTransaction)
            {
                throw new InvalidOperationException("No transaction has been begun.");
            }

            EnsureOpen();
            TransactionResult result = CommitTransactionCore(TransactionBuffer);
            RollbackTransaction();
            return result;
        }

        public void RollbackTransaction()
        {
            TransactionBuffer = new TransactionBuffer();
            IsInTransaction = false;
        }

        protected virtual void OpenCore()
        {
        }

        protected virtual void CloseCore()
        {
        }

        protected abstract Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames);

        /// <summary>By default, the features whose bounding boxes meet <paramref name="boundingBox"/>.</summary>
        protected virtual Collection<Feature> GetFeaturesInsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Envelope box = boundingBox.Envelope;
            return new Collection<Feature>(GetAllFeaturesCore(returningColumnNames).Where(f => box.Intersects(f.Geometry.EnvelopeInternal)).ToList());
        }

        protected virtual Collection<FeatureSourceColumn> GetColumnsCore() => new Collection<FeatureSourceColumn>();

        protected virtual int GetCountCore() => GetAllFeaturesCore(new string[0]).Count;

        protected virtual RectangleShape GetBoundingBoxCore()
        {
            var box = new Envelope();
            foreach (Feature f in GetAllFeaturesCore(new string[0]))
            {
                box.ExpandToInclude(f.Geometry.EnvelopeInternal);
            }

            return RectangleShape.FromEnvelope(box);
        }

        protected virtual TransactionResult CommitTransactionCore(TransactionBuffer transactions)
        {
            throw new NotSupportedException("This feature source is read-only.");
        }

        private static double Meters(Geometry a, Geometry b, GeographyUnit unit)
        {
            Coordinate[] nearest = DistanceOp.NearestPoints(a, b);
            return Units.GetDistance(nearest[0].X, nearest[0].Y, nearest[1].X, nearest[1].Y, unit, DistanceUnit.Meter);
        }

        private IEnumerable<string> ColumnNames(ReturningColumnsType type) =>
            type == ReturningColumnsType.AllColumns ? GetColumns().Select(c => c.ColumnName).ToList() : new List<string>();

        /// <summary>
        /// This stub opens a closed source on demand, both here and through every public query that
        /// calls this method; ThinkGeo instead throws an InvalidOperationException when a query is
        /// made on a source that has not been opened.
        /// </summary>
        private void EnsureOpen()
        {
            if (!IsOpen)
            {
                Open();
            }
        }

        private Collection<Feature> ToExternal(Collection<Feature> features) =>
            Projection == null ? features : new Collection<Feature>(features.Select(Projection.ConvertToExternalProjection).ToList());
    }

    /// <summary>Features kept in memory, keyed by id in <see cref="InternalFeatures"/>.</summary>
    public class InMemoryFeatureSource : FeatureSource
    {
        public InMemoryFeatureSource(IEnumerable<FeatureSourceColumn> featureSourceColumns, IEnumerable<Feature> features)
        {
            foreach (FeatureSourceColumn c in featureSourceColumns ?? new FeatureSourceColumn[0])
            {
                Columns.Add(c);
            }

            foreach (Feature f in features ?? new Feature[0])
            {
                InternalFeatures.Add(f);
            }
        }

        public override bool IsEditable => true;

        public GeoCollection<Feature> InternalFeatures { get; } = new GeoCollection<Feature>();

        public Collection<FeatureSourceColumn> Columns { get; } = new Collection<FeatureSourceColumn>();

        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames) => new Collection<Feature>(InternalFeatures.ToList());

        protected override Collection<FeatureSourceColumn> GetColumnsCore() => Columns;

        protected override int GetCountCore() => InternalFeatures.Count;

        protected override TransactionResult CommitTransactionCore(TransactionBuffer transactions)
        {
            var result = new TransactionResult();
            foreach (KeyValuePair<string, Feature> add in transactions.AddBuffer)
            {
                InternalFeatures.Remove(add.Key);
                InternalFeatures.Add(add.Key, add.Value);
                result.TotalSuccessCount++;
            }

            foreach (string id in transactions.DeleteBuffer)
            {
                if (InternalFeatures.Remove(id))
                {
                    result.TotalSuccessCount++;
                }
                else
                {
                    result.TotalFailureCount++;
                }
            }

            foreach (KeyValuePair<string, Feature> edit in transactions.EditBuffer)
            {
                if (InternalFeatures.Contains(edit.Key))
                {
                    int index = InternalFeatures.IndexOf(InternalFeatures[edit.Key]);
                    InternalFeatures.Remove(edit.Key);
                    InternalFeatures.Insert(index, edit.Key, edit.Value);
                    result.TotalSuccessCount++;
                }
                else
                {
                    result.TotalFailureCount++;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// A read-only shapefile, read whole on Open with NetTopologySuite's shapefile reader; attributes become column
    /// values (text, numbers in the invariant culture). The index file is not needed and not read.
    /// </summary>
    public class ShapeFileFeatureSource : FeatureSource
    {
        private readonly List<Feature> _features = new List<Feature>();
        private readonly Collection<FeatureSourceColumn> _columns = new Collection<FeatureSourceColumn>();

        /// <summary>
        /// In ThinkGeo a shapefile source opened in read-write mode can be edited through
        /// transactions. This stub has no such mode and keeps the base IsEditable of false, so
        /// CommitTransaction always ends in the base NotSupportedException.
        /// </summary>
        public ShapeFileFeatureSource(string shapePathFileName)
        {
            ShapePathFileName = shapePathFileName;
        }

        public string ShapePathFileName { get; set; }

        protected override void OpenCore()
        {
            _features.Clear();
            _columns.Clear();
            NetTopologySuite.Features.Feature[] read = NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(ShapePathFileName);
            int row = 0;
            foreach (NetTopologySuite.Features.Feature f in read)
            {
                row++;
                if (f.Geometry == null || f.Geometry.IsEmpty)
                {
                    continue;
                }

                var feature = new Feature(Nts.Write(f.Geometry), row.ToString(CultureInfo.InvariantCulture));
                if (f.Attributes != null)
                {
                    foreach (string name in f.Attributes.GetNames())
                    {
                        feature.ColumnValues[name] = Convert.ToString(f.Attributes[name], CultureInfo.InvariantCulture);
                    }
                }

                _features.Add(feature);
            }

            // The column list is taken from the first record's attribute names. When the file has
            // no records, this stub reports no columns, although ThinkGeo reads the columns from
            // the DBF header.
            if (read.Length > 0 && read[0].Attributes != null)
            {
                foreach (string name in read[0].Attributes.GetNames())
                {
                    _columns.Add(new FeatureSourceColumn(name));
                }
            }
        }

        protected override void CloseCore() => _features.Clear();

        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames) => new Collection<Feature>(_features.ToList());

        protected override Collection<FeatureSourceColumn> GetColumnsCore() => _columns;
    }
}
