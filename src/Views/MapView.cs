/*
 * Hosts a ThinkGeo map with its toolbars, status strip and context menu, loads a model's database
 * layers on a background task, and keeps the map in step with later database changes. The
 * constructor only builds the three in-memory layers (selection, highlight, scenario difference),
 * their overlays and the context menu. OnLoad configures the map once, and that step needs the
 * presenter injected through Presenter, because most work goes through the presenter's managers.
 * RestoreViewData and ClearViewData both cancel a running restore first and block until one of its
 * three continuations sets _eventCancel. DbTableChanged and DbTableUpdated adjust layers, counters
 * and selection and queue overlays in _dbSyncOverlays; RefreshMapSync redraws them and ClearDbSync
 * empties the queue. Most shared state sits in MapUtility.ActiveModel and in the static selection
 * held by MapToolSelectorBase.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using LANNOLOR.Welrilio.DbEditorCommon.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Flooding.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.MapView.Interface.Interfaces;
using LANNOLOR.Welrilio.MapView.Properties;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using DataType = LANNOLOR.Welrilio.DataModule.Interface.DataType;
using EventArgs = System.EventArgs;

namespace LANNOLOR.Welrilio.MapView.Views
{
    /// <summary>
    /// The map view.
    /// Responsible for rendering maps, map tools and user operations on maps.
    /// </summary>
    [SmartPart]
    public partial class MapView : UserControl, IMapView, IDbMapView, IDbViewComm, IViewComm, IDbViewOpListener, ISmartPartInfoProvider
    {
        #region create/dispose/initialize
        /// <summary>
        /// Features drawn as the current selection. ClearLayerInternals empties it, and
        /// GetSelectionLayerExtent reads its bounding box only when it holds at least one feature.
        /// </summary>
        private readonly InMemoryFeatureLayer _selectionLayer;
        /// <summary>
        /// Highlight features, drawn in cyan for points and lines and with a red outline for areas,
        /// using the styles set in InitializeMap.
        /// </summary>
        private readonly InMemoryFeatureLayer _highlightLayer;
        /// <summary>
        /// Scenario-difference features. Each carries a "SceDiff" column whose value "Updated",
        /// "Deleted" or "Added" selects its style in InitializeMap.
        /// </summary>
        private readonly InMemoryFeatureLayer _sceDiffLayer;

        /// <summary>
        /// Each overlay wraps one of the three layers above. They are added to the map under the
        /// keys "SelectionOverlay", "HighLightOverlay" and "SceDiffOverlay", and must be added
        /// again after every clear of the map's overlays.
        /// </summary>
        private readonly LayerOverlay _selectionOverlay;
        private readonly LayerOverlay _highlightOverlay;
        private readonly LayerOverlay _sceDiffOverlay;

        /// <summary>
        /// Default map context menu. It is attached to the map only at the end of a successful
        /// restore or through EnableDefaultContextMenu.
        /// </summary>
        private readonly ContextMenuStrip _contextMenuStrip;
        /// <summary>
        /// Its checked state is the value of IMapView.ShowValidation, and ShowDataTableValidation
        /// and UpdateDataTableValidation do nothing while it is unchecked.
        /// </summary>
        private readonly ToolStripMenuItem _menuItemShowValidation;

        /// <summary>
        /// Overlays queued by DbTableChanged and DbTableUpdated. The same overlay may be queued
        /// many times; RefreshMapSync drops duplicates and only ClearDbSync empties the list.
        /// </summary>
        private readonly List<Overlay> _dbSyncOverlays = new List<Overlay>();

        /// <summary>
        /// Reused by the extent-changed handler to time each display-strategy evaluation.
        /// </summary>
        private readonly Stopwatch _stopWatch;

        private readonly QueryPerfCounter _qpc = new QueryPerfCounter(); 
        /// <summary>
        /// Manual-reset event that starts unsignalled. RestoreLayersData resets it before starting
        /// a task, and each continuation of that task sets it, so a caller that cancels the restore
        /// can block on it until the restore has ended.
        /// </summary>
        private readonly ManualResetEvent _eventCancel = new ManualResetEvent(false);



        private MapViewPresenter _presenter;
        /// <summary>
        /// Non-null only between the start of a restore and the end of its task, when a
        /// continuation sets it back to null. A non-null value is what makes ClearViewData and
        /// RestoreViewData cancel and wait.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Created in InitializeMap, so EnablePickupMode and DisablePickupMode can only be used
        /// after OnLoad has run.
        /// </summary>
        private MapPickupMode _mapPickupMode;

        /// <summary>
        /// Set by ClearViewData and cleared by RestoreViewData. While it is true, RestoreLayersData
        /// returns at once without loading anything.
        /// </summary>
        private bool _disableView;
        /// <summary>
        /// Ensures InitializeMap runs once, even if OnLoad is raised again.
        /// </summary>
        private bool _mapInitialized;
        /// <summary>
        /// Integer part of the scale from the last CurrentScaleChanged event, shown in the status
        /// text by both mouse-move and scale handlers.
        /// </summary>
        private int _currentScale;
        /// <summary>
        /// Link rows inserted, removed or geometry-updated since the overview layer was last
        /// rebuilt from RefreshMapSync.
        /// </summary>
        private long _netLinkActionCount;
        /// <summary>
        /// Row count of the most recent single link-table event, compared separately from the
        /// running total in RefreshMapSync.
        /// </summary>
        private long _netLinkActionCountOneTime;

        /// <summary>
        /// The event topic handled when [GoBackEventTopic]
        /// </summary>
        public string GoBackEventTopic { private get; set; }
        /// <summary>
        /// The view name handled when [GoBackViewName]
        /// </summary>
        public string GoBackViewName { private get; set; }

        /// <summary>
        /// Gets a value indicating whether [show validation].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show validation]; otherwise, <c>false</c>.
        /// </value>
        bool IMapView.ShowValidation
        {
            // Reads the menu item's Checked state directly, so it changes as soon as
            // ShowValidationItems_Click flips the item.
            get { return _menuItemShowValidation.Checked; }
        }
        /// <summary>
        /// Gets the map.
        /// </summary>
        /// <value>
        /// The map.
        /// </value>
        public WinformsMap Map
        {
            // Gives other components the designer's map control itself, so settings they change
            // apply to this view's map.
            get { return _winformsMap; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MapView"/> class.
        /// </summary>
        public MapView()
        {
            // Creates the designer controls, which the code below does not use. The map itself is
            // configured later, in InitializeMap, from OnLoad.
            InitializeComponent();

            String nowpath;
            String lastpath;
            LANNOLOR.DHIfl.LANNOLORImportBase.ReadInstallationRoot(out nowpath, out lastpath);

            // The layers and overlays are readonly, so they must be created here; they are joined
            // together and given styles only in InitializeMap.
            _selectionLayer = new InMemoryFeatureLayer();
            _highlightLayer = new InMemoryFeatureLayer();
            _sceDiffLayer = new InMemoryFeatureLayer();
            _selectionOverlay = new LayerOverlay();
            _highlightOverlay = new LayerOverlay();
            _sceDiffOverlay = new LayerOverlay();

            // Each handler reaches through _presenter, so the menu works only once the presenter
            // has been injected. The menu is not attached to the map here.
            _contextMenuStrip = new ContextMenuStrip();
            _contextMenuStrip.Items.Add(new ToolStripMenuItem("Recreate overview", null, RecreateOverview_Click, "Fruit"));
            _contextMenuStrip.Items.Add(new ToolStripMenuItem("Run database validation", null, RunValidation_Click, "Fruit"));
            _contextMenuStrip.Items.Add(new ToolStripMenuItem("Refresh boundary visualization", null, RefreshBndVisualization_Click, "Fruit"));
            _contextMenuStrip.Items.Add(new ToolStripSeparator());
            _contextMenuStrip.Items.Add(new ToolStripMenuItem("Add bookmark", null, AddBookmark_Click, "Fruit"));
            _contextMenuStrip.Items.Add(new ToolStripMenuItem("Show bookmarks", null, ShowBookmarks_Click, "Fruit"));
            _contextMenuStrip.Items.Add(new ToolStripSeparator());
            // Starts unchecked, so validation items are hidden on the map until the user turns
            // them on.
            _menuItemShowValidation = new ToolStripMenuItem("Show validation items on map", null, ShowValidationItems_Click, "Fruit") { Checked = false };
            _contextMenuStrip.Items.Add(_menuItemShowValidation);
            _contextMenuStrip.Items.Add(new ToolStripMenuItem("Customize toolbars...", null, CustomizeToolBars_Click, "Fruit"));
            _stopWatch = new Stopwatch();
        }

        private void RefreshBndVisualization_Click(object sender, EventArgs e)
        {
            // Reloads the boundary data first, then redraws only the boundary overlay rather than
            // the whole map.
            _presenter.CsMapManager.BoundaryVisulization.ReloadBoundaryVisualization();
            _winformsMap.Refresh(_presenter.CsMapManager.BoundaryVisulization.BoundaryOverlay);
        }

        private void ShowMiniMap_Click(object sender, EventArgs e)
        {
            // The cast assumes the sender is a menu item. The item's check mark is flipped, the
            // new state becomes the minimap's visibility, and only the adornment overlay is
            // redrawn.
            var item = (ToolStripMenuItem) sender;
            item.Checked = !item.Checked;
            _presenter.AdornmentsManager.MiniMapAdornmentLayer.IsVisible = item.Checked;
            _winformsMap.Refresh(_winformsMap.AdornmentOverlay);
        }

        private void AddBookmark_Click(object sender, EventArgs e)
        {
            // Delegates to the presenter's bookmark manager, which decides what the current
            // bookmark captures.
            _presenter.MapBookmarkManager.AddBookmark();
        }

        private void ShowBookmarks_Click(object sender, EventArgs e)
        {
            _presenter.MapBookmarkManager.ShowBookmarks();
        }

        private void CustomizeToolBars_Click(object sender, EventArgs e)
        {
            // Opens the DevExpress toolbar customization dialog for all four bars this bar manager
            // owns.
            mapBarManager.Customize();
        }


        /// <summary>
        /// Clears the view's data.
        /// </summary>
        public void ClearViewData()
        {
            // labelMapInit shares panelMap with the map and was added to it first, so it sits in
            // front of the map while shown. Its text is blanked unless a restore is being
            // cancelled.
            labelMapInit.Show();
            labelMapInit.Text = string.Empty;

            // A non-null source means a restore task is still running. It is cancelled, and the
            // wait below returns only after one of that task's continuations has run.
            if (_cancellationTokenSource != null)
            {
                labelMapInit.Text = "Map initialization cancelling";
                _cancellationTokenSource.Cancel();
                // Waits with no timeout. It returns once whichever continuation ends the restore
                // has set the event.
                _eventCancel.WaitOne();
                // The progress bar is hidden only in this branch; when no restore was running, its
                // visibility is left as it was.
                labelMapInit.Text = "Map initialization cancelled";
                toolStripProgressBar.Visible = false;
            }

            // Progress goes back to zero in both cases, so the next restore starts from an empty
            // bar.
            toolStripProgressBar.Value = 0;

            // Set before clearing so that any RestoreLayersData call made before RestoreViewData
            // returns without loading.
            _disableView = true;
            // This also removes every overlay from the map, including the selection, highlight and
            // scenario-difference overlays.
            ClearLayerInternals();

            // Turns off the menu items that work without an active tool, because there is no data
            // for them to act on.
            _presenter.MapToolManager.EnableToolsIndependentMenuItems(false);

            // Clears the layer-to-edit combo box, so its null text "Target layer" shows again.
            barEditLayersToEdit.EditValue = null;
            //hack: unsubscribe of context menu when datasource does not exist
            ContextMenuStrip = null;

        }

        /// <summary>
        /// Restores the view's data.
        /// </summary>
        /// <param name="reason"></param>
        public void RestoreViewData(InvokeReason reason)
        {
            // Same cancel-and-wait as ClearViewData, so a previous restore has fully ended before
            // the new one begins and the two tasks never share _cancellationTokenSource.
            if (_cancellationTokenSource != null)
            {
                labelMapInit.Text = "Map initialization cancelling";
                _cancellationTokenSource.Cancel();
                // Like ClearViewData, this waits with no timeout, so the previous restore has
                // ended before the new one starts.
                _eventCancel.WaitOne();
                labelMapInit.Text = "Map initialization cancelled";
                toolStripProgressBar.Visible = false;
            }
            
            // Must be cleared before RestoreLayersData, which returns at once while the view is
            // disabled.
            _disableView = false;

            // The reason is passed on and reaches subscribers in the MapInitialized event once the
            // restore finishes.
            RestoreLayersData(reason);
        }

        #endregion

        #region db sync
        /// <summary>
        /// Updates the database data change.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="action">The action.</param>
        /// <param name="muids">The muids.</param>
        public void DbTableChanged(string tableName, DbAction action, string[] muids)
        {
            // Both lookups go through the active model, keyed by database table name. Only the
            // Remove branch uses the layer.
            LayerOverlay targetOverlay = MapUtility.ActiveModel.GetDbTableOverlay(tableName);
            SqlFeatureLayerEx targetLayer = MapUtility.ActiveModel.GetDbTargetLayer(tableName);

            switch (action)
            {
                // Insert adds no features to the layer here; it only adjusts counters. For
                // example, three new link muids add 3 to NetLinkTotalCount and _netLinkActionCount
                // and set _netLinkActionCountOneTime to 3.
                case DbAction.Insert:   // insert db event
                    if (tableName == MapUtility.ActiveModel.NetNodeTable)
                        MapUtility.ActiveModel.NetNodeTotalCount += muids.Length;
                    else if (tableName == MapUtility.ActiveModel.NetLinkTable)
                    {
                        MapUtility.ActiveModel.NetLinkTotalCount += muids.Length;
                        _netLinkActionCount += muids.Length;
                        _netLinkActionCountOneTime = muids.Length;
                    }
                    // Makes the next MapRefresh or ResetOverlaysRefresh recompute the whole
                    // database extent and the layer display strategy before drawing.
                    dbExtentInflate = true;
                    break;
                // Remove lowers the totals but still raises _netLinkActionCount, because any
                // change counts toward an overview rebuild. It does not set dbExtentInflate.
                case DbAction.Remove:   // remove db event
                    if (tableName == MapUtility.ActiveModel.NetNodeTable)
                        MapUtility.ActiveModel.NetNodeTotalCount -= muids.Length;
                    else if (tableName == MapUtility.ActiveModel.NetLinkTable)
                    {
                        MapUtility.ActiveModel.NetLinkTotalCount -= muids.Length;
                        _netLinkActionCount += muids.Length;
                        _netLinkActionCountOneTime = muids.Length;
                    }
                    // The layer is opened, all muids are deleted in one transaction, and the layer
                    // is closed again.
                    targetLayer.Open();
                    targetLayer.EditTools.BeginTransaction();
                    foreach (string muid in muids)
                        targetLayer.EditTools.Delete(muid);
                    targetLayer.EditTools.CommitTransaction();
                    targetLayer.Close();

                    // we need to check for selections on the table and remove them
                    if (MapToolSelectorBase.SelectionMuids.ContainsKey(tableName))
                    {
                        // Only when at least one removed muid was selected is the selection
                        // overlay queued, so it redraws without the deleted features.
                        var found = MapToolSelectorBase.RemoveFromSelectionByMuid(tableName, muids, false);
                        if (found)
                            _dbSyncOverlays.Add(_selectionOverlay);
                    }
                    break;
            }
            // The table's overlay is queued for every action, including ones that match no case
            // above.
            _dbSyncOverlays.Add(targetOverlay);
        }

        /// <summary>
        /// Updates the database data update.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="action">The action.</param>
        /// <param name="muids">The muids.</param>
        public void DbTableUpdated(string tableName, DbAction action, string[] muids)
        {
            // Same lookups as DbTableChanged. Here the layer is used by both geometry cases.
            LayerOverlay targetOverlay = MapUtility.ActiveModel.GetDbTableOverlay(tableName);
            SqlFeatureLayerEx targetLayer = MapUtility.ActiveModel.GetDbTargetLayer(tableName);
            switch (action)
            {
                // Both geometry actions remove the changed features from the layer by muid, as
                // Remove does, but leave the table totals unchanged.
                case DbAction.UpdateGeomOnly:    // update geom db event
                case DbAction.UpdateGeomAndBndAttOnly:    // update geom and bnd event
                    targetLayer.Open();
                    targetLayer.EditTools.BeginTransaction();
                    foreach (string muid in muids)
                        targetLayer.EditTools.Delete(muid);
                    targetLayer.EditTools.CommitTransaction();
                    targetLayer.Close();

                    // if the row updated is in the selection list, we need to update the selection
                    if (MapToolSelectorBase.IsContainedInSelection(tableName, muids))
                    {
                        // The selection is written back to its layer after the deletions, and the
                        // overlay found under the "SelectionOverlay" key is queued so it redraws.
                        MapToolSelectorBase.FlushSelectionToLayer(false);
                        _dbSyncOverlays.Add(_winformsMap.Overlays["SelectionOverlay"]);
                    }

                    // Geometry updates count toward an overview rebuild in the same way as inserts
                    // and removals.
                    if (tableName == MapUtility.ActiveModel.NetLinkTable)
                    {
                        _netLinkActionCount += muids.Length;
                        _netLinkActionCountOneTime = muids.Length;
                    }
                    // A geometry change can move features outside the current database extent, so
                    // that extent is marked for recomputation.
                    dbExtentInflate = true;
                    break;
                // A rename changes only the muids stored in the selection. The layer is not
                // touched, but the overlay is still queued below.
                case DbAction.RenameMUIDOnly:
                    MapToolSelectorBase.UpdateRenamedSelectionMuids(tableName, muids);
                    break;
                default:
                    break;
            }
            // Queued for every action, including those handled by the default branch.
            _dbSyncOverlays.Add(targetOverlay);
        }

        /// <summary>
        /// Set by inserts and geometry updates; MapRefresh and ResetOverlaysRefresh check it, act
        /// on it and reset it.
        /// </summary>
        private bool dbExtentInflate = false;

        /// <summary>
        /// Refreshes the map synchronize.
        /// </summary>
        public void RefreshMapSync()
        {
            // Distinct compares overlays by reference, so one refresh covers each overlay however
            // often it was queued. The queue itself is left for ClearDbSync to empty.
            MapRefresh(_dbSyncOverlays.Distinct().ToArray());
            // The overview is rebuilt only for models whose link count is above the presenter's
            // threshold.
            if (MapUtility.ActiveModel.NetLinkTotalCount > _presenter.MapDisplaythreshold)
            {
                // Critical count is 1% of the links, capped at 1000. With 50,000 links it is 500,
                // so a rebuild starts once 501 link changes have built up or one event touches
                // more than 250. With 200,000 links the cap gives 1000 and 500.
                double rat = MapUtility.ActiveModel.NetLinkTotalCount*0.01;
                var criticalCount = Math.Min(rat, 1000d);

                if (_netLinkActionCount > criticalCount ||
                   _netLinkActionCountOneTime > criticalCount * 0.5)
                {
                    MapUtility.ActiveModel.AsyncInitializeOverViewLayer(_winformsMap);
                    // Counters reset only when a rebuild starts; below the limits they keep adding
                    // up across calls.
                    _netLinkActionCount = 0;
                    _netLinkActionCountOneTime = 0;
                }
            }
        }

        /// <summary>
        /// Maps the refresh.
        /// </summary>
        /// <param name="overlays">A list of overlays to refresh, if not given, all overlays will be refreshed.</param>
        public void ResetOverlaysRefresh(Overlay[] overlays = null)
        {
            // The extent update runs before any overlay rebuild so the display strategy fits the
            // new data.
            if (dbExtentInflate)
            {
                MapUtility.ActiveModel.UpdateWholeDbExtent();
                MapUtility.ActiveModel.EvaluateDbLayerDisplayStrategy(_winformsMap.CurrentExtent);
                dbExtentInflate = false;
            }

            // With no argument, the overlay list is rebuilt and the whole map is refreshed through
            // the tool base. An empty array does nothing beyond the extent step above, while a
            // non-empty one rebuilds the list and redraws only the given overlays.
            if (overlays == null)
            {
                ResetOverlaysToMap(_winformsMap.CurrentExtent);
                MapTools.MapToolBase.MapRefresh();
            }
            else
            {
                if (overlays.Length > 0)
                {
                    ResetOverlaysToMap(_winformsMap.CurrentExtent);
                    _winformsMap.Refresh(overlays);
                }
            }
        }

        /// <summary>
        /// Maps the refresh.
        /// </summary>
        /// <param name="overlays">A list of overlays to refresh, if not given, all overlays will be refreshed.</param>
        public void MapRefresh(Overlay[] overlays = null)
        {
            // Same as ResetOverlaysRefresh except that the map's overlay list is kept as it is. An
            // empty array refreshes nothing.
            if (dbExtentInflate)
            {
                MapUtility.ActiveModel.UpdateWholeDbExtent();
                MapUtility.ActiveModel.EvaluateDbLayerDisplayStrategy(_winformsMap.CurrentExtent);
                dbExtentInflate = false;
            }

            if (overlays == null)
            {
                MapTools.MapToolBase.MapRefresh();
            }
            else
            {
                if (overlays.Length > 0)
                {
                    _winformsMap.Refresh(overlays);
                }
            }
        }

        /// <summary>
        /// Clears the database synchronize.
        /// </summary>
        public void ClearDbSync()
        {
            // Call once the queued overlays have been refreshed, or the same overlays are
            // refreshed again at the next RefreshMapSync.
            _dbSyncOverlays.Clear();
        }

        /// <summary>
        /// Checks if the map view has a table in memory that needs to be updated
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public bool IsMapTable(string tablename)
        {
            // A table counts as shown on the map when the active model has a target layer for it.
            return MapUtility.ActiveModel.GetDbTargetLayer(tablename) != null;
        }
       #endregion

        #region Restore Data

        /// <summary>
        /// Needs a running restore, since it reads the token of _cancellationTokenSource. The
        /// progress step is posted to the UI thread, so a background task may call it.
        /// </summary>
        Boolean CheckCanelAndProgressBarUpdate(bool progressBarPerformStep = false)
        {
            bool canceled = _cancellationTokenSource.Token.IsCancellationRequested;
            if (progressBarPerformStep)
                this.BeginInvoke(new Action(() => toolStripProgressBar.PerformStep()));
            return canceled;
        }

        private void RestoreLayersData(InvokeReason reason)
        {
            // A disabled view loads nothing until RestoreViewData clears the flag.
            if (_disableView)
                return;
           
            // Without a database connection it returns silently, leaving the label and progress
            // bar untouched.
            if (_presenter.DataSource.DbConnection == null)
                return;

            // Old layer content is cleared before loading, and only then is the event reset, so
            // any later wait blocks until this restore ends.
            ClearLayerInternals();
            _eventCancel.Reset(); 
             //Fire topic of MapInitializing 
            try
            {
                // Subscribers are told before any background work begins. If they throw, the first
                // inner exception is rethrown and no task is created.
                _presenter.WorkItem.EventTopics["MapInitializing"].Fire(this, null, null, PublicationScope.Global);
            }
            catch (EventTopicException ex)
            {
                //Only throw one exception
                if (ex.Exceptions.Count > 0)
                    throw ex.Exceptions[0];
                throw;
            }

            // Times the whole restore; the elapsed time is logged in the success continuation.
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // A new source for each restore. The token is also kept in a local, so the UI
            // callbacks test this restore's token even after the field has been set to null or
            // replaced.
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;
           
            // With the token passed in, a cancel before Start makes the task Canceled without
            // running its body. The body itself gets the whole source and reports its own early
            // stop through TaskCaneled.
            var restoreDBTask = new Task(() =>
                                         {
                                             // The background map's default extent seeds
                                             // WholeExtent before the database data is read.
                                             MapUtility.ActiveModel.WholeExtent = _presenter.BackgroundMapManager.DefaultMapExtent;

                                             MapUtility.ActiveModel.RestoreDBData(_cancellationTokenSource, toolStripProgressBar, labelMapInit);
            }, _cancellationTokenSource.Token);
                
            TaskScheduler uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            // Runs only if the task body returned without throwing, on a pool thread, so all UI
            // work is posted back with BeginInvoke.
            restoreDBTask.ContinueWith(task =>
                                       {
                                            // Cleared first, so a ClearViewData that runs after
                                            // this point no longer cancels or waits.
                                            _cancellationTokenSource = null;
                                            stopWatch.Stop();

                                            // The time is formatted with "#.##", so 1234.567 ms is
                                            // logged as 1234.57.
                                            _presenter.LogService.AddToView(
                                                string.Format("Map Initialization time: {0:#.##}",
                                                              stopWatch.Elapsed.TotalMilliseconds),
                                                              TraceEventType.Verbose);

                                           // The cancel event is released first, so a caller
                                           // waiting on it in ClearViewData or RestoreViewData can
                                           // go on. The restore can stop early without a cancelled
                                           // task state; then the map is not set up.
                                           _eventCancel.Set();
                                           if (MapUtility.ActiveModel.TaskCaneled)
                                           {
                                               return;
                                           }

                                           // Setting up the map must run on the UI thread, where
                                           // the map control lives.
                                           this.BeginInvoke(new Action(() =>
                                                                 {
                                                                     // Checked again because a cancel can arrive between
                                                                     // posting and running. In that case the map keeps
                                                                     // its cleared state.
                                                                     if (cancellationToken.IsCancellationRequested)
                                                                         return;
                                                                     try
                                                                     {
                                                                         // Settings and layer styles are applied before the
                                                                         // extent is set, so the first draw already uses
                                                                         // them.
                                                                         _presenter.ApplyBasicMapSettings();
                                                                         _presenter.ApplyLayerStyleFromSymbology();

                                                                         // The extent of the database data is preferred. Only
                                                                         // when the model has none is the computed whole
                                                                         // extent used.
                                                                         if (MapUtility.ActiveModel.WholeDbExtent != null)
                                                                         {
                                                                             MapToolBase.SetMapCurrentExtent(MapUtility.ActiveModel.WholeDbExtent, false);
                                                                         }
                                                                         else
                                                                         {
                                                                             MapUtility.ActiveModel.UpdateWholeExtent();

                                                                             if (_winformsMap.CurrentExtent.IsTopologicallyEqual(MapUtility.ActiveModel.WholeExtent))
                                                                             {
                                                                                 // zoom field state is not changed , event will not be fired off , a manual call of event is needed here
                                                                                 // otherwise the legend will not scale according to current extent
                                                                                 _winformsMap_CurrentExtentChanged(
                                                                                     this, new CurrentExtentChangedWinformsMapEventArgs(
                                                                                    _winformsMap.CurrentExtent,
                                                                                    _winformsMap.MapUnit,
                                                                                    _winformsMap.Width,
                                                                                    _winformsMap.Height));
                                                                             }
                                                                             else
                                                                                 MapToolBase.SetMapCurrentExtent(MapUtility.ActiveModel.WholeExtent, false);
                                                                         }

                                                                         // Asked for with ensureExists set, so if the service
                                                                         // is missing an exception is thrown here for every
                                                                         // model type, and the generic catch below shows it.
                                                                         var floodingService = _presenter.WorkItem.Services.Get<IFloodingService>(true);
                                                                         if (_presenter.DataTables.ActiveModel == DataType.MUModelOption.Flooding)
                                                                         {
                                                                             // Only flooding models load grid mesh and boundary
                                                                             // layers, both from the service's data container.
                                                                             _presenter.CsMapManager.FloodingMapManager.LoadGridMeshLayers(floodingService.FloodingDataContainer);
                                                                             _presenter.CsMapManager.FloodingMapManager.LoadBoundaryLayers(floodingService.FloodingDataContainer);
                                                                         }

                                                                         _presenter.AdornmentsManager.SetInitLegendLocation();

                                                                         // Rebuilds the overlay list for the current extent,
                                                                         // then draws every overlay once.
                                                                         ResetOverlaysToMap(_winformsMap.CurrentExtent);

                                                                        _winformsMap.Refresh();

                                                                         // Tools become usable only after the data is on the
                                                                         // map. Their UI state is then refreshed, with no
                                                                         // specific tool given.
                                                                         _presenter.MapToolManager.EnableToolsIndependentMenuItems(true);
                                                                         _presenter.MapToolManager.ToolsUIItemsStatusUpdate(null);

                                                                         toolStripProgressBar.Visible = false;

                                                                         // Subscribers get the reason that was passed to
                                                                         // RestoreViewData.
                                                                         _presenter.WorkItem.EventTopics["MapInitialized"].Fire(this, new Infrastructure.Interface.EventArgs<InvokeReason>(reason), null, PublicationScope.Global);

                                                                         labelMapInit.Hide();
                                                                         // Validation runs asynchronously, and the wait
                                                                         // indicator is shown only for models with more than
                                                                         // 10,000 links.
                                                                         _presenter.AsyncValidateDataTables(showWait: MapUtility.ActiveModel.NetLinkTotalCount > 10000);

                                                                         // Attached last, so the menu is available only after
                                                                         // a restore has gone through every step above.
                                                                         _winformsMap.ContextMenuStrip = _contextMenuStrip;
                                                                     }
                                                                     catch (EventTopicException ex)
                                                                     {
                                                                         // An EventTopicException with no inner exceptions is
                                                                         // swallowed, leaving the label as it was. Otherwise
                                                                         // the first inner message and stack trace are shown.
                                                                         if (ex.Exceptions.Count > 0)
                                                                             this.BeginInvoke(new Action(() =>
                                                                                                           {
                                                                                                               labelMapInit.Text = String.Format("Map initialization sync failed. \r\nException:{0}", ex.Exceptions[0].Message + ex.Exceptions[0].StackTrace);
                                                                                                               toolStripProgressBar.Visible = false;
                                                                                                           }));
                                                                     }
                                                                     catch (Exception ex)
                                                                     {
                                                                         // Any other failure shows its message and stack
                                                                         // trace on the label, which stays in front of the
                                                                         // map.
                                                                         this.BeginInvoke(new Action(() =>
                                                                                                       {
                                                                                                           labelMapInit.Text = String.Format("Map initialization sync failed. \r\nException:{0}", ex.Message + ex.StackTrace);
                                                                                                           toolStripProgressBar.Visible = false;
                                                                                                       }));
                                                                     }
                                                                 }));
                                       }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
                    // Runs when the task body throws. It releases waiters first, then, unless
                    // cancelled, shows the first flattened inner message and clears the layers.
                    restoreDBTask.ContinueWith(task =>
                                               {
                                                   _cancellationTokenSource = null;
                                                   _eventCancel.Set();
                                                   this.BeginInvoke(new Action(() =>
                                                                         {
                                                                             if (cancellationToken.IsCancellationRequested)
                                                                                 return;
                                                                             labelMapInit.Text = task.Exception == null
                                                                                                     ? String.Format("Map initialization failed.")
                                                                                                     : String.Format("Map initialization failed. \r\nException:{0}", task.Exception.Flatten().InnerExceptions[0].Message);
                                                                             toolStripProgressBar.Visible = false;
                                                                             ClearLayerInternals();
                                                                         }));}
                                               , CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted,
                                               TaskScheduler.Default);

                   // Runs when the token is cancelled before or during the task, because the token
                   // is passed to the Task constructor. It sets _eventCancel, as the other two
                   // continuations also do. ClearViewData waits on that event with no timeout.
                   restoreDBTask.ContinueWith(task =>
                                              {
                                                  // A cancelled task only releases waiters.
                                                  // ClearViewData and RestoreViewData update the label
                                                  // themselves after their wait returns.
                                                  _cancellationTokenSource = null;
                                                  _eventCancel.Set(); 
                                              }
                                                , CancellationToken.None, TaskContinuationOptions.OnlyOnCanceled,TaskScheduler.Default);

                    // Label and progress bar are reset before Start, and all three continuations
                    // are registered before it, so none of them can miss the task's end.
                    labelMapInit.Text = "Map initializing...";
                    labelMapInit.Show();
                    toolStripProgressBar.Value = 0;
                    toolStripProgressBar.Visible = true;

                    restoreDBTask.Start();
            
        }


        #endregion

        
        #region overrides
        /// <summary>
        /// Gets SmartPart information.
        /// </summary>
        /// <param name="smartPartInfoType">Type of the smart part information.</param>
        /// <returns>Returns SmartPart information.</returns>
        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            // Delegates to the presenter, so this needs the presenter to be injected first.
            return _presenter.GetSmartPartInfo(smartPartInfoType);
        }

        /// <summary>
        /// Gets the scale.
        /// </summary>
        /// <returns></returns>
        public double GetScale()
        {
            // Returns the scale of the zoom level that the zoom level set picks for the current
            // extent and map width, not the live value kept in _currentScale.
            double currentScale = _winformsMap.ZoomLevelSet.GetZoomLevel(_winformsMap.CurrentExtent, _winformsMap.Width, _winformsMap.MapUnit).Scale;

            return currentScale;
        }

        public int GetZoomLevel()
        {
            // Depends on InitializeMap naming the levels "1", "2" and so on. For the third level
            // the name "3" gives 3. A name that is not a number makes Convert.ToInt32 throw
            // FormatException.
            var level = _winformsMap.ZoomLevelSet.GetZoomLevel(_winformsMap.CurrentExtent, _winformsMap.Width, _winformsMap.MapUnit).Name;

            return Convert.ToInt32(level);
        }

        /// <summary>
        /// On Load
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // InitializeMap uses _presenter unguarded, so the presenter must already be set. The
            // null check below guards only OnViewReady.
            if (_mapInitialized == false)
            {
                InitializeMap();
                _mapInitialized = true;

                // Hides the "Map initializing..." label that the designer shows in front of the
                // map.
                labelMapInit.Hide();

                if (_presenter != null)
                {
                    _presenter.OnViewReady();
                }
            }

            base.OnLoad(e);
        }

        #endregion

        #region internals

        /// <summary>
        /// Initializes the map.
        /// </summary>
        private void InitializeMap()
        {
            toolStripProgressBar.Visible = false;

            // Meter units, snapping, preserved scale on resize and a minimum scale of 1 replace
            // the values set in the designer.
            _winformsMap.MapUnit = GeographyUnit.Meter;

            // A static property, so this value applies to every interactive overlay, not just this
            // map.
            InteractiveOverlay.InteractiveClickInterval = 200;

            _winformsMap.ZoomLevelSnapping = ZoomLevelSnappingMode.Snap;
            _winformsMap.MapResizeMode = MapResizeMode.PreserveScale;
            _winformsMap.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            _winformsMap.MinimumScale = 1;


            //this is to keep extent and scale as before
            _winformsMap.ExtentOverlay = new WelrilioExtentInteractiveOverlay()
                                         {
                                             MapMaximumScale = _winformsMap.MaximumScale,
                                             MapMinimumScale = _winformsMap.MinimumScale,
                                             DoubleLeftClickMode = MapDoubleLeftClickMode.Disabled,
                                             DoubleRightClickMode = MapDoubleRightClickMode.Disabled,
                                             LeftClickDragMode = MapLeftClickDragMode.Disabled,
                                             RightClickDragMode = MapRightClickDragMode.Disabled,
                                         };

            // Drawing snaps to nearby layer features within a tolerance measured in screen units,
            // and marks snap points with pale goldenrod circles.
            _winformsMap.TrackOverlay = new SnapToLayerTrackInteractiveOverlay()
                                        {
                                            MapHook = _winformsMap,
                                            TrackSnappingLayerPointStyle = new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(GeoColor.StandardColors.PaleGoldenrod), new GeoPen(GeoColor.StandardColors.Black), 8.0f),
                                            ToleranceType = ToleranceCoordinates.Screen,
                                            SnappingEnabled = true,
                                        };

            // Editing allows vertex work and moving but not resizing or rotating. Snapping and
            // marker style match the track overlay.
            _winformsMap.EditOverlay = new SnapToLayerEditInteractiveOverlay()
                                       {
                                           MapHook = _winformsMap,
                                           ExistingControlPointStyle = new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(GeoColor.StandardColors.PaleGoldenrod), new GeoPen(GeoColor.StandardColors.Black), 8.0f),
                                           CanResize = false,
                                           CanRotate = false,
                                           ToleranceType = ToleranceCoordinates.Screen,
                                           SnappingEnabled = true,
                                       };
            // Gives edited point shapes the same circle marker as the control points.
            _winformsMap.EditOverlay.EditShapesLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(GeoColor.StandardColors.PaleGoldenrod), new GeoPen(GeoColor.StandardColors.Black), 8.0f);

            // Level20 makes the styles of ZoomLevel01 apply at every zoom level from 1 to 20. The
            // same is done for the highlight and scenario-difference layers below.
            _selectionLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            _selectionOverlay.Layers.Add("SelectionLayer", _selectionLayer);

            // Highlight style: cyan circles of size 15, cyan lines of width 3 with a width-6
            // outline, and transparent areas with a red border of width 2.
            _highlightLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = PointStyles.CreateSimpleCircleStyle(GeoColor.FromArgb(250, GeoColor.StandardColors.Cyan), 15, GeoColor.FromArgb(0, GeoColor.StandardColors.Cyan));
            _highlightLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = LineStyles.CreateSimpleLineStyle(GeoColor.FromArgb(250, GeoColor.StandardColors.Cyan), 3, GeoColor.FromArgb(250, GeoColor.StandardColors.Cyan), 6, true);
            _highlightLayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = AreaStyles.CreateSimpleAreaStyle(GeoColor.SimpleColors.Transparent, GeoColor.SimpleColors.Red, 2);

            _highlightLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            _highlightOverlay.Layers.Add("HighLightLayer", _highlightLayer);

            // One style set per difference kind: green for updated, red for deleted, yellow for
            // added, each in point, line and area form.
            var pointStyleUpdated = PointStyles.CreateSimplePointStyle(PointSymbolType.Circle, GeoColor.SimpleColors.DarkGreen, GeoColor.SimpleColors.Green, 2f, 10f);
            var pointStyleDel = PointStyles.CreateSimplePointStyle(PointSymbolType.Circle, GeoColor.SimpleColors.Red, GeoColor.SimpleColors.DarkRed, 2f, 10f);
            var pointStyleAdd = PointStyles.CreateSimplePointStyle(PointSymbolType.Circle, GeoColor.SimpleColors.Yellow, GeoColor.SimpleColors.DarkYellow, 2f, 10f);
            var lineStyleUpdated = LineStyles.CreateSimpleLineStyle(GeoColor.SimpleColors.DarkGreen, 6f, GeoColor.SimpleColors.Green, 9f, false);
            var lineStyleDel = LineStyles.CreateSimpleLineStyle(GeoColor.SimpleColors.Red, 6f, GeoColor.SimpleColors.DarkRed, 9f, false);
            var lineStyleAdd = LineStyles.CreateSimpleLineStyle(GeoColor.SimpleColors.Yellow, 6f, GeoColor.SimpleColors.DarkYellow, 9f, false);
            var areaStyleUpdated = AreaStyles.CreateSimpleAreaStyle(GeoColor.FromArgb(130, GeoColor.SimpleColors.DarkGreen), GeoColor.SimpleColors.Green);
            var areaStyleDel = AreaStyles.CreateSimpleAreaStyle(GeoColor.FromArgb(130, GeoColor.SimpleColors.Red), GeoColor.SimpleColors.DarkRed);
            var areaStyleAdd = AreaStyles.CreateSimpleAreaStyle(GeoColor.FromArgb(130, GeoColor.SimpleColors.Yellow), GeoColor.SimpleColors.DarkYellow);
            // Labels each feature with its SceDiff value, drawn 15 pixels above it.
            var font = new TextStyle("SceDiff", new GeoFont("Arial", 8), new GeoSolidBrush(GeoColor.SimpleColors.Black)) { YOffsetInPixel = 15 };
            var valueItems = new Collection<ValueItem>
                             {
                                 new ValueItem {Value = "Updated", DefaultPointStyle = pointStyleUpdated, DefaultLineStyle = lineStyleUpdated, DefaultAreaStyle = areaStyleUpdated},
                                 new ValueItem {Value = "Deleted", DefaultPointStyle = pointStyleDel, DefaultLineStyle = lineStyleDel, DefaultAreaStyle = areaStyleDel},
                                 new ValueItem {Value = "Added", DefaultPointStyle = pointStyleAdd, DefaultLineStyle = lineStyleAdd, DefaultAreaStyle = areaStyleAdd}
                             };
            // Styles are chosen by the SceDiff column value. A feature whose value is none of the
            // three gets no symbol from this style.
            var valueStyle = new ValueStyle("SceDiff", valueItems);
            _sceDiffLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(valueStyle);
            _sceDiffLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(font);
            _sceDiffLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            // The layer must be open to add the SceDiff column; it is closed again right after.
            _sceDiffLayer.Open();
            _sceDiffLayer.Columns.Add(new FeatureSourceColumn("SceDiff"));
            _sceDiffLayer.Close();
            _sceDiffOverlay.Layers.Add("SceDiffLayer", _sceDiffLayer);

            // Zoom levels are renamed with 1-based numbers, index 0 becoming "1", which
            // GetZoomLevel converts back to integers.
            var zoomLevels = _winformsMap.ZoomLevelSet.GetZoomLevels();
            for (int i = 0; i < zoomLevels.Count; i++)
            {
                zoomLevels[i].Name = (i + 1).ToString(CultureInfo.InvariantCulture);
            }
            // Pickup mode gets the presenter, this view, the map and the bar manager, so it must
            // be created after the presenter is set.
            _mapPickupMode = new MapPickupMode(_presenter, this, _winformsMap, mapBarManager);

            // The map starts with only these three overlays. ResetOverlaysToMap later adds the
            // same ones again under the same keys.
            _winformsMap.Overlays.Add("SelectionOverlay", _selectionOverlay);
            _winformsMap.Overlays.Add("HighLightOverlay", _highlightOverlay);
            _winformsMap.Overlays.Add("SceDiffOverlay", _sceDiffOverlay);

            // Runs after the map and pickup mode are set up, and ends by initializing the tool
            // manager.
            InitializeMapToolbars();
        }

      

        /// <summary>
        /// Clears the model's layers, the validation layers and the three in-memory layers, then
        /// removes every overlay. Only ResetOverlaysToMap puts the overlays back.
        /// </summary>
        private void ClearLayerInternals()
        {
            MapUtility.ActiveModel.ClearLayerInternals();
            _presenter.MapViewValidation.ClearLayers();
            _selectionLayer.InternalFeatures.Clear();
            _highlightLayer.InternalFeatures.Clear();
            _sceDiffLayer.InternalFeatures.Clear();
            _winformsMap.Overlays.Clear();
        }

        private void InitializeMapToolbars()
        {
            // Resource strings replace the captions and hints set in the designer for these items.
            barBtnPan.Caption = Resources.MapPanCaption;
            barBtnPan.Hint = Resources.MapPanHint;

            barBtnFullExtent.Caption = Resources.MapFullExtentCaption;
            barBtnFullExtent.Hint = Resources.MapFullExtentHint;

            barBtnToNext.Caption = Resources.MapGotoNextCaption;
            barBtnToNext.Hint = Resources.MapGotoNextHint;

            barBtnToPrevious.Caption = Resources.MapGotoPrevCaption;
            barBtnToPrevious.Hint = Resources.MapGotoPrevHint;

            barBtnZoomIn.Caption = Resources.MapZoomInCaption;
            barBtnZoomIn.Hint = Resources.MapZoomInHint;

            barBtnZoomToSelection.Caption = Resources.ZoomToSelectionCaption;
            barBtnZoomToSelection.Hint = Resources.ZoomToSelectionHint;

            barBtnPanToSelection.Caption = Resources.PanToSelectionCaption;
            barBtnPanToSelection.Hint = Resources.PanToSelectionHint;

            barBtnSelectionManager.Caption = Resources.SelectLayersCaption;
            barBtnSelectionManager.Hint = Resources.SelectLayersHint;

            barBtnSelectByRect.Hint = Resources.SelectbyRectangleHint;
            barBtnSelectByRect.Caption = Resources.SelectbyRectangleCaption;

            barBtnSelectByPolygon.Caption = Resources.SelectbyPolygonCaption;
            barBtnSelectByPolygon.Hint = Resources.SelectbyPolygonHint;

            // Builds a popup of 100 by 200 that holds an ID selection grid filling it, and
            // attaches it to the lookup editor. The popup's close button is then hidden.
            var popupControl = new DevExpress.XtraEditors.PopupContainerControl() { Size = new Size() { Width = 100, Height = 200 } };
            var idGrid = new IDSelectionGrid { Dock = DockStyle.Fill };
            popupControl.Controls.Add(idGrid);
            (barEditItemLookup.Edit as RepositoryItemPopupContainerEdit).PopupControl = popupControl;

            (barEditItemLookup.Edit as RepositoryItemPopupContainerEdit).ShowPopupCloseButton = false;

            // Called last, after captions and the lookup popup are in place.
            _presenter.MapToolManager.Initialize();
        }

        /// <summary>
        /// Each bar item is added to a named UI extension site and registered under one or more
        /// tool types. Items under two types, such as barBtnEdit for Edit and EditWD, serve both
        /// tools. Both the sites and the tool lists are looked up by key, so each must already
        /// exist.
        /// </summary>
        public void AddMapToolBarItems()
        {
            // navigation
            _presenter.WorkItem.UIExtensionSites["MapNavigateGroup"].Add(barBtnPan);
            _presenter.MapToolManager.ToolUIItems[MapToolType.Pan].Add(barBtnPan);

            _presenter.WorkItem.UIExtensionSites["MapNavigateGroup"].Add(barBtnZoomIn);
            _presenter.MapToolManager.ToolUIItems[MapToolType.TrackZoomIn].Add(barBtnZoomIn);

            _presenter.WorkItem.UIExtensionSites["MapNavigateGroup"].Add(barBtnZoomOut);
            _presenter.MapToolManager.ToolUIItems[MapToolType.ZoomOut].Add(barBtnZoomOut);

            _presenter.WorkItem.UIExtensionSites["MapNavigateGroup"].Add(barBtnToPrevious);
            _presenter.MapToolManager.ToolUIItems[MapToolType.PreviousView].Add(barBtnToPrevious);

            _presenter.WorkItem.UIExtensionSites["MapNavigateGroup"].Add(barBtnToNext);
            _presenter.MapToolManager.ToolUIItems[MapToolType.NextView].Add(barBtnToNext);

            _presenter.WorkItem.UIExtensionSites["MapNavigateGroup"].Add(barBtnFullExtent);
            _presenter.MapToolManager.ToolUIItems[MapToolType.FullExtent].Add(barBtnFullExtent);

            _presenter.WorkItem.UIExtensionSites["MapNavigateGroup"].Add(barBtnGoTo);
            _presenter.MapToolManager.ToolUIItems[MapToolType.GoTo].Add(barBtnGoTo);

            _presenter.WorkItem.UIExtensionSites["MapNavigateGroup"].Add(barBtnIdentify);
            _presenter.MapToolManager.ToolUIItems[MapToolType.Identify].Add(barBtnIdentify);

            // validation
            _presenter.WorkItem.UIExtensionSites["MapValidationGroup"].Add(barBtnRepair);
            _presenter.MapToolManager.ToolUIItems[MapToolType.PickupInvalidItem].Add(barBtnRepair);

            // tracing
            _presenter.WorkItem.UIExtensionSites["MapNetworkTracingGroup"].Add(barBtnSetFlag);
            _presenter.MapToolManager.ToolUIItems[MapToolType.CreateFlagPath].Add(barBtnSetFlag);

            // selection
            _presenter.WorkItem.UIExtensionSites["MapSelectionGroup"].Add(barBtnSelectionManager);
            _presenter.MapToolManager.ToolUIItems[MapToolType.DbTargetSelectionLayer].Add(barBtnSelectionManager);


            _presenter.WorkItem.UIExtensionSites["MapSelectionGroup"].Add(barBtnSelectByClick);
            _presenter.MapToolManager.ToolUIItems[MapToolType.SelectorPoint].Add(barBtnSelectByClick);

            _presenter.WorkItem.UIExtensionSites["MapSelectionGroup"].Add(barBtnSelectByRect);
            _presenter.MapToolManager.ToolUIItems[MapToolType.SelectorRectangle].Add(barBtnSelectByRect);

            _presenter.WorkItem.UIExtensionSites["MapSelectionGroup"].Add(barBtnSelectByPolygon);
            _presenter.MapToolManager.ToolUIItems[MapToolType.SelectorPolygon].Add(barBtnSelectByPolygon);

            _presenter.WorkItem.UIExtensionSites["MapSelectionGroup"].Add(barBtnClearSelection);
            _presenter.MapToolManager.ToolUIItems[MapToolType.ClearSelection].Add(barBtnClearSelection);

            _presenter.WorkItem.UIExtensionSites["ZoomPanSelectionGroup"].Add(barBtnZoomToSelection);
            _presenter.MapToolManager.ToolUIItems[MapToolType.ZoomToSelection].Add(barBtnZoomToSelection);

            _presenter.WorkItem.UIExtensionSites["ZoomPanSelectionGroup"].Add(barBtnPanToSelection);
            _presenter.MapToolManager.ToolUIItems[MapToolType.PanToSelection].Add(barBtnPanToSelection);

            _presenter.WorkItem.UIExtensionSites["AdvancedSelectionGroup"].Add(barBtnInvertSelection);
            _presenter.MapToolManager.ToolUIItems[MapToolType.SwitchSelection].Add(barBtnInvertSelection);

            _presenter.WorkItem.UIExtensionSites["SelectionEditGroup"].Add(barBtnMoveSelection);
            _presenter.MapToolManager.ToolUIItems[MapToolType.MoveSelection].Add(barBtnMoveSelection);
            _presenter.MapToolManager.ToolUIItems[MapToolType.MoveSelectionWD].Add(barBtnMoveSelection);

            _presenter.WorkItem.UIExtensionSites["SelectionEditGroup"].Add(barBtnDeleteSelection);
            _presenter.MapToolManager.ToolUIItems[MapToolType.DeleteSelection].Add(barBtnDeleteSelection);

            _presenter.WorkItem.UIExtensionSites["SelectionEditGroup"].Add(barBtnFlipSelectedLinks);
            _presenter.MapToolManager.ToolUIItems[MapToolType.FlipLinkSelection].Add(barBtnFlipSelectedLinks);

            _presenter.WorkItem.UIExtensionSites["SelectionEditGroup"].Add(barBtnUnionSelection);
            _presenter.MapToolManager.ToolUIItems[MapToolType.UnionSelection].Add(barBtnUnionSelection);

            _presenter.WorkItem.UIExtensionSites["SelectionEditGroup"].Add(barBtnConnectSelectedLoadPoints);
            _presenter.MapToolManager.ToolUIItems[MapToolType.ConnectLoadPointsSelection].Add(barBtnConnectSelectedLoadPoints);

            // layer editing
            _presenter.WorkItem.UIExtensionSites["EditToolsGroup"].Add(barEditLayersToEdit);
            _presenter.MapToolManager.ToolUIItems[MapToolType.DbTargetEditableLayer].Add(barEditLayersToEdit);

            _presenter.WorkItem.UIExtensionSites["EditToolsGroup"].Add(barBtnDrawing);
            _presenter.MapToolManager.ToolUIItems[MapToolType.Create].Add(barBtnDrawing);
            _presenter.MapToolManager.ToolUIItems[MapToolType.CreateWD].Add(barBtnDrawing);

            _presenter.WorkItem.UIExtensionSites["EditToolsGroup"].Add(barBtnDelete);
            _presenter.MapToolManager.ToolUIItems[MapToolType.Delete].Add(barBtnDelete);

            _presenter.WorkItem.UIExtensionSites["EditToolsGroup"].Add(barBtnEdit);
            _presenter.MapToolManager.ToolUIItems[MapToolType.Edit].Add(barBtnEdit);
            _presenter.MapToolManager.ToolUIItems[MapToolType.EditWD].Add(barBtnEdit);

            _presenter.WorkItem.UIExtensionSites["EditToolsGroup"].Add(barBtnSplit);
            _presenter.MapToolManager.ToolUIItems[MapToolType.Spliter].Add(barBtnSplit);
            _presenter.MapToolManager.ToolUIItems[MapToolType.SpliterWD].Add(barBtnSplit);

            _presenter.WorkItem.UIExtensionSites["EditToolsGroup"].Add(barBtnConnectLoadPoint);
            _presenter.MapToolManager.ToolUIItems[MapToolType.ConnectLoadPoint].Add(barBtnConnectLoadPoint);

            _presenter.WorkItem.UIExtensionSites["EditToolsGroup"].Add(barBtnConnectDemAlloc);
            _presenter.MapToolManager.ToolUIItems[MapToolType.ConnectDemAlloc].Add(barBtnConnectDemAlloc);

            _presenter.WorkItem.UIExtensionSites["EditToolsGroup"].Add(barBtnConnectStation);
            _presenter.MapToolManager.ToolUIItems[MapToolType.ConnectStation].Add(barBtnConnectStation);

            _presenter.WorkItem.UIExtensionSites["EditToolsGroup"].Add(barBtnAppendCatchment);
            _presenter.MapToolManager.ToolUIItems[MapToolType.AppendPolygon].Add(barBtnAppendCatchment);

            _presenter.WorkItem.UIExtensionSites["EditToolsGroup"].Add(barBtnChangeElemType);
            _presenter.MapToolManager.ToolUIItems[MapToolType.ChangeElementType].Add(barBtnChangeElemType);

            _presenter.WorkItem.UIExtensionSites["EditToolsGroup"].Add(barBtnOpenCloaseElement);
            _presenter.MapToolManager.ToolUIItems[MapToolType.OpenCloseElement].Add(barBtnOpenCloaseElement);

            //Lookup

            _presenter.MapToolManager.ToolUIItems[MapToolType.FeatureLayerToLookup].Add(barEditItemLookupDbLayer);
            // The two lookup items are registered with the tool manager only, not with a UI
            // extension site.
            _presenter.MapToolManager.ToolUIItems[MapToolType.FeatureLookup].Add(barEditItemLookup);
        }

        #endregion

        #region public methods
        /// <summary>
        /// Gets the selection layer extent.
        /// </summary>
        /// <returns></returns>
        public RectangleShape GetSelectionLayerExtent()
        {
            // Returns null for an empty layer. Otherwise the layer is opened, its bounding box
            // read, and closed again.
            if (_selectionLayer.InternalFeatures.Count > 0)
            {
                _selectionLayer.Open();
                var rectangle = _selectionLayer.GetBoundingBox();
                _selectionLayer.Close();
                
                return rectangle;
            }

            return null;
        }

        /// <summary>
        /// Sets the map's drawing quality
        /// </summary>
        /// <param name="highQuality">if set to <c>true</c> [high quality].</param>
        public void SetMapDrawingQuality(bool highQuality)
        {
            // High quality sets all three rendering modes to quality. Otherwise all three favour
            // speed.
            _winformsMap.DrawingQuality = highQuality ? DrawingQuality.HighQuality : DrawingQuality.HighSpeed;
            _winformsMap.SmoothingMode = highQuality ? System.Drawing.Drawing2D.SmoothingMode.HighQuality : System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            _winformsMap.CompositingQuality = highQuality ? System.Drawing.Drawing2D.CompositingQuality.HighQuality : System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
            // For every table mapped to a layer, the label grid size becomes 10 in high quality
            // and 100 otherwise. Layers without a text style are skipped.
            foreach (var tableName in MapUtility.ActiveModel.MapLayerNameToDbTableName.Values)
            {
                SqlFeatureLayerEx layer = MapUtility.ActiveModel.GetDbTargetLayer(tableName);
                if (layer.TextStyle != null)
                    layer.TextStyle.GridSize = highQuality ? 10 : 100;
            }
        }
        #endregion

        private void _winformsMap_CurrentExtentChanged(object sender, CurrentExtentChangedWinformsMapEventArgs e)
        {
            // The designer wires this handler, so it can fire before any data source exists; it
            // does nothing until then.
            if (_presenter.DataSource == null) return;//initial status

            _stopWatch.Restart();

            // The display strategy of the database layers is re-evaluated for each new extent, and
            // the time taken is logged with the overlay count.
            MapUtility.ActiveModel.EvaluateDbLayerDisplayStrategy(e.CurrentExtent);

            _stopWatch.Stop();
            _presenter.LogService.AddToView(
                string.Format("CurrentExtentChanged time: {0:#.##}, MapOverlays: {1}",
                              _stopWatch.ElapsedMilliseconds,
                              _winformsMap.Overlays.Count), TraceEventType.Verbose);
        }

        /// <summary>
        /// Resets the overlays.
        /// </summary>
        internal void ResetOverlaysToMap(RectangleShape currentExtent)
        {
            // Overlays draw in insertion order, so the background comes first, then model,
            // validation and grid overlays, and the view's own three overlays last, on top.
            _winformsMap.Overlays.Clear();
            _presenter.BackgroundMapManager.AddBackgroundOverlayToMap();

            MapUtility.ActiveModel.ResetOverlaysToMap();

            _presenter.MapViewValidation.AddOverlayToMap();

            _presenter.BackgroundMapManager.AddGeoGridOverlayToMap();
            _winformsMap.Overlays.Add("SelectionOverlay", _selectionOverlay);
            _winformsMap.Overlays.Add("HighLightOverlay", _highlightOverlay);
            _winformsMap.Overlays.Add("SceDiffOverlay", _sceDiffOverlay);
        }

        private void _winformsMap_MouseMove(object sender, MouseEventArgs e)
        {
            // Converts the mouse position in pixels to world coordinates for the current extent
            // and control size.
            var worldCoordinate = ExtentHelper.ToWorldCoordinate(_winformsMap.CurrentExtent, e.X, e.Y, _winformsMap.Width, _winformsMap.Height);
            // The text keeps the "Map scale:" marker, because the scale handler splits on it to
            // replace only the scale part.
            toolStripLocation.Text = string.Format(
                "X:{0:F3}, Y:{1:F3} [{2}]    Map scale: {3}", worldCoordinate.X, worldCoordinate.Y, _winformsMap.MapUnit, _currentScale);
        }

        /// <summary>
        /// Notifies that the selection is changed outside the map.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="muids"></param>
        /// <param name="refresh"></param>
        public void SelectionChangedOutside(string table, List<string> muids, bool refresh = true)
        {
            // Set selection
            if (muids == null || muids.Count == 0)
            {
                // A null or empty list removes the table's selection entry. Otherwise the set is
                // replaced, and duplicate muids collapse into one.
                if(MapToolSelectorBase.SelectionMuids.ContainsKey(table))
                    MapToolSelectorBase.SelectionMuids.Remove(table);
            }
            else
            {
                MapToolSelectorBase.SelectionMuids[table] = new HashSet<string>(muids);
            }
            // Redraw selection grid
            if (!refresh) return;

            // The selection dictionary has already been updated on the calling thread; only
            // flushing it to the layer and notifying the map tools are posted to the UI thread.
            if (InvokeRequired)
            {
                Action deleg = () =>
                                   {
                                       MapToolSelectorBase.FlushSelectionToLayer(true);
                                       MapToolSelectorBase.SelectionChangedOutsideMap(this);
                                   };
                BeginInvoke(deleg);
                return;
            }
            MapToolSelectorBase.FlushSelectionToLayer(true);

            MapToolSelectorBase.SelectionChangedOutsideMap(this);
        }

        /// <summary>
        /// Enables the pickup mode.
        /// </summary>
        /// <param name="dataTables">The data tables.</param>
        public void EnablePickupMode(IMUTable[] dataTables)
        {
            // The current tool is turned off first so that it does not handle clicks meant for
            // picking up.
            MapToolBase.DisableCurrentTool();
            _mapPickupMode.DataTables = dataTables;
            _mapPickupMode.EnableMode();
        }

        /// <summary>
        /// Disables the pick up mode.
        /// </summary>
        /// <returns></returns>
        public IMUTable DisablePickupMode()
        {
            // Returns the table chosen during pickup, as read from pickup mode after it has been
            // turned off.
            _mapPickupMode.DisableMode();
            return _mapPickupMode.DataTable;
        }

        /// <summary>
        /// Shows the data table validation.
        /// </summary>
        public void ShowDataTableValidation()
        {
            // With validation hidden, nothing is drawn. Otherwise the items are shown and the
            // validation overlay is refreshed.
            if (_menuItemShowValidation.Checked)
            {
                _presenter.MapViewValidation.ShowDataTableValidation();
                _presenter.MapViewValidation.RefreshValidationOverlay();
            }
        }

        /// <summary>
        /// Activates Map view.
        /// </summary>
        public void MapViewActivated()
        {
            // Published with global scope, so subscribers outside this work item also hear of the
            // activation.
            _presenter.WorkItem.EventTopics["MapViewActivated"].Fire(this, new EventArgs(), null, PublicationScope.Global);
        }

        /// <summary>
        /// Updates the data table validation.
        /// </summary>
        /// <param name="updateTables">The update tables.</param>
        public void UpdateDataTableValidation(List<TableValidationInfo> updateTables)
        {
            // Skipped while validation items are hidden, so the changed tables are not kept for
            // later.
            if (_menuItemShowValidation.Checked)
            {
                _presenter.MapViewValidation.UpdateDataTableValidation(updateTables);
            }
        }

        #region Context menu

        /// <summary>
        /// Handles the Click event of the ReCreateOverview control.
        /// Recreates overview image.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void RecreateOverview_Click(object sender, EventArgs e)
        {
            MapUtility.ActiveModel.AsyncInitializeOverViewLayer(_winformsMap);
        }

        /// <summary>
        /// Handles the Click event of the RunValidation_Click control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void RunValidation_Click(object sender, EventArgs e)
        {
            _presenter.AsyncValidateDataTables(showWait: MapUtility.ActiveModel.NetLinkTotalCount > 10000);
        }

        /// <summary>
        /// Handles the Click event of the ShowValidationItems control.
        /// Shows the validation items on map.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ShowValidationItems_Click(object sender, EventArgs e)
        {
            // The state is read before it is flipped. A checked item clears and refreshes the
            // validation overlay, while an unchecked one shows all validations.
            var item = sender as ToolStripMenuItem;
            if (item == null) return;

            if (item.Checked)
            {
                _presenter.MapViewValidation.ClearLayers();
                _presenter.MapViewValidation.RefreshValidationOverlay();
            }
            else
                _presenter.MapViewValidation.ShowAllValidations();

            item.Checked = !item.Checked;

            // The pickup-invalid-item tool updates its controls, since they depend on whether
            // validation is shown.
            _presenter.MapToolManager.GetMapTool(MapToolType.PickupInvalidItem).UpdateControlsStatus();
        }

        /// <summary>
        /// Enables the default context menu.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <returns></returns>
        public bool EnableDefaultContextMenu(bool enable)
        {
            // Reads this control's own ContextMenuStrip, which SetToolContextMenu and
            // ClearViewData set, while the assignment below goes to the map's menu.
            var wasEnabled = ContextMenuStrip != null;

            _winformsMap.ContextMenuStrip = enable ? _contextMenuStrip : null;

            return wasEnabled;
        }

        /// <summary>
        /// Sets the tool context menu.
        /// </summary>
        /// <param name="toolMenuStrip">The tool menu strip.</param>
        public void SetToolContextMenu(ContextMenuStrip toolMenuStrip)
        {
            // Sets the menu on this UserControl itself, not on the map.
            ContextMenuStrip = toolMenuStrip;
        }

        #endregion

        private void _winformsMap_CurrentScaleChanged(object sender, CurrentScaleChangedWinformsMapEventArgs e)
        {
            // The cast drops the fraction, so a scale of 1126.46 is shown as 1126.
            _currentScale = (int)e.CurrentScale;

            // Everything before the marker is kept and the scale after it is replaced. If the text
            // has no marker yet, the whole text is kept and the marker and scale are added after
            // it.
            var splits = toolStripLocation.Text.Split(new string[] { "Map scale:" }, StringSplitOptions.None);

            toolStripLocation.Text = string.Format("{0}Map scale: {1}", splits[0], _currentScale);
        }

        #region Map Toolbar UI
        /// <summary>
        /// Gets or sets the presenter.
        /// </summary>
        /// <value>
        /// The presenter.
        /// </value>
        [CreateNew]
        public MapViewPresenter Presenter
        {
            // Injected through CreateNew. The view sets itself as the presenter's view, and this
            // must happen before OnLoad, which uses the presenter.
            set
            {
                _presenter = value;
                _presenter.View = this;
            }
        }
        #endregion
    }
}
