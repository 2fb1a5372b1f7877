#region Using directives

using System;
using System.Windows.Forms;
using System.ComponentModel;

#endregion

namespace LANNOLOR.Welrilio.MapView.Forms
{
    /// <summary>
    ///  loadpoint connection form
    /// </summary>
    public partial class LoadPointConnectionForm : Form
    {
        #region Private readonly fields
        private readonly string _initChainage;
        #endregion Private readonly fields

        #region Constructors (1)
        /// <summary>
        /// LoadPoint connection form constructor
        /// </summary>
        /// <param name="initChainage"></param>
        public LoadPointConnectionForm(string initChainage)
        {
            InitializeComponent();
            _initChainage = initChainage;
        }
        #endregion Constructors

        #region Protected methods (1)

        /// <summary>
        /// OnLoad
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // The start box is filled on load rather than in the constructor, and before
            // base.OnLoad raises the Load event.
            textBoxStartChainage.Text = _initChainage;
            base.OnLoad(e);
        }
        #endregion Protected methods

        #region Public methods

        /// <summary>
        /// Get connection information.
        /// </summary>
        /// <param name="startChainage"></param>
        /// <param name="endChainage"></param>
        public void GetConnectionInfo(out string startChainage, out string endChainage)
        {
            // Both values come back as the raw box text, not parsed numbers.
            startChainage = textBoxStartChainage.Text;
            endChainage = textBoxEndChainage.Text;
        }
        #endregion Public methods

        #region Private event handlers (3)

        private void textBoxChainage_Validating(object sender, CancelEventArgs e)
        {
            double ratio;
            // Keeps focus in the chainage box until its text parses as a double; the parsed number
            // itself is discarded.
            e.Cancel = !double.TryParse(((TextBox)sender).Text, out ratio);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // OK sets the result in code; unlike Cancel, the designer gives this button no
            // DialogResult.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        #endregion Private event handlers
    }
}
