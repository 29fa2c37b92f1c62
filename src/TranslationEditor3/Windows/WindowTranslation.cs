/*
 * Hosts the translation grid of a document pane and wires up its editing behaviour: key commands,
 * context menus, auto-completion and terminology marking. bindCompletion builds auto-completion
 * from the grid's target column and first source column, and releaseCompletion tears it down. The
 * completion error handler calls releaseCompletion before offering to bind again. Terminology
 * marking runs through the row cache. generateAllTermData starts its background worker with
 * termRecheckRow as the calculation and termUpdateRow as the completion callback, and
 * resolveTermList reads the saved per-row results back for each grid column. The
 * terminologyChecking setter decides whether all rows, only the current row or no row is checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Telvinia.AutoCompletion;
using Telvinia.AutoCompletionImp;
using Telvinia.Data.RalroRix;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
using Telvinia.TE.ApplicationSettings;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using Telvinia.TE.LicenseCheck;
using Microsoft.Win32.SafeHandles;
using System.Linq;

namespace TranslationEditor3.Windows
{
    /// <summary>
    /// Extended Window for table output of translations
    /// </summary>
    public partial class WindowTranslation : Window, IDocumentCallbacks, IBulkDelegateCallbackSource
    {
        private const int REQUIRED_FILTERS = 31;

        /// <summary>
        /// Created by bindCompletion and set back to null by releaseCompletion; bindCompletion
        /// passes the same object to the wrapper twice as provider.
        /// </summary>
        protected Telvinia.AutoCompletionImp.TranslationWindowCompletionProvider _complProvider;
        protected bool m_autoComplete;
        /// <summary>
        /// Wraps the editor text area of the target column; its Control stays null until the first
        /// editing control is shown, see ImplementCompletionOnEditingControlShowing.
        /// </summary>
        private IControlWrapper _complWrapper;

        private System.Windows.Forms.Form _mainForm;

        private bool BackEndWorkerIsBusy = false;
        private BackgroundWorker BackEndWorker;

        private List<string> UnlockIdlist;



        /// <summary>
        /// the filters that were applied to the view
        /// </summary>
        private FilterBits m_filtersrun;
        /// <summary>
        /// The index of the currently sorted column.
        /// Required to maintain a persistent sort between changes of the datasource.
        /// </summary>
        private int m_currentsortedcolumnindex;
        /// <summary>
        /// The direction the current column is sorted to.
        /// Required to maintain a persistent sort between changes of the datasource.
        /// </summary>
        private SortOrder m_currentsortdirection;

        /// <summary>
        /// Datagridview containing all translation information
        /// </summary>
        private SpellCheckDataGridView m_dgvTranslation;

        /// <summary>
        /// multiple cols
        /// </summary>
        private DataGridViewColumn[] m_translationsourcecolumns;

        /// <summary>
        /// Column with the current translation text in the datagirdview
        /// </summary>
        private DataGridViewColumn m_translationtargetcolumn;

        /// <summary>
        /// the row cache for the data source
        /// </summary>
        private DataRowCache<int> m_translationcache;

        /// <summary>
        /// Position where the current save point
        /// </summary>
        private DataGridViewCell m_curcellpos;

        /// <summary>
        /// lock the last column savings
        /// </summary>
        private bool m_lockcolumnwidthsave;

        /// <summary>
        /// lock object for column width array
        /// </summary>
        private object m_savelock;

        /// <summary>
        /// Override minimum length of target text highlighting by character length
        /// </summary>
        private bool m_highlightlength;
        /// <summary>
        /// Minimum length of target text highlighting by percent length
        /// </summary>
        private int m_highlightpercent;
        /// <summary>
        /// Minimum length of target text highlighting by absolute length
        /// </summary>
        private int m_highlightabsolute;
        /// <summary>
        /// Checkfile that target text should fit (TML/TH2)
        /// </summary>
        private bool m_highlightcheckrows;
        /// <summary>
        /// highlight mode
        /// </summary>
        private HighlightMode m_highlightmode;

        private Dictionary<string, Font> m_fontcache;

        private TranslationWindowBulkDelegateGroup masterMenuPlugin;

        #region menu items


        private ToolStripMenuItem mnuEditTexts;
        private ToolStripMenuItem mnuEditChangeFonts;
        private ToolStripMenuItem mnuFormatContext;
        private WinCCFlexToolbar tsWinCCFlex;
        private ContextMenuStrip mnuContextEditState;
        private ContextMenuStrip mnuContextCustomFlag;

        #endregion

        private TerminologyCheckMode _terminologyChecking;
        /// <summary>
        /// Row index of the last row entered; in ROW mode it is used to repaint the row whose
        /// terminology marks were just cleared, and it is checked against RowCount first.
        /// </summary>
        private int prevRowIndex;
        private TerminologyData m_terminologycache;
        private LTRContextMenuStrip _contextMenu;
        protected DataGridView.HitTestInfo contextmenuHitTestInfo;
        protected Point contextmenuHitTestCoordinates;
        private JobList Lock;

        private Dictionary<string, IBulkDelegate> blockDict;
        private Dictionary<string, IBulkDelegate> filterDict;
        private EditContext _editContext;
        protected DataGridViewColumn _lastTextSearchColumn;
        private ExpandedCell cell;
        #region IDocumentCallbacks Members



        protected override void Dispose(bool disposing)
        {
            // Waits on the job list before the base disposal of the window and its controls runs.
            Lock.waitForClose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Handles the window's own key commands and returns true only when a key was used up here,
        /// so ProcessCmdKey skips the grid's normal handling. Nothing happens without a current
        /// cell.
        /// </summary>
        private bool HandleKeyCmdPressed(Keys k)
        {
            
            if (m_dgvTranslation != null && m_dgvTranslation.CurrentCell != null)
            {
                // F12 calls rowDel of a new BareCopySource on the current row's cached DataRow and
                // repaints the row. It does not return true, so the key still goes on to the flag
                // check below and to the base processing.
                if (k == Keys.F12)
                {
                    DataGridViewRow r = m_dgvTranslation.Rows[m_dgvTranslation.CurrentCell.RowIndex];
                    int id = (int)r.Cells["id"].Value;
                    DataRow dr = m_translationcache.Rows[r.Index];
                    new BareCopySource().rowDel(dr, r.Index, this);
                    m_dgvTranslation.InvalidateRow(r.Index);
                }
                int kcode = (int)k;
                // Only in a column whose name starts with customflags, compared in lower case, do
                // the keys 0 to 5 toggle a flag bit: D3 gives bit 3. keyData carries modifier
                // flags, so a digit with Shift or Ctrl held falls outside the D0 to D5 range and
                // is not handled here.
                if (m_dgvTranslation.CurrentCell.OwningColumn.Name.ToLower().StartsWith("customflags"))
                {
                    if (kcode >= (int)Keys.D0 & kcode <= (int)Keys.D5)
                    {
                        setFlagBit(kcode-(int)Keys.D0, BitOp.Toggle);
                        m_dgvTranslation.InvalidateCell(m_dgvTranslation.CurrentCell);
                        return true;
                    }
                }
                
            }
            return false;
        }
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (HandleKeyCmdPressed(keyData))
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        public BulkDelegateCallBacks Callback
        {
            get
            {
                return createBlockParas();
            }
        }
        /// <summary>
        /// Builds a new callback set on every read of Callback, so it reflects the current columns
        /// and session. With one source column, that column is used. With two, the column whose
        /// name equals the second source culture's text column becomes SourceColumnName2 and the
        /// other becomes SourceColumnName. Example: columns [B, A], where B is the second source
        /// text column, give isSecond true, so SourceColumnName is A and SourceColumnName2 is B.
        /// </summary>
        private BulkDelegateCallBacks createBlockParas()
        {


            DataGridViewColumn sourceColm = m_translationsourcecolumns[0];
            DataGridViewColumn sourceColm2 = null;
            if (m_translationsourcecolumns.Length>1)
            {
                bool isSecond = Session_.DataSource.CulCol.SecondSourceCulture.ColNameText.Equals(
                    m_translationsourcecolumns[0].Name);
                sourceColm = m_translationsourcecolumns[isSecond ? 1 : 0];
                sourceColm2 = m_translationsourcecolumns[isSecond ? 0 : 1];
            }
            return new BulkDelegateCallBacks()
            {
                Win = this,
                Cache = m_translationcache,
                dgv = m_dgvTranslation,
                Spellcheck = m_dgvTranslation.SpellCheck,
                SourceColumnName = sourceColm.Name,
                SourceColumnName2 = sourceColm2 == null ? null : sourceColm2.Name,
                TargetColumnName = m_translationtargetcolumn.Name,
                SourceColumnDisp = sourceColm.HeaderText,
                SourceColumnDisp2 = sourceColm2 == null ? null : sourceColm2.HeaderText,
                TargetColumnDisp = m_translationtargetcolumn.HeaderText,
                EditStateColname = "editstate|" + Session_.DataSource.EffTgtCul,
                Session = Session_
            };
        }
        /// <summary>
        /// Each Display flag here is read from the data source's ini object on every call.
        /// bool.Parse accepts only True or False in any letter case and throws on any other text or
        /// on null.
        /// </summary>
        public bool maskBlanks()
        {
            return bool.Parse(
                Session_.DataSource.IniObject.GetSectionValue("Display", "ShowBlanks")
                );
        }
        public bool maskLineFeeds()
        {
            return bool.Parse(
                Session_.DataSource.IniObject.GetSectionValue("Display", "ShowLineFeed")
                );
        }
        public bool maksTabs()
        {

            return   bool.Parse(
                Session_.DataSource.IniObject.GetSectionValue("Display", "ShowTab")
            );

        }
        public bool maskDirectional()
        {
            return   bool.Parse(
                Session_.DataSource.IniObject.GetSectionValue("Display", "ShowDirectional")
            );
        }
        /// <summary>
        /// Unlike the methods above, Convert.ToBoolean turns a null setting into false instead of
        /// throwing.
        /// </summary>
        public bool showLineExceeded()
        {
            return Convert.ToBoolean(Session_.DataSource.IniObject.GetSectionValue("Display", "EnableTargetHighlight"));
        }
        public bool getLineLenghtExceeded(string s)
        {
            throw new Exception();
        }
        /// <summary>
        /// Shows the shared context menu for a right click on a grid cell. Clicks on headers or
        /// empty area stop at the hit-test type check. A cell in edit mode is skipped, because its
        /// text area opens the menu itself through HandleEditingControlMouseEvent.
        /// </summary>
        private void ShowContextMenuOnHandleMouseClick(object o, MouseEventArgs e)
        {

            if (e.Button != MouseButtons.Right)
                return;
            updateHittest();
            if (contextmenuHitTestInfo.Type != DataGridViewHitTestType.Cell)
                return;

            DataGridViewCell cell = m_dgvTranslation.Rows[contextmenuHitTestInfo.RowIndex].Cells[contextmenuHitTestInfo.ColumnIndex];
            if (cell.IsInEditMode)
                return;
            DataRow r = m_translationcache.Rows[contextmenuHitTestInfo.RowIndex];
            TEContentType contenType = TEContentType.ParseContentType(r["contenttype"]);

            Point p = getContextMenuLocation(
                this.PointToScreen(contextmenuHitTestCoordinates),
                cell
                );
            _contextMenu.Show(m_dgvTranslation, (o as Control).PointToClient(p));
        }


        /// <summary>
        /// Moves the menu below the text line that was clicked inside the cell. Example: font
        /// height 15 gives lineHeight 17. With r.Top 100, p.Y 130 and no scroll, (30 / 17 + 1) * 17
        /// = 34, so targetY is 134 and the menu opens at (p.X + 20, 142).
        /// </summary>
        private Point getContextMenuLocation(Point p, DataGridViewCell cell, IDocument doc=null, int scrollDelta=0)
        {
            Rectangle r = m_dgvTranslation.RectangleToScreen(m_dgvTranslation.GetCellDisplayRectangle(cell.ColumnIndex, cell.RowIndex, true));
            Font font = m_dgvTranslation.Columns[cell.ColumnIndex].DefaultCellStyle.Font;
            // Without a column font the line height is unknown, so the point is returned
            // unchanged.
            if (font == null)
                return p;
            int lineHeight = font.Height + 2;
            // scrollLines is the part of scrollDelta that does not fill a whole line; it shifts
            // the line grid so that the result still lands on a line boundary after a partial
            // scroll.
            int scrollLines = scrollDelta % lineHeight;
            int targetY = r.Top + ((p.Y - r.Top + scrollLines) / lineHeight + 1) * lineHeight - scrollLines;
            return new Point(p.X + 20, targetY+8);
        }


        /// <summary>
        /// When a cell editor is shown, hooks right clicks in its text area and points the WinCC
        /// flexible strip at it if it edits XML content.
        /// </summary>
        private void AttachMouseHandlerToEditingControlOnShow(object sender, DataGridViewEditingControlShowingEventArgs csea)
        {
            if (csea.Control is TETextBoxEditingControl)
            {
                EventHandler leaveHandler = null;
                // The handler removes itself and the mouse handler when the editor loses focus, so
                // showing the editor again does not stack a second copy of either handler.
                leaveHandler = (o, e)=>
                {
                    (csea.Control as TETextBoxEditingControl).TextArea.MouseClick -=
                        new MouseEventHandler(HandleEditingControlMouseEvent);
                    (csea.Control as TETextBoxEditingControl).Leave -= leaveHandler;
                };
                (csea.Control as TETextBoxEditingControl).Leave += leaveHandler;

                (csea.Control as TETextBoxEditingControl).TextArea.MouseClick += new MouseEventHandler(HandleEditingControlMouseEvent);
            }
            // the WinCC flexible tool strip formats the editor of an XML text
            TETextBoxEditingControl editor = csea.Control as TETextBoxEditingControl;
            // A non-XML editor, or an editing control that is not a TETextBoxEditingControl,
            // clears the strip's editor and disables its buttons.
            tsWinCCFlex.TextBox = editor != null && editor.ContentType != null && editor.ContentType.IsXMLContent ? editor : null;
            SetWinCCFlexToolstripButtonsEnabled(tsWinCCFlex.TextBox != null);
        }

        /// <summary>
        /// Right click inside the cell editor: the text area's own getDesiredContextMenuLocation
        /// places the menu, which is shown at screen coordinates, unlike the grid path that uses
        /// getContextMenuLocation.
        /// </summary>
        private void HandleEditingControlMouseEvent(object o, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            TextArea te = o as TextArea;
            Point p = te.PointToScreen(e.Location);
            Point ret = te.getDesiredContextMenuLocation(p, Size.Empty);
            _contextMenu.Show(ret.X, ret.Y);
        }

        private void CompletionErrorHandler(object sender, CompletionErrorEventArgs args)
        {
            // releaseCompletion runs before the dialog, so the old provider and wrapper are
            // detached whatever the answer. Only the No branch with m_autoComplete set builds new
            // ones.
            releaseCompletion();
            // Error happened... 
            DialogResult r = TEMessageBox.ShowYesNo(
                "errorAutoCompletion.generic.title",
                "errorAutoCompletion.generic.text");
            if (r == DialogResult.Yes)
            {
                Session_.UserSettings.AutoCompletionEnabled = Boolean.TrueString;
            }
            else if (m_autoComplete)
            {
                bindCompletion(); // only try to reinitialise if the setting was on before
            }
            ErrorManager.Write("unknonw Error in AutoCompletion", ErrorType.WARNING);
        }

        /// <summary>
        /// Runs once: on the first text editor shown it hands that editor's text area to the
        /// completion wrapper and then unsubscribes itself.
        /// </summary>
        private void ImplementCompletionOnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if ((e.Control is TETextBoxEditingControl) && _complWrapper != null && _complWrapper.Control == null)
            {
                _complWrapper.Control = (m_dgvTranslation.EditingControl as TETextBoxEditingControl).TextArea;
                m_dgvTranslation.EditingControlShowing -= ImplementCompletionOnEditingControlShowing;
            }
        }
        /// <summary>
        /// Disable Tooltips while in edit mode since they will grab the focus and the user
        /// is unable to write long text into the cells editbox
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void HandleCellBeginEdit(object o, EventArgs e)
        {
            m_dgvTranslation.ShowCellToolTips = false;
        }

        /// <summary>
        /// Restores the tooltips disabled in HandleCellBeginEdit, detaches the WinCC strip from the
        /// closed editor and asks for a menu update.
        /// </summary>
        private void HandleCellEndEdit(object o, EventArgs e)
        {
            m_dgvTranslation.ShowCellToolTips = true;
            tsWinCCFlex.TextBox = null;
            SetWinCCFlexToolstripButtonsEnabled(false);
            Notify(Telvinia.Event.WindowInfo.UpdateMenu);
        }

        /// <summary>
        /// Needs the target column and the first source column; otherwise nothing is bound and the
        /// previous provider stays. The target column must be a TETextBoxColumn with a
        /// TETextBoxCell template, because the as casts give null otherwise and reading IsReadOnly
        /// then throws.
        /// </summary>
        protected void bindCompletion()
        {
            if (m_translationtargetcolumn != null && m_translationsourcecolumns != null && m_translationsourcecolumns[0] != null)
            {
                bool readOnly = ((m_translationtargetcolumn as TETextBoxColumn).CellTemplate as TETextBoxCell).IsReadOnly;
                Cul tgtCul=Helpers.GetCultureFromTranslationColumn(m_translationtargetcolumn);
                Cul srcCul=Helpers.GetCultureFromTranslationColumn(m_translationsourcecolumns[0]);
                _complProvider = new Telvinia.AutoCompletionImp.TranslationWindowCompletionProvider(
                    this, m_terminologycache, m_translationcache,
                    tgtCul, srcCul);

                // A read-only target column passes no columns to the wrapper, so completion has no
                // column to act on.
                var cols = readOnly ? new DataGridViewColumn[]{} : new[] { m_translationtargetcolumn };
                _complWrapper = new TextAreaCompletionWrapper(_mainForm,
                    _complProvider, _complProvider, cols);
                _complWrapper.Error += CompletionErrorHandler;

                // The wrapper gets its text area later, because the grid creates the editing
                // control only when editing starts.
                m_dgvTranslation.EditingControlShowing += ImplementCompletionOnEditingControlShowing;

                // populate the ITextSource information only if we are actually using autocompletion!
                _complProvider.setTextSource(m_terminologycache, Session_.TranslationMemory,
                    Session_.DataSource.Filename);

            }
        }

        /// <summary>
        /// Reverses bindCompletion: it unsubscribes the one-shot handler, clears the provider's
        /// text sources and detaches the wrapper. Each step checks for null, so calling it when
        /// nothing is bound does nothing harmful.
        /// </summary>
        protected void releaseCompletion()
        {
            m_dgvTranslation.EditingControlShowing -= ImplementCompletionOnEditingControlShowing;
            if (_complProvider != null)
                _complProvider.setTextSource(null, null, null);
            _complProvider = null;
            if (_complWrapper != null)
            {
                _complWrapper.Error -= CompletionErrorHandler;
                _complWrapper.Control = null;
            }
            _complWrapper = null;
        }


        /// <summary>
        /// Whethers a filter is suspendcachechanged.
        /// Currently called "suspendcachechanged" in a nod to the DataSourceBase class,
        /// even though this isn't a DataSourceBase object.
        /// </summary>
        internal bool m_suspendcachechanged
        {
            get;
            set;
        }



        /// <summary>
        /// Returns the saved terminology matches of one grid cell. The row's id from the cache
        /// selects the result dictionary, and colIndex picks the entry that termRecheckRow built
        /// for that grid column. With checking off it returns an empty dictionary. A non-integer
        /// id, a row index outside the cache or a row with no saved result gives null.
        /// </summary>
        private object resolveTermList(int dgvrow, int colIndex)
        {
            if (_terminologyChecking == TerminologyCheckMode.NONE)
                return new Dictionary<int, TerminologyDocumentMatches>(0);
            int rowID = -1;
            try
            {
                rowID = (int)m_translationcache.Rows[dgvrow]["id"];
            }
            catch (System.InvalidCastException)
            {
                return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
            Dictionary<int, TerminologyDocumentMatches> current = m_translationcache.getResult(rowID)
                as Dictionary<int, TerminologyDocumentMatches>;
            if (current != null)
                return current[colIndex];
            else
                return null;
        }

        /// <summary>
        /// Stops the cache's background worker, empties its queue and saved results, and repaints
        /// the grid so the old marks disappear; while checking is off it does nothing.
        /// </summary>
        private void disposeAllTermData()
        {
            if (terminologyChecking != TerminologyCheckMode.NONE && m_translationcache != null && m_terminologycache != null)
            {
                m_translationcache.discardBW();
                m_translationcache.ClearQ();
                m_translationcache.ClearResults();
                m_dgvTranslation.Refresh();
            }

        }



        /// <summary>
        /// Starts terminology checking for the current mode: ALL queues every row, ROW queues only
        /// the current row if there is one.
        /// </summary>
        private void generateAllTermData()
        {
            if (terminologyChecking != TerminologyCheckMode.NONE && m_terminologycache != null && m_translationcache != null)
            {
                // termRecheckRow computes a row's matches and termUpdateRow repaints that row when
                // the calculation is done.
                m_translationcache.startBW(termRecheckRow, termUpdateRow, DataRowCache<int>.resultMode.deliver | DataRowCache<int>.resultMode.save);
                if (terminologyChecking == TerminologyCheckMode.ALL)
                    m_translationcache.QAll();
                else
                {
                    if (m_dgvTranslation.CurrentRow != null && m_dgvTranslation.CurrentRow.Index >= 0)
                        m_translationcache.QRow(m_dgvTranslation.CurrentRow.Index);
                }
            }
        }

        /// <summary>
        /// The terminology reference is dropped only while a mode is active and both caches exist;
        /// with checking off it is kept.
        /// </summary>
        private void releaseTerminology()
        {
            if (terminologyChecking != TerminologyCheckMode.NONE &&
                m_terminologycache != null && m_translationcache != null)
            {
                disposeAllTermData();
                m_terminologycache = null;
            }
        }

        /// <summary>
        /// Loads the current terminology for the data source's effective source and target
        /// cultures, then starts checking; without a current terminology nothing changes.
        /// </summary>
        private void bindTerminology()
        {
            if (Session_.Terminologies.CurrentTerminology != null)
            {
                m_terminologycache = Session_.Terminologies.CurrentTerminology.GetTerminology(
                    Session_.DataSource.EffSrcCul, Session_.DataSource.EffTgtCul);
                generateAllTermData();
            }
        }
        public TerminologyCheckMode terminologyChecking
        {
            get
            {
                return _terminologyChecking;
            }

            // The order matters: disposeAllTermData checks the old mode and does nothing if it was
            // NONE, and generateAllTermData then checks the new one. Setting the same mode again
            // does nothing.
            set
            {
                if (value != _terminologyChecking)
                {
                    disposeAllTermData();
                    _terminologyChecking = value;
                    generateAllTermData();
                }
            }
        }
        /// <summary>
        /// In ROW mode, entering a row throws away all queued and saved results, queues the new row
        /// and repaints the previous one so its marks vanish.
        /// </summary>
        private void updateTermOnRowEnter(object o, DataGridViewCellEventArgs e)
        {
            if (m_terminologycache == null)
                return;
            if (terminologyChecking == TerminologyCheckMode.ROW)
            {
                m_translationcache.ClearQ();
                m_translationcache.ClearResults();
                m_translationcache.QRow(e.RowIndex);
                if (prevRowIndex >= 0 && prevRowIndex < m_dgvTranslation.RowCount)
                    m_dgvTranslation.InvalidateRow(prevRowIndex);
            }
            // Recorded in every mode, so the previous row is known when ROW mode is turned on
            // later.
            prevRowIndex = e.RowIndex;
        }
        /// <summary>
        /// Resets the edit context and its status bar display, then re-marks the row from its
        /// stored text.
        /// </summary>
        private void updateTermOnCancelEdit(object o, DataGridViewCellEventArgs e)
        {
            if (_editContext != null)
            {
                _editContext.setDefaults();
                updateMaxtoStatusbar(null);
                onEditContextChanged();
            }
            if (terminologyChecking == TerminologyCheckMode.NONE)
                return;
            // Null text makes reCheckAndUpdateRow read the cached target text, and isParsed false
            // has it parsed first, so the marks follow the stored translation again after the edit
            // is cancelled.
            reCheckAndUpdateRow(e.RowIndex, null, false);
            m_dgvTranslation.InvalidateRow(e.RowIndex);
        }

        private void termUpdateRow(object o, DataRowCache<int>.CalcDoneEventargs ea)
        {
            if (m_dgvTranslation != null && ea.dgvRow >= 0 &&
                ea.dgvRow < m_dgvTranslation.RowCount)
                m_dgvTranslation.InvalidateRow(ea.dgvRow);
        }

        /// <summary>
        /// Re-marks one row from translationText, or from the cached target text when it is null; a
        /// null text counts as empty.
        /// </summary>
        private void reCheckAndUpdateRow(int dgvrow, string translationText=null, bool isParsed=true)
        {
            if (terminologyChecking == TerminologyCheckMode.NONE)
                return;
            string s;
            if (translationText == null)
            {
                s = m_translationcache.Rows[dgvrow][m_translationtargetcolumn.Index] as string;
            }
            else
            {
                s = translationText;
            }
            if (s == null)
                s = "";
            string targetText = s;
            // Matches are recomputed synchronously and stored only when the current cell lies in
            // the target column; otherwise the row is only repainted with its existing results.
            if (m_dgvTranslation.CurrentCell.OwningColumn == m_translationtargetcolumn)
            {
                int rowId = (int) m_translationcache.Rows[dgvrow]["id"];
                object termDocMatches = termRecheckRow(
                    rowId,targetText,isParsed);
                m_translationcache.setResult(rowId, termDocMatches);
                m_dgvTranslation.InvalidateRow(dgvrow);
            }
            m_dgvTranslation.InvalidateRow(dgvrow);
        }
        /// <summary>
        /// Background-worker entry point: finds the row by a linear search of the cache table for
        /// its id and checks its stored, unparsed target text.
        /// </summary>
        private object termRecheckRow(int rowID)
        {
            if (m_translationcache == null)
                return new Dictionary<int, TerminologyDocumentMatches>(0);
            DataRow row = m_translationcache.Table.Rows.Cast<DataRow>().Where(r => (int)r["id"] == rowID).FirstOrDefault();
            string targetText = row[m_translationtargetcolumn.Index] as string;
            return termRecheckRow(rowID, targetText, false);
        }

        /// <summary>
        /// Builds the match sets of one row. The row's contenttype selects the parser, so source
        /// and target texts are both reduced to plain text in the same way before matching.
        /// </summary>
        private object termRecheckRow(int rowID, string targetText, bool isParsed)
        {
            Dictionary<int, TerminologyDocumentMatches> ret = new Dictionary<int, TerminologyDocumentMatches>();
            if (Session_!= null && Session_.DataSource != null &&
                m_translationsourcecolumns != null && m_translationtargetcolumn != null)
            {
                var sourceCul = Session_.DataSource.CulCol.Src.Eff;
                var targetCul = Session_.DataSource.EffTgtCul;
                // The same target match set goes to the MarkTerminology call of every source
                // column and is stored once under the target column, while each source column gets
                // its own set.
                TerminologyDocumentMatches tgt = new TerminologyDocumentMatches();
                DataRow row = m_translationcache.Table.Rows.Cast<DataRow>().Where(r => (int)r["id"] == rowID).FirstOrDefault();
                var parser = TextParserFactory.GetParser(row["contenttype"].ToString());
                if (!isParsed)
                    targetText = parser.ParseData(targetText).GetText();
                foreach (var col in m_translationsourcecolumns)
                {
                    TerminologyDocumentMatches src = new TerminologyDocumentMatches();
                    string s = parser.ParseData(row[col.Index] as string).GetText();
                    if (m_terminologycache != null)
                    {
                        m_terminologycache.Terminology.MarkTerminology(s, sourceCul, targetText, targetCul, src, tgt);
                    }
                    ret.Add(col.Index, src);

                }
                // Keys are grid column indexes, the colIndex that resolveTermList looks up. If the
                // session, data source or columns are missing, the dictionary is returned empty.
                ret.Add(m_translationtargetcolumn.Index, tgt);

            }
            return ret;


        }

        #endregion
        protected void HandleClosing(object sender, FormClosingEventArgs e)
        {
            
        }
        protected void HandleShown(object sende, EventArgs e)
        {
            
        }
    }

}
