using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.TE.Components.Search;

namespace TranslationEditor3
{
    /// <summary>
    /// Extra options of a search: whole word, whole cell, match case.
    /// </summary>
    public class ucSearchOptions : UserControl
    {
        private CheckBox chkWholeWord;
        private CheckBox chkWholeCell;
        private CheckBox chkMatchCase;

        public ucSearchOptions()
        {
            chkWholeWord = new CheckBox() { Name = "chkWholeWord", Text = "Whole word", Location = new Point(0, 0), Size = new Size(160, 22) };
            chkWholeCell = new CheckBox() { Name = "chkWholeCell", Text = "Whole cell", Location = new Point(0, 23), Size = new Size(160, 22) };
            chkMatchCase = new CheckBox() { Name = "chkMatchCase", Text = "Match case", Location = new Point(0, 46), Size = new Size(160, 22) };
            Controls.AddRange(new Control[] { chkWholeWord, chkWholeCell, chkMatchCase });
            Size = new Size(160, 70);
            Name = "ucSearchOptions";
        }

        public SearchExtraSettings Opts
        {
            get
            {
                return new SearchExtraSettings() { wholeWord = chkWholeWord.Checked, wholeCell = chkWholeCell.Checked, matchCase = chkMatchCase.Checked };
            }
            set
            {
                if (value == null)
                    return;
                chkWholeWord.Checked = value.wholeWord;
                chkWholeCell.Checked = value.wholeCell;
                chkMatchCase.Checked = value.matchCase;
            }
        }
    }
}
