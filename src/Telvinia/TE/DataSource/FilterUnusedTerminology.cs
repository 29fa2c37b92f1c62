/*
 * Flags rows whose target text breaks terminology rules. For each row, the source and target texts
 * are turned into plain text and matched against the terminology collection. Each matched relation
 * is then tested in two ways. A row passes when a fully matched term has a target-language term
 * that the target text does not use, or when the target text contains a not-term of the target
 * language. The constructor flags choose which of the two tests run.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Telvinia.TE.Components;
using Telvinia.Globalization;
using System.Text.RegularExpressions;

namespace Telvinia.TE.DataSource
{
    public class FilterUnusedTerminology : DataSource.IFilter
    {
        private string m_sourcecolumn;
        private string m_targetcolumn;
        private Cul m_sourcecul;
        private Cul m_targetcul;
        private TerminologyCollection m_terms;
        /// <summary>
        /// Each flag turns on one of the two tests in lineDelegate; with both flags false, no row
        /// ever passes.
        /// </summary>
        private bool m_filternotwords;
        private bool m_filterunused;

        public FilterUnusedTerminology(string sourcecol, Cul sourcecul,
            string targetcol, Cul targetcul,
            TerminologyCollection terms, bool filternotwords, bool filterunused)
        {
            m_sourcecolumn = sourcecol;
            m_targetcolumn = targetcol;
            m_sourcecul = sourcecul;
            m_targetcul = targetcul;
            m_terms = terms;
            m_filternotwords = filternotwords;
            m_filterunused = filterunused;
        }

        /// <summary>
        /// Returns true as soon as one related term has the same language as cul, as judged by
        /// Culture.IsSameLanguage.
        /// </summary>
        private bool HasCulture(TermRelation rel, Cul cul)
        {
            foreach (MainTerm term in rel.TermsRelated)
            {
                if (Culture.IsSameLanguage(term.Culture, cul))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Check whether the target text contains a not-term of the target culture.
        /// </summary>
        private bool CheckTargetNotWordMatch(TermRelation rel, string targettext, List<string> targetwords, Cul targetculture)
        {
            bool iscjk = targetculture.IsCJK;
                      
            foreach (MainTerm term in rel.TermsRelated)
            {
                if ((!Culture.IsSameLanguage(term.Culture, targetculture)) || term.Type != TermType.NotTerm)
                    continue;                

                string targetterm = term.Text;
                // Terms with a non-word character, such as the space in "power supply", and every
                // term in a CJK culture cannot be found by comparing single words. For these, a
                // lowercase substring test over the whole target text is used instead.
                if (Regex.IsMatch(targetterm, @"\W") || iscjk)
                {
                    string ltargettext = ExtString.ToLower(targettext, targetculture);
                    string ltargetterm = ExtString.ToLower(targetterm, targetculture);
                    if (!ltargettext.Contains(ltargetterm))
                        continue;

                    return true;
                }
                // Any other term must equal one whole split word after lowercasing, so the
                // not-term "valve" matches "Valve" but not "valves".
                foreach (string word in targetwords)
                {
                    string lword = ExtString.ToLower(word, targetculture);
                    string ltargetterm = ExtString.ToLower(targetterm, targetculture);
                    if (lword.Equals(ltargetterm))    
                        return true;
                }
            }
            return false;
        }

        public override bool lineDelegate(DataRow row)
        {
            TEContentType contenttype = TEContentType.ParseContentType(row["contenttype"]);



            // these two strings should be substituted stuff..
            string sourcetext = StringOps.SubstituteXMLText(
                    row[m_sourcecolumn].ToString(),
                    true, true, contenttype);
            string targettext = StringOps.SubstituteXMLText(
                row[m_targetcolumn].ToString(),
                true, true, contenttype);


            Dictionary<ITerm, TermRelation> translations = m_terms.GetTranslations(sourcetext, m_sourcecul, targettext, m_targetcul);

            List<string> targetwords = StringOps.SplitWords(targettext);

            foreach (KeyValuePair<ITerm, TermRelation> rel in translations)
            {
                bool dofilter = false;

                // A 100 percent match means the source text contains the term. No target match
                // plus an existing target-language term means the expected translation was left
                // out.
                if (m_filterunused &&                   // user wants to filter unused terminology
                    (rel.Key.MatchPercent == 100) &&    // case contains term
                    (!rel.Key.HasTargetMatch) &&        // but is not applied
                    (HasCulture(rel.Value, m_targetcul))) // and a target term exists
                {
                    dofilter = true;
                }

                if (m_filternotwords &&                     // user wants to filter not-words
                    rel.Key.MatchPercent == 100 &&          // case contains term
                    CheckTargetNotWordMatch(rel.Value, targettext, targetwords, m_targetcul))
                {
                    dofilter = true;
                }

                // The first relation that meets either test is enough for the row to pass; a row
                // with no matched relations returns false.
                if (dofilter)
                    return true;
            }
            return false;
        }
    }
}
