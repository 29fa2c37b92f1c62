/*
 * Row predicate returning a row's boolean isambiguous column; DBNull there makes the cast throw.
 */
using System;
using System.Data;

namespace Telvinia.TE.DataSource
{
    public class FilterAmbiguousCompression : IFilter
    {
        public FilterAmbiguousCompression()
        {
        }

       public override bool lineDelegate(System.Data.DataRow row)
        {
            return (Boolean)row["isambiguous"];
        }

    }
}
