/*
 * Runs automatic translation as a bulk operation. The BareAutoTranslate operation is linked back
 * to this object, and the dialog collects the target culture and the service. PrepareStart builds
 * the AutoTranslation from those choices and the user's API keys, and then Start runs the generic
 * bulk loop.
 */
using Telvinia.AutoTranslation;
using Telvinia.Globalization;
using Telvinia.Data.RalroRix;
using Telvinia.TE.DataSource;
using Telvinia.TE.XML;
using System;
using System.Windows.Forms;

namespace TranslationEditor3
{
    public class BulkOpAutoTranslate : BulkOpGeneric
    {
        public AutoTranslation at;
        private frmAutoTranslate dlg;

        public BulkOpAutoTranslate()
            : base(new BareAutoTranslate(), BulkDelegateInitFact.CreateIniObject("mnuEditTextAutoTranslate"))
        {
            (Operation as BareAutoTranslate).bulkOp = this;
        }

        public override Form Dialog
        {
            get { return dlg; }
        }

        public override void PrepareDialog()
        {
            dlg = new frmAutoTranslate(this.Callback.Session, 0L, new Func<bool, long>((this.WinTrans as Windows.WindowTranslation).updateAutoTranslationTotalCharacters));
        }

        /// <summary>
        /// Reads dlg, so PrepareDialog must have run before this.
        /// </summary>
        public override void PrepareStart()
        {
            at = new AutoTranslation(this.Callback.SourceCulture, dlg.at.tgtCul);
            at.tg.init(this.Callback.Session.UserSettings.DeeplAPIkey, this.Callback.Session.UserSettings.GoogleAPIkey);
            at.TranslationService = dlg.SelectedService;
        }

        /// <summary>
        /// An AutoTranslateException from the base run is shown in an error box and is not
        /// rethrown.
        /// </summary>
        public override void Start()
        {
            try
            {
                base.Start();
            }
            catch (AutoTranslateException e)
            {
                TEMessageBox.ShowError("error.GenericError", e.Message);
            }
        }
    }
}
