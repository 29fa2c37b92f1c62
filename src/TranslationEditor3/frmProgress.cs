/*
 * Builds a fixed-size progress dialog with no control box: a text label, one or two 0–100 bars and
 * an initially disabled Cancel button, with the window height following the bar count.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TranslationEditor3
{
    /// <summary>
    /// Modal progress window of <see cref="ProgressWorker"/> / <see cref="ProgressWorkerEx"/>: text, progress bar
    /// (a second one when two bars are asked for) and a cancel button.
    /// </summary>
    public class frmProgress : Form
    {
        public Label lblText;
        public ProgressBar barProgress;
        public ProgressBar barProgress2;
        public Button btnCancel;

        public frmProgress()
            : this(1)
        { }

        public frmProgress(int bars)
        {
            lblText = new Label() { Name = "lblText", Location = new Point(12, 9), Size = new Size(360, 34), AutoEllipsis = true };
            barProgress = new ProgressBar() { Name = "barProgress", Location = new Point(12, 46), Size = new Size(360, 20), Minimum = 0, Maximum = 100 };
            // y is the top of the next row; each extra bar moves it down 28.
            int y = 74;
            // Any count above 1 adds exactly one second bar; 0 or less still gets the first.
            if (bars > 1)
            {
                barProgress2 = new ProgressBar() { Name = "barProgress2", Location = new Point(12, y), Size = new Size(360, 20), Minimum = 0, Maximum = 100 };
                Controls.Add(barProgress2);
                y += 28;
            }
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", Location = new Point(297, y), Size = new Size(75, 23), Enabled = false };
            Controls.AddRange(new Control[] { lblText, barProgress, btnCancel });
            // Leaves 33 below the button row: one bar gives 74+33=107, two give 102+33=135.
            ClientSize = new Size(384, y + 33);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Name = "frmProgress";
            // Runs after Name is set, because Name is passed in; skipped when no default texts
            // exist.
            if (Telvinia.Globalization.LanguageTexts.DefaultTexts != null)
                Telvinia.Globalization.LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }
    }
}
