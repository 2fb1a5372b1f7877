// Stand-in for the host data module's service interfaces (LANNOLOR.Welrilio.DataModule.Interface.Services):
// the model database, its tables and the write commands, as the map module calls them.
namespace LANNOLOR.Welrilio.DataModule.Interface.Services
{
    using System.Collections.Generic;
    using System.Data;
    using GeoAPI.Geometries;
    using LANNOLOR.Tracing;
    using LANNOLOR.Welrilio.DataModule.Interface.DataType;
    using LANNOLOR.Welrilio.SharedComponents;

    /// <summary>The model database: connections, readers, counts and spatial queries.</summary>
    public interface IDataSource
    {
        /// <summary>The main connection; null while the database is closed.</summary>
        object DbConnection { get; }

        /// <summary>Table that CreateOverview fills with simplified link geometries (MUID, Active, geometry).</summary>
        string OverviewGeometryTableName { get; }

        bool OpenDatabase();

        void CloseDatabase();

        /// <summary>An independent, already open data source on the same database.</summary>
        IDataSource ReadOnlyClone();

        object CreateOpenDBConnection();

        void CloseDBConnection(object connection);

        /// <summary>Fills the overview table from the link tables (default: the CS link table, msm_Link).</summary>
        void CreateOverview(int resolution, string[] tables = null);

        /// <summary>Number of active rows, optionally matching a where predicate.</summary>
        long GetNumberOfRows(string table, string whereSql = null);

        long GetNumberOfRowsEx(object connection, string table, string whereSql);

        long GetNumberOfRowsIntersectingEx(object connection, string table, Rectangle box);

        /// <summary>A predicate (without WHERE) true for rows whose geometry box intersects the box.</summary>
        string GetWhereSqlForFeaturesIntersectingBoundingBox(string table, Rectangle box);

        List<string> GetBoxIntersectingMuids(string table, Rectangle box);

        /// <summary>WKB polygon of the extent of the active geometries, or null.</summary>
        byte[] GetBoundingBox(string table);

        Dictionary<string, System.Type> GetFieldInfo(string table);

        /// <summary>MUID to WKB of the (active) rows matching the where predicate (@name parameters).</summary>
        Dictionary<string, byte[]> GetMuidGeometriesWhereAndOrdered(string table, string whereSql, string orderBy = null, bool activeOnly = true, Dictionary<string, object> parameters = null);

        /// <summary>Edges of the shortest path through the nodes in order.</summary>
        List<EdgeInShortestPath> GetShortestPath(List<string> nodeMuids);

        string GetWKBColumnName();

        void ExecuteSqlReader(string sql, object parameters);

        bool Read();

        bool IsDBNull(int ordinal);

        long GetBytes(int ordinal, long fieldOffset, byte[] buffer, int bufferOffset, int length);

        string GetString(string column);

        void CloseSqlReader();

        object ExecuteSqlReaderEx(object connection, string sql, object parameters);

        bool ReadEx(object reader);

        bool IsDBNullEx(object reader, int ordinal);

        long GetBytesEx(object reader, int ordinal, long fieldOffset, byte[] buffer, int bufferOffset, int length);

        string GetStringEx(object reader, string column);

        void CloseSqlReaderEx(object reader);
    }

    public interface IDataSourcePostGIS : IDataSource
    {
    }

    public interface IDataSourceSpatiaLite : IDataSource
    {
    }

    /// <summary>The tables of the open model.</summary>
    public interface IDataTableContainer
    {
        /// <summary>The table of that name (always the same instance).</summary>
        IMUTable this[string tableName] { get; }

        IMUTable GetCSTable(string tableName);

        IMUTable GetWDTable(string tableName);

        MUModelOption ActiveModel { get; }

        IDataSource DataSource { get; }

        /// <summary>True while a background validation runs.</summary>
        bool IsReadOnly { get; }

        /// <summary>Groups the following commands into one.</summary>
        void BeginTransaction();

        IDBCommand EndTransaction();

        List<IMUTable> GetTableHasValidationErrors();

        void AsyncValidateDataTables(List<IMUTable> tables, bool showWait);

        /// <summary>Value to name of a coded field.</summary>
        Dictionary<int, string> GetDomain(string table, string field, object filter);
    }

    /// <summary>One table; rows keyed by MUID.</summary>
    public interface IMUTable
    {
        string TableName { get; }

        string TableDisplayName { get; }

        IDataTableContainer DataTables { get; }

        IColumnDefinitionCollection Columns { get; }

        /// <summary>MUID to (field to message) of the rows that failed validation.</summary>
        Dictionary<string, Dictionary<string, string>> ValidationInfo { get; }

        List<string> GetMUIDs();

        List<string> GetMUIDs(string field, string value, bool showMessageIfNotExist = true);

        List<string> GetMUIDs(string field1, string value1, string field2, string value2, bool showMessageIfNotExist = true);

        List<string> GetMUIDs(string field, string value, bool activeOnly, string orderBy, bool showMessageIfNotExist);

        List<string> GetMUIDsWhere(string whereSql, string orderBy = null, bool activeOnly = true);

        /// <summary>"field IN ('a','b')" ("field NOT IN (...)" with notIn), or an empty string for no values.</summary>
        string BuildWhereInContent(string field, IEnumerable<string> values, bool notIn);

        string GetString(string muid, string field);

        int? GetInt(string muid, string field);

        double? GetDouble(string muid, string field, bool convertUnit = false);

        Dictionary<string, string> GetMuidStringFieldsWhereOrder(string field, string whereSql = null, string orderBy = null, bool activeOnly = true);

        Dictionary<string, int?> GetMuidIntFieldsWhereOrder(string field, string whereSql = null, string orderBy = null, bool activeOnly = true);

