/*
 * Keeps a tool window of search tabs in step with a host grid and turns button clicks into
 * SearchStateChanged events that the host acts on. Assigning Grid rebuilds the column choices of
 * every tab from the grid's visible text columns, and each current-cell change selects the
 * matching column. Every tab's buttons share one set of handlers, which validate the active tab,
 * update the shared find and replace histories, and raise an event with the texts, options, engine
 * and column indices. On a tab switch the previous tab's settings are copied to all tabs and the
 * histories are loaded into the new one. A user close only hides the form and raises SearchClosed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telvinia.TE.Components.Search;
using Telvinia.TE.LicenseCheck;
using Telvinia.TE.Forms;

namespace TranslationEditor3
{
    public partial class frmSearch : Form
    {
        /// <summary>
        /// adjustSize adds these to the active search control's size to get the tab control's size,
        /// e.g. a 560x277 control gives 568x303.
        /// </summary>
        public const int Xoffs = 8;
        public const int Yoffs = 26;

        /// <summary>
        /// Settings shared by all tabs: updateSettings takes them from the previously active tab
        /// and assigns them to every search control.
        /// </summary>
        public Searchsettings settings;
        protected DataGridView _grid;
        /// <summary>
        /// One search control per tab page, in tab order, so index 0 is the find control, 1 the
        /// replace control and 2 the codepoint control; the constructor and updateTabs rely on
        /// these positions.
        /// </summary>
        private List<ISearchWin> AllWins;
        public List<string> SearchHistory { get; protected internal set; }
        public List<string> ReplaceHistory { get; protected internal set; }
        /// <summary>
        /// Private backing event, so the form can check for subscribers and raise it itself.
        /// </summary>
        private event SearchStateEventHandler searchStateChangedHandler;
        public event SearchStateEventHandler SearchStateChanged
        {
            add { searchStateChangedHandler += value; }
            remove { searchStateChangedHandler -= value; }
        }
        private event EventHandler searchClosedHandler;
        public event EventHandler SearchClosed
        {
            add { searchClosedHandler += value; }
            remove { searchClosedHandler -= value; }
        }

        private TabPage activePage { get { return tbCContent.SelectedTab; } }
        /// <summary>
        /// Null when the selected tab page holds no ISearchWin control.
        /// </summary>
        private ISearchWin ActiveSearch { get { return findWin(activePage); } }

        /// <summary>
        /// Search control of the tab that was active before the current switch; updateSettings and
        /// the column lookup read it before handleTabChanged moves it.
        /// </summary>
        private ISearchWin tbLast;

        public frmSearch()
            : this("", new List<string>(), new List<string>())
        {
        }

        /// <summary>
        /// Only this constructor resizes on tab and visibility changes through HandleSizeChanged;
        /// all constructors resize when a search control's size changes.
        /// </summary>
        public frmSearch(SearchStateEventHandler se)
            : this("", new List<string>(), new List<string>())
        {
            SearchStateChanged += se;

            tbCContent.SelectedIndexChanged += HandleSizeChanged;
            this.VisibleChanged += HandleSizeChanged;
        }

        /// <summary>
        /// The column lists are created before any code that calls updateColumns, and the search
        /// controls are collected right after InitializeComponent creates the tab pages.
        /// </summary>
        public frmSearch(string searchtext, List<string> searchhistory, List<string> replacehistory)
        {

            readcols = new List<DataGridViewColumn>();
            writeCols = new List<DataGridViewColumn>();
            allCols = new DataGridViewColumn() { HeaderText = "Alle" };
            // Runs for every closing request, including user closes that frmSearch_FormClosing
            // turns into a hide, so after such a close the form is detached from its grid and its
            // column lists are empty.
            FormClosing += (o, e) => Grid = null;
            Load += (o, e) =>
            {
                // The codepoint tab page is removed unless the program style is Cascade; AllWins
                // still holds its control because it is built before Load.
                if (ValidateLicense.ProgramStyle != LicDte.PrgStyle.TeEnterprise)
                {
                    tbCContent.Controls.Remove(tbPCodepoints);
                }
            };
            // _grid is still null here, so the setter returns at once and touches no control
            // before InitializeComponent.
            Grid = null;
            InitializeComponent();
            // The next two statements give the find and replace controls their modes, replacing
            // the modes the designer assigned.
            AllWins = getAllWins();
            (AllWins[0] as ucReplace).Modus = ucReplace.Mode.Search;
            (AllWins[1] as ucReplace).Modus = ucReplace.Mode.Replace;
            AttachHandlers();

            setHandler();

            // Histories are assigned before handleTabChanged is attached, because that handler
            // loads them into the active tab.
            this.SearchHistory = searchhistory;
            this.ReplaceHistory = replacehistory;
            tbCContent.SelectedIndexChanged += handleTabChanged;
            FormClosing += frmSearch_FormClosing;
            this.VisibleChanged += frmSearch_VisibleChanged;

            tbCContent.SelectedIndex = 0;
            tbCContent.AutoSize = true;
            tbCContent.SizeMode = TabSizeMode.Normal;

            // Tab 0 is selected, so the find control becomes both the last and the active search.
            tbLast = ActiveSearch;


            ActiveSearch.Settings = new Searchsettings()
            {
                Collapsed = false,
                Column = null,
                SearchDown = true,
                CurrentSearchText = searchtext,
                Options = new SearchExtraSettings()
            };
        }

        /// <summary>
        /// Returns the first direct child that implements ISearchWin; controls nested deeper are
        /// not found.
        /// </summary>
        private ISearchWin findWin(TabPage page)
        {
            foreach (Control c in page.Controls)
            {
                if (c is ISearchWin)
                {
                    return c as ISearchWin;
                }
            }
            return null;
        }

        /// <summary>
        /// Pages without a search control yield null, and every null is removed, so such pages
        /// shift the indices of later entries.
        /// </summary>
        private List<ISearchWin> getAllWins()
        {
            List<ISearchWin> erg = new List<ISearchWin>();
            foreach (TabPage item in tbCContent.Controls)
            {
                erg.Add(findWin(item));
            }
            while (erg.Contains(null))
            {
                erg.Remove(null);
            }
            return erg;
        }


        /// <summary>
        /// The tab page is given the control's size and the tab control that size plus the offsets;
        /// returns without change when the active search is null or not a UserControl.
        /// </summary>
        private void adjustSize()
        {
            if (!(ActiveSearch is UserControl))
                return;
            UserControl activeUC = ActiveSearch as UserControl;
            Size newSize = activeUC.Size;
            activeUC.Parent.Size = activeUC.Size;
            tbCContent.Size = new Size(newSize.Width + Xoffs, newSize.Height + Yoffs);
        }

        void HandleSizeChanged(object sender, EventArgs e)
        {
            this.adjustSize();
        }

        /// <summary>
        /// Escape closes the window from any child control and is reported as handled so no control
        /// sees it.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Every tab's find box receives the same text.
        /// </summary>
        public void SetSearchText(string s)
        {
            foreach (ISearchWin item in AllWins)
            {
                if (item.cbFind != null)
                    item.cbFind.Text = s;
            }//while replacing we need to have the 'to replace'-Field  also
            if (ActiveSearch.cbFind != null)
                ActiveSearch.cbFind.Text = s;
        }

        private void AttachHandlers()
        {
            foreach (ISearchWin iter in AllWins)
            {
                iter.SizeChanged += HandleSizeChanged;
            }
        }

        /// <summary>
        /// If no tab was active yet, the previous value of settings, possibly null, is pushed to
        /// all tabs.
        /// </summary>
        private void updateSettings()
        {
            if (tbLast != null)
                settings = tbLast.Settings;
            foreach (ISearchWin item in AllWins)
            {
                if (item != null)
                {
                    item.Settings = settings;
                }
            }
        }

        /// <summary>
        /// Returns null when there is no grid or no current cell.
        /// </summary>
        private string getHeaderText()
        {
            string erg = null;
            if (Grid != null && Grid.CurrentCell != null)
            {
                erg = Grid.CurrentCell.OwningColumn.HeaderText;
            }
            return erg;
        }

        private string getColTextFromCbo()
        {
            string erg = null;
            if (tbLast != null && tbLast.cboColumns != null && tbLast.cboColumns.SelectedItem != null)
            {
                erg = tbLast.cboColumns.SelectedItem.ToString();
            }
            return erg;
        }

        /// <summary>
        /// Null when there was no previous tab, it has no column box, nothing is selected or the
        /// selection is not a column.
        /// </summary>
        private DataGridViewColumn getColObjectFromCbo()
        {
            DataGridViewColumn erg = null;
            if (tbLast != null && tbLast.cboColumns != null && tbLast.cboColumns.SelectedItem != null)
            {
                erg = tbLast.cboColumns.SelectedItem as DataGridViewColumn;
            }
            return erg;
        }

        /// <summary>
        /// The setter ignores assigning null again, detaches the old grid's cell handler before
        /// attaching the new one, then rebuilds columns and tabs and syncs the selected column even
        /// when the value is null; the same grid again rebuilds them, as a grid bound anew has new
        /// columns.
        /// </summary>
        public DataGridView Grid
        {
            get { return _grid; }
            set
            {
                if (_grid == null && value == null)
                    return;
                if (_grid != null)
                {
                    Grid.CurrentCellChanged -= CellChangeHandler;
                }
                _grid = value;

                if (value != null)
                {
                    Grid.CurrentCellChanged += CellChangeHandler;
                }
                gridChangeHandler(this, EventArgs.Empty);
                CellChangeHandler(this, EventArgs.Empty);
                // Controls[0] is the tab control, the only control the designer adds to the form.
                this.Controls[0].Enabled = true;
            }
        }
        /// <summary>
        /// Visible grid columns whose name starts with "txt|"; writeCols holds the subset that are
        /// TETextBoxColumn with a non-read-only cell template.
        /// </summary>
        private List<DataGridViewColumn> readcols;
        private List<DataGridViewColumn> writeCols;
        /// <summary>
        /// Entry standing for all columns, appended to a list only when it holds more than one
        /// column.
        /// </summary>
        private DataGridViewColumn allCols;
        /// <summary>
        /// Example: three visible "txt|" columns, one of them read-only, give readcols of three
        /// columns plus the all entry and writeCols of two plus the all entry; replace-mode boxes
        /// get writeCols and all others, including the codepoint control, get readcols.
        /// </summary>
        private void updateColumns()
        {
            writeCols.Clear();
            readcols.Clear();
            if (Grid != null)
            {
                foreach (DataGridViewColumn item in Grid.Columns)
                {
                    if (item.Visible)
                    {
                        if (item.Name.StartsWith("txt|"))
                        {
                            readcols.Add(item);
                            if (item is TETextBoxColumn && !(item.CellTemplate as TETextBoxCell).IsReadOnly )
                                writeCols.Add(item);
                        }
                    }
                }
            }
            if (readcols.Count > 1)
                readcols.Add(allCols);
            if (writeCols.Count > 1)
                writeCols.Add(allCols);

            foreach (ISearchWin item in AllWins)
            {
                if (item.cboColumns != null)
                {
                    item.cboColumns.SelectedItem = null;//setting NULL and then calling the Clear-Function
                    item.cboColumns.Items.Clear();
                    if (item is ucReplace && (item as ucReplace).Modus == ucReplace.Mode.Replace)
                        item.cboColumns.Items.AddRange(writeCols.ToArray());
                    else
                        item.cboColumns.Items.AddRange(readcols.ToArray());
                }
            }
            // Clearing the items dropped every selection, so the selection is restored afterwards.
            updateActiveColumn();
        }

        private void updateTextFields()
        {
            foreach (ISearchWin item in AllWins)
            {
                updateTextFields(item);
            }
        }

        /// <summary>
        /// The replace box is enabled only while a column is selected; a control with a replace box
        /// but no column box keeps it disabled.
        /// </summary>
        private void updateTextFields(ISearchWin win)
        {
            if (win.cbReplace != null && win.cboColumns != null)
            {
                win.cbReplace.Enabled = !(win.cboColumns.SelectedItem == null);
                return;
            }
            if (win.cbReplace != null)
            {
                win.cbReplace.Enabled = false;
            }
        }

        /// <summary>
        /// The grid's current column wins over the last tab's selection; with no column at all,
        /// each box selects its first entry, and a column a box does not list, such as a read-only
        /// column on the replace tab, leaves that box with no selection.
        /// </summary>
        private void updateActiveColumn()
        {
            DataGridViewColumn column = getColObjectFromCbo();//for restoring from roll-outs...not that important
            if (Grid != null && Grid.CurrentCell != null)
            {
                column = Grid.CurrentCell.OwningColumn;
            }
            foreach (ISearchWin item in AllWins)
            {
                if (item.cboColumns != null)
                {
                    if (column == null)
                    {
                        if (item.cboColumns.Items.Count > 0)
                        {
                            item.cboColumns.SelectedIndex = 0;
                        }
                    }
                    else if (item.cboColumns.Items.Contains(column))
                    {
                        item.cboColumns.SelectedItem = column ?? item.cboColumns.Items[0];
                    }
                    else
                        item.cboColumns.SelectedItem = null;
                }
            }
        }

        void gridChangeHandler(object o, EventArgs e)
        {
            updateColumns();
            updateTabs();
        }

        /// <summary>
        /// Each tab is enabled only if its column box has entries; when the replace tab is selected
        /// but disabled and the find tab is usable, the find tab is selected instead.
        /// </summary>
        private void updateTabs()
        {
            this.tbPReplace.Enabled = (AllWins[1] as ucReplace).cboColumns.Items.Count > 0;
            this.tbPFind.Enabled = (AllWins[0] as ucReplace).cboColumns.Items.Count > 0;
            if (ValidateLicense.ProgramStyle == LicDte.PrgStyle.TeEnterprise)
            {
                this.tbPCodepoints.Enabled = (AllWins[2] as ucSearchCodepage).cboColumns.Items.Count > 0;
            }
            if (tbCContent.SelectedIndex == 1 && !tbPReplace.Enabled && tbPFind.Enabled)
            {
                tbCContent.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Settings are read from the previous tab before tbLast moves to the newly active one.
        /// </summary>
        private void handleTabChanged(Object o, EventArgs e)
        {
            updateSettings();
            setHistoriesToActiveTab();
            tbLast = ActiveSearch;
        }

        /// <summary>
        /// The active boxes' items are replaced by the current histories; the replace box is
        /// skipped when the tab has none.
        /// </summary>
        private void setHistoriesToActiveTab()
        {
            if (ActiveSearch == null || ActiveSearch.cbFind == null)
                return;
            ActiveSearch.cbFind.Items.Clear();
            ActiveSearch.cbFind.Items.AddRange(SearchHistory.ToArray());
            if (ActiveSearch.cbReplace == null) return;
            ActiveSearch.cbReplace.Items.Clear();
            ActiveSearch.cbReplace.Items.AddRange(ReplaceHistory.ToArray());
        }

        /// <summary>
        /// Moves the text to the front, keeping at most 22 entries: searching "b" with history
        /// "a","b" gives "b","a", and a new text with 22 entries drops the oldest.
        /// </summary>
        private void UpdateFindHistory()
        {
            if (ActiveSearch.cbFind == null)
                return;
            string txt = ActiveSearch.cbFind.Text;

            if (SearchHistory.Contains(txt))
                SearchHistory.Remove(txt);

            SearchHistory.Insert(0, txt);

            if (SearchHistory.Count > 22)
                SearchHistory.RemoveAt(SearchHistory.Count - 1);

            setHistoriesToActiveTab();
        }

        /// <summary>
        /// Moves the replace text to the front; entries beyond 22 are trimmed before it is
        /// inserted, and the box items are not refreshed here.
        /// </summary>
        private void UpdateReplaceHistory()
        {
            string txt = ActiveSearch.cbReplace.Text;

            if (ReplaceHistory.Contains(txt))
                ReplaceHistory.Remove(txt);

            if (ReplaceHistory.Count > 22)
                ReplaceHistory.RemoveAt(ReplaceHistory.Count - 1);

            ReplaceHistory.Insert(0, txt);
        }

        /// <summary>
        /// All tabs share these handlers, which always act on the currently active tab.
        /// </summary>
        private void setHandler()
        {
            foreach (ISearchWin item in AllWins)
            {
                if (item.ReplaceAllBtn != null)
                    item.ReplaceAllBtn.Click += btnReplaceAll_Click;
                if (item.ReplaceBtn != null)
                    item.ReplaceBtn.Click += btnReplace_Click;
                if (item.FindBtn != null)
                    item.FindBtn.Click += btnFind_Click;
                if (item.CloseBtn != null)
                    item.CloseBtn.Click += btnClose_Click;
            }
        }

        /// <summary>
        /// Both Replace and ReplaceAll are gated by the active tab's ValidReplaceState; nothing
        /// changes when it fails.
        /// </summary>
        private void btnReplaceAll_Click(object sender, EventArgs e)
        {
            if (!CheckSearchField(SearchAction.Replace))
            {
                return;
            }
            UpdateFindHistory();
            UpdateReplaceHistory();
            OnSearchStateChanged(SearchAction.ReplaceAll);
        }

        private void btnReplace_Click(object sender, EventArgs e)
        {
            if (!CheckSearchField(SearchAction.Replace))
            {
                return;
            }
            UpdateFindHistory();
            UpdateReplaceHistory();
            OnSearchStateChanged(SearchAction.Replace);
        }

        private void btnFind_Click(object sender, EventArgs e)
        {
            if (!CheckSearchField(SearchAction.Find))
            {
                return;
            }
            UpdateFindHistory();
            OnSearchStateChanged(SearchAction.Find);
        }

        /// <summary>
        /// The event carries the Close action first, then the window is hidden rather than disposed
        /// and SearchClosed follows.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            OnSearchStateChanged(SearchAction.Close);
            if (searchStateChangedHandler != null)
                searchStateChangedHandler.GetInvocationList();
            this.Hide();
            OnSearchClosed();
        }

        /// <summary>
        /// Only Find uses ValidFindState; every other action is checked with ValidReplaceState.
        /// </summary>
        private bool CheckSearchField(SearchAction action)
        {
            if (action == SearchAction.Find)
                return ActiveSearch.ValidFindState;
            else
                return ActiveSearch.ValidReplaceState;
        }

        /// <summary>
        /// User closes are cancelled and handled as the close button; other close reasons proceed
        /// normally.
        /// </summary>
        private void frmSearch_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing)
                return;
            e.Cancel = true;
            btnClose_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns an empty array without a column box, grid or selected column; with boxes holding
        /// columns at grid indices 2 and 5 plus the all entry, selecting the all entry gives [2,5],
        /// since "Alle" lower-cased starts with "all", and selecting the second column gives [5].
        /// </summary>
        private int[] getSelectedColumnIndices()
        {
            if (ActiveSearch.cboColumns == null)
                return new int[0];
            if (_grid == null)
                return new int[0];

            List<int> erg = new List<int>();
            DataGridViewColumn column = ActiveSearch.cboColumns.SelectedItem as DataGridViewColumn;
            if (column == null)
                return new int[0];
            bool all = column.HeaderText.ToLower().StartsWith("all");
            List<DataGridViewColumn> colsToSearch = ActiveSearch.cboColumns.Items.Cast<DataGridViewColumn>().Where(p => !p.Equals(allCols)).ToList();
            if (all)
            {
                erg.AddRange(colsToSearch.Select(p => p.Index));
            }
            else
            {
                foreach (DataGridViewColumn item in colsToSearch)
                {
                    if (item.Equals(column))
                    {
                        erg.Add(item.Index);
                        break;
                    }
                }
            }
            return erg.ToArray();
        }

        /// <summary>
        /// The replace-style controls pass their own engine and texts; the codepoint control builds
        /// a codepage engine from the characters of its search string; any other control type
        /// throws.
        /// </summary>
        private void OnSearchStateChanged(SearchAction act)
        {
            SearchEventArgs data = new SearchEventArgs()
            {
                Action = act,
                SearchDown = ActiveSearch.SearchDown,
                Options = ActiveSearch.Opts,
                ColIndices = this.getSelectedColumnIndices()
            };
            data.ResetStart = ActiveSearch.SearchChanged;
            data.Invert = ActiveSearch.Invert;
            if (ActiveSearch is ucReplace)
            {
                data.Engine = ActiveSearch.Engine;
                data.SearchText = ActiveSearch.cbFind.Text;
                if (ActiveSearch.cbReplace != null)
                {
                    data.ReplaceText = ActiveSearch.cbReplace.Text;
                }
            }
            else if (ActiveSearch is ucSearchCodepage)
            {
                data.SearchText = ActiveSearch.SearchString;
                // With an empty codepoint search no event is raised at all, and only non-Close
                // actions show the warning.
                if (String.IsNullOrEmpty(data.SearchText))
                {
                    if (act != SearchAction.Close)
                    {
                        Telvinia.Globalization.TEMessageBox.ShowWarning("info.SearchEmpty");
                    }
                    return;
                }
                Char[] search = data.SearchText.ToArray();
                data.Engine = new SearchEngineCodePage(search);
            }
            else
            {
                throw new Exception();
            }
            if (searchStateChangedHandler != null)
                searchStateChangedHandler(this, data);
        }

        private void OnSearchClosed()
        {
            if (searchClosedHandler != null)
                searchClosedHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// On showing, the find box of the active tab gets the focus and the window is resized to
        /// that tab.
        /// </summary>
        void frmSearch_VisibleChanged(object sender, System.EventArgs e)
        {
            if (this.Visible)
            {
                this.Focus();
                this.tbCContent.TabIndex = 0;
                if ((ActiveSearch != null) && (ActiveSearch.cbFind != null))
                    ActiveSearch.cbFind.Select();

                this.adjustSize();
            }
        }


        /// <summary>
        /// Called by the grid's CurrentCellChanged and by the Grid setter; only the find and
        /// replace controls refresh their buttons.
        /// </summary>
        void CellChangeHandler(object o, EventArgs e)
        {
            updateActiveColumn();
            updateTextFields();
            this.ucReplace.updateButtons();
            this.ucSearch.updateButtons();
        }

        /// <summary>
        /// Rebuilds the column lists and tab states from the current grid.
        /// </summary>
        private void handleshown()
        {
            gridChangeHandler(this, EventArgs.Empty);
        }
    }
}
