// Stand-in for DevExpress.XtraBars bar items: every place an item is shown (a bar, a ribbon group, the quick
// access toolbar, the application menu) holds a link with its own ToolStrip item, and the item copies its
// state (caption, hint, glyph, enabled, visibility, down/checked, edit value) to all of them.
namespace DevExpress.XtraBars
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.XtraEditors.Repository;

    public enum BarItemVisibility { Always, Never }

    public enum BarItemPaintStyle { Standard, CaptionGlyph }

    public enum BarButtonStyle { Default, Check }

    public enum CheckBoxVisibility { None, BeforeText }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    /// <summary>A two-key chord (e.g. Ctrl+W, Ctrl+M) that clicks the item.</summary>
    public class BarShortcut
    {
        public BarShortcut(Keys key1, Keys key2)
        {
            Key1 = key1;
            Key2 = key2;
        }

        public Keys Key1 { get; }

        public Keys Key2 { get; }
    }

    internal enum LinkKind { Bar, Ribbon, Menu }

    /// <summary>One appearance of an item in a bar, group or menu.</summary>
    public class BarItemLink
    {
        private bool _beginGroup;
        private bool _visible = true;

        internal BarItemLink(BarItem item, BarItemLinkCollection owner)
        {
            Item = item;
            Owner = owner;
        }

        public BarItem Item { get; }

        internal BarItemLinkCollection Owner { get; }

        internal ToolStripItem Part;

        internal readonly ToolStripSeparator Separator = new ToolStripSeparator();

        internal bool Shown => _visible && Item.Visibility != BarItemVisibility.Never;

        /// <summary>Puts a separator before the link (a new column in a ribbon group).</summary>
        public bool BeginGroup
        {
            get { return _beginGroup; }
            set { _beginGroup = value; Owner.Relayout(); }
        }

        /// <summary>Shown or hidden by the user (toolbar customisation).</summary>
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; Item.UpdateLinks(); Owner.Relayout(); }
        }
    }

    /// <summary>The links of a bar, ribbon group, quick access toolbar or menu.</summary>
    public class BarItemLinkCollection : IEnumerable<BarItemLink>
    {
        private readonly List<BarItemLink> _links = new List<BarItemLink>();
        private readonly Action<BarItemLinkCollection> _layout;

        internal BarItemLinkCollection(LinkKind kind, Action<BarItemLinkCollection> layout)
        {
            Kind = kind;
            _layout = layout;
        }

        internal LinkKind Kind { get; }

        public int Count => _links.Count;

        public BarItemLink this[int index] => _links[index];

        public BarItemLink Add(BarItem item)
        {
            var link = new BarItemLink(item, this);
            _links.Add(link);
            item.Attach(link);
            Relayout();
            return link;
        }

        public void Remove(BarItemLink link)
        {
            if (!_links.Remove(link))
                return;
            link.Item.Detach(link);
            Relayout();
        }

        internal void Relayout() => _layout(this);

        /// <summary>Lays the links out in one tool strip (or drop-down) item list.</summary>
        internal static void Fill(ToolStripItemCollection target, BarItemLinkCollection links)
        {
            target.Clear();
            for (int i = 0; i < links.Count; i++)
            {
                if (links[i].BeginGroup && i > 0)
                    target.Add(links[i].Separator);
                target.Add(links[i].Part);
            }
            if (links.Count > 0)
                FixedHost.Fit(links[0].Part.Owner);
        }

        public IEnumerator<BarItemLink> GetEnumerator() => _links.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A command shown as a ToolStrip item in every bar, group or menu it is linked into.</summary>
    public abstract class BarItem : Component
    {
        private readonly List<BarItemLink> _links = new List<BarItemLink>();
        private string _caption;
        private string _hint;
        private Image _glyph;
        private Image _largeGlyph;
        private bool _enabled = true;
        private BarItemVisibility _visibility;
        private BarItemPaintStyle _paintStyle;
        private BarShortcut _shortcut;

        public ReadOnlyCollection<BarItemLink> Links => _links.AsReadOnly();

        public int Id { get; set; }

        public string Name { get; set; }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; UpdateLinks(); }
        }

        public string Hint
        {
            get { return _hint; }
            set { _hint = value; UpdateLinks(); }
        }

        public Image Glyph
        {
            get { return _glyph; }
            set { _glyph = value; UpdateLinks(); }
        }

        public Image LargeGlyph
        {
            get { return _largeGlyph; }
            set { _largeGlyph = value; UpdateLinks(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; UpdateLinks(); }
        }

        public BarItemVisibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility == value)
                    return;
                _visibility = value;
                UpdateLinks();
                foreach (var link in _links.ToArray())
                    link.Owner.Relayout();
            }
        }

        public BarItemPaintStyle PaintStyle
        {
            get { return _paintStyle; }
            set { _paintStyle = value; UpdateLinks(); }
        }

        /// <summary>Pressing the chord anywhere in the application clicks the item.</summary>
        public BarShortcut ItemShortcut
        {
            get { return _shortcut; }
            set { _shortcut = value; ShortcutFilter.Register(this); }
        }

        public event ItemClickEventHandler ItemClick;

        internal Image SmallImage => _glyph ?? _largeGlyph;

        internal void Attach(BarItemLink link)
        {
            link.Part = CreatePart(link);
            _links.Add(link);
            UpdateLink(link);
        }

        internal void Detach(BarItemLink link)
        {
            _links.Remove(link);
            link.Part.Dispose();
        }

        internal void UpdateLinks()
        {
            foreach (var link in _links)
                UpdateLink(link);
        }

        protected abstract ToolStripItem CreatePart(BarItemLink link);

        /// <summary>Copies the item's state to the link's ToolStrip item.</summary>
        internal virtual void UpdateLink(BarItemLink link)
        {
            link.Part.Enabled = _enabled;
            link.Part.ToolTipText = string.IsNullOrEmpty(_hint) ? _caption : _hint;
            link.Part.Available = link.Shown;
            link.Separator.Available = link.Shown;
        }

        /// <summary>An item with a glyph shows its caption beside it (the module's glyphs are blank placeholders here).</summary>
        internal ToolStripItemDisplayStyle DisplayStyleFor(BarItemLink link)
        {
            return SmallImage == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText;
        }

        internal virtual void PerformClick()
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }
    }

    /// <summary>A button; with ButtonStyle Check a click toggles Down before ItemClick is raised.</summary>
    public class BarButtonItem : BarItem
    {
        private bool _down;

        public BarButtonStyle ButtonStyle { get; set; }

        public bool Down
        {
            get { return _down; }
            set { _down = value; UpdateLinks(); }
        }

        protected override ToolStripItem CreatePart(BarItemLink link)
        {
            var part = link.Owner.Kind == LinkKind.Menu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();
            part.Click += (s, e) => PerformClick();
            return part;
        }

        internal override void UpdateLink(BarItemLink link)
        {
            base.UpdateLink(link);
            var part = link.Part;
            part.Text = Caption;
            part.Image = SmallImage;
            part.DisplayStyle = DisplayStyleFor(link);
            if (part is ToolStripButton button)
                button.Checked = _down;
            else
                ((ToolStripMenuItem)part).Checked = _down;
        }

        internal override void PerformClick()
        {
            if (ButtonStyle == BarButtonStyle.Check)
                Down = !Down;
            base.PerformClick();
        }
    }

    /// <summary>A check box; a click toggles Checked, which raises CheckedChanged, then ItemClick.</summary>
    public class BarCheckItem : BarItem
    {
        private bool _checked;
        private bool _syncing;

        public CheckBoxVisibility CheckBoxVisibility { get; set; }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                UpdateLinks();
                CheckedChanged?.Invoke(this, new ItemClickEventArgs(this));
            }
        }

        public event ItemClickEventHandler CheckedChanged;

        protected override ToolStripItem CreatePart(BarItemLink link)
        {
            var box = new CheckBox { BackColor = Color.Transparent };
            box.CheckedChanged += (s, e) =>
            {
                if (!_syncing && box.Checked != _checked)
                    PerformClick();
            };
            return new FixedHost(box);
        }

        internal override void UpdateLink(BarItemLink link)
        {
            base.UpdateLink(link);
            var box = (CheckBox)((ToolStripControlHost)link.Part).Control;
            _syncing = true;
            box.Text = Caption;
            box.Checked = _checked;
            _syncing = false;
            box.Size = new Size(TextRenderer.MeasureText(Caption ?? string.Empty, box.Font).Width + 24, box.Font.Height + 8);
            ((FixedHost)link.Part).Wanted = box.Size;
        }

        internal override void PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
        }
    }

    /// <summary>
    /// An editor in a bar or group: each link shows the caption and an in-place editor made by <see cref="Edit"/>.
    /// A value the user picks in an editor raises the repository item's event (sender = that editor), then
    /// becomes EditValue; setting EditValue shows it in every editor and raises EditValueChanged (sender = this item).
    /// </summary>
    public class BarEditItem : BarItem
    {
        private RepositoryItem _edit;
        private object _editValue;
        private int _width = 100;

        public RepositoryItem Edit
        {
            get { return _edit; }
            set { _edit = value; UpdateLinks(); }
        }

        public object EditValue
        {
            get { return _editValue; }
            set
            {
                if (Equals(_editValue, value))
                    return;
                _editValue = value;
                UpdateLinks();
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Width of the editor.</summary>
        public int Width
        {
            get { return _width; }
            set { _width = value; UpdateLinks(); }
        }

        public event EventHandler EditValueChanged;

        protected override ToolStripItem CreatePart(BarItemLink link)
        {
            var panel = new Panel { BackColor = Color.Transparent };
            panel.Controls.Add(new Label { ImageAlign = ContentAlignment.MiddleLeft, TextAlign = ContentAlignment.MiddleRight });
            return new FixedHost(panel);
        }

        internal override void UpdateLink(BarItemLink link)
        {
            base.UpdateLink(link);
            var host = (ToolStripControlHost)link.Part;
            var panel = host.Control;
            var label = (Label)panel.Controls[0];
            if (panel.Tag != _edit)
            {
                // The repository item changed: replace the link's in-place editor.
                if (panel.Controls.Count > 1)
                    panel.Controls[1].Dispose();
                panel.Tag = _edit;
                if (_edit != null)
                {
                    var created = _edit.CreateEditor(value => EditValue = value);
                    // Editors settle their height when their handle is made.
                    created.SizeChanged += (s, e) => Arrange((FixedHost)link.Part);
                    panel.Controls.Add(created);
                }
            }
            var editor = panel.Controls.Count > 1 ? panel.Controls[1] : null;
            if (editor != null)
                _edit.SetEditorValue(editor, _editValue);
            label.Text = Caption;
            label.Image = SmallImage;
            Arrange((FixedHost)link.Part);
        }

        /// <summary>Puts the caption (after the glyph) left of the editor and sizes the host to fit both.</summary>
        private void Arrange(FixedHost host)
        {
            if (host.Arranging)
                return;
            host.Arranging = true;
            var label = (Label)host.Control.Controls[0];
            var editor = host.Control.Controls.Count > 1 ? host.Control.Controls[1] : null;
            int labelWidth = (string.IsNullOrEmpty(label.Text) ? 0 : TextRenderer.MeasureText(label.Text, label.Font).Width + 3)
                + (label.Image == null ? 0 : 20);
            int height = editor?.Height ?? label.PreferredHeight;
            label.Bounds = new Rectangle(0, 0, labelWidth, height);
            if (editor != null)
                editor.Bounds = new Rectangle(labelWidth, 0, _width, height);
            host.Wanted = new Size(editor?.Right ?? labelWidth, height);
            host.Arranging = false;
        }
    }

    /// <summary>Hosts a control at the size it is given, so that tool strips grow to fit it.</summary>
    internal sealed class FixedHost : ToolStripControlHost
    {
        private Size _wanted;

        internal bool Arranging;

        internal FixedHost(Control control) : base(control)
        {
            AutoSize = false;
            ControlAlign = ContentAlignment.MiddleLeft;
            // The strips' font, fixed so that the control keeps its size when it moves between strips.
            control.Font = SystemFonts.MenuFont;
        }

        /// <summary>The size the control needs; layouts may squeeze Size, but preferred size stays this.</summary>
        internal Size Wanted
        {
            get { return _wanted; }
            set { _wanted = value; Size = value; Fit(Owner); }
        }

        /// <summary>A horizontal strip keeps its default height; this makes it tall enough for its hosted editors.</summary>
        internal static void Fit(ToolStrip strip)
        {
            if (strip == null || strip.Orientation != Orientation.Horizontal)
                return;
            int height = 0;
            foreach (var host in strip.Items.OfType<FixedHost>())
                height = Math.Max(height, host._wanted.Height + host.Margin.Vertical + strip.Padding.Vertical + 2);
            strip.MinimumSize = new Size(0, height);
        }

        public override Size GetPreferredSize(Size constrainingSize) => _wanted;
    }

    /// <summary>Watches key presses for the items' two-key shortcuts.</summary>
    internal sealed class ShortcutFilter : IMessageFilter
    {
        private static ShortcutFilter _instance;
        private readonly List<BarItem> _items = new List<BarItem>();
        private BarItem _pending;

        internal static void Register(BarItem item)
        {
            if (_instance == null)
            {
                _instance = new ShortcutFilter();
                Application.AddMessageFilter(_instance);
            }
            if (!_instance._items.Contains(item))
                _instance._items.Add(item);
        }

        public bool PreFilterMessage(ref Message m)
        {
            const int WM_KEYDOWN = 0x100, WM_SYSKEYDOWN = 0x104;
            if (m.Msg != WM_KEYDOWN && m.Msg != WM_SYSKEYDOWN)
                return false;
            var key = (Keys)(int)(long)m.WParam & Keys.KeyCode;
            if (key == Keys.ControlKey || key == Keys.ShiftKey || key == Keys.Menu)
                return false;
            var keyData = key | Control.ModifierKeys;
            var pending = _pending;
            _pending = null;
            if (pending != null && pending.ItemShortcut.Key2 == keyData)
            {
                pending.PerformClick();
                return true;
            }
            foreach (var item in _items)
            {
                if (item.ItemShortcut != null && item.ItemShortcut.Key1 == keyData && item.Enabled && item.Links.Count > 0)
                {
                    _pending = item;
                    return true;
                }
            }
            return false;
        }
    }
}
