/*
 * Lets the user pick a backup file, reads its header and offers for restore only the databases the
 * file contains. The constructor disables Restore and all three checkboxes. btnFile_Click checks
 * the header, then enables and checks each box whose count or offset is positive. It then puts the
 * path into txtFile, whose TextChanged handler enables Restore. After the dialog returns, the
 * caller reads Translations, Terminology, TranslationMemory and BackupFile. m_session supplies and
 * stores the last backup directory.
 */
using System;

namespace TranslationEditor3
{
	/// <summary>
	/// Zusammenfassung für frmRestoreDatabase.
	/// </summary>
	public class frmRestoreDatabase : System.Windows.Forms.Form
	{
		/// <summary>
		/// Expected as ASCII at the start of a backup file; its length also decides how many bytes
		/// are read for the check.
		/// </summary>
		private const string m_sIdentifier = "DCCTEBACKUP";
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox chkTranslations;
		private System.Windows.Forms.CheckBox chkTerminology;
		private System.Windows.Forms.CheckBox chkTranslationMemory;
		private System.Windows.Forms.Button btnRestore;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox grpComponents;
		private System.Windows.Forms.GroupBox grpFile;
		private System.Windows.Forms.Button btnFile;
		private System.Windows.Forms.TextBox txtFile;
		private SessionData m_session;

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.chkTranslations = new System.Windows.Forms.CheckBox();
			this.chkTerminology = new System.Windows.Forms.CheckBox();
			this.chkTranslationMemory = new System.Windows.Forms.CheckBox();
			this.btnRestore = new System.Windows.Forms.Button();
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
			// btnRestore
			// 
			this.btnRestore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))); 
			this.btnRestore.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnRestore.Location = new System.Drawing.Point(77, 169);
			this.btnRestore.Name = "btnBackup";
			this.btnRestore.Size = new System.Drawing.Size(119, 36);
			this.btnRestore.TabIndex = 3;
			this.btnRestore.Text = "Restore Database";
			this.btnRestore.UseVisualStyleBackColor = true;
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
			// frmRestoreDatabase
			// 
			this.AcceptButton = this.btnRestore;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(308, 217);
			this.Controls.Add(this.grpFile);
			this.Controls.Add(this.grpComponents);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnRestore);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmRestoreDatabase";
			this.Text = "frmRestoreDatabase";
			this.grpComponents.ResumeLayout(false);
			this.grpComponents.PerformLayout();
			this.grpFile.ResumeLayout(false);
			this.grpFile.PerformLayout();
			this.ResumeLayout(false);
        }
		#endregion

        public frmRestoreDatabase(SessionData session)
        {
            InitializeComponent();
            // Runs after InitializeComponent so the controls exist to be localized, passing the
            // form name.
            Telvinia.Globalization.LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
            m_session = session;
            // Nothing can be restored until a file is chosen, and the boxes stay disabled until a
            // valid header has been read.
            btnRestore.Enabled = false;
            chkTranslations.Enabled = false;
            chkTerminology.Enabled = false;
            chkTranslationMemory.Enabled = false;
        }

        public bool Translations
        {
            get { return chkTranslations.Checked; }
        }

        public bool TranslationMemoryEnabled
        {
            // Enables and checks the box together, so passing false also clears it and
            // TranslationMemory then reads false.
            set
            {
                chkTranslationMemory.Enabled = value;
                chkTranslationMemory.Checked = value;
            }
        }
        public bool TranslationMemory
        {
            get { return chkTranslationMemory.Checked; }
        }

        public bool TerminologyEnabled
        {
            set
            {
                chkTerminology.Enabled = value;
                chkTerminology.Checked = value;
            }
        }
        public bool Terminology
        {
            get { return chkTerminology.Checked; }
        }

        public string BackupFile
        {
            get { return txtFile.Text; }
        }

        private void txtFile_TextChanged(object sender, EventArgs e)
        {
            // Restore is enabled for any non-empty path, whether set by btnFile_Click or typed
            // into the box.
            if (txtFile.Text != "")
            {
                btnRestore.Enabled = true;
            }
            else
            {
                btnRestore.Enabled = false;
            }
        }

        private void btnFile_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("select.BackupFiles") + @"|*.dtb";
            string sInitDir = m_session.UserSettings.LastBackupDirectory;
            if (sInitDir != "")
            {
                dlg.InitialDirectory = sInitDir;
            }
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;

            // Stored before the header is checked, so even a rejected file updates the start
            // directory for the next dialog.
            m_session.UserSettings.LastBackupDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);

            using (System.IO.FileStream fs = new System.IO.FileStream(dlg.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                // Header as read here, integers through BitConverter in machine byte order:
                // identifier, translation count, four skipped bytes, terminology count, four
                // skipped bytes, a length n, n skipped bytes, then the translation memory offset.
                byte[] tmp = new byte[m_sIdentifier.Length];
                fs.Read(tmp, 0, m_sIdentifier.Length);
                string s = System.Text.Encoding.ASCII.GetString(tmp);
                // A wrong identifier returns before txtFile is set, so the previous path and
                // checkbox states remain.
                if (s != m_sIdentifier)
                {
                    Telvinia.Globalization.TEMessageBox.ShowError("error.IllegalBackupFile", dlg.FileName);
                    return;
                }
                tmp = new byte[4];
                fs.Read(tmp, 0, 4);
                int nTrans = BitConverter.ToInt32(tmp, 0);
                fs.Read(tmp, 0, 4);
                fs.Read(tmp, 0, 4);
                int nTerm = BitConverter.ToInt32(tmp, 0);
                fs.Read(tmp, 0, 4);
                fs.Read(tmp, 0, 4);
                int nLen = BitConverter.ToInt32(tmp, 0);
                tmp = new byte[nLen];
                fs.Read(tmp, 0, nLen);
                tmp = new byte[4];
                fs.Read(tmp, 0, 4);
                int nOffTM = BitConverter.ToInt32(tmp, 0);
                // Example: a translation count of 5, a terminology count of 0 and an offset of 0
                // leave only Translations enabled and checked.
                chkTranslations.Enabled = (nTrans > 0);
                chkTranslations.Checked = (nTrans > 0);
                chkTerminology.Enabled = (nTerm > 0);
                chkTerminology.Checked = (nTerm > 0);
                chkTranslationMemory.Enabled = (nOffTM > 0);
                chkTranslationMemory.Checked = (nOffTM > 0);
            }
            // Set last, so TextChanged enables Restore only after the checkboxes match the new
            // file.
            txtFile.Text = dlg.FileName;
        }
    }
}
