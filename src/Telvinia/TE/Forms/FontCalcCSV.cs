/*
 * Measures text with a per-character table of pixel sizes. The width is the sum of each
 * character's width, and the height is that of the tallest character. Any character missing from
 * the table is measured with the table's average size, which the constructor works out once.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Telvinia.TE.Forms
{
    public class FontCalcCSV : FontCalc
    {
        Dictionary<char, Size> m_chars;
        Size m_averagesize;

        public FontCalcCSV(string id, Dictionary<char, Size> chars)
            : base(id)
        {
            m_chars = chars;
            m_averagesize = new Size();
            foreach (KeyValuePair<char, Size> kv in m_chars)
            {
                m_averagesize += kv.Value;
            }
            // Integer division truncates, so widths 6 and 9 sum to 15 and average to 7. An empty
            // table throws DivideByZeroException here.
            m_averagesize.Width /= m_chars.Count;
            m_averagesize.Height /= m_chars.Count;
        }

        public Dictionary<char, Size> Chars { get { return m_chars; } }

        /// <summary>
        /// Returns true only if every character is in the table, so an empty string is valid.
        /// </summary>
        public override bool IsValid(string text)
        {
            foreach (char c in text)
                if (!m_chars.ContainsKey(c)) return false;
            return true;
        }


        public override Size CalcSize(string text)
        {
            Size res = new Size();
            foreach (char c in text)
            {
                if (m_chars.ContainsKey(c))
                {
                    res.Width += m_chars[c].Width;
                    res.Height = System.Math.Max(res.Height, m_chars[c].Height);
                }
                else
                {
                    res.Width += m_averagesize.Width;
                    res.Height = System.Math.Max(res.Height, m_averagesize.Height);
                }
            }
            return res;
        }
    }
}
