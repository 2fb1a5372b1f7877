// Stand-in for the DB editor module's ID selection grid (LANNOLOR.Welrilio.DbEditorCommon.Forms): a plain list
// of the MUIDs of a table to pick one from.
namespace LANNOLOR.Welrilio.DbEditorCommon.Forms
{
    using System;
    using System.Windows.Forms;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;

    public class IDSelectionGrid : UserControl
    {
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private IMUTable _table;

        public IDSelectionGrid()
        {
            Controls.Add(_list);
            _list.DoubleClick += (s, e) => CellDoubleClick?.Invoke(this, e);
        }

        /// <summary>Raised when an ID is double-clicked.</summary>
        public event EventHandler CellDoubleClick;

        /// <summary>The picked MUID, or null.</summary>
        public string SelectedID => _list.SelectedItem as string;

        /// <summary>The table whose active MUIDs are listed (reloaded on every set).</summary>
        public IMUTable Table
        {
            set
            {
                _table = value;
                _list.Items.Clear();
                if (_table != null)
                    _list.Items.AddRange(_table.GetMUIDs().ToArray());
            }
        }
    }
}
