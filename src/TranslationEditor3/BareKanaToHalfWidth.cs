using System.Data;
using Telvinia.Data;

namespace TranslationEditor3
{
    public class BareKanaToHalfWidth : AbsBareOpDelegate
    {
        /// <summary>
        /// For the given row convert all Katakana characters to halfwidth form
        /// </summary>
        /// <param name="row">the current data row</param>
        /// <param name="i">the current row index in cache.rows (callback.Cache.Rows[i])</param>
        public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB)
        {
            row = paraCB.Callback.Cache.Rows[i];

            text = row[paraCB.Callback.TargetColumnName].ToString();

            string convStr = StringConvert.ConvertKatakanaToHalfwidthForm(text);

            if (text != convStr)
            {
                row[paraCB.Callback.TargetColumnName] = convStr;
            }
        }

    }
}
