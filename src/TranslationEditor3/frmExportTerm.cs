using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
    /// <summary>
    /// Host of <see cref="ucExportTerm"/>, the options of the terminology export to XLS.
    /// </summary>
    public class frmExportTerm : Form
    {
        public frmExportTerm()
        {
            Control = new ucExportTerm() { Dock = DockStyle.Fill };
            Controls.Add(Control);
            ClientSize = Control.Size;
            CancelButton = Control.CancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmExportTerm";
            Text = "Export terminology";
            if (LanguageTexts.DefaultTexts != null)
                LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }

        public new ucExportTerm Control { get; private set; }
    }
}
