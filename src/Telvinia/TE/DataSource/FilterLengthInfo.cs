/*
 * Matches rows whose text in one column exceeds the limits held in a LengthInfo, which is looked
 * up by the row's LengthRef value. The file also declares a Revision data class. lineDelegate
 * returns true when any limit that is set is exceeded: rendered width in the entry's font,
 * character count, or line count. Rows without a reference or without a matching entry return
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Telvinia.TE.Forms;

namespace Telvinia.TE.DataSource
{
    public class FilterLengthInfo : IFilter
    {
        string m_column;
        private Dictionary<string, LengthInfo> m_lengthinfo;

        public FilterLengthInfo(string column, Dictionary<string, LengthInfo> lengthinfo)
        {
            m_column = column;
            m_lengthinfo = lengthinfo;
        }

        public override bool lineDelegate(DataRow row)
        {
            // For a DBNull value ToString gives an empty string, so such a row can only exceed
            // limits that an empty text exceeds.
            var text = row[m_column].ToString();
            if (!row.Table.Columns.Contains("LengthRef"))
                return false;
            string reference = row["LengthRef"] as string;
            if (string.IsNullOrEmpty(reference))
                return false;
            if (m_lengthinfo == null)
                return false;
            if (!m_lengthinfo.ContainsKey(reference))
                return false;
            LengthInfo le = m_lengthinfo[reference];
            bool reaches = false;
            // A limit of zero or less is not checked. Example: with MaxLines 2, the text a\nb\nc
            // splits into 3 pieces, so the row matches.
            if (le.MaxWidth > 0 && le.Font != null)
            {
                if (le.Font.CalcSize(text).Width > le.MaxWidth)
                    reaches = true;
            }
            if ((le.MaxChars > 0) && (text.Length > le.MaxChars))
                reaches = true;
            if (le.MaxLines > 0)
            {
                if (text.Split(new char[] { '\n' }).Length > le.MaxLines)
                    reaches = true;
            }
            return reaches;
        }
    }

    /// <summary>
    /// Plain data holder. Parent and Children are separate settable properties and are not derived
    /// from ParentID here.
    /// </summary>
    public class Revision
    {
        public Guid ID { get; set; }
        public int RevisionNumber { get; set; }
        public string RevisionText { get; set; }
        public string Username { get; set; }
        public DateTime Date { get; set; }

        public Guid ParentID { get; set; }

        public Revision Parent { get; set; }
        public List<Revision> Children { get; set; }

    }
}
