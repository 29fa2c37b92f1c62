/*
 * Matches rows in which terminology found in the source text has a matching translation in the
 * target text. lineDelegate converts both columns with StringOps.SubstituteXMLText for the row's
 * content type and asks the TerminologyCollection for the term relations between the two texts. It
 * returns true as soon as any term reports HasTargetMatch.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Telvinia.Globalization;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    public class FilterUsedTerminology : IFilter
    {
        string m_sourcecolumn, m_targetcolumn;
        Cul m_sourcecul;
        Cul m_targetcul;
        TerminologyCollection m_terms;

        public FilterUsedTerminology(string sourcecol, Cul sourcecul, string targetcol, Cul targetcul, TerminologyCollection terms)
        {
            m_sourcecolumn = sourcecol;
            m_targetcolumn = targetcol;
            m_sourcecul = sourcecul;
            m_targetcul = targetcul;
            m_terms = terms;
        }

        public override bool lineDelegate(DataRow row)
        {
            TEContentType type = TEContentType.ParseContentType(row["contenttype"]);
            string sourcetext = StringOps.SubstituteXMLText(row[m_sourcecolumn].ToString(), true, true, type);
            string targettext = StringOps.SubstituteXMLText(row[m_targetcolumn].ToString(), true, true, type);
            System.Collections.Generic.Dictionary<ITerm, TermRelation> uniondict = m_terms.GetTranslations(sourcetext, m_sourcecul, targettext, m_targetcul);
            // Returns false when no term is found or when none of the found terms has a target
            // match.
            foreach (ITerm term in uniondict.Keys)
            {
                if (term.HasTargetMatch)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
