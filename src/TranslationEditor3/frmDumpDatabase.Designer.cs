namespace TranslationEditor3
{
    partial class frmDumpDatabase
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
            this.chkTranslations = new System.Windows.Forms.CheckBox();
            this.chkTerminology = new System.Windows.Forms.CheckBox();
            this.chkTranslationMemory = new System.Windows.Forms.CheckBox();
            this.btnBackup = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpComponents = new System.Windows.Forms.GroupBox();
            this.grpFile = new System.Windows.Forms.GroupBox();
            this.btnFile = new System.Windows.Forms.Button();
            this.txtFile = new System.Windows.Forms.TextBox();
            this.grpComponents.SuspendLayout();
            this.grpFile.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkTranslations
            // 
            this.chkTranslations.AutoSize = true;
            this.chkTranslations.Location = new System.Drawing.Point(6, 19);
            this.chkTranslations.Name = "chkTranslations";
            this.chkTranslations.Size = new System.Drawing.Size(83, 17);
            this.chkTranslations.TabIndex = 0;
            this.chkTranslations.Text = "Translations";
            this.chkTranslations.UseVisualStyleBackColor = true;
            // 
            // chkTerminology
            // 
            this.chkTerminology.AutoSize = true;
            this.chkTerminology.Location = new System.Drawing.Point(6, 42);
            this.chkTerminology.Name = "chkTerminology";
            this.chkTerminology.Size = new System.Drawing.Size(91, 17);
            this.chkTerminology.TabIndex = 1;
            this.chkTerminology.Text = "Terminologies";
            this.chkTerminology.UseVisualStyleBackColor = true;
            // 
            // chkTranslationMemory
            // 
            this.chkTranslationMemory.AutoSize = true;
            this.chkTranslationMemory.Location = new System.Drawing.Point(6, 65);
            this.chkTranslationMemory.Name = "chkTranslationMemory";
            this.chkTranslationMemory.Size = new System.Drawing.Size(115, 17);
            this.chkTranslationMemory.TabIndex = 2;
            this.chkTranslationMemory.Text = "TranslationMemory";
            this.chkTranslationMemory.UseVisualStyleBackColor = true;
            // 
            // btnBackup
            // 
            this.btnBackup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBackup.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnBackup.Location = new System.Drawing.Point(77, 169);
            this.btnBackup.Name = "btnBackup";
            this.btnBackup.Size = new System.Drawing.Size(119, 36);
            this.btnBackup.TabIndex = 3;
            this.btnBackup.Text = "Backup Database";
            this.btnBackup.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(202, 169);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 36);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // grpComponents
            // 
            this.grpComponents.Controls.Add(this.chkTranslations);
            this.grpComponents.Controls.Add(this.chkTerminology);
            this.grpComponents.Controls.Add(this.chkTranslationMemory);
            this.grpComponents.Location = new System.Drawing.Point(12, 70);
            this.grpComponents.Name = "grpComponents";
            this.grpComponents.Size = new System.Drawing.Size(284, 94);
            this.grpComponents.TabIndex = 5;
            this.grpComponents.TabStop = false;
            this.grpComponents.Text = "Select databases";
            // 
            // grpFile
            // 
            this.grpFile.Controls.Add(this.btnFile);
            this.grpFile.Controls.Add(this.txtFile);
            this.grpFile.Location = new System.Drawing.Point(12, 12);
            this.grpFile.Name = "grpFile";
            this.grpFile.Size = new System.Drawing.Size(284, 52);
            this.grpFile.TabIndex = 6;
            this.grpFile.TabStop = false;
            this.grpFile.Text = "Select file";
            // 
            // btnFile
            // 
            this.btnFile.Location = new System.Drawing.Point(252, 17);
            this.btnFile.Name = "btnFile";
            this.btnFile.Size = new System.Drawing.Size(26, 23);
            this.btnFile.TabIndex = 2;
            this.btnFile.Text = "...";
            this.btnFile.UseVisualStyleBackColor = true;
            this.btnFile.Click += new System.EventHandler(this.btnFile_Click);
            // 
            // txtFile
            // 
            this.txtFile.Location = new System.Drawing.Point(6, 19);
            this.txtFile.Name = "txtFile";
            this.txtFile.Size = new System.Drawing.Size(240, 20);
            this.txtFile.TabIndex = 1;
            this.txtFile.TextChanged += new System.EventHandler(this.txtFile_TextChanged);
            // 
            // frmDumpDatabase
            // 
            this.AcceptButton = this.btnBackup;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(308, 217);
            this.Controls.Add(this.grpFile);
            this.Controls.Add(this.grpComponents);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnBackup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDumpDatabase";
            this.Text = "frmDumpDatabase";
            this.grpComponents.ResumeLayout(false);
            this.grpComponents.PerformLayout();
            this.grpFile.ResumeLayout(false);
            this.grpFile.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.CheckBox chkTranslations;
        private System.Windows.Forms.CheckBox chkTerminology;
        private System.Windows.Forms.CheckBox chkTranslationMemory;
        private System.Windows.Forms.Button btnBackup;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox grpComponents;
        private System.Windows.Forms.GroupBox grpFile;
        private System.Windows.Forms.Button btnFile;
        private System.Windows.Forms.TextBox txtFile;
    }
}
