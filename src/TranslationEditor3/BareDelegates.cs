/*
 * Two per-row operations for bulk processing, each called with a data row, a row index and a
 * callback source. One uncompresses the items of ambiguous rows through the database data source.
 * The other upper-cases the whole target-column text of the cached row at that index, using a
 * parser chosen by the row's content type.
 */
using System;
using System.Data;

using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
    #region Local Menu
    // Uncompress rows with isAmbiguous==true
    public class BareUnCompress : AbsBareOpDelegate
    {
        public override void rowDel(System.Data.DataRow row, int i, IBulkDelegateCallbackSource paraCB)
        {
            // Rows whose "isambiguous" flag is false are skipped. The direct unboxing cast throws
            // if the column holds DBNull.
            bool bAmbiguous = (bool)row["isambiguous"];
            if (!bAmbiguous)
                return;
            int id = (int)row["id"];
            (paraCB.Callback.Session.DataSource as IDbDataSource).UncompressItems(id);
        }
    }
    #endregion

    #region Context Menu

    public class BareToUpper : AbsBareOpDelegate
    {
        public override void rowDel(System.Data.DataRow row, int i, IBulkDelegateCallbackSource paraCB)
        {
            TextParserBase parser = TextParserFactory.GetParser(row["contenttype"].ToString());
            // The text comes from the callback cache at index i, not from the row argument, which
            // only supplies the content type.
            text = paraCB.Callback.Cache.Rows[i][paraCB.Callback.TargetColumnName] as string;
            doc = parser.ParseData(text);
            doc.ChangeCasing(PositionFactory.Create(0, 0), PositionFactory.Create(doc.LineCount - 1, doc.GetLineLength(doc.LineCount - 1)), CharCasing.Upper, paraCB.Callback.TargetCulture);
            paraCB.Callback.Cache.Rows[i][paraCB.Callback.TargetColumnName] = parser.GetData(doc);
        }
    }
    #endregion

}
