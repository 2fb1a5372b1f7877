// Stand-in for the host data module's event args (LANNOLOR.Welrilio.DataModule.Interface.EventArgs):
// what the data module reports after executed commands and validations.
namespace LANNOLOR.Welrilio.DataModule.Interface.EventArgs
{
    using System.Collections.Generic;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;

    /// <summary>What a command did to a row.</summary>
    public enum DbAction
    {
        None = 0,
        Insert = 1,
        Delete = 2,

        /// <summary>Same as Delete: the row left the table.</summary>
        Remove = Delete,

        /// <summary>Attribute values changed, geometry unchanged.</summary>
        Update = 3,
        UpdateGeomOnly = 4,
        UpdateGeomAndBndAttOnly = 5,

        /// <summary>The MUID changed; the item's Muid is "newMuid;oldMuid".</summary>
        RenameMUIDOnly = 6,
        Refresh = 7,
    }

    /// <summary>One row touched by a command.</summary>
    public class DbActionResult
    {
        public DbActionResult(DbAction action, string muid)
        {
            Action = action;
            Muid = muid;
        }

        public DbAction Action { get; }

        public string Muid { get; }
    }

    /// <summary>Args of "DbTableSynchronizing": per table, the rows touched, in order.</summary>
    public class DbCmdEventArgs : System.EventArgs
    {
        public DbCmdEventArgs(Dictionary<string, List<DbActionResult>> tableActionMuids)
        {
            TableActionMuids = tableActionMuids;
        }

        public Dictionary<string, List<DbActionResult>> TableActionMuids { get; }
    }

    /// <summary>Validation result of some rows of a table (MUID to valid).</summary>
    public class TableValidationInfo
    {
        public TableValidationInfo(IMUTable table, Dictionary<string, bool> muidsInfo)
        {
            Table = table;
            MuidsInfo = muidsInfo;
        }

        public IMUTable Table { get; }

        public Dictionary<string, bool> MuidsInfo { get; }
    }
}
