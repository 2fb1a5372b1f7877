// Stand-in for ThinkGeo MapSuite Core: Feature (geometry kept as well-known binary, an Id and column values),
// FeatureSourceColumn and the keyed GeoCollection.
namespace ThinkGeo.MapSuite.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using NetTopologySuite.Geometries;

    /// <summary>A geometry with an Id, column values and a tag. <see cref="GetShape"/> returns a fresh copy.</summary>
    public class Feature
    {
        private byte[] _wkb;
        private Geometry _geometry;

        public Feature(BaseShape baseShape) : this(baseShape.GetWellKnownBinary(), baseShape.Id)
        {
        }

        public Feature(BaseShape baseShape, IDictionary<string, string> columnValues) : this(baseShape)
        {
            foreach (KeyValuePair<string, string> pair in columnValues)
            {
                ColumnValues[pair.Key] = pair.Value;
            }
        }

        public Feature(Vertex vertex) : this(new PointShape(vertex))
        {
        }

        public Feature(Vertex vertex, string id) : this(new PointShape(vertex).GetWellKnownBinary(), id)
        {
        }

        public Feature(byte[] wellKnownBinary) : this(wellKnownBinary, Guid.NewGuid().ToString())
        {
        }

        public Feature(byte[] wellKnownBinary, string id)
        {
            _wkb = wellKnownBinary;
            Id = id;
        }

        public string Id { get; set; }

        public object Tag { get; set; }

        public Dictionary<string, string> ColumnValues { get; } = new Dictionary<string, string>();

        /// <summary>The geometry, read once.</summary>
        internal Geometry Geometry => _geometry ?? (_geometry = Nts.Read(_wkb));

        /// <summary>A new shape carrying this feature's Id.</summary>
        public BaseShape GetShape()
        {
            BaseShape shape = Nts.FromGeometry(Geometry);
            shape.Id = Id;
            return shape;
        }

        public byte[] GetWellKnownBinary() => (byte[])_wkb.Clone();

        /// <summary>A new rectangle each time.</summary>
        public RectangleShape GetBoundingBox() => RectangleShape.FromEnvelope(Geometry.EnvelopeInternal);

        /// <summary>A copy with the same Id, tag and column values.</summary>
        internal Feature CloneWith(Geometry geometry)
        {
            var f = new Feature(Nts.Write(geometry), Id) { Tag = Tag };
            foreach (KeyValuePair<string, string> pair in ColumnValues)
            {
                f.ColumnValues[pair.Key] = pair.Value;
            }

            return f;
        }
    }

    /// <summary>A column of a feature source.</summary>
    public class FeatureSourceColumn
    {
        public FeatureSourceColumn(string columnName) : this(columnName, "String", 0)
        {
        }

        public FeatureSourceColumn(string columnName, string typeName, int maxLength)
        {
            ColumnName = columnName;
            TypeName = typeName;
            MaxLength = maxLength;
        }

        public string ColumnName { get; set; }

        public string TypeName { get; set; }

        public int MaxLength { get; set; }
    }

    /// <summary>
    /// An ordered list whose items also have unique string keys. <see cref="Add(T)"/> keys a feature by its Id
    /// (when free) and anything else by a new Guid.
    /// </summary>
    public class GeoCollection<T> : IEnumerable<T>
    {
        private readonly List<string> _keys = new List<string>();
        private readonly List<T> _items = new List<T>();
        private readonly Dictionary<string, T> _byKey = new Dictionary<string, T>();

        public int Count => _items.Count;

        public T this[int index] => _items[index];

        public T this[string key] => _byKey[key];

        public void Add(T item) => Insert(_items.Count, item);

        public void Add(string key, T item) => Insert(_items.Count, key, item);

        public void Insert(int index, T item) => Insert(index, NewKey(item), item);

        public void Insert(int index, string key, T item)
        {
            _byKey.Add(key, item);
            _keys.Insert(index, key);
            _items.Insert(index, item);
        }

        public bool Contains(string key) => key != null && _byKey.ContainsKey(key);

        public int IndexOf(T item) => _items.IndexOf(item);

        public bool Remove(string key)
        {
            int i = key == null ? -1 : _keys.IndexOf(key);
            if (i < 0)
            {
                return false;
            }

            RemoveAt(i);
            return true;
        }

        public bool Remove(T item)
        {
            int i = _items.IndexOf(item);
            if (i < 0)
            {
                return false;
            }

            RemoveAt(i);
            return true;
        }

        public void RemoveAt(int index)
        {
            _byKey.Remove(_keys[index]);
            _keys.RemoveAt(index);
            _items.RemoveAt(index);
        }

        public void Clear()
        {
            _byKey.Clear();
            _keys.Clear();
            _items.Clear();
        }

        public Collection<string> GetKeys() => new Collection<string>(new List<string>(_keys));

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private string NewKey(T item)
        {
            string id = (item as Feature)?.Id;
            return id != null && !_byKey.ContainsKey(id) ? id : Guid.NewGuid().ToString();
        }
    }
}
