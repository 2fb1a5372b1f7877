namespace LANNOLOR.Welrilio.MapView.Views.MapUtility
{
    partial class SelectionLayersForm
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.btnUnselectAll = new System.Windows.Forms.Button();
            this.selectionTree = new DevExpress.XtraTreeList.TreeList();
            this.nameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.checkColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.selectionCountColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.selectAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unselectAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reverseSelectionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripMulti = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.makeSelectableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.makeNotSelectableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearSelectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.revertSelectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.layerIDNameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            ((System.ComponentModel.ISupportInitialize)(this.selectionTree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            this.contextMenuStrip.SuspendLayout();
            this.contextMenuStripMulti.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSelectAll.Location = new System.Drawing.Point(12, 266);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(73, 23);
            this.btnSelectAll.TabIndex = 1;
            this.btnSelectAll.Text = "Select all";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // btnUnselectAll
            // 
            this.btnUnselectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnUnselectAll.Location = new System.Drawing.Point(89, 266);
            this.btnUnselectAll.Name = "btnUnselectAll";
            this.btnUnselectAll.Size = new System.Drawing.Size(73, 23);
            this.btnUnselectAll.TabIndex = 2;
            this.btnUnselectAll.Text = "Un-select all";
            this.btnUnselectAll.UseVisualStyleBackColor = true;
            this.btnUnselectAll.Click += new System.EventHandler(this.btnUnselectAll_Click);
            // 
            // selectionTree
            // 
            this.selectionTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.selectionTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.nameColumn,
            this.checkColumn,
            this.selectionCountColumn,
            this.layerIDNameColumn});
            this.selectionTree.Location = new System.Drawing.Point(12, 12);
            this.selectionTree.Name = "selectionTree";
            this.selectionTree.OptionsSelection.MultiSelect = true;
            this.selectionTree.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit1});
            this.selectionTree.Size = new System.Drawing.Size(306, 245);
            this.selectionTree.TabIndex = 4;
            this.selectionTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.selectionTree_MouseDown);
            // 
            // nameColumn
            // 
            this.nameColumn.Caption = "Layer Name";
            this.nameColumn.FieldName = "Layer Name";
            this.nameColumn.MinWidth = 52;
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.OptionsColumn.AllowEdit = false;
            this.nameColumn.OptionsColumn.ReadOnly = true;
            this.nameColumn.Visible = true;
            this.nameColumn.VisibleIndex = 0;
            this.nameColumn.Width = 146;
            // 
            // checkColumn
            // 
            this.checkColumn.Caption = "Checked";
            this.checkColumn.ColumnEdit = this.repositoryItemCheckEdit1;
            this.checkColumn.FieldName = "Selectable";
            this.checkColumn.Name = "checkColumn";
            this.checkColumn.Visible = true;
            this.checkColumn.VisibleIndex = 1;
            this.checkColumn.Width = 49;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // selectionCountColumn
            // 
            this.selectionCountColumn.Caption = "Selection Count";
            this.selectionCountColumn.FieldName = "Selection Count";
            this.selectionCountColumn.Name = "selectionCountColumn";
            this.selectionCountColumn.OptionsColumn.AllowEdit = false;
            this.selectionCountColumn.OptionsColumn.ReadOnly = true;
            this.selectionCountColumn.Visible = true;
            this.selectionCountColumn.VisibleIndex = 2;
            this.selectionCountColumn.Width = 91;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectAllMenuItem,
            this.unselectAllMenuItem,
            this.reverseSelectionMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(158, 70);
            // 
            // selectAllMenuItem
            // 
            this.selectAllMenuItem.Name = "selectAllMenuItem";
            this.selectAllMenuItem.Size = new System.Drawing.Size(157, 22);
            this.selectAllMenuItem.Text = "Select all";
            this.selectAllMenuItem.Click += new System.EventHandler(this.selectAllMenuItem_Click);
            // 
            // unselectAllMenuItem
            // 
            this.unselectAllMenuItem.Name = "unselectAllMenuItem";
            this.unselectAllMenuItem.Size = new System.Drawing.Size(157, 22);
            this.unselectAllMenuItem.Text = "Clear selection";
            this.unselectAllMenuItem.Click += new System.EventHandler(this.unselectAllMenuItem_Click);
            // 
            // reverseSelectionMenuItem
            // 
            this.reverseSelectionMenuItem.Name = "reverseSelectionMenuItem";
            this.reverseSelectionMenuItem.Size = new System.Drawing.Size(157, 22);
            this.reverseSelectionMenuItem.Text = "Revert selection";
            this.reverseSelectionMenuItem.Click += new System.EventHandler(this.reverseSelectionMenuItem_Click);
            // 
            // contextMenuStripMulti
            // 
            this.contextMenuStripMulti.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.makeSelectableToolStripMenuItem,
            this.makeNotSelectableToolStripMenuItem,
            this.selectAllToolStripMenuItem,
            this.clearSelectionToolStripMenuItem,
            this.revertSelectionToolStripMenuItem});
            this.contextMenuStripMulti.Name = "contextMenuStripMulti";
            this.contextMenuStripMulti.Size = new System.Drawing.Size(180, 114);
            // 
            // makeSelectableToolStripMenuItem
            // 
            this.makeSelectableToolStripMenuItem.Name = "makeSelectableToolStripMenuItem";
            this.makeSelectableToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.makeSelectableToolStripMenuItem.Text = "Make selectable";
            this.makeSelectableToolStripMenuItem.Click += new System.EventHandler(this.makeSelectableToolStripMenuItem_Click);
            // 
            // makeNotSelectableToolStripMenuItem
            // 
            this.makeNotSelectableToolStripMenuItem.Name = "makeNotSelectableToolStripMenuItem";
            this.makeNotSelectableToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.makeNotSelectableToolStripMenuItem.Text = "Make not selectable";
            this.makeNotSelectableToolStripMenuItem.Click += new System.EventHandler(this.makeNotSelectableToolStripMenuItem_Click);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            this.selectAllToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.selectAllToolStripMenuItem.Text = "Select all";
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
            // 
            // clearSelectionToolStripMenuItem
            // 
            this.clearSelectionToolStripMenuItem.Name = "clearSelectionToolStripMenuItem";
            this.clearSelectionToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.clearSelectionToolStripMenuItem.Text = "Clear selection";
            this.clearSelectionToolStripMenuItem.Click += new System.EventHandler(this.clearSelectionToolStripMenuItem_Click);
            // 
            // revertSelectionToolStripMenuItem
            // 
            this.revertSelectionToolStripMenuItem.Name = "revertSelectionToolStripMenuItem";
            this.revertSelectionToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.revertSelectionToolStripMenuItem.Text = "Revert selection";
            this.revertSelectionToolStripMenuItem.Click += new System.EventHandler(this.revertSelectionToolStripMenuItem_Click);
            // 
            // layerIDNameColumn
            // 
            this.layerIDNameColumn.FieldName = "layerIDName";
            this.layerIDNameColumn.Name = "layerIDNameColumn";
            // 
            // SelectionLayersForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(330, 300);
            this.Controls.Add(this.selectionTree);
            this.Controls.Add(this.btnUnselectAll);
            this.Controls.Add(this.btnSelectAll);
            this.Name = "SelectionLayersForm";
            this.Size = new System.Drawing.Size(330, 300);
            ((System.ComponentModel.ISupportInitialize)(this.selectionTree)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            this.contextMenuStrip.ResumeLayout(false);
            this.contextMenuStripMulti.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnSelectAll;
        private System.Windows.Forms.Button btnUnselectAll;
        private DevExpress.XtraTreeList.TreeList selectionTree;
        private DevExpress.XtraTreeList.Columns.TreeListColumn nameColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn checkColumn;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private DevExpress.XtraTreeList.Columns.TreeListColumn selectionCountColumn;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem selectAllMenuItem;
        private System.Windows.Forms.ToolStripMenuItem unselectAllMenuItem;
        private System.Windows.Forms.ToolStripMenuItem reverseSelectionMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripMulti;
        private System.Windows.Forms.ToolStripMenuItem makeSelectableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem makeNotSelectableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearSelectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem revertSelectionToolStripMenuItem;
        private DevExpress.XtraTreeList.Columns.TreeListColumn layerIDNameColumn;

    }
}
