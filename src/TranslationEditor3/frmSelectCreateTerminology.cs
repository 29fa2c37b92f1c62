using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Telvinia.DbFactory;
using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
    /// <summary>
    /// Chooses the terminology file (TBX) or terminology database on the session's server to connect to the
    /// project: an existing one, or with create a new, empty one in the source language of the project.
    /// </summary>
    public class frmSelectCreateTerminology : Form
    {
        private bool create;
        private SessionData session;
        private RadioButton rbFile;
        private TextBox txtFile;
        private Button btnBrowse;
        private RadioButton rbDatabase;
        private TextBox txtDatabase;
        private Button btnOK;
        private Button btnCancel;

        public frmSelectCreateTerminology(bool create, SessionData session)
        {
            this.create = create;
            this.session = session;
            rbFile = new RadioButton() { Name = "rbFile", Text = "Terminology file:", Location = new Point(12, 13), Size = new Size(110, 20), Checked = true };
            txtFile = new TextBox() { Name = "txtFile", Location = new Point(126, 12), Size = new Size(250, 20) };
            btnBrowse = new Button() { Name = "btnBrowse", Text = "...", Location = new Point(382, 11), Size = new Size(30, 22) };
            rbDatabase = new RadioButton() { Name = "rbDatabase", Text = "Database:", Location = new Point(12, 41), Size = new Size(110, 20), Enabled = session.TEMaster != null };
            txtDatabase = new TextBox() { Name = "txtDatabase", Location = new Point(126, 40), Size = new Size(250, 20), Enabled = false };
            btnOK = new Button() { Name = "btnOK", Text = "OK", Location = new Point(256, 76), Size = new Size(75, 23), Enabled = false };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(337, 76), Size = new Size(75, 23) };
            EventHandler changed = delegate(object sender, EventArgs e)
            {
                txtFile.Enabled = btnBrowse.Enabled = rbFile.Checked;
                txtDatabase.Enabled = rbDatabase.Checked;
                btnOK.Enabled = (rbFile.Checked ? txtFile : txtDatabase).Text.Trim().Length > 0;
            };
            txtFile.TextChanged += changed;
            txtDatabase.TextChanged += changed;
            rbDatabase.CheckedChanged += changed;
            btnBrowse.Click += HandleClickBrowse;
            btnOK.Click += HandleClickOK;
            Controls.AddRange(new Control[] { rbFile, txtFile, btnBrowse, rbDatabase, txtDatabase, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(424, 111);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmSelectCreateTerminology";
            Text = create ? "Create terminology" : "Add terminology";
            if (LanguageTexts.DefaultTexts != null)
                LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }

        public ITerminology Terminology { get; private set; }

        public string FileName { get { return txtFile.Text.Trim(); } set { txtFile.Text = value; } }

        private void HandleClickBrowse(object sender, EventArgs e)
        {
            FileDialog dlg = create ? (FileDialog)new SaveFileDialog() : new OpenFileDialog();
            dlg.Filter = "TBX (*.tbx)|*.tbx|XML (*.xml)|*.xml";
            if (session.UserSettings != null)
                dlg.InitialDirectory = session.UserSettings.LastDirectory;
            if (dlg.ShowDialog(this) == DialogResult.OK)
                txtFile.Text = dlg.FileName;
        }

        private void HandleClickOK(object sender, EventArgs e)
        {
            try
            {
                Terminology = CreateOrOpen();
            }
            catch (Exception ex)
            {
                TEMessageBox.ShowError("error.GenericError", ex.Message);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// With create writes an empty TBX document, or creates a terminology database on the session's server,
        /// for the project's source culture (an existing one is not overwritten); the terminology is returned opened.
        /// </summary>
        public ITerminology CreateOrOpen()
        {
            if (rbDatabase.Checked)
            {
                string name = txtDatabase.Text.Trim();
                if (create && session.TEMaster.TerminologyExists(name))
                    throw new DataSourceException("Database exists: " + name);
                if (!create && !session.TEMaster.TerminologyExists(name))
                    throw new DataSourceException("Database not found: " + name);
                PostgresDBTerminology dbterm = new PostgresDBTerminology(session.TEMaster, name);
                if (create)
                {
                    session.TEMaster.CreateDatabase(name, TelviniaDBType.Terminology, false);
                    dbterm.PrepareTerminology(session.DataSource.EffSrcCul);
                    dbterm.Open();
                }
                return dbterm;
            }
            string file = FileName;
            if (create)
            {
                if (File.Exists(file))
                    throw new DataSourceException("File exists: " + file);
                XmlDocument doc = new XmlDocument();
                XmlElement martif = doc.CreateElement("martif");
                martif.SetAttribute("type", "TBX");
                martif.SetAttribute("xml:lang", session.DataSource.EffSrcCul.Name);
                martif.AppendChild(doc.CreateElement("martifHeader"));
                XmlElement text = doc.CreateElement("text");
                text.AppendChild(doc.CreateElement("body"));
                martif.AppendChild(text);
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
                doc.AppendChild(martif);
                doc.Save(file);
            }
            else if (!File.Exists(file))
            {
                throw new DataSourceException("File not found: " + file);
            }
            TBXTerminology term = new TBXTerminology(file);
            if (create)
                term.Open();
            return term;
        }
    }
}
