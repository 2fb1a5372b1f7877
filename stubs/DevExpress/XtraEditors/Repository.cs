// Stand-in for DevExpress.XtraEditors.Repository: editor settings shared by in-place editors. Each repository
// item makes the WinForms editor that bar edit items and tree lists show, and raises its events with that
// editor as sender.
namespace DevExpress.XtraEditors.Repository
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors.Controls;

    public abstract class RepositoryItem : Component, ISupportInitialize
    {
        public bool AutoHeight { get; set; } = true;

        public string Name { get; set; }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        /// <summary>Makes an in-place editor; <paramref name="posted"/> receives each value the user picks.</summary>
        internal abstract Control CreateEditor(Action<object> posted);

        /// <summary>Shows a value in an editor made here, without raising events.</summary>
        internal abstract void SetEditorValue(Control editor, object value);
    }

    /// <summary>Settings of editors with a text box and buttons.</summary>
    public abstract class RepositoryItemButtonEdit : RepositoryItem
    {
        public DxCollection<EditorButton> Buttons { get; } = new DxCollection<EditorButton>();

        public TextEditStyles TextEditStyle { get; set; }

        /// <summary>Text shown while the value is null.</summary>
        public string NullText { get; set; }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        public DxCollection<object> Items { get; } = new DxCollection<object>();

        /// <summary>The editor made last (null before any is made).</summary>
        public ComboBoxEdit OwnerEdit { get; private set; }

        /// <summary>Raised when the user picks an item; sender is the ComboBoxEdit.</summary>
        public event EventHandler SelectedValueChanged;

        internal void RaiseSelectedValueChanged(ComboBoxEdit editor) => SelectedValueChanged?.Invoke(editor, EventArgs.Empty);

        internal override Control CreateEditor(Action<object> posted) => OwnerEdit = new ComboBoxEdit(this, posted);

        internal override void SetEditorValue(Control editor, object value) => ((ComboBoxEdit)editor).EditValue = value;
    }

    public class RepositoryItemSpinEdit : RepositoryItem
    {
        public decimal MinValue { get; set; }

        public decimal MaxValue { get; set; } = 100;

        public bool IsFloatValue { get; set; } = true;

        /// <summary>Raised when the user changes the value; sender is the SpinEdit.</summary>
        public event EventHandler ValueChanged;

        internal void RaiseValueChanged(SpinEdit editor) => ValueChanged?.Invoke(editor, EventArgs.Empty);

        internal override Control CreateEditor(Action<object> posted) => new SpinEdit(this, posted);

        internal override void SetEditorValue(Control editor, object value) => ((SpinEdit)editor).EditValue = value;
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        /// <summary>Raised when the user toggles the box; sender is the CheckEdit.</summary>
        public event EventHandler CheckedChanged;

        internal void RaiseCheckedChanged(CheckEdit editor) => CheckedChanged?.Invoke(editor, EventArgs.Empty);

        internal override Control CreateEditor(Action<object> posted) => new CheckEdit(this, posted);

        internal override void SetEditorValue(Control editor, object value) => ((CheckEdit)editor).EditValue = value;
    }

    /// <summary>An editor whose drop-down shows <see cref="PopupControl"/>.</summary>
    public class RepositoryItemPopupContainerEdit : RepositoryItemButtonEdit
    {
        private ToolStripDropDown _dropDown;
        private Control _hosted;

        public PopupContainerControl PopupControl { get; set; }

        public bool ShowPopupCloseButton { get; set; } = true;

        /// <summary>Raised before the popup opens; sender is the editor. Cancel keeps it closed.</summary>
        public event CancelEventHandler QueryPopUp;

        /// <summary>Raised to format the edit value for display; sender is the editor.</summary>
        public event QueryDisplayTextEventHandler QueryDisplayText;

        internal string GetDisplayText(PopupContainerEdit editor, object value)
        {
            var e = new QueryDisplayTextEventArgs(value, value?.ToString() ?? string.Empty);
            QueryDisplayText?.Invoke(editor, e);
            return e.DisplayText;
        }

        internal void ShowPopup(PopupContainerEdit editor)
        {
            if (PopupControl == null)
                return;
            var e = new CancelEventArgs();
            QueryPopUp?.Invoke(editor, e);
            if (e.Cancel)
                return;
            if (_hosted != PopupControl)
            {
                // One drop-down per popup control, kept for reuse: closing it must not dispose the control.
                _hosted = PopupControl;
                _dropDown = new ToolStripDropDown { Padding = Padding.Empty };
                _dropDown.Items.Add(new ToolStripControlHost(PopupControl) { AutoSize = false, Size = PopupControl.Size, Margin = Padding.Empty, Padding = Padding.Empty });
            }
            _dropDown.Show(editor, new System.Drawing.Point(0, editor.Height));
        }

        internal override Control CreateEditor(Action<object> posted) => new PopupContainerEdit(this);

        internal override void SetEditorValue(Control editor, object value) => ((PopupContainerEdit)editor).EditValue = value;
    }
}
