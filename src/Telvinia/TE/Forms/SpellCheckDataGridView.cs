using System;
using System.Drawing;
using System.Windows.Forms;
using Telvinia.AutoCompletion;
using Telvinia.Data.RalroRix;

namespace Telvinia.TE.Forms
{
    /// <summary>
    /// Returns the terminology matches (TerminologyDocumentMatches) of a cell.
    /// </summary>
    public delegate object TermListGetter(int row, int col);

    /// <summary>
    /// Looks up the terminology of a row again for the edited text.
    /// </summary>
    public delegate void TermUpdater(int row, string text, bool isParsed);

    /// <summary>
    /// Tells whether a document exceeds the length limits of the edited row.
    /// </summary>
    public delegate bool LengthExceededCheck(IDocument doc);

    /// <summary>
    /// The translation grid: a CnPDataGridView with spell checking of its markup cells, hooks for
    /// terminology marks and length checks of the editor, the editor's status line context, and
    /// its window messages for the autocompletion (WndProcEv, IProcTap).
    /// </summary>
    public class SpellCheckDataGridView : CnPDataGridView, IProcTap
    {
        private GridSpellCheck m_spellcheck;

        public IDocumentCallbacks SessionDocFormats;
        public TermListGetter getTermList;
        public TermUpdater updateTerm;
        public LengthExceededCheck isLengthExceeded;
        public EditContext editContext;
        public Color errorColor = Color.LightCoral;

        public event EventHandler EditContextChanged;
        public event WndProcHandler WndProcEv;
        public bool suppressProc { get; set; }

        public SpellCheckDataGridView()
        {
            CellValuePushed += (o, e) => RecheckCell(e.RowIndex, e.ColumnIndex);
            CellEndEdit += (o, e) => RecheckCell(e.RowIndex, e.ColumnIndex);
        }

        public GridSpellCheck SpellCheck
        {
            get { return m_spellcheck; }
        }

        /// <summary>
        /// Starts spell checking with the given dictionary; rows are told apart by the key the
        /// getter returns. False when the dictionary cannot be loaded.
        /// </summary>
        public bool CreateSpellCheck(GridRowKeyGetter getter, string dictfile, string afffile)
        {
            ResetSpellCheck();
            try
            {
                m_spellcheck = new GridSpellCheck(this, getter, dictfile, afffile);
            }
            catch (Exception ex)
            {
                Telvinia.Diagnostics.ErrorManager.Write(ex);
                m_spellcheck = null;
                return false;
            }
            m_spellcheck.WordAdded += (o, e) => { m_spellcheck.ClearCache(); Invalidate(); };
            m_spellcheck.WordIgnored += (o, e) => { m_spellcheck.ClearCache(); Invalidate(); };
            Invalidate();
            return true;
        }

        public void ResetSpellCheck()
        {
            if (m_spellcheck != null)
            {
                foreach (DataGridViewColumn col in Columns)
                {
                    TETextBoxColumn tcol = col as TETextBoxColumn;
                    if (tcol != null && tcol.SpellCheck == m_spellcheck)
                        tcol.SpellCheck = null;
                }
                TETextBoxEditingControl editor = EditingControl as TETextBoxEditingControl;
                if (editor != null && editor.SpellCheck == m_spellcheck)
                    editor.SpellCheck = null;
                m_spellcheck.Dispose();
                m_spellcheck = null;
                Invalidate();
            }
        }

        /// <summary>
        /// Checks the spelling of a row's cells again (after its text was changed elsewhere).
        /// </summary>
        public void RecheckRow(int row)
        {
            if (m_spellcheck == null || row < 0 || row >= RowCount) return;
            foreach (DataGridViewColumn col in m_spellcheck.Columns)
                m_spellcheck.CheckCell(row, col.Index, null);
            InvalidateRow(row);
        }

        private void RecheckCell(int row, int col)
        {
            if (m_spellcheck == null || row < 0 || col < 0) return;
            if (m_spellcheck.Columns.Contains(Columns[col]))
                m_spellcheck.CheckCell(row, col, null);
        }

        /// <summary>
        /// Background of a row's cells: the alternating row colour on odd rows where one is set.
        /// </summary>
        public Color getDefaultCellBgColor(int row)
        {
            if (row % 2 == 1 && !AlternatingRowsDefaultCellStyle.BackColor.IsEmpty)
                return AlternatingRowsDefaultCellStyle.BackColor;
            if (!RowsDefaultCellStyle.BackColor.IsEmpty)
                return RowsDefaultCellStyle.BackColor;
            return DefaultCellStyle.BackColor;
        }

        /// <summary>
        /// Puts the limits of the edited row (its "LengthRef" in the column's LengthInfo) into the
        /// edit context.
        /// </summary>
        public void updateMaxLen(IDocument doc)
        {
            if (editContext == null || CurrentCell == null) return;
            editContext.MaxChars = -1;
            editContext.MaxCols = -1;
            editContext.MaxLins = -1;
            editContext.CurChars = doc.GetText().Length;
            editContext.CurLins = doc.LineCount;
            TETextBoxColumn col = CurrentCell.OwningColumn as TETextBoxColumn;
            if (col == null || col.LengthInfo == null || !Columns.Contains("LengthRef")) return;
            object lref = this["LengthRef", CurrentCell.RowIndex].Value;
            LengthInfo li;
            if (lref == null || !col.LengthInfo.TryGetValue(lref.ToString(), out li)) return;
            if (li.MaxChars > 0) editContext.MaxChars = li.MaxChars;
            if (li.MaxLines > 0) editContext.MaxLins = li.MaxLines;
        }

        public void RaiseEditContextChanged(object sender, EventArgs e)
        {
            if (EditContextChanged != null) EditContextChanged(sender ?? this, e ?? EventArgs.Empty);
        }

        /// <summary>
        /// Runs the grid's cell formatting for a cell (used to copy the shown colours).
        /// </summary>
        public void RaiseCellFormatEvent(DataGridViewCellFormattingEventArgs e)
        {
            OnCellFormatting(e);
        }

        protected override void WndProc(ref Message m)
        {
            if (WndProcEv != null) WndProcEv(this, new WndProcEventArgs(m));
            if (suppressProc)
            {
                suppressProc = false;
                return;
            }
            base.WndProc(ref m);
        }
    }
}
