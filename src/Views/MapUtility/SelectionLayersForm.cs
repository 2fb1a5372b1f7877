/*
 * Shows the map's selection layers as a tree in which column 1 holds a checkbox for whether a
 * layer takes part in selection and column 2 holds how many of its features are currently
 * selected. Selection state lives in static members of MapToolSelectorBase: SelectionMuids is
 * keyed by database table name, and SelectionNonDbFeatureIds is keyed by layer name for layers
 * that ActiveModel.MapLayerNameToDbTableName does not map. Checkbox edits go through ApplyChanges,
 * which passes the whole checked map to the MapToolSelectionLayers tool. Context-menu commands
 * instead rewrite the static selection sets, then flush them to the map and notify listeners. The
 * static SelectionChanged event feeds the counts back into the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Welrilio.MapView.Views.MapUtility
{
    public partial class SelectionLayersForm : System.Windows.Forms.UserControl, ISmartPartInfoProvider, ISelectionLayersView
    {
        #region Constructor

        /// <summary>
        /// The tree is filled before the selection event is hooked, so the counts first come from
        /// SetSelectionLayerIDs. The presenter is created here but gets the map presenter's
        /// WorkItem, and the Presenter setter can replace it later.
        /// </summary>
        internal SelectionLayersForm(Dictionary<string, bool> selectionLayers, MapViewPresenter mapViewPresenter, MapToolSelectionLayers mapToolSelLayer)
        {
            InitializeComponent();

            _presenter = new SelectionLayersPresenter();

            _mapViewPresenter = mapViewPresenter; //to be able to access the tables from here
            _presenter.WorkItem = mapViewPresenter.WorkItem;
            _mapToolSelectionLayer = mapToolSelLayer;

            SetSelectionLayerIDs(selectionLayers);
            MapToolSelectorBase.SelectionChanged += MapToolSelectorBase_SelectionChanged;
            repositoryItemCheckEdit1.CheckedChanged += repositoryItemCheckEdit1_CheckedChanged;
            // A static event holds a reference to this control, so the handler must be detached on
            // Disposed or the control stays reachable after it is closed.
            Disposed += SelectionLayersForm_Disposed;
        }

        private void SelectionLayersForm_Disposed(object sender, EventArgs e)
        {
            MapToolSelectorBase.SelectionChanged -= MapToolSelectorBase_SelectionChanged;
        }

        /// <summary>
        /// Detaches both handlers again if the object is finalized.
        /// </summary>
        ~SelectionLayersForm()
        {
            repositoryItemCheckEdit1.CheckedChanged -= repositoryItemCheckEdit1_CheckedChanged;
            MapToolSelectorBase.SelectionChanged -= MapToolSelectorBase_SelectionChanged;
        }

        /// <summary>
        /// Copies the editor's new state into the focused node and every descendant, then sends the
        /// full checked map, not just the changed row.
        /// </summary>
        void repositoryItemCheckEdit1_CheckedChanged(object sender, EventArgs e)
        {
            var editor = (DevExpress.XtraEditors.CheckEdit)sender;
            selectionTree.FocusedNode.SetValue(1, editor.Checked);
            if (selectionTree.FocusedNode.HasChildren)
            {
                SetValueToChildren(selectionTree.FocusedNode, editor.Checked, 1);
            }
            ApplyChanges();
        }

        /// <summary>
        /// Recomputes column 2 for each root node from the layer key in its Tag. A mapped layer
        /// counts its table's MUID set, any other layer counts its non-database feature ids, and a
        /// layer with no entry shows 0.
        /// </summary>
        void MapToolSelectorBase_SelectionChanged(object sender, EventArgs e)
        {
            for (int i = 0; i < selectionTree.Nodes.Count; i++)
            {
                int count = 0;
                var layerName = (string)selectionTree.Nodes[i].Tag;
                if (ActiveModel.MapLayerNameToDbTableName.ContainsKey(layerName))
                {
                    var dbTableName = ActiveModel.MapLayerNameToDbTableName[layerName];
                    if (MapToolSelectorBase.SelectionMuids.ContainsKey(dbTableName))
                    {
                        var muids = MapToolSelectorBase.SelectionMuids[dbTableName];
                        count = muids.Count;
                    }
                }
                else
                { //Custom layer
                    if (MapToolSelectorBase.SelectionNonDbFeatureIds.ContainsKey(layerName))
                    {
                        var idlist = MapToolSelectorBase.SelectionNonDbFeatureIds[layerName];
                        count = idlist.Count;
                    }
                }
                selectionTree.Nodes[i].SetValue(2, count);
            }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Reads only root nodes, keyed by Tag with the column 1 flag as value. Tags come from the
        /// keys of the dictionary given to SetSelectionLayerIDs, so they are unique, and Add would
        /// throw on a repeat.
        /// </summary>
        public Dictionary<string, bool> GetSelectionLayers()
        {
            var result = new Dictionary<string, bool>();

            for (int i = 0; i < selectionTree.Nodes.Count; i++)
            {
                var layerName = (string)selectionTree.Nodes[i].Tag;
                result.Add(layerName, (bool)selectionTree.Nodes[i].GetValue(1));
            }
            return result;
        }

        #endregion

        #region Events

        /// <summary>
        /// Checks every root node first and applies once, so the tool receives one update instead
        /// of one per row.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < selectionTree.Nodes.Count; i++)
            {
                selectionTree.Nodes[i].SetValue(1, true);
            }

            ApplyChanges();
        }

        private void btnUnselectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < selectionTree.Nodes.Count; i++)
            {
                selectionTree.Nodes[i].SetValue(1, false);
            }

            ApplyChanges();
        }

        /// <summary>
        /// Always hands over the complete state rebuilt from the tree, so the tool never depends on
        /// earlier partial updates.
        /// </summary>
        private void ApplyChanges()
        {
            var layers = GetSelectionLayers();
            _mapToolSelectionLayer.SetSelectionLayers(layers);
        }

        /// <summary>
        /// Replaces the layer's selection with all of its features. For a mapped layer, every MUID
        /// of the table becomes the table's set and is also passed to NotifyingSelectionToOutside.
        /// Any other layer gets every feature id of its in-memory layer, and muids stays null. If
        /// GetSelectablelayer returns null, nothing is changed, but the flush and notify still run.
        /// </summary>
        void SelectAllLayerItems(string layerName)
        {
            Dictionary<string, List<string>> muids = null;
            if (ActiveModel.MapLayerNameToDbTableName.ContainsKey(layerName))
            {
                var tableName = ActiveModel.MapLayerNameToDbTableName[layerName];
                var allMuids = _mapViewPresenter.DataTables[tableName].GetMUIDs();
                MapToolSelectorBase.SelectionMuids[tableName] = new HashSet<string>(allMuids);
                muids = new Dictionary<string, List<string>>() { { tableName, allMuids } };
            }
            else
            { //For custom layers, shp layers & server layers etc
                var inMemLayer = _mapViewPresenter.CustomOverlaysManager.GetSelectablelayer(layerName);
                if (inMemLayer != null)
                {
                    var featureList = new HashSet<string>();
                    foreach (var feature in inMemLayer.InternalFeatures)
                    {
                        featureList.Add(feature.Id);
                    }
                    MapToolSelectorBase.SelectionNonDbFeatureIds[layerName] = featureList;
                }
            }
            MapToolSelectorBase.FlushSelectionToLayer(true);
            MapToolSelectorBase.NotifyingSelectionToOutside(muids);
        }

        /// <summary>
        /// The clearing work is done by MapToolSelectorBase, routed by whether the layer maps to a
        /// database table.
        /// </summary>
        void UnselectAllLayerItems(string layerName)
        {
            if (ActiveModel.MapLayerNameToDbTableName.ContainsKey(layerName))
            {
                var tableName = ActiveModel.MapLayerNameToDbTableName[layerName];
                MapToolSelectorBase.ClearDbSelection(tableName);
            }
            else
            {
                MapToolSelectorBase.ClearNonDbSelection(layerName, true);
            }
        }

        /// <summary>
        /// Replaces the layer's selection with a new set. When a table already has a selection, a
        /// MUID filter is built from that set and the MUIDs returned for it become the new
        /// selection. With no selection, every MUID is taken. An empty result removes the table's
        /// entry rather than storing an empty set.
        /// </summary>
        void RevertSelectionInLayer(string layerName)
        {
            Dictionary<string, List<string>> muids = null;
            if (ActiveModel.MapLayerNameToDbTableName.ContainsKey(layerName))
            {
                var tableName = ActiveModel.MapLayerNameToDbTableName[layerName];
                List<string> spatialIndexMuids;
                List<string> allMuids;
                if (MapToolSelectorBase.SelectionMuids.ContainsKey(tableName))
                {
                    var selMuids = MapToolSelectorBase.SelectionMuids[tableName];
                    string filter = _mapViewPresenter.DataTables[tableName].BuildWhereInContent("MUID", selMuids.ToList(), true);
                    spatialIndexMuids = _mapViewPresenter.DataTables[tableName].GetMUIDsWhere(filter, null, false);

                    allMuids = new List<string>();
                    foreach (var id in spatialIndexMuids)
                    {
                        allMuids.Add(id);
                    }
                }
                else
                    allMuids = _mapViewPresenter.DataTables[tableName].GetMUIDs();

                if (allMuids.Count == 0)
                {
                    MapToolSelectorBase.SelectionMuids.Remove(tableName);
                }
                else
                {
                    MapToolSelectorBase.SelectionMuids[tableName] = new HashSet<string>(allMuids);
                }
                muids = new Dictionary<string, List<string>>() { { tableName, allMuids.ToList() }};
            }
            else
            { //For custom layers, shp layers & server layers etc
                // For other layers the complement is worked out in memory. For example, features
                // A, B and C with B selected give A and C. If all three were selected, the list is
                // empty and the layer's entry is removed.
                var inMemLayer = _mapViewPresenter.CustomOverlaysManager.GetSelectablelayer(layerName);
                if (inMemLayer != null)
                {
                    var featureIds = new List<string>();

                    if (MapToolSelectorBase.SelectionNonDbFeatureIds.ContainsKey(layerName))
                    {
                        var selFeatureIds = MapToolSelectorBase.SelectionNonDbFeatureIds[layerName];

                        foreach (var feature in inMemLayer.InternalFeatures)
                        {
                            if (!selFeatureIds.Contains(feature.Id))
                                featureIds.Add(feature.Id);
                        }
                    }
                    else
                    {
                        foreach (var feature in inMemLayer.InternalFeatures)
                        {
                            featureIds.Add(feature.Id);
                        }
                    }

                    if (featureIds.Count == 0)
                    {
                        MapToolSelectorBase.SelectionNonDbFeatureIds.Remove(layerName);
                    }
                    else
                    {
                        MapToolSelectorBase.SelectionNonDbFeatureIds[layerName] = new HashSet<string>(featureIds);
                    }
                }
            }
            // Flushing and notifying run after both branches. For layers without a table, muids is
            // still null at this point.
            MapToolSelectorBase.FlushSelectionToLayer(true);
            MapToolSelectorBase.NotifyingSelectionToOutside(muids);
        }

        /// <summary>
        /// Set only by a right-click on a single node without children, and read by the three
        /// single-layer menu handlers below.
        /// </summary>
        string _selectedLayer;
        /// <summary>
        /// After changing which features are selected, the checked map is sent again through
        /// ApplyChanges.
        /// </summary>
        private void selectAllMenuItem_Click(object sender, EventArgs e)
        {
            SelectAllLayerItems(_selectedLayer);
            ApplyChanges();
        }

        private void unselectAllMenuItem_Click(object sender, EventArgs e)
        {
            UnselectAllLayerItems(_selectedLayer);
            ApplyChanges();
        }

        private void reverseSelectionMenuItem_Click(object sender, EventArgs e)
        {
            RevertSelectionInLayer(_selectedLayer);
        }

        /// <summary>
        /// A right-click opens the multi menu when several nodes are selected or when the node hit
        /// has children. Otherwise it opens the single menu for the node hit and records its layer
        /// key. A right-click on empty space with at most one selected node opens nothing. A plain
        /// left click with neither Ctrl nor Shift drops the multi-selection.
        /// </summary>
        private void selectionTree_MouseDown(object sender, MouseEventArgs e)
        {
            TreeListHitInfo info = selectionTree.CalcHitInfo(e.Location);
            if (e.Button == MouseButtons.Right)
            {
                if (selectionTree.Selection.Count > 1 || (info.Node != null && info.Node.HasChildren))
                {
                    contextMenuStripMulti.Show(this.PointToScreen(e.Location));
                }
                else if (info.Node != null)
                {
                    // The key is read through the node's index among the root nodes.
                    _selectedLayer = selectionTree.Nodes[selectionTree.GetNodeIndex(info.Node)].Tag.ToString();
                    contextMenuStrip.Show(this.PointToScreen(e.Location));
                }
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left &&
                !System.Windows.Forms.Control.ModifierKeys.HasFlag(System.Windows.Forms.Keys.Control) &&
                !System.Windows.Forms.Control.ModifierKeys.HasFlag(System.Windows.Forms.Keys.Shift))
            {
                selectionTree.Selection.Clear();
            }

        }

        /// <summary>
        /// Walks the subtree depth first and writes the value into the same column of every
        /// descendant, not only the direct children.
        /// </summary>
        void SetValueToChildren(TreeListNode rootNode, object value, int columnIndex)
        {
            foreach (TreeListNode child in rootNode.Nodes)
            {
                child.SetValue(columnIndex, value);
                if (child.HasChildren)
                {
                    SetValueToChildren(child, value, columnIndex);
                }
            }
        }

        /// <summary>
        /// Only leaf nodes reach the function, so group nodes are passed through and never acted on
        /// themselves. A Tag that is not a string arrives as null.
        /// </summary>
        delegate void NodeFunction(string layerName);
        void CallFunctionForChildren(TreeListNode rootNode, NodeFunction function)
        {
            foreach (TreeListNode child in rootNode.Nodes)
            {
                if (child.HasChildren)
                {
                    CallFunctionForChildren(child, function);
                }
                else
                {
                    function(child.Tag as string);
                }
            }
        }

        /// <summary>
        /// Each selected node and its whole subtree is checked, and then a single ApplyChanges
        /// sends the result.
        /// </summary>
        private void makeSelectableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < selectionTree.Selection.Count; i++)
            {
                var node = selectionTree.Selection[i];
                node.SetValue(1, true);
                if (node.HasChildren)
                {
                    SetValueToChildren(node, true, 1);
                }
            }
            ApplyChanges();
        }

        /// <summary>
        /// This is the unchecking counterpart of the handler above, and it also ends with one
        /// ApplyChanges call.
        /// </summary>
        private void makeNotSelectableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < selectionTree.Selection.Count; i++)
            {
                var node = selectionTree.Selection[i];
                node.SetValue(1, false);
                if (node.HasChildren)
                {
                    SetValueToChildren(node, false, 1);
                }
            }
            ApplyChanges();
        }

        /// <summary>
        /// A group node expands to its leaf layers. Each layer flushes and notifies on its own, so
        /// selecting N layers causes N notifications.
        /// </summary>
        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < selectionTree.Selection.Count; i++)
            {
                var node = selectionTree.Selection[i];
                if (node.HasChildren)
                {
                    CallFunctionForChildren(node, SelectAllLayerItems);
                }
                else
                {
                    SelectAllLayerItems(node.Tag as string);
                }
            }
        }

        /// <summary>
        /// Clears the selection for each selected layer, expanding group nodes to their leaf layers
        /// as in the handler above.
        /// </summary>
        private void clearSelectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < selectionTree.Selection.Count; i++)
            {
                var node = selectionTree.Selection[i];
                if (node.HasChildren)
                {
                    CallFunctionForChildren(node, UnselectAllLayerItems);
                }
                else
                {
                    UnselectAllLayerItems(node.Tag as string);
                }
            }
        }

        /// <summary>
        /// Each selected leaf layer is reverted on its own. A layer reached through two selected
        /// nodes would be inverted twice and end up as it started.
        /// </summary>
        private void revertSelectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < selectionTree.Selection.Count; i++)
            {
                var node = selectionTree.Selection[i];
                if (node.HasChildren)
                {
                    CallFunctionForChildren(node, RevertSelectionInLayer);
                }
                else
                {
                    RevertSelectionInLayer(node.Tag as string);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// When the control is built through ObjectBuilder, CreateNew has a new presenter injected
        /// here. It replaces the one made in the constructor and is linked back to this view, while
        /// the constructor's presenter is never given a View.
        /// </summary>
        [CreateNew]
        public SelectionLayersPresenter Presenter
        {
            set
            {
                _presenter = value;
                _presenter.View = this;
            }
        }

        #endregion

        #region Interface implementations

        /// <summary>
        /// Get own smartpartinfo since ISmartPartInfoProvider interface is implemented
        /// </summary>
        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            // The smart part info comes from whichever presenter is current, so it can change
            // after injection.
            return _presenter.GetSmartPartInfo(smartPartInfoType);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Rebuilds the tree with one root node per entry, and the object array fills the name,
        /// checked and count columns in order. Mapped layers show their display name. Other layers
        /// show the presenter's file path, or the raw key when that is null. The Tag always keeps
        /// the key, which every other method uses for lookups.
        /// </summary>
        public void SetSelectionLayerIDs(Dictionary<string, bool> selectionLayers)
        {
            selectionTree.Nodes.Clear();
            foreach (var item in selectionLayers)
            {
                int count = 0;
                if (ActiveModel.MapLayerNameToDbTableName.ContainsKey(item.Key))
                {
                    var dbTableName = ActiveModel.MapLayerNameToDbTableName[item.Key];
                    if (MapToolSelectorBase.SelectionMuids.ContainsKey(dbTableName))
                    {
                        var muids = MapToolSelectorBase.SelectionMuids[dbTableName];
                        count = muids.Count;
                    }

                    var displayName = ActiveModel.MapLayerNameToDisplayName[item.Key];
                    var node = selectionTree.Nodes.Add(new object[] { displayName, item.Value, count });
                    node.Tag = item.Key;
                }
                else
                { //Custom layer
                    if (MapToolSelectorBase.SelectionNonDbFeatureIds.ContainsKey(item.Key))
                    {
                        var idlist = MapToolSelectorBase.SelectionNonDbFeatureIds[item.Key];
                        count = idlist.Count;
                    }

                    var path = _presenter.GetCustomLayerFilePath(item.Key);
                    var node = selectionTree.Nodes.Add(new object[] { path ?? item.Key, item.Value, count });
                    node.Tag = item.Key;
                }
            }
        }
        #endregion

        #region Private members

        /// <summary>
        /// Provides DataTables and CustomOverlaysManager for building selections. _presenter is not
        /// readonly because the Presenter setter replaces it.
        /// </summary>
        private readonly MapViewPresenter _mapViewPresenter;
        private SelectionLayersPresenter _presenter;
        private readonly MapToolSelectionLayers _mapToolSelectionLayer;
        #endregion


    }


}
