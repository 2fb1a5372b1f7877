/*
 * Keeps one map-wide selection that every selector tool shares. The selection is held as static
 * sets of selected ids, keyed by database table name or by non-database layer name, and is
 * mirrored into a single in-memory highlight layer. Tools change the sets through UpdateDbMuids
 * and UpdateNonDbFeatureIds according to the shared SelectionOption, while other callers use
 * ShowSelection, the Clear methods and RemoveFromSelectionByMuid. After a change,
 * FlushSelectionToLayer rebuilds the highlight features in overlay display order and refreshes
 * only the overlays involved, and NotifyingSelectionToOutside broadcasts the new selection.
 * Helpers also count node connections and build a node-to-link network from a table's from/to node
 * fields.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
    using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Forms;
    using CompositeUiEventTopicException = Microsoft.Practices.CompositeUI.EventBroker.EventTopicException;
    using UiEventFireScope = Microsoft.Practices.CompositeUI.EventBroker.PublicationScope;
    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;

    /// <summary>
    /// Abstract base for the selector tools. All selection state here is static, so every derived
    /// tool instance reads and writes the same sets, the same option and the same highlight layer.
    /// </summary>
    internal abstract class MapToolSelectorBase : MapToolCrossLayerBase
    {
        /// <summary>
        /// Both are found by name once, in AttachSelectionLayer. They stay null if the map has no
        /// LayerOverlay named SelectionOverlay holding an InMemoryFeatureLayer named
        /// SelectionLayer. In that case the Clear methods do nothing and FlushSelectionToLayer
        /// returns false.
        /// </summary>
        protected static InMemoryFeatureLayer SelectionLayer = null;
        protected static LayerOverlay SelectionOverlay = null;

        /// <summary>
        /// The selected muids
        /// Keys are table names
        /// </summary>
        public static Dictionary<string, HashSet<string>> SelectionMuids = new Dictionary<string, HashSet<string>>();

        // leave non db feature ids here, due to the fact feature can be deleted in non-editing layer.
        public static Dictionary<string, HashSet<string>> SelectionNonDbFeatureIds = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Selection changed event
        /// </summary>
        public static event EventHandler SelectionChanged;

        /// <summary>
        /// The right click menu items used by all crosslayer tools
        /// </summary>
        protected static ToolStripMenuItem ItemNewSelection = null;
        protected static ToolStripMenuItem ItemAppendSelection = null;
        protected static ToolStripMenuItem ItemRemoveSelection = null;
        protected static ToolStripMenuItem ItemPan = null;

        /// <summary>
        /// Read from the selection layer's first zoom level line style when the layer is attached.
        /// The MapSelectionColour setter only stores a new value here; nothing in this class
        /// restyles the layer with it.
        /// </summary>
        protected static GeoColor SelectionColour;

        /// <summary>
        /// Drives UpdateDbMuids and UpdateNonDbFeatureIds. ShowSelection takes a plain int mode
        /// instead, and there 2 intersects and 3 subtracts, so its numbers do not follow these
        /// names.
        /// </summary>
        public enum SelectionOptionEnum
        {
            NewSelection = 0,
            AppendSelection = 1,
            RemoveSelection = 2,
            SelectSelection = 3
        }

        /// <summary>
        /// Static, so the last value set by any tool or by the Ctrl handling applies to all
        /// selectors.
        /// </summary>
        public static SelectionOptionEnum SelectionOption { get; set; }

        /// <summary>
        /// Notify the selection changed outside map
        /// </summary>
        /// <param name="sender">the sender defined by client</param>
        public static void SelectionChangedOutsideMap(object sender)
        {
            // Raises only the static event. The DbViewOperationNotification topic is not fired, so
            // topic subscribers hear nothing from this call.
            if (SelectionChanged != null)
            {
                SelectionChanged.Invoke(sender, new EventArgs());
            }
        }

        /// <summary>
        ///  Attach select layer to overlay and find more about SelectionColour
        /// </summary>
        static MapToolSelectorBase()
        {
            // Runs once, before the first static member is touched. If the map has no selection
            // overlay at that moment, the fields stay null for the rest of the process, because
            // nothing here attaches again.
            AttachSelectionLayer();
        }

        internal static InMemoryFeatureLayer MapSelectionLayer
        {
            get { return SelectionLayer; }
        }

        internal static LayerOverlay MapSelectionOverlay
        {
            get { return SelectionOverlay; }
        }

        internal static GeoColor MapSelectionColour
        {
            get { return SelectionColour; }
            set { SelectionColour = value; }
        }

        protected override bool IsEnable()
        {
            // A selector is usable only when at least one table is mapped to a layer. It also
            // needs the base tool's own conditions to hold.
            return TableToLayerDict.Count > 0 && base.IsEnable();
        }

        protected override bool OnActivated()
        {
            // Adds nothing to the base behaviour: it returns the base result unchanged.
            if (!base.OnActivated())
            {
                return false;
            }
            return true;
        }

        private static SelectionOptionEnum _optionBeforeCtrl;

        /// <summary>
        /// Holding Ctrl switches every selector to append, and releasing it switches back to the
        /// option chosen before. The option is static, so it is shared by all tools.
        /// </summary>
        protected override void MapHook_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                _optionBeforeCtrl = SelectionOption;
                SelectionOption = SelectionOptionEnum.AppendSelection;
            }
            base.MapHook_KeyDown(sender, e);
        }

        protected override void MapHook_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                SelectionOption = _optionBeforeCtrl;
            }
            base.MapHook_KeyUp(sender, e);
        }

        internal static void MapRefreshSelection()
        {
            // Refreshes only the overlays that can show a change in selection, not the whole map.
            // These are the selection overlay itself and the overlay of each mapped table whose
            // layer has ExcludeSelectionDrawing set.
            List<Overlay> refreshedOverlays = new List<Overlay>();
            foreach (string s in LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.MapLayerNameToDbTableName.Values)
            {
                SqlFeatureLayerEx sfl = LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.GetDbTargetLayer(s);
                // Such layers appear to take part in how a selection looks, so their own overlay
                // is redrawn together with the highlight.
                if (sfl.ExcludeSelectionDrawing)
                {
                    refreshedOverlays.Add(LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.GetDbTableOverlay(s));
                }
            }
            // Always added last, even when no table overlay qualified, so the highlight is redrawn
            // on every call.
            refreshedOverlays.Add(SelectionOverlay);
            MapCtrl.Refresh(refreshedOverlays);
        }

        /// <summary>
        /// Clear all selection records including the cross layer selection on map
        /// </summary>
        public static void ClearAllSelection()
        {
            // Builds the notification list before the sets are cleared, with one empty list per
            // table and per non-database layer. This tells subscribers that each of those now has
            // nothing selected.
            if (SelectionLayer != null)
            {
                Dictionary<string, List<string>> param = new Dictionary<string, List<string>>();
                foreach (var item in SelectionMuids)
                {
                    param.Add(item.Key, new List<string>());
                }
                foreach (var item in SelectionNonDbFeatureIds)
                {
                    param.Add(item.Key, new List<string>());
                }

                // Clearing the sets and the layer before refreshing and notifying means handlers
                // that read the static sets already see an empty selection.
                SelectionNonDbFeatureIds.Clear();
                SelectionMuids.Clear();
                SelectionLayer.InternalFeatures.Clear();
                MapRefreshSelection();
                NotifyingSelectionToOutside(param);
            }
        }

        /// <summary>
        /// Unlike ClearAllSelection, this keeps SelectionMuids. Only the non-database ids and the
        /// drawn features are cleared. Subscribers are still sent an empty list for every table
        /// that has database selections.
        /// </summary>
        public static void ClearSelectionLayer()
        {
            if (SelectionLayer != null)
            {
                Dictionary<string, List<string>> param = new Dictionary<string, List<string>>();
                foreach (var item in SelectionMuids)
                {
                    param.Add(item.Key, new List<string>());
                }
                SelectionNonDbFeatureIds.Clear();
                SelectionLayer.InternalFeatures.Clear();
                MapRefreshSelection();
                NotifyingSelectionToOutside(param);
            }
        }


        /// <summary>
        /// For each key already in nodeDictionary, adds one for every row of the table whose
        /// from-node or to-node field equals that key. Nodes that are not already keys are ignored.
        /// Example: N1 starts at 0; link L1 runs from N1 to N2, and link L2 runs from N3 to N1; N1
        /// ends at 2.
        /// </summary>
        internal static void AddNodeConnections(Dictionary<string, int> nodeDictionary, string tableName, string fromNodeField, string toNodeField)
        {
            SqlFeatureLayerEx sfl = GetDbTargetLayer(tableName);
            List<string> fields = new List<string>();
            fields.Add(fromNodeField);
            fields.Add(toNodeField);
            // Each value list holds the requested fields in the order given, so index 0 is the
            // from-node and index 1 is the to-node. Non-null values are cast to string, so the
            // node fields must hold strings.
            Dictionary<string, List<object>> input = sfl.MuTable.GetMuidAndFieldsWhereOrder(fields);
            foreach (var item in input)
            {
                // A link that starts and ends at the same node counts twice for that node.
                if (item.Value[0] != null && nodeDictionary.ContainsKey((string)item.Value[0]))
                {
                    nodeDictionary[(string)item.Value[0]] = nodeDictionary[(string)item.Value[0]] + 1;
                }
                if (item.Value[1] != null && nodeDictionary.ContainsKey((string)item.Value[1]))
                {
                    nodeDictionary[(string)item.Value[1]] = nodeDictionary[(string)item.Value[1]] + 1;
                }
            }
        }

        /// <summary>
        /// Builds an undirected link graph from the table's _FromNodeID and _ToNodeID fields. links
        /// maps each link key to its [from, to] pair, linksToCheck collects the keys, and network
        /// maps each node id to the keys of the links touching it.
        /// </summary>
        internal static void AddNetworkLinks(Dictionary<string, List<string>> network, Dictionary<string, List<object>> links, HashSet<string> linksToCheck, string tableName)
        {
            SqlFeatureLayerEx sfl = GetDbTargetLayer(tableName);
            string fromNodeField = "_FromNodeID";
            string toNodeField = "_ToNodeID";
            List<string> fieldList = new List<string>();
            fieldList.Add(fromNodeField);
            fieldList.Add(toNodeField);
            Dictionary<string, List<object>> input = sfl.MuTable.GetMuidAndFieldsWhereOrder(fieldList);
            foreach (var item in input)
            {
                // Links with a missing end are left out of all three collections.
                if (item.Value[0] != null && item.Value[1] != null)
                {
                    // The key is the table name followed directly by the muid, for example
                    // msm_Link and L7 give msm_LinkL7. links.Add throws on a repeated key, so a
                    // table must be added only once to the same links dictionary.
                    links.Add(tableName + item.Key, item.Value);
                    linksToCheck.Add(tableName + item.Key);
                    foreach (object o in item.Value)
                    {
                        // Node ids are taken with ToString, so the network keys are text. Each
                        // link key is listed at most once per node.
                        if (!network.ContainsKey(o.ToString()))
                        {
                            List<string> list = new List<string>();
                            list.Add(tableName + item.Key);
                            network.Add(o.ToString(), list);
                        }
                        else
                        {
                            if (!network[o.ToString()].Contains(tableName + item.Key))
                            {
                                network[o.ToString()].Add(tableName + item.Key);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets one table's database selection from outside the map tools, then redraws the
        /// highlight and notifies. selectionMode 0 replaces the set, 1 adds to it, 2 keeps only the
        /// ids in both, and 3 removes the given ids. Any other value leaves the sets unchanged but
        /// still flushes and notifies.
        /// </summary>
        public static void ShowSelection(string tableName, List<string> muids, int selectionMode = 0)
        {
            switch (selectionMode)
            {
                case 0:
                    // An empty list clears the table by removing its entry, so it no longer takes
                    // part in drawing.
                    if (muids.Count == 0)
                    {
                        if (SelectionMuids.ContainsKey(tableName))
                        {
                            SelectionMuids.Remove(tableName);
                        }
                    }
                    else
                    {
                        if (SelectionMuids.ContainsKey(tableName))
                        {
                            SelectionMuids[tableName] = new HashSet<string>(muids);
                        }
                        else
                        {
                            SelectionMuids.Add(tableName, new HashSet<string>(muids));
                        }
                    }
                    break;
                // Example: selected {a, b} with muids {b, c} gives {a, b, c}. A table not yet
                // selected starts with the given muids.
                case 1:
                    if (SelectionMuids.ContainsKey(tableName))
                    {
                        SelectionMuids[tableName].UnionWith(new HashSet<string>(muids));
                    }
                    else
                    {
                        SelectionMuids.Add(tableName, new HashSet<string>(muids));
                    }
                    break;
                // Example: selected {a, b, c} with muids {b, d} gives {b}. A table with no
                // selection stays unselected. An emptied set keeps its entry.
                case 2:
                    if (SelectionMuids.ContainsKey(tableName))
                    {
                        SelectionMuids[tableName].IntersectWith(new HashSet<string>(muids));
                    }
                    break;
                // Example: selected {a, b, c} with muids {b} gives {a, c}.
                case 3:
                    if (SelectionMuids.ContainsKey(tableName))
                    {
                        SelectionMuids[tableName].ExceptWith(new HashSet<string>(muids));
                    }
                    break;
            }
            // Rebuilds the whole highlight layer, not just this table, then refreshes the map.
            FlushSelectionToLayer();
            // Only this table is reported, with its full current selection. If it has no entry, an
            // empty list is sent instead.
            if (SelectionMuids.ContainsKey(tableName))
            {
                Dictionary<string, List<string>> param = new Dictionary<string, List<string>>
                {
                    { tableName, SelectionMuids[tableName].ToList() }
                };
                NotifyingSelectionToOutside(param);
            }
            else
            {
                Dictionary<string, List<string>> param = new Dictionary<string, List<string>>
                {
                    { tableName, new List<string>() }
                };
                NotifyingSelectionToOutside(param);
            }
        }

        /// <summary>
        /// Drops one non-database layer's selection. It flushes and notifies only if the layer had
        /// an entry. Passing refresh false rebuilds the features without redrawing, so a caller can
        /// batch several changes.
        /// </summary>
        public static void ClearNonDbSelection(string layerName, bool refresh = true)
        {
            if (SelectionLayer != null)
            {
                bool removed = SelectionNonDbFeatureIds.Remove(layerName);
                if (removed)
                {
                    FlushSelectionToLayer(refresh);
                    // No parameter is passed, so the event topic is skipped and only
                    // SelectionChanged is raised.
                    NotifyingSelectionToOutside();
                }
            }
        }

        /// <summary>
        /// Drops one table's database selection, then redraws and sends that table an empty list.
        /// Nothing happens if the table had no entry.
        /// </summary>
        public static void ClearDbSelection(string tableName)
        {
            if (SelectionLayer != null)
            {
                var param = new Dictionary<string, List<string>> { { tableName, new List<string>() } };
                bool removed = SelectionMuids.Remove(tableName);
                if (removed)
                {
                    FlushSelectionToLayer();
                    NotifyingSelectionToOutside(param);
                }
            }
        }

        /// <summary>
        /// Rebuilds every highlight feature from the current sets. It returns false only when no
        /// selection layer was attached. Passing mapRefresh false lets a caller make several
        /// changes before one redraw.
        /// </summary>
        public static bool FlushSelectionToLayer(bool mapRefresh = true)
        {
            if (SelectionLayer == null)
            {
                return false;
            }

            FlushSelectedFeaturesInDisplayOrder();

            if (mapRefresh)
            {
                MapRefreshSelection();
            }
            return true;
        }

        /// <summary>
        /// Removes the object from selection by muid.
        /// </summary>
        /// <param name="table">The table name.</param>
        /// <param name="muids">The muids.</param>
        /// <param name="notifyOut">
        /// if set to <c>true</c> then notify out.
        /// </param>
        /// <returns><c>true</c> if the muids are removed from selection</returns>
        public static bool RemoveFromSelectionByMuid(string table, IEnumerable<string> muids, bool notifyOut = false)
        {
            // Removes the given muids from one table's selection and updates only that table's
            // highlight feature in place, without a full flush and without redrawing the map. It
            // returns true if at least one muid was actually selected.
            bool selectionChanged = false;
            if (SelectionMuids.ContainsKey(table))
            {
                foreach (string m in muids)
                {
                    if (SelectionMuids[table].Remove(m))
                    {
                        selectionChanged = true;
                        // When the last muid is removed, the table entry is dropped and the loop
                        // stops. Any muids not yet visited had nothing left to remove from.
                        if (SelectionMuids[table].Count == 0)
                        {
                            SelectionMuids.Remove(table);
                            break;
                        }
                    }
                }

                // ids is null when the table's selection is now empty, which leads to its
                // highlight feature being deleted below.
                var ids = SelectionMuids.ContainsKey(table) ? SelectionMuids[table] : null;
                // The selection layer feature for a table is keyed by the table name, which is how
                // FlushSelectedFeaturesInDisplayOrder stores it. A table without a feature in the
                // layer leaves bs null, and nothing is rebuilt.
                Feature f = SelectionLayer.InternalFeatures.Contains(table) ? SelectionLayer.InternalFeatures[table] : null;
                BaseShape bs = f != null ? f.GetShape() : null;

                SqlFeatureLayerEx sfl = GetDbTargetLayer(table);
                // The existing multi-shape keeps its type; its parts are cleared and refilled from
                // the remaining selected muids. A table whose highlight is not a multipoint,
                // multiline or multipolygon shape is left unchanged.
                if (bs is MultipointShape)
                {
                    var ms = (MultipointShape)bs;
                    ms.Points.Clear();
                    if (ids != null)
                    {
                        var nf = sfl.GetFeatures(ids);
                        foreach (var item in nf)
                        {
                            ms.Points.Add((PointShape)item.GetShape());
                        }
                        // The rebuilt feature goes back at its old index, so the table keeps its
                        // place in the drawing order set by FlushSelectedFeaturesInDisplayOrder.
                        int index = SelectionLayer.InternalFeatures.IndexOf(f);
                        SelectionLayer.InternalFeatures.Remove(table);
                        SelectionLayer.InternalFeatures.Insert(index, table, new Feature(ms));
                    }
                    else
                    {
                        SelectionLayer.InternalFeatures.Remove(table);
                    }
                }
                else if (bs is MultilineShape)
                {
                    var ms = (MultilineShape)bs;
                    ms.Lines.Clear();
                    if (ids != null)
                    {
                        var nf = sfl.GetFeatures(ids);
                        foreach (var item in nf)
                        {
                            ms.Lines.Add((LineShape)item.GetShape());
                        }
                        int index = SelectionLayer.InternalFeatures.IndexOf(f);
                        SelectionLayer.InternalFeatures.Remove(table);
                        SelectionLayer.InternalFeatures.Insert(index, table, new Feature(ms));
                    }
                    else
                    {
                        SelectionLayer.InternalFeatures.Remove(table);
                    }
                }
                else if (bs is MultipolygonShape)
                {
                    var ms = (MultipolygonShape)bs;
                    ms.Polygons.Clear();
                    if (ids != null)
                    {
                        var nf = sfl.GetFeatures(ids);
                        foreach (var item in nf)
                        {
                            ms.Polygons.Add((PolygonShape)item.GetShape());
                        }
                        int index = SelectionLayer.InternalFeatures.IndexOf(f);
                        SelectionLayer.InternalFeatures.Remove(table);
                        SelectionLayer.InternalFeatures.Insert(index, table, new Feature(ms));
                    }
                    else
                    {
                        SelectionLayer.InternalFeatures.Remove(table);
                    }
                }
            }

            // When asked, it reports this table's remaining selection, or an empty list if nothing
            // is left. This happens even when no muid was removed.
            if (notifyOut)
            {
                var param = new Dictionary<string, List<string>> { { table, new List<string>() } };
                if (SelectionMuids.ContainsKey(table))
                {
                    param[table] = SelectionMuids[table].ToList();
                }

                NotifyingSelectionToOutside(param);
            }

            return selectionChanged;
        }

        /// <summary>
        /// Applies muid renames to one table's selection. It changes only the set: it neither
        /// redraws nor notifies. It returns true if any selected muid was renamed.
        /// </summary>
        public static bool UpdateRenamedSelectionMuids(string tableName, string[] muids)
        {
            if (!SelectionMuids.ContainsKey(tableName))
            {
                return false;
            }

            bool changed = false;
            var selectedMuids = SelectionMuids[tableName];

            foreach (string muidPair in muids)
            {
                // Each entry has the form new;old, and must contain a ';'. Example: B;A replaces a
                // selected A with B. Entries whose old muid is not selected are ignored.
                string[] pair = muidPair.Split(';');
                if (selectedMuids.Contains(pair[1]))
                {
                    selectedMuids.Remove(pair[1]);
                    selectedMuids.Add(pair[0]);
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Determines whether the specified ID is contained in the selection.
        /// </summary>
        /// <param name="tableNameOrLayerName">The table or layer name.</param>
        /// <param name="ids">The ids.</param>
        public static bool IsContainedInSelection(string tableNameOrLayerName, IEnumerable<string> ids)
        {
            // The name is looked up both as a table and as a non-database layer. It returns true
            // when any one of the ids is selected under either.
            if (String.IsNullOrEmpty(tableNameOrLayerName) || ids == null)
            {
                return false;
            }

            return (SelectionMuids.ContainsKey(tableNameOrLayerName) &&
                    ids.Any(muid => SelectionMuids[tableNameOrLayerName].Contains(muid))) ||
                   (SelectionNonDbFeatureIds.ContainsKey(tableNameOrLayerName) &&
                    ids.Any(muid => SelectionNonDbFeatureIds[tableNameOrLayerName].Contains(muid)));
        }

        /// <summary>
        /// Notifing the View selection.
        /// </summary>
        /// <param name="param">the SelectedMuids distionary</param>
        public static void NotifyingSelectionToOutside(Dictionary<string, List<string>> param = null)
        {
            // The event topic is fired only for a non-empty parameter, with global scope and
            // MapPresenter.View as sender.
            if (param != null && param.Count > 0)
            {
                try
                {
                    MapPresenter.WorkItem.EventTopics["DbViewOperationNotification"].Fire(MapPresenter.View,
                        new DbViewOpEventArgs(DbViewOperation.SelectionChanged, param), null, UiEventFireScope.Global);
                }
                catch (CompositeUiEventTopicException cetException)
                {
                    // only one subscriber, throw out here.
                    if (cetException.Exceptions.Count > 0)
                    {
                        throw cetException.Exceptions[0];
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // toolbox may need it
            if (SelectionChanged != null)
            {
                SelectionChanged.Invoke(MapPresenter.View, new EventArgs());
            }
        }

        /// <summary>
        /// Rebuilds the highlight layer from scratch. It walks the layers in display order and adds
        /// one feature per selected table or non-database layer, so the highlights are stacked in
        /// the same order as the map layers.
        /// </summary>
        private static void FlushSelectedFeaturesInDisplayOrder()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Everything is cleared first, so features of tables or layers that are no longer
            // selected disappear.
            SelectionLayer.InternalFeatures.Clear();
            foreach (var layerDisplayName in MapUtility.ActiveModel.OverlaysDisplayOrder)
            {
                // A layer name that maps to a database table is handled as a table. Only other
                // names are looked up among the non-database selections.
                if (MapUtility.ActiveModel.MapLayerNameToDbTableName.ContainsKey(layerDisplayName))
                {
                    var tableName = MapUtility.ActiveModel.MapLayerNameToDbTableName[layerDisplayName];
                    if (!SelectionMuids.ContainsKey(tableName))
                    {
                        continue;
                    }
                    var muids = SelectionMuids[tableName];
                    SqlFeatureLayerEx sfl = GetDbTargetLayer(tableName);
                    var features = sfl.GetFeatures(muids);
                    // A null result skips the table and gives it no highlight.
                    if (features == null)
                    {
                        continue;
                    }
                    Feature feature = null;
                    // The table name decides the geometry. Point tables become one
                    // MultipointShape, line tables one MultilineShape, and area tables one
                    // MultipolygonShape. Each shape's Id is the table name, and the feature is
                    // stored under that same key.
                    switch (tableName)
                    {
                        case "msm_Node":
                        case "msm_LoadPoint":
                        case "m_Station":
                        case "mw_Junction":
                        case "mw_Tank":
                        case "mw_Pump":
                        case "mw_Valve":
                        case "mw_DemAlloc":
                            var mpShape = new MultipointShape { Id = tableName };
                            foreach (var item in features)
                            {
                                mpShape.Points.Add((PointShape)item.GetShape());
                            }
                            feature = new Feature(mpShape);
                            break;
                        case "msm_Link":
                            // Every fourth link also goes into a second multiline keyed
                            // LinkOverviewOverlay. Example: with 9 selected links, those at
                            // positions 0, 4 and 8 are copied, giving 3 lines.
                            int n = 0;
                            var mlShape = new MultilineShape { Id = tableName };
                            var MlNoInflowShape = new MultilineShape { Id = "LinkOverviewOverlay" };
                            foreach (var item in features)
                            {
                                mlShape.Lines.Add((LineShape)item.GetShape());
                                if (n % 4 == 0)
                                {
                                    MlNoInflowShape.Lines.Add((LineShape)item.GetShape());
                                }
                                n++;
                            }
                            if (mlShape.Lines.Any())
                            {
                                feature = new Feature(mlShape);
                            }

                            if (MlNoInflowShape.Lines.Count > 0)
                            {
                                // This extra feature is added before the msm_Link feature itself,
                                // which is added after the switch.
                                SelectionLayer.InternalFeatures.Add("LinkOverviewOverlay", new Feature(MlNoInflowShape));
                            }
                            break;
                        case "msm_Pump":
                        case "msm_Weir":
                        case "msm_Valve":
                        case "msm_Orifice":
                        case "msm_CatchCon":
                        case "msm_LoadPointConnection":
                        case "m_StationCon":
                        case "mw_Pipe":
                        case "mw_DemAllocConn":
                        case "mw_PumpStationConn":
                            var mlShape2 = new MultilineShape { Id = tableName };
                            foreach (var item in features)
                            {
                                mlShape2.Lines.Add((LineShape)item.GetShape());
                            }
                            // Line tables get a feature only when at least one line exists. The
                            // point and area cases above create one even with no parts.
                            if (mlShape2.Lines.Any())
                            {
                                feature = new Feature(mlShape2);
                            }
                            break;
                        case "msm_Catchment":
                        case "mw_PumpStation":
                            var mgShape = new MultipolygonShape { Id = tableName };
                            foreach (var item in features)
                            {
                                mgShape.Polygons.Add((PolygonShape)item.GetShape());
                            }
                            // As with points, the feature is created even if no polygon was added.
                            feature = new Feature(mgShape);
                            break;                        
                        // The CS and WD tables are listed above; a table not listed gets no
                        // highlight, even when it has selected muids.
                        default:
                            break;
                    }

                    if (feature != null)
                    {
                        SelectionLayer.InternalFeatures.Add(tableName, feature);
                    }
                }
                else if (SelectionNonDbFeatureIds.ContainsKey(layerDisplayName))
                {
                    var muids = SelectionNonDbFeatureIds[layerDisplayName];
                    var selectablelayer = MapPresenter.CustomOverlaysManager.GetSelectablelayer(layerDisplayName);
                    var shapes = new List<BaseShape>();
                    foreach (var muid in muids)
                    {
                        Feature feature = selectablelayer.InternalFeatures[muid];
                        shapes.Add(feature.GetShape());
                    }
                    if (shapes.Count > 0)
                    {
                        // Mixed geometries of one layer are combined into a single
                        // GeometryCollectionShape keyed by the layer name. A layer with no ids
                        // gets no feature.
                        SelectionLayer.InternalFeatures.Add(layerDisplayName, new Feature(new GeometryCollectionShape(shapes) { Id = layerDisplayName }));
                    }
                }
            }
            sw.Stop();
        }

        /// <summary>
        /// Called only from the static constructor. It leaves the statics null if the overlay is
        /// missing, is not a LayerOverlay, has no layers, or if SelectionLayer is not an
        /// InMemoryFeatureLayer.
        /// </summary>
        private static void AttachSelectionLayer()
        {
            if (!MapCtrl.Overlays.Contains("SelectionOverlay"))
            {
                return;
            }

            SelectionOverlay = MapCtrl.Overlays["SelectionOverlay"] as LayerOverlay;
            if (SelectionOverlay != null)
            {
                if (SelectionOverlay.Layers.Count > 0)
                {
                    SelectionLayer = SelectionOverlay.Layers["SelectionLayer"] as InMemoryFeatureLayer;
                    if (SelectionLayer != null)
                    {
                        // Features left from an earlier session are removed, so the highlight
                        // starts empty and matches the empty sets.
                        SelectionLayer.InternalFeatures.Clear();

                        // the default highlight colour in thinkgeo's layer stylel
                        SelectionColour = SelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle.InnerPen.Color;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the non DB feature ids.
        /// </summary>
        /// <param name="layerFeatureIds">The layer feature ids.</param>
        protected void UpdateNonDbFeatureIds(Dictionary<string, IEnumerable<string>> layerFeatureIds)
        {
            // Merges a tool's hit non-database feature ids, keyed by layer name, into the shared
            // selection according to SelectionOption. It changes only the sets; the caller must
            // flush and notify afterwards. NewSelection and AppendSelection both add here.
            switch (MapToolSelectorBase.SelectionOption)
            {
                case MapToolSelectorBase.SelectionOptionEnum.NewSelection:
                case MapToolSelectorBase.SelectionOptionEnum.AppendSelection:
                    {
                        foreach (var item in layerFeatureIds)
                        {
                            if (MapToolSelectorBase.SelectionNonDbFeatureIds.ContainsKey(item.Key))
                            {
                                foreach (var muid in item.Value)
                                {
                                    if (!MapToolSelectorBase.SelectionNonDbFeatureIds[item.Key].Contains(muid))
                                    {
                                        MapToolSelectorBase.SelectionNonDbFeatureIds[item.Key].Add(muid);
                                    }
                                }
                            }
                            else
                            {
                                MapToolSelectorBase.SelectionNonDbFeatureIds.Add(item.Key, new HashSet<string>(item.Value));
                            }
                        }

                        break;
                    }
                // Subtracts the hits from each layer's set, and drops a layer whose set becomes
                // empty.
                case MapToolSelectorBase.SelectionOptionEnum.RemoveSelection:
                    {
                        foreach (var item in layerFeatureIds)
                        {
                            if (MapToolSelectorBase.SelectionNonDbFeatureIds.ContainsKey(item.Key))
                            {
                                MapToolSelectorBase.SelectionNonDbFeatureIds[item.Key].ExceptWith(item.Value);
                                if (MapToolSelectorBase.SelectionNonDbFeatureIds[item.Key].Count == 0)
                                {
                                    MapToolSelectorBase.SelectionNonDbFeatureIds.Remove(item.Key);
                                }
                            }
                        }
                        break;
                    }
                // Keeps only what is both selected and hit. Layers without hits are dropped first,
                // then each remaining set is intersected. Example: {L: {a, b, c}, M: {x}} with
                // hits {L: {b, d}} gives {L: {b}}.
                case MapToolSelectorBase.SelectionOptionEnum.SelectSelection:
                    {
                        List<string> tobeRemovedTable = new List<string>();
                        foreach (var item in MapToolSelectorBase.SelectionNonDbFeatureIds.Keys)
                        {
                            if (!layerFeatureIds.ContainsKey(item))
                            {
                                tobeRemovedTable.Add(item);
                            }
                        }
                        foreach (var item in tobeRemovedTable)
                        {
                            MapToolSelectorBase.SelectionNonDbFeatureIds.Remove(item);
                        }
                        foreach (var item in layerFeatureIds)
                        {
                            if (MapToolSelectorBase.SelectionNonDbFeatureIds.ContainsKey(item.Key))
                            {
                                MapToolSelectorBase.SelectionNonDbFeatureIds[item.Key].IntersectWith(item.Value);
                                if (MapToolSelectorBase.SelectionNonDbFeatureIds[item.Key].Count == 0)
                                {
                                    MapToolSelectorBase.SelectionNonDbFeatureIds.Remove(item.Key);
                                }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Updates the DB muids.
        /// </summary>
        /// <param name="tableMuids">The table muids.</param>
        protected void UpdateDbMuids(Dictionary<string, IEnumerable<string>> tableMuids)
        {
            // The database counterpart of UpdateNonDbFeatureIds, keyed by table name, with the
            // same rules for each option. It does not redraw or notify. Empty sets are removed, so
            // an entry in SelectionMuids after this call always holds at least one muid.
            switch (SelectionOption)
            {
                case SelectionOptionEnum.NewSelection:
                case SelectionOptionEnum.AppendSelection:
                    foreach (var item in tableMuids)
                    {
                        if (SelectionMuids.ContainsKey(item.Key))
                        {
                            foreach (var muid in item.Value)
                            {
                                if (!SelectionMuids[item.Key].Contains(muid))
                                {
                                    SelectionMuids[item.Key].Add(muid);
                                }
                            }
                        }
                        else
                        {
                            SelectionMuids.Add(item.Key, new HashSet<string>(item.Value));
                        }
                    }

                    break;
                case SelectionOptionEnum.RemoveSelection:
                    foreach (var item in tableMuids)
                    {
                        if (SelectionMuids.ContainsKey(item.Key))
                        {
                            SelectionMuids[item.Key].ExceptWith(item.Value);
                            if (SelectionMuids[item.Key].Count == 0)
                            {
                                SelectionMuids.Remove(item.Key);
                            }
                        }
                    }
                    break;
                // Example: {T: {a, b}, U: {c}} with hits {T: {b, x}} gives {T: {b}}. U is dropped
                // because it had no hits.
                case SelectionOptionEnum.SelectSelection:
                    List<string> tobeRemovedTable = new List<string>();
                    foreach (var item in SelectionMuids.Keys)
                    {
                        if (!tableMuids.ContainsKey(item))
                        {
                            tobeRemovedTable.Add(item);
                        }
                    }
                    foreach (var item in tobeRemovedTable)
                    {
                        SelectionMuids.Remove(item);
                    }
                    foreach (var item in tableMuids)
                    {
                        if (SelectionMuids.ContainsKey(item.Key))
                        {
                            SelectionMuids[item.Key].IntersectWith(item.Value);
                            if (SelectionMuids[item.Key].Count == 0)
                            {
                                SelectionMuids.Remove(item.Key);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the nodify parameters.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <param name="tableNames">The table names.</param>
        /// <param name="layerNames">The layer names.</param>
        protected void BuildNodifyParameters(Dictionary<string, List<string>> param, IEnumerable<string> tableNames, IEnumerable<string> layerNames)
        {
            // Fills param with the full current selection of each named table and layer, using an
            // empty list when nothing is selected. It overwrites existing keys and skips null or
            // empty names. Layers are written after tables, so a name given as both ends up with
            // the layer's list.
            foreach (var name in tableNames)
            {
                if (!String.IsNullOrEmpty(name))
                {
                    var list = SelectionMuids.ContainsKey(name) ? SelectionMuids[name].ToList() : new List<string>();
                    param[name] = list;
                }
            }

            foreach (var name in layerNames)
            {
                if (!String.IsNullOrEmpty(name))
                {
                    var list = SelectionNonDbFeatureIds.ContainsKey(name) ? SelectionNonDbFeatureIds[name].ToList() : new List<string>();
                    param[name] = list;
                }
            }
        }
    }
}
