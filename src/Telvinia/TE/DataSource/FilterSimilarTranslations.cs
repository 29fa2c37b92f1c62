/*
 * Keeps every row whose source text appears with more than one distinct target text among the rows
 * being filtered. ApplyFilter first maps each non-blank source to the set of its targets and then
 * runs the base filtering. The per-row test reads that map, so lineDelegate must not run before
 * ApplyFilter has built it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Keeps the rows whose source text occurs in other rows too but is translated differently there.
    /// </summary>
    public class FilterSimilarTranslations : IFilter
    {
        private string sourcecolumn;
        private string targetcolumn;
        private Dictionary<string, HashSet<string>> translations;

        public FilterSimilarTranslations(string sourcecol, string targetcol)
        {
            sourcecolumn = sourcecol;
            targetcolumn = targetcol;
        }

        public override List<DataRow> ApplyFilter(List<DataRow> rowstofilter)
        {
            translations = new Dictionary<string, HashSet<string>>();
            foreach (DataRow row in rowstofilter)
            {
                string source = row[sourcecolumn].ToString();
                if (source.Trim().Length == 0)
                    continue;
                HashSet<string> set;
                if (!translations.TryGetValue(source, out set))
                    translations[source] = set = new HashSet<string>();
                // Empty targets count as a distinct translation: "OK" translated once as "OK" and
                // once left empty gives two entries, so both rows are kept.
                set.Add(row[targetcolumn].ToString());
            }
            return base.ApplyFilter(rowstofilter);
        }

        public override bool lineDelegate(DataRow row)
        {
            HashSet<string> set;
            return translations.TryGetValue(row[sourcecolumn].ToString(), out set) && set.Count > 1;
        }
    }
}
