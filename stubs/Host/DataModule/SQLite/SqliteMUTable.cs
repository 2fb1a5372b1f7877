// Stand-in for the host data module's tables on a SQLite model database: reads, spatial queries and the
// write commands (executed at once and reported to the container) of one table; node, link, catchment and
// pump station operations work from the table's model (CS msm_*, WD mw_*).
namespace LANNOLOR.Welrilio.DataModule.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using GeoAPI.Geometries;
    using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;
    using LANNOLOR.Welrilio.SharedComponents;
    using NetTopologySuite.Geometries;
    using NetTopologySuite.Operation.Polygonize;

    /// <summary>One table of the model database.</summary>
    public class SqliteMUTable : IMSMNodeTable, IMSMLinkTable, IMSMCatchmentTable, IMSMCatchConnTable, IMwPumpStationTable
    {
        private const string Geom = SqliteDataSource.GeometryColumn;

        /// <summary>Polygon tables and their connection table with the field naming the polygon.</summary>
        private static readonly Dictionary<string, KeyValuePair<string, string>> PolygonConnections = new Dictionary<string, KeyValuePair<string, string>>
        {
            { "msm_Catchment", new KeyValuePair<string, string>("msm_CatchCon", "CatchID") },
            { "mw_PumpStation", new KeyValuePair<string, string>("mw_PumpStationConn", "PumpStationID") },
        };

        private readonly SqliteDataTableContainer _container;
        private object _columnsConnection;
        private ColumnDefinitions _columns;

        internal SqliteMUTable(SqliteDataTableContainer container, string tableName, string displayName)
        {
            _container = container;
            TableName = tableName;
            TableDisplayName = displayName;
        }

        public string TableName { get; }

        public string TableDisplayName { get; }

        public IDataTableContainer DataTables => _container;

        public IColumnDefinitionCollection Columns
        {
            get
            {
                // Read again for every newly opened database.
                if (_columns == null || _columnsConnection != Source.DbConnection)
                {
                    var domainFields = _container.GetDomainFields(TableName);
                    _columns = new ColumnDefinitions(Source.GetColumns(TableName)
                        .Where(c => c.Key != Geom)
                        .Select(c => new ColumnDefinition(c.Key, ClrDbType(c.Value), domainFields.Contains(c.Key)))
                        .ToList());
                    _columnsConnection = Source.DbConnection;
                }

                return _columns;
            }
        }

        public Dictionary<string, Dictionary<string, string>> ValidationInfo { get; private set; } = new Dictionary<string, Dictionary<string, string>>();

        private SqliteDataSource Source => _container.Source;

        private string[] NodeTables => TableName.StartsWith("mw_", StringComparison.Ordinal) ? SqliteDataSource.WdNodeTables : SqliteDataSource.CsNodeTables;

        private string[] LinkTables => TableName.StartsWith("mw_", StringComparison.Ordinal) ? SqliteDataSource.WdLinkTables : SqliteDataSource.CsLinkTables;

        #region Reads

        public List<string> GetMUIDs() => GetMUIDsWhere(null);

        public List<string> GetMUIDs(string field, string value, bool showMessageIfNotExist = true) =>
            GetMUIDsWhere(field + " = @v1", null, true, value);

        public List<string> GetMUIDs(string field1, string value1, string field2, string value2, bool showMessageIfNotExist = true) =>
            GetMUIDsWhere(field1 + " = @v1 AND " + field2 + " = @v2", null, true, value1, value2);

        public List<string> GetMUIDs(string field, string value, bool activeOnly, string orderBy, bool showMessageIfNotExist) =>
            GetMUIDsWhere(field + " = @v1", orderBy, activeOnly, value);

        public List<string> GetMUIDsWhere(string whereSql, string orderBy = null, bool activeOnly = true) => GetMUIDsWhere(whereSql, orderBy, activeOnly, new string[0]);

        public string BuildWhereInContent(string field, IEnumerable<string> values, bool notIn)
        {
            var list = values.Select(v => "'" + v.Replace("'", "''") + "'").ToList();
            if (list.Count == 0)
                return string.Empty;
            return field + (notIn ? " NOT IN (" : " IN (") + string.Join(",", list) + ")";
        }

        public string GetString(string muid, string field) => Convert.ToString(GetValue(muid, field), CultureInfo.InvariantCulture);

        public int? GetInt(string muid, string field)
        {
            var value = GetValue(muid, field);
            return value == null ? (int?)null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public double? GetDouble(string muid, string field, bool convertUnit = false)
        {
            var value = GetValue(muid, field);
            return value == null ? (double?)null : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public Dictionary<string, string> GetMuidStringFieldsWhereOrder(string field, string whereSql = null, string orderBy = null, bool activeOnly = true) =>
            GetMuidAndFieldsWhereOrder(new List<string> { field }, whereSql, orderBy, activeOnly).ToDictionary(p => p.Key, p => Convert.ToString(p.Value[0], CultureInfo.InvariantCulture));

        public Dictionary<string, int?> GetMuidIntFieldsWhereOrder(string field, string whereSql = null, string orderBy = null, bool activeOnly = true) =>
            GetMuidAndFieldsWhereOrder(new List<string> { field }, whereSql, orderBy, activeOnly).ToDictionary(p => p.Key, p => p.Value[0] == null ? (int?)null : Convert.ToInt32(p.Value[0], CultureInfo.InvariantCulture));

        public Dictionary<string, double?> GetMuidDoubleFieldsWhereOrder(string field, string whereSql = null, string orderBy = null, bool activeOnly = true) =>
            GetMuidAndFieldsWhereOrder(new List<string> { field }, whereSql, orderBy, activeOnly).ToDictionary(p => p.Key, p => p.Value[0] == null ? (double?)null : Convert.ToDouble(p.Value[0], CultureInfo.InvariantCulture));

        /// <summary>MUID to the field values in field order (strings, ints and doubles as stored; null for NULL).</summary>
        public Dictionary<string, List<object>> GetMuidAndFieldsWhereOrder(List<string> fields, string whereSql = null, string orderBy = null, bool activeOnly = true)
        {
            var sql = "SELECT MUID" + string.Concat(fields.Select(f => ", " + f)) + " FROM " + TableName + SqliteDataSource.Where(whereSql, activeOnly) + OrderBy(orderBy);
            var result = new Dictionary<string, List<object>>();
            foreach (var row in Source.Query(sql, null, r => r))
                result[Convert.ToString(row[0], CultureInfo.InvariantCulture)] = row.Skip(1).Select(v => v is long l ? (object)(int)l : v).ToList();
            return result;
        }

        public List<string> GetDistinctStrings(string field, bool activeOnly) =>
            Distinct(field, activeOnly).Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToList();

        public List<double?> GetDistinctDoubles(string field, bool activeOnly) =>
            Distinct(field, activeOnly).Select(v => (double?)Convert.ToDouble(v, CultureInfo.InvariantCulture)).ToList();

        public List<int?> GetDistinctInts(string field, bool activeOnly) =>
            Distinct(field, activeOnly).Select(v => (int?)Convert.ToInt32(v, CultureInfo.InvariantCulture)).ToList();

        public string GetDomainNameFromValue(string field, string value) =>
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var code) && _container.GetDomain(TableName, field, null).TryGetValue(code, out var name)
                ? name
                : value;

        public List<string> GetDistinctStringsFilteredOrder(string field, string filterField1, string filterValue1, string filterField2, string filterValue2, string orderBy, bool activeOnly)
        {
            var sql = "SELECT DISTINCT " + field + " FROM " + TableName + SqliteDataSource.Where(filterField1 + " = @v1 AND " + filterField2 + " = @v2", activeOnly) + OrderBy(orderBy);
            return Source.Query(sql, Parameters(filterValue1, filterValue2), r => Convert.ToString(r[0], CultureInfo.InvariantCulture));
        }

        public string GetNearestMUID(double x, double y, double tolerance, string excludeMuid = null)
        {
            var point = GeometryFactory.Default.CreatePoint(new Coordinate(x, y));
            var box = Wkb.FromBox(x - tolerance, y - tolerance, x + tolerance, y + tolerance);
            return Source.GetMuidGeometriesWhereAndOrdered(TableName, BoxPredicate(box.EnvelopeInternal))
                .Where(p => p.Key != excludeMuid)
                .Select(p => new { p.Key, Distance = Wkb.Read(p.Value).Distance(point) })
                .Where(p => p.Distance <= tolerance)
                .OrderBy(p => p.Distance)
                .Select(p => p.Key)
                .FirstOrDefault();
        }

        public List<string> GetBoxIntersectingMuids(Rectangle box) =>
            Source.GetIntersectingMuids(TableName, Wkb.FromBox(box.LowerLeft.X, box.LowerLeft.Y, box.UpperRight.X, box.UpperRight.Y));

        public List<string> GetPolygonIntersectingMuids(IPolygon polygon) => Source.GetIntersectingMuids(TableName, polygon?.NtsGeometry);

        public List<string> GetLineIntersectingMuids(List<Point2D> line) => Source.GetIntersectingMuids(TableName, MakeGeometry(line, "LINESTRING"));

        public bool IsMuidExistInActive(string muid) => Source.ExistsIn(TableName, muid);

        public IGeometry GetGeometry(string muid) => GeometryWrap.Wrap(ReadGeometry(muid));

        public IGeometry GetGeometryEx(string muid) => GetGeometry(muid);

        public bool GetArea(string muid, out double area)
        {
            var geometry = ReadGeometry(muid);
            area = geometry?.Area ?? 0;
            return geometry != null;
        }

        /// <summary>The Length field if set, else the length of the geometry.</summary>
        public bool GetLength(string muid, out double length)
        {
            var value = Columns.GetIndex("Length") >= 0 ? GetDouble(muid, "Length") : null;
            var geometry = value.HasValue ? null : ReadGeometry(muid);
            length = value ?? geometry?.Length ?? 0;
            return value.HasValue || geometry != null;
        }

        public IEnumerable<string> GetConnectionIDsFromPolygonBasedID(string muid) =>
            PolygonConnections.TryGetValue(TableName, out var connection) && Source.TableExists(connection.Key)
                ? ((SqliteMUTable)_container[connection.Key]).GetMUIDs(connection.Value, muid)
                : new List<string>();

        public List<string> GetUpstreamLinks(string nodeMuid) => LinksAt(nodeMuid, "_ToNodeID");

        public List<string> GetDownstreamLinks(string nodeMuid) => LinksAt(nodeMuid, "_FromNodeID");

        public int GetNumberofLinks(string nodeMuid) => LinksAt(nodeMuid, "_FromNodeID", LinkTables.Take(1)).Count + LinksAt(nodeMuid, "_ToNodeID", LinkTables.Take(1)).Count;

        public int GetNumberofOtherEdgesThanLinks(string nodeMuid) => LinksAt(nodeMuid, "_FromNodeID", LinkTables.Skip(1)).Count + LinksAt(nodeMuid, "_ToNodeID", LinkTables.Skip(1)).Count;

        public IMUTable FromToNodeTable(string nodeId) => NodeTables.Where(t => Source.ExistsIn(t, nodeId)).Select(t => _container[t]).FirstOrDefault();

        public void GetInOutMuidsByNodeID(string nodeMuid, out List<string> inLinks, out List<string> outLinks)
        {
            inLinks = GetMUIDs("_ToNodeID", nodeMuid);
            outLinks = GetMUIDs("_FromNodeID", nodeMuid);
        }

        /// <summary>The polygon cut by the line, as MULTIPOLYGON WKB of the pieces; null if the line does not cut it in two or more.</summary>
        public byte[] Split(string muid, byte[] cutterLineWkb)
        {
            var polygon = ReadGeometry(muid);
            var cutter = Wkb.Read(cutterLineWkb);
            if (polygon == null || cutter == null || !polygon.Intersects(cutter))
                return null;
            var polygonizer = new Polygonizer();
            polygonizer.Add(polygon.Boundary.Union(cutter));
            var pieces = polygonizer.GetPolygons().Cast<Polygon>().Where(p => polygon.Contains(p.InteriorPoint)).ToArray();
            return pieces.Length < 2 ? null : Wkb.Write(GeometryFactory.Default.CreateMultiPolygon(pieces));
        }

        #endregion

        #region Writes

        public IDBCommand InsertByCommand(ref string muid, List<Point2D> vertices, Dictionary<string, object> values = null) =>
            Insert(ref muid, MakeGeometry(vertices, GeometryKind), values);

        public IDBCommand InsertByCommand(ref string muid, IGeometry geometry) => Insert(ref muid, geometry?.NtsGeometry, null);

        public IDBCommand InsertByCommand(out string errorMessage, IGeometry geometry, Dictionary<string, object> values = null, object scenario = null, bool reserved = true)
        {
            string muid = null;
            errorMessage = null;
            try
            {
                return Insert(ref muid, geometry?.NtsGeometry, values, true);
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return _container.Complete(false);
            }
        }

        public IDBCommand SetValueByCommand(string muid, string field, string value, object scenario = null, bool reserved = true, bool checkDomain = true, object tag = null) =>
            Run(() =>
            {
                var changed = Source.Execute("UPDATE " + TableName + " SET " + field + " = @v1 WHERE MUID = @m", Parameters(value).With("@m", muid)) > 0;
                // A new MUID is reported as a rename, "newMuid;oldMuid".
                if (changed)
                    _container.Record(TableName, field == "MUID" ? DbAction.RenameMUIDOnly : DbAction.Update, field == "MUID" ? value + ";" + muid : muid);
                return changed;
            });

        public IDBCommand DeleteByCommand(string muid, object scenario = null, bool reserved = true, bool reserved2 = false) =>
            MultiDeleteByCommand(new List<string> { muid }, scenario, reserved, reserved2);

        public IDBCommand MultiDeleteByCommand(List<string> muids, object scenario, bool reserved, bool reserved2) => Run(() => Delete(muids));

        /// <summary>Deletes the rows, and the connection rows of a deleted polygon with them, as the data module does.</summary>
        private bool Delete(IEnumerable<string> muids)
        {
            var deleted = false;
            foreach (var muid in muids)
            {
                var connections = GetConnectionIDsFromPolygonBasedID(muid).ToList();
                if (Source.Execute("DELETE FROM " + TableName + " WHERE MUID = @m", Parameters().With("@m", muid)) > 0)
                {
                    deleted = true;
                    _container.Record(TableName, DbAction.Delete, muid);
                    if (connections.Count > 0)
                        ((SqliteMUTable)_container[PolygonConnections[TableName].Key]).Delete(connections);
                }
            }

            return deleted;
        }

        public IDBCommand DuplicateRowByCommand(string muid, ref string newMuid, byte[] wkb = null, Dictionary<string, object> values = null)
        {
            var row = Source.Query("SELECT * FROM " + TableName + " WHERE MUID = @m", Parameters().With("@m", muid), r => r).FirstOrDefault();
            if (row == null)
                return _container.Complete(false);
            var names = Source.GetColumns(TableName).Select(c => c.Key).ToList();
            var copy = new Dictionary<string, object>();
            for (var i = 0; i < names.Count; i++)
            {
                if (names[i] != "MUID" && names[i] != "Active" && names[i] != Geom)
                    copy[names[i]] = row[i];
            }

            foreach (var value in values ?? new Dictionary<string, object>())
                copy[value.Key] = value.Value;
            var geometry = wkb != null ? Wkb.Read(wkb) : Wkb.Read(row[names.IndexOf(Geom)] as byte[]);
            return Insert(ref newMuid, geometry, copy);
        }

        IDBCommand IMSMLinkTable.DuplicateRowByCommand(string muid, out string newMuid, byte[] wkb, Dictionary<string, object> values)
        {
            newMuid = null;
            return DuplicateRowByCommand(muid, ref newMuid, wkb, values);
        }

        IDBCommand IMSMCatchmentTable.DuplicateRowByCommand(string muid, out string newMuid, byte[] wkb, Dictionary<string, object> values)
        {
            newMuid = null;
            return DuplicateRowByCommand(muid, ref newMuid, wkb, values);
        }

        public IDBCommand UpdateGeomByCommand(string muid, List<Point2D> vertices, object scenario = null, bool updateConnected = true, bool reserved = false) =>
            UpdateGeometry(muid, MakeGeometry(vertices, GeometryKind), updateConnected);

        public IDBCommand UpdateGeomByCommand(string muid, IGeometry geometry, object scenario = null, bool updateConnected = true, bool reserved = false) =>
            UpdateGeometry(muid, geometry?.NtsGeometry, updateConnected);

        #endregion

        /// <summary>Checks the active rows: a geometry is set, and link ends name existing nodes of the model.</summary>
        internal void Validate()
        {
            var info = new Dictionary<string, Dictionary<string, string>>();
            var endFields = new[] { "_FromNodeID", "_ToNodeID" }.Where(f => Source.GetColumns(TableName).Any(c => c.Key == f)).ToList();
            var nodes = new HashSet<string>(NodeTables.Where(Source.TableExists).SelectMany(t => ((SqliteMUTable)_container[t]).GetMUIDs()));
            var sql = "SELECT MUID, " + Geom + " IS NULL" + string.Concat(endFields.Select(f => ", " + f)) + " FROM " + TableName + " WHERE Active = 1";
            foreach (var row in Source.Query(sql, null, r => r))
            {
                var messages = new Dictionary<string, string>();
                if (Convert.ToInt64(row[1]) != 0)
                    messages[Geom] = "The row has no geometry.";
                for (var i = 0; i < endFields.Count; i++)
                {
                    var node = row[i + 2] as string;
                    if (string.IsNullOrEmpty(node) || !nodes.Contains(node))
                        messages[endFields[i]] = "Node '" + node + "' does not exist.";
                }

                if (messages.Count > 0)
                    info[Convert.ToString(row[0], CultureInfo.InvariantCulture)] = messages;
            }

            ValidationInfo = info;
        }

        private string GeometryKind => Source.GetColumns(TableName).FirstOrDefault(c => c.Key == Geom).Value ?? string.Empty;

        private static Dictionary<string, object> Parameters(params string[] values)
        {
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < values.Length; i++)
                parameters["@v" + (i + 1)] = values[i];
            return parameters;
        }

        private static string OrderBy(string orderBy) => string.IsNullOrEmpty(orderBy) ? " ORDER BY rowid" : " ORDER BY " + orderBy;

        private static string BoxPredicate(Envelope box) =>
            string.Format(CultureInfo.InvariantCulture, "BBoxIntersects({0}, {1:R}, {2:R}, {3:R}, {4:R})", Geom, box.MinX, box.MinY, box.MaxX, box.MaxY);

        private static DbType ClrDbType(string declaredType)
        {
            var type = SqliteDataSource.ClrType(declaredType);
            return type == typeof(int) ? DbType.Int32 : type == typeof(double) ? DbType.Double : DbType.String;
        }

        /// <summary>A point for one vertex, else a line, or a (closed) polygon for a POLYGON geometry column.</summary>
        private static Geometry MakeGeometry(List<Point2D> vertices, string kind)
        {
            if (vertices == null || vertices.Count == 0)
                return null;
            var coordinates = vertices.Select(v => new Coordinate(v.X, v.Y)).ToList();
            if (coordinates.Count == 1)
                return GeometryFactory.Default.CreatePoint(coordinates[0]);
            if (kind.Contains("POLYGON"))
            {
                if (!coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
                    coordinates.Add(coordinates[0].Copy());
                return GeometryFactory.Default.CreatePolygon(coordinates.ToArray());
            }

            return GeometryFactory.Default.CreateLineString(coordinates.ToArray());
        }

        private List<string> GetMUIDsWhere(string whereSql, string orderBy, bool activeOnly, params string[] values) =>
            Source.Query("SELECT MUID FROM " + TableName + SqliteDataSource.Where(whereSql, activeOnly) + OrderBy(orderBy), Parameters(values), r => Convert.ToString(r[0], CultureInfo.InvariantCulture));

        private object GetValue(string muid, string field) =>
            Source.Query("SELECT " + field + " FROM " + TableName + " WHERE MUID = @m", Parameters().With("@m", muid), r => r[0]).FirstOrDefault();

        private Geometry ReadGeometry(string muid) => Wkb.Read(GetValue(muid, Geom) as byte[]);

        private List<object> Distinct(string field, bool activeOnly) =>
            Source.Query("SELECT DISTINCT " + field + " FROM " + TableName + SqliteDataSource.Where(field + " IS NOT NULL", activeOnly) + " ORDER BY " + field, null, r => r[0]);

        /// <summary>Active rows of the model's link tables whose field names the node.</summary>
        private List<string> LinksAt(string nodeMuid, string field, IEnumerable<string> linkTables = null) =>
            (linkTables ?? LinkTables).Where(Source.TableExists).SelectMany(t => ((SqliteMUTable)_container[t]).GetMUIDs(field, nodeMuid)).ToList();

        /// <summary>Runs a write; a failure is logged and gives a failed command.</summary>
        private IDBCommand Run(Func<bool> write)
        {
            bool executed;
            try
            {
                executed = write();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(TableName + ": " + e.Message);
                executed = false;
            }

            return _container.Complete(executed);
        }

        private IDBCommand Insert(ref string muid, Geometry geometry, Dictionary<string, object> values, bool throwOnError = false)
        {
            if (string.IsNullOrEmpty(muid))
                muid = NewMuid();
            var row = new Dictionary<string, object>(values ?? new Dictionary<string, object>()) { ["MUID"] = muid, ["Active"] = 1, [Geom] = Wkb.Write(geometry) };
            var sql = "INSERT INTO " + TableName + " (" + string.Join(", ", row.Keys) + ") VALUES (" + string.Join(", ", row.Keys.Select((k, i) => "@p" + i)) + ")";
            var parameters = row.Values.Select((v, i) => new KeyValuePair<string, object>("@p" + i, v)).ToDictionary(p => p.Key, p => p.Value);
            var newMuid = muid;
            if (throwOnError)
            {
                Source.Execute(sql, parameters);
                _container.Record(TableName, DbAction.Insert, newMuid);
                return _container.Complete(true);
            }

            return Run(() =>
            {
                Source.Execute(sql, parameters);
                _container.Record(TableName, DbAction.Insert, newMuid);
                return true;
            });
        }

        /// <summary>A new MUID: the table name after its prefix and the first free number, e.g. "Node_12".</summary>
        private string NewMuid()
        {
            var prefix = TableName.Substring(TableName.IndexOf('_') + 1) + "_";
            var count = Source.Query("SELECT COUNT(*) FROM " + TableName, null, r => Convert.ToInt64(r[0])).First();
            for (var i = count + 1; ; i++)
            {
                var muid = prefix + i.ToString(CultureInfo.InvariantCulture);
                if (!Source.Query("SELECT 1 FROM " + TableName + " WHERE MUID = @m", Parameters().With("@m", muid), r => 1).Any())
                    return muid;
            }
        }

        /// <summary>Sets the geometry; a moved node of the model drags the ends of its links along.</summary>
        private IDBCommand UpdateGeometry(string muid, Geometry geometry, bool updateConnected) =>
            Run(() =>
            {
                if (Source.Execute("UPDATE " + TableName + " SET " + Geom + " = @g WHERE MUID = @m", Parameters().With("@g", Wkb.Write(geometry)).With("@m", muid)) == 0)
                    return false;
                _container.Record(TableName, DbAction.UpdateGeomOnly, muid);
                if (updateConnected && geometry is NetTopologySuite.Geometries.Point point && NodeTables.Contains(TableName))
                {
                    foreach (var linkTable in LinkTables.Where(Source.TableExists).Select(t => (SqliteMUTable)_container[t]))
                    {
                        linkTable.MoveEnds(linkTable.GetMUIDs("_FromNodeID", muid), point.Coordinate, true);
                        linkTable.MoveEnds(linkTable.GetMUIDs("_ToNodeID", muid), point.Coordinate, false);
                    }
                }

                return true;
            });

        private void MoveEnds(List<string> linkMuids, Coordinate node, bool start)
        {
            foreach (var link in linkMuids)
            {
                if (!(ReadGeometry(link) is LineString line))
                    continue;
                var coordinates = line.Coordinates;
                coordinates[start ? 0 : coordinates.Length - 1] = node.Copy();
                Source.Execute("UPDATE " + TableName + " SET " + Geom + " = @g WHERE MUID = @m",
                    Parameters().With("@g", Wkb.Write(GeometryFactory.Default.CreateLineString(coordinates))).With("@m", link));
                _container.Record(TableName, DbAction.UpdateGeomOnly, link);
            }
        }

        private sealed class ColumnDefinition : IColumnDefinition
        {
            public ColumnDefinition(string field, DbType dbType, bool isDomain)
            {
                Field = field;
                DbType = dbType;
                IsDomain = isDomain;
            }

            public string Field { get; }

            public DbType DbType { get; }

            public bool IsDerived => false;

            public bool IsDomain { get; }
        }

        private sealed class ColumnDefinitions : IColumnDefinitionCollection
        {
            private readonly List<ColumnDefinition> _columns;

            public ColumnDefinitions(List<ColumnDefinition> columns)
            {
                _columns = columns;
            }

            public int Count => _columns.Count;

            public IColumnDefinition this[int index] => _columns[index];

            public IColumnDefinition this[string field] => _columns.FirstOrDefault(c => c.Field == field);

            public int GetIndex(string field) => _columns.FindIndex(c => c.Field == field);
        }
    }

    internal static class ParameterExtensions
    {
        public static Dictionary<string, object> With(this Dictionary<string, object> parameters, string name, object value)
        {
            parameters[name] = value;
            return parameters;
        }
    }
}
