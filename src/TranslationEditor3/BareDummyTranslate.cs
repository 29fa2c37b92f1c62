/*
 * Fills a row's target with text generated from its source by the model held in bulkOp.
 */
using System.Data;

namespace TranslationEditor3
{
    /// <summary>
    /// Writes a dummy translation (made by the model chosen in <see cref="frmDummyTranslate"/>) into the target.
    /// </summary>
    public class BareDummyTranslate : AbsBareOpDelegate
    {
        protected internal BulkOpDummyTranslate bulkOp;

        public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB)
        {
            row = paraCB.Callback.Cache.Rows[i];
            string source = row[paraCB.Callback.SourceColumnName].ToString();
            string target = row[paraCB.Callback.TargetColumnName].ToString();
            // Rows with an empty source are left untouched and are not marked changed.
            if (source.Length == 0)
                return;
            // A target that is only whitespace counts as empty, so it is overwritten even when
            // ReplaceExisting is off.
            if (!bulkOp.Model.ReplaceExisting && target.Trim().Length > 0)
                return;
            // The row index and the generated text are stored on bulkOp. The last written row and
            // its text stay readable there after the run.
            bulkOp.currentIndex = i;
            bulkOp.Text = bulkOp.Model.CreateText(source);
            row[paraCB.Callback.TargetColumnName] = bulkOp.Text;
            Changed = true;
        }
    }
}
