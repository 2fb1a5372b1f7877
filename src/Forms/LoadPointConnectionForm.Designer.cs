namespace LANNOLOR.Welrilio.MapView.Forms
{
    partial class LoadPointConnectionForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxConnectLink = new System.Windows.Forms.GroupBox();
            this.labelEnd = new System.Windows.Forms.Label();
            this.labelStart = new System.Windows.Forms.Label();
            this.textBoxEndChainage = new System.Windows.Forms.TextBox();
            this.textBoxStartChainage = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.groupBoxConnectLink.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxConnectLink
            // 
            this.groupBoxConnectLink.Controls.Add(this.labelEnd);
            this.groupBoxConnectLink.Controls.Add(this.labelStart);
            this.groupBoxConnectLink.Controls.Add(this.textBoxEndChainage);
            this.groupBoxConnectLink.Controls.Add(this.textBoxStartChainage);
            this.groupBoxConnectLink.Location = new System.Drawing.Point(15, 20);
            this.groupBoxConnectLink.Name = "groupBoxConnectLink";
            this.groupBoxConnectLink.Size = new System.Drawing.Size(322, 79);
            this.groupBoxConnectLink.TabIndex = 0;
            this.groupBoxConnectLink.TabStop = false;
            this.groupBoxConnectLink.Text = "Connect load point to link";
            // 
            // labelEnd
            // 
            this.labelEnd.AutoSize = true;
            this.labelEnd.Location = new System.Drawing.Point(165, 43);
            this.labelEnd.Name = "labelEnd";
            this.labelEnd.Size = new System.Drawing.Size(29, 13);
            this.labelEnd.TabIndex = 5;
            this.labelEnd.Text = "End:";
            // 
            // labelStart
            // 
            this.labelStart.AutoSize = true;
            this.labelStart.Location = new System.Drawing.Point(15, 43);
            this.labelStart.Name = "labelStart";
            this.labelStart.Size = new System.Drawing.Size(32, 13);
            this.labelStart.TabIndex = 4;
            this.labelStart.Text = "Start:";
            // 
            // textBoxEndChainage
            // 
            this.textBoxEndChainage.Location = new System.Drawing.Point(200, 39);
            this.textBoxEndChainage.Name = "textBoxEndChainage";
            this.textBoxEndChainage.Size = new System.Drawing.Size(90, 20);
            this.textBoxEndChainage.TabIndex = 3;
            this.textBoxEndChainage.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxChainage_Validating);
            // 
            // textBoxStartChainage
            // 
            this.textBoxStartChainage.Location = new System.Drawing.Point(51, 39);
            this.textBoxStartChainage.Name = "textBoxStartChainage";
            this.textBoxStartChainage.Size = new System.Drawing.Size(90, 20);
            this.textBoxStartChainage.TabIndex = 2;
            this.textBoxStartChainage.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxChainage_Validating);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(70, 112);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(201, 112);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // LoadPointConnectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(349, 153);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.groupBoxConnectLink);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadPointConnectionForm";
            this.Text = "LoadPointConnectionForm";
            this.groupBoxConnectLink.ResumeLayout(false);
            this.groupBoxConnectLink.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxConnectLink;
        private System.Windows.Forms.TextBox textBoxStartChainage;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label labelEnd;
        private System.Windows.Forms.Label labelStart;
        private System.Windows.Forms.TextBox textBoxEndChainage;
    }
}
