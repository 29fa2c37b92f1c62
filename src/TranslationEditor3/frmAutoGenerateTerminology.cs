/*
 * Lets the user pick one of four terminology sources and, for the spreadsheet source, browse to a
 * file. Each radio button's CheckedChanged handler records its choice in m_ButtonSelection, and
 * the browse button stores the chosen full path in m_Excelpath. Both values are exposed through
 * Selection and Excelpath once the dialog closes. The session is kept only so the browse dialog
 * can start in, and then update, the user's last directory.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Telvinia.Globalization;
using System.IO;

namespace TranslationEditor3
{
    public partial class frmAutoGenerateTerminology : Form
    {
        private SessionData m_session;
        public string Excelpath
        {
            get { return m_Excelpath; }
            set { m_Excelpath = value; }
        }

        public ButtonSelection Selection
        {
            get { return m_ButtonSelection; }
            set { m_ButtonSelection = value; }
        }
        private ButtonSelection m_ButtonSelection;
        private string m_Excelpath;
        /// <summary>
        /// The numbering starts at zero with CopyCurrentTranslation, the value the constructor
        /// assigns.
        /// </summary>
        public enum ButtonSelection
        {
            CopyCurrentTranslation = 0,
            CurrentTranslation,
            TM,
            SimpleExcel,
        }
        
        public frmAutoGenerateTerminology(SessionData session)
        {
            m_session = session;
            InitializeComponent();
            // Runs after InitializeComponent because the controls must already exist to be
            // localized under the form's Name.
            LanguageTexts.DefaultTexts.LocalizeControls(this, this.Name);
            // Matches the designer, where the copy option is the radio button initially checked.
            m_ButtonSelection = ButtonSelection.CopyCurrentTranslation;
            // Read-only, so m_Excelpath is filled only by the browse button and not by typing.
            tbPathToExcelFile.ReadOnly = true;
        }
       
        private void rbuttonCopyCurrentTranslation_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both the button being unchecked and the one being checked,
            // so only the newly checked button writes the selection.
            if (rbuttonCopyCurrentTranslation.Checked == true)
            {
                m_ButtonSelection = ButtonSelection.CopyCurrentTranslation;
            }
        }

        private void rbuttonCurrentTranslation_CheckedChanged(object sender, EventArgs e)
        {
            if (rbuttonCurrentTranslation.Checked == true)
            {
                m_ButtonSelection = ButtonSelection.CurrentTranslation;
            }
        }

        private void btChooseExcelfile_Click(object sender, EventArgs e)
        {
            OpenFileDialog VersionfilesOpenFileDlg = new OpenFileDialog();
            // The filter alternates display text and pattern, giving two entries: one for .xlsx
            // and one for .xls.
            VersionfilesOpenFileDlg.Filter = LanguageTexts.DefaultTexts.GetText("select.XLSXFiles") + "|*.xlsx|" + LanguageTexts.DefaultTexts.GetText("select.XLSFiles") + "|*.xls";
            VersionfilesOpenFileDlg.RestoreDirectory = true;
            VersionfilesOpenFileDlg.InitialDirectory = m_session.UserSettings.LastDirectory;

            // On cancel, the path, text box and last directory all stay unchanged.
            if (VersionfilesOpenFileDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            m_session.UserSettings.LastDirectory = Path.GetDirectoryName(VersionfilesOpenFileDlg.FileName);

            tbPathToExcelFile.Text = Path.GetFullPath(VersionfilesOpenFileDlg.FileName);
            m_Excelpath = Path.GetFullPath(VersionfilesOpenFileDlg.FileName);
        }

        /// <summary>
        /// Toggles the path controls both ways, so they are enabled only while the spreadsheet
        /// option is checked.
        /// </summary>
        private void rbuttonSimpleExcel_CheckedChanged(object sender, EventArgs e)
        {
            if (rbuttonSimpleExcel.Checked == true)
            {
                m_ButtonSelection = ButtonSelection.SimpleExcel;
                tbPathToExcelFile.Enabled = true;
                btChooseExcelfile.Enabled = true;
            }
            else
            {
                tbPathToExcelFile.Enabled = false;
                btChooseExcelfile.Enabled = false;
            }
        }

        private void rbuttonCurrentTM_CheckedChanged(object sender, EventArgs e)
        {
            if (rbuttonCurrentTM.Checked == true)
            {
                m_ButtonSelection = ButtonSelection.TM;
            }
        }
    }
}
