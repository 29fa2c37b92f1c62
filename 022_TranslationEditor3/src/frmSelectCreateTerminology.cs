using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
    /// <summary>
    /// Chooses the terminology file (TBX) to connect to the project: an existing one, or with create a new,
    /// empty one in the source language of the project.
    /// </summary>
    public class frmSelectCreateTerminology : Form
    {
        private bool create;
        private SessionData session;
        private Label lblFile;
        private TextBox txtFile;
        private Button btnBrowse;
        private Button btnOK;
        private Button btnCancel;

        public frmSelectCreateTerminology(bool create, SessionData session)
        {
            this.create = create;
            this.session = session;
            lblFile = new Label() { Name = "lblFile", Text = "Terminology file:", Location = new Point(12, 15), Size = new Size(110, 20) };
            txtFile = new TextBox() { Name = "txtFile", Location = new Point(126, 12), Size = new Size(250, 20) };
            btnBrowse = new Button() { Name = "btnBrowse", Text = "...", Location = new Point(382, 11), Size = new Size(30, 22) };
            btnOK = new Button() { Name = "btnOK", Text = "OK", Location = new Point(256, 48), Size = new Size(75, 23), Enabled = false };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(337, 48), Size = new Size(75, 23) };
            txtFile.TextChanged += delegate(object sender, EventArgs e) { btnOK.Enabled = txtFile.Text.Trim().Length > 0; };
            btnBrowse.Click += HandleClickBrowse;
            btnOK.Click += HandleClickOK;
            Controls.AddRange(new Control[] { lblFile, txtFile, btnBrowse, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(424, 83);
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
        /// With create writes an empty TBX document for the project's source culture (an existing file is
        /// not overwritten); the terminology is returned opened.
        /// </summary>
        public ITerminology CreateOrOpen()
        {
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
