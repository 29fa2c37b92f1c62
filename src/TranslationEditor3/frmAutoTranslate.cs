using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.AutoTranslation;
using Telvinia.Globalization;

namespace TranslationEditor3
{
    /// <summary>
    /// Settings of the automatic translation: the service, whether existing translations are replaced;
    /// shows the number of characters that will be sent.
    /// </summary>
    public class frmAutoTranslate : Form
    {
        private Label lblService;
        private ComboBox cboService;
        private CheckBox chkReplaceExisting;
        private Label lblCharacters;
        private Button btnOK;
        private Button btnCancel;
        private Func<bool, long> countCharacters;

        public AutoTranslation at;

        public frmAutoTranslate(SessionData session, long totalCharacters, Func<bool, long> countCharacters)
        {
            this.countCharacters = countCharacters;
            at = new AutoTranslation(session.DataSource.EffSrcCul, session.DataSource.EffTgtCul);

            lblService = new Label() { Name = "lblService", Text = "Service:", Location = new Point(12, 15), Size = new Size(100, 20) };
            cboService = new ComboBox() { Name = "cboService", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 12), Size = new Size(200, 21) };
            foreach (TranslationServices s in Enum.GetValues(typeof(TranslationServices)))
                cboService.Items.Add(s);
            cboService.SelectedIndex = 0;
            chkReplaceExisting = new CheckBox() { Name = "chkReplaceExisting", Text = "Replace existing translations", Location = new Point(12, 44), Size = new Size(308, 24) };
            lblCharacters = new Label() { Name = "lblCharacters", Location = new Point(12, 74), Size = new Size(308, 20) };
            btnOK = new Button() { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(164, 104), Size = new Size(75, 23) };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(245, 104), Size = new Size(75, 23) };
            chkReplaceExisting.CheckedChanged += delegate(object sender, EventArgs e) { UpdateCharacters(); };

            Controls.AddRange(new Control[] { lblService, cboService, chkReplaceExisting, lblCharacters, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(332, 139);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmAutoTranslate";
            Text = "Automatic translation";
            if (LanguageTexts.DefaultTexts != null)
                LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
            TotalCharacters = totalCharacters;
            UpdateCharacters();
        }

        public long TotalCharacters { get; private set; }

        private void UpdateCharacters()
        {
            if (countCharacters != null)
                TotalCharacters = countCharacters(ReplaceExistingTexts());
            lblCharacters.Text = TotalCharacters.ToString() + " characters";
        }

        public TranslationServices SelectedService
        {
            get { return (TranslationServices)cboService.SelectedItem; }
            set { cboService.SelectedItem = value; }
        }

        public bool ReplaceExistingTexts()
        {
            return chkReplaceExisting.Checked;
        }

        public void SetReplaceExistingTexts(bool replace)
        {
            chkReplaceExisting.Checked = replace;
        }
    }
}
