/*
 * Shows a grid of stored translations related to the row selected in whichever editing window is
 * active. For the translation window it lists similar translations from the translation memory,
 * and for the terminology window it lists translations matching the selected term. Update receives
 * the notifications, records the selected cell and restarts a 100 ms one-shot timer, so that rapid
 * selection changes trigger one search. When the timer fires it starts one of two background
 * workers, whose DoWork bodies share one lock. Results land in m_cache as one object[] per row,
 * and the virtual-mode grid pulls cell values and row heights from m_cache and m_rowheightcache.
 * SetCultureColumns has to run first, because it sets the cultures and fonts that the searches and
 * measurements read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Timers;
using System.Collections.Generic;
using WeifenLuo.WinFormsUI.Docking;

using Telvinia.Globalization;
using Telvinia.Event;
using Telvinia.DbFactory;

using Telvinia.Data.RalroRix;
using Telvinia.Drawing.Text;

using Telvinia.TE.XML;
using Telvinia.TE.Forms;
using Telvinia.TE.DataSource;
using Telvinia.TE.Components;

using Telvinia.TE.ApplicationSettings;
using System.Drawing.Drawing2D;
using System.Threading;
using TranslationEditor3.Windows;


namespace TranslationEditor3.Windows 
{
	public class WindowTranslationMemoryContext : Window
	{
		#region Fields

        /// <summary>
        /// Row heights in pixels, indexed the same way as m_cache. When it is empty, or shorter
        /// than the row count, the grid keeps its default heights.
        /// </summary>
        private List<int> m_rowheightcache = new List<int>();

        /// <summary>
        /// The last selected cell in the grid named "dgvTranslation", kept even while another
        /// window is active. The timer reuses it once the translation window becomes active.
        /// </summary>
        private DataGridViewCell m_currenttranscell = null;
        /// <summary>
        /// The last selected cell in the grid named "dgvTerms", used in the same way by the term
        /// search.
        /// </summary>
        private DataGridViewCell m_currenttermcell = null;

        /// <summary>
        /// Cultures of the source and target text columns, set in SetCultureColumns. tgt_ is used
        /// to find the target column by name on double-click.
        /// </summary>
        private Cul src_ = null;
        private Cul tgt_ = null;

		/// <summary>
		/// Fonts assigned to the two text columns. UpdateRowHeights measures cached texts with
		/// them, so row heights follow the display settings.
		/// </summary>
		private Font m_targetfont = null;
		private Font m_sourcefont = null;

		#endregion

		#region constructor

        /// <summary>
        /// Builds the grid in code and wires its virtual-mode events, then creates the two workers
        /// and the debounce timer.
        /// </summary>
        public WindowTranslationMemoryContext(SessionData session)
            : base(session, "WindowTranslationMemoryContext")
        {
			dgvTranslationMemoryContext = new CnPDataGridView();
			// In virtual mode the grid stores no values: RowCount decides how many rows exist, and
			// each cell asks CellValueNeeded for its value from m_cache.
			dgvTranslationMemoryContext.VirtualMode = true;
			dgvTranslationMemoryContext.AllowUserToAddRows = false;
			dgvTranslationMemoryContext.AllowUserToDeleteRows = false;
			dgvTranslationMemoryContext.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			dgvTranslationMemoryContext.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dgvTranslationMemoryContext.Dock = DockStyle.Fill;
			dgvTranslationMemoryContext.RowHeadersVisible = false;
			dgvTranslationMemoryContext.TabIndex = 0;
            dgvTranslationMemoryContext.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
            // Wrapping lets multi-line texts use the extra row height computed in
            // UpdateRowHeights.
            dgvTranslationMemoryContext.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dgvTranslationMemoryContext.DataError += new DataGridViewDataErrorEventHandler(Helpers.HandleDataError);
            dgvTranslationMemoryContext.DoubleClick += new EventHandler(HandleDoubleClick);
            dgvTranslationMemoryContext.CellFormatting += new DataGridViewCellFormattingEventHandler(HandleCellFormatting);
            dgvTranslationMemoryContext.CellValueNeeded += new DataGridViewCellValueEventHandler(dgvTranslationMemoryContext_CellValueNeeded);
            dgvTranslationMemoryContext.RowHeightInfoNeeded += new DataGridViewRowHeightInfoNeededEventHandler(dgvTranslationMemoryContext_RowHeightInfoNeeded);
            dgvTranslationMemoryContext.CellToolTipTextNeeded += new DataGridViewCellToolTipTextNeededEventHandler(HandleGridCellToolTipTextNeeded);
			

            this.DockAreas = DockAreas.Float | DockAreas.DockBottom | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop;
			
			this.Icon = Resources.Properties.Resources.IconWindowTerminology;
            this.TabText = "WindowTranslationMemoryContext";
			this.Text = "WindowTranslationMemoryContext";
			this.ClientSize = new System.Drawing.Size(292, 271);
			this.Controls.Add(this.dgvTranslationMemoryContext);

            m_tmworker = new BackgroundWorker();
            m_tmworker.WorkerReportsProgress = true;
            m_tmworker.WorkerSupportsCancellation = true;
            m_tmworker.DoWork += new DoWorkEventHandler(UpdateTMContextWorker);
            m_tmworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerUpdateTMContextCompleted);

            m_termworker = new BackgroundWorker();
            m_termworker.WorkerReportsProgress = true;
            m_termworker.WorkerSupportsCancellation = true;
            m_termworker.DoWork += new DoWorkEventHandler(WorkerUpdateTermContext);
            m_termworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerUpdateTermContextCompleted);

            m_timer = new System.Timers.Timer();
            m_timer.Interval = 100; // 100 ms for update search, in order to avoid searching too often
            // With the window as synchronizing object, Elapsed is marshalled to the UI thread, so
            // the handler can touch the grid and start workers directly.
            m_timer.SynchronizingObject = this;
            // One-shot: each selection change restarts a single wait. The Elapsed handler restarts
            // the timer itself while a worker is still busy.
            m_timer.AutoReset = false;
            m_timer.Elapsed += new ElapsedEventHandler(m_timer_Elapsed);

		}

        /// <summary>
        /// Supplies tooltips for the two text columns, skipping out-of-range rows and any row
        /// without a cached entry.
        /// </summary>
        private void HandleGridCellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            if (m_cache == null)
                return;

            if (e.RowIndex < 0 || e.RowIndex >= dgvTranslationMemoryContext.RowCount || e.RowIndex >= m_cache.Count)
                return;

            if (e.ColumnIndex < 0)
                return;

            if (dgvTranslationMemoryContext.Rows[e.RowIndex].IsNewRow)
                return;

            string text = "";
            
            DataGridViewColumn column = dgvTranslationMemoryContext.Columns[e.ColumnIndex];
			DataGridViewCell cell = dgvTranslationMemoryContext[e.ColumnIndex, e.RowIndex];

			// Only columns named "txt|" plus a culture name match, which are the source and target
			// text columns from SetCultureColumns.
			if (column.Name.StartsWith("txt"))
            {
                text = cell.FormattedValue.ToString();
                // The row's content type decides whether the text holds XML markup that must be
                // substituted before it is shown.
                TEContentType ct = TEContentType.ParseContentType(dgvTranslationMemoryContext["contenttype", e.RowIndex].Value.ToString());
                if (ct.IsXMLContent)
                {
                    text = StringOps.SubstituteXMLText(text, true, true, ct);
                }
            }

            e.ToolTipText = text;
        }

		#endregion

        /// <summary>
        /// Always returns false, the value the docking host reads to decide whether this window can
        /// be activated.
        /// </summary>
        public override bool CanActivate
        {
            get
            {
                return false;
            }
        }

		#region Properties
		/// <summary>
		/// This window declares no context types of its own.
		/// </summary>
		public override ContextTypes ContextTypes 
		{
			get 
			{
				return ContextTypes.None; 
			}
		} 

		#endregion

		#region Implementation 

		/// <summary>
		/// Re-runs SetTitle so the tab text picks up the current language texts.
		/// </summary>
		protected override void UpdateLanguage()
		{
            SetTitle();
		}

        /// <summary>
        /// Fills a cell from m_cache when the row and column exist in the cached row. Cache slots 0
        /// to 9 match the grid columns in the order SetCultureColumns adds them. The grid only asks
        /// for values after RowCount has been set from a filled m_cache.
        /// </summary>
        private void dgvTranslationMemoryContext_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < m_cache.Count && e.ColumnIndex < m_cache[e.RowIndex].Length)
            {
                e.Value = m_cache[e.RowIndex][e.ColumnIndex];
            }
        }

        /// <summary>
        /// Sets a row's height only when UpdateRowHeights produced one for it; otherwise the grid
        /// keeps its own height.
        /// </summary>
        private void dgvTranslationMemoryContext_RowHeightInfoNeeded(object sender, DataGridViewRowHeightInfoNeededEventArgs e)
        {
            if (e.RowIndex < m_rowheightcache.Count)
            {
                e.Height = m_rowheightcache[e.RowIndex];
            }
        }

        /// <summary>
        /// Colours the percentage column by match quality. Example: 100 gives green, 87 gives (255,
        /// 87*255/100 = 221, 0), an orange-yellow, and 0 gives pure red. Values above 100 keep the
        /// default colour.
        /// </summary>
        private void HandleCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (dgvTranslationMemoryContext.Columns[e.ColumnIndex].Name == "prob")
            {
                int percent = (int)dgvTranslationMemoryContext[e.ColumnIndex, e.RowIndex].Value;
                if (percent == 100)
                {
                    e.CellStyle.BackColor = Color.Green;
                }
                else if (percent < 100)
                {
                    e.CellStyle.BackColor = Color.FromArgb(255, (percent * 255) / 100, 0);
                }

                // Slot 10 of the cached row has no column of its own. When it is true, the
                // percentage is drawn in dark gray.
                if ((bool)m_cache[e.RowIndex][10])
                {
                    e.CellStyle.ForeColor = Color.DarkGray;
                }
            }
        }

        /// <summary>
        /// Adapts the window to the active editor. For translation it shows the percentage column
        /// (index 1) and names the open memory in the tab. For terminology it hides that column and
        /// uses the context-translation title. For any other window nothing changes.
        /// </summary>
        private void SetTitle()
        {
            if (m_currentwindow is WindowTranslation)
            {
                if (dgvTranslationMemoryContext.Columns.Count > 1)
                    dgvTranslationMemoryContext.Columns[1].Visible = true;
                if (Session_.TranslationMemory != null)
                {

                    this.TabText = LanguageTexts.DefaultTexts.GetText("WindowTranslationMemoryContext.WindowTranslationMemoryContext") + " (" + Session_.TranslationMemory.Name + ")";
                }
                else
                {
                    this.TabText = LanguageTexts.DefaultTexts.GetText("WindowTranslationMemoryContext.WindowTranslationMemoryContext") + " ()";
                }
                // Without an open translation memory there is nothing to search, so the grid is
                // hidden.
                if (Session_.TranslationMemory == null)
                {
                    dgvTranslationMemoryContext.Visible = false;
                }
                else
                {
                    dgvTranslationMemoryContext.Visible = true;
                }
            }
            else if (m_currentwindow is WindowTerminology)
            {
                if (dgvTranslationMemoryContext.Columns.Count > 1)
                    dgvTranslationMemoryContext.Columns[1].Visible = false;
                this.TabText = LanguageTexts.DefaultTexts.GetText("WindowTranslation.WindowContextTranslation");
                dgvTranslationMemoryContext.Visible = true;
                
            }
        }

        /// <summary>
        /// A double-click on a cell of the target-text column sends a SearchContent notification
        /// carrying that text and the row's content type. Hits on any other column or area are
        /// ignored.
        /// </summary>
        private void HandleDoubleClick(object sender, EventArgs e)
        {
            Point p = dgvTranslationMemoryContext.PointToClient(Cursor.Position);
            DataGridView.HitTestInfo hti = dgvTranslationMemoryContext.HitTest(p.X, p.Y);
            if (hti.Type == DataGridViewHitTestType.Cell)
            {
				DataGridViewCell cell = dgvTranslationMemoryContext[hti.ColumnIndex, hti.RowIndex];
                if (dgvTranslationMemoryContext.Columns[hti.ColumnIndex].Name.Equals("txt|" + tgt_.Name))
                {
                    TEContentType ct = TEContentType.ParseContentType(dgvTranslationMemoryContext["contenttype", cell.RowIndex].FormattedValue);
					Notify(WindowInfo.SearchContent, new object[] { cell.Value.ToString(), ct });
                }
            }

        }

        /// <summary>
        /// Rebuilds all grid columns for a culture pair and stores the cultures and fonts used
        /// later. The resulting order is method, %, source flag, source text, target flag, target
        /// text, project, content type, change date, change id. Cache rows must use the same index
        /// order.
        /// </summary>
        private void SetCultureColumns(Cul sourceculture, Cul targetculture)
        {
            src_ = sourceculture;
            tgt_ = targetculture;
			// Rows are cleared before columns so no row refers to a removed column.
			dgvTranslationMemoryContext.Rows.Clear();
			dgvTranslationMemoryContext.Columns.Clear();

			dgvTranslationMemoryContext.Columns.Add("method", "Method");
			dgvTranslationMemoryContext.Columns["method"].ReadOnly = true;
			dgvTranslationMemoryContext.Columns["method"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			dgvTranslationMemoryContext.Columns["method"].Width = 40;
			dgvTranslationMemoryContext.Columns["method"].Visible = false;

			dgvTranslationMemoryContext.Columns.Add("prob", "%");
			dgvTranslationMemoryContext.Columns["prob"].ReadOnly = true;
			dgvTranslationMemoryContext.Columns["prob"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			dgvTranslationMemoryContext.Columns["prob"].Width = 40;
			
			DataGridViewImageColumn imageColumn = new DataGridViewImageColumn();
            imageColumn.Name = "sourceculture";
			imageColumn.HeaderText = "";
			imageColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			imageColumn.SortMode = DataGridViewColumnSortMode.Programmatic;
			imageColumn.Width = 30;
			dgvTranslationMemoryContext.Columns.Add(imageColumn);

			
            TETextBoxColumn textColumn = new TETextBoxColumn("txt|" + sourceculture.Name, sourceculture.DisplayName, true, true);

            // With the "SingleFont" display setting on, the source column uses the target
            // culture's font, so both text columns render alike. A missing setting reads as false.
            if (Convert.ToBoolean(Session_.DataSource.IniObject.GetSectionValue("Display", "SingleFont", false.ToString())))
                textColumn.DefaultCellStyle.Font = Helpers.BuildIniFont(Session_.DataSource.IniObject, targetculture);
            else 
                textColumn.DefaultCellStyle.Font = Helpers.BuildIniFont(Session_.DataSource.IniObject, sourceculture);

			m_sourcefont = textColumn.DefaultCellStyle.Font;


            dgvTranslationMemoryContext.Columns.Add(textColumn);

			imageColumn = new DataGridViewImageColumn();
            imageColumn.Name = "targetculture";
			imageColumn.HeaderText = "";
			imageColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			imageColumn.SortMode = DataGridViewColumnSortMode.Programmatic;
			imageColumn.Width = 30;
			dgvTranslationMemoryContext.Columns.Add(imageColumn);

            textColumn = new TETextBoxColumn("txt|" + targetculture.Name, targetculture.DisplayName, true, true);

            textColumn.DefaultCellStyle.Font = Helpers.BuildIniFont(Session_.DataSource.IniObject, targetculture);
			m_targetfont = textColumn.DefaultCellStyle.Font;

            dgvTranslationMemoryContext.Columns.Add(textColumn);

			dgvTranslationMemoryContext.Columns.Add("project", LanguageTexts.DefaultTexts.GetText("WindowTranslationMemoryContext.ColumnProject"));
			dgvTranslationMemoryContext.Columns["project"].ReadOnly = true;
			dgvTranslationMemoryContext.Columns["project"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			dgvTranslationMemoryContext.Columns["project"].DefaultCellStyle.WrapMode = DataGridViewTriState.False;
			dgvTranslationMemoryContext.Columns["project"].Width = 80;

			dgvTranslationMemoryContext.Columns.Add("contenttype", LanguageTexts.DefaultTexts.GetText("WindowTranslationMemoryContext.ColumnContentType"));
			dgvTranslationMemoryContext.Columns["contenttype"].ReadOnly = true;
			dgvTranslationMemoryContext.Columns["contenttype"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			dgvTranslationMemoryContext.Columns["contenttype"].DefaultCellStyle.WrapMode = DataGridViewTriState.False;
			dgvTranslationMemoryContext.Columns["contenttype"].Width = 40;

			dgvTranslationMemoryContext.Columns.Add("changedate", LanguageTexts.DefaultTexts.GetText("WindowTranslationMemoryContext.ColumnChangeDate"));
			dgvTranslationMemoryContext.Columns["changedate"].ReadOnly = true;
			dgvTranslationMemoryContext.Columns["changedate"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			dgvTranslationMemoryContext.Columns["changedate"].DefaultCellStyle.WrapMode = DataGridViewTriState.False;
			dgvTranslationMemoryContext.Columns["changedate"].Width = 120;

			dgvTranslationMemoryContext.Columns.Add("changeid", LanguageTexts.DefaultTexts.GetText("WindowTranslationMemoryContext.ColumnChangeId"));
			dgvTranslationMemoryContext.Columns["changeid"].ReadOnly = true;
			dgvTranslationMemoryContext.Columns["changeid"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			dgvTranslationMemoryContext.Columns["changeid"].DefaultCellStyle.WrapMode = DataGridViewTriState.False;
			dgvTranslationMemoryContext.Columns["changeid"].Width = 40;


		}

        /// <summary>
        /// Starts a memory search for the selected translation row. It returns early while the
        /// window is hidden, for cells outside the grid named "dgvTranslation", without an open
        /// memory, or without the right to read it.
        /// </summary>
        private void UpdateTMContext(DataGridViewCell cell)
        {
            if (this.DockState == DockState.Hidden || this.DockState == DockState.Unknown)
                return;

            if (cell == null || Session_.DataSource == null || Session_.TranslationMemory == null || cell.DataGridView == null || cell.DataGridView.Name != "dgvTranslation" ||
                !Session_.TaskRights.CanReadTranslationMemory)
            {
                return;
            }

            // Empties the grid before the search, so stale matches are not shown while the worker
            // runs.
            dgvTranslationMemoryContext.RowCount = 0;

            // The query text is the formatted value of the source-language column in the selected
            // row of the translation grid.
            string text = cell.DataGridView[src_.ColNameText, cell.RowIndex].FormattedValue.ToString();
            TEContentType ct = TEContentType.ParseContentType(cell.DataGridView["contenttype", cell.RowIndex].Value);

            // The caller must ensure the worker is idle, because RunWorkerAsync throws on a busy
            // worker. The timer handler checks IsBusy for this reason.
            m_tmworker.RunWorkerAsync(new object[] { text, ct, Session_.DataSource.EffSrcCul, Session_.DataSource.EffTgtCul });
        }

		/// <summary>
		/// Runs on a pool thread. The shared lock keeps this search and the term search from
		/// running at the same time. The raw result list becomes the completion handler's input.
		/// </summary>
		private void UpdateTMContextWorker(object sender, DoWorkEventArgs e)
		{
            lock (m_worklock)
            {
                BackgroundWorker bgworker = sender as BackgroundWorker;

                object[] data = e.Argument as object[];

                e.Result = Session_.TranslationMemory.GetSimilarTranslations(bgworker, (string)data[0], (TEContentType)data[1], (Cul)data[2], (Cul)data[3], Session_.DataSource.Filename);
            }
		}

		/// <summary>
		/// Back on the UI thread, turns the similar translations into cache rows in column order.
		/// An error empties the grid; a null result keeps the previous cache.
		/// </summary>
		private void WorkerUpdateTMContextCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if ( e.Error != null )
				dgvTranslationMemoryContext.RowCount = 0;
			else if ( e.Result != null )
			{ 
                List<SimilarTranslation> result = e.Result as List<SimilarTranslation>;

				int i = 0;
				m_cache = new List<object[]>();
                

				foreach ( SimilarTranslation similarTranslation in result )
				{
                    object[] row = new object[11];
					
					row[0] = similarTranslation.SimilarityMethod;
                    // Similarity becomes a whole percentage by truncation, e.g. 0.876 becomes 87,
                    // which HandleCellFormatting colours.
                    row[1] = (int)Math.Truncate(similarTranslation.SimilarityValue * 100);
					row[2] = Helpers.GetNationalFlag(similarTranslation.SourceCulture);
					row[3] = similarTranslation.SourceText;
						
					row[4] = Helpers.GetNationalFlag(similarTranslation.TargetCulture);
					row[5] = similarTranslation.TargetText;
						
					row[6] = similarTranslation.Project;
                    row[7] = similarTranslation.ContentType.ToString();
					row[8] = ExtDateTime.ToString(similarTranslation.ChangeDate, LanguageTexts.DefaultTexts.CurrentCulture);
					row[9] = similarTranslation.ChangeId;
					row[10] = similarTranslation.isTemp;

                    m_cache.Add(row);

					// Post-increment: the check fails for i = 0 to 6 and succeeds at 7, right
					// after the eighth row is added. So at most eight matches are shown.
					if ( i++ > 6 )
						break;

				}
                // Heights must be ready before RowCount is set, because setting it makes the grid
                // ask for row heights.
                UpdateRowHeights();
				dgvTranslationMemoryContext.RowCount = m_cache.Count;
				dgvTranslationMemoryContext.Refresh();
			}

            if (dgvTranslationMemoryContext != null && dgvTranslationMemoryContext.RowCount > 0)
            {
                // Selects the source-flag cell of the first row whenever any rows exist.
                dgvTranslationMemoryContext.CurrentCell = dgvTranslationMemoryContext[2, 0];
            }
		}

        /// <summary>
        /// Starts a search for translations containing the selected term. Unlike the memory path,
        /// it empties the grid before checking its guards, so any rejected selection leaves the
        /// grid empty.
        /// </summary>
        private void UpdateTermContext(DataGridViewCell cell)
        {
            if (this.DockState == DockState.Hidden || this.DockState == DockState.Unknown)
                return;

            dgvTranslationMemoryContext.RowCount = 0;

            if (cell == null || Session_.DataSource == null || cell.DataGridView == null || cell.DataGridView.Name != "dgvTerms" ||
                !Session_.TaskRights.CanReadTranslationMemory || !Session_.TaskRights.CanReadTerminology)
            {
                return;
            }

            // The term is read from the first column of the terms grid; a row with no value there
            // starts no search.
            if (cell.DataGridView[0, cell.RowIndex].Value == null)
                return;

            string term = cell.DataGridView[0, cell.RowIndex].Value.ToString();

            m_termworker.RunWorkerAsync(new object[] { term, Session_.DataSource.EffSrcCul, Session_.DataSource.EffTgtCul });
        }

        /// <summary>
        /// Runs on a pool thread under the shared lock. It replaces m_cache directly and computes
        /// row heights here, so the completion handler only has to finish the flag columns.
        /// </summary>
        private void WorkerUpdateTermContext(object sender, DoWorkEventArgs e)
        {
            lock (m_worklock)
            {
                BackgroundWorker bgworker = sender as BackgroundWorker;

                object[] data = e.Argument as object[];

                m_cache = Session_.DataSource.GetTranslationsMatchingTerm(bgworker, (string)data[0], (Cul)data[1], (Cul)data[2]);
                UpdateRowHeights();
            }
        }

        /// <summary>
        /// On success, swaps the culture codes in slots 2 and 4 for flag images, then shows every
        /// cached row. On error it empties the grid.
        /// </summary>
        private void WorkerUpdateTermContextCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                dgvTranslationMemoryContext.RowCount = 0;
            }
            else
            {
                // Here slots 2 and 4 hold IETF culture codes as returned by the term query, and
                // are converted in place.
                foreach (object[] row in m_cache)
                {
                    row[2] = Helpers.GetNationalFlag(CulFac.FromIETF(row[2].ToString(), false));
                    row[4] = Helpers.GetNationalFlag(CulFac.FromIETF(row[4].ToString(), false));
                }

                dgvTranslationMemoryContext.RowCount = m_cache.Count;
                dgvTranslationMemoryContext.Refresh();
            }

            if (dgvTranslationMemoryContext != null && dgvTranslationMemoryContext.Rows.Count > 0)
            {
                dgvTranslationMemoryContext.CurrentCell = dgvTranslationMemoryContext[2, 0];
            }
        }

        /// <summary>
        /// Recomputes m_rowheightcache from m_cache. When automatic row height is off, or the cache
        /// is empty, it leaves the list empty and the grid keeps default heights.
        /// </summary>
        private void UpdateRowHeights()
        {
            m_rowheightcache.Clear();
            if (!Session_.UserSettings.AutoRowHeight || m_cache.Count == 0)
                return;

            int lines = Session_.UserSettings.RowHeightLines;
            // A temporary control supplies a Graphics object for measuring text. Both are disposed
            // when measuring ends.
            using (Control c = new Control())
            using (Graphics g = c.CreateGraphics())
            {
                int h = 0;
                foreach (var item in m_cache)
                {
                    string text;
                    string[] parts;

                    text = (string)item[3];
                    // Only the first RowHeightLines lines count. Example: with 2 lines allowed,
                    // "a\nb\nc" is measured as "a\nb".
                    parts = text.Split(new char[] { '\n' });
                    if (parts.Length > lines)
                        text = string.Join("\n", parts, 0, lines);

                    Size sa = GDI.GetMultilineTextSize(g, m_sourcefont, text, 2);
                    h = sa.Height;

                    text = (string)item[5];
                    parts = text.Split(new char[] { '\n' });
                    if (parts.Length > lines)
                        text = string.Join("\n", parts, 0, lines);
                    h = Math.Max(h, GDI.GetMultilineTextSize(g, m_targetfont, text, 2).Height);

                    // Each row takes the taller of its source and target text, plus 8 pixels of
                    // padding.
                    m_rowheightcache.Add(h + 8); // Padding is 4
                }
            }
        }

        /// <summary>
        /// Fires on the UI thread once the debounce wait ends, and runs the search chosen by the
        /// last Start call.
        /// </summary>
        private void m_timer_Elapsed( object sender, ElapsedEventArgs e )
        {
            if ( DockPanel == null )
                return;

            // While either worker is still running, waits another 100 ms interval instead of
            // starting a second search.
            if ( m_tmworker.IsBusy || m_termworker.IsBusy )
            {
                m_timer.Start();
                return;
            }

            // termwnd was set by the last StartTermUpdateTimer or StartTMUpdateTimer call. The
            // term path accepts a null cell, while the memory path skips it.
            if ( termwnd )
            {
                UpdateTermContext( m_currenttermcell );
            }
            else
            {
                if ( m_currenttranscell != null )
                    UpdateTMContext( m_currenttranscell );
            }
        }

        /// <summary>
        /// Switches to memory mode and restarts the debounce wait. Both workers are asked to
        /// cancel; CancelAsync only sets CancellationPending, so a running search may still finish.
        /// The timer starts only while the window is not hidden and a memory is open.
        /// </summary>
        private void StartTMUpdateTimer()
        {
            m_timer.Stop();
            termwnd = false;
            m_tmworker.CancelAsync();
            m_termworker.CancelAsync();
            if (this.DockState != DockState.Hidden && Session_.TranslationMemory != null)
                m_timer.Start();
        }

        /// <summary>
        /// Same as StartTMUpdateTimer, but for term mode, and it starts the timer only when at
        /// least one terminology is loaded.
        /// </summary>
        private void StartTermUpdateTimer()
        {
            m_timer.Stop();
            termwnd = true;
            m_tmworker.CancelAsync();
            m_termworker.CancelAsync();
            if (this.DockState != DockState.Hidden && Session_.Terminologies.Count > 0)
                m_timer.Start();
        }

		/// <summary>
		/// Stops any pending search and asks both workers to cancel, without clearing the grid.
		/// </summary>
		public void StopTimer()
		{
			m_timer.Stop();
			m_tmworker.CancelAsync();
			m_termworker.CancelAsync();
		}
		#endregion

        /// <summary>
        /// Reacts to application notifications by rebuilding columns, updating the title, or
        /// restarting the debounced search that matches the active window.
        /// </summary>
        public override void Update(string name, WindowInfo info, params object[] data)
        {
            bool forceUpdate;
            DataGridViewCell currentcell;

            switch (info)
            {
                case WindowInfo.AfterCreateTranslationDatabase:
                case WindowInfo.AfterOpenDataSource:
                    // A newly opened or created data source brings a new culture pair, so the
                    // columns are rebuilt from its effective source and target cultures.
                    dgvTranslationMemoryContext.Rows.Clear();
                    if (Session_.DataSource != null)
                    {
                        SetCultureColumns(Session_.DataSource.EffSrcCul, Session_.DataSource.EffTgtCul);
                        SetTitle();
                    }

                    if (m_currentwindow is WindowTranslation && Session_.DataSource != null)
                    {
                        StartTMUpdateTimer();
                    }
                    else if (m_currentwindow is WindowTerminology && Session_.DataSource != null)
                    {
                        StartTermUpdateTimer();
                    }
                    break;

                case WindowInfo.AfterOpenTerminology:
                    if (m_currentwindow is WindowTerminology)
                    {
                        SetTitle();
                        StartTermUpdateTimer();
                    }
                    break;

                case WindowInfo.AfterOpenTranslationMemory:
                    if (m_currentwindow is WindowTranslation)
                    {
                        SetTitle();
                        StartTMUpdateTimer();
                    }
                    break;

                case WindowInfo.AfterCloseTranslationMemory:
                    SetTitle();
                    if (m_currentwindow is WindowTranslation && Session_.DataSource != null)
                    {
                        StartTMUpdateTimer();
                    }
                    else if (m_currentwindow is WindowTerminology && Session_.DataSource != null)
                    {
                        StartTermUpdateTimer();
                    }
                    break;

                // data[1] carries the selected cell and an optional data[2] forces a refresh. A
                // null cell just empties the grid.
                case WindowInfo.SelectionChanged:
                    forceUpdate = false;
                    if (data.Length > 2)
                        forceUpdate = (bool)data[2];
                    currentcell = data[1] as DataGridViewCell;

                    if (currentcell == null)
                    {
                        dgvTranslationMemoryContext.Rows.Clear();
                        break;
                    }
                    
                    if (currentcell.DataGridView.Name == "dgvTranslation")
                    {
                        // Reselecting the same cell does nothing unless forced. The cell is still
                        // stored when its window is not active, so the search runs once that
                        // window becomes active.
                        if (currentcell != m_currenttranscell || forceUpdate)
                        {
                            m_currenttranscell = currentcell;
                            if (m_currentwindow is WindowTranslation)
                            {
                                StartTMUpdateTimer();
                            }
                        }
                    }
                    else if (currentcell.DataGridView.Name == "dgvTerms")
                    {
                        if (currentcell != m_currenttermcell || forceUpdate)
                        {
                            m_currenttermcell = currentcell;
                            if (m_currentwindow is WindowTerminology)
                            {
                                StartTermUpdateTimer();
                            }
                        }
                    }
                    break;

                // data[0] names the newly active window. Null data clears it, and later SetTitle
                // and Update calls then take no window-specific branch.
                case WindowInfo.ActiveWindowChanged:
                    if (data == null)
                    {
                        m_currentwindow = null;
                        break;
                    }

                    m_currentwindow = data[0] as Window;
                    dgvTranslationMemoryContext.Rows.Clear(); // the other window's rows have other fields
                    SetTitle();

                    if (m_currentwindow is WindowTranslation)
                    {
                        StartTMUpdateTimer();
                    }
                    else if (m_currentwindow is WindowTerminology)
                    {
                        StartTermUpdateTimer();
                    }
                    else if (m_currentwindow is WindowTranslationMemory)
                    {
                        dgvTranslationMemoryContext.Rows.Clear();
                    }


                    break;



            }
        }

        /// <summary>
        /// Selects which search the timer runs: true for terms, false for translation memory.
        /// </summary>
        private bool termwnd = false;
        private CnPDataGridView dgvTranslationMemoryContext;
        /// <summary>
        /// One object[] per grid row, holding cell values in column order. It is replaced by each
        /// completed search and read by all grid events.
        /// </summary>
        private List<object[]> m_cache;
        private BackgroundWorker m_tmworker;
        private BackgroundWorker m_termworker;
        private System.Timers.Timer m_timer;
        private Window m_currentwindow = null;
        /// <summary>
        /// Lock shared by both DoWork handlers, so memory and term searches never overlap.
        /// </summary>
        private object m_worklock = new object();

		#region Designer..

        /// <summary>
        /// Sets the form's client size, name and an 8.25-point default font inside a suspended
        /// layout.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WindowTranslationMemoryContext
            // 
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "WindowTranslationMemoryContext";
            this.ResumeLayout(false);

        }

		#endregion
		}



}
