// Stand-in for DevExpress.XtraEditors.Controls: editor settings, the list box's item collection and the
// display-text event of the popup editor.
namespace DevExpress.XtraEditors.Controls
{
    using System;
    using System.Windows.Forms;

    /// <summary>Whether the user may type in a text-based editor (only Standard allows it).</summary>
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public enum ButtonPredefines { Combo }

    /// <summary>A button drawn in an editor; the stand-in editors draw their own drop-down button.</summary>
    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public ButtonPredefines Kind { get; }
    }

    /// <summary>The items of a <see cref="ListBoxControl"/>.</summary>
    public class ListBoxItemCollection : ListBox.ObjectCollection
    {
        internal ListBoxItemCollection(ListBox owner) : base(owner)
        {
        }
    }

    public delegate void QueryDisplayTextEventHandler(object sender, QueryDisplayTextEventArgs e);

    public class QueryDisplayTextEventArgs : EventArgs
    {
        public QueryDisplayTextEventArgs(object editValue, string displayText)
        {
            EditValue = editValue;
            DisplayText = displayText;
        }

        public object EditValue { get; }

        public string DisplayText { get; set; }
    }
}
