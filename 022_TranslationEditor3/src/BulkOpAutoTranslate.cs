using System;
using System.Collections.Generic;
using System.Data;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;
using System.Xml;

namespace TranslationEditor3 {
    public class AutoTranslateException : Exception {
        public int ErrorCode { get; protected set; }

        public AutoTranslateException(int code) {
            ErrorCode = code;
        }
    }

    public class BareAutoTranslate : AbsBareOpDelegate {
        protected internal BulkOpAutoTranslate bulkOp;
        private bool replaceTexts { get; set; }

        public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB) {
            try {
                row = paraCB.Callback.Cache.Rows[i];
                var cType = TEContentType.ParseContentType(row["contenttype"]);

                var input = row[paraCB.Callback.SourceCoumnlName].ToString();
                var sansInput = StringOps.SubstituteXMLText(input, false, true, cType);

                if (!(bulkOp.Dialog as frmAutoTranslate).ReplaceExistingTexts()) {
                    var sansTarget = StringOps.SubstituteXMLText(row[paraCB.Callback.TargetColumnName].ToString().Trim(), true, true, cType);
                    if (sansTarget != "")
                        return;
                }

                var postText = bulkOp.at.Translate(sansInput);

                if (postText.Equals("__400NoAPIkey__"))
                    throw new AutoTranslateException(1);

                if (postText.Equals("__403limitexceeded__"))
                    throw new AutoTranslateException(2);

                if (postText.Equals("__400APIkeyinvalid__"))
                    throw new AutoTranslateException(3);

                if (cType.IsXMLContent) { // Re-add the tags we removed before.
                    List<XmlNode> tagList = StringOps.GetTagList(input, "field");
                    postText = StringOps.SubstituteReplacementTags(postText, tagList, cType);
                }
                paraCB.Callback.Cache.Rows[i][paraCB.Callback.TargetColumnName] = postText;

                paraCB.Callback.dgv.RecheckRow(i);
            } catch (Exception) {
            }
        }
    }
}
