// Stand-in for the host's infrastructure interface library (LANNOLOR.Welrilio.Infrastructure.Interface):
// event args and view/service contracts shared by the modules. (Presenter<TView>, WorkItemController and
// ControlledWorkItem<T> of the same namespace are in stubs/CompositeUI/Infrastructure.)
namespace LANNOLOR.Welrilio.Infrastructure.Interface
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;

    /// <summary>Event args carrying one value.</summary>
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }

    /// <summary>Args of "DbViewOperationNotification": an operation on rows of tables shown in views.</summary>
    public class DbViewOpEventArgs : System.EventArgs
    {
        public DbViewOpEventArgs(DbViewOperation operation, Dictionary<string, List<string>> tableMuids)
        {
            Operation = operation;
            TableMuids = tableMuids;
        }

        public DbViewOperation Operation { get; }

        public Dictionary<string, List<string>> TableMuids { get; }
    }

    /// <summary>Args of "DataBaseChanging"/"DataBaseChanged".</summary>
    public class DbChangeEventArgs : System.EventArgs
    {
        public DbChangeEventArgs(DBTypes dbType, InvokeReason reason)
        {
            DBType = dbType;
            Reason = reason;
        }

        public DBTypes DBType { get; }

        public InvokeReason Reason { get; }
    }

    /// <summary>Args of "InMemMapObjOperation": an operation on in-memory (flooding) objects.</summary>
    public class InMemObjectOpEventArgs : System.EventArgs
    {
        public InMemObjectOpEventArgs(InMemObjOperation operation, object[] inMemObjects)
        {
            Operation = operation;
            InMemObjects = inMemObjects;
        }

        public InMemObjOperation Operation { get; }

        public object InMemObjects { get; }
    }

    /// <summary>Args of "StatusUpdate": a status bar text with an optional progress value.</summary>
    public class StatusInfoEventArgs : System.EventArgs
    {
        public StatusInfoEventArgs(string text, bool showProgress, TraceEventType type = TraceEventType.Information, int progress = -1, int progressMaximum = 100)
        {
            Text = text;
            ShowProgress = showProgress;
            Type = type;
            Progress = progress;
            ProgressMaximum = progressMaximum;
        }

        public string Text { get; }

        public bool ShowProgress { get; }

        public TraceEventType Type { get; }

        public int Progress { get; }

        public int ProgressMaximum { get; }
    }

    /// <summary>The message log.</summary>
    public interface ILogService
    {
        void AddToView(string message, TraceEventType level);
    }

    /// <summary>A view that drops and restores its data when the database or model changes.</summary>
    public interface IViewComm
    {
        void ClearViewData();

        void RestoreViewData(InvokeReason reason);
    }

    /// <summary>A view that another view can send the user back to.</summary>
    public interface IDbViewComm
    {
        string GoBackEventTopic { set; }

        string GoBackViewName { set; }
    }

    /// <summary>A view that follows selections made elsewhere.</summary>
    public interface IDbViewOpListener
    {
        void SelectionChangedOutside(string table, List<string> muids, bool refresh = true);
    }

    /// <summary>An object with an id.</summary>
    public interface IHasId
    {
        string Id { get; }
    }

    /// <summary>A row that differs between two scenarios.</summary>
    public interface IScenarioDifferenceItem
    {
        string TableName { get; }

        string MUID { get; }
    }

    /// <summary>A row added or deleted between two scenarios; Data holds its values (IMUGeomData).</summary>
    public interface IScenarioDifferenceRow
    {
        string TableName { get; }

        string MUID { get; }

        object Data { get; }
    }

    /// <summary>Row data with a geometry.</summary>
    public interface IMUGeomData
    {
        byte[] GeometryWKB { get; }
    }
}

namespace LANNOLOR.Welrilio.Infrastructure.Interface.Interface
{
    /// <summary>Args of "topic://EventBrokerNode/SetupBackNodePropertyChanged"; the sender is the node type.</summary>
    public class ProjectDataPropertyChangedEventArgs : System.EventArgs
    {
        public ProjectDataPropertyChangedEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
