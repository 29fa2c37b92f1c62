/*
 * Builds RTF table cells from a DataGridView. One constructor makes a header cell from a column's
 * header text and style. The other makes a data cell: a status picture for the editstate column,
 * or the cell text parsed with a parser chosen by the row's content type. A data cell then flags
 * its first paragraph as inside a table.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Telvinia.Data.RalroRix;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;

using TEMaster;

namespace Telvinia.Rtf
{
    internal class TranslationsRtfCell : Cell
    {
        protected Telvinia.Data.RalroRix.FormatInformation rawDefaultFormat { get; private set; }

        internal TranslationsRtfCell(DataGridViewColumn dgvcol)
        {
            // Uses the header cell's own style when it has one, otherwise a 9pt Arial Unicode MS
            // style.
            DataGridViewCellStyle _headernewfmt = dgvcol.HeaderCell.HasStyle ? dgvcol.HeaderCell.Style : new DataGridViewCellStyle() { Font = new System.Drawing.Font("Arial Unicode MS", 9.0f, System.Drawing.FontStyle.Regular) };
            // A style without a font is replaced by a 9pt Arial one, so the paragraph gets a font.
            if (_headernewfmt.Font == null) _headernewfmt = new DataGridViewCellStyle() { Font = new System.Drawing.Font("Arial", 9.0f, System.Drawing.FontStyle.Regular) };

            this.children = (new TextPara[] { new TranslationsRtfTextPara(_headernewfmt, dgvcol.HeaderText) { par = false } }).Cast<Rtf.BaseElement>();
        }

        internal TranslationsRtfCell(DataGridViewCell dgvc, SpellCheckDataGridView dgv)
		{
            string pic;
            // Only the part before the first '|' is compared, so a name such as "editstate|x" also
            // matches.
            if (dgvc.OwningColumn.Name.Split('|')[0].Equals("editstate"))
            {
                // Enum.Parse throws if the cell text is neither an EditState name nor a number.
                EditState editstate = (EditState)Enum.Parse(typeof(EditState), dgvc.Value.ToString());

                switch (editstate)
                {
                    case EditState.Approved: pic = Rtf.pics.ES_approved; break;
                    case EditState.Question: pic = Rtf.pics.ES_Question; break;
                    case EditState.NeedsCorrection: pic = Rtf.pics.ES_NeedsCorr; break;
                    case EditState.Translated: pic = Rtf.pics.ES_Translated; break;
                    case EditState.Edited: pic = Rtf.pics.ES_Edited; break;
                    // Any state not listed above uses the ES_NotEdited picture.
                    default: pic = Rtf.pics.ES_NotEdited; break;
                }

                // The picture string becomes plain text with doParsing off, inside a single
                // paragraph.
                this._children = new TextPara[]{
					new TextPara(new TextNode[] { 
						new TextNode(new BaseElement[] {
							new PlainText(pic) {doParsing = false}
						})
					}) { par = false }
				};
            }
            else
            {
                // The row's contenttype cell selects the parser that reads this cell's value.
                TEContentType contentType = TEContentType.ParseContentType(dgv.Rows[dgvc.RowIndex].Cells["contenttype"].Value);
                TextParserBase parser = TextParserFactory.GetParser(contentType);
                IDocument doc = parser.ParseData(dgvc.Value.ToString());

                this.children = (new TextPara[] { new TranslationsRtfTextPara(doc, dgvc, doc.GetText()) { par = false } }).Cast<Rtf.BaseElement>();
			}
			(((_children[0] as TextPara).Format as InlTextParaFormat)).intbl = true;
		}

	}
}
