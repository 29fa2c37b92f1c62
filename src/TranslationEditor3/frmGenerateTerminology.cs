using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
    /// <summary>
    /// Settings for filling the terminology from the translations: languages, case sensitivity, whether
    /// the translations are taken over.
    /// </summary>
    public class frmGenerateTerminology : Form
    {
        private Label lblSource;
        private Label lblTarget;
        public ComboBox cboSource;
        public ComboBox cboTarget;
        public CheckBox chkCaseSensitive;
        public CheckBox chkTranslate;
        private Button btnOK;
        private Button btnCancel;

        public frmGenerateTerminology()
        {
            lblSource = new Label() { Name = "lblSource", Text = "Source language:", Location = new Point(12, 15), Size = new Size(120, 20) };
            cboSource = new ComboBox() { Name = "cboSource", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(140, 12), Size = new Size(180, 21) };
            lblTarget = new Label() { Name = "lblTarget", Text = "Target language:", Location = new Point(12, 42), Size = new Size(120, 20) };
            cboTarget = new ComboBox() { Name = "cboTarget", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(140, 39), Size = new Size(180, 21) };
            chkCaseSensitive = new CheckBox() { Name = "chkCaseSensitive", Text = "Case sensitive", Location = new Point(12, 68), Size = new Size(300, 24) };
            chkTranslate = new CheckBox() { Name = "chkTranslate", Text = "Take over the translations", Location = new Point(12, 92), Size = new Size(300, 24), Checked = true };
            btnOK = new Button() { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(164, 126), Size = new Size(75, 23) };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(245, 126), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { lblSource, cboSource, lblTarget, cboTarget, chkCaseSensitive, chkTranslate, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(332, 161);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmGenerateTerminology";
            Text = "Fill terminology";
        }
    }
}
