/*
 * Sizes the flag column to one row of flag tiles plus three pixels. GetPreferredWidth returns the
 * same width, so auto-sizing never changes it.
 */
using System.Windows.Forms;

namespace TranslationEditor3
{
    public class CustomflagsDataGridViewColumn : DataGridViewColumn
    {
        public CustomflagsDataGridViewColumn()
            : base(new CustomFlagsDataGridViewCell())
        {
            this.Width =
                CustomFlagsDataGridViewCell.FlagPaintParameters.TilesPerRow
                * CustomFlagsDataGridViewCell.FlagPaintParameters.TrueTileSize
                + 3;
        }

        /// <summary>
        /// Both arguments are ignored, so the result matches the constructor's width in every mode.
        /// </summary>
        public override int GetPreferredWidth(DataGridViewAutoSizeColumnMode autoSizeColumnMode, bool fixedHeight)
        {
            return
                CustomFlagsDataGridViewCell.FlagPaintParameters.TilesPerRow
                * CustomFlagsDataGridViewCell.FlagPaintParameters.TrueTileSize
                + 3;
        }
    }
}
