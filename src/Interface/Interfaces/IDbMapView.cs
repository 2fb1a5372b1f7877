using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;

namespace LANNOLOR.Welrilio.MapView.Interface.Interfaces
{
    /// <summary>
    /// The map view as a view of database tables: the module controller hands it the table
    /// changes made elsewhere.
    /// </summary>
    public interface IDbMapView
    {
        void ClearDbSync();

        bool IsMapTable(string tableName);

        void DbTableChanged(string tableName, DbAction action, string[] muids);

        void DbTableUpdated(string tableName, DbAction action, string[] muids);

        void RefreshMapSync();
    }
}
