/*
 * Inverts the letter casing of a row's target text across the whole parsed document, using the
 * target culture.
 */
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.TE.Components;

namespace TranslationEditor3
{
    /// <summary>
    /// Inverts the casing of the target text of a row.
    /// </summary>
    public class BareInvertCasing : AbsBareOpDelegate
    {
        public override void rowDel(System.Data.DataRow row, int i, IBulkDelegateCallbackSource paraCB)
        {
            TextParserBase parser = TextParserFactory.GetParser(row["contenttype"].ToString());
            text = paraCB.Callback.Cache.Rows[i][paraCB.Callback.TargetColumnName] as string;
            doc = parser.ParseData(text);
            doc.InvertCasing(PositionFactory.Create(0, 0), PositionFactory.Create(doc.LineCount - 1, doc.GetLineLength(doc.LineCount - 1)), paraCB.Callback.TargetCulture);
            paraCB.Callback.Cache.Rows[i][paraCB.Callback.TargetColumnName] = parser.GetData(doc);
        }
    }
}
