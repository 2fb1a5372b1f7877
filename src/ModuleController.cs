/*
 * Plugs the map module into the shell and forwards database and selection events to the map view.
 * Run registers three services on the root work item, adds ribbon groups and a show-map button,
 * then creates the view under the id "MapView". The two database handlers look that view up by id
 * each time. They return when the view is the sender or lacks the needed interface, and otherwise
 * forward only data for tables the view reports as map tables. Table changes are grouped into runs
 * of equal action before they reach the view.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.MapView.Interface.Interfaces;
using LANNOLOR.Welrilio.MapView.Interface.Services;
using LANNOLOR.Welrilio.MapView.Services;
using LANNOLOR.Welrilio.MapView.Views;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;

#endregion

namespace LANNOLOR.Welrilio.MapView
{
    /// <summary>
    /// Registers the map services, menus and views and keeps the map in sync with the database.
    /// </summary>
    public class ModuleController : WorkItemController
    {
        #region Private readonly fields

        private readonly object _locker = new object();

        #endregion Private readonly fields

        #region Public methods

        /// <summary>
        /// Run the controller.
        /// </summary>
        public override void Run()
        {
            AddServices();
            ExtendMenu();
            ExtendToolStrip();
            AddViews();
        }

        /// <summary>
        /// Show the main map.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("topic://MapViewModule/MapViewActive", ThreadOption.UserInterface)]
        [CommandHandler("MenuViewShowMainMap")]
        public void OnShowMap(object sender, EventArgs e)
        {
            // The lookup finds nothing until AddViews has run, and then the request is ignored.
            // Both the event topic and the ribbon command land here.
            var mapView = WorkItem.SmartParts["MapView"];
            if (mapView != null)
                WorkItem.Workspaces["ShellMdiContentWorkspace"].Show(mapView);
        }

        /// <summary>
        /// Pass database table changes on to the map.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("DbTableSynchronizing", ThreadOption.UserInterface)]
        public void OnDbTableSynchronizing(object sender, DbCmdEventArgs e)
        {
            var mapView = WorkItem.SmartParts["MapView"];
            // Changes the map view raised itself are not sent back to it.
            if (mapView == sender)
                return;

            var dbMapView = mapView as IDbMapView;
            if (dbMapView == null)
                return;

            // Clearing here and RefreshMapSync at the end bracket all per-table notifications of
            // one event.
            dbMapView.ClearDbSync();

            foreach (var tableActions in e.TableActionMuids)
            {
                var tableName = tableActions.Key;
                if (!dbMapView.IsMapTable(tableName))
                    continue;

                var results = tableActions.Value;
                // The first result's action seeds the current run. A table with no results keeps
                // None and sends nothing.
                var action = DbAction.None;
                if (results.Count > 0)
                    action = results[0].Action;

                // Consecutive results with equal action are batched: Insert a, Insert b, Delete c,
                // Refresh d, Delete e yields Insert [a, b] then Delete [c, e], since Refresh
                // entries are skipped without breaking a run.
                var muids = new List<string>();
                foreach (var result in results)
                {
                    if (result.Action == DbAction.Refresh)
                        continue;

                    if (action == result.Action)
                    {
                        muids.Add(result.Muid);
                        continue;
                    }

                    // An action change flushes the batch so far and starts a new one with this
                    // muid.
                    NotifyTableAction(dbMapView, tableName, action, muids);
                    muids.Clear();
                    action = result.Action;
                    muids.Add(result.Muid);
                }

                // Flushes the last run, which is empty when a table has only Refresh results or
                // none.
                if (muids.Count > 0)
                    NotifyTableAction(dbMapView, tableName, action, muids);
            }

            dbMapView.RefreshMapSync();
        }

        /// <summary>
        /// Pass selections made outside the map on to the map.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("DbViewOperationNotification", ThreadOption.UserInterface)]
        public void OnDbViewOpNotification(object sender, DbViewOpEventArgs e)
        {
            var mapView = WorkItem.SmartParts["MapView"];
            if (mapView == sender)
                return;

            var dbMapView = mapView as IDbMapView;
            if (dbMapView == null)
                return;

            // The view must also implement IDbViewOpListener to receive selections.
            var listener = mapView as IDbViewOpListener;
            if (listener == null)
                return;

            // Only selection changes (also those set through IMapViewAccessor, SkipLinkUI) are
            // passed on; every other operation is dropped.
            if (e.Operation != DbViewOperation.SelectionChanged && e.Operation != DbViewOperation.SkipLinkUI)
                return;

            foreach (var tableMuids in e.TableMuids)
            {
                if (dbMapView.IsMapTable(tableMuids.Key))
                    listener.SelectionChangedOutside(tableMuids.Key, tableMuids.Value, false);
            }

            // The selector tools are updated once, after every table has been passed on.
            MapToolSelectorBase.FlushSelectionToLayer(true);
            MapToolSelectorBase.SelectionChangedOutsideMap(this);
        }

        #endregion Public methods

        #region Private methods

        private void AddServices()
        {
            // Registered on the root work item under their interfaces, so any module resolving
            // IMapViewAccessor, IMapViewLayers or IMapBookmarkManager gets these instances.
            WorkItem.RootWorkItem.Services.AddNew<MapViewAccessor, IMapViewAccessor>();
            WorkItem.RootWorkItem.Services.AddNew<MapViewLayers, IMapViewLayers>();
            WorkItem.RootWorkItem.Services.AddNew<MapBookmarkManager, IMapBookmarkManager>();
        }

        private void ExtendMenu()
        {
            AddPageGroup("MapPage", "Navigate", "MapNavigateGroup");
            AddPageGroup("MapPage", "Adornments", "MapAdornmentGroup");
            AddPageGroup("MapPage", "Validation", "MapValidationGroup");
            AddPageGroup("MapPage", "Network tracing", "MapNetworkTracingGroup");
            AddPageGroup("SelectPage", "Map selection", "MapSelectionGroup");
            AddPageGroup("SelectPage", "Zoom and pan", "ZoomPanSelectionGroup");
            AddPageGroup("SelectPage", "Advanced selection", "AdvancedSelectionGroup");
            AddPageGroup("SelectPage", "Expand selection", "ExpandSelectionGroup");
            AddPageGroup("SelectPage", "Topological selection", "TopoSelectionGroup");
            AddPageGroup("EditPage", "Selection editing tools", "SelectionEditGroup");
            AddPageGroup("EditPage", "Layer editing tools", "EditToolsGroup");
            AddPageGroup("EditPage", "Snapping settings", "MapSnappingGroup");

            // Without the common view group the show-map button is not created at all. When the
            // group exists, the quick access toolbar and application menu sites are looked up
            // without a check.
            if (!WorkItem.UIExtensionSites.Contains("CommonViewGroup"))
                return;

            var quickAccessToolbar = WorkItem.UIExtensionSites["RibbonQuickAccessToolbar"];
            var applicationMenu = WorkItem.UIExtensionSites["RibbonApplicationMenu"];

            // The shortcut is the two-key chord Ctrl+W then Ctrl+M.
            var showMapItem = new BarButtonItem
            {
                Caption = Properties.Resources.ViewMainMapCaption,
                Hint = Properties.Resources.ViewMainMapHint,
                Glyph = Properties.Resources.WelrilioMap,
                LargeGlyph = Properties.Resources.WelrilioMap,
                ItemShortcut = new BarShortcut(Keys.W | Keys.Control, Keys.M | Keys.Control)
            };

            // Clicking the item fires the MenuViewShowMainMap command, which OnShowMap handles.
            WorkItem.Commands["MenuViewShowMainMap"].AddInvoker(showMapItem, "ItemClick");
            WorkItem.UIExtensionSites["CommonViewGroup"].Add(showMapItem);
            quickAccessToolbar.Add(showMapItem);
            applicationMenu.Add(showMapItem);
        }

        /// <summary>
        /// Creates a ribbon group and adds it under the page site. It also registers the group
        /// itself on the root work item as a new extension site named groupSiteName, where other
        /// code can add its items.
        /// </summary>
        private void AddPageGroup(string pageSiteName, string groupText, string groupSiteName)
        {
            var group = new RibbonPageGroup(groupText);
            WorkItem.UIExtensionSites[pageSiteName].Add(group);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite(groupSiteName, group);
        }

        private void ExtendToolStrip()
        {
        }

        private void AddViews()
        {
            // The id "MapView" is the one every handler in this class looks up.
            var mapView = WorkItem.SmartParts.AddNew<Views.MapView>("MapView");
            // Shown right away only when the shell provides the MDI workspace.
            if (WorkItem.Workspaces.Contains("ShellMdiContentWorkspace"))
                WorkItem.Workspaces["ShellMdiContentWorkspace"].Show(mapView);

            MapViewPresenter.RegisterSmartPartActivated(WorkItem);
        }

        private static void NotifyTableAction(IDbMapView dbMapView, string tableName, DbAction action, IEnumerable<string> muids)
        {
            // Duplicates are dropped and the array is a copy, so the caller can clear its list
            // right after this call returns.
            var distinctMuids = muids.Distinct().ToArray();
            // Insert and Delete go to DbTableChanged, and every other action goes to
            // DbTableUpdated.
            switch (action)
            {
                case DbAction.Insert:
                case DbAction.Delete:
                    dbMapView.DbTableChanged(tableName, action, distinctMuids);
                    break;
                default:
                    dbMapView.DbTableUpdated(tableName, action, distinctMuids);
                    break;
            }
        }

        #endregion Private methods
    }
}
