/*
 * Draws a long bit mask as a row of flag tiles instead of text. Paint lets the base class draw the
 * cell without text, then turns the low TotalTiles bits into tile states. It hands them to one
 * painter shared by all cells, which draws inside the cell's clip. The value is read-only and is
 * never shown as text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TranslationEditor3
{
    /// <summary>
    /// Grid cell of a "customflags|culture" column: paints one tile per set flag bit (import flag and
    /// flags 1-5) of the Int64 cell value.
    /// </summary>
    public class CustomFlagsDataGridViewCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// Shared by every cell. The painter is built from it on the first Paint, and TotalTiles
        /// also sizes the state array on each Paint.
        /// </summary>
        public static CustomFlagPaintDelegate.FlagPaintParas FlagPaintParameters = new CustomFlagPaintDelegate.FlagPaintParas()
        {
            Shift = true,
            TileSizeclass = SizeEnum.sSmall,
            TilesPerRow = 6,
            TotalTiles = 6,
            FirstTile = 0,
            LabelWidth = 0
        };

        private static CustomFlagMultiPaintDelegate painter;

        public override Type ValueType
        {
            get { return typeof(long); }
        }

        public override bool ReadOnly
        {
            get { return true; }
            set { }
        }

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
            System.ComponentModel.TypeConverter valueTypeConverter, System.ComponentModel.TypeConverter formattedValueTypeConverter,
            DataGridViewDataErrorContexts context)
        {
            return "";
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, "", errorText, cellStyle, advancedBorderStyle, paintParts);
            if (value == null || value is DBNull)
                return;
            long flags = Convert.ToInt64(value);
            if (painter == null)
                painter = new CustomFlagMultiPaintDelegate(FlagPaintParameters);
            // Bit i drives tile i: a set bit gives true, a clear bit gives null rather than false.
            // For example, value 5 (binary 101) lights tiles 0 and 2.
            bool?[] states = new bool?[FlagPaintParameters.TotalTiles];
            for (int i = 0; i < states.Length; i++)
                states[i] = (flags & (1L << i)) != 0 ? (bool?)true : null;
            painter.StateCol = states;
            painter.DynamicOffset = new Point(cellBounds.X + 1, cellBounds.Y + 1);
            // The clip is narrowed to the cell and restored afterwards, so tiles cannot draw over
            // neighbouring cells.
            Region clip = graphics.Clip;
            graphics.SetClip(cellBounds);
            painter.HandlePaint(this, new PaintEventArgs(graphics, new Rectangle(0, 0, cellBounds.Width, cellBounds.Height)));
            graphics.Clip = clip;
        }
    }
}
