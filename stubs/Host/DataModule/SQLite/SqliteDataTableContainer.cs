// Stand-in for the host data module's table container on a SQLite model database: one table object per name,
// write commands grouped by transactions, "DbTableSynchronizing" after every executed write, and validation.
namespace LANNOLOR.Welrilio.DataModule.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using LANNOLOR.Welrilio.DataModule.Interface.DataType;
    using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using Microsoft.Practices.CompositeUI;
    using Microsoft.Practices.CompositeUI.EventBroker;

    /// <summary>Result of a write command (or of a transaction of them).</summary>
    public class DbCommandResult : IDBCommand
    {
        public DbCommandResult(UndoCommandStatus status)
        {
            Status = status;
        }

        public UndoCommandStatus Status { get; internal set; }
    }

    /// <summary>The tables of the model database of a <see cref="SqliteDataSource"/>.</summary>
    public class SqliteDataTableContainer : IDataTableContainer
    {
        /// <summary>Display-only connection views and the table whose rows they show.</summary>
        private static readonly Dictionary<string, string> ConnectionViews = new Dictionary<string, string>
        {
            { "msm_LoadPoint", "msm_LoadPointConnection" },
            { "m_Station", "m_StationCon" },
            { "mw_DemAlloc", "mw_DemAllocConn" },
        };

        private static readonly Dictionary<string, string> DisplayNames = new Dictionary<string, string>
        {
            { "msm_Node", "Nodes" }, { "msm_Link", "Links" }, { "msm_Weir", "Weirs" }, { "msm_Pump", "Pumps" },
            { "msm_Valve", "Valves" }, { "msm_Orifice", "Orifices" }, { "msm_CurbInlet", "Curb inlets" },
            { "msm_LoadPoint", "Load points" }, { "msm_LoadPointConnection", "Load point connections" },
            { "m_Station", "Stations" }, { "m_StationCon", "Station connections" }, { "msm_Catchment", "Catchments" },
            { "msm_CatchCon", "Catchment connections" }, { "mw_Junction", "Junctions" }, { "mw_Pipe", "Pipes" },
            { "mw_Tank", "Tanks" }, { "mw_Pump", "Pumps" }, { "mw_Valve", "Valves" }, { "mw_DemAlloc", "Demand allocations" },
            { "mw_DemAllocConn", "Demand allocation connections" }, { "mw_PumpStation", "Pump stations" },
            { "mw_PumpStationConn", "Pump station connections" },
        };

        private readonly Dictionary<string, SqliteMUTable> _tables = new Dictionary<string, SqliteMUTable>();
        private Dictionary<string, List<DbActionResult>> _pending = new Dictionary<string, List<DbActionResult>>();
        private int _transactionDepth;
        private bool _transactionFailed;
        private volatile bool _validating;

        /// <param name="dataSource">The model database (opened by the caller).</param>
        /// <param name="workItem">The work item the events are fired on (the host's root work item).</param>
        public SqliteDataTableContainer(SqliteDataSource dataSource, WorkItem workItem = null)
        {
            Source = dataSource;
            WorkItem = workItem;
        }

        public WorkItem WorkItem { get; set; }

        public SqliteDataSource Source { get; }

        public IDataSource DataSource => Source;

        public MUModelOption ActiveModel { get; set; } = MUModelOption.None;

        public bool IsReadOnly => _validating;

        public IMUTable this[string tableName]
        {
            get
            {
                lock (_tables)
                {
                    if (!_tables.TryGetValue(tableName, out var table))
                    {
                        var displayName = DisplayNames.TryGetValue(tableName, out var name) ? name : tableName;
                        _tables[tableName] = table = new SqliteMUTable(this, tableName, displayName);
                    }

                    return table;
                }
            }
        }

        public IMUTable GetCSTable(string tableName) => this[tableName];

        public IMUTable GetWDTable(string tableName) => this[tableName];

        public void BeginTransaction()
        {
            if (_transactionDepth++ == 0)
                _transactionFailed = false;
        }

        public IDBCommand EndTransaction()
        {
            if (_transactionDepth > 0 && --_transactionDepth > 0)
                return new DbCommandResult(UndoCommandStatus.Executed);
            Synchronize();
            return new DbCommandResult(_transactionFailed ? UndoCommandStatus.Failed : UndoCommandStatus.Executed);
        }

        public List<IMUTable> GetTableHasValidationErrors()
        {
            lock (_tables)
                return _tables.Values.Where(t => t.ValidationInfo.Count > 0).Cast<IMUTable>().ToList();
        }

        /// <summary>
        /// Validates the tables (null: the node, link and catchment tables of the active model) on a worker thread,
        /// read-only meanwhile, then fires "DataTablesValidationCompleted".
        /// </summary>
        public void AsyncValidateDataTables(List<IMUTable> tables, bool showWait)
        {
            if (tables == null)
            {
                var names = ActiveModel == MUModelOption.WaterDistribution
                    ? SqliteDataSource.WdNodeTables.Concat(SqliteDataSource.WdLinkTables).Concat(new[] { "mw_DemAlloc" })
                    : SqliteDataSource.CsNodeTables.Concat(SqliteDataSource.CsLinkTables).Concat(new[] { "msm_Catchment", "msm_CatchCon", "msm_LoadPoint" });
                tables = names.Where(Source.TableExists).Select(n => this[n]).ToList();
            }

            _validating = true;
            Task.Run(() =>
            {
                try
                {
                    foreach (SqliteMUTable table in tables)
                        table.Validate();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Validation failed: " + e.Message);
                }
                finally
                {
                    _validating = false;
                }

                Fire("DataTablesValidationCompleted", new EventArgs<IEnumerable<IMUTable>>(tables));
            });
        }

        /// <summary>Value to name of a coded field, from the m_Domain table (TableName, FieldName, Value, Name).</summary>
        public Dictionary<int, string> GetDomain(string table, string field, object filter)
        {
            var domain = new Dictionary<int, string>();
            if (!Source.TableExists("m_Domain"))
                return domain;
            var sql = "SELECT Value, Name FROM m_Domain WHERE TableName = @t AND FieldName = @f";
            foreach (var row in Source.Query(sql, new Dictionary<string, object> { { "@t", table }, { "@f", field } }, r => r))
                domain[Convert.ToInt32(row[0])] = (string)row[1];
            return domain;
        }

        /// <summary>Fields of the table that have a domain in m_Domain.</summary>
        internal HashSet<string> GetDomainFields(string table) =>
            Source.TableExists("m_Domain")
                ? new HashSet<string>(Source.Query("SELECT DISTINCT FieldName FROM m_Domain WHERE TableName = @t", new Dictionary<string, object> { { "@t", table } }, r => (string)r[0]))
                : new HashSet<string>();

        /// <summary>Records a row touched by an executed command (and the connection view row it shows).</summary>
        internal void Record(string table, DbAction action, string muid)
        {
            Add(table, action, muid);
            if (ConnectionViews.TryGetValue(table, out var view))
                Add(view, action == DbAction.Update ? DbAction.UpdateGeomOnly : action, muid);
        }

        /// <summary>Ends a command: outside a transaction the recorded rows are reported at once.</summary>
        internal IDBCommand Complete(bool executed)
        {
            if (!executed)
                _transactionFailed = true;
            if (_transactionDepth == 0)
                Synchronize();
            return new DbCommandResult(executed ? UndoCommandStatus.Executed : UndoCommandStatus.Failed);
        }

        private void Add(string table, DbAction action, string muid)
        {
            if (!_pending.TryGetValue(table, out var results))
                _pending[table] = results = new List<DbActionResult>();
            results.Add(new DbActionResult(action, muid));
        }

        /// <summary>Fires "DbTableSynchronizing" with the rows touched since the last time.</summary>
        private void Synchronize()
        {
            var pending = _pending;
            _pending = new Dictionary<string, List<DbActionResult>>();
            if (pending.Count > 0)
                Fire("DbTableSynchronizing", new DbCmdEventArgs(pending));
        }

        private void Fire(string topic, EventArgs args)
        {
            try
            {
                WorkItem?.EventTopics[topic].Fire(this, args, null, PublicationScope.Global);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("\"" + topic + "\" subscriber failed: " + (e.InnerException ?? e));
            }
        }
    }
}
