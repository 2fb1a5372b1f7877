using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using MapViewHost;
using Microsoft.Practices.CompositeUI.EventBroker;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    /// <summary>
    /// The example host, started on the sample database on its own UI thread, with a recorder of
    /// the topics the module publishes. All tests share it, one at a time.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        public static readonly string SampleSql = Path.Combine(Path.GetDirectoryName(typeof(HostFixture).Assembly.Location), "sample.sql");

        private readonly Thread _uiThread;

        public HostFixture()
        {
            var started = new ManualResetEventSlim();
            _uiThread = new Thread(() =>
            {
                Shell = new Shell();
                Shell.Load += (s, e) =>
                {
                    Events = new EventRecorder();
                    Shell.RootWorkItem.Items.Add(Events);
                    Shell.Start(SampleSql, MUModelOption.CSharp);
                    started.Set();
                };
                Application.Run(Shell);
            });
            _uiThread.SetApartmentState(ApartmentState.STA);
            _uiThread.IsBackground = true;
            _uiThread.Start();
            started.Wait();
            Assert.True(WaitUntil(() => Events.Count("MapInitialized") > 0), "the map was not initialized");
        }

        public Shell Shell { get; private set; }

        public EventRecorder Events { get; private set; }

        /// <summary>
        /// Opens a fresh copy of the sample database in the given model, as the shell does when
        /// another database is opened, and waits until the map is initialized again.
        /// </summary>
        public void Reopen(MUModelOption model = MUModelOption.CSharp)
        {
            var count = Events.Count("MapInitialized");
            Ui(() =>
            {
                Shell.DataTables.ActiveModel = model;
                Shell.OpenDatabase(SampleSql);
            });
            Assert.True(WaitUntil(() => Events.Count("MapInitialized") > count), "the map was not initialized again");
        }

        public T Ui<T>(Func<T> func)
        {
            return (T)Shell.Invoke(func);
        }

        public void Ui(Action action)
        {
            Shell.Invoke(action);
        }

        /// <summary>Waits, letting the UI thread work, until the condition (checked on the UI thread) holds.</summary>
        public bool WaitUntil(Func<bool> condition, int milliseconds = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                if (Ui(condition))
                    return true;
                Thread.Sleep(50);
            }

            return false;
        }

        public void Dispose()
        {
            Ui(() => Shell.Close());
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    /// <summary>Records the topics the module publishes.</summary>
    public class EventRecorder
    {
        public readonly List<KeyValuePair<string, EventArgs>> Fired = new List<KeyValuePair<string, EventArgs>>();

        public int Count(string topic)
        {
            lock (Fired)
                return Fired.FindAll(p => p.Key == topic).Count;
        }

        public void Clear()
        {
            lock (Fired)
                Fired.Clear();
        }

        private void Record(string topic, EventArgs e)
        {
            lock (Fired)
                Fired.Add(new KeyValuePair<string, EventArgs>(topic, e));
        }

        [EventSubscription("MapInitializing")]
        public void OnMapInitializing(object sender, EventArgs e) => Record("MapInitializing", e);

        [EventSubscription("MapInitialized")]
        public void OnMapInitialized(object sender, EventArgs e) => Record("MapInitialized", e);

        [EventSubscription("MapViewActivated")]
        public void OnMapViewActivated(object sender, EventArgs e) => Record("MapViewActivated", e);

        [EventSubscription("MapNodePickedup")]
        public void OnMapNodePickedup(object sender, EventArgs e) => Record("MapNodePickedup", e);

        [EventSubscription("DbViewOperationNotification")]
        public void OnDbViewOperationNotification(object sender, EventArgs e) => Record("DbViewOperationNotification", e);

        [EventSubscription("InMemMapObjOperation")]
        public void OnInMemMapObjOperation(object sender, EventArgs e) => Record("InMemMapObjOperation", e);

        [EventSubscription("StatusUpdate")]
        public void OnStatusUpdate(object sender, EventArgs e) => Record("StatusUpdate", e);

        [EventSubscription("topic://MouseModule/CsEditorViewsActive")]
        public void OnCsEditorViewsActive(object sender, EventArgs e) => Record("topic://MouseModule/CsEditorViewsActive", e);

        [EventSubscription("DbTableSynchronizing")]
        public void OnDbTableSynchronizing(object sender, EventArgs e) => Record("DbTableSynchronizing", e);
    }
}
