using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
    /// <summary>
    /// Code page filter: the code pages whose characters are valid for the target text; rows with other
    /// characters are shown, or with "invert" the rows with valid characters only.
    /// </summary>
    public class frmFilterCodepage : Form
    {
        private ucCodePage ucCodePage1;
        private CheckBox chkInvert;
        private Button btnOK;
        private Button btnCancel;

        public frmFilterCodepage(Cul targetCulture)
        {
            ucCodePage1 = new ucCodePage() { Location = new Point(0, 0) };
            int h = ucCodePage1.Height;
            chkInvert = new CheckBox() { Name = "chkInvert", Text = "Invert", Location = new Point(12, h + 8), Size = new Size(200, 24) };
            btnOK = new Button() { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Size = new Size(75, 23) };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Size = new Size(75, 23) };
            int w = Math.Max(ucCodePage1.Width, 260);
            btnCancel.Location = new Point(w - 87, h + 40);
            btnOK.Location = new Point(w - 168, h + 40);
            ucCodePage1.Changed += delegate(object sender, EventArgs e) { btnOK.Enabled = ucCodePage1.Selection.Count > 0; };
            btnOK.Enabled = false;
            Controls.AddRange(new Control[] { ucCodePage1, chkInvert, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(w, h + 75);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmFilterCodepage";
            Text = "Code page filter";
            if (LanguageTexts.DefaultTexts != null)
                LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }

        public ucCodePage CodePageControl { get { return ucCodePage1; } }

        /// <summary>all characters of the selected code pages</summary>
        public Dictionary<char, bool> ValidChars
        {
            get
            {
                Dictionary<char, bool> result = new Dictionary<char, bool>();
                string chars = ucCodePage1.AllChars ?? "";
                foreach (char c in chars)
                    result[c] = true;
                return result;
            }
        }

        public bool invertSelected { get { return chkInvert.Checked; } set { chkInvert.Checked = value; } }
    }
}
