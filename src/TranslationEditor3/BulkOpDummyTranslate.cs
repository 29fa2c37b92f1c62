using System;
using System.Windows.Forms;
using Telvinia.TE.Components;

namespace TranslationEditor3
{
    /// <summary>
    /// Bulk operation to create dummy translations, instantiates <see cref="BareDummyTranslate"/>
    /// </summary>
    public class BulkOpDummyTranslate : BulkOpGeneric
    {
        public int currentIndex;
        public string Text;
        private frmDummyTranslate dlg;

        /// <summary>
        /// Bulk operation constructor, instantiates <see cref="BareDummyTranslate"/>
        /// </summary>
        public BulkOpDummyTranslate()
            : base(new BareDummyTranslate(), BulkDelegateInitFact.CreateIniObject("mnuEditTextDummyTranslate"))
        {
            (Operation as BareDummyTranslate).bulkOp = this;
        }

        /// <summary>
        /// Dialog
        /// </summary>
        public override void PrepareDialog()
        {
            try
            {
                dlg = new frmDummyTranslate(Callback.SourceCulture, Callback.TargetCulture);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public DummytranslateModelBase Model { get; protected set; }

        /// <summary>
        /// Start of bulk operation
        /// </summary>
        public override void PrepareStart()
        {
            Model = dlg.Model;
        }

        /// <summary>
        /// Dialog
        /// </summary>
        public override System.Windows.Forms.Form Dialog
        {
            get { return dlg; }
        }
	  
	  
    }
}
