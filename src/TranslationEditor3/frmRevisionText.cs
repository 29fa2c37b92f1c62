using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
    /// <summary>
    /// Asks for the description of a new revision.
    /// </summary>
    public class frmRevisionText : Form
    {
        private Label lblRevisionText;
        public TextBox txtRevisionText;
        private Button btnOK;
        private Button btnCancel;

        public frmRevisionText()
        {
            lblRevisionText = new Label() { Name = "lblRevisionText", Text = "Description of the revision:", Location = new Point(12, 9), Size = new Size(360, 20) };
            txtRevisionText = new TextBox() { Name = "txtRevisionText", Location = new Point(12, 32), Size = new Size(360, 60), Multiline = true, ScrollBars = ScrollBars.Vertical };
            btnOK = new Button() { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(216, 100), Size = new Size(75, 23) };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(297, 100), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { lblRevisionText, txtRevisionText, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(384, 135);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmRevisionText";
            Text = "New revision";
            if (LanguageTexts.DefaultTexts != null)
                LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }
    }
}
