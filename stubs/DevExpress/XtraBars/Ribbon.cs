// Stand-in for DevExpress.XtraBars.Ribbon, drawn with plain WinForms: the ribbon is a tab control whose pages
// hold group boxes; a group lays its item links out in columns of three ToolStrip items (a link with
// BeginGroup starts a new column). Above the tabs sit the application menu (a drop-down) and the quick
// access toolbar.
namespace DevExpress.XtraBars.Ribbon
{
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.Utils;

    public class RibbonControl : Panel
    {
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };

        public RibbonControl()
        {
            Dock = DockStyle.Top;
            // The height is fixed at 185 pixels here, whereas the DevExpress ribbon works its
            // height out from its content and style.
            Height = 185;
            var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
            top.Controls.Add(ApplicationMenu.Strip);
            top.Controls.Add(Toolbar.Strip);
            Controls.Add(_tabs);
            Controls.Add(top);
            Pages.Added = page => _tabs.TabPages.Add(page.TabPage);
            Pages.Removed = page => _tabs.TabPages.Remove(page.TabPage);
        }

        public DxCollection<RibbonPage> Pages { get; } = new DxCollection<RibbonPage>();

        public RibbonQuickAccessToolbar Toolbar { get; } = new RibbonQuickAccessToolbar();

        public ApplicationMenu ApplicationMenu { get; } = new ApplicationMenu();
    }

    /// <summary>A ribbon tab: its groups side by side.</summary>
    public class RibbonPage : System.ComponentModel.Component
    {
        private readonly FlowLayoutPanel _flow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };

        internal readonly TabPage TabPage = new TabPage();

        public RibbonPage()
        {
            TabPage.Controls.Add(_flow);
            Groups.Added = group => _flow.Controls.Add(group.Box);
            Groups.Removed = group => _flow.Controls.Remove(group.Box);
        }

        public RibbonPage(string text) : this()
        {
            Text = text;
        }

        public string Text
        {
            get { return TabPage.Text; }
            set { TabPage.Text = value; }
        }

        public DxCollection<RibbonPageGroup> Groups { get; } = new DxCollection<RibbonPageGroup>();
    }

    /// <summary>A captioned group of item links on a ribbon page.</summary>
    public class RibbonPageGroup : System.ComponentModel.Component
    {
        private const int RowsPerColumn = 3;
        private readonly FlowLayoutPanel _columns = new FlowLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false,
            Location = new Point(3, 16),
            Margin = Padding.Empty
        };

        internal readonly GroupBox Box = new GroupBox { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };

        public RibbonPageGroup()
        {
            Box.Controls.Add(_columns);
            ItemLinks = new BarItemLinkCollection(LinkKind.Ribbon, Layout);
        }

        public RibbonPageGroup(string text) : this()
        {
            Text = text;
        }

        public string Text
        {
            get { return Box.Text; }
            set { Box.Text = value; }
        }

        public BarItemLinkCollection ItemLinks { get; }

        private void Layout(BarItemLinkCollection links)
        {
            _columns.SuspendLayout();
            foreach (var old in _columns.Controls.OfType<ToolStrip>().ToList())
            {
                old.Items.Clear();
                old.Dispose();
            }
            ToolStrip column = null;
            foreach (var link in links)
            {
                if (!link.Shown)
                {
                    link.Part.Owner?.Items.Remove(link.Part);
                    continue;
                }
                if (column == null || column.Items.Count == RowsPerColumn || link.BeginGroup)
                {
                    column = new ToolStrip
                    {
                        Dock = DockStyle.None,
                        LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow,
                        GripStyle = ToolStripGripStyle.Hidden,
                        CanOverflow = false,
                        RenderMode = ToolStripRenderMode.System
                    };
                    _columns.Controls.Add(column);
                }
                column.Items.Add(link.Part);
            }
            _columns.ResumeLayout(true);
        }
    }

    /// <summary>The small toolbar above the ribbon tabs.</summary>
    public class RibbonQuickAccessToolbar : System.ComponentModel.Component
    {
        internal readonly ToolStrip Strip = new ToolStrip { Dock = DockStyle.None, GripStyle = ToolStripGripStyle.Hidden };

        public RibbonQuickAccessToolbar()
        {
            ItemLinks = new BarItemLinkCollection(LinkKind.Bar, links => BarItemLinkCollection.Fill(Strip.Items, links));
        }

        public BarItemLinkCollection ItemLinks { get; }
    }

    /// <summary>The application menu, opened from the button left of the quick access toolbar.</summary>
    public class ApplicationMenu : System.ComponentModel.Component
    {
        private readonly ToolStripDropDownButton _button = new ToolStripDropDownButton("Menu");

        internal readonly ToolStrip Strip = new ToolStrip { Dock = DockStyle.None, GripStyle = ToolStripGripStyle.Hidden };

        public ApplicationMenu()
        {
            Strip.Items.Add(_button);
            ItemLinks = new BarItemLinkCollection(LinkKind.Menu, links => BarItemLinkCollection.Fill(_button.DropDownItems, links));
        }

        /// <summary>Caption of the menu button.</summary>
        public string Text
        {
            get { return _button.Text; }
            set { _button.Text = value; }
        }

        public BarItemLinkCollection ItemLinks { get; }
    }
}
