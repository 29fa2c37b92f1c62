/*
 * Keeps translated rows whose target splits into a different number of lines from the source, both
 * parsed by the parser for the row's content type; rows with an empty target are never kept.
 */
using System;
using System.Data;
using Telvinia.Data.RalroRix;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Keeps the rows whose translated target has another number of lines than the source.
    /// </summary>
    public class FilterLineCount : IFilter
    {
        private string sourcecolumn;
        private string targetcolumn;

        public FilterLineCount(string sourcecol, string targetcol)
        {
            sourcecolumn = sourcecol;
            targetcolumn = targetcol;
        }

        public override bool lineDelegate(DataRow row)
        {
            string target = row[targetcolumn].ToString();
            if (target.Length == 0)
                return false;
            TEContentType ct = TEContentType.ParseContentType(row["contenttype"]);
            // One parser serves both texts, so their line counts are measured the same way.
            TextParserBase tp = TextParserFactory.GetParser(ct);
            return tp.ParseData(row[sourcecolumn].ToString()).LineCount != tp.ParseData(target).LineCount;
        }
    }
}
