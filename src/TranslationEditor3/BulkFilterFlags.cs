namespace TranslationEditor3
{
    using System;
    using System.Windows.Forms;
    using Telvinia.TE.DataSource;

    using Telvinia.TE;

    /// <summary>
    /// Implements a single layout-bulk filter that uses flags;
    /// its implementation details are kept in abstact base class AbsBulkFilterDelegate which does useful delegation in ctor
    /// </summary>
    public class BulkFilterFlags : AbsBulkFilterDelegate
    {
        protected frmFilterFlags dlg;
        
        public BulkFilterFlags() : base( FilterBits.None, BulkDelegateInitFact.CreateIniObject("mnuViewFilterCustomFlags") )
        {}

        public override Form Dialog
        {
            get
            {
                return dlg;
            }
        }

        public override void PrepareDialog()
        {
            dlg = new frmFilterFlags();
        }

        protected override void PrepareFilter()
        {
            Delegate = new FilterFlags(dlg.ActiveMask, dlg.InvertMask, para.TargetCulture);
        }
    }
}
