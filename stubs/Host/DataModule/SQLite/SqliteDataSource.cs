// Stand-in for the host data module's SpatiaLite data source: a model database in a SQLite file (Mono.Data.Sqlite),
// every table with MUID, Active and a WKB "Geometry" column; spatial work done by NetTopologySuite.
namespace LANNOLOR.Welrilio.DataModule.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using LANNOLOR.Tracing;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;
    using LANNOLOR.Welrilio.SharedComponents;
    using Mono.Data.Sqlite;
    using NetTopologySuite.Geometries;
    using NetTopologySuite.Simplify;

    /// <summary>A model database in a SQLite file.</summary>
    public class SqliteDataSource : IDataSourceSpatiaLite
    {
        /// <summary>Name of the geometry (WKB) column of every table.</summary>
        public const string GeometryColumn = "Geometry";

        /// <summary>Node and link tables of the collection system (CS) and water distribution (WD) models.</summary>
        internal static readonly string[] CsNodeTables = { "msm_Node" };
        internal static readonly string[] CsLinkTables = { "msm_Link", "msm_Weir", "msm_Pump", "msm_Valve", "msm_Orifice", "msm_CurbInlet" };
        internal static readonly string[] WdNodeTables = { "mw_Junction", "mw_Tank", "mw_Pump", "mw_Valve" };
        internal static readonly string[] WdLinkTables = { "mw_Pipe" };

        private readonly object _lock = new object();
        private SqliteConnection _connection;
        private SqliteDataReader _sharedReader;

        static SqliteDataSource()
        {
            Wkb.RegisterFunctions();
        }

        public SqliteDataSource(string fileName)
        {
            FileName = Path.GetFullPath(fileName);
        }

        public string FileName { get; set; }

        public object DbConnection => _connection;

        public string OverviewGeometryTableName => "m_Overview";

        /// <summary>Creates (or replaces) the SQLite file <paramref name="databaseFile"/> by running the SQL script.</summary>
        public static void CreateDatabaseFromScript(string sqlScriptFile, string databaseFile)
        {
            Wkb.RegisterFunctions();
            if (File.Exists(databaseFile))
                File.Delete(databaseFile);
            using (var connection = Open(databaseFile))
            using (var command = new SqliteCommand(File.ReadAllText(sqlScriptFile), connection))
                command.ExecuteNonQuery();
        }

        public bool OpenDatabase()
        {
            CloseDatabase();
            _connection = Open(FileName);
            return true;
        }

        public void CloseDatabase()
        {
            CloseSqlReader();
            _connection?.Close();
            _connection = null;
        }

        public IDataSource ReadOnlyClone()
        {
            var clone = new SqliteDataSource(FileName);
            clone.OpenDatabase();
            return clone;
        }

        public object CreateOpenDBConnection() => Open(FileName);

        public void CloseDBConnection(object connection) => (connection as SqliteConnection)?.Close();

        public void CreateOverview(int resolution, string[] tables = null)
        {
            tables = tables ?? new[] { "msm_Link" }.Where(TableExists).ToArray();
            var geometries = new Dictionary<string, Geometry>();
            foreach (var table in tables)
            {
                foreach (var pair in GetMuidGeometriesWhereAndOrdered(table, null))
                    geometries[pair.Key] = Wkb.Read(pair.Value);
            }

            // Vertices closer than the extent over the resolution are dropped.
            var extent = new Envelope();
            foreach (var geometry in geometries.Values)
                extent.ExpandToInclude(geometry.EnvelopeInternal);
            var tolerance = Math.Max(extent.Width, extent.Height) / Math.Max(1, resolution);

            Execute("CREATE TABLE IF NOT EXISTS " + OverviewGeometryTableName + " (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry LINESTRING)");
            Execute("BEGIN");
            try
            {
                Execute("DELETE FROM " + OverviewGeometryTableName);
                foreach (var pair in geometries)
                {
                    Execute("INSERT INTO " + OverviewGeometryTableName + " (MUID, Active, Geometry) VALUES (@m, 1, @g)",
                        new Dictionary<string, object> { { "@m", pair.Key }, { "@g", Wkb.Write(DouglasPeuckerSimplifier.Simplify(pair.Value, tolerance)) } });
                }
            }
            finally
            {
                Execute("COMMIT");
            }
        }

        public long GetNumberOfRows(string table, string whereSql = null) => Count(_connection, table, whereSql);

        public long GetNumberOfRowsEx(object connection, string table, string whereSql) => Count((SqliteConnection)connection, table, whereSql);

        public long GetNumberOfRowsIntersectingEx(object connection, string table, Rectangle box) =>
            Count((SqliteConnection)connection, table, GetWhereSqlForFeaturesIntersectingBoundingBox(table, box));

        public string GetWhereSqlForFeaturesIntersectingBoundingBox(string table, Rectangle box) =>
            string.Format(CultureInfo.InvariantCulture, "BBoxIntersects({0}, {1:R}, {2:R}, {3:R}, {4:R})",
                GeometryColumn, box.LowerLeft.X, box.LowerLeft.Y, box.UpperRight.X, box.UpperRight.Y);

        public List<string> GetBoxIntersectingMuids(string table, Rectangle box) =>
            GetIntersectingMuids(table, Wkb.FromBox(box.LowerLeft.X, box.LowerLeft.Y, box.UpperRight.X, box.UpperRight.Y));

        public byte[] GetBoundingBox(string table)
        {
            var extent = new Envelope();
            foreach (var wkb in GetMuidGeometriesWhereAndOrdered(table, null).Values)
                extent.ExpandToInclude(Wkb.Read(wkb).EnvelopeInternal);
            if (extent.IsNull)
                return null;
            // A single point or an axis-parallel line still gives a (small) rectangle.
            if (extent.Width == 0 || extent.Height == 0)
                extent.ExpandBy(0.5);
            return Wkb.Write(GeometryFactory.Default.ToGeometry(extent));
        }

        public Dictionary<string, Type> GetFieldInfo(string table) =>
            GetColumns(table).Where(c => c.Key != GeometryColumn).ToDictionary(c => c.Key, c => ClrType(c.Value));

        public Dictionary<string, byte[]> GetMuidGeometriesWhereAndOrdered(string table, string whereSql, string orderBy = null, bool activeOnly = true, Dictionary<string, object> parameters = null)
        {
            var sql = "SELECT MUID, " + GeometryColumn + " FROM " + table + Where(whereSql, activeOnly) + (string.IsNullOrEmpty(orderBy) ? string.Empty : " ORDER BY " + orderBy);
            var result = new Dictionary<string, byte[]>();
            foreach (var row in Query(sql, parameters, r => new KeyValuePair<string, byte[]>(Convert.ToString(r[0], CultureInfo.InvariantCulture), r[1] as byte[])))
            {
                if (row.Value != null)
                    result[row.Key] = row.Value;
            }

            return result;
        }

        /// <summary>Shortest path (by link length) through the nodes in order, over the link tables of the nodes' model; empty if a leg has no path.</summary>
        public List<EdgeInShortestPath> GetShortestPath(List<string> nodeMuids)
        {
            var path = new List<EdgeInShortestPath>();
            if (nodeMuids == null || nodeMuids.Count < 2)
                return path;
            var linkTables = CsNodeTables.Any(t => ExistsIn(t, nodeMuids[0])) ? CsLinkTables : WdLinkTables;

            // Undirected graph: node -> (neighbour, edge, length).
            var graph = new Dictionary<string, List<Tuple<string, EdgeInShortestPath, double>>>();
            foreach (var table in linkTables.Where(TableExists))
            {
                var sql = "SELECT MUID, _FromNodeID, _ToNodeID, " + GeometryColumn + " FROM " + table + " WHERE Active = 1";
                foreach (var row in Query(sql, null, r => r))
                {
                    if (row[1] == null || row[2] == null)
                        continue;
                    var edge = new EdgeInShortestPath(table, (string)row[0]);
                    var length = row[3] == null ? 1.0 : Wkb.Read((byte[])row[3]).Length;
                    AddEdge(graph, (string)row[1], (string)row[2], edge, length);
                    AddEdge(graph, (string)row[2], (string)row[1], edge, length);
                }
            }

            for (var i = 1; i < nodeMuids.Count; i++)
            {
                var leg = Dijkstra(graph, nodeMuids[i - 1], nodeMuids[i]);
                if (leg == null)
                    return new List<EdgeInShortestPath>();
                path.AddRange(leg);
            }

            return path;
        }

        public string GetWKBColumnName() => GeometryColumn;

        public void ExecuteSqlReader(string sql, object parameters)
        {
            CloseSqlReader();
            _sharedReader = (SqliteDataReader)ExecuteSqlReaderEx(_connection, sql, parameters);
        }

        public bool Read() => ReadEx(_sharedReader);

        public bool IsDBNull(int ordinal) => IsDBNullEx(_sharedReader, ordinal);

        public long GetBytes(int ordinal, long fieldOffset, byte[] buffer, int bufferOffset, int length) =>
            GetBytesEx(_sharedReader, ordinal, fieldOffset, buffer, bufferOffset, length);

        public string GetString(string column) => GetStringEx(_sharedReader, column);

        public void CloseSqlReader()
        {
            CloseSqlReaderEx(_sharedReader);
            _sharedReader = null;
        }

        public object ExecuteSqlReaderEx(object connection, string sql, object parameters)
        {
            var command = CreateCommand((SqliteConnection)connection, sql, parameters as IDictionary<string, object>);
            return command.ExecuteReader(CommandBehavior.Default);
        }

        public bool ReadEx(object reader) => ((SqliteDataReader)reader).Read();

        public bool IsDBNullEx(object reader, int ordinal) => ((SqliteDataReader)reader).IsDBNull(ordinal);

        public long GetBytesEx(object reader, int ordinal, long fieldOffset, byte[] buffer, int bufferOffset, int length) =>
            ((SqliteDataReader)reader).GetBytes(ordinal, fieldOffset, buffer, bufferOffset, length);

        public string GetStringEx(object reader, string column)
        {
            var value = ((SqliteDataReader)reader)[column];
            return value is DBNull || value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void CloseSqlReaderEx(object reader) => (reader as SqliteDataReader)?.Close();

        /// <summary>MUIDs of the active rows of the table whose geometry intersects the geometry.</summary>
        internal List<string> GetIntersectingMuids(string table, Geometry geometry)
        {
            if (geometry == null)
                return new List<string>();
            var box = geometry.EnvelopeInternal;
            var where = string.Format(CultureInfo.InvariantCulture, "BBoxIntersects({0}, {1:R}, {2:R}, {3:R}, {4:R})", GeometryColumn, box.MinX, box.MinY, box.MaxX, box.MaxY);
            return GetMuidGeometriesWhereAndOrdered(table, where)
                .Where(pair => Wkb.Read(pair.Value).Intersects(geometry))
                .Select(pair => pair.Key)
                .ToList();
        }

        internal bool TableExists(string table) =>
            Query("SELECT COUNT(*) FROM sqlite_master WHERE name = @n", new Dictionary<string, object> { { "@n", table } }, r => Convert.ToInt64(r[0])).First() > 0;

        internal bool ExistsIn(string table, string muid) =>
            TableExists(table) && Query("SELECT 1 FROM " + table + " WHERE Active = 1 AND MUID = @m", new Dictionary<string, object> { { "@m", muid } }, r => 1).Any();

        /// <summary>Column name to declared type, in table order; empty for a missing table.</summary>
        internal List<KeyValuePair<string, string>> GetColumns(string table) =>
            Query("PRAGMA table_info(" + table + ")", null, r => new KeyValuePair<string, string>((string)r[1], ((string)r[2] ?? string.Empty).ToUpperInvariant()));

        /// <summary>Runs a query on the main connection, mapping every row.</summary>
        internal List<T> Query<T>(string sql, IDictionary<string, object> parameters, Func<object[], T> map)
        {
            lock (_lock)
            {
                using (var command = CreateCommand(_connection, sql, parameters))
                using (var reader = command.ExecuteReader())
                {
                    var result = new List<T>();
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        result.Add(map(values.Select(v => v is DBNull ? null : v).ToArray()));
                    }

                    return result;
                }
            }
        }

        internal int Execute(string sql, IDictionary<string, object> parameters = null)
        {
            lock (_lock)
            {
                using (var command = CreateCommand(_connection, sql, parameters))
                    return command.ExecuteNonQuery();
            }
        }

        internal static Type ClrType(string declaredType)
        {
            if (declaredType.Contains("INT"))
                return typeof(int);
            if (declaredType.Contains("REAL") || declaredType.Contains("FLOA") || declaredType.Contains("DOUB"))
                return typeof(double);
            return declaredType.Contains("BLOB") ? typeof(byte[]) : typeof(string);
        }

        private static SqliteConnection Open(string fileName)
        {
            var connection = new SqliteConnection("Data Source=" + fileName + ";Version=3;");
            connection.Open();
            using (var command = new SqliteCommand("PRAGMA busy_timeout = 10000", connection))
                command.ExecuteNonQuery();
            return connection;
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, IDictionary<string, object> parameters)
        {
            if (connection == null)
                throw new InvalidOperationException("The database is not open.");
            var command = new SqliteCommand(sql, connection);
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            }

            return command;
        }

        private static string Where(string whereSql, bool activeOnly)
        {
            var conditions = new List<string>();
            if (activeOnly)
                conditions.Add("Active = 1");
            if (!string.IsNullOrWhiteSpace(whereSql))
                conditions.Add("(" + whereSql + ")");
            return conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions);
        }

        private long Count(SqliteConnection connection, string table, string whereSql)
        {
            if (!TableExists(table))
                return 0;
            using (var command = CreateCommand(connection, "SELECT COUNT(*) FROM " + table + Where(whereSql, true), null))
                return Convert.ToInt64(command.ExecuteScalar());
        }

        private static void AddEdge(Dictionary<string, List<Tuple<string, EdgeInShortestPath, double>>> graph, string from, string to, EdgeInShortestPath edge, double length)
        {
            if (!graph.TryGetValue(from, out var edges))
                graph[from] = edges = new List<Tuple<string, EdgeInShortestPath, double>>();
            edges.Add(Tuple.Create(to, edge, length));
        }

        private static List<EdgeInShortestPath> Dijkstra(Dictionary<string, List<Tuple<string, EdgeInShortestPath, double>>> graph, string start, string end)
        {
            var distance = new Dictionary<string, double> { { start, 0 } };
            var via = new Dictionary<string, Tuple<string, EdgeInShortestPath>>();
            var open = new HashSet<string> { start };
            while (open.Count > 0)
            {
                var node = open.OrderBy(n => distance[n]).First();
                open.Remove(node);
                if (node == end)
                {
                    var edges = new List<EdgeInShortestPath>();
                    for (var n = end; n != start; n = via[n].Item1)
                        edges.Insert(0, via[n].Item2);
                    return edges;
                }

                if (!graph.TryGetValue(node, out var neighbours))
                    continue;
                foreach (var neighbour in neighbours)
                {
                    var d = distance[node] + neighbour.Item3;
                    if (!distance.TryGetValue(neighbour.Item1, out var known) || d < known)
                    {
                        distance[neighbour.Item1] = d;
                        via[neighbour.Item1] = Tuple.Create(node, neighbour.Item2);
                        open.Add(neighbour.Item1);
                    }
                }
            }

            return null;
        }
    }
}
