using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
    /// <summary>
    /// The choices of a file's import into a project database (IDbDataSource.ImportData): number texts kept
    /// translatable, and the compression of texts that differ only in their numbers.
    /// </summary>
    public class ucImportOptions : UserControl
    {
        private CheckBox chkKeepNumbers;
        private CheckBox chkCompress;
        private CheckBox chkCaseSensitive;
        private CheckBox chkCompressAmbiguous;

        public ucImportOptions()
        {
            chkKeepNumbers = new CheckBox() { Name = "chkKeepNumbers", Text = "Texts that are numbers are translatable", Checked = true, Location = new Point(0, 0), Size = new Size(300, 22) };
            chkCompress = new CheckBox() { Name = "chkCompress", Text = "Compress texts that differ only in numbers", Location = new Point(0, 23), Size = new Size(300, 22) };
            chkCaseSensitive = new CheckBox() { Name = "chkCaseSensitive", Text = "Case-sensitive", Checked = true, Location = new Point(16, 46), Size = new Size(284, 22) };
            chkCompressAmbiguous = new CheckBox() { Name = "chkCompressAmbiguous", Text = "Compress ambiguous texts too", Location = new Point(16, 69), Size = new Size(284, 22) };
            Controls.AddRange(new Control[] { chkKeepNumbers, chkCompress, chkCaseSensitive, chkCompressAmbiguous });
            Size = new Size(300, 92);
            Name = "ucImportOptions";
            LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }

        public bool KeepNumbers { get { return chkKeepNumbers.Checked; } }
        public bool CaseSensitive { get { return chkCaseSensitive.Checked; } }
        public bool Compress { get { return chkCompress.Checked; } }
        public bool CompressAmbiguous { get { return chkCompressAmbiguous.Checked; } }
    }
}
