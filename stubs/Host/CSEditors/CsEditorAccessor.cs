// Stand-in for the CS editors module's service (LANNOLOR.Welrilio.CSEditors.Interface.Services): which editor
// views show a table, kept in memory.
namespace LANNOLOR.Welrilio.CSEditors.Interface.Services
{
    using System.Collections.Generic;

    public interface ICsEditorAccessor
    {
        /// <summary>Names of the editor views of the table (empty: no editor).</summary>
        string[] GetViewNameFromTable(string tableName);
    }

    /// <summary>Editor view names per table, in memory; a table not set has one editor view, "&lt;table&gt; editor".</summary>
    public class CsEditorAccessor : ICsEditorAccessor
    {
        public Dictionary<string, string[]> Views { get; } = new Dictionary<string, string[]>();

        public string[] GetViewNameFromTable(string tableName) => Views.TryGetValue(tableName, out var names) ? names : new[] { tableName + " editor" };
    }
}
