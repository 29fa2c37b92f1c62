using System;
using System.Data;

namespace TranslationEditor3
{
    public class BareDeleteRLE : AbsBareOpDelegate
    {
        /// <summary>
        /// Called on a row
        /// </summary>
        /// <param name="row">actual datarow</param>
        /// <param name="i">row</param>
        /// <param name="paraCB">interface for acessing important objects</param>
        public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB)
        {
            string text = paraCB.Callback.Cache.Rows[i][paraCB.Callback.TargetColumnName].ToString();

            //remove rle
            string clear = text.Replace("\x202b", "");

            paraCB.Callback.Cache.Rows[i][paraCB.Callback.TargetColumnName] = clear;
        }
    }
}
