using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
    /// <summary>
    /// Custom flag filter: one tri-state tile per flag (import flag and flags 1-5). A selected flag must be
    /// set in a row, an inverted flag must not be set, an unselected flag is not looked at.
    /// </summary>
    public class frmFilterFlags : Form
    {
        private const int FlagCount = 6;
        private List<ucPickFlag> flags = new List<ucPickFlag>();
        private Panel pnlFlags;
        private Button btnOK;
        private Button btnCancel;

        public frmFilterFlags()
        {
            CustomFlagPaintDelegate.FlagPaintParas paras = new CustomFlagPaintDelegate.FlagPaintParas()
            {
                TileSizeclass = SizeEnum.sMenu,
                TilesPerRow = 1,
                TotalTiles = FlagCount,
                FirstTile = 0,
                LabelWidth = 260
            };
            pnlFlags = new Panel() { Location = new Point(12, 12), Size = new Size(paras.TotalWidth, paras.TotalHeight) };
            for (int i = 0; i < FlagCount; i++)
            {
                ucPickFlag flag = new ucPickFlag(i, true, paras);
                flag.StateChangedUser += HandleStateChanged;
                flags.Add(flag);
                pnlFlags.Controls.Add(flag);
            }
            int y = pnlFlags.Bottom + 12;
            int w = Math.Max(pnlFlags.Right + 12, 200);
            btnOK = new Button() { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(w - 174, y), Size = new Size(75, 23), Enabled = false };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(w - 87, y), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { pnlFlags, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(w, y + 35);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmFilterFlags";
            Text = "Custom flag filter";
            if (LanguageTexts.DefaultTexts != null)
                LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }

        private void HandleStateChanged(object sender, EventArgs e)
        {
            // a filter without any flag would show every row
            btnOK.Enabled = ActiveMask != 0 || InvertMask != 0;
        }

        public IList<ucPickFlag> Flags { get { return flags.AsReadOnly(); } }

        private long Mask(bool state)
        {
            long mask = 0;
            foreach (ucPickFlag flag in flags)
            {
                if (flag.State == state)
                    mask |= 1L << flag.DataIndex;
            }
            return mask;
        }

        /// <summary>flags that must be set</summary>
        public long ActiveMask { get { return Mask(true); } }

        /// <summary>flags that must not be set</summary>
        public long InvertMask { get { return Mask(false); } }
    }
}
