/*
 * A row filter that keeps rows whose current source or target text differs from the text the given
 * revision stored for that row's id. The column names and revision number are fixed in the
 * constructor, so later changes to the source or target culture are not picked up.
 */
using System.Data;
using Telvinia.TE.Components;
using Telvinia.Data;
using System.Windows.Forms;
using Telvinia.Spreadsheet;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource
{
    public class FilterChangesToRevision : IFilter
    {
        private int m_revision_number;
        private string srccol;
        private string tgtcol;
        private IDbDataSource _datasource;

        public FilterChangesToRevision(IDbDataSource datasource, int revision_number)
        {
            // Requires CulCol to have both a source and a target entry when the filter is built.
            _datasource = datasource;
            srccol = _datasource.CulCol.Src.GetEffColName();
            tgtcol = _datasource.CulCol.Tgt.GetEffColName();
            this.m_revision_number = revision_number;
        }

        public override bool lineDelegate(DataRow row)
        {
            TranslationRevision t = _datasource.GetRevisionText((int)row["id"], _datasource.CulCol.Src.Eff, _datasource.CulCol.Tgt.Eff, m_revision_number);
			// Rows with no stored text for that revision are left out rather than counted as
			// changed.
			if(t == null)
				return false;
			return (t.SourceText != row[srccol].ToString() || t.TargetText != row[tgtcol].ToString());
        }


    }
}
