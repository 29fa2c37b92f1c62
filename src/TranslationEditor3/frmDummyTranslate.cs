using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.Components;

namespace TranslationEditor3
{
    /// <summary>
    /// Settings of the dummy translation: sample text, letters or words of it, length of the dummy text
    /// relative to the source (10-500 %), whether existing translations are replaced.
    /// </summary>
    public class frmDummyTranslate : Form
    {
        public const string DefaultSample = "Lorem ipsum dolor sit amet consectetur adipiscing elit sed do eiusmod tempor incididunt ut labore et dolore magna aliqua";

        private Label lblSample;
        private TextBox txtSample;
        private RadioButton rbLetters;
        private RadioButton rbWords;
        private Label lblRunLength;
        private NumericUpDown nudRunLength;
        private CheckBox chkReplaceExisting;
        private Button btnOK;
        private Button btnCancel;

        public frmDummyTranslate(Cul source, Cul target)
        {
            lblSample = new Label() { Name = "lblSample", Text = "Sample text:", Location = new Point(12, 9), Size = new Size(360, 20) };
            txtSample = new TextBox() { Name = "txtSample", Text = DefaultSample, Location = new Point(12, 30), Size = new Size(360, 60), Multiline = true, ScrollBars = ScrollBars.Vertical };
            rbLetters = new RadioButton() { Name = "rbLetters", Text = "Letters", Location = new Point(12, 98), Size = new Size(120, 24) };
            rbWords = new RadioButton() { Name = "rbWords", Text = "Words", Location = new Point(140, 98), Size = new Size(120, 24), Checked = true };
            lblRunLength = new Label() { Name = "lblRunLength", Text = "Length (% of source):", Location = new Point(12, 131), Size = new Size(180, 20) };
            nudRunLength = new NumericUpDown() { Name = "nudRunLength", Minimum = 10, Maximum = 500, Value = 100, Location = new Point(200, 129), Size = new Size(60, 20) };
            chkReplaceExisting = new CheckBox() { Name = "chkReplaceExisting", Text = "Replace existing translations", Location = new Point(12, 158), Size = new Size(360, 24) };
            btnOK = new Button() { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(216, 194), Size = new Size(75, 23) };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(297, 194), Size = new Size(75, 23) };
            txtSample.TextChanged += delegate(object sender, EventArgs e) { btnOK.Enabled = HasLetter(txtSample.Text); };

            Controls.AddRange(new Control[] { lblSample, txtSample, rbLetters, rbWords, lblRunLength, nudRunLength, chkReplaceExisting, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(384, 229);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmDummyTranslate";
            Text = "Dummy translation";
            if (LanguageTexts.DefaultTexts != null)
                LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }

        private static bool HasLetter(string s)
        {
            foreach (char c in s)
                if (char.IsLetter(c))
                    return true;
            return false;
        }

        public string SampleText { get { return txtSample.Text; } set { txtSample.Text = value; } }
        public bool UseWords { get { return rbWords.Checked; } set { rbWords.Checked = value; rbLetters.Checked = !value; } }
        public int RunLength { get { return (int)nudRunLength.Value; } set { nudRunLength.Value = value; } }
        public bool ReplaceExisting { get { return chkReplaceExisting.Checked; } set { chkReplaceExisting.Checked = value; } }

        /// <summary>the dummy text model of the chosen settings</summary>
        public DummytranslateModelBase Model
        {
            get
            {
                if (UseWords)
                    return new DummytranslateModelWord(SampleText, RunLength, true, ReplaceExisting);
                return new DummytranslateModelLetter(SampleText, RunLength, false, ReplaceExisting);
            }
        }
    }
}
