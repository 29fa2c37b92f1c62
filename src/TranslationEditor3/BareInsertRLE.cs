/*
 * Prefixes each line of one row's target-column text with U+202B, the Unicode right-to-left
 * embedding mark. It parses the cell according to the row's content type, rewrites the document
 * text, and writes the serialized result back into the same cell.
 */
using System;
using System.Windows.Forms;
using System.Data;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;
using Telvinia.TE.Components;
using Telvinia.Data.RalroRix;

namespace TranslationEditor3
{
  public class BareInsertRLE : AbsBareOpDelegate
  {


    public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB)
    {

      TEContentType contentType = TEContentType.ParseContentType(row["contenttype"]);

        TextParserBase parser = TextParserFactory.GetParser(contentType);
        IDocument doc = parser.ParseData(row[paraCB.Callback.TargetColumnName].ToString());
        string text = doc.GetText();
        // Example: "ab\ncd" becomes U+202B "ab\n" U+202B "cd". Only "\n" is matched, so in "\r\n"
        // the "\r" stays at the end of the previous line.
        text = "\u202B" + text.Replace("\n", "\n\u202B");
        doc.ClearText();
        doc.Insert(0,0, text);
        row[paraCB.Callback.TargetColumnName] = parser.GetData(doc);
    }

  }
}
