/*
 * Decides for each row whether its source text has a translation memory entry reaching the
 * threshold, and keeps the row when that answer equals the match flag. HasMatch queries the memory
 * with the source, filtered of special characters when asked. It then reduces each candidate and
 * the source to plain text and adjusts the similarity for case before comparing it in percent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Telvinia.Globalization;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Keeps the rows whose source has (match) or has no (!match) translation memory entry at least
    /// threshold percent similar; with caseSensitive a 100 % match must also agree in case, with filterSpecial
    /// the texts are compared without punctuation and symbols.
    /// </summary>
    public class FilterNoTranslationMemoryMatch : IFilter
    {
        private Cul sourcecul;
        private Cul targetcul;
        private ITranslationMemory tm;
        private bool casesensitive;
        private bool filterspecial;
        private bool match;
        private int threshold;
        private string filename;

        public FilterNoTranslationMemoryMatch(Cul src, Cul tgt, ITranslationMemory tm, bool caseSensitive,
            bool filterSpecial, bool match, int threshold, string filename)
        {
            sourcecul = src;
            targetcul = tgt;
            this.tm = tm;
            casesensitive = caseSensitive;
            filterspecial = filterSpecial;
            this.match = match;
            this.threshold = threshold;
            this.filename = filename;
        }

        private bool HasMatch(DataRow row)
        {
            // Without a memory no row has a match, so match=false keeps every row and match=true
            // keeps none.
            if (tm == null)
                return false;
            TEContentType contenttype = TEContentType.ParseContentType(row["contenttype"]);
            string source = row[sourcecul.ColNameText].ToString();
            if (filterspecial)
                source = StringOps.FilterSpecial(source);
            // A source that is blank, possibly only after special characters are removed, never
            // counts as matched.
            if (source.Trim().Length == 0)
                return false;
            List<SimilarTranslation> matches = tm.GetSimilarTranslations(null, source, contenttype, sourcecul, targetcul, filename);
            string plain = StringOps.SubstituteXMLText(source, true, true, contenttype);
            foreach (SimilarTranslation st in matches)
            {
                string stplain = StringOps.SubstituteXMLText(st.SourceText, true, true, contenttype);
                if (filterspecial)
                    stplain = StringOps.FilterSpecial(stplain);
                float value = st.SimilarityValue;
                // a 100 % match must agree in case only when comparing case sensitive
                if (casesensitive && value >= 1 && stplain != plain)
                    continue;
                // When comparing case-insensitively, a candidate equal to the source apart from
                // case counts as a full match even if the memory scored it lower.
                if (!casesensitive && string.Equals(stplain, plain, StringComparison.CurrentCultureIgnoreCase))
                    value = 1;
                // The small addend absorbs float rounding, so a score giving 94.99999 still
                // reaches a threshold of 95.
                if (value * 100 + 0.0001 >= threshold)
                    return true;
            }
            return false;
        }

        public override bool lineDelegate(DataRow row)
        {
            return HasMatch(row) == match;
        }
    }
}
