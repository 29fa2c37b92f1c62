/*
 * Decides whether one row passes a single column filter. It takes the value from the column named
 * by the expression's field, optionally turns embedded XML markup into plain text first, and lets
 * Filter.Check compare that value with the expression.
 */
using System;
using System.Data;
using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.Data;

namespace Telvinia.TE.DataSource
{
    public class FilterColumn : DataSource.IFilter
    {
        private String column;
        private FilterExpression filter;
        /// <summary>
        /// When true, the cell is read as text and run through StringOps.SubstituteXMLText with the
        /// row's "contenttype", so the filter sees processed text. When false, the raw cell object
        /// is checked.
        /// </summary>
        private bool _hascontenttype;

        public string Column
        {
            get
            {
                return column;
            }
        }
        public FilterExpression Expression
        {
            get
            {
                return filter;
            }
        }

        public FilterColumn(String column, FilterExpression filter, bool hascontenttype)
        {
            this.column = column;
            this.filter = filter;

            _hascontenttype = hascontenttype;
        }

        /// <summary>
        /// Verify whether the row is valid for this filter.
        /// </summary>
        /// <param name="row">the row to verify</param>
        /// <returns>whether the row is valid for this filter</returns>
        public override bool lineDelegate(DataRow row)
        {
            object val;
            if (_hascontenttype)
            {
                TEContentType contenttype = TEContentType.ParseContentType(row["contenttype"]);

                // The field name "source" is read from the "projectname" column; any other field
                // name is used directly as the column name.
                val = StringOps.SubstituteXMLText(
                    row[filter.Field.Equals("source") ? "projectname" : filter.Field].ToString(),
                    true, true, contenttype);
            }
            else
            {
                val = row[filter.Field.Equals("source") ? "projectname" : filter.Field];
            }
            return Telvinia.Data.Filter.Check(val, filter);
        }
    }
}
