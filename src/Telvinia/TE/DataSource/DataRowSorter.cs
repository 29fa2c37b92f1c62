/*
 * Orders DataRow objects by the value in one named column, in ascending or descending order. When
 * the special content type option is set, each cell is first turned into text through
 * StringOps.SubstituteXMLText, using that row's own parsed content type, so rows compare by
 * substituted text rather than raw value. Cells that are not IComparable sort before the rest.
 */
using System;
using System.Collections.Generic;
using Telvinia.TE.Components;
using System.Data;

namespace Telvinia.TE.DataSource
{
    internal class DataRowSorter : System.Collections.Generic.IComparer<DataRow>
    {
        string index;
        System.Windows.Forms.SortOrder direction;
        bool _specialcontenttype;

        /// <summary>
        /// index is the column name used to read each row. Any direction other than Ascending, None
        /// included, gives the reversed order.
        /// </summary>
        public DataRowSorter(string index, System.Windows.Forms.SortOrder direction, bool specialcontenttype)
        {
            this.index = index;
            this.direction = direction;
            this._specialcontenttype = specialcontenttype;
        }

        #region IComparer<DataRow> Members

        public int Compare(DataRow x, DataRow y)
        {
            object valueX, valueY;
            // Each row's content type comes from its own contenttype cell, so two rows of
            // different types are substituted differently before they are compared.
            if (this._specialcontenttype)
            {
                TEContentType typeX = TEContentType.ParseContentType(x[Constants.FIELD_TRANSLATION_TYPE]);
                TEContentType typeY = TEContentType.ParseContentType(y[Constants.FIELD_TRANSLATION_TYPE]);
                // replace special chars
                valueX = StringOps.SubstituteXMLText(x[index].ToString(), false, false, typeX);
                valueY = StringOps.SubstituteXMLText(y[index].ToString(), false, false, typeY);
            }
            else
            {
                valueX = x[index];
                valueY = y[index];
            }

            // do the comparison
            IComparable cmpX, cmpY;
            cmpX = (valueX is IComparable) ? (IComparable)(valueX) : "";
            cmpY = (valueY is IComparable) ? (IComparable)(valueY) : "";
            // Example: if x is null and y is a number, order = 0 - 1 = -1, so x comes first when
            // ascending and last otherwise. If both are non-comparable, the result is 0.
            if (!(valueX is IComparable) || !(valueY is IComparable))
            {
                // empty cells sort before any value
                int order = (valueX is IComparable ? 1 : 0) - (valueY is IComparable ? 1 : 0);
                return (direction == System.Windows.Forms.SortOrder.Ascending) ? order : -order;
            }
            // Here both values are IComparable. In the special case they are strings, whose
            // CompareTo is culture-sensitive.
            if (direction == System.Windows.Forms.SortOrder.Ascending)
                return cmpX.CompareTo(cmpY);
            return cmpY.CompareTo(cmpX);
        }

        #endregion
    }
}
