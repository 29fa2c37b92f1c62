/*
 * Flags translation rows whose target carries different format fields from the source. Formats
 * collects every field tag and every placeholder of one text into a list sorted by ordinal order.
 * lineDelegate then compares the source list with the target list item by item. Order of
 * appearance in the text does not matter, but the number of each item does.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Xml;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Keeps the rows whose target has other format fields than the source: &lt;field&gt; tags of XML content,
    /// "{n}" and printf-like placeholders of plain text.
    /// </summary>
    public class FilterFormats : IFilter
    {
        /// <summary>
        /// Matches "{n}" indexes and printf-style specifiers with optional flags, width and
        /// precision, e.g. "{0}", "%s" or "%-5.2f"; "%%" is not matched.
        /// </summary>
        private static readonly Regex placeholder = new Regex(@"\{\d+\}|%[-+ 0#]*\d*(?:\.\d+)?[sdfxXiucegG]");
        private string sourcecolumn;
        private string targetcolumn;

        public FilterFormats(string sourcecol, string targetcol)
        {
            sourcecolumn = sourcecol;
            targetcolumn = targetcol;
        }

        private static List<string> Formats(string text, TEContentType contenttype)
        {
            List<string> result = new List<string>();
            foreach (XmlNode n in StringOps.GetTagList(text, "field"))
                result.Add(n.OuterXml);
            foreach (Match m in placeholder.Matches(StringOps.SubstituteXMLText(text, true, false, contenttype)))
                result.Add(m.Value);
            // After sorting, "{0} of {1}" and "{1} of {0}" give the same list.
            result.Sort(StringComparer.Ordinal);
            return result;
        }

        public override bool lineDelegate(DataRow row)
        {
            TEContentType contenttype = TEContentType.ParseContentType(row["contenttype"]);
            string target = row[targetcolumn].ToString();
            // An empty target is untranslated rather than mismatched, so it is never kept.
            if (target.Length == 0)
                return false;
            List<string> src = Formats(row[sourcecolumn].ToString(), contenttype);
            List<string> tgt = Formats(target, contenttype);
            // E.g. source "%d files" against target "%s Dateien" gives ["%d"] and ["%s"]; the
            // counts match but the items differ, so the row is kept.
            if (src.Count != tgt.Count)
                return true;
            for (int i = 0; i < src.Count; i++)
            {
                if (src[i] != tgt[i])
                    return true;
            }
            return false;
        }
    }
}