        Dictionary<string, double?> GetMuidDoubleFieldsWhereOrder(string field, string whereSql = null, string orderBy = null, bool activeOnly = true);

        Dictionary<string, List<object>> GetMuidAndFieldsWhereOrder(List<string> fields, string whereSql = null, string orderBy = null, bool activeOnly = true);

        List<string> GetDistinctStrings(string field, bool activeOnly);

        List<double?> GetDistinctDoubles(string field, bool activeOnly);

        List<int?> GetDistinctInts(string field, bool activeOnly);

        string GetDomainNameFromValue(string field, string value);

        List<string> GetDistinctStringsFilteredOrder(string field, string filterField1, string filterValue1, string filterField2, string filterValue2, string orderBy, bool activeOnly);

        /// <summary>Nearest active row within the tolerance (map units), or null.</summary>
        string GetNearestMUID(double x, double y, double tolerance, string excludeMuid = null);

        List<string> GetBoxIntersectingMuids(Rectangle box);

        List<string> GetPolygonIntersectingMuids(IPolygon polygon);

        List<string> GetLineIntersectingMuids(List<Point2D> line);

        bool IsMuidExistInActive(string muid);

        /// <summary>Inserts a row; a null muid gets a new MUID, written back.</summary>
        IDBCommand InsertByCommand(ref string muid, List<Point2D> vertices, Dictionary<string, object> values = null);

        IDBCommand InsertByCommand(ref string muid, IGeometry geometry);

        IDBCommand InsertByCommand(out string errorMessage, IGeometry geometry, Dictionary<string, object> values = null, object scenario = null, bool reserved = true);

        IDBCommand SetValueByCommand(string muid, string field, string value, object scenario = null, bool reserved = true, bool checkDomain = true, object tag = null);

        IDBCommand DeleteByCommand(string muid, object scenario = null, bool reserved = true, bool reserved2 = false);

        IDBCommand MultiDeleteByCommand(List<string> muids, object scenario, bool reserved, bool reserved2);

        /// <summary>Copies a row under a new MUID (written back), with an optional new geometry and field values.</summary>
        IDBCommand DuplicateRowByCommand(string muid, ref string newMuid, byte[] wkb = null, Dictionary<string, object> values = null);
    }

    /// <summary>The columns of a table.</summary>
    public interface IColumnDefinitionCollection
    {
        int Count { get; }

        IColumnDefinition this[int index] { get; }

        IColumnDefinition this[string field] { get; }

        /// <summary>Index of the field, -1 if absent.</summary>
        int GetIndex(string field);
    }

    public interface IColumnDefinition
    {
        string Field { get; }

        DbType DbType { get; }

        bool IsDerived { get; }

        bool IsDomain { get; }
    }

    /// <summary>A table with a geometry column.</summary>
    public interface IMUGeomTable : IMUTable
    {
        IGeometry GetGeometry(string muid);

        /// <summary>Sets the geometry; with updateConnected a moved node drags the ends of its links along.</summary>
        IDBCommand UpdateGeomByCommand(string muid, List<Point2D> vertices, object scenario = null, bool updateConnected = true, bool reserved = false);

        IDBCommand UpdateGeomByCommand(string muid, IGeometry geometry, object scenario = null, bool updateConnected = true, bool reserved = false);

        /// <summary>The polygon cut by the line, as MULTIPOLYGON WKB; null if it is not cut.</summary>
        byte[] Split(string muid, byte[] cutterLineWkb);
    }

    /// <summary>A node table.</summary>
    public interface IMUNodeBasedTable : IMUGeomTable
    {
        /// <summary>Links ending at the node.</summary>
        List<string> GetUpstreamLinks(string nodeMuid);

        /// <summary>Links starting at the node.</summary>
        List<string> GetDownstreamLinks(string nodeMuid);
    }

    public interface IMSMNodeTable : IMUNodeBasedTable
    {
        int GetNumberofLinks(string nodeMuid);

        int GetNumberofOtherEdgesThanLinks(string nodeMuid);
    }

    /// <summary>A table of edges with _FromNodeID/_ToNodeID.</summary>
    public interface IMUFromToNodesTable : IMUGeomTable
    {
        /// <summary>The node table holding the node, or null.</summary>
        IMUTable FromToNodeTable(string nodeId);

        void GetInOutMuidsByNodeID(string nodeMuid, out List<string> inLinks, out List<string> outLinks);
    }

    public interface IMSMLinkTable : IMUFromToNodesTable
    {
        bool GetLength(string muid, out double length);

        new IDBCommand DuplicateRowByCommand(string muid, out string newMuid, byte[] wkb, Dictionary<string, object> values);
    }

    public interface IMSMCatchmentTable : IMUGeomTable
    {
        bool GetArea(string muid, out double area);

        IGeometry GetGeometryEx(string muid);

        /// <summary>MUIDs of the catchment's connections.</summary>
        IEnumerable<string> GetConnectionIDsFromPolygonBasedID(string muid);

        new IDBCommand DuplicateRowByCommand(string muid, out string newMuid, byte[] wkb, Dictionary<string, object> values);
    }

    public interface IMSMCatchConnTable : IMUTable
    {
    }

    public interface IMwPumpStationTable : IMUGeomTable
    {
        /// <summary>MUIDs of the pump station's connections.</summary>
        IEnumerable<string> GetConnectionIDsFromPolygonBasedID(string muid);
    }

    /// <summary>An undoable command.</summary>
    public interface ICommand
    {
    }

    public interface IDBCommand : ICommand
    {
        UndoCommandStatus Status { get; }
    }

    public enum UndoCommandStatus
    {
        Executed,
        Failed,
    }
}
