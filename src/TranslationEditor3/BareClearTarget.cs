using System.Data;

namespace TranslationEditor3
{
    /// <summary>
    /// Empties the target text of a row.
    /// </summary>
    public class BareClearTarget : AbsBareOpDelegate
    {
        public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB)
        {
            row = paraCB.Callback.Cache.Rows[i];
            row[paraCB.Callback.TargetColumnName] = "";
            Changed = true;
        }
    }
}
