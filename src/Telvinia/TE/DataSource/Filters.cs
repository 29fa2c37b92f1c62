/*
 * Length filter that tests a row's target text, after SubstituteXMLText with the row's content
 * type, against a fixed character count. It compares with greater-than, smaller-than or equal-to,
 * either per line or over the whole text with line breaks removed.
 */
using System;
using System.Data;
using Telvinia.Data.SpellCheck;
using Telvinia.TE.Components;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource
{
    #region IDataFilter
    #region Text String (LText and Title)
    /// <summary>
    /// Unknown is -1, so GreaterThan, SmallerThan and EqualTo get 0, 1 and 2, and None aliases
    /// Unknown.
    /// </summary>
    public enum LengthComparisonType { Unknown = -1, GreaterThan, SmallerThan, EqualTo, None = Unknown }

    public class FilterLengthAbsolute : IFilter
    {
        private string targetcolumn;
        public int Length { get; set; }
        public bool CompareByLine { get; set; }
        public LengthComparisonType Type { get; set; }

        public FilterLengthAbsolute(string targetcol, int length, LengthComparisonType type, bool comparebyline)
        {
            this.targetcolumn = targetcol;
            this.Length = length;
            this.CompareByLine = comparebyline;
            this.Type = type;
        }

        /// <summary>
        /// Throws for Unknown or None, so Type must be one of the three comparisons before any row
        /// is tested.
        /// </summary>
        protected bool compareLen(int len)
        {
            if (Type == LengthComparisonType.EqualTo)
            {
                return len == Length;
            }
            else if (Type == LengthComparisonType.GreaterThan)
            {
                return len > Length;
            }
            else if (Type == LengthComparisonType.SmallerThan)
            {
                return len < Length;
            }
            else
                throw new Exception();
        }

        public override bool lineDelegate(DataRow row)
        {
            Components.TEContentType type = Components.TEContentType.ParseContentType(row["contenttype"]);
            string trg = Components.StringOps.SubstituteXMLText(row[targetcolumn].ToString(), true, true, type);

            if (CompareByLine)
            {
                // Only \r\n splits lines; a lone \n stays inside a line and counts toward its
                // length.
                string[] lines = trg.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                bool llong = false;
                foreach (string line in lines)
                {
                    // Becomes true as soon as any one line matches. For "ab\r\ncdef" with
                    // GreaterThan 3, the second line (4) gives true.
                    llong |= compareLen(line.Length);
                    if (llong)
                        break;
                }

                return llong;
            }
            else
            {
                // CRLF pairs are removed before counting, so "ab\r\ncdef" measures 6 here.
                int wtlen = trg.Replace("\r\n", "").Length;
                return compareLen(wtlen);
            }
        }
    }
    #endregion
    #endregion
}
