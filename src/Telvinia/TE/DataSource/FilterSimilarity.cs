/*
 * Adapts a SimilarityFilter to the IFilter row test. The constructor builds the filter from the
 * two cultures and the ASCII flag, then hands it the character and string lists. lineDelegate
 * compares one source column against one target column of a DataRow, runs only the check chosen by
 * the similarity type, and inverts its result.
 */
using System.Data;
using System.ComponentModel;
using System.Collections.Generic;

using Telvinia.Globalization;

using Telvinia.TE.Components;
using Telvinia.TE.XML;

namespace Telvinia.TE.DataSource
{
    public class FilterSimilarity : IFilter
    {
        private SimilarityType type;
        private List<char> chars;
        private List<string> strings;
        private string sourcecolumn;
        private string targetcolumn;
        private Cul sourceculture;
        private Cul targetculture;
        private SimilarityFilter filter;

        public FilterSimilarity(SimilarityType type, List<char> chars, List<string> strings, string sourcecol, string targetcol, Cul sourcecul, Cul targetcul, bool useascii)
        {
            this.type = type;
            this.chars = chars;
            this.strings = strings;
            this.sourcecolumn = sourcecol;
            this.targetcolumn = targetcol;
            this.sourceculture = sourcecul;
            this.targetculture = targetcul;
            this.filter = new SimilarityFilter(this.sourceculture, this.targetculture, useascii);
            this.filter.Characters = this.chars;
            this.filter.Strings = this.strings;
        }

        /// <summary>
        /// Returns the same SimilarityFilter that lineDelegate uses, so settings changed through it
        /// apply to later rows.
        /// </summary>
        public SimilarityFilter SimFilter
        {
            get { return this.filter; }
        }

        public override bool lineDelegate(DataRow row)
        {
            string targettext;
            string sourcetext;

            // The row must have a contenttype column. Its value drives SubstituteXMLText, and both
            // texts get the same flags, so they are compared alike.
            TEContentType ct = TEContentType.ParseContentType(row["contenttype"]);

            sourcetext = StringOps.SubstituteXMLText(row[this.sourcecolumn].ToString(), true, true, ct);
            targettext = StringOps.SubstituteXMLText(row[this.targetcolumn].ToString(), true, true, ct);

            switch (this.type)
            {
                case SimilarityType.Digits:
                    // Inverted: lineDelegate returns true exactly when the selected check returns
                    // false.
                    return !this.filter.CheckDigits(sourcetext, targettext);
                case SimilarityType.Characters:
                    return !this.filter.CheckCharacters(sourcetext, targettext);
                case SimilarityType.Strings:
                    return !this.filter.CheckStrings(sourcetext, targettext);
                default:
                    // Any value outside the three handled cases, such as an int cast to
                    // SimilarityType, throws here on the first row tested.
                    throw new InvalidEnumArgumentException("type", (int)this.type, typeof(SimilarityType));
            }
        }
    }
}
