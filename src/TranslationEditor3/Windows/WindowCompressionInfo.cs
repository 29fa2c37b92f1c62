/*
 * Lists, for the translation grid's current row, the items compressed together with it, as
 * returned by a database data source. Cell changes from the translation window restart a 100 ms
 * one-shot timer. When the timer fires and the BackgroundWorker is idle, the row's item id goes to
 * the worker, which fetches a DataTable. On completion that table becomes the cache of the
 * virtual-mode grid, together with precomputed row heights. Grid columns are rebuilt from the data
 * source's translation columns when the pane is created or after a save-as. A right-click menu
 * uncompresses one item or all texts and reports each returned row to the other windows as a new
 * entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using Telvinia.Data;
using Telvinia.Diagnostics;
using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.Spreadsheet;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace TranslationEditor3.Windows {
	public class WindowCompressionInfo: Window {

		/// <summary>
		/// The DataTable last returned by the worker. Cell values are read from it by row index and
		/// column name, and it is replaced only by a non-null result without error.
		/// </summary>
		private DataTable m_cache = null;
		private DataGridViewCell m_currentcell = null;

		CnPDataGridView dgvCompressionInfo;
		Window m_currentwindow = null;
		ContextMenuStrip m_contextmenu = null;
		BackgroundWorker m_worker = null;
		System.Timers.Timer m_timer = null;

		/// <summary>
		/// Holds one height per cache row in the same order. It stays empty when automatic row
		/// height is off, so the grid keeps its default heights.
		/// </summary>
		List<int> m_rowheightcache = new List<int>();

		public WindowCompressionInfo(SessionData session): base(session, "WindowCompressionInfo") {
			this.dgvCompressionInfo = new Telvinia.TE.Forms.CnPDataGridView();
			// In virtual mode the grid stores no values. It asks CellValueNeeded for each
			// displayed cell and RowHeightInfoNeeded for row heights.
			this.dgvCompressionInfo.VirtualMode = true;
			this.dgvCompressionInfo.AutoGenerateColumns = false;
			this.dgvCompressionInfo.AllowUserToAddRows = false;
			this.dgvCompressionInfo.AllowUserToDeleteRows = false;
			this.dgvCompressionInfo.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			this.dgvCompressionInfo.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvCompressionInfo.ReadOnly = true;
			this.dgvCompressionInfo.Dock = DockStyle.Fill;
			this.dgvCompressionInfo.RowHeadersVisible = false;
			this.dgvCompressionInfo.TabIndex = 0;
			this.dgvCompressionInfo.CausesValidation = false;
			this.dgvCompressionInfo.AlternatingRowsDefaultCellStyle.BackColor = SystemColors.Control;
			this.dgvCompressionInfo.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
			this.dgvCompressionInfo.CellValueNeeded += dgvCompressionDetail_CellValueNeeded;
			this.dgvCompressionInfo.RowHeightInfoNeeded += dgvCompressionInfo_RowHeightInfoNeeded;
			this.dgvCompressionInfo.MouseClick += dgvCompressionDetail_MouseClick;
			
			this.DockAreas = DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Float;
			this.TabText = "WindowCompressionInfo";
			this.Text = "WindowCompressionInfo";
			this.ClientSize = new System.Drawing.Size(292, 271);
			this.Controls.Add(this.dgvCompressionInfo);
			m_contextmenu = new ContextMenuStrip();
			m_contextmenu.Name = "ContextMenuCompressionDetail";
			ToolStripMenuItem mi1 = new ToolStripMenuItem("Exclude text from compression");
			mi1.Name = "mnuContextMenuExcludeEntry";
			mi1.Click += mi1_Click;
			m_contextmenu.Items.Add(mi1);
			ToolStripMenuItem mi2 = new ToolStripMenuItem("Uncompress all texts");
			mi2.Name = "mnuContextMenuExcludeAllEntries";
			mi2.Click += mi2_Click;
			m_contextmenu.Items.Add(mi2);
			LanguageTexts.DefaultTexts.LocalizeControls(m_contextmenu, this.Name);
			m_worker = new BackgroundWorker();
			m_worker.WorkerReportsProgress = true;
			m_worker.WorkerSupportsCancellation = true;
			m_worker.DoWork += WorkerUpdateContext;
			m_worker.RunWorkerCompleted += WorkerUpdateContextCompleted;
			m_timer = new System.Timers.Timer();
			m_timer.Interval = 100;
			// With SynchronizingObject set to the pane, Elapsed runs on the UI thread, so the
			// handler may touch the grid and start the worker. AutoReset false makes the timer
			// fire once per Start.
			m_timer.SynchronizingObject = this;
			m_timer.AutoReset = false;
			m_timer.Elapsed += m_timer_Elapsed;
		}

		public override bool CanActivate {
			get { 
				return false; 
			}
		}

		public override ContextTypes ContextTypes {
			get {
				return ContextTypes.None;
			}
		}

		protected override void UpdateLanguage() {
			
		}

		void dgvCompressionInfo_RowHeightInfoNeeded(object sender, DataGridViewRowHeightInfoNeededEventArgs e) {
			// Rows beyond the height cache keep the grid's default height.
			if (e.RowIndex < m_rowheightcache.Count) {
				e.Height = m_rowheightcache[e.RowIndex];
			}
		}

		void dgvCompressionDetail_MouseClick(object sender, MouseEventArgs e) {
			if (e.Button != System.Windows.Forms.MouseButtons.Right) {
				return;
			}

			DataGridView.HitTestInfo hti = this.dgvCompressionInfo.HitTest(e.X, e.Y);
			if (hti.Type == DataGridViewHitTestType.Cell) {
				this.dgvCompressionInfo.CurrentCell = this.dgvCompressionInfo[hti.ColumnIndex, hti.RowIndex];
				// With more than one row, "exclude" is enabled on every row except the first. With
				// a single row, both items are disabled.
				if (this.dgvCompressionInfo.RowCount > 1) {
					m_contextmenu.Items[0].Enabled = (hti.RowIndex != 0);
					m_contextmenu.Items[1].Enabled = true;
				} else {
					m_contextmenu.Items[0].Enabled = false;
					m_contextmenu.Items[1].Enabled = false;
				}
				m_contextmenu.Show(this.dgvCompressionInfo, new Point(e.X, e.Y));
			}
		}

		#region context menu events

		void mi1_Click(object sender, EventArgs e) {
			IDbDataSource source = (IDbDataSource)Session_.DataSource;
			DataTable tb = source.GetConnectedClients();
			// Uncompressing only goes ahead when the database reports at most one connected
			// client. Otherwise an information message is shown and nothing changes.
			if (tb.Rows.Count > 1) {
				TEMessageBox.ShowInfo("WindowCompressionInfo.OtherUsersConnected");
				return;
			} 

			// The item id comes from the cache row at the grid's current row, which the
			// right-click just made current.
			int item_id = (int)m_cache.Rows[this.dgvCompressionInfo.CurrentCellAddress.Y]["id"];
			DataRow dr = ((IDbDataSource)Session_.DataSource).UncompressItem(item_id);
			// The returned row is announced to the other windows as EntryAdded. The list is then
			// reloaded for the remembered translation cell.
			Notify(WindowInfo.EntryAdded, new object[] { dr });
			if (m_currentcell != null) {
				UpdateCompressInfo(m_currentcell);
			}
		}

		void mi2_Click(object sender, EventArgs e) {
			IDbDataSource source = (IDbDataSource)Session_.DataSource;
			DataTable tb = source.GetConnectedClients();
			if (tb.Rows.Count > 1) {
				TEMessageBox.ShowInfo("WindowCompressionInfo.OtherUsersConnected");
				return;
			}

			int item_id = (int)m_cache.Rows[this.dgvCompressionInfo.CurrentCellAddress.Y]["id"];
			// Several rows can come back here, and each one is announced separately before the
			// list is reloaded once.
			List<DataRow> items = ((IDbDataSource)Session_.DataSource).UncompressItems(item_id);
			foreach (DataRow dr in items) {
				Notify(WindowInfo.EntryAdded, new object[] { dr });
			}
			if (m_currentcell != null) {
				UpdateCompressInfo(m_currentcell);
			}
		}

		#endregion

		void dgvCompressionDetail_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e) {
			// Rows beyond the cache get no value.
			if (e.RowIndex < m_cache.Rows.Count) {
				e.Value = m_cache.Rows[e.RowIndex][this.dgvCompressionInfo.Columns[e.ColumnIndex].Name];
			}
		}


		private void CreateGridColumns() {
			if (Session_.DataSource == null) {
				return;
			}

			IniObject file = Session_.DataSource.IniObject;
			// SingleFont is read from the Display section of the data source's ini object, and
			// false is used when it is missing.
			bool fontOne = Convert.ToBoolean(file.GetSectionValue("Display", "SingleFont", false.ToString()));
			this.dgvCompressionInfo.Columns.Clear();

			DataTable dtCols = Session_.DataSource.GetTranslationColumns();

			foreach (DataRow drcol in dtCols.Rows) {
				DataGridViewColumn column = null;
				string columnName = drcol["columnname"].ToString();
				// Header table columns become read-only text columns. Translation columns whose
				// name starts with "txt|" become text columns for the culture named after the bar.
				// All other columns are skipped.
				if (drcol["sourcetable"].Equals("tbl_translation_header")) {
					column = new DataGridViewTextBoxColumn();
					column.Name = columnName;
					column.HeaderText = (string)drcol["displayname"];
					column.ReadOnly = true;
					column.Visible = (bool)drcol["visible"];
					column.ValueType = (Type)drcol["columntype"];
					column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
					column.SortMode = DataGridViewColumnSortMode.Programmatic;
					column.FillWeight = 10f;
					this.dgvCompressionInfo.Columns.Add(column);
				} else if (drcol["sourcetable"].Equals("tbl_translation") && columnName.StartsWith("txt|")) {
					string[] sarr = columnName.Split('|');
					// For example, "txt|de-DE" splits into "txt" and "de-DE", and "de-DE" is read
					// as an IETF tag.
					Cul cul = CulFac.FromIETF(sarr[1], false);
					column = new TETextBoxColumn(columnName, (string)drcol["displayname"], true, true);
					column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
					column.Visible = Session_.DataSource.CulCol.IsVisible(cul);
					column.ValueType = (Type)drcol["columntype"];
					column.FillWeight = 40f;
					// The target culture's column uses the target font. Other language columns
					// also use the target font when SingleFont is on; otherwise they use their own
					// culture's font.
					if (!cul.Equals(Session_.DataSource.EffTgtCul)) {
						if (fontOne) {
							column.DefaultCellStyle.Font = Helpers.BuildIniFont(file, Session_.DataSource.EffTgtCul);
						} else {
							column.DefaultCellStyle.Font = Helpers.BuildIniFont(file, cul);
						}
					} else {
						column.DefaultCellStyle.Font = Helpers.BuildIniFont(file, Session_.DataSource.EffTgtCul);
					}
					this.dgvCompressionInfo.Columns.Add(column);
				}
			}
			// A Source column is always appended last and is filled from the cache's
			// "sourcefilename" field.
			System.Windows.Forms.DataGridViewTextBoxColumn c = new DataGridViewTextBoxColumn();
			c.Name = "sourcefilename";
			c.HeaderText = "Source";
			c.ReadOnly = true;
			c.Visible = true;
			c.ValueType = typeof(string);
			c.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			c.SortMode = DataGridViewColumnSortMode.Programmatic;
			c.FillWeight = 20f;
			this.dgvCompressionInfo.Columns.Add(c);
			// Headers are localized under the translation grid's name, so they carry the same
			// texts as that grid.
			LanguageTexts.DefaultTexts.LocalizeControls(this.dgvCompressionInfo, "TranslationGrid");
		
		}

		/// <summary>
		/// Each call stops the pending timer, asks a running worker to cancel and starts the 100 ms
		/// wait again, so several quick cell changes lead to one fetch. A hidden pane starts
		/// nothing.
		/// </summary>
		private void StartUpdateTimer() {
			if (this.DockState != DockState.Hidden) {
				m_timer.Stop();
				m_worker.CancelAsync();
				m_timer.Start();
			}
		}

		void m_timer_Elapsed(object sender, ElapsedEventArgs e) {
			if (this.DockPanel == null) {
				return;
			}

			// While the worker is still busy, the timer is restarted to try again 100 ms later
			// instead of starting a second run.
			if (m_worker.IsBusy) {
				m_timer.Start();
				return;
			}

			UpdateCompressInfo(m_currentcell);
		}
		
		private void UpdateCompressInfo(DataGridViewCell cell) {
			// A pane that is hidden or not docked anywhere does not load.
			if (this.DockState == DockState.Unknown || this.DockState == DockState.Hidden) {
				return;
			}

			if (cell == null || Session_.DataSource == null || cell.DataGridView == null) {
				return;
			}

			// Only cells of the grid named "dgvTranslation" are looked up.
			if (cell.DataGridView.Name != "dgvTranslation") {
				return;
			}

			// The id column of that grid row is the key for the fetch. The displayed rows are
			// cleared before the worker starts.
			int item_id = (int)cell.DataGridView["id", cell.RowIndex].Value;
			this.dgvCompressionInfo.Rows.Clear();
			m_worker.RunWorkerAsync(item_id);
		}


		void WorkerUpdateContext(object sender, DoWorkEventArgs e) {
			int item_id = (int)e.Argument;
			// Only database data sources have compressed items. For any other source the result
			// stays null, so the completion handler keeps the previous cache.
			if (Session_.DataSource is IDbDataSource) {
				e.Result = ((IDbDataSource)Session_.DataSource).GetCompressedItems(item_id);
			}
		}

		private void UpdateRowHeights(DataTable cache) {
			m_rowheightcache.Clear();
			// No heights are computed when automatic row height is off or there is nothing to
			// measure.
			if (cache == null || !Session_.UserSettings.AutoRowHeight || cache.Rows.Count == 0) {
				return;
			}

			//lets calculate the row height
			int maxheight = 0;
			Font font;

			//calculate the maximum height
			int maxRowCount = Session_.UserSettings.RowHeightLines;
			// Only visible language text columns are measured; header columns and the Source
			// column are not.
			List<TETextBoxColumn> columns = new List<TETextBoxColumn>();
			foreach (DataGridViewColumn column in this.dgvCompressionInfo.Columns) {
				if (column.Visible) {
					if (column is TETextBoxColumn) {
						columns.Add((TETextBoxColumn)column);
					}
				}
			}

			// A temporary control supplies a Graphics object for measuring. Both are disposed
			// after all rows are measured.
			using (Control tb = new Control())
			using (Graphics g = tb.CreateGraphics()) {
				foreach (DataRow dr in cache.Rows) {
					maxheight = 0;
					foreach (TETextBoxColumn column in columns) {
						if (column.HasDefaultCellStyle) {
							font = column.DefaultCellStyle.Font;
						} else {
							font = column.InheritedStyle.Font;
						}
						string text = (string)dr[column.Name];
						// Text is cut to RowHeightLines lines before measuring. With a limit of 3,
						// a 5-line text is measured by its first 3 lines only.
						string[] texlines = text.Split('\n');
						if (texlines.Length > maxRowCount) {
							//cut the string to the wanted lines
							text = string.Join("\n", texlines, 0, maxRowCount);
						}

						maxheight = Math.Max(maxheight, Telvinia.Drawing.Text.GDI.GetMultilineTextSize(g, font, text, 2).Height);
					}
					// Each row's height is its tallest measured column plus 8 pixels.
					m_rowheightcache.Add(maxheight + 8);
				}
			}
		}

		void WorkerUpdateContextCompleted(object sender, RunWorkerCompletedEventArgs e) {
			if (e.Error != null) {
				this.dgvCompressionInfo.Rows.Clear();
				// On a worker error the view is emptied and the error is shown. m_cache keeps its
				// previous table.
				TEMessageBox.ShowError("error.GenericError", e.Error);
				return;
			}

			if (e.Result != null) {
				m_cache = e.Result as DataTable;
				UpdateRowHeights(m_cache);
				// RowCount is set after the heights are cached, so the grid's height queries for
				// the new rows find them.
				this.dgvCompressionInfo.RowCount = m_cache.Rows.Count;
			}
		}

		public override void Update(string name, WindowInfo info, params object[] data) {
			switch (info) {
				// On creation or after a save-as, the grid is emptied and its columns are rebuilt
				// for the current data source, if there is one.
				case WindowInfo.Created:
				case WindowInfo.SaveAsFinished:
					this.dgvCompressionInfo.Rows.Clear();
					this.dgvCompressionInfo.RowCount = 0;
					if (Session_.DataSource == null) {
						break;
					}
					CreateGridColumns();
					break;
				case WindowInfo.CurrentCellChanged:
					bool forceUpdate = false;
					// An optional third element forces a reload even when the cell is unchanged.
					if (data.Length > 2) {
						forceUpdate = (bool)data[2];
					}
					DataGridViewCell cell = data[1] as DataGridViewCell;
					// A null cell empties the list and returns without changing m_currentcell.
					if (cell == null) {
						this.dgvCompressionInfo.Rows.Clear();
						return;
					}
					if (cell.DataGridView.Name != "dgvTranslation") {
						break;
					}
					//optimize
					if (cell == m_currentcell && !forceUpdate) {
						break;
					}
					m_currentcell = cell;
					StartUpdateTimer();
					break;
				// Switching to a translation window reloads the list for the remembered cell.
				// Switching to any other window empties it.
				case WindowInfo.SelectedWindowChanged:
					if (data == null) {
						m_currentwindow = null;
						break;
					}
					m_currentwindow = data[0] as Window;
					if (m_currentwindow is WindowTranslation) {
						StartUpdateTimer();
					} else {
						this.dgvCompressionInfo.Rows.Clear();
					}
					break;
			}
		}

	
	}
}
