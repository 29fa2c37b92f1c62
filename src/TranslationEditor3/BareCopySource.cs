using System.Data;

namespace TranslationEditor3
{
    /// <summary>
    /// Copies the (first) source text of a row into its target.
    /// </summary>
    public class BareCopySource : AbsBareOpDelegate
    {
        public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB)
        {
            row = paraCB.Callback.Cache.Rows[i];
            row[paraCB.Callback.TargetColumnName] = row[paraCB.Callback.SourceColumnName].ToString();
            Changed = true;
        }
    }
}
