/*
 * Converts a spell-checking grid's translations to RTF on a background worker and writes the
 * result into a caller-supplied DataObject. The constructor creates one worker that supports
 * progress and cancellation. createBWToDataobject attaches the conversion handler and returns that
 * worker, which the caller then starts.
 */
using Telvinia.Diagnostics;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Telvinia.TE.Forms;

namespace Telvinia.Rtf {
    public class TranslationsRtfDoc {
        #region fields
        protected RtfDoc baseDoc;
        protected BackgroundWorker bw;
        protected SpellCheckDataGridView dgv;
        #endregion

        #region ctor
        public TranslationsRtfDoc(SpellCheckDataGridView dgv) {
            this.dgv = dgv;
            baseDoc = new RtfDoc();
            bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
        }
        #endregion

        #region public methods

        public BackgroundWorker createBWToDataobject(DataObject dataObject) {
            bw.DoWork += (o, e) => {
                try {
                    baseDoc.body = new TranslationsRtfBody(dgv, bw);
                    baseDoc.emitToDataObject(dataObject);
                } catch (Exception ex) {
                    ErrorManager.Write("Error Converting to Rtf:\n" + ex.Message, ErrorType.Error);
                    // The exception is caught here, so it never reaches RunWorkerCompleted's
                    // Error; instead it is logged and cancellation is requested.
                    bw.CancelAsync();
                }
            };
            return bw;
        }
        #endregion
    }
}
