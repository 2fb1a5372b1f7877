namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    partial class SelectByAttributeDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.layerComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.methodComboBox = new System.Windows.Forms.ComboBox();
            this.fieldListBox = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.equalButton = new System.Windows.Forms.Button();
            this.isButton = new System.Windows.Forms.Button();
            this.bracketsButton = new System.Windows.Forms.Button();
            this.notButton = new System.Windows.Forms.Button();
            this.orButton = new System.Windows.Forms.Button();
            this.lesserEqualButton = new System.Windows.Forms.Button();
            this.andButton = new System.Windows.Forms.Button();
            this.likeButton = new System.Windows.Forms.Button();
            this.greaterEqualButton = new System.Windows.Forms.Button();
            this.notEqualButton = new System.Windows.Forms.Button();
            this.lesserButton = new System.Windows.Forms.Button();
            this.greaterButton = new System.Windows.Forms.Button();
            this.uniqueValuesListBox = new System.Windows.Forms.ListBox();
            this.uniqueValuesButton = new System.Windows.Forms.Button();
            this.selectLabel = new System.Windows.Forms.Label();
            this.queryTextBox = new System.Windows.Forms.TextBox();
            this.closeButton = new System.Windows.Forms.Button();
            this.applyButton = new System.Windows.Forms.Button();
            this.clearButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(33, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Layer";
            // 
            // layerComboBox
            // 
            this.layerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.layerComboBox.FormattingEnabled = true;
            this.layerComboBox.Location = new System.Drawing.Point(130, 12);
            this.layerComboBox.Name = "layerComboBox";
            this.layerComboBox.Size = new System.Drawing.Size(266, 21);
            this.layerComboBox.TabIndex = 1;
            this.layerComboBox.SelectedIndexChanged += new System.EventHandler(this.layerComboBox_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(43, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Method";
            // 
            // methodComboBox
            // 
            this.methodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.methodComboBox.FormattingEnabled = true;
            this.methodComboBox.Items.AddRange(new object[] {
            "Create new selection",
            "Add to current selection",
            "Select from current selection",
            "Remove from selection"});
            this.methodComboBox.Location = new System.Drawing.Point(130, 39);
            this.methodComboBox.Name = "methodComboBox";
            this.methodComboBox.Size = new System.Drawing.Size(266, 21);
            this.methodComboBox.TabIndex = 3;
            // 
            // fieldListBox
            // 
            this.fieldListBox.FormattingEnabled = true;
            this.fieldListBox.Location = new System.Drawing.Point(6, 18);
            this.fieldListBox.Name = "fieldListBox";
            this.fieldListBox.ScrollAlwaysVisible = true;
            this.fieldListBox.Size = new System.Drawing.Size(369, 95);
            this.fieldListBox.TabIndex = 0;
            this.fieldListBox.DoubleClick += new System.EventHandler(this.fieldListBox_DoubleClick);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.fieldListBox);
            this.groupBox1.Location = new System.Drawing.Point(15, 66);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(381, 125);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Fields";
            // 
            // equalButton
            // 
            this.equalButton.Location = new System.Drawing.Point(15, 197);
            this.equalButton.Name = "equalButton";
            this.equalButton.Size = new System.Drawing.Size(40, 23);
            this.equalButton.TabIndex = 5;
            this.equalButton.Text = "=";
            this.equalButton.UseVisualStyleBackColor = true;
            this.equalButton.Click += new System.EventHandler(this.equalButton_Click);
            // 
            // isButton
            // 
            this.isButton.Location = new System.Drawing.Point(15, 283);
            this.isButton.Name = "isButton";
            this.isButton.Size = new System.Drawing.Size(40, 23);
            this.isButton.TabIndex = 14;
            this.isButton.Text = "IS";
            this.isButton.UseVisualStyleBackColor = true;
            this.isButton.Click += new System.EventHandler(this.isButton_Click);
            // 
            // bracketsButton
            // 
            this.bracketsButton.Location = new System.Drawing.Point(61, 283);
            this.bracketsButton.Name = "bracketsButton";
            this.bracketsButton.Size = new System.Drawing.Size(40, 23);
            this.bracketsButton.TabIndex = 15;
            this.bracketsButton.Text = "( )";
            this.bracketsButton.UseVisualStyleBackColor = true;
            this.bracketsButton.Click += new System.EventHandler(this.bracketsButton_Click);
            // 
            // notButton
            // 
            this.notButton.Location = new System.Drawing.Point(107, 283);
            this.notButton.Name = "notButton";
            this.notButton.Size = new System.Drawing.Size(40, 23);
            this.notButton.TabIndex = 16;
            this.notButton.Text = "NOT";
            this.notButton.UseVisualStyleBackColor = true;
            this.notButton.Click += new System.EventHandler(this.notButton_Click);
            // 
            // orButton
            // 
            this.orButton.Location = new System.Drawing.Point(107, 254);
            this.orButton.Name = "orButton";
            this.orButton.Size = new System.Drawing.Size(40, 23);
            this.orButton.TabIndex = 13;
            this.orButton.Text = "OR";
            this.orButton.UseVisualStyleBackColor = true;
            this.orButton.Click += new System.EventHandler(this.orButton_Click);
            // 
            // lesserEqualButton
            // 
            this.lesserEqualButton.Location = new System.Drawing.Point(61, 254);
            this.lesserEqualButton.Name = "lesserEqualButton";
            this.lesserEqualButton.Size = new System.Drawing.Size(40, 23);
            this.lesserEqualButton.TabIndex = 12;
            this.lesserEqualButton.Text = "<=";
            this.lesserEqualButton.UseVisualStyleBackColor = true;
            this.lesserEqualButton.Click += new System.EventHandler(this.lesserEqualButton_Click);
            // 
            // andButton
            // 
            this.andButton.Location = new System.Drawing.Point(107, 226);
            this.andButton.Name = "andButton";
            this.andButton.Size = new System.Drawing.Size(40, 23);
            this.andButton.TabIndex = 10;
            this.andButton.Text = "AND";
            this.andButton.UseVisualStyleBackColor = true;
            this.andButton.Click += new System.EventHandler(this.andButton_Click);
            // 
            // likeButton
            // 
            this.likeButton.Location = new System.Drawing.Point(107, 197);
            this.likeButton.Name = "likeButton";
            this.likeButton.Size = new System.Drawing.Size(40, 23);
            this.likeButton.TabIndex = 7;
            this.likeButton.Text = "LIKE";
            this.likeButton.UseVisualStyleBackColor = true;
            this.likeButton.Click += new System.EventHandler(this.likeButton_Click);
            // 
            // greaterEqualButton
            // 
            this.greaterEqualButton.Location = new System.Drawing.Point(61, 226);
            this.greaterEqualButton.Name = "greaterEqualButton";
            this.greaterEqualButton.Size = new System.Drawing.Size(40, 23);
            this.greaterEqualButton.TabIndex = 9;
            this.greaterEqualButton.Text = ">=";
            this.greaterEqualButton.UseVisualStyleBackColor = true;
            this.greaterEqualButton.Click += new System.EventHandler(this.greaterEqualButton_Click);
            // 
            // notEqualButton
            // 
            this.notEqualButton.Location = new System.Drawing.Point(61, 197);
            this.notEqualButton.Name = "notEqualButton";
            this.notEqualButton.Size = new System.Drawing.Size(40, 23);
            this.notEqualButton.TabIndex = 6;
            this.notEqualButton.Text = "< >";
            this.notEqualButton.UseVisualStyleBackColor = true;
            this.notEqualButton.Click += new System.EventHandler(this.notEqualButton_Click);
            // 
            // lesserButton
            // 
            this.lesserButton.Location = new System.Drawing.Point(15, 254);
            this.lesserButton.Name = "lesserButton";
            this.lesserButton.Size = new System.Drawing.Size(40, 23);
            this.lesserButton.TabIndex = 11;
            this.lesserButton.Text = "<";
            this.lesserButton.UseVisualStyleBackColor = true;
            this.lesserButton.Click += new System.EventHandler(this.lesserButton_Click);
            // 
            // greaterButton
            // 
            this.greaterButton.Location = new System.Drawing.Point(15, 226);
            this.greaterButton.Name = "greaterButton";
            this.greaterButton.Size = new System.Drawing.Size(40, 23);
            this.greaterButton.TabIndex = 8;
            this.greaterButton.Text = ">";
            this.greaterButton.UseVisualStyleBackColor = true;
            this.greaterButton.Click += new System.EventHandler(this.greaterButton_Click);
            // 
            // uniqueValuesListBox
            // 
            this.uniqueValuesListBox.FormattingEnabled = true;
            this.uniqueValuesListBox.Location = new System.Drawing.Point(162, 197);
            this.uniqueValuesListBox.Name = "uniqueValuesListBox";
            this.uniqueValuesListBox.Size = new System.Drawing.Size(234, 134);
            this.uniqueValuesListBox.TabIndex = 18;
            this.uniqueValuesListBox.DoubleClick += new System.EventHandler(this.uniqueValuesListBox_DoubleClick);
            // 
            // uniqueValuesButton
            // 
            this.uniqueValuesButton.Location = new System.Drawing.Point(15, 312);
            this.uniqueValuesButton.Name = "uniqueValuesButton";
            this.uniqueValuesButton.Size = new System.Drawing.Size(132, 23);
            this.uniqueValuesButton.TabIndex = 17;
            this.uniqueValuesButton.Text = "Get Unique Values";
            this.uniqueValuesButton.UseVisualStyleBackColor = true;
            this.uniqueValuesButton.Click += new System.EventHandler(this.uniqueValuesButton_Click);
            // 
            // selectLabel
            // 
            this.selectLabel.AutoSize = true;
            this.selectLabel.Location = new System.Drawing.Point(12, 348);
            this.selectLabel.Name = "selectLabel";
            this.selectLabel.Size = new System.Drawing.Size(144, 13);
            this.selectLabel.TabIndex = 19;
            this.selectLabel.Text = "SELECT * FROM % WHERE";
            // 
            // queryTextBox
            // 
            this.queryTextBox.Location = new System.Drawing.Point(12, 364);
            this.queryTextBox.Multiline = true;
            this.queryTextBox.Name = "queryTextBox";
            this.queryTextBox.Size = new System.Drawing.Size(384, 87);
            this.queryTextBox.TabIndex = 20;
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(321, 457);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 23;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // applyButton
            // 
            this.applyButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.applyButton.Location = new System.Drawing.Point(240, 457);
            this.applyButton.Name = "applyButton";
            this.applyButton.Size = new System.Drawing.Size(75, 23);
            this.applyButton.TabIndex = 22;
            this.applyButton.Text = "Apply";
            this.applyButton.UseVisualStyleBackColor = true;
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // clearButton
            // 
            this.clearButton.Location = new System.Drawing.Point(159, 457);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(75, 23);
            this.clearButton.TabIndex = 21;
            this.clearButton.Text = "Clear";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // SelectByAttributeDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(408, 488);
            this.ControlBox = false;
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.applyButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.queryTextBox);
            this.Controls.Add(this.selectLabel);
            this.Controls.Add(this.uniqueValuesButton);
            this.Controls.Add(this.uniqueValuesListBox);
            this.Controls.Add(this.greaterButton);
            this.Controls.Add(this.lesserButton);
            this.Controls.Add(this.notEqualButton);
            this.Controls.Add(this.greaterEqualButton);
            this.Controls.Add(this.likeButton);
            this.Controls.Add(this.andButton);
            this.Controls.Add(this.lesserEqualButton);
            this.Controls.Add(this.orButton);
            this.Controls.Add(this.notButton);
            this.Controls.Add(this.bracketsButton);
            this.Controls.Add(this.isButton);
            this.Controls.Add(this.equalButton);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.methodComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.layerComboBox);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectByAttributeDialog";
            this.Text = "Select By Attributes";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox layerComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox methodComboBox;
        private System.Windows.Forms.ListBox fieldListBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button equalButton;
        private System.Windows.Forms.Button isButton;
        private System.Windows.Forms.Button bracketsButton;
        private System.Windows.Forms.Button notButton;
        private System.Windows.Forms.Button orButton;
        private System.Windows.Forms.Button lesserEqualButton;
        private System.Windows.Forms.Button andButton;
        private System.Windows.Forms.Button likeButton;
        private System.Windows.Forms.Button greaterEqualButton;
        private System.Windows.Forms.Button notEqualButton;
        private System.Windows.Forms.Button lesserButton;
        private System.Windows.Forms.Button greaterButton;
        private System.Windows.Forms.ListBox uniqueValuesListBox;
        private System.Windows.Forms.Button uniqueValuesButton;
        private System.Windows.Forms.Label selectLabel;
        private System.Windows.Forms.TextBox queryTextBox;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button applyButton;
        private System.Windows.Forms.Button clearButton;
    }
}
