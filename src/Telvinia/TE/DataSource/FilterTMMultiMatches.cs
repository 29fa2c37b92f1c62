/*
 * Matches rows whose source text has more than one exact match in an ITranslationMemory for a
 * given file and for the source and target Cul values. The constructor loads the memory's table
 * only to learn the source column name by its position. For each row, lineDelegate asks
 * GetSimilarTranslations for matches and counts those with SimilarityValue 1.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telvinia.Globalization;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    public class FilterTMMultiMatches : IFilter
    {
        private readonly ITranslationMemory TM;
        private readonly DataTable table;
        private readonly string FileName;
        private readonly Cul sourcecul;
        private readonly Cul targetcul;

        public FilterTMMultiMatches(Cul s, Cul t, ITranslationMemory tm, string filename)
        {
            FileName = filename;
            sourcecul = s;
            targetcul = t;
            TM = tm;

            if (tm != null)
            {
                table = tm.GetTranslationMemory(s, t);
            }
        }

        public override List<DataRow> ApplyFilter(List<DataRow> rowstofilter)
        {
            return base.ApplyFilter(rowstofilter);
        }

        public override bool lineDelegate(DataRow row)
        {
            if (TM == null) return false;
            // Takes the name of the third column of the memory table, relying on the column order
            // the trailing comment gives; each row must have a column with that name.
            string sourcecolum = table.Columns[2].ColumnName; // id, contenttype, source, target, ...
            var sourcetext = row[sourcecolum] as string;
            TEContentType contenttype = TEContentType.ParseContentType(row["contenttype"] as string);
            List<SimilarTranslation> matches = TM.GetSimilarTranslations(null, sourcetext, contenttype, sourcecul, targetcul, FileName);
            if (matches.Count < 1) return false;
            var results100 = matches.Where(p => p.SimilarityValue == 1).ToList();
            // Example: similarities 1, 1 and 0.8 give two exact matches, so the method returns
            // true; a single exact match returns false.
            return results100.Count() > 1;
        }
    }
}
