/*
 * Converts katakana in one cached row's target column to full-width form, writing the cell only
 * when the conversion changed the text.
 */
using System.Data;
using Telvinia.TE.XML;
using Telvinia.TE.Components;
using System.Windows.Forms;
using Telvinia.TE.DataSource;

namespace TranslationEditor3 {
	public class BareKanaToFullWidth : AbsBareOpDelegate {
		public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB) {
			// The passed row is replaced by cache row i.
			row = paraCB.Callback.Cache.Rows[i];
			string val = row[paraCB.Callback.TargetColumnName].ToString();
			string conv = Telvinia.Data.StringConvert.ConvertKatakanaToFullwidthForm(val);
			if (val != conv) {
				row[paraCB.Callback.TargetColumnName] = conv;
			}
		}
	}

}
