/*
 * Removes trailing spaces from each CRLF-separated line of one row's target cell, after running it
 * through StringOps.SubstituteXMLText for the row's content type. If no line changed, nothing is
 * written; otherwise the lines are rejoined, field tags from the original text are put back for
 * XML content, and the cached row is updated and rechecked in the grid.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Telvinia.TE.XML;
using System.Xml;
using Telvinia.TE.Components;
using System.Windows.Forms;
using Telvinia.TE.DataSource;

namespace TranslationEditor3 {
	public class BareRemoveTrailWS : AbsBareOpDelegate {
		public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB) {
			bool somethingchanged = false;
			TEContentType ctr = TEContentType.ParseContentType(row["contenttype"]);
			string origin = row[paraCB.Callback.TargetColumnName].ToString();
			string val = StringOps.SubstituteXMLText(origin, false, true, ctr);
			string[] spl = val.Split(new string[] { "\r\n" }, StringSplitOptions.None);
			// Only the space character is trimmed; tabs stay.
			char[] trimcharacters = new char[] { ' ' };
			for (int j = 0; j < spl.Length; j++) {
				string trim = spl[j].TrimEnd(trimcharacters);
				if (!trim.Equals(spl[j])) {
					somethingchanged = true;
					spl[j] = trim;
				}
			}
			if (!somethingchanged) {
				return;
			}
			StringBuilder sb = new StringBuilder();
			for (int j = 0; j < spl.Length; j++) {
				sb.Append(spl[j]);
				if (j + 1 < spl.Length) {
					sb.Append('\r');
					sb.Append('\n');
				}
			}
			val = sb.ToString();
			if (ctr.IsXMLContent) {
				// We got now the marked up string, but we parsed out all the field tags try to restore this now.
				List<XmlNode> fieldlist = StringOps.GetTagList(origin, "field");
				val = StringOps.SubstituteReplacementTags(val, fieldlist, ctr);
			}
			paraCB.Callback.Cache.Rows[i][paraCB.Callback.TargetColumnName] = val;
			paraCB.Callback.dgv.RecheckRow(i);
		}
	}

}
