/*
 * Defines an error type that carries a code or a message, and a row operation that
 * machine-translates one cached row. The source text has its XML removed and goes to the
 * translator. Tags are then restored before the result is written to the target column and the
 * grid row is rechecked. Translator failures rise as AutoTranslateException, and every other
 * exception is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;
using System.Xml;
using Telvinia.AutoTranslation;

namespace TranslationEditor3 {
    public class AutoTranslateException : Exception {
        public int ErrorCode { get; protected set; }

        public AutoTranslateException(int code) {
            ErrorCode = code;
        }

        public AutoTranslateException(string message) : base(message) {
        }
    }

    public class BareAutoTranslate : AbsBareOpDelegate {
        protected internal BulkOpAutoTranslate bulkOp;
        private bool replaceTexts { get; set; }

        public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB) {
            try {
                // The row passed in is replaced by the cached row at index i, so the cache is what
                // gets read.
                row = paraCB.Callback.Cache.Rows[i];
                var cType = TEContentType.ParseContentType(row["contenttype"]);

                var input = row[paraCB.Callback.SourceColumnName].ToString();
                var sansInput = StringOps.SubstituteXMLText(input, false, true, cType);

                // Unless the dialog asks to replace texts, a row whose target is non-empty after
                // tag removal is left alone.
                if (!(bulkOp.Dialog as frmAutoTranslate).ReplaceExistingTexts()) {
                    var sansTarget = StringOps.SubstituteXMLText(row[paraCB.Callback.TargetColumnName].ToString().Trim(), true, true, cType);
                    if (sansTarget != "")
                        return;
                }

                var request = new TranslationRequest() { text = sansInput, srcCul = bulkOp.at.srcCul, tgtCul = bulkOp.at.tgtCul };
                var postText = bulkOp.at.Translate(request);

                // A null translation ends the operation with the request's error text.
                if (postText == null)
                    throw new AutoTranslateException(request.Result.ErrorTxt);

                if (cType.IsXMLContent) { // Re-add the tags we removed before.
                    // Tags come from the original input because the text sent to the translator no
                    // longer has them.
                    List<XmlNode> tagList = StringOps.GetTagList(input, "field");
                    postText = StringOps.SubstituteReplacementTags(postText, tagList, cType);
                }
                paraCB.Callback.Cache.Rows[i][paraCB.Callback.TargetColumnName] = postText;

                paraCB.Callback.dgv.RecheckRow(i);
            } catch (AutoTranslateException) {
                throw;
            } catch (Exception) {
            }
        }
    }
}
