namespace TranslationEditor3
{
    partial class frmAutoGenerateTerminology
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
            this.rbuttonCurrentTranslation = new System.Windows.Forms.RadioButton();
            this.rbuttonCurrentTM = new System.Windows.Forms.RadioButton();
            this.rbuttonSimpleExcel = new System.Windows.Forms.RadioButton();
            this.gbSettings = new System.Windows.Forms.GroupBox();
            this.rbuttonCopyCurrentTranslation = new System.Windows.Forms.RadioButton();
            this.lblPath = new System.Windows.Forms.Label();
            this.btChooseExcelfile = new System.Windows.Forms.Button();
            this.tbPathToExcelFile = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gbSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbuttonCurrentTranslation
            // 
            this.rbuttonCurrentTranslation.AutoSize = true;
            this.rbuttonCurrentTranslation.Location = new System.Drawing.Point(22, 49);
            this.rbuttonCurrentTranslation.Name = "rbuttonCurrentTranslation";
            this.rbuttonCurrentTranslation.Size = new System.Drawing.Size(110, 17);
            this.rbuttonCurrentTranslation.TabIndex = 1;
            this.rbuttonCurrentTranslation.Text = "Current translation";
            this.rbuttonCurrentTranslation.UseVisualStyleBackColor = true;
            this.rbuttonCurrentTranslation.CheckedChanged += new System.EventHandler(this.rbuttonCurrentTranslation_CheckedChanged);
            // 
            // rbuttonCurrentTM
            // 
            this.rbuttonCurrentTM.AutoSize = true;
            this.rbuttonCurrentTM.Location = new System.Drawing.Point(22, 73);
            this.rbuttonCurrentTM.Name = "rbuttonCurrentTM";
            this.rbuttonCurrentTM.Size = new System.Drawing.Size(117, 17);
            this.rbuttonCurrentTM.TabIndex = 2;
            this.rbuttonCurrentTM.Text = "Translation Memory";
            this.rbuttonCurrentTM.UseVisualStyleBackColor = true;
            this.rbuttonCurrentTM.CheckedChanged += new System.EventHandler(this.rbuttonCurrentTM_CheckedChanged);
            // 
            // rbuttonSimpleExcel
            // 
            this.rbuttonSimpleExcel.AutoSize = true;
            this.rbuttonSimpleExcel.Location = new System.Drawing.Point(22, 97);
            this.rbuttonSimpleExcel.Name = "rbuttonSimpleExcel";
            this.rbuttonSimpleExcel.Size = new System.Drawing.Size(85, 17);
            this.rbuttonSimpleExcel.TabIndex = 3;
            this.rbuttonSimpleExcel.Text = "Simple Excel";
            this.rbuttonSimpleExcel.UseVisualStyleBackColor = true;
            this.rbuttonSimpleExcel.CheckedChanged += new System.EventHandler(this.rbuttonSimpleExcel_CheckedChanged);
            // 
            // gbSettings
            // 
            this.gbSettings.Controls.Add(this.rbuttonCopyCurrentTranslation);
            this.gbSettings.Controls.Add(this.lblPath);
            this.gbSettings.Controls.Add(this.btChooseExcelfile);
            this.gbSettings.Controls.Add(this.tbPathToExcelFile);
            this.gbSettings.Controls.Add(this.rbuttonCurrentTranslation);
            this.gbSettings.Controls.Add(this.rbuttonSimpleExcel);
            this.gbSettings.Controls.Add(this.rbuttonCurrentTM);
            this.gbSettings.Location = new System.Drawing.Point(12, 12);
            this.gbSettings.Name = "gbSettings";
            this.gbSettings.Size = new System.Drawing.Size(329, 170);
            this.gbSettings.TabIndex = 0;
            this.gbSettings.TabStop = false;
            this.gbSettings.Text = "Settings";
            // 
            // rbuttonCopyCurrentTranslation
            // 
            this.rbuttonCopyCurrentTranslation.AutoSize = true;
            this.rbuttonCopyCurrentTranslation.Checked = true;
            this.rbuttonCopyCurrentTranslation.Location = new System.Drawing.Point(22, 26);
            this.rbuttonCopyCurrentTranslation.Name = "rbuttonCopyCurrentTranslation";
            this.rbuttonCopyCurrentTranslation.Size = new System.Drawing.Size(204, 17);
            this.rbuttonCopyCurrentTranslation.TabIndex = 0;
            this.rbuttonCopyCurrentTranslation.TabStop = true;
            this.rbuttonCopyCurrentTranslation.Text = "Copy current translation to terminology";
            this.rbuttonCopyCurrentTranslation.UseVisualStyleBackColor = true;
            this.rbuttonCopyCurrentTranslation.CheckedChanged += new System.EventHandler(this.rbuttonCopyCurrentTranslation_CheckedChanged);
            // 
            // lblPath
            // 
            this.lblPath.AutoSize = true;
            this.lblPath.Location = new System.Drawing.Point(22, 103);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(0, 13);
            this.lblPath.TabIndex = 5;
            // 
            // btChooseExcelfile
            // 
            this.btChooseExcelfile.Enabled = false;
            this.btChooseExcelfile.Location = new System.Drawing.Point(299, 121);
            this.btChooseExcelfile.Name = "btChooseExcelfile";
            this.btChooseExcelfile.Size = new System.Drawing.Size(24, 23);
            this.btChooseExcelfile.TabIndex = 5;
            this.btChooseExcelfile.Text = "...";
            this.btChooseExcelfile.UseVisualStyleBackColor = true;
            this.btChooseExcelfile.Click += new System.EventHandler(this.btChooseExcelfile_Click);
            // 
            // tbPathToExcelFile
            // 
            this.tbPathToExcelFile.Enabled = false;
            this.tbPathToExcelFile.Location = new System.Drawing.Point(22, 121);
            this.tbPathToExcelFile.Name = "tbPathToExcelFile";
            this.tbPathToExcelFile.Size = new System.Drawing.Size(271, 20);
            this.tbPathToExcelFile.TabIndex = 4;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(156, 197);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(252, 197);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmAutoGenerateTerminology
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(353, 234);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.gbSettings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAutoGenerateTerminology";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Generate Terminology";
            this.gbSettings.ResumeLayout(false);
            this.gbSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RadioButton rbuttonCurrentTranslation;
        private System.Windows.Forms.RadioButton rbuttonCurrentTM;
        private System.Windows.Forms.RadioButton rbuttonSimpleExcel;
        private System.Windows.Forms.GroupBox gbSettings;
        private System.Windows.Forms.Button btChooseExcelfile;
        private System.Windows.Forms.TextBox tbPathToExcelFile;
        private System.Windows.Forms.Label lblPath;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.RadioButton rbuttonCopyCurrentTranslation;
    }
}
