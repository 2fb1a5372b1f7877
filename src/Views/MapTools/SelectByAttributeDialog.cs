/*
 * Builds a WHERE clause against one map layer's database table and passes the matching MUIDs to a
 * caller-supplied callback. The layer list comes from the active model's layer-name-to-table map,
 * and choosing a layer fills the field list with that table's columns. Operator buttons and
 * double-clicks on fields or values all go through AddTextToQuery, which inserts text at the caret
 * with spacing around it. Get Unique Values fills the value list for the selected field. Apply
 * runs the query text through GetMUIDsWhere and hands the table name, the MUIDs and the chosen
 * method to the delegate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Forms;

using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    public partial class SelectByAttributeDialog : DevExpress.XtraEditors.XtraForm
    {
        #region Delegates

        /// <summary>
        /// selectionMethod is methodComboBox.SelectedIndex, so 0 to 3 in the order the method items
        /// are added: new selection, add to selection, select from selection, remove from
        /// selection.
        /// </summary>
        public delegate void ShowSelectionDelegate(string tableName, List<string> muids, int selectionMethod);

        #endregion

        #region Fields

        MapViewPresenter _mapPresenter;
        /// <summary>
        /// Called only from applyButton_Click, once per successful query.
        /// </summary>
        ShowSelectionDelegate _showSelection;

        #endregion

        #region Construction

        public SelectByAttributeDialog(MapViewPresenter mapPresenter, ShowSelectionDelegate selectionFunction)
        {
            // Controls must exist before the combo boxes are filled below.
            InitializeComponent();
            _mapPresenter = mapPresenter;
            _showSelection = selectionFunction;

            foreach (string mapLayerName in LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.MapLayerNameToDbTableName.Keys)
            {
                layerComboBox.Items.Add(mapLayerName);
            }

            // Setting layerComboBox.SelectedIndex raises SelectedIndexChanged, which fills the
            // field list and the SELECT label, so the dialog opens ready to use. This assumes the
            // model has at least one layer name.
            methodComboBox.SelectedIndex = 0;
            layerComboBox.SelectedIndex = 0;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Inserts text at the caret, keeps tokens separated by one space, and leaves the caret
        /// after the inserted text. Any selected text is kept, not replaced. Example at the end:
        /// Text "A", caret 1, text "=" gives "A " with startSelIndex 2, then "A =" with caret 3.
        /// Example in the middle: Text "AB", caret 1 gives " = ", then "A = B" with caret 4.
        /// </summary>
        private void AddTextToQuery(string text)
        {
            //index of where the selection start
            int startSelIndex = queryTextBox.SelectionStart;

            //if text is added at the end of the textbox
            if (queryTextBox.SelectionStart == queryTextBox.Text.Length)
            {
                // Empty text gets no leading space, so a query never starts with a blank.
                if (!queryTextBox.Text.EndsWith(" ") && queryTextBox.Text != "")
                {
                    queryTextBox.Text = queryTextBox.Text + " ";
                    // The index is captured before Text is reassigned, because setting Text resets
                    // SelectionStart. It is moved past the added space so the final caret math
                    // stays right.
                    startSelIndex++;
                }
                queryTextBox.Text = queryTextBox.Text + text;
            }
            else
            {
                //if the selectionStart does not come right after an empty space
                if (queryTextBox.SelectionStart > 0
                    && queryTextBox.Text[queryTextBox.SelectionStart - 1] != ' ')
                {
                    // The else branch runs only when the caret is before the last character, so
                    // the index lookups here stay in range.
                    text = " " + text;
                }

                //if the character at the selectionStart is not an empty space
                if (queryTextBox.Text[queryTextBox.SelectionStart] != ' ')
                {
                    text = text + " ";
                }

                queryTextBox.Text = queryTextBox.Text.Insert(queryTextBox.SelectionStart, text);
            }
            // In the middle case, text already includes any added spaces, so the caret lands after
            // the trailing space.
            queryTextBox.SelectionStart = startSelIndex + text.Length;
        }

        #endregion

        #region Events

        #region Button Events

        #region Operator Buttons

        private void equalButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery("=");
            queryTextBox.Focus();
        }

        private void greaterButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery(">");
            queryTextBox.Focus();
        }

        private void lesserButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery("<");
            queryTextBox.Focus();
        }

        private void isButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery("IS");
            queryTextBox.Focus();
        }

        private void notEqualButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery("<>");
            queryTextBox.Focus();
        }

        private void greaterEqualButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery(">=");
            queryTextBox.Focus();
        }

        private void lesserEqualButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery("<=");
            queryTextBox.Focus();
        }

        /// <summary>
        /// After an insert at the end of the text the caret sits after ")". Stepping back one
        /// places it between the brackets, ready for a sub-expression.
        /// </summary>
        private void bracketsButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery("()");

            //move the cursor position of the query textfield between the two brackets
            if (queryTextBox.SelectionStart > 0)
            {
                queryTextBox.SelectionStart = queryTextBox.SelectionStart - 1;
            }
            queryTextBox.Focus();
        }

        private void likeButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery("LIKE");
            queryTextBox.Focus();
        }

        private void andButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery("AND");
            queryTextBox.Focus();
        }

        private void orButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery("OR");
            queryTextBox.Focus();
        }

        private void notButton_Click(object sender, EventArgs e)
        {
            AddTextToQuery("NOT");
            queryTextBox.Focus();
        }

        #endregion

        #region Query Buttons

        /// <summary>
        /// Lists the distinct values of the selected field, formatted so each can be pasted into
        /// the query. Strings are wrapped in single quotes. Doubles use the invariant culture so
        /// the decimal separator is always '.'. Null numbers are skipped. Domain Int32 values are
        /// shown as "value - name", for example "3 - Name". Column types other than these three
        /// leave the list empty. Any exception, including a missing field selection (SelectedItem
        /// null), shows the UniqueValueError message.
        /// </summary>
        private void uniqueValuesButton_Click(object sender, EventArgs e)
        {
            uniqueValuesListBox.Items.Clear();
            string dbTableName = LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.MapLayerNameToDbTableName[layerComboBox.Text];

            SqlFeatureLayerEx targetLayer = LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.GetDbTargetLayer(dbTableName);

            try
            {

                if (targetLayer.MuTable.Columns[fieldListBox.SelectedItem.ToString()].DbType == DbType.String)
                {
                    var uniqueValues = targetLayer.MuTable.GetDistinctStrings(fieldListBox.SelectedItem.ToString(), true);

                    foreach (string uniqueValue in uniqueValues)
                    {
                        uniqueValuesListBox.Items.Add("'" + uniqueValue + "'");
                    }
                }
                else if (targetLayer.MuTable.Columns[fieldListBox.SelectedItem.ToString()].DbType == DbType.Double)
                {
                    var uniqueValues = targetLayer.MuTable.GetDistinctDoubles(fieldListBox.SelectedItem.ToString(), true);
                    foreach (double? uniqueValue in uniqueValues)
                    {
                        if (uniqueValue != null)
                        {
                            uniqueValuesListBox.Items.Add(uniqueValue.Value.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
                else if (targetLayer.MuTable.Columns[fieldListBox.SelectedItem.ToString()].DbType == DbType.Int32)
                {
                    var uniqueValues = targetLayer.MuTable.GetDistinctInts(fieldListBox.SelectedItem.ToString(), true);
                    foreach (int? uniqueValue in uniqueValues)
                    {
                        if (uniqueValue != null)
                        {
                            string item = uniqueValue.ToString();
                            if (targetLayer.MuTable.Columns[fieldListBox.SelectedItem.ToString()].IsDomain)
                            {
                                item = item + " - " + targetLayer.MuTable.GetDomainNameFromValue(fieldListBox.SelectedItem.ToString(), uniqueValue.ToString());
                            }
                            uniqueValuesListBox.Items.Add(item);
                        }
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.UniqueValueError);
            }
        }

        #endregion

        #region Close & Apply Buttons

        /// <summary>
        /// The query text goes to GetMUIDsWhere as the WHERE part, matching selectLabel. A
        /// malformed expression, or any other failure, shows SQLExpressionError and the callback is
        /// not invoked.
        /// </summary>
        private void applyButton_Click(object sender, EventArgs e)
        {
            try
            {
                string dbTableName = LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.MapLayerNameToDbTableName[layerComboBox.Text];

                SqlFeatureLayerEx targetLayer = LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.GetDbTargetLayer(dbTableName);
                List<string> muids = targetLayer.MuTable.GetMUIDsWhere(queryTextBox.Text);
                _showSelection(dbTableName, muids, methodComboBox.SelectedIndex);
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.SQLExpressionError);
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            // With the text empty, the next AddTextToQuery call takes its end-of-text branch and
            // adds no leading space.
            queryTextBox.Text = "";
            queryTextBox.SelectionStart = 0;
        }

        #endregion

        #endregion

        #region Doubleclick Events

        private void fieldListBox_DoubleClick(object sender, EventArgs e)
        {
            if (fieldListBox.SelectedItem == null)
                return;

            AddTextToQuery(fieldListBox.SelectedItem.ToString());
            queryTextBox.Focus();
        }

        /// <summary>
        /// Inserts the chosen value into the query. For domain columns only the part before the
        /// first space is kept, so "3 - Name" becomes "3" and the query compares against the stored
        /// value, not the display name. Values from other columns are inserted exactly as listed,
        /// with quotes included for strings.
        /// </summary>
        private void uniqueValuesListBox_DoubleClick(object sender, EventArgs e)
        {
            if (uniqueValuesListBox.SelectedItem == null || fieldListBox.SelectedItem == null)
                return;

            string dbTableName = LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.MapLayerNameToDbTableName[layerComboBox.Text];

            SqlFeatureLayerEx targetLayer = LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.GetDbTargetLayer(dbTableName);

            string item;
            if (targetLayer.MuTable.Columns[fieldListBox.SelectedItem.ToString()].IsDomain)
            {
                string selectedItem = uniqueValuesListBox.SelectedItem.ToString();
                item = selectedItem.IndexOf(" ") >= 0 ? selectedItem.Substring(0, selectedItem.IndexOf(" ")) : selectedItem;
            }
            else
            {
                item = uniqueValuesListBox.SelectedItem.ToString();
            }
            
            AddTextToQuery(item);
            queryTextBox.Focus();
        }

        #endregion

        #region ComboBox Events

        /// <summary>
        /// Rebuilds the field list for the chosen layer and clears the old fields first. Derived
        /// columns are skipped. Only String, Double and Int32 columns are listed, which are the
        /// three types uniqueValuesButton_Click can format. The label shows the resolved table name
        /// so the user sees what the WHERE clause will apply to.
        /// </summary>
        private void layerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            fieldListBox.Items.Clear();

            string dbTableName = LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.MapLayerNameToDbTableName[layerComboBox.Text];

            SqlFeatureLayerEx targetLayer = LANNOLOR.Welrilio.MapView.Views.MapUtility.ActiveModel.GetDbTargetLayer(dbTableName);

            for (int i = 0; i < targetLayer.MuTable.Columns.Count; i++)
            {
                IColumnDefinition columnDefinition = targetLayer.MuTable.Columns[i];
                if (columnDefinition.IsDerived)
                    continue;

                //get all string and numeric fields
                if (columnDefinition.DbType == DbType.String
                    || columnDefinition.DbType == DbType.Double
                    || columnDefinition.DbType == DbType.Int32)
                {
                    fieldListBox.Items.Add(columnDefinition.Field);
                }
            }

            selectLabel.Text = "SELECT * FROM " + dbTableName + " WHERE";
        }
        #endregion

        #endregion
    }
}
