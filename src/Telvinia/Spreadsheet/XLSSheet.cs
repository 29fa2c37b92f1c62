/*
 * Adapts an olexlsf ISheet to BaseSheet, reading and writing cells by 1-based row and column
 * through m_sheet.Cells.Cell. Numbers are stored as their ToString text, and a newline in text
 * turns on the cell's wrap flag. Row-wide font and fill calls cover columns 1 to
 * m_sheet.Columns.Count. RowCount binary-searches column 1 for the last filled row, while number
 * formats and length checks do nothing in this format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using olexlsf;
using System.Drawing;

namespace Telvinia.Spreadsheet
{
    public class XLSSheet : BaseSheet
    {
        #region protected atributes
        /// <summary>
        /// The wrapped sheet; every member reads or writes through it.
        /// </summary>
        private ISheet m_sheet;
        #endregion

        public XLSSheet(ISheet sheet)
        {
            m_sheet = sheet;
        }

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
                // do not use the normal indexOf as it will take way too much time (23 seconds vs < 1s)
                int begin = 1;
                int end = 65536;
                // Each probe halves the range. An empty cell with no text in the following nine
                // rows moves the end down; an empty cell with text ahead, or a filled cell, moves
                // the start up. Because only that window is checked, a blank run in column 1
                // longer than nine rows is treated like the end of the data.
                while (begin <= end)
                {
                    int index = begin + (end - begin) / 2;
                    string current = m_sheet.Cells.Cell(index, 1).ValueAsString;
                    if (!string.IsNullOrEmpty(current))
                    {
                        // A filled row whose next row is empty counts as the answer only if the
                        // rows after that, up to index+9, are also empty. For example, with text
                        // in rows 1 to 5, a probe at 5 finds rows 6 to 14 empty and returns 5,
                        // while a probe at 3 sees row 4 filled and moves on.
                        if (string.IsNullOrEmpty(m_sheet.Cells.Cell(index + 1, 1).ValueAsString))
                        {
                            bool empty = true;
                            // Near the top of the range, Math.Min shortens the window so that
                            // probes stay at or below row 65535.
                            for (int i = index + 2; i < Math.Min(65536, index + 10); i++)
                            {
                                if (!string.IsNullOrEmpty(m_sheet.Cells.Cell(i, 1).ValueAsString))
                                {
                                    empty = false;
                                    break;
                                }
                            }
                            if (empty)
                            {
                                return (uint)index;
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(current))
                    {
                        bool empty = true;
                        for (int i = index + 1; i < Math.Min(65536, index + 10); i++)
                        {
                            if (!string.IsNullOrEmpty(m_sheet.Cells.Cell(i, 1).ValueAsString))
                            {
                                empty = false;
                                break;
                            }
                        }
                        if (empty)
                        {
                            end = index - 1;
                        }
                        else
                        {
                            begin = index + 1;
                        }
                    }
                    else
                    {
                        begin = index + 1;
                    }
                }
                // Reached when no probe qualified, for example on a sheet with nothing in column
                // 1.
                return 0;
            }
        }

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

            // A null cell value comes back as an empty string.
            return m_sheet.Cells.Cell((int)rowindex, (int)colindex).ValueAsString ?? "";
        }

        public override string[] GetValues(uint rowindex)
        {
            // Covers columns 1 to Columns.Count and passes ValueAsString through without the
            // empty-string substitution that GetValue applies.
            List<string> col = new List<string>();
            for (int i = 1; i <= m_sheet.Columns.Count; ++i)
            {
                col.Add(m_sheet.Cells.Cell((int)rowindex, i).ValueAsString);
            }
            return col.ToArray();
        }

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

            // The uint overload does no range check of its own, so indices below 1 are rejected
            // here.
            SetValue((uint)rowindex, (uint)colindex, value);

        }

        public override void SetValue(uint rowindex, uint colindex, string value)
        {
            // Wrap is switched on for text that contains a newline but is never switched off, so a
            // cell keeps wrapping after later single-line values. A null value throws on Contains.
            if (value.Contains("\n") && !m_sheet.Cells.Cell((int)rowindex, (int)colindex).Wrap)
            {
                m_sheet.Cells.Cell((int)rowindex, (int)colindex).Wrap = true;
            }
            m_sheet.Cells.Cell((int)rowindex, (int)colindex).Value = value;
        }

        public override void SetValue(uint rowindex, uint colindex, int value)
        {
            // Integers and floats are written as text from ToString; for a float this follows the
            // current culture, so 1.5 may become 1,5.
            SetValue(rowindex, colindex, value.ToString());
        }

        public override void SetValue(uint rowindex, uint colindex, float value)
        {
            SetValue(rowindex, colindex, value.ToString());
        }
        
        public override void SetValue(int rowindex, int colindex, int value)
        {
            // Routed through the int string overload so that the index checks apply.
            SetValue(rowindex, colindex, value.ToString());
        }

        public override void SetValue(int rowindex, int colindex, float value)
        {
            SetValue(rowindex, colindex, value.ToString());
        }

        public override void SetValues(uint rowindex, params string[] values)
        {
            if (rowindex < 1)
            {
                throw new ArgumentException("row index must be >=1");
            }
            for (int i = 0; i < values.Length; ++i)
            {
                // Element i goes to column i+1, so values[0] lands in column 1.
                SetValue((int)rowindex, i + 1, values[i]);
            }
        }

        public override void PrepareSheet(uint rows, uint columns)
        {
            // do nothing, as no preparation needed in the XLS case
        }

        public override double GetColumnWidth(uint colindex)
        {
            return m_sheet.Columns.get_Column((int)colindex).Width;
        }

        public override void SetColumnWidth(uint colindex, double width)
        {
            m_sheet.Columns.get_Column((int)colindex).Width = width;
        }

        public override BaseFont CreateFont()
        {
            return new XLSFont();
        }

        public override void SetFont(uint rowindex, uint colindex, BaseFont font)
        {
            // Only bold, italic, name, underline, strike, height and colour are copied. FontHeight
            // takes the size truncated, so 11.5 becomes 11. The colour goes through
            // ColorTranslator.ToOle into the OLE colour integer that FontColorRGB takes.
            m_sheet.Cells.Cell((int)rowindex, (int)colindex).FontBold = font.Bold;
            m_sheet.Cells.Cell((int)rowindex, (int)colindex).FontItalic = font.Italic;
            m_sheet.Cells.Cell((int)rowindex, (int)colindex).FontName = font.FontName;
            m_sheet.Cells.Cell((int)rowindex, (int)colindex).FontUnderline = font.Underline;
            m_sheet.Cells.Cell((int)rowindex, (int)colindex).FontStrikeOut = font.Strike;
            m_sheet.Cells.Cell((int)rowindex, (int)colindex).FontHeight = (int)font.FontSize;
            m_sheet.Cells.Cell((int)rowindex, (int)colindex).FontColorRGB = ColorTranslator.ToOle(font.Color);
        }

        public override void SetFont(uint rowindex, BaseFont font)
        {
            // Applies the same properties as the cell overload to columns 1 through Columns.Count
            // of the row.
            for (int i = 1; i <= m_sheet.Columns.Count; i++)
            {
                m_sheet.Cells.Cell((int)rowindex, i).FontBold = font.Bold;
                m_sheet.Cells.Cell((int)rowindex, i).FontItalic = font.Italic;
                m_sheet.Cells.Cell((int)rowindex, i).FontName = font.FontName;
                m_sheet.Cells.Cell((int)rowindex, i).FontUnderline = font.Underline;
                m_sheet.Cells.Cell((int)rowindex, i).FontStrikeOut = font.Strike;
                m_sheet.Cells.Cell((int)rowindex, i).FontHeight = (int)font.FontSize;
                m_sheet.Cells.Cell((int)rowindex, i).FontColorRGB = ColorTranslator.ToOle(font.Color);
            }
        }

        public override BaseFill CreateFill()
        {
            return new XLSFill();
        }

        public override void SetFill(uint rowindex, uint colindex, BaseFill fill)
        {
            // Cell fills use the solid pattern with RGB colours; the fill's palette indices are
            // not read here.
            m_sheet.Cells.Cell((int)rowindex, (int)colindex).FillPattern = EXLPattern.Solid;
            m_sheet.Cells.Cell((int)rowindex, (int)colindex).FillPatternBGColorRGB = ColorTranslator.ToOle(fill.BackgroundColor);
            m_sheet.Cells.Cell((int)rowindex, (int)colindex).FillPatternFGColorRGB = ColorTranslator.ToOle(fill.ForegroundColor);
        }

        public override void SetFill(uint rowindex, BaseFill fill)
        {
             // For each column, the choice between the RGB path and the palette-index path depends
             // only on whether both index properties are zero.
             for (int i = 1; i <= m_sheet.Columns.Count; i++)
             {
                if (fill.ForegroundColorIndex == 0 && fill.BackgroundColorIndex == 0)
                {
                    // no palette index given: the colours are RGB, as the cell overload takes them
                    SetFill(rowindex, (uint)i, fill);
                    continue;
                }
                // In this branch the fill's RGB colours are not used.
                m_sheet.Cells.Cell((int)rowindex, i).FillPattern = EXLPattern.Solid;
                // Indices are shifted down by 7 before the cast. For example, BackgroundColorIndex
                // 10 becomes 3, which is used if EXLColorIndex defines 3 and replaced by NoColor
                // otherwise. A zero index next to a nonzero one gives -7 and goes through the same
                // check.
                int index = (int)fill.BackgroundColorIndex - 7;
                if (Enum.IsDefined(typeof(EXLColorIndex), index))
                {
                    m_sheet.Cells.Cell((int)rowindex, i).FillPatternBGColorIndex = (EXLColorIndex)index;
                }
                else
                {
                    m_sheet.Cells.Cell((int)rowindex, i).FillPatternBGColorIndex = EXLColorIndex.NoColor;
                }
                
                int index2 = (int)fill.ForegroundColorIndex - 7;
                if (Enum.IsDefined(typeof(EXLColorIndex), index2))
                {
                    m_sheet.Cells.Cell((int)rowindex, i).FillPatternFGColorIndex = (EXLColorIndex)index2;
                }
                else
                {
                    m_sheet.Cells.Cell((int)rowindex, i).FillPatternFGColorIndex = EXLColorIndex.NoColor;
                }
             }
        }

        public override void SetCellFormat(uint rowindex, uint colindex, string format)
        {
            // not supported in XLS, so no need to do anything
        }

        public override void SetLengthCheck(uint rowindex_tgt, uint colindex_tgt, uint rowindex_src, uint colindex_src, Color HighlightColor)
        {
            // not supported in XLS, so no need to do anything
        }

        public override void SetLengthCheck(uint rowindex_tgt, uint colindex_tgt, uint numberOfCharacters, Color HighlightColor)
        {
            // not supported in XLS, so no need to do anything
        }
    }
}
