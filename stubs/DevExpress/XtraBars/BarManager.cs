// Stand-in for DevExpress.XtraBars BarManager: its bars are ToolStrips placed in the dock controls of the
// manager's Form (a form or user control); Customize() lets the user show or hide bars and their links.
namespace DevExpress.XtraBars
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors.Repository;

    public enum BarDockStyle { Top, Bottom, Left, Right }

    /// <summary>An item placed on a bar by the designer, optionally after a separator.</summary>
    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false)
        {
        }

        public LinkPersistInfo(BarItem item, bool beginGroup)
        {
            Item = item;
            BeginGroup = beginGroup;
        }

        public BarItem Item { get; }

        public bool BeginGroup { get; }
    }

    /// <summary>A toolbar: a ToolStrip holding one link per LinkPersistInfo.</summary>
    public class Bar : Component
    {
        private bool _visible = true;

        internal readonly ToolStrip Strip = new ToolStrip { Dock = System.Windows.Forms.DockStyle.None, Stretch = false };

        public Bar()
        {
            ItemLinks = new BarItemLinkCollection(LinkKind.Bar, links => BarItemLinkCollection.Fill(Strip.Items, links));
            LinksPersistInfo.Added = info => ItemLinks.Add(info.Item).BeginGroup = info.BeginGroup;
        }

        internal BarItemLinkCollection ItemLinks { get; }

        public DxCollection<LinkPersistInfo> LinksPersistInfo { get; } = new DxCollection<LinkPersistInfo>();

        public string BarName { get; set; }

        public string Text
        {
            get { return Strip.Text; }
            set { Strip.Text = value; }
        }

        public BarDockStyle DockStyle { get; set; }

        public int DockRow { get; set; }

        public int DockCol { get; set; }

        /// <summary>
        /// Offset and FloatLocation only keep their values in this stub, and no code reads them; in
        /// DevExpress, Offset places a bar within its dock row and FloatLocation places a floating
        /// bar.
        /// </summary>
        public int Offset { get; set; }

        public Point FloatLocation { get; set; }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; Strip.Visible = value; }
        }
    }

    /// <summary>The strip along one side of the form that holds the bars docked there.</summary>
    public class BarDockControl : FlowLayoutPanel
    {
        public BarDockControl()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        protected override void OnDockChanged(EventArgs e)
        {
            base.OnDockChanged(e);
            FlowDirection = Dock == System.Windows.Forms.DockStyle.Left || Dock == System.Windows.Forms.DockStyle.Right
                ? FlowDirection.TopDown : FlowDirection.LeftToRight;
        }
    }

    /// <summary>Owns the bars of a form or user control and places them in its dock controls.</summary>
    public class BarManager : Component, ISupportInitialize
    {
        private Control _form;
        private bool _initializing;

        public BarManager()
        {
            // Only Added is handled, so removing a bar from Bars leaves its strip in its dock
            // control; DevExpress takes a removed bar off the form.
            Bars.Added = bar => PlaceBars();
        }

        public BarManager(IContainer container) : this()
        {
            container.Add(this);
        }

        public DxCollection<Bar> Bars { get; } = new DxCollection<Bar>();

        public DxCollection<BarDockControl> DockControls { get; } = new DxCollection<BarDockControl>();

        public DxCollection<BarItem> Items { get; } = new DxCollection<BarItem>();

        public DxCollection<RepositoryItem> RepositoryItems { get; } = new DxCollection<RepositoryItem>();

        public int MaxItemId { get; set; }

        /// <summary>The form or control whose dock controls show the bars.</summary>
        public Control Form
        {
            get { return _form; }
            set { _form = value; PlaceBars(); }
        }

        /// <summary>
        /// In this stub, BeginUpdate and EndUpdate only suspend and resume layout of the dock
        /// controls; DevExpress locks the manager's own updates.
        /// </summary>
        public void BeginUpdate()
        {
            foreach (var dock in DockControls)
                dock.SuspendLayout();
        }

        public void EndUpdate()
        {
            foreach (var dock in DockControls)
                dock.ResumeLayout(true);
        }

        void ISupportInitialize.BeginInit()
        {
            _initializing = true;
        }

        void ISupportInitialize.EndInit()
        {
            _initializing = false;
            PlaceBars();
        }

        /// <summary>Puts each bar in the dock control for its side, making that dock control if the form has none.</summary>
        private void PlaceBars()
        {
            if (_initializing || _form == null)
                return;
            foreach (var bar in Bars.OrderBy(b => b.DockRow).ThenBy(b => b.DockCol))
            {
                var side = bar.DockStyle == BarDockStyle.Bottom ? DockStyle.Bottom
                    : bar.DockStyle == BarDockStyle.Left ? DockStyle.Left
                    : bar.DockStyle == BarDockStyle.Right ? DockStyle.Right : DockStyle.Top;
                var dock = DockControls.FirstOrDefault(d => d.Dock == side);
                if (dock == null)
                {
                    dock = new BarDockControl { Dock = side };
                    DockControls.Add(dock);
                    _form.Controls.Add(dock);
                }
                if (bar.Strip.Parent != dock)
                    dock.Controls.Add(bar.Strip);
                bar.Strip.LayoutStyle = side == DockStyle.Left || side == DockStyle.Right
                    ? ToolStripLayoutStyle.VerticalStackWithOverflow : ToolStripLayoutStyle.HorizontalStackWithOverflow;
            }
        }

        /// <summary>Opens a dialog listing the bars and their links with check boxes for showing them.</summary>
        public void Customize()
        {
            using (var dialog = new Form { Text = "Customize toolbars", Size = new Size(320, 420), StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.SizableToolWindow })
            {
                var list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
                var entries = new List<object>();
                foreach (var bar in Bars)
                {
                    list.Items.Add(bar.Text ?? bar.BarName, bar.Visible);
                    entries.Add(bar);
                    foreach (var link in bar.ItemLinks)
                    {
                        list.Items.Add("    " + link.Item.Caption, link.Visible);
                        entries.Add(link);
                    }
                }
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                dialog.Controls.Add(list);
                dialog.Controls.Add(ok);
                dialog.AcceptButton = ok;
                if (dialog.ShowDialog(_form?.FindForm()) != DialogResult.OK)
                    return;
                for (int i = 0; i < entries.Count; i++)
                {
                    if (entries[i] is Bar bar)
                        bar.Visible = list.GetItemChecked(i);
                    else
                        ((BarItemLink)entries[i]).Visible = list.GetItemChecked(i);
                }
            }
        }
    }
}
