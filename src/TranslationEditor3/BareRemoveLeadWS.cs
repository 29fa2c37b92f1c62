/*
 * Strips leading space characters from every CRLF-separated line of one row's target text, and
 * writes the result back only when at least one line actually lost spaces. Before trimming, the
 * text is passed through StringOps.SubstituteXMLText. For XML content types, the field tags taken
 * from the unchanged text are then substituted back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telvinia.TE.Forms;
using System.Windows.Forms;
using System.Data;
using Telvinia.TE.Components;
using TEMaster;
using Telvinia.TE.ApplicationSettings;
using Telvinia.TE.DataSource;
using Telvinia.TE.XML;
using System.Xml;

namespace TranslationEditor3{
	public class BareRemoveLeadWS : AbsBareOpDelegate {
		public override void rowDel(System.Data.DataRow row, int i, IBulkDelegateCallbackSource paraCB) {
			bool shortened = false;
			// Get the latest Row from the cache.
			row = paraCB.Callback.Cache.Rows[i];
			TEContentType type = TEContentType.ParseContentType(row["contenttype"]);
			// Get the entire target string.
			string txt = row[paraCB.Callback.TargetColumnName].ToString();
			string sub = StringOps.SubstituteXMLText(txt, false, true, type);
			// Split it if we have a multi-lined target string
			string[] parts = sub.Split(new string[] { "\r\n" }, StringSplitOptions.None);
			// Remove leading whitespaces.
			char[] chars = new char[]{' '};
			// Only the plain space character is trimmed, so tabs and other whitespace stay; for
			// example "  ab\r\n cd" becomes "ab\r\ncd".
			for(int l = 0;l < parts.Length;l++) {
				string cutpart = parts[l].TrimStart(chars);
                if (!cutpart.Equals(parts[l]))
                {
                    shortened = true;
					parts[l] = cutpart;
                }
            }
            // Returning here leaves the cache untouched and skips RecheckRow when no line started
            // with a space.
            if (!shortened) { return; }
			// Write them back into a new TargetString.
            StringBuilder txtb = new StringBuilder();
            for (int l = 0; l < parts.Length; l++)
            {
                txtb.Append(parts[l]);
				// CRLF goes between parts but not after the last one, so the line count matches
				// the split, and a trailing empty part keeps its trailing CRLF.
				if(l + 1 < parts.Length) {
					txtb.Append('\r');
					txtb.Append('\n');
				}
            }
            sub = txtb.ToString();
			// restore xliff tags if necessary.
			if (type.IsXMLContent) {
				// The field tags are read from the original txt, not from the substituted sub.
				List<XmlNode> list = StringOps.GetTagList(txt, "field");
				sub = StringOps.SubstituteReplacementTags(sub, list, type);
			}
			// The edit is written through the cache row at index i, and the grid is then asked to
			// recheck that same row.
			paraCB.Callback.Cache.Rows[i][paraCB.Callback.TargetColumnName] = sub;
            paraCB.Callback.dgv.RecheckRow(i);
		}

	}
}
