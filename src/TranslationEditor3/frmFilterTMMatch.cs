using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
    /// <summary>
    /// Options of the translation memory match filters: minimum similarity in percent (1-100), case sensitive
    /// 100 % matches, comparison without special characters.
    /// </summary>
    public class frmFilterTMMatch : Form
    {
        private Label lblThreshold;
        private NumericUpDown nudThreshold;
        private CheckBox chkCaseSensitive;
        private CheckBox chkFilterSpecial;
        private Button btnOK;
        private Button btnCancel;

        public frmFilterTMMatch()
        {
            lblThreshold = new Label() { Name = "lblThreshold", Text = "Minimum similarity (%):", Location = new Point(12, 14), Size = new Size(180, 20) };
            nudThreshold = new NumericUpDown() { Name = "nudThreshold", Minimum = 1, Maximum = 100, Value = 100, Location = new Point(200, 12), Size = new Size(60, 20) };
            chkCaseSensitive = new CheckBox() { Name = "chkCaseSensitive", Text = "Case sensitive", Location = new Point(12, 42), Size = new Size(260, 24) };
            chkFilterSpecial = new CheckBox() { Name = "chkFilterSpecial", Text = "Ignore special characters", Location = new Point(12, 68), Size = new Size(260, 24) };
            btnOK = new Button() { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(116, 104), Size = new Size(75, 23) };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(197, 104), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { lblThreshold, nudThreshold, chkCaseSensitive, chkFilterSpecial, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(284, 139);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmFilterTMMatch";
            Text = "Translation memory filter";
            if (LanguageTexts.DefaultTexts != null)
                LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }

        public int Threshold { get { return (int)nudThreshold.Value; } set { nudThreshold.Value = value; } }
        public bool CaseSensitive { get { return chkCaseSensitive.Checked; } set { chkCaseSensitive.Checked = value; } }
        public bool FilterSpecial { get { return chkFilterSpecial.Checked; } set { chkFilterSpecial.Checked = value; } }
    }
}
