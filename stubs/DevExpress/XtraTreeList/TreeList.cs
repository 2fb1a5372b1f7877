// Stand-in for DevExpress.XtraTreeList: an unbound tree list drawn as a DataGridView, one row per node (children
// below their parent, indented). Node values are kept per column index; a column whose ColumnEdit is a check
// editor shows check boxes that a click toggles through the repository item's in-place CheckEdit.
namespace DevExpress.XtraTreeList
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraTreeList.Columns;
    using DevExpress.XtraTreeList.Nodes;

    public class TreeList : DataGridView
    {
        private readonly Dictionary<RepositoryItem, CheckEdit> _checkEditors = new Dictionary<RepositoryItem, CheckEdit>();

        public TreeList()
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            RowHeadersVisible = false;
            // The grid is read-only: only check box columns change, through the click handler
            // below, while DevExpress opens an in-place editor in any column that allows editing.
            ReadOnly = true;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = false;
            BackgroundColor = SystemColors.Window;
            Columns.Added = column => column.TreeList = this;
            Columns.Changed = RebuildColumns;
            Nodes = new TreeListNodes(this);
            OptionsSelection = new TreeListOptionsSelection(this);
            Selection = new TreeListMultiSelection(this);
        }

        public new DxCollection<TreeListColumn> Columns { get; } = new DxCollection<TreeListColumn>();

        public TreeListNodes Nodes { get; }

        public TreeListOptionsSelection OptionsSelection { get; }

        public DxCollection<RepositoryItem> RepositoryItems { get; } = new DxCollection<RepositoryItem>();

        public TreeListMultiSelection Selection { get; }

        public TreeListNode FocusedNode => CurrentRow?.Tag as TreeListNode;

        public TreeListHitInfo CalcHitInfo(Point point)
        {
            var hit = HitTest(point.X, point.Y);
            return new TreeListHitInfo(hit.RowIndex >= 0 ? (TreeListNode)Rows[hit.RowIndex].Tag : null);
        }

        /// <summary>Index of the node among its parent's nodes.</summary>
        public int GetNodeIndex(TreeListNode node) => node.Owner.IndexOf(node);

        /// <summary>Raised before the grid acts on the click (selection, focus).</summary>
        public new event MouseEventHandler MouseDown;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            MouseDown?.Invoke(this, e);
            base.OnMouseDown(e);
        }

        protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseClick(e);
            if (e.Button != MouseButtons.Left || e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            var column = Columns[e.ColumnIndex];
            if (!(column.ColumnEdit is RepositoryItemCheckEdit check) || !column.OptionsColumn.AllowEdit || column.OptionsColumn.ReadOnly)
                return;
            var node = (TreeListNode)Rows[e.RowIndex].Tag;
            if (!_checkEditors.TryGetValue(check, out var editor))
                _checkEditors[check] = editor = (CheckEdit)check.CreateEditor(null);
            editor.EditValue = node.GetValue(e.ColumnIndex);
            // Toggling the in-place editor raises the repository item's CheckedChanged with the editor as sender.
            editor.Checked = !editor.Checked;
            node.SetValue(e.ColumnIndex, editor.Checked);
        }

        internal void RebuildColumns()
        {
            Rows.Clear();
            base.Columns.Clear();
            foreach (var column in Columns)
            {
                var gridColumn = column.ColumnEdit is RepositoryItemCheckEdit
                    ? (DataGridViewColumn)new DataGridViewCheckBoxColumn()
                    : new DataGridViewTextBoxColumn();
                gridColumn.HeaderText = column.Caption;
                gridColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                gridColumn.MinimumWidth = Math.Max(2, column.MinWidth);
                gridColumn.Width = Math.Max(column.Width, gridColumn.MinimumWidth);
                gridColumn.Visible = column.Visible;
                base.Columns.Add(gridColumn);
            }
            RebuildRows();
        }

        internal void RebuildRows()
        {
            Rows.Clear();
            AddRows(Nodes, 0);
        }

        private void AddRows(TreeListNodes nodes, int depth)
        {
            foreach (var node in nodes)
            {
                node.Row = Rows[Rows.Add()];
                node.Row.Tag = node;
                node.Depth = depth;
                node.ShowValues();
                // Children are always listed under their parent, indented by spaces in the first
                // column; unlike DevExpress there is no expand or collapse.
                AddRows(node.Nodes, depth + 1);
            }
        }
    }

    public class TreeListOptionsSelection
    {
        private readonly TreeList _treeList;

        internal TreeListOptionsSelection(TreeList treeList)
        {
            _treeList = treeList;
        }

        public bool MultiSelect
        {
            get { return _treeList.MultiSelect; }
            set { _treeList.MultiSelect = value; }
        }
    }

    /// <summary>The selected nodes.</summary>
    public class TreeListMultiSelection
    {
        private readonly TreeList _treeList;

        internal TreeListMultiSelection(TreeList treeList)
        {
            _treeList = treeList;
        }

        public int Count => _treeList.SelectedRows.Count;

        public TreeListNode this[int index] => (TreeListNode)_treeList.SelectedRows[index].Tag;

        public void Clear() => _treeList.ClearSelection();
    }

    public class TreeListHitInfo
    {
        internal TreeListHitInfo(TreeListNode node)
        {
            Node = node;
        }

        /// <summary>The node under the point, or null.</summary>
        public TreeListNode Node { get; }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        private readonly List<TreeListNode> _nodes = new List<TreeListNode>();
        private readonly TreeList _treeList;

        internal TreeListNodes(TreeList treeList)
        {
            _treeList = treeList;
        }

        public int Count => _nodes.Count;

        public TreeListNode this[int index] => _nodes[index];

        /// <summary>Adds a node; <paramref name="nodeData"/> is an array with one value per column, in column order.</summary>
        public TreeListNode Add(object nodeData)
        {
            var node = new TreeListNode(this, _treeList, nodeData as object[] ?? new[] { nodeData });
            _nodes.Add(node);
            _treeList.RebuildRows();
            return node;
        }

        public void Clear()
        {
            _nodes.Clear();
            _treeList.RebuildRows();
        }

        internal int IndexOf(TreeListNode node) => _nodes.IndexOf(node);

        public IEnumerator<TreeListNode> GetEnumerator() => _nodes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TreeListNode
    {
        private readonly List<object> _values;

        internal TreeListNode(TreeListNodes owner, TreeList treeList, object[] values)
        {
            Owner = owner;
            _values = new List<object>(values);
            Nodes = new TreeListNodes(treeList);
        }

        internal TreeListNodes Owner { get; }

        internal DataGridViewRow Row;

        internal int Depth;

        public TreeListNodes Nodes { get; }

        public bool HasChildren => Nodes.Count > 0;

        public object Tag { get; set; }

        /// <summary>The value in a column, given by its index.</summary>
        public object GetValue(object columnId)
        {
            // Only a column index, or a value that converts to one, is accepted here; DevExpress
            // also takes a TreeListColumn or a field name, which here make Convert.ToInt32 throw.
            int index = Convert.ToInt32(columnId);
            return index < _values.Count ? _values[index] : null;
        }

        public void SetValue(object columnId, object value)
        {
            int index = Convert.ToInt32(columnId);
            while (_values.Count <= index)
                _values.Add(null);
            _values[index] = value;
            ShowValues();
        }

        internal void ShowValues()
        {
            if (Row?.DataGridView == null)
                return;
            for (int i = 0; i < Row.Cells.Count; i++)
            {
                var value = i < _values.Count ? _values[i] : null;
                if (Row.Cells[i] is DataGridViewCheckBoxCell)
                    value = value is bool b && b;
                else if (i == 0 && Depth > 0)
                    value = new string(' ', Depth * 4) + value;
                Row.Cells[i].Value = value;
            }
        }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    using System.ComponentModel;
    using DevExpress.XtraEditors.Repository;

    public class TreeListColumn : Component
    {
        private string _caption;
        private int _minWidth = 20;
        private int _width = 75;
        private bool _visible;
        private RepositoryItem _columnEdit;

        internal TreeList TreeList;

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; Changed(); }
        }

        public string FieldName { get; set; }

        public string Name { get; set; }

        public int MinWidth
        {
            get { return _minWidth; }
            set { _minWidth = value; Changed(); }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; Changed(); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; Changed(); }
        }

        /// <summary>
        /// Stored but never read in this stub: columns keep the Columns order and only Visible
        /// shows or hides one, whereas in DevExpress VisibleIndex sets the position and -1 hides
        /// the column.
        /// </summary>
        public int VisibleIndex { get; set; } = -1;

        /// <summary>The in-place editor's settings; a check editor makes this a check box column.</summary>
        public RepositoryItem ColumnEdit
        {
            get { return _columnEdit; }
            set { _columnEdit = value; Changed(); }
        }

        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();

        private void Changed() => TreeList?.RebuildColumns();
    }

    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; } = true;

        public bool ReadOnly { get; set; }
    }
}
