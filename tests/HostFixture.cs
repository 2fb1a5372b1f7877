using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using MapViewHost;
using Microsoft.Practices.CompositeUI.EventBroker;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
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
                    // The display's own pointer stays off the map, so only the tests' mouse acts on it.
                    Cursor.Position = new System.Drawing.Point(0, 0);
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
        /// another database is opened, and waits until the map is initialized again and its
        /// validation no longer holds the tables read-only.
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
            // Editing waits for the validation the map starts on a new database.
            Assert.True(WaitUntil(() => !Shell.DataTables.IsReadOnly), "the tables stayed read-only");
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

        /// <summary>Opens a fresh copy of the sample database with the sample's flooding data, as when a project is opened.</summary>
        public void FreshFlooding()
        {
            Ui(() => Shell.LoadFloodingData());
            Reopen();
        }

        /// <summary>Clicks the ribbon button with the hint (captions such as "Select" are on several pages).</summary>
        public void ClickHint(string hint)
        {
            Ui(() => Controls(Shell).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.ToolTipText == hint && i.Available).PerformClick());
        }

        /// <summary>Chooses the item with the text in the ribbon combo box that offers it.</summary>
        public void Choose(string text)
        {
            Ui(() =>
            {
                var box = Controls(Shell).OfType<ComboBox>().Single(b => b.Items.Cast<object>().Any(i => i.ToString() == text));
                box.SelectedItem = box.Items.Cast<object>().Single(i => i.ToString() == text);
            });
        }

        /// <summary>Sets the 2D domain type as the flooding module does (1-3 grids, 4 flexible mesh).</summary>
        public void SetDomainType(int type)
        {
            Ui(() => Shell.Flooding.Data.Domain2DType = type);
        }

        /// <summary>The map control of the map view.</summary>
        public WinformsMap Map
        {
            get { return Ui(() => Controls(Shell).OfType<WinformsMap>().First()); }
        }

        /// <summary>
        /// Clicks the shell's or the map view's tool strip item (ribbon or bar item) with the
        /// caption, as the user does; the first enabled one when several show the caption.
        /// </summary>
        public void Click(string caption)
        {
            Ui(() =>
            {
                var items = Controls(Shell).OfType<ToolStrip>().SelectMany(t => Items(t.Items)).Where(i => i.Text == caption && i.Available).ToList();
                Assert.True(items.Count > 0, "no item " + caption);
                var item = items.FirstOrDefault(i => i.Enabled) ?? items[0];
                if ((item as ToolStripControlHost)?.Control is CheckBox check)
                    check.Checked = !check.Checked;
                else
                    item.PerformClick();
            });
        }

        /// <summary>Presses, moves and releases a mouse button on the map at world coordinates, as the user does.</summary>
        public void MouseDown(double x, double y, MouseButtons button = MouseButtons.Left)
        {
            Mouse("OnMouseDown", x, y, button, 1);
        }

        public void MouseMove(double x, double y, MouseButtons button = MouseButtons.None)
        {
            Mouse("OnMouseMove", x, y, button, 0);
        }

        public void MouseUp(double x, double y, MouseButtons button = MouseButtons.Left)
        {
            Mouse("OnMouseUp", x, y, button, 1);
        }

        /// <summary>A click (down, up and click) on the map at world coordinates.</summary>
        public void MouseClick(double x, double y, MouseButtons button = MouseButtons.Left)
        {
            MouseMove(x, y);
            MouseDown(x, y, button);
            MouseUp(x, y, button);
            Mouse("OnMouseClick", x, y, button, 1);
        }

        public void MouseDoubleClick(double x, double y)
        {
            MouseClick(x, y);
            MouseDown(x, y);
            MouseUp(x, y);
            Mouse("OnMouseDoubleClick", x, y, MouseButtons.Left, 2);
        }

        /// <summary>A drag with a button held from one world point to another, ended by the click the real mouse then sends if asked.</summary>
        public void MouseDrag(double x1, double y1, double x2, double y2, MouseButtons button = MouseButtons.Left, bool click = false)
        {
            MouseMove(x1, y1);
            MouseDown(x1, y1, button);
            MouseMove((x1 + x2) / 2, (y1 + y2) / 2, button);
            MouseMove(x2, y2, button);
            MouseUp(x2, y2, button);
            if (click)
                Mouse("OnMouseClick", x2, y2, button, 1);
        }

        /// <summary>Raises one mouse event (the Control method's name) on the map at world coordinates.</summary>
        public void Mouse(string method, double x, double y, MouseButtons button, int clicks)
        {
            Ui(() =>
            {
                var map = Controls(Shell).OfType<WinformsMap>().First();
                var point = ExtentHelper.ToScreenCoordinate(map.CurrentExtent, x, y, map.Width, map.Height);
                typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MouseEventArgs) }, null)
                    .Invoke(map, new object[] { new MouseEventArgs(button, clicks, (int)Math.Round(point.X), (int)Math.Round(point.Y), 0) });
                Application.DoEvents();
            });
        }

        /// <summary>
        /// Runs the action on the UI thread and hands each modal dialog (message box or form) it
        /// shows to the handler, from a WinForms timer on the UI thread; returns the captions of the
        /// dialogs seen. A dialog the handler fails on is closed, and the failure is thrown once the
        /// action has returned.
        /// </summary>
        public List<string> Dialogs(Action<Form> handle, Action action)
        {
            var captions = new List<string>();
            Exception failure = null;
            Ui(() =>
            {
                using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    timer.Tick += (s, e) =>
                    {
                        foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                        {
                            captions.Add(dialog.Text);
                            try
                            {
                                handle(dialog);
                            }
                            catch (Exception exception)
                            {
                                failure = failure ?? exception;
                                dialog.Close();
                            }
                        }
                    };
                    timer.Start();
                    action();
                }
            });
            if (failure != null)
                throw new InvalidOperationException("the handler failed on a dialog", failure);
            return captions;
        }

        /// <summary>Every control below the parent, each before its own children.</summary>
        internal static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in Controls(child))
                    yield return grandChild;
            }
        }

        /// <summary>The tool strip items, each before the items of its drop-down.</summary>
        internal static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                yield return item;
                if (item is ToolStripDropDownItem dropDown)
                {
                    foreach (var child in Items(dropDown.DropDownItems))
                        yield return child;
                }
            }
        }

        /// <summary>Whether the layer, drawn as the map draws it, colours the map point.</summary>
        public bool Drawn(Func<Layer> layer, double x, double y) => Ui(() =>
        {
            var map = Map;
            using (var bitmap = new System.Drawing.Bitmap(map.Width, map.Height))
            {
                var canvas = new GdiPlusGeoCanvas();
                canvas.BeginDrawing(bitmap, map.CurrentExtent, map.MapUnit);
                layer().Draw(canvas, new System.Collections.ObjectModel.Collection<SimpleCandidate>());
                canvas.EndDrawing();
                var point = ExtentHelper.ToScreenCoordinate(map.CurrentExtent, x, y, map.Width, map.Height);
                return bitmap.GetPixel((int)point.X, (int)point.Y).A > 0;
            }
        });

        /// <summary>Asserts the actual value is within the tolerance of the expected one.</summary>
        internal static void Near(double expected, double actual, double tolerance = 1)
        {
            Assert.InRange(actual, expected - tolerance, expected + tolerance);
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

        [EventSubscription("DataTablesValidationCompleted")]
        public void OnDataTablesValidationCompleted(object sender, EventArgs e) => Record("DataTablesValidationCompleted", e);
    }
}
