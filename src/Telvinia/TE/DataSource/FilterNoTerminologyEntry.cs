/*
 * Row filter that answers true when the terminology collection finds no term pair linking a row's
 * source text to its target text for the two given cultures. The column names and cultures are
 * fixed at construction, and each row is tested on its own.
 */
using System.Collections.Generic;
using System.Data;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource
{
    public class FilterNoTerminologyEntry : IFilter
    {
        public FilterNoTerminologyEntry(string sourcecol, Cul sourcecul, string targetcol, Cul targetcul, TerminologyCollection terms)
        {
            m_sourcecolumn = sourcecol;
            m_targetcolumn = targetcol;
            m_sourcecul = sourcecul;
            m_targetcul = targetcul;
            m_terms = terms;
        }

        private string m_sourcecolumn;
        private string m_targetcolumn;
        private Cul m_sourcecul;
        private Cul m_targetcul;
        private TerminologyCollection m_terms;

        public override bool lineDelegate(DataRow row)
        {
            // Both cells go through SubstituteXMLText with the row's parsed content type before
            // matching. A table without a contenttype column makes the named indexer throw.
            Components.TEContentType type = Components.TEContentType.ParseContentType(row["contenttype"]);
            string src = Components.StringOps.SubstituteXMLText(row[m_sourcecolumn].ToString(), true, true, type);
            string trg = Components.StringOps.SubstituteXMLText(row[m_targetcolumn].ToString(), true, true, type);
            Dictionary<ITerm, TermRelation> results = m_terms.GetTranslations(src, m_sourcecul, trg, m_targetcul);
            // True only for an empty result, meaning no term translation matched.
            return results.Count == 0;
        }
    }
}
