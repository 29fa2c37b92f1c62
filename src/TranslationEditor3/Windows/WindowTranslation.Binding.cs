/*
 * The main piece of the translation window: the grid in virtual mode over the session's row
 * cache, its construction, the messages it handles, the editing commands (undo, redo, clipboard,
 * filters) and the bulk-operation callbacks the menus call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace TranslationEditor3.Windows
{
	public partial class WindowTranslation : Window, IDocumentCallbacks, IBulkDelegateCallbackSource
	{
		/// <summary>
		/// Builds the grid, its events and the expanded cell, but no columns or rows: those come
		/// from Bind when a SessionDatasourceChanged message arrives. Until then m_translationcache
		/// stays null, and every handler below returns early on that.
		/// </summary>
		public WindowTranslation(SessionData session, Form mainForm)
			: base(session, "WindowTranslation")
		{
			_mainForm = mainForm;
			DockAreas = DockAreas.Document | DockAreas.Float;
			CloseButton = false;
			CloseButtonVisible = false;
			Icon = Resources.Properties.Resources.IconWindowTerminology;

			m_savelock = new object();
			m_fontcache = new Dictionary<string, Font>();
			m_filtersrun = FilterBits.None;
			// The -1 index and SortOrder.None mean no column is sorted yet, so the first header
			// click on any column sorts it ascending.
			m_currentsortedcolumnindex = -1;
			m_currentsortdirection = SortOrder.None;
			prevRowIndex = -1;
			_terminologyChecking = TerminologyCheckMode.NONE;

			m_dgvTranslation = new SpellCheckDataGridView();
			m_dgvTranslation.Name = "dgvTranslation";
			m_dgvTranslation.Dock = DockStyle.Fill;
			// In virtual mode the grid stores no values. HandleCellValueNeeded reads each value
			// from the row cache, HandleCellValuePushed writes edits back, and RowCount alone
			// decides how many rows exist.
			m_dgvTranslation.VirtualMode = true;
			// a binding context of its own: Mono binds the grid again, its current cell to the first row, when its parents get theirs late (the terminology window's first showing)
			m_dgvTranslation.BindingContext = new BindingContext();
			m_dgvTranslation.AllowUserToAddRows = false;
			m_dgvTranslation.AllowUserToDeleteRows = false;
			m_dgvTranslation.AllowUserToResizeRows = false;
			m_dgvTranslation.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			m_dgvTranslation.RowHeadersWidth = 30;
			m_dgvTranslation.SelectionMode = DataGridViewSelectionMode.CellSelect;
			m_dgvTranslation.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
			m_dgvTranslation.CellValueNeeded += HandleCellValueNeeded;
			m_dgvTranslation.CellValuePushed += HandleCellValuePushed;
			m_dgvTranslation.CurrentCellChanged += HandleCurrentCellChanged;
			m_dgvTranslation.CellBeginEdit += HandleCellBeginEdit;
			m_dgvTranslation.CellEndEdit += HandleCellEndEdit;
			m_dgvTranslation.RowEnter += updateTermOnRowEnter;
			// This lambda is a second CellEndEdit subscriber, so it runs after HandleCellEndEdit.
			// It rechecks terminology for the edited row only, and only while a check mode is on.
			m_dgvTranslation.CellEndEdit += (o, e) => { if (terminologyChecking != TerminologyCheckMode.NONE) reCheckAndUpdateRow(e.RowIndex, null, false); };
			m_dgvTranslation.ColumnHeaderMouseClick += HandleColumnHeaderMouseClick;
			m_dgvTranslation.MouseClick += ShowContextMenuOnHandleMouseClick;
			m_dgvTranslation.EditingControlShowing += AttachMouseHandlerToEditingControlOnShow;
			// With a DataError handler attached, the grid does not show its default error dialog
			// when a value cannot be converted.
			m_dgvTranslation.DataError += Helpers.HandleDataError;
			// the grid's editor takes its display settings, terminology marks and status line from this window
			m_dgvTranslation.SessionDocFormats = this;
			m_dgvTranslation.getTermList = resolveTermList;
			m_dgvTranslation.updateTerm = reCheckAndUpdateRow;
			_editContext = new EditContext();
			m_dgvTranslation.editContext = _editContext;
			m_dgvTranslation.EditContextChanged += (o, e) => onEditContextChanged();
			Controls.Add(m_dgvTranslation);

			Lock = new JobList(m_dgvTranslation, mainForm);

			_contextMenu = new LTRContextMenuStrip();
			// Each context menu item calls this window's own command with no arguments, so it
			// follows the same edit-mode branches as the commands below.
			_contextMenu.Items.Add(new ToolStripMenuItem(LanguageTexts.DefaultTexts.GetText("frmMain.mnuEditCut"), Resources.Properties.Resources.ImageCut16x16, (s, e) => Cut()));
			_contextMenu.Items.Add(new ToolStripMenuItem(LanguageTexts.DefaultTexts.GetText("frmMain.mnuEditCopy"), Resources.Properties.Resources.ImageCopy16x16, (s, e) => Copy()));
			_contextMenu.Items.Add(new ToolStripMenuItem(LanguageTexts.DefaultTexts.GetText("frmMain.mnuEditPaste"), Resources.Properties.Resources.ImagePaste16x16, (s, e) => Paste()));

			// This ExpandedCell is handed out by GetExpandControl. Its two events bring the
			// expanded text and record moves back into this window.
			cell = new ExpandedCell(this);
			cell.NextRecordWanted += HandleExpandedCellNextRecordWanted;
			cell.TargetValidated += HandleExpandedCellTargetValidated;

			// Both dictionaries are keyed by ToolStripItem.Name, the key HandleClickBulkOP and
			// HandleClickBulkFilter look up. They are created before CreateMenu runs.
			blockDict = new Dictionary<string, IBulkDelegate>();
			filterDict = new Dictionary<string, IBulkDelegate>();
			CreateMenu();

			UpdateLanguage();
		}

		#region Window members

		/// <summary>
		/// Unlike the expanded pane, this window can become the active window that menu commands
		/// act on.
		/// </summary>
		public override bool CanActivate
		{
			get { return true; }
		}

		public override ContextTypes ContextTypes
		{
			get
			{
				// No edit command applies until a data source is bound and the row cache exists.
				// CanUndo and CanRedo build on this through SupportsContext.
				if (Session_.DataSource == null || m_translationcache == null)
					return ContextTypes.None;
				return ContextTypes.Undo | ContextTypes.Redo | ContextTypes.Cut | ContextTypes.Copy | ContextTypes.Paste
					| ContextTypes.Delete | ContextTypes.Filter | ContextTypes.Replace | ContextTypes.Search;
			}
		}

		public override bool CanUndo
		{
			// While a cell is being edited, undo is offered even with an empty history, because
			// Undo then acts on the editor's text. CanRedo follows the same rule.
			get { return SupportsContext(ContextTypes.Undo) && (m_dgvTranslation.IsCurrentCellInEditMode || Session_.DataSource.History.CanUndo); }
		}

		public override bool CanRedo
		{
			get { return SupportsContext(ContextTypes.Redo) && (m_dgvTranslation.IsCurrentCellInEditMode || Session_.DataSource.History.CanRedo); }
		}

		public override bool HasInputFocus
		{
			get { return m_dgvTranslation.ContainsFocus; }
		}

		public override int RecordCount
		{
			// These counts read zero when nothing is bound.
			get { return m_translationcache == null ? 0 : m_translationcache.Length; }
		}

		public override int TotalRecords
		{
			get { return m_translationcache == null ? 0 : m_translationcache.TotalLength; }
		}

		public override int FilterCount
		{
			get { return m_translationcache == null ? 0 : m_translationcache.FilterCount; }
		}

		/// <summary>
		/// The rows shown (filtered and sorted) over the data source's table.
		/// </summary>
		public DataRowCache<int> Translationcache
		{
			get { return m_translationcache; }
		}

		protected override void UpdateLanguage()
		{
			Text = TabText = LanguageTexts.DefaultTexts.GetText("WindowTranslation.Title");
		}

		/// <summary>
		/// The same ExpandedCell comes back on every call. WindowExpanded.SetControl therefore sees
		/// control == m_control and keeps it when this window is activated again.
		/// </summary>
		public override ExpandControl GetExpandControl()
		{
			return cell;
		}

		public override Dictionary<ToolStripItem, List<MenuItemEntry>> GetMenu()
		{
			// The plugin's dictionary, or an empty one, is extended with fresh Edit and Format
			// items. Because the items are new on every call, Add never meets a duplicate key.
			Dictionary<ToolStripItem, List<MenuItemEntry>> menus = masterMenuPlugin.GetMenu() ?? new Dictionary<ToolStripItem, List<MenuItemEntry>>();
			MenuEntry all = new MenuEntry(true, true, true, true, true);
			ToolStripMenuItem edit = new ToolStripMenuItem() { Name = "mnuEdit" };
			menus.Add(edit, new List<MenuItemEntry>(new MenuItemEntry[] {
				new MenuItemEntry(-1, new ToolStripSeparator(), all),
				new MenuItemEntry(-1, masterMenuPlugin.EditTextGroup.MenuItem, all),
				new MenuItemEntry(-1, masterMenuPlugin.EditStateGroup.MenuItem, all),
				new MenuItemEntry(-1, masterMenuPlugin.CustomFlagsGroup.MenuItem, all),
				new MenuItemEntry(-1, mnuEditChangeFonts, all) }));
			ToolStripMenuItem format = new ToolStripMenuItem() { Name = "mnuFormat" };
			menus.Add(format, new List<MenuItemEntry>(new MenuItemEntry[] { new MenuItemEntry(-1, masterMenuPlugin.FormatGroup.MenuItem, all) }));
			return menus;
		}

		public override List<ToolStrip> GetToolStripMenus()
		{
			// The WinCC Flex strip always comes first, followed by any plugin strips.
			List<ToolStrip> strips = new List<ToolStrip>();
			strips.Add(tsWinCCFlex);
			List<ToolStrip> plugins = masterMenuPlugin.GetToolStripMenus();
			if (plugins != null)
				strips.AddRange(plugins);
			return strips;
		}

		public override void UpdateMenuStates(DSSignature dss, Window w)
		{
			dss.HasSpellcheck = m_dgvTranslation.SpellCheck != null;
			masterMenuPlugin.update(dss, w);
			// Changing fonts needs three things: this window is the active one, the data source
			// allows font changes, and the task grants write rights on translations.
			mnuEditChangeFonts.Enabled = w == this && Session_.DataSource != null && Session_.DataSource.CanChangeFonts && Session_.TaskRights.CanWriteTranslation;
			SetWinCCFlexToolstripButtonsEnabled(w == this && tsWinCCFlex.TextBox != null);
		}

		public override void Update(string name, WindowInfo info, params object[] data)
		{
			switch (info)
			{
				case WindowInfo.SessionDatasourceChanged:
					// Bind starts with Unbind, so a new data source replaces the old columns and
					// cache rather than adding to them.
					Bind();
					break;
				case WindowInfo.DataSourceClosed:
					Unbind();
					break;
				case WindowInfo.AfterOpenTranslationMemory:
				case WindowInfo.AfterCloseTranslationMemory:
					// The completion provider reads its text source again, so it picks up the
					// memory just opened, or drops the one just closed.
					if (_complProvider != null)
						_complProvider.setTextSource(m_terminologycache, Session_.TranslationMemory, Session_.DataSource.Filename);
					break;
				case WindowInfo.CancelEdit:
					// EndEdit commits the editor's value through CellValuePushed rather than
					// discarding it.
					if (m_dgvTranslation.IsCurrentCellInEditMode)
						m_dgvTranslation.EndEdit();
					break;
				case WindowInfo.DataChanged:
				case WindowInfo.None:
				case WindowInfo.GlobalSettingsChanged:
					RefreshRows();
					break;
				case WindowInfo.CellChanged:
					// Only frmMain's CellChanged messages are followed. Their data[0] is the row
					// id and data[1] the column name, both handed to SelectCell.
					if (name == "frmMain" && data != null && data.Length >= 2)
						SelectCell(data[0], data[1] as string);
					break;
				case WindowInfo.SearchContent: // a match double-clicked in the translation memory context window
				case WindowInfo.ShowWindow: // a text double-clicked in the revision context window
					DataGridViewCell current = m_dgvTranslation.CurrentCell;
					if (m_translationcache == null || current == null || m_translationtargetcolumn == null || m_translationtargetcolumn.ReadOnly)
						break;
					// The open edit is cancelled first. Otherwise the editor's older text would be
					// pushed over the new value when the edit ended.
					if (m_dgvTranslation.IsCurrentCellInEditMode)
						m_dgvTranslation.CancelEdit();
					// SetValue returns false when the value is already there, so the row is only
					// repainted after a real change.
					if (SetValue(m_translationcache.Rows[current.RowIndex], m_translationtargetcolumn.Name, data[0]))
						m_dgvTranslation.InvalidateRow(current.RowIndex);
					break;
			}
		}

		#endregion

		#region binding

		/// <summary>
		/// Builds the columns and the row cache for the session's data source.
		/// </summary>
		private void Bind()
		{
			Unbind();
			DataSourceBase ds = Session_.DataSource;
			if (ds == null)
				return;

			DataTable table = ds.GetTranslations();
			// The cache is built over the translations table, keyed by its "id" column.
			m_translationcache = new DataRowCache<int>(table, "id");

			DataTable defs = ds.GetTranslationColumns();
			m_dgvTranslation.SuspendLayout();
			foreach (DataRow def in defs.Rows)
			{
				string name = def["columnname"] as string;
				// Definitions with no name, a name already added, or a name the table lacks are
				// skipped. Every grid column thus matches one table column by name, which
				// HandleCellValueNeeded and SetValue rely on.
				if (string.IsNullOrEmpty(name) || m_dgvTranslation.Columns.Contains(name) || !table.Columns.Contains(name))
					continue;
				string header = def["displayname"] as string ?? name;
				// Only a real boolean true counts. DBNull or any other value makes the column
				// editable and hidden: for example, a visible field holding DBNull hides the
				// column.
				bool readOnly = def["readonly"] is bool && (bool)def["readonly"];
				bool visible = def["visible"] is bool && (bool)def["visible"];
				// The isinternal field is optional in the definitions table; when it is true, the
				// column is hidden even if marked visible.
				if (def.Table.Columns.Contains("isinternal") && def["isinternal"] is bool && (bool)def["isinternal"])
					visible = false;

				DataGridViewColumn column;
				// Names starting "txt|" get the editor's own text column, bool columns get check
				// boxes, and everything else gets a plain text box.
				if (name.StartsWith("txt|"))
					column = new TETextBoxColumn(name, header, readOnly, true);
				else if (table.Columns[name].DataType == typeof(bool))
					column = new DataGridViewCheckBoxColumn();
				else
					column = new DataGridViewTextBoxColumn();
				column.Name = name;
				column.ValueType = table.Columns[name].DataType;
				column.HeaderText = header;
				column.ReadOnly = readOnly;
				column.Visible = visible;
				// With programmatic sorting the grid never reorders rows itself; header clicks
				// reach HandleColumnHeaderMouseClick, which sorts the cache.
				column.SortMode = DataGridViewColumnSortMode.Programmatic;
				m_dgvTranslation.Columns.Add(column);
			}
			// the cells read the id and the content type of their row
			foreach (string name in new string[] { "id", "contenttype" })
			{
				// Hidden, read-only id and contenttype columns are added after the defined ones,
				// but only when the definitions did not already include them.
				if (!m_dgvTranslation.Columns.Contains(name) && table.Columns.Contains(name))
				{
					DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn() { Name = name, HeaderText = name, Visible = false, ReadOnly = true, ValueType = table.Columns[name].DataType };
					m_dgvTranslation.Columns.Add(column);
				}
			}

			// The source and target columns must be known before SetExpandedLayout, which reads
			// them.
			SetSourceAndTargetColumns();
			SetExpandedLayout();
			m_dgvTranslation.RowCount = m_translationcache.Length;
			m_dgvTranslation.ResumeLayout();
			m_dgvTranslation.Visible = true;
			m_dgvTranslation.Focus();
			LanguageTexts.DefaultTexts.LocalizeControls(m_dgvTranslation, "WindowTranslation");

			UpdateRowHeights();
			// The setting is stored in m_autoComplete as it is tested. A missing setting falls
			// back to "False", so completion stays off.
			if (m_autoComplete = Convert.ToBoolean(Session_.UserSettings.AutoCompletionEnabled ?? bool.FalseString))
				bindCompletion();
			if (Session_.Terminologies != null)
				bindTerminology();

			// Setting the current cell raises CurrentCellChanged, whose SwitchIMEForColumn notice
			// lets the expanded pane take this first target cell.
			if (m_dgvTranslation.RowCount > 0 && m_translationtargetcolumn != null)
				m_dgvTranslation.CurrentCell = m_dgvTranslation[m_translationtargetcolumn.Index, 0];
			Notify(WindowInfo.SetRowCount);
		}

		/// <summary>
		/// Text edited in the expanded cell goes into the target of the current row.
		/// </summary>
		private void HandleExpandedCellTargetValidated(object sender, EventArgs e)
		{
			DataGridViewCell current = m_dgvTranslation.CurrentCell;
			// Nothing is written when either the expanded cell or the target column is read-only.
			// A null from GetData also leaves the row untouched.
			if (m_translationcache == null || current == null || m_translationtargetcolumn == null || cell.ReadOnly || m_translationtargetcolumn.ReadOnly)
				return;
			string value = cell.TargetBox.GetData();
			if (value != null && SetValue(m_translationcache.Rows[current.RowIndex], m_translationtargetcolumn.Name, value))
				m_dgvTranslation.InvalidateRow(current.RowIndex);
		}

		/// <summary>
		/// The expanded cell shows the source columns as tabs and the target column below.
		/// </summary>
		private void SetExpandedLayout()
		{
			// Without a target column there is nothing to lay out, and the expanded cell keeps its
			// previous layout.
			if (m_translationtargetcolumn == null)
				return;
			ExpandedLayout layout = new ExpandedLayout();
			foreach (DataGridViewColumn column in m_translationsourcecolumns)
			{
				Cul culture = Helpers.GetCultureFromTranslationColumn(column);
				layout.SourceTabs[column.Name] = column.HeaderText;
				// A source column whose culture cannot be found is laid out left to right.
				layout.SourceRTL[column.Name] = culture != null && culture.UsesRTLScript;
				if (column.DefaultCellStyle.Font != null)
					layout.SourceFonts[column.HeaderText] = column.DefaultCellStyle.Font;
			}
			layout.SourceTabsReadOnly = true;
			layout.TargetFont = m_translationtargetcolumn.DefaultCellStyle.Font;
			layout.TargetTitle = m_translationtargetcolumn.HeaderText;
			layout.TargetName = m_translationtargetcolumn.Name;
			layout.TargetRTL = Session_.DataSource.EffTgtCul.UsesRTLScript;
			layout.SelectionBackgroundColor = SystemColors.Highlight;
			layout.TargetSpellCheck = m_dgvTranslation.SpellCheck;
			cell.CreateFromLayout(layout);
		}

		private void Unbind()
		{
			// Unbind only runs while bound, so calling it twice, as Bind does before the first
			// binding, is harmless.
			if (m_translationcache == null)
				return;
			// An open edit is cancelled, not ended, so its value is not pushed into a cache that
			// is about to be disposed.
			if (m_dgvTranslation.IsCurrentCellInEditMode)
				m_dgvTranslation.CancelEdit();
			SaveSpellCheck();
			releaseCompletion();
			releaseTerminology();
			m_dgvTranslation.Visible = false; // Mono's grid keeps its first column index: a paint would index cleared columns
			m_dgvTranslation.CurrentCell = null; // the rows removed would move it row by row, each handed to the Expand Cell
			// Row count drops to zero before the columns are cleared, so no row is left referring
			// to removed columns.
			m_dgvTranslation.RowCount = 0;
			m_dgvTranslation.Columns.Clear();
			m_translationcache.Dispose();
			m_translationcache = null;
			m_translationsourcecolumns = null;
			m_translationtargetcolumn = null;
			m_filtersrun = FilterBits.None;
		}

		/// <summary>
		/// Shows the rows again after the data or the filters changed.
		/// </summary>
		private void RefreshRows()
		{
			if (m_translationcache == null)
				return;
			// Changed data can move rows into or out of the active filters, so the cache length,
			// and with it RowCount, may differ after reapplying them.
			m_translationcache.ReapplyFilters();
			if (m_dgvTranslation.RowCount != m_translationcache.Length)
				m_dgvTranslation.RowCount = m_translationcache.Length;
			m_dgvTranslation.Invalidate();
			Notify(WindowInfo.SetRowCount);
		}

		private void SelectCell(object id, string column)
		{
			if (m_translationcache == null || id == null)
				return;
			// GetRowIndex gives the position among the rows shown. A negative index (the id is
			// unknown or filtered out) leaves the selection unchanged.
			int index = m_translationcache.GetRowIndex(id);
			if (index < 0 || index >= m_dgvTranslation.RowCount)
				return;
			// An unknown or null column name falls back to the target column. A hidden column is
			// never selected, since the grid refuses a current cell in an invisible column.
			DataGridViewColumn col = column != null && m_dgvTranslation.Columns.Contains(column) ? m_dgvTranslation.Columns[column] : m_translationtargetcolumn;
			if (col != null && col.Visible)
				m_dgvTranslation.CurrentCell = m_dgvTranslation[col.Index, index];
		}

		private void HandleCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			// Requests for rows outside the cache are left with no value.
			if (m_translationcache == null || e.RowIndex < 0 || e.RowIndex >= m_translationcache.Length)
				return;
			DataRow row = m_translationcache.Rows[e.RowIndex];
			string name = m_dgvTranslation.Columns[e.ColumnIndex].Name;
			if (row.Table.Columns.Contains(name))
				e.Value = row[name] is DBNull ? null : row[name];
		}

		private void HandleCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
		{
			if (m_translationcache == null || e.RowIndex < 0 || e.RowIndex >= m_translationcache.Length)
				return;
			DataRow row = m_translationcache.Rows[e.RowIndex];
			string name = m_dgvTranslation.Columns[e.ColumnIndex].Name;
			SetValue(row, name, e.Value);
		}

		/// <summary>
		/// A null value becomes "" for string columns and DBNull for all others. An equal value
		/// returns false with no write and no notices. For example, pasting a target's own text
		/// again neither notifies nor triggers a repaint.
		/// </summary>
		private bool SetValue(DataRow row, string column, object value)
		{
			if (!row.Table.Columns.Contains(column))
				return false;
			if (value == null)
				value = row.Table.Columns[column].DataType == typeof(string) ? (object)"" : DBNull.Value;
			if (object.Equals(row[column], value))
				return false;
			row[column] = value;
			Notify(WindowInfo.UpdateMenu);
			Notify(WindowInfo.UpdateRedoUndoTextBoxes);
			return true;
		}

		private void HandleCurrentCellChanged(object sender, EventArgs e)
		{
			DataGridViewCell current = m_dgvTranslation.CurrentCell;
			// A null current cell, as Unbind sets, is ignored.
			if (current == null)
				return;
			m_curcellpos = current;
			// WindowExpanded reads data[1] as the cell and moves the expand control to it. Sending
			// the whole cell lets it find the owning window through the grid's parent.
			Notify(WindowInfo.SwitchIMEForColumn, m_dgvTranslation.CurrentCellAddress, current, false);
		}

		private void HandleColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (m_translationcache == null || e.Button != MouseButtons.Left)
				return;
			DataGridViewColumn column = m_dgvTranslation.Columns[e.ColumnIndex];
			DataTable table = m_translationcache.Table;
			if (!table.Columns.Contains(column.Name))
				return;
			if (m_dgvTranslation.IsCurrentCellInEditMode)
				m_dgvTranslation.EndEdit();
			// Clicking the same ascending column again turns it descending; every other click
			// sorts ascending. For example, column 3 clicked three times goes ascending,
			// descending, ascending.
			SortOrder order = (m_currentsortedcolumnindex == e.ColumnIndex && m_currentsortdirection == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
			// The cache sorts by the table column's ordinal, not the grid column index, and is
			// told whether the column is a text column.
			m_translationcache.Sort(table.Columns[column.Name].Ordinal, order, column is TETextBoxColumn);
			foreach (DataGridViewColumn c in m_dgvTranslation.Columns)
				c.HeaderCell.SortGlyphDirection = SortOrder.None;
			column.HeaderCell.SortGlyphDirection = order;
			m_currentsortedcolumnindex = e.ColumnIndex;
			m_currentsortdirection = order;
			m_dgvTranslation.Invalidate();
		}

		#endregion

		#region editing commands

		public override void Undo(params object[] args)
		{
			// Undo tries three places in order: first the expanded cell's box when it has focus,
			// then the grid's open editor, and only then the data source history. Redo uses the
			// same order.
			if (cell.TargetBox.ContainsFocus)
			{
				cell.TargetBox.Undo(); // in the Expand Cell: its text
				return;
			}
			if (m_dgvTranslation.IsCurrentCellInEditMode && m_dgvTranslation.EditingControl is TETextBox)
			{
				((TETextBox)m_dgvTranslation.EditingControl).Undo(); // while editing: the editor's text
				return;
			}
			if (!CanUndo)
				return;
			// The history hands back the node it reverted; ShowHistoryNode repaints the grid and
			// moves to the changed cell.
			HistoryNode node = Session_.DataSource.History.Undo();
			ShowHistoryNode(node);
		}

		public override void Redo(params object[] args)
		{
			if (cell.TargetBox.ContainsFocus)
			{
				cell.TargetBox.Redo(); // in the Expand Cell: its text
				return;
			}
			if (m_dgvTranslation.IsCurrentCellInEditMode && m_dgvTranslation.EditingControl is TETextBox)
			{
				((TETextBox)m_dgvTranslation.EditingControl).Redo(); // while editing: the editor's text
				return;
			}
			if (!CanRedo)
				return;
			HistoryNode node = Session_.DataSource.History.Redo();
			ShowHistoryNode(node);
		}

		private void ShowHistoryNode(HistoryNode node)
		{
			m_dgvTranslation.Invalidate();
			// SelectCell does nothing when the changed row is filtered out, so the selection stays
			// where it was.
			if (node.Row != null)
				SelectCell(node.Row["id"], node.Column);
			Notify(WindowInfo.UpdateMenu);
			Notify(WindowInfo.UpdateRedoUndoTextBoxes);
		}

		public override void Copy(params object[] args)
		{
			if (m_dgvTranslation.IsCurrentCellInEditMode && m_dgvTranslation.EditingControl != null)
			{
				Helpers.CopyFromControl(m_dgvTranslation.EditingControl);
				return;
			}
			if (m_dgvTranslation.SelectedCells.Count == 0)
				return;
			// GetClipboardContent returns null when nothing can be copied, so an empty DataObject
			// takes its place before the XML Spreadsheet format is added.
			DataObject data = m_dgvTranslation.GetClipboardContent() ?? new DataObject();
			data.SetData("XML Spreadsheet", GetXMLSpreadsheet(m_dgvTranslation.SelectedCells));
			// The data is placed at once with copy set to true, so it stays on the clipboard after
			// the program exits. It is placed again once the background worker has added the RTF
			// table.
			Clipboard.SetDataObject(data, true);
			// the rows as an RTF table follow when they are built
			System.ComponentModel.BackgroundWorker bw = new Telvinia.Rtf.TranslationsRtfDoc(m_dgvTranslation).createBWToDataobject(data);
			bw.RunWorkerCompleted += (o, e) => Clipboard.SetDataObject(data, true);
			bw.RunWorkerAsync();
		}

		public override void Cut(params object[] args)
		{
			if (m_dgvTranslation.IsCurrentCellInEditMode && m_dgvTranslation.EditingControl != null)
			{
				Helpers.CutFromControl(m_dgvTranslation.EditingControl);
				return;
			}
			// Cut is Copy followed by Delete. Delete clears only writable text columns, so other
			// selected cells are copied but keep their values.
			Copy();
			Delete();
		}

		public override void Paste(params object[] args)
		{
			if (m_dgvTranslation.IsCurrentCellInEditMode && m_dgvTranslation.EditingControl != null)
			{
				Helpers.PasteToControl(m_dgvTranslation.EditingControl);
				return;
			}
			DataGridViewCell current = m_dgvTranslation.CurrentCell;
			if (current == null || current.ReadOnly || current.OwningColumn.ReadOnly || !Clipboard.ContainsText())
				return;
			// Line breaks are normalised by turning every CRLF into LF and then every LF into
			// CRLF, so "a\nb\r\nc" becomes "a\r\nb\r\nc". One trailing break is removed, so
			// "x\r\n" pastes as "x".
			string text = Clipboard.GetText().Replace("\r\n", "\n").Replace("\n", "\r\n");
			if (text.EndsWith("\r\n"))
				text = text.Substring(0, text.Length - 2);
			if (SetValue(m_translationcache.Rows[current.RowIndex], current.OwningColumn.Name, text))
				m_dgvTranslation.InvalidateCell(current);
		}

		public override void Delete(params object[] args)
		{
			if (m_dgvTranslation.IsCurrentCellInEditMode && m_dgvTranslation.EditingControl != null)
			{
				Helpers.ClearControl(m_dgvTranslation.EditingControl);
				return;
			}
			foreach (DataGridViewCell selected in m_dgvTranslation.SelectedCells)
			{
				// Read-only cells, read-only columns and non-text columns are skipped. Each
				// remaining cell is set to "", and only cells that actually change are repainted.
				if (selected.ReadOnly || selected.OwningColumn.ReadOnly || !(selected.OwningColumn is TETextBoxColumn))
					continue;
				if (SetValue(m_translationcache.Rows[selected.RowIndex], selected.OwningColumn.Name, ""))
					m_dgvTranslation.InvalidateCell(selected);
			}
		}

		public override void InitSearch(Form dialog)
		{
			// Dialogs other than frmSearch are ignored.
			frmSearch search = dialog as frmSearch;
			if (search == null)
				return;
			search.Grid = m_dgvTranslation;
		}

		public void updateSearchDialog(frmSearch dialog)
		{
			dialog.Grid = m_dgvTranslation;
		}

		/// <summary>
		/// Filters the rows whose text in the current column contains the current cell's text.
		/// </summary>
		public override void Filter(params object[] args)
		{
			DataGridViewCell current = m_dgvTranslation.CurrentCell;
			if (m_translationcache == null || current == null)
				return;
			if (m_dgvTranslation.IsCurrentCellInEditMode)
				m_dgvTranslation.EndEdit();
			string column = current.OwningColumn.Name;
			// Convert.ToString turns DBNull into "", so an empty cell filters on the empty text.
			string text = Convert.ToString(m_translationcache.Rows[current.RowIndex][column]);
			if (current.OwningColumn is TETextBoxColumn) // the filter compares the texts without their markup
				text = StringOps.SubstituteXMLText(text, true, true, TEContentType.ParseContentType(m_translationcache.Rows[current.RowIndex]["contenttype"]));
			// The filter is added to those already active, so repeated use narrows the rows
			// further.
			m_translationcache.AddFilter(new FilterColumn(column, new FilterExpression(column, text, "LIKE", typeof(string)), current.OwningColumn is TETextBoxColumn));
			AfterFilter();
		}

		public override void RemoveFilter(params object[] args)
		{
			if (m_translationcache == null)
				return;
			if (m_dgvTranslation.IsCurrentCellInEditMode)
				m_dgvTranslation.EndEdit();
			// Clearing the filters also clears the record of filters run, so
			// RequiredQAFiltersExecuted is false again until the bulk filters run once more.
			m_translationcache.ClearFilters();
			m_filtersrun = FilterBits.None;
			AfterFilter();
		}

		private void AfterFilter()
		{
			// The row count follows the filtered cache. The current-cell handler is then called
			// directly, because the grid need not raise the event when only the row under the cell
			// changed.
			m_dgvTranslation.RowCount = m_translationcache.Length;
			m_dgvTranslation.Invalidate();
			HandleCurrentCellChanged(m_dgvTranslation, EventArgs.Empty); // the current cell may stand on another row now
			Notify(WindowInfo.SetTextFilterState, m_translationcache.FilterCount > 0);
		}

		/// <summary>
		/// True when the filters the central QA needs have all been run.
		/// </summary>
		public bool RequiredQAFiltersExecuted()
		{
			// Every required bit must be set. If the required mask has two bits and only one
			// filter has run, the AND keeps just that bit, differs from the mask, and the result
			// is false.
			return ((int)m_filtersrun & REQUIRED_FILTERS) == REQUIRED_FILTERS;
		}

		#endregion

		#region bulk operations and menu callbacks

		private void HandleClickBulkFilter(object sender, EventArgs e)
		{
			ToolStripItem item = sender as ToolStripItem;
			IBulkDelegate filter;
			// An item with an unknown name or no delegate is ignored.
			if (item == null || m_translationcache == null || !filterDict.TryGetValue(item.Name, out filter) || filter == null)
				return;
			if (m_dgvTranslation.IsCurrentCellInEditMode)
				m_dgvTranslation.EndEdit();
			// The open edit is committed before the filter starts, so the filter sees the edited
			// value. Only IBulkFilterDelegate filters add their bit to m_filtersrun.
			filter.Start();
			if (filter is IBulkFilterDelegate)
				m_filtersrun |= ((IBulkFilterDelegate)filter).bit;
			AfterFilter();
		}

		private void HandleClickBulkOP(object sender, EventArgs e)
		{
			ToolStripItem item = sender as ToolStripItem;
			IBulkDelegate op;
			if (item == null || m_translationcache == null || !blockDict.TryGetValue(item.Name, out op) || op == null)
				return;
			if (m_dgvTranslation.IsCurrentCellInEditMode)
				m_dgvTranslation.EndEdit();
			// One bulk operation can change many rows, so the whole grid is repainted and the menu
			// states refreshed.
			op.Start();
			m_dgvTranslation.Invalidate();
			Notify(WindowInfo.UpdateMenu);
		}

		private void HandleClickEditChangeFonts(object sender, EventArgs e)
		{
			DataSourceBase ds = Session_.DataSource;
			if (ds == null || !ds.CanChangeFonts || ds.CulCol.Tgt == null)
				return;
			using (FontDialog dlg = new FontDialog())
			{
				// The dialog opens on the font built from the data source's ini object and target
				// culture. Cancelling returns with no change and no refresh.
				dlg.Font = Helpers.BuildIniFont(ds.IniObject, ds.EffTgtCul);
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				Dictionary<CultureEntry, string> fonts = new Dictionary<CultureEntry, string>();
				// Only the target culture's entry is passed; the backup choices come from the user
				// settings.
				fonts.Add(ds.CulCol.Tgt, dlg.Font.Name);
				ds.ChangeFonts(fonts, Session_.UserSettings.BackupFiles, Session_.UserSettings.BackupFilesFormat);
			}
			RefreshRows();
		}

		/// <summary>
		/// Sets, clears or toggles one custom flag of the current row.
		/// </summary>
		private void setFlagBit(int bit, BitOp op)
		{
			if (m_translationcache == null || m_dgvTranslation.CurrentCell == null)
				return;
			DataRow row = m_translationcache.Rows[m_dgvTranslation.CurrentCell.RowIndex];
			string column = m_dgvTranslation.CurrentCell.OwningColumn.Name;
			if (!row.Table.Columns.Contains(column))
				return;
			// DBNull counts as 0. For bit 3 the mask is 8: flags 5 become 13 with Set and stay 5
			// with Clear. Any op other than Set and Clear toggles, so 5 becomes 13 and 13 becomes
			// 5.
			long flags = row[column] is DBNull ? 0 : Convert.ToInt64(row[column]);
			long mask = 1L << bit;
			switch (op)
			{
				case BitOp.Set: flags |= mask; break;
				case BitOp.Clear: flags &= ~mask; break;
				default: flags ^= mask; break;
			}
			// The result is converted back to the column's own type before SetValue writes it.
			SetValue(row, column, Convert.ChangeType(flags, row.Table.Columns[column].DataType));
		}

		/// <summary>
		/// Number of source characters an auto translation would send: of the selected rows (of all rows
		/// shown when none is selected), less the rows with a target unless existing texts are replaced.
		/// </summary>
		public long updateAutoTranslationTotalCharacters(bool replaceExisting)
		{
			if (m_translationcache == null || m_translationsourcecolumns == null || m_translationsourcecolumns.Length == 0)
				return 0;
			// Only the first source column is counted. Selected cells are gathered by row, so
			// several cells in one row count that row once.
			string column = m_translationsourcecolumns[0].Name;
			HashSet<int> rows = new HashSet<int>();
			foreach (DataGridViewCell c in m_dgvTranslation.SelectedCells)
				rows.Add(c.RowIndex);
			if (rows.Count == 0)
			{
				for (int i = 0; i < m_translationcache.Length; i++)
					rows.Add(i);
			}
			long total = 0;
			foreach (int i in rows)
				if (replaceExisting || Convert.ToString(m_translationcache.Rows[i][m_translationtargetcolumn.Name]).Trim() == "")
					total += Convert.ToString(m_translationcache.Rows[i][column]).Length;
			return total;
		}

		private void updateHittest()
		{
			// The cursor position is turned into grid client coordinates, and the hit test there
			// is stored for the context menu handlers to read.
			contextmenuHitTestCoordinates = m_dgvTranslation.PointToClient(Cursor.Position);
			contextmenuHitTestInfo = m_dgvTranslation.HitTest(contextmenuHitTestCoordinates.X, contextmenuHitTestCoordinates.Y);
		}

		private void updateMaxtoStatusbar(object o)
		{
			// The argument is ignored; the status bar gets the same edit context notice as in
			// onEditContextChanged.
			Notify(WindowInfo.StatusbarEditContextChange, _editContext);
		}

		private void onEditContextChanged()
		{
			Notify(WindowInfo.StatusbarEditContextChange, _editContext);
			Notify(WindowInfo.UpdateMenu); // undo and redo act on the editor's text while it is open
		}

		#endregion
	}
}
