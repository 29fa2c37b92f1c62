/*
 * Defines the sheet operations that both spreadsheet formats implement: reading and writing cell
 * text or numbers by 1-based row and column, column widths, fonts and fills, number formats, and
 * length-check highlighting. A caller gets a font or fill from CreateFont or CreateFill, sets its
 * properties, and then passes it to SetFont or SetFill for one cell or for a whole row.
 */
using System.Drawing;

namespace Telvinia.Spreadsheet
{
    public abstract class BaseSheet
    {
        public abstract string Name { get; set; }

        /// <summary>
        /// Each format computes this in its own way; both implementations return 0 for an empty
        /// sheet.
        /// </summary>
        public abstract uint RowCount { get; }

        #region Get operations

        /// <summary>
        /// RowIndex and ColIndex are 1 based
        /// </summary>
        /// <param name="rowindex"></param>
        /// <param name="colindex"></param>
        /// <returns></returns>
        public abstract string GetValue(uint rowindex, uint colindex);

        /// <summary>
        /// Returns one entry for each column from 1 up to the sheet's last column.
        /// </summary>
        public abstract string[] GetValues(uint rowindex);

        #endregion

        #region Set operations

        /// <summary>
        /// In both implementations the int overloads reject indices below 1 with ArgumentException
        /// before they write.
        /// </summary>
        public abstract void SetValue(int rowindex, int colindex, string value);
        
        public abstract void SetValue(uint rowindex, uint colindex, string value);

        public abstract void SetValue(int rowindex, int colindex, int value);

        public abstract void SetValue(uint rowindex, uint colindex, int value);
        
        public abstract void SetValue(int rowindex, int colindex, float value);

        public abstract void SetValue(uint rowindex, uint colindex, float value);

        public abstract void SetValues(uint rowindex, params string[] values);

        public abstract void PrepareSheet(uint rows, uint columns);

        public abstract double GetColumnWidth(uint colindex);

        public abstract void SetColumnWidth(uint colindex, double width);

        public abstract BaseFont CreateFont();

        public abstract void SetFont(uint rowindex, uint colindex, BaseFont font);

        public abstract void SetFont(uint rowindex, BaseFont font);

        public abstract BaseFill CreateFill();

        public abstract void SetFill(uint rowindex, uint colindex, BaseFill fill);

        public abstract void SetFill(uint rowindex, BaseFill fill);

        public abstract void SetCellFormat(uint rowindex, uint colindex, string format);

        public abstract void SetLengthCheck(uint rowindex_tgt, uint colindex_tgt, uint rowindex_src, uint colindex_src,
                                            Color HighlightColor);

        public abstract void SetLengthCheck(uint rowindex_tgt, uint colindex_tgt, uint numberOfChar, Color HighlightColor);
        #endregion
    }
}
