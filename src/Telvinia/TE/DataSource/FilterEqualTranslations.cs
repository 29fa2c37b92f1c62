using System;
using System.Collections.Generic;
using System.Data;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Keeps the rows whose (non-empty) target text equals the text of one of the source columns.
    /// </summary>
    public class FilterEqualTranslations : IFilter
    {
        private List<string> sourcecolumns;
        private string targetcolumn;

        public FilterEqualTranslations(List<string> sourcecols, string targetcol)
        {
            sourcecolumns = sourcecols;
            targetcolumn = targetcol;
        }

        public override bool lineDelegate(DataRow row)
        {
            string target = row[targetcolumn].ToString();
            if (target.Trim().Length == 0)
                return false;
            foreach (string col in sourcecolumns)
            {
                if (row[col].ToString() == target)
                    return true;
            }
            return false;
        }
    }
}
