/*
 * Keeps the rows in which any of the given source columns contains the literal text "<field type".
 * It works only on a whole list through ApplyFilter, reporting progress per row as a percentage of
 * the list. It can stop early when cancellation is pending.
 */
using System.Collections.Generic;
using System.Data;
using Telvinia.TE.Components;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource
{
    public class FilterIsContainingTag : DataSource.IFilter
    {
        private List<string> m_sourcecolumns;
        private string m_targetcolumn;

        public FilterIsContainingTag(List<string> sourcecolumns, string targetcolumn)
        {
            m_sourcecolumns = sourcecolumns;
            m_targetcolumn = targetcolumn;
        }

        public override List<DataRow> ApplyFilter(List<DataRow> rowstofilter)
        {
            List<DataRow> filteredrows = new List<DataRow>();

            string sourcetext;
            int totalcount = rowstofilter.Count;
            int curcount = 0;

            foreach (DataRow row in rowstofilter)
            {
                ReportProgress((++curcount * 100) / totalcount);

                TEContentType contenttype = TEContentType.ParseContentType(row["contenttype"]);

                string targettext = StringOps.SubstituteXMLText(
                    row[m_targetcolumn].ToString(),
                    true, true, contenttype);

                foreach (string sourcecolumn in m_sourcecolumns)
                {
                    // On cancellation the method returns null instead of the partial list, so
                    // callers must handle a null result.
                    if (CancellationPending)
                        return null;

                    sourcetext = row[sourcecolumn].ToString();

                    if (sourcetext.Contains("<field type"))
                    {
                        // The break stops a row from being added twice when several of its source
                        // columns contain a tag.
                        filteredrows.Add(row);
                        break;
                    }
                }

            }
            return filteredrows;
        }

        public override bool lineDelegate(DataRow row)
        {
            // Row-by-row checking is refused, so this filter can only be used through the
            // list-based path.
            throw new System.NotSupportedException("FilterIsContainingTag only supports ApplyFilter.");
        }
    }
}
