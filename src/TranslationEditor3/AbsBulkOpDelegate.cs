/*
 * Drives a bulk operation over rows of the translation cache. Start shows the optional dialog and
 * collects the selected row indexes from the grid. If nothing is selected, it may ask for
 * confirmation before taking every row. Execute then calls the subclass's rowDel for each index,
 * with an optional auto revision created before and after the loop. Callback is read from WinTrans
 * on each access, so WinTrans must be set before Start or Execute runs.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
    /// <summary>
    /// Base of the bulk operations: runs <see cref="rowDel"/> on the selected rows of the translation window
    /// (on all rows after confirmation if none is selected), between the two auto revisions.
    /// </summary>
    public abstract class AbsBulkOpDelegate : IBulkOpDelegate, IBulkDelegateCallbackSource
    {
        protected BulkDelegateInit ini;

        public AbsBulkOpDelegate(BulkDelegateInit iniObj)
        {
            ini = iniObj;
        }

        protected abstract void rowDel(DataRow row, int i);

        public virtual bool IsApplicable { get { return true; } }
        public int InsertionIndex { get { return ini.InsertionIndex; } }
        public string MenuTextKey { get { return ini.MenuTextKey; } }
        public string MenuItemName { get { return ini.MenuItemName; } }
        public string ProgressKey { get { return ini.ProgressKey; } }
        public Image MenuImage { get { return ini.Icon; } }
        public bool[] LicenseDep { get { return ini.LicenseMap; } }
        public string AutoRevisionDescriptionPre { get { return ini.AutoRevisionDescriptionPre; } }
        public string AutoRevisionDescriptionPost { get { return ini.AutoRevisionDescriptionPost; } }
        public string ConfirmDialogText { get { return ini.ConfirmDialogText; } }
        public string ConfirmDialogHeader { get { return ini.ConfirmDialogHeader; } }

        public IBulkDelegateCallbackSource WinTrans { get; set; }

        public BulkDelegateCallBacks Callback
        {
            get { return WinTrans.Callback; }
        }

        public virtual Form Dialog { get { return null; } }

        public virtual void PrepareDialog() { }

        public virtual void PrepareStart() { }

        /// <summary>
        /// Shows the dialog (if any), then works on the selected rows; without selection asks whether all rows
        /// shall be changed.
        /// </summary>
        public virtual void Start()
        {
            BulkDelegateCallBacks cb = Callback;
            PrepareDialog();
            if (Dialog != null && Dialog.ShowDialog(cb.Win) != DialogResult.OK)
                return;

            List<int> rows = new List<int>();
            DataGridView dgv = cb.dgv;
            if (dgv != null)
            {
                // Rows of selected cells and selected rows are merged, indexes outside the cache
                // are dropped, and duplicates are removed in ascending order. For example,
                // selected cells in rows 3 and 1 plus selected row 3 give [1, 3].
                rows = dgv.SelectedCells.Cast<DataGridViewCell>().Select(c => c.RowIndex)
                    .Concat(dgv.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index))
                    .Where(r => r >= 0 && r < cb.Cache.Rows.Count).Distinct().OrderBy(r => r).ToList();
            }
            if (rows.Count == 0)
            {
                // With an empty ConfirmDialogText no question is asked, and every row is
                // processed.
                if (!string.IsNullOrEmpty(ConfirmDialogText)
                    && TEMessageBox.ShowYesNo(ConfirmDialogHeader, ConfirmDialogText) != DialogResult.Yes)
                    return;
                rows = Enumerable.Range(0, cb.Cache.Rows.Count).ToList();
            }
            Execute(rows);
            if (dgv != null)
                dgv.Invalidate();
        }

        /// <summary>
        /// Runs the operation on the given row indexes of the translation cache.
        /// </summary>
        public void Execute(IEnumerable<int> rows)
        {
            BulkDelegateCallBacks cb = Callback;
            PrepareStart();
            // Both revisions are created on the same context, so the one before and the one after
            // the rows frame the changes.
            AutoRevisionContext av = new AutoRevisionContext(cb.Session);
            if (!string.IsNullOrEmpty(AutoRevisionDescriptionPre))
                av.CreateRevision(AutoRevisionDescriptionPre);
            // The indexes are copied to a list before the loop. Each index addresses Cache.Rows
            // directly, so it must be valid in the cache.
            foreach (int i in rows.ToList())
            {
                rowDel(cb.Cache.Rows[i], i);
            }
            if (!string.IsNullOrEmpty(AutoRevisionDescriptionPost))
                av.CreateRevision(AutoRevisionDescriptionPost);
        }
    }
}
