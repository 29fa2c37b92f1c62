/*
 * Collects backup options: whether to include translations, terminology and translation memory,
 * and a .dtb target file. The owner turns the terminology and memory options on or off through the
 * Enabled setters and reads the choices through the getters; the Backup button closes the dialog
 * with OK. Backup stays disabled until the file box holds text, and translations start checked.
 */
using System;
using System.Windows.Forms;
using Telvinia.Data.RalroRix;
using System.IO;

namespace TranslationEditor3
{
    public partial class frmDumpDatabase : Form
    {
        private SessionData m_session;

        public frmDumpDatabase(SessionData session)
        {
            InitializeComponent();
            Telvinia.Globalization.LanguageTexts.DefaultTexts.LocalizeControls(this, this.Name);

            this.m_session = session;

            btnBackup.Enabled = false;
            chkTranslations.Checked = true;
        }

        #region get module information


        public bool Translations
        {
            get 
            { 
                return chkTranslations.Checked; 
            }
        }

        /// <summary>
        /// Enabling also checks the box and disabling clears it, so a disabled component reads as
        /// not selected.
        /// </summary>
        public bool TranslationMemoryEnabled
        {
            set 
            { 
                chkTranslationMemory.Enabled = value;
                chkTranslationMemory.Checked = value;
            }
        }

        public bool TranslationMemory
        {
            get 
            { 
                return chkTranslationMemory.Checked; 
            }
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
            get 
            { 
                return chkTerminology.Checked; 
            }
        }

        public string BackupFile
        {
            get 
            { 
                return txtFile.Text; 
            }
        }
        #endregion

        /// <summary>
        /// Any non-empty text enables Backup, including hand-typed text or whitespace.
        /// </summary>
        private void txtFile_TextChanged(object sender, EventArgs e)
        {
            if (txtFile.Text != "")
                btnBackup.Enabled = true;
            else
                btnBackup.Enabled = false;
        }

        /// <summary>
        /// Starts in the stored last backup directory when there is one. A chosen file fills the
        /// text box, which enables Backup through TextChanged, and its folder becomes the stored
        /// directory; Cancel leaves both unchanged.
        /// </summary>
        private void btnFile_Click(object sender, EventArgs e)
        {
            SaveFileDialog save = new SaveFileDialog();

            save.Filter =  Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("select.BackupFiles") + "|*.dtb";

            string dir = m_session.UserSettings.LastBackupDirectory;
            if (dir != "")
                save.InitialDirectory = dir;

            if (save.ShowDialog() == DialogResult.Cancel)
                return;

            this.txtFile.Text = save.FileName;
            m_session.UserSettings.LastBackupDirectory = Path.GetDirectoryName(save.FileName);
        }
    }
}
