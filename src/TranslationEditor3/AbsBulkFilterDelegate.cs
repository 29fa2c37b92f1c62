/*
 * Runs a bulk filter in a fixed order: check applicability, prepare and show the optional dialog,
 * let the subclass build the filter, then register it with the translation cache. Subclasses
 * supply PrepareFilter, and may override isApplicable, Dialog and PrepareDialog. The menu data
 * comes straight from the BulkDelegateInit. WinTrans must be set before Start runs.
 */
using System.Drawing;
using System.Windows.Forms;

using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
    /// <summary>
    /// Base of the bulk filters: <see cref="Start"/> shows the dialog (if any), builds <see cref="Delegate"/>
    /// (null when cancelled) and adds it to the filters of the translation cache.
    /// </summary>
    public abstract class AbsBulkFilterDelegate : IBulkFilterDelegate
    {
        protected BulkDelegateInit ini;
        private FilterBits _bit;

        /// <summary>
        /// A filter built with this constructor carries FilterBits.None as its bit.
        /// </summary>
        public AbsBulkFilterDelegate(BulkDelegateInit iniObj)
            : this(FilterBits.None, iniObj)
        { }

        public AbsBulkFilterDelegate(FilterBits bit, BulkDelegateInit iniObj)
        {
            _bit = bit;
            ini = iniObj;
        }

        protected BulkDelegateCallBacks para { get; set; }

        protected abstract void PrepareFilter();

        protected virtual bool isApplicable()
        {
            return true;
        }

        public bool IsApplicable
        {
            get { return isApplicable(); }
        }

        public FilterBits bit { get { return _bit; } }
        public IFilter Delegate { get; protected set; }

        public int InsertionIndex { get { return ini.InsertionIndex; } }
        public string MenuTextKey { get { return ini.MenuTextKey; } }
        public string MenuItemName { get { return ini.MenuItemName; } }
        public string ProgressKey { get { return ini.ProgressKey; } }
        public Image MenuImage { get { return ini.Icon; } }
        public bool[] LicenseDep { get { return ini.LicenseMap; } }

        public IBulkDelegateCallbackSource WinTrans { get; set; }

        public virtual Form Dialog { get { return null; } }

        public virtual void PrepareDialog() { }

        public virtual void Start()
        {
            // Cleared first, so a filter that is not applicable, or whose dialog is cancelled,
            // leaves Delegate null instead of keeping the previous run's filter.
            Delegate = null;
            para = WinTrans.Callback;
            if (!IsApplicable)
                return;
            PrepareDialog();
            // Any result other than OK stops the run before PrepareFilter, so no filter is built.
            if (Dialog != null && Dialog.ShowDialog(para.Win) != DialogResult.OK)
                return;
            PrepareFilter();
            if (Delegate != null)
            {
                // The wait cursor is shown only while the cache adds the filter. The finally block
                // restores the previous cursor even if AddFilter throws.
                Cursor old = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    para.Cache.AddFilter(Delegate);
                }
                finally
                {
                    Cursor.Current = old;
                }
            }
        }
    }
}
