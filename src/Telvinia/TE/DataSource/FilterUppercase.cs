/*
 * Keeps rows whose column text, with XML content reduced to text, has at least ratio percent
 * upper-case letters among its letters; characters that are not letters are ignored.
 */
using System;
using System.Data;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Keeps the rows in which at least ratio percent of the letters of the column are upper case.
    /// </summary>
    public class FilterUppercase : IFilter
    {
        private string column;
        private int ratio;

        public FilterUppercase(string column, int ratio)
        {
            this.column = column;
            this.ratio = ratio;
        }

        public override bool lineDelegate(DataRow row)
        {
            // The content type is read only when the table has that column; otherwise null is
            // passed.
            TEContentType contenttype = row.Table.Columns.Contains("contenttype") ? TEContentType.ParseContentType(row["contenttype"]) : null;
            string text = StringOps.SubstituteXMLText(row[column].ToString(), true, false, contenttype);
            int letters = 0, upper = 0;
            foreach (char c in text)
            {
                if (!char.IsLetter(c))
                    continue;
                letters++;
                if (char.IsUpper(c))
                    upper++;
            }
            // The test multiplies instead of dividing to stay in integers. "ABc" has 3 letters, 2
            // of them upper case, so 200 ≥ ratio·3 holds for ratio 66 and fails for 67. Text
            // without letters is never kept.
            return letters > 0 && upper * 100 >= ratio * letters;
        }
    }
}
