// Stand-in for DevExpress.XtraEditors: the form base class, the list box, the popup container and the
// in-place editors (combo box, spin, check, popup) as subclasses of their WinForms counterparts.
namespace DevExpress.XtraEditors
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.LookAndFeel;
    using DevExpress.Utils;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;

    /// <summary>A plain Form with look-and-feel settings.</summary>
    public class XtraForm : Form
    {
        /// <summary>
        /// The settings are only held here and never change how the form is drawn, unlike
        /// DevExpress, where the look and feel picks the skin the form is painted with.
        /// </summary>
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
    }

    /// <summary>
    /// MapToolManager.cs names <c>TextEditStyles.DisableTextEditor</c> while importing only this namespace, so the
    /// value (of the enum in DevExpress.XtraEditors.Controls) is reachable from here too.
    /// </summary>
    public static class TextEditStyles
    {
        public const Controls.TextEditStyles DisableTextEditor = Controls.TextEditStyles.DisableTextEditor;
    }

    /// <summary>The panel a popup container editor shows in its drop-down.</summary>
    public class PopupContainerControl : Panel
    {
    }

    public delegate void ListBoxDrawItemEventHandler(object sender, ListBoxDrawItemEventArgs e);

    public class ListBoxDrawItemEventArgs : EventArgs
    {
        public ListBoxDrawItemEventArgs(object item, int index)
        {
            Item = item;
            Index = index;
        }

        public object Item { get; }

        public int Index { get; }

        /// <summary>Colours the item is drawn with; handlers may change them.</summary>
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    /// <summary>An owner-drawn ListBox whose DrawItem handlers choose each item's text colour.</summary>
    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public ListBoxControl()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            ItemHeight = Font.Height + 2;
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            ItemHeight = Font.Height + 2;
        }

        public new ListBoxItemCollection Items => (ListBoxItemCollection)base.Items;

        public new event ListBoxDrawItemEventHandler DrawItem;

        protected override ObjectCollection CreateItemCollection() => new ListBoxItemCollection(this);

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < base.Items.Count)
            {
                var item = base.Items[e.Index];
                var args = new ListBoxDrawItemEventArgs(item, e.Index);
                args.Appearance.ForeColor = (e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : ForeColor;
                DrawItem?.Invoke(this, args);
                // Only the ForeColor a handler sets is used here; DevExpress also paints with the
                // other Appearance settings, such as the back colour and font.
                using (var brush = new SolidBrush(args.Appearance.ForeColor))
                    e.Graphics.DrawString(GetItemText(item), Font, brush, e.Bounds);
            }
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Empty in this stub; in DevExpress, BeginInit and EndInit hold back updates until
        /// initialization ends.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    /// <summary>
    /// In-place combo box. EditValue is the picked item itself; a value that is not among the items is shown as
    /// its text. Unless TextEditStyle is Standard the user can only pick, not type.
    /// </summary>
    public class ComboBoxEdit : ComboBox
    {
        private readonly Action<object> _posted;
        private object _editValue;
        private bool _loading;

        internal ComboBoxEdit(RepositoryItemComboBox properties, Action<object> posted)
        {
            Properties = properties;
            _posted = posted;
            properties.Items.Changed += LoadItems;
            LoadItems();
        }

        public RepositoryItemComboBox Properties { get; }

        public object EditValue
        {
            get { return _editValue; }
            set { _editValue = value; ShowValue(); }
        }

        private void LoadItems()
        {
            _loading = true;
            BeginUpdate();
            base.Items.Clear();
            foreach (var item in Properties.Items)
                base.Items.Add(item);
            EndUpdate();
            _loading = false;
            ShowValue();
        }

        private void ShowValue()
        {
            _loading = true;
            int index = _editValue == null ? -1 : base.Items.IndexOf(_editValue);
            SelectedIndex = index;
            if (index < 0)
                Text = _editValue?.ToString() ?? Properties.NullText ?? string.Empty;
            _loading = false;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ShowValue();
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (_loading || SelectedIndex < 0)
                return;
            _editValue = SelectedItem;
            Properties.RaiseSelectedValueChanged(this);
            _posted?.Invoke(_editValue);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (Properties.TextEditStyle != DevExpress.XtraEditors.Controls.TextEditStyles.Standard)
                e.Handled = true;
            base.OnKeyPress(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Properties.Items.Changed -= LoadItems;
            base.Dispose(disposing);
        }
    }

    /// <summary>In-place number editor.</summary>
    public class SpinEdit : NumericUpDown
    {
        private readonly Action<object> _posted;
        private bool _loading = true;

        internal SpinEdit(RepositoryItemSpinEdit properties, Action<object> posted)
        {
            Properties = properties;
            _posted = posted;
            // Both bounds are taken as given, so a MinValue and MaxValue of 0 pin the value to 0,
            // whereas DevExpress treats two zero bounds as no limit at all.
            Minimum = properties.MinValue;
            Maximum = properties.MaxValue;
            DecimalPlaces = properties.IsFloatValue ? 2 : 0;
            _loading = false;
        }

        public RepositoryItemSpinEdit Properties { get; }

        public object EditValue
        {
            get { return Value; }
            set
            {
                _loading = true;
                Value = Math.Min(Maximum, Math.Max(Minimum, Convert.ToDecimal(value ?? Minimum)));
                _loading = false;
            }
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            if (_loading)
                return;
            Properties.RaiseValueChanged(this);
            _posted?.Invoke(Value);
        }
    }

    /// <summary>In-place check box.</summary>
    public class CheckEdit : CheckBox
    {
        private readonly Action<object> _posted;
        private bool _loading;

        internal CheckEdit(RepositoryItemCheckEdit properties, Action<object> posted)
        {
            Properties = properties;
            _posted = posted;
        }

        public RepositoryItemCheckEdit Properties { get; }

        public object EditValue
        {
            get { return Checked; }
            set
            {
                _loading = true;
                Checked = value is bool b && b;
                _loading = false;
            }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            if (_loading)
                return;
            Properties.RaiseCheckedChanged(this);
            _posted?.Invoke(Checked);
        }
    }

    /// <summary>In-place editor showing its value's display text and a button that opens the popup control.</summary>
    public class PopupContainerEdit : UserControl
    {
        private readonly TextBox _text = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
        private object _editValue;

        internal PopupContainerEdit(RepositoryItemPopupContainerEdit properties)
        {
            Properties = properties;
            var button = new Button { Text = "\u25BE", Dock = DockStyle.Right, Width = 22, Padding = Padding.Empty };
            button.Click += (s, e) => properties.ShowPopup(this);
            _text.Click += (s, e) => properties.ShowPopup(this);
            Controls.Add(_text);
            Controls.Add(button);
            Height = _text.PreferredHeight;
        }

        public RepositoryItemPopupContainerEdit Properties { get; }

        public object EditValue
        {
            get { return _editValue; }
            set { _editValue = value; _text.Text = Properties.GetDisplayText(this, value); }
        }
    }
}
