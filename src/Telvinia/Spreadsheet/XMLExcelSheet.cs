/*
 * Adapts an OfficeOpenXml ExcelWorksheet to BaseSheet, with 1-based row and column access through
 * m_sheet.Cells. Row counts and row-wide operations use the worksheet's Dimension, its used range,
 * so an empty sheet yields zero rows and row-wide calls touch no cells. Numbers are stored as
 * numeric values rather than text. Length checks become conditional-formatting rules whose
 * formulas are built from A1-style names produced by IndexToName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Drawing;
using OfficeOpenXml.ConditionalFormatting;
using OfficeOpenXml.ConditionalFormatting.Contracts;

namespace Telvinia.Spreadsheet
{
    public class XMLExcelSheet : BaseSheet
    {
        #region protected atributes
        private ExcelWorksheet m_sheet;

        #endregion

        #region Constructor
        public XMLExcelSheet(ExcelWorksheet sheet)
        {
            m_sheet = sheet;
        }
        #endregion

        #region Properties
        public override string Name
        {
            get
            {
                return m_sheet.Name;
            }
            set
            {
                m_sheet.Name = value;
            }
        }

        public override uint RowCount
        {
            get
            {
                return m_sheet.Dimension == null ? 0 : (uint)m_sheet.Dimension.End.Row;   // an empty sheet has no dimension
            }
        }
        #endregion

        #region Get operations
        public override string GetValue(uint rowindex, uint colindex)
        {
            if (rowindex < 1)
            {
                throw new ArgumentException("row index must be >=1");
            }

            if (colindex < 1)
            {
                throw new ArgumentException("column index must be >=1");
            }

            // Convert.ToString turns a null value into an empty string and formats numbers with
            // the current culture.
            string value = (Convert.ToString(m_sheet.Cells[(int)rowindex, (int)colindex].Value)) ?? "";
            return (value);
        }

        public override string[] GetValues(uint rowindex)
        {
            List<string> col = new List<string>();
            // Covers columns 1 through the sheet's last used column, so short rows are padded with
            // empty strings and an empty sheet gives an empty array.
            for (int i = 1; i <= lastColumn(); ++i)
            {
                col.Add(Convert.ToString(m_sheet.Cells[(int)rowindex, i].Value));
            }
            return col.ToArray();
        }
        #endregion

        #region Set operations
        public override void SetValue(int rowindex, int colindex, string value)
        {
            if (rowindex < 1)
            {
                throw new ArgumentException("row index must be >=1");
            }

            if (colindex < 1)
            {
                throw new ArgumentException("column index must be >=1");
            }

            // Wrap is turned on for text containing a newline and left alone otherwise; a null
            // value throws on Contains.
            if (value.Contains("\n") && !m_sheet.Cells[rowindex, colindex].Style.WrapText)
            {
                m_sheet.Cells[rowindex, colindex].Style.WrapText = true;
            }
            m_sheet.Cells[rowindex, colindex].Value = value;
        }

        public override void SetValue(uint rowindex, uint colindex, string value)
        {
            // A uint above int.MaxValue wraps to a negative int in the default unchecked context
            // (3000000000 becomes -1294967296) and is then rejected by the checks in the int
            // overload.
            SetValue((int)rowindex, (int)colindex, value);
        }

        public override void SetValue(int rowindex, int colindex, int value)
        {
            if (rowindex < 1)
            {
                throw new ArgumentException("row index must be >=1");
            }

            if (colindex < 1)
            {
                throw new ArgumentException("column index must be >=1");
            }

            // Validation lives in the int overloads; the uint overloads write directly.
            SetValue((uint)rowindex, (uint)colindex, value);
        }

        public override void SetValue(uint rowindex, uint colindex, int value)
        {
            // Stored as a numeric value, whereas the XLS sheet writes the number as text.
            m_sheet.Cells[(int)rowindex, (int)colindex].Value = value;
        }

        public override void SetValue(int rowindex, int colindex, float value)
        {
            if (rowindex < 1)
            {
                throw new ArgumentException("row index must be >=1");
            }

            if (colindex < 1)
            {
                throw new ArgumentException("column index must be >=1");
            }

            SetValue((uint)rowindex, (uint)colindex, value);
        }

        public override void SetValue(uint rowindex, uint colindex, float value)
        {
            m_sheet.Cells[(int)rowindex, (int)colindex].Value = value;
        }

        public override void SetValues(uint rowindex, params string[] values)
        {
            if (rowindex < 1)
            {
                throw new ArgumentException("row index must be >=1");
            }

            for (int i = 0; i < values.Length; ++i)
            {
                SetValue((int)rowindex, i + 1, values[i]);
            }
        }

        public override void PrepareSheet(uint rows, uint columns)
        {
            // do nothing, as no preparation needed here
        }
        #endregion

        public override double GetColumnWidth(uint colindex)
        {
            return m_sheet.Column((int)colindex).Width;
        }

        public override void SetColumnWidth(uint colindex, double width)
        {
            m_sheet.Column((int)colindex).Width = width;
        }

        public override BaseFont CreateFont()
        {
            // Returns an XLSFont, which sets the same defaults as XMLExcelFont.
            return new XLSFont();
        }

        public override void SetFont(uint rowindex, uint colindex, BaseFont font)
        {
            // Size is truncated to a whole number, so 10.5 is applied as 10; Outline and Shadow
            // are not applied.
            m_sheet.Cells[(int)rowindex, (int)colindex].Style.Font.Bold = font.Bold;
            m_sheet.Cells[(int)rowindex, (int)colindex].Style.Font.Italic = font.Italic;
            m_sheet.Cells[(int)rowindex, (int)colindex].Style.Font.Name = font.FontName;
            if (font.Underline)
            {
                m_sheet.Cells[(int)rowindex, (int)colindex].Style.Font.UnderLine = true;
            }
            else
            {
                m_sheet.Cells[(int)rowindex, (int)colindex].Style.Font.UnderLine = false;
            }
            m_sheet.Cells[(int)rowindex, (int)colindex].Style.Font.Strike = font.Strike;
            m_sheet.Cells[(int)rowindex, (int)colindex].Style.Font.Size = (int)font.FontSize;
            // SetColor takes the System.Drawing colour directly, with no OLE conversion as in the
            // XLS sheet.
            m_sheet.Cells[(int)rowindex, (int)colindex].Style.Font.Color.SetColor(font.Color);
        }

        public override void SetFont(uint rowindex, BaseFont font)
        {
            // Only columns 1 through lastColumn() are styled, so cells beyond the used range keep
            // their style, and on an empty sheet nothing changes.
            for (int i = 1; i <= this.lastColumn(); i++)
            {
                m_sheet.Cells[(int)rowindex, i].Style.Font.Bold = font.Bold;
                m_sheet.Cells[(int)rowindex, i].Style.Font.Italic = font.Italic;
                m_sheet.Cells[(int)rowindex, i].Style.Font.Name = font.FontName;
                if (font.Underline)
                {
                    m_sheet.Cells[(int)rowindex, i].Style.Font.UnderLine = true;
                }
                else
                {
                    m_sheet.Cells[(int)rowindex, i].Style.Font.UnderLine = false;
                }
                m_sheet.Cells[(int)rowindex, i].Style.Font.Strike = font.Strike;
                m_sheet.Cells[(int)rowindex, i].Style.Font.Size = (int)font.FontSize;
                m_sheet.Cells[(int)rowindex, i].Style.Font.Color.SetColor(font.Color);
            }
        }

        public override BaseFill CreateFill()
        {
            return new XLSFill();
        }

        public override void SetFill(uint rowindex, uint colindex, BaseFill fill)
        {
            // PatternColor receives the foreground colour; the fill's palette index properties are
            // not used in this format.
            m_sheet.Cells[(int)rowindex, (int)colindex].Style.Fill.PatternType = ExcelFillStyle.Solid;
            m_sheet.Cells[(int)rowindex, (int)colindex].Style.Fill.BackgroundColor.SetColor(fill.BackgroundColor);
            m_sheet.Cells[(int)rowindex, (int)colindex].Style.Fill.PatternColor.SetColor(fill.ForegroundColor);
        }

        public override void SetFill(uint rowindex, BaseFill fill)
        {
             // Row fills cover the same column range as the row overload of SetFont.
             for (int i = 1; i <= this.lastColumn(); i++)
             {
                m_sheet.Cells[(int)rowindex, i].Style.Fill.PatternType = ExcelFillStyle.Solid;
                m_sheet.Cells[(int)rowindex, i].Style.Fill.BackgroundColor.SetColor(fill.BackgroundColor);
                m_sheet.Cells[(int)rowindex, i].Style.Fill.PatternColor.SetColor(fill.ForegroundColor);
             }
        }

        public override void SetCellFormat(uint rowindex, uint colindex, string format)
        {
            // Takes an Excel number-format code; SetLengthCheck passes an empty string for the
            // limit cell.
            m_sheet.Cells[(int)rowindex, (int)colindex].Style.Numberformat.Format = format;
        }

        /// <summary>
        /// Sets cell colors when length is overstepped: highlight if the length of 
        /// <paramref name="colindex_tgt"/> is more than that of <paramref name="colindex_src"/>
        /// </summary>
        /// <param name="rowindex_tgt">row index of target cell</param>
        /// <param name="colindex_tgt">column index of target cell</param>
        /// <param name="rowindex_src">row index of source cell</param>
        /// <param name="colindex_src">column index of source cell</param>
        /// <param name="HighlightColor">color to highlight cell</param>
        /// <remarks>Excel uses conditional formatting for this</remarks>
        public override void SetLengthCheck(uint rowindex_tgt, uint colindex_tgt,
                                            uint rowindex_src, uint colindex_src, Color HighlightColor)
        {
            // The rule covers only the single target cell.
            ExcelAddress addx = new ExcelAddress((int)rowindex_tgt, // From Row
                                                 (int)colindex_tgt, // From Col
                                                 (int)rowindex_tgt, // To Row
                                                 (int)colindex_tgt);// To Col

            // Names are A1-style without dollar signs, so row 2, column 3 gives C2.
            String cellsrc = IndexToName(rowindex_src, colindex_src);
            // With source text of 50 characters and 120 in C1, the target is highlighted once it
            // exceeds 60 characters; C1 is referenced absolutely, so it does not shift.
            String celltgt = IndexToName(rowindex_tgt, colindex_tgt);

            // create a new formula conditional formatting rule on the Excel 
            // address we specified above
            IExcelConditionalFormattingExpression cf = m_sheet.ConditionalFormatting.AddExpression(addx);

            //..Percentage is in C1
            cf.Formula = String.Format("LEN({0})>(LEN({1})*$C$1/100)", celltgt, cellsrc);

            // The highlight is a background fill in HighlightColor.
            cf.Style.Fill.BackgroundColor.Color = HighlightColor;

            // StopIfTrue stops Excel from evaluating later rules on the cell once this one
            // matches.
            cf.StopIfTrue = true;
        }

        /// <summary>
        /// Sets cell colors when length is overstepped: highlight if the length of 
        /// <paramref name="colindex_tgt"/> is more than <paramref name="numberOfCharacters"/>
        /// </summary>
        /// <param name="rowindex_tgt">row index of target cell</param>
        /// <param name="colindex_tgt">column index of target cell</param>
        /// <param name="numberOfCharacters">number of characters</param>
        /// <param name="HighlightColor">color to highlight cell</param>
        /// <remarks>Excel uses conditional formatting for this</remarks>
        public override void SetLengthCheck(uint rowindex_tgt, uint colindex_tgt,
                                             uint numberOfCharacters, Color HighlightColor)
        {
            // Same single-cell range as in the other overload.
            ExcelAddress addx = new ExcelAddress((int)rowindex_tgt,
                                                 (int)colindex_tgt,
                                                 (int)rowindex_tgt,
                                                 (int)colindex_tgt);

            String celltgt = IndexToName(rowindex_tgt, colindex_tgt);
            // The limit is kept two columns to the right of the target, so a target in D4 uses F4;
            // that cell is overwritten below with numberOfCharacters.
            String cellnum = IndexToName(rowindex_tgt, colindex_tgt + 2);

            // create a new formula conditional formatting rule on the Excel 
            // address we specified above
            IExcelConditionalFormattingExpression cf = m_sheet.ConditionalFormatting.AddExpression(addx);

            // The formula reads, for example, IF(F4>0,LEN(D4)>F4,0): a limit of 0 disables the
            // highlight, and with 40 stored a 45-character target is highlighted.
            cf.Formula = String.Format("IF({1}>0,LEN({0})>{1},0)", celltgt, cellnum);

            cf.Style.Fill.BackgroundColor.Color = HighlightColor;

            cf.StopIfTrue = true;
            // Written after the rule is added, replacing any earlier content of that cell; because
            // the formula references the cell, editing the value in the sheet changes the check.
            SetValue((int)rowindex_tgt, (int)colindex_tgt + 2, (int)numberOfCharacters);

            //..in order to not use Shared Formulas
            SetCellFormat(rowindex_tgt, colindex_tgt + 2, "");
        }

        /// <summary>
        /// Last used column from Dimension, or 0 when the sheet is empty; it also bounds the
        /// row-wide loops.
        /// </summary>
        public int lastColumn()
        {
            return m_sheet.Dimension == null ? 0 : m_sheet.Dimension.End.Column;
        }

        /// <summary>
        /// Last used row from Dimension, or 0 on an empty sheet.
        /// </summary>
        public int lastRow()
        {
            return m_sheet.Dimension == null ? 0 : m_sheet.Dimension.End.Row;
        }
        private String IndexToName(uint row, uint col)
        {
            // col must be at least 1. Columns 1 to 26 map to a single letter; from 27 a second
            // letter is prefixed, so column 28 gives div 1 and mod 1, hence AB.
            uint div = (col - 1) / 26;
            uint mod = (col - 1) % 26;
            if (div == 0) return Letters[(int)mod] + row.ToString();
            return Letters[(int)div - 1].ToString() + Letters[(int)mod] + row.ToString();
        }

        /// <summary>
        /// Column letters, indexed from 0 for A.
        /// </summary>
        private static List<char> Letters = new List<char>() {        
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M',
            'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' , ' ',
        };
    }
}
