/*
 * Keeps only rows whose text in the chosen column still has spelling hits. The text is first
 * passed through StringOps.SubstituteXMLText according to the row's contenttype, and the result is
 * then checked by the shared DocSpellCheck.
 */
using System.Data;
using Telvinia.Data.SpellCheck;
using Telvinia.TE.Components;


namespace Telvinia.TE.DataSource
{
    public class FilterSpelling : IFilter
    {
        private string m_column;
        private DocSpellCheck m_spellcheck;

        public FilterSpelling(string column, DocSpellCheck spellcheck)
        {
            m_column = column;
            m_spellcheck = spellcheck;
        }

        public override bool lineDelegate(System.Data.DataRow row)
        {
            string text = row[m_column].ToString();
			TEContentType contentType = TEContentType.ParseContentType(row["contenttype"]);
            text = StringOps.SubstituteXMLText(text, true, true, contentType);
            return (m_spellcheck.CheckLine(0, text).Count > 0);
        }
    }
}
