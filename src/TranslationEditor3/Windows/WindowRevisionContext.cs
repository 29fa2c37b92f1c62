/*
 * Dockable window listing the revision history of the row selected in the translation grid. Update
 * notifications record the selected cell and restart a one-shot 100 ms timer, which collapses
 * bursts of events into one refresh. When the timer fires on the UI thread and the background
 * worker is idle, UpdateSelf reads the row's id and texts and starts the worker. The worker
 * queries GetRevisionHistory, and the completion handler fills the grid with one row per revision,
 * or one row holding the error message. Double-clicking a target-text cell sends ShowWindow with
 * its text and content type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Data.RalroRix;
using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;

namespace TranslationEditor3.Windows
{
    public class WindowRevisionContext : Window
    {
        #region Fields
        private Telvinia.TE.Forms.CnPDataGridView m_grid;
        /// <summary>
        /// Last translation-grid cell received through FilterList; the timer refreshes from it.
        /// </summary>
        private DataGridViewCell m_currentcell;
        private System.ComponentModel.BackgroundWorker m_worker;
        private System.Timers.Timer m_timer;
        /// <summary>
        /// Serializes GetRevisionHistory calls made from the worker.
        /// </summary>
        private object m_worklock = new object();
        #endregion // Fields

        #region Constructor
        public WindowRevisionContext(SessionData session) : base(session, "WindowRevisionContext")
        {
            // Float and the four sides are allowed; the document area is not in the set.
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float |WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft |WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight |WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop |WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom;
            this.Icon = Resources.Properties.Resources.IconWindowTerminology;
            this.Name = "WindowRevisionContext";
            this.TabText = "WindowRevisionContext";
            this.Text = "WindowRevisionContext";

            this.m_grid = new Telvinia.TE.Forms.CnPDataGridView();
            this.m_grid.AllowUserToAddRows = false;
            this.m_grid.AllowUserToDeleteRows = false;
            this.m_grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.m_grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_grid.RowHeadersVisible = false;
            this.m_grid.TabIndex = 0;
            this.m_grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.m_grid.AlternatingRowsDefaultCellStyle.BackColor = SystemColors.Control;
            this.m_grid.DefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.m_grid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(Helpers.HandleDataError);
            this.m_grid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.m_grid.DoubleClick += new EventHandler(HandleDoubleClick);
            this.Controls.Add(m_grid);

            this.m_worker = new System.ComponentModel.BackgroundWorker();
            this.m_worker.WorkerReportsProgress = true;
            this.m_worker.WorkerSupportsCancellation = true;
            this.m_worker.DoWork += new System.ComponentModel.DoWorkEventHandler(WorkerUpdateContext);
            this.m_worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(WorkerUpdateContextCompleted);

            this.m_timer = new System.Timers.Timer();
            // AutoReset false makes each Start fire once. StartUpdateTimer's Stop/Start therefore
            // pushes the refresh 100 ms past the latest event.
            this.m_timer.Interval = 100;
            // Marshals Elapsed onto this control's UI thread, so the handler may touch the grid
            // and start the worker.
            this.m_timer.SynchronizingObject = this;
            this.m_timer.AutoReset = false;
            this.m_timer.Elapsed += new System.Timers.ElapsedEventHandler(m_timer_Elapsed);
        }
        #endregion // Constructor

        #region Properties
        public override bool CanActivate
        {
            get
            {
                return false;
            }
        }

        public override TranslationEditor3.ContextTypes ContextTypes
        {
            get
            {
                return TranslationEditor3.ContextTypes.None;
            }
        }
        #endregion // Properties

        #region Methods
        protected override void UpdateLanguage()
        {
        }

        /// <summary>
        /// Rebuilds all nine columns. WorkerUpdateContextCompleted adds rows by position in this
        /// order: flag, source text, flag, target text, revision, revision text, user, date,
        /// content type.
        /// </summary>
        private void InitializeGrid(Font srcfont, Font tgtfont)
        {
            this.m_grid.Rows.Clear();
            this.m_grid.Columns.Clear();

            DataGridViewImageColumn imgcol;
            TETextBoxColumn txtcol;

            imgcol = new DataGridViewImageColumn();
            imgcol.Name = "sourceculture";
            imgcol.HeaderText = "";
            imgcol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            imgcol.SortMode = DataGridViewColumnSortMode.Programmatic;
            imgcol.Width = 30;
            this.m_grid.Columns.Add(imgcol);
            // The text column is named "txt|" plus the culture name; HandleDoubleClick matches the
            // target column by this name.
            txtcol = new TETextBoxColumn("txt|" + this.Session_.DataSource.EffSrcCul.Name, this.Session_.DataSource.EffSrcCul.DisplayName, true, true);
            txtcol.DefaultCellStyle.Font = srcfont;
            this.m_grid.Columns.Add(txtcol);

            imgcol = new DataGridViewImageColumn();
            imgcol.Name = "targetculture";
            imgcol.HeaderText = "";
            imgcol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            imgcol.SortMode = DataGridViewColumnSortMode.Programmatic;
            imgcol.Width = 30;
            this.m_grid.Columns.Add(imgcol);
            txtcol = new TETextBoxColumn("txt|" + this.Session_.DataSource.EffTgtCul.Name, this.Session_.DataSource.EffTgtCul.DisplayName, true, true);
            txtcol.DefaultCellStyle.Font = tgtfont;
            this.m_grid.Columns.Add(txtcol);

            this.m_grid.Columns.Add("revision", LanguageTexts.DefaultTexts.GetText("WindowRevisionContext.ColumnRevision"));
            this.m_grid.Columns["revision"].ReadOnly = true;
            this.m_grid.Columns["revision"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.m_grid.Columns["revision"].DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.m_grid.Columns["revision"].Width = 40;

            this.m_grid.Columns.Add("revisiontext", LanguageTexts.DefaultTexts.GetText("WindowRevisionContext.ColumnRevisionText"));
            this.m_grid.Columns["revisiontext"].ReadOnly = true;
            this.m_grid.Columns["revisiontext"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.m_grid.Columns["revisiontext"].DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.m_grid.Columns["revisiontext"].Width = 150;

            this.m_grid.Columns.Add("createuser", LanguageTexts.DefaultTexts.GetText("WindowRevisionContext.ColumnCreateUser"));
            this.m_grid.Columns["createuser"].ReadOnly = true;
            this.m_grid.Columns["createuser"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.m_grid.Columns["createuser"].DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.m_grid.Columns["createuser"].Width = 40;

            this.m_grid.Columns.Add("createdate", LanguageTexts.DefaultTexts.GetText("WindowRevisionContext.ColumnCreateDate"));
            this.m_grid.Columns["createdate"].ReadOnly = true;
            this.m_grid.Columns["createdate"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.m_grid.Columns["createdate"].DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.m_grid.Columns["createdate"].Width = 120;

            // Hidden; HandleDoubleClick reads it to recover the row's content type.
            this.m_grid.Columns.Add("contenttype", "contenttype");
            this.m_grid.Columns["contenttype"].Visible = false;
            this.m_grid.Columns["contenttype"].ReadOnly = true;
            this.m_grid.Columns["contenttype"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.m_grid.Columns["contenttype"].DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.m_grid.Columns["contenttype"].Width = 80;
        }

        private void HandleDoubleClick(object sender, EventArgs e)
        {
            // DoubleClick carries no location, so the cursor position is converted to grid
            // coordinates for the hit test.
            Point pt = this.m_grid.PointToClient(Cursor.Position);
            DataGridView.HitTestInfo hit = this.m_grid.HitTest(pt.X, pt.Y);
            if (hit.Type == DataGridViewHitTestType.Cell)
            {
                // Only the target-culture text column reacts. Image, source and metadata cells are
                // ignored.
                if (this.m_grid.Columns[hit.ColumnIndex].Name.Equals("txt|" + this.Session_.DataSource.EffTgtCul.Name))
                {
                    // Reads the content type from the current cell's row, not from hit.RowIndex.
                    TEContentType type = TEContentType.ParseContentType(this.m_grid["contenttype", this.m_grid.CurrentCell.RowIndex].FormattedValue);
                    this.Notify(WindowInfo.ShowWindow, new object[] { this.m_grid.CurrentCell.Value.ToString(), type });
                }
            }
        }

        private void UpdateSelf(DataGridViewCell cell)
        {
            try
            {
                // No query runs while the window is hidden or not yet docked.
                if (this.DockState == WeifenLuo.WinFormsUI.Docking.DockState.Unknown || this.DockState == WeifenLuo.WinFormsUI.Docking.DockState.Hidden)
                {
                    return;
                }

                // Header cells have negative indices and are skipped, as is a missing data source.
                if (cell == null || cell.RowIndex < 0 || cell.ColumnIndex < 0 || this.Session_.DataSource == null)
                {
                    return;
                }

                Cul srcCul = this.Session_.DataSource.EffSrcCul;
                Cul tgtCul = this.Session_.DataSource.EffTgtCul;
                Telvinia.TE.DataSource.IDbDataSource src = this.Session_.DataSource as Telvinia.TE.DataSource.IDbDataSource;
                // Revision history needs a database-backed source; other sources leave the grid
                // unchanged.
                if (src == null)
                {
                    return;
                }

                // Cleared before the query, because the completion handler only appends rows.
                this.m_grid.Rows.Clear();

                // Values come from the grid that owns the passed cell, using its "id" column and
                // each culture's text column.
                int id = (int)cell.DataGridView["id", cell.RowIndex].Value;
                string srcText = cell.DataGridView[srcCul.ColNameText, cell.RowIndex].Value.ToString();
                string tgtText = cell.DataGridView[tgtCul.ColNameText, cell.RowIndex].Value.ToString();
                // Array order must match the casts in WorkerUpdateContext: id, source culture,
                // source text, target culture, target text. RunWorkerAsync throws if the worker is
                // busy, and the catch below swallows that like any other failure.
                m_worker.RunWorkerAsync(new object[] { id, this.Session_.DataSource.EffSrcCul, srcText, this.Session_.DataSource.EffTgtCul, tgtText });
            }
            catch (Exception)
            {
            }
        }

        private void WorkerUpdateContext(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread. An exception thrown here reaches the completion handler as
            // e.Error.
            lock (this.m_worklock)
            {
                object[] param = e.Argument as object[];
                e.Result = (this.Session_.DataSource as Telvinia.TE.DataSource.IDbDataSource).GetRevisionHistory((int)param[0], (Cul)param[1], (string)param[2], (Cul)param[3], (string)param[4]);
            }
        }

        private void WorkerUpdateContextCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // On error the grid shows a single row with the message in the source-text column.
                this.m_grid.Rows.Clear();
                this.m_grid.Rows.Add(new object[] { null, e.Error.Message, null, "", null, null, null, null, "" });
            }
            else if (e.Result != null)
            {
                List<Telvinia.TE.DataSource.TranslationRevision> rev = (e.Result as List<Telvinia.TE.DataSource.TranslationRevision>);
                foreach (Telvinia.TE.DataSource.TranslationRevision r in rev)
                {
                    // One row per revision, with the same two culture flags on every row.
                    this.m_grid.Rows.Add(new object[] { Helpers.GetNationalFlag(this.Session_.DataSource.EffSrcCul), r.SourceText, Helpers.GetNationalFlag(this.Session_.DataSource.EffTgtCul), r.TargetText, r.Revision, r.RevisionText, r.Username, r.Date, r.ContentType.ToString() });
                }
            }

            if (this.m_grid != null && this.m_grid.Rows.Count > 0)
            {
                // Selects the first row's source-text cell.
                this.m_grid.CurrentCell = this.m_grid[1,0];
            }
        }

        private void m_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Does nothing until the window belongs to a DockPanel.
            if (DockPanel == null)
                return;
            // While a query is still running, the timer is re-armed to retry in 100 ms, so
            // RunWorkerAsync is never called on a busy worker.
            if (m_worker.IsBusy)
            {
                this.m_timer.Start();
                return;
            }

            UpdateSelf(this.m_currentcell);
        }

        /// <summary>
        /// Restarts the debounce when the window is not hidden. CancelAsync only sets
        /// CancellationPending, which WorkerUpdateContext does not read, so a running query still
        /// completes. The next timer tick then waits for it.
        /// </summary>
        private void StartUpdateTimer()
        {
            if (this.DockState != WeifenLuo.WinFormsUI.Docking.DockState.Hidden)
            {
                this.m_timer.Stop();
                this.m_worker.CancelAsync();
                this.m_timer.Start();
            }
        }

        /// <summary>
        /// Stops a pending refresh and requests cancellation of the worker.
        /// </summary>
        public void StopTimer()
        {
            m_timer.Stop();
            this.m_worker.CancelAsync();
        }
        #endregion // Methods

        #region Event Callback
        public override void Update(string name, Telvinia.Event.WindowInfo info, params object[] data)
        {
            switch (info)
            {
                case WindowInfo.ProjectOpen:
                case WindowInfo.ProjectUpdate:
                    if (this.Session_.DataSource != null)
                    {
                        Font srcfont;
                        // Reads "SingleFont" from the "Display" section, defaulting to "False".
                        // When it is true, the source column uses the target culture's font.
                        // Convert.ToBoolean throws on a value that is not a boolean string.
                        if (Convert.ToBoolean(this.Session_.DataSource.IniObject.GetSectionValue("Display", "SingleFont", false.ToString())))
                        {
                            srcfont = Helpers.BuildIniFont(this.Session_.DataSource.IniObject, this.Session_.DataSource.EffTgtCul);
                        }
                        else
                        {
                            srcfont = Helpers.BuildIniFont(this.Session_.DataSource.IniObject, this.Session_.DataSource.EffSrcCul);
                        }
                        Font tgtfont = Helpers.BuildIniFont(this.Session_.DataSource.IniObject, this.Session_.DataSource.EffTgtCul);

                        // Columns are rebuilt on every project open or update, so culture changes
                        // are picked up.
                        this.InitializeGrid(srcfont, tgtfont);
                        this.m_grid.Visible = true;
                        StartUpdateTimer();
                    }
                    else
                    {
                        this.m_grid.Visible = false;
                    }
                    break;
                // Refreshes using the cell last set through FilterList; m_currentcell is
                // unchanged.
                case WindowInfo.CurrentCell:
                    StartUpdateTimer();
                    break;
                case WindowInfo.FilterList:
                    // Only cells from the grid named "dgvTranslation" are tracked. data must have
                    // at least two entries.
                    if (data[1] != null && ((DataGridViewCell)data[1]).DataGridView.Name == "dgvTranslation")
                    {
                        DataGridViewCell cell = data[1] as DataGridViewCell;
                        // Reference comparison; reselecting the same cell does not queue another
                        // refresh.
                        if (cell != m_currentcell)
                        {
                            m_currentcell = (DataGridViewCell)data[1];
                            StartUpdateTimer();
                        }
                    }
                    break;
                case WindowInfo.OpenTranslationWindow:
                    // The grid is shown only when the opened window is a WindowTranslation.
                    if (data != null && data.Length > 0 && data[0] is WindowTranslation)
                    {
                        this.m_grid.Visible = true;
                    }
                    else
                    {
                        this.m_grid.Visible = false;
                    }
                    break;
            }
        }
        #endregion // Event Callback
    }
}
