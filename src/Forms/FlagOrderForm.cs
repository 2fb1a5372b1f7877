/*
 * Shows a list of muid strings and lets the user reorder it with Up and Down buttons. Callers set
 * Muids and CurrentMuid before showing the form. OnLoad copies the stored list into the list box,
 * which from then on holds the order that the Muids getter returns. Selection changes enable the
 * buttons by position, and drawing grays every entry except CurrentMuid.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

#endregion

namespace LANNOLOR.Welrilio.MapView.Forms
{
    /// <summary>
    /// Dialog box for viewing and modifying <see cref="FlagOrder"/>.
    /// </summary>
    public partial class FlagOrderForm : XtraForm
    {
        #region Enum MoveDirection

        /// <summary>
        /// Direction for <see cref="MoveItem{T}"/>.
        /// </summary>
        private enum MoveDirection
        {
            /// <summary>
            /// Up.
            /// </summary>
            Up,

            /// <summary>
            /// Down.
            /// </summary>
            Down
        }

        #endregion

        #region Fields

        /// <summary>
        /// Set through Muids and read only in OnLoad, to fill the list box.
        /// </summary>
        private List<string> _muids;

        #endregion

        #region Constructors

        /// <summary>
        /// A dialog box for viewing and modifying <see cref="FlagOrder"/>.
        /// </summary>
        public FlagOrderForm()
        {
            InitializeComponent();

            listBoxControl1.SelectedIndexChanged += ListBoxControl1_SelectedIndexChanged;
            listBoxControl1.DrawItem += ListBoxControl1_DrawItem;

            // Default list so OnLoad has a source when the caller never sets Muids.
            Muids = new List<string>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the muids to map flags into.
        /// </summary>
        /// <value>The muids of flagable objects.</value>
        public List<string> Muids
        {
            // Reads the list box, not _muids, so it yields the reordered items, but an empty list
            // before OnLoad has run.
            get
            {
                var items = listBoxControl1.Items.Cast<string>();
                return items.ToList();
            }
            set { _muids = value; }
        }

        /// <summary>
        /// Gets or sets the muid of the element currently having a flag.
        /// </summary>
        /// <value>The current muid.</value>
        public string CurrentMuid { get; set; }

        #endregion

        #region Methods

        #region Event handling

        protected override void OnLoad(EventArgs e)
        {
            listBoxControl1.Items.AddRange(_muids.Cast<object>().ToArray());
            listBoxControl1.SelectedItem = CurrentMuid;
            base.OnLoad(e);
        }

        /// <summary>
        /// Swaps the item with its neighbour: with A, B, C and index 1, Up gives B, A, C and Down
        /// gives A, C, B. Callers must keep the index in range.
        /// </summary>
        private static void MoveItem<T>(ListBoxItemCollection list, int indexToMove, MoveDirection direction)
        {
            switch (direction)
            {
                case MoveDirection.Up:
                    var itemUp = list[indexToMove - 1];
                    list[indexToMove - 1] = list[indexToMove];
                    list[indexToMove] = itemUp;
                    break;
                default:
                    var itemDown = list[indexToMove + 1];
                    list[indexToMove + 1] = list[indexToMove];
                    list[indexToMove] = itemDown;
                    break;
            }
        }

        private void ButtonUp_Click(object sender, EventArgs e)
        {
            var selectedIndex = listBoxControl1.SelectedIndex;
            // Index -1 means no selection, and index 0 has no upper neighbour.
            if (selectedIndex < 1)
                return;

            MoveItem<string>(listBoxControl1.Items, selectedIndex, MoveDirection.Up);
            // Keeps the moved item selected.
            if (listBoxControl1.SelectedIndex > 0)
                listBoxControl1.SelectedIndex--;
        }

        private void ButtonDown_Click(object sender, EventArgs e)
        {
            var selectedIndex = listBoxControl1.SelectedIndex;
            // With 3 items, index 2 is the last and cannot move down.
            if (selectedIndex < 0 || selectedIndex >= listBoxControl1.Items.Count - 1)
                return;

            MoveItem<string>(listBoxControl1.Items, selectedIndex, MoveDirection.Down);
            if (listBoxControl1.SelectedIndex < listBoxControl1.Items.Count - 1)
                listBoxControl1.SelectedIndex++;
        }

        private void ListBoxControl1_DrawItem(object sender, ListBoxDrawItemEventArgs e)
        {
            // ReferenceEquals compares identity, not text, so only the same string instance as
            // CurrentMuid keeps its normal colour.
            if (!ReferenceEquals(e.Item, CurrentMuid))
                e.Appearance.ForeColor = SystemColors.GrayText;
        }

        private void ListBoxControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            var index = ((ListBoxControl)sender).SelectedIndex;
            buttonUp.Enabled = index > 0;
            // Down stays enabled with no selection (-1) if the list has items, so ButtonDown_Click
            // rechecks the index.
            buttonDown.Enabled = index < ((ListBoxControl)sender).Items.Count - 1;
        }

        #endregion

        #endregion
    }
}
