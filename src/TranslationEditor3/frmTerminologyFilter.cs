using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
    /// <summary>
    /// Options of the "unused terminology" filter: filter rows with "Unwort" (not-term) entries and/or
    /// rows with unused terms.
    /// </summary>
    public class frmTerminologyFilter : Form
    {
        private CheckBox chkNotWords;
        private CheckBox chkUnusedTerms;
        private Button btnOK;
        private Button btnCancel;

        public frmTerminologyFilter()
        {
            chkNotWords = new CheckBox() { Name = "chkNotWords", Text = "Filter not-words (Unwörter)", Location = new Point(12, 12), Size = new Size(280, 24), Checked = true };
            chkUnusedTerms = new CheckBox() { Name = "chkUnusedTerms", Text = "Filter unused terms", Location = new Point(12, 40), Size = new Size(280, 24), Checked = true };
            btnOK = new Button() { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(136, 76), Size = new Size(75, 23) };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(217, 76), Size = new Size(75, 23) };
            chkNotWords.CheckedChanged += HandleCheckedChanged;
            chkUnusedTerms.CheckedChanged += HandleCheckedChanged;
            Controls.AddRange(new Control[] { chkNotWords, chkUnusedTerms, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(304, 111);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmTerminologyFilter";
            Text = "Terminology filter";
            if (LanguageTexts.DefaultTexts != null)
                LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }

        private void HandleCheckedChanged(object sender, EventArgs e)
        {
            // at least one of both has to be filtered
            btnOK.Enabled = chkNotWords.Checked || chkUnusedTerms.Checked;
        }

        public bool FilterNotWords { get { return chkNotWords.Checked; } set { chkNotWords.Checked = value; } }
        public bool FilterUnusedTerms { get { return chkUnusedTerms.Checked; } set { chkUnusedTerms.Checked = value; } }
    }
}
