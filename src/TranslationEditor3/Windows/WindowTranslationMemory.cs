/*
 * Document pane with the entries of the session's translation memory for the project's source
 * and target language: a read-only grid that can be searched, the conversion of the
 * project's temporary entries into authorized ones, and the translation memory of the project
 * created, added or removed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.DbFactory;
using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.TE.Components.Search;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace TranslationEditor3.Windows
{
	/// <summary>
	/// Keeps its grid read-only and rebinds it from the session in LoadEntries whenever the memory
	/// or the data source changes. The menu items are owned here but are only placed into the Tools
	/// menu by GetMenu.
	/// </summary>
	public class WindowTranslationMemory : Window
	{
		private DataGridView m_dgvTranslationMemory;
		private ToolStripMenuItem mnuTranslationMemory;
		private ToolStripMenuItem mnuTranslationMemoryConvertTemporary;
		private ToolStripMenuItem mnuTranslationMemoryCreate, mnuTranslationMemoryAdd, mnuTranslationMemoryRemove;
		/// <summary>
		/// Set by ActivateWindow notifications in Update; true only when the notification names
		/// this window.
		/// </summary>
		private bool m_activated;

		public WindowTranslationMemory(SessionData session)
			: base(session, "WindowTranslationMemory")
		{
			DockAreas = DockAreas.Document | DockAreas.Float;
			Icon = Resources.Properties.Resources.IconWindowTerminology;

			m_dgvTranslationMemory = new DataGridView();
			m_dgvTranslationMemory.Name = "dgvTranslationMemory";
			m_dgvTranslationMemory.Dock = DockStyle.Fill;
			// The grid only displays entries. Changes go through the session's translation memory,
			// after which LoadEntries rebinds the grid.
			m_dgvTranslationMemory.ReadOnly = true;
			m_dgvTranslationMemory.AllowUserToAddRows = false;
			m_dgvTranslationMemory.AllowUserToDeleteRows = false;
			m_dgvTranslationMemory.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			m_dgvTranslationMemory.DataError += Helpers.HandleDataError;
			Controls.Add(m_dgvTranslationMemory);

			mnuTranslationMemory = new ToolStripMenuItem() { Name = "mnuTranslationMemory" };
			mnuTranslationMemoryConvertTemporary = new ToolStripMenuItem() { Name = "mnuTranslationMemoryConvertTemporary" };
			mnuTranslationMemoryConvertTemporary.Click += HandleClickTranslationMemoryConvertTemporary;
			mnuTranslationMemoryCreate = new ToolStripMenuItem() { Name = "mnuTranslationMemoryCreate" };
			mnuTranslationMemoryCreate.Click += HandleClickTranslationMemoryCreate;
			mnuTranslationMemoryAdd = new ToolStripMenuItem() { Name = "mnuTranslationMemoryAdd" };
			mnuTranslationMemoryAdd.Click += HandleClickTranslationMemoryAdd;
			mnuTranslationMemoryRemove = new ToolStripMenuItem() { Name = "mnuTranslationMemoryRemove" };
			mnuTranslationMemoryRemove.Click += HandleClickTranslationMemoryRemove;

			// Runs last because it sets the texts of the menu items created above.
			UpdateLanguage();
		}

		public override bool CanActivate
		{
			get { return true; }
		}

		public override ContextTypes ContextTypes
		{
			// Copy and search are offered only while entries are bound; LoadEntries and
			// DataSourceClosed set DataSource to null.
			get { return m_dgvTranslationMemory.DataSource == null ? ContextTypes.None : ContextTypes.Copy | ContextTypes.Search; }
		}

		/// <summary>
		/// True while this pane is the active one of the main window.
		/// </summary>
		public bool IsActivated
		{
			get { return m_activated; }
		}

		protected override void UpdateLanguage()
		{
			Text = TabText = LanguageTexts.DefaultTexts.GetText("WindowTranslationMemory.Title");
			mnuTranslationMemory.Text = LanguageTexts.DefaultTexts.GetText("WindowTranslationMemory.mnuTranslationMemory");
			mnuTranslationMemoryConvertTemporary.Text = LanguageTexts.DefaultTexts.GetText("WindowTranslationMemory.mnuTranslationMemoryConvertTemporary");
			mnuTranslationMemoryCreate.Text = LanguageTexts.DefaultTexts.GetText("WindowTranslationMemory.mnuTranslationMemoryCreate");
			mnuTranslationMemoryAdd.Text = LanguageTexts.DefaultTexts.GetText("WindowTranslationMemory.mnuTranslationMemoryAdd");
			mnuTranslationMemoryRemove.Text = LanguageTexts.DefaultTexts.GetText("WindowTranslationMemory.mnuTranslationMemoryRemove");
		}

		public override Dictionary<ToolStripItem, List<MenuItemEntry>> GetMenu()
		{
			Dictionary<ToolStripItem, List<MenuItemEntry>> menus = new Dictionary<ToolStripItem, List<MenuItemEntry>>();
			ToolStripMenuItem tools = new ToolStripMenuItem() { Name = "mnuTools" };
			mnuTranslationMemory.DropDownItems.AddRange(new ToolStripItem[] { mnuTranslationMemoryCreate, mnuTranslationMemoryAdd, mnuTranslationMemoryRemove, mnuTranslationMemoryConvertTemporary });
			// The translation memory menu is returned under a new item named mnuTools, with its
			// four entries attached as its drop-down.
			menus.Add(tools, new List<MenuItemEntry>(new MenuItemEntry[] { new MenuItemEntry(-1, mnuTranslationMemory, new MenuEntry(false, true, true, true, true)) }));
			return menus;
		}

		public override void UpdateMenuStates(bool enabled)
		{
			// Example: a database project with create rights and no memory enables the menu,
			// Create and Add, and disables Remove and Convert. Once a memory is attached, Create
			// and Add turn off and Remove turns on. A non-database project can never create, add
			// or remove one.
			bool hasTM = Session_.DataSource != null && Session_.TranslationMemory != null;
			bool canAdd = Session_.DataSource is IDbDataSource && Session_.TaskRights.CanCreateOrAddTranslationMemory;
			mnuTranslationMemory.Enabled = (hasTM && Session_.TaskRights.CanReadTranslationMemory) || canAdd;
			mnuTranslationMemoryCreate.Enabled = mnuTranslationMemoryAdd.Enabled = canAdd && !hasTM;
			mnuTranslationMemoryRemove.Enabled = canAdd && hasTM;
			mnuTranslationMemoryConvertTemporary.Enabled = hasTM && Session_.TaskRights.CanWriteTranslationMemory;
		}

		public override void Copy(params object[] args)
		{
			// Copies only when something is selected, so an empty selection leaves the clipboard
			// as it was. The true argument keeps the data on the clipboard after the application
			// exits.
			if (m_dgvTranslationMemory.GetCellCount(DataGridViewElementStates.Selected) > 0)
				Clipboard.SetDataObject(m_dgvTranslationMemory.GetClipboardContent(), true);
		}

		public override void InitSearch(Form dialog)
		{
			updateSearchDialog(dialog as frmSearch);
		}

		public void updateSearchDialog(frmSearch dialog)
		{
			if (dialog != null)
				dialog.Grid = m_dgvTranslationMemory;
		}

		/// <summary>
		/// Finds the next entry in the dialog's columns with its engine, below the current cell.
		/// </summary>
		public void HandleSearchRequest(object sender, SearchEventArgs args)
		{
			// Only Find requests with text on a non-empty grid are handled; other actions are
			// ignored on this read-only grid.
			if (args.Action != SearchAction.Find || m_dgvTranslationMemory.RowCount == 0 || string.IsNullOrEmpty(args.SearchText))
				return;
			GridTraverser trav = new GridTraverser(m_dgvTranslationMemory, args);
			if (trav.Cell == m_dgvTranslationMemory.CurrentCell) // no editor keeps the last find's place in the cell: on below it
				trav.TravToNextCell();
			args.Engine.FindNextAndSelect(trav, args);
			// Releases the traverser's grid events, so each request starts from a new traverser.
			trav.DetachEvents();
		}

		/// <summary>
		/// Makes the project's temporary translation memory entries authorized ones.
		/// </summary>
		public void HandleClickTranslationMemoryConvertTemporary(object sender, EventArgs e)
		{
			if (Session_.TranslationMemory == null || Session_.DataSource == null)
				return;
			try
			{
				Session_.TranslationMemory.ConvertTemporaryEntries(Session_.DataSource.Filename);
			}
			catch (Exception ex)
			{
				Telvinia.Diagnostics.ErrorManager.Write("Converting temporary entries failed", ex);
				TEMessageBox.ShowError("error.GenericError", ex.Message);
			}
			// Entries are reloaded even when the conversion failed, so the grid shows the memory's
			// current state either way.
			LoadEntries();
		}

		public void HandleClickTranslationMemoryCreate(object sender, EventArgs e)
		{
			AddTranslationMemory(true);
		}

		public void HandleClickTranslationMemoryAdd(object sender, EventArgs e)
		{
			AddTranslationMemory(false);
		}

		/// <summary>
		/// Adds a translation memory to the project: on a database project, which keeps the connection, a database
		/// of the master server; with create a new one in the project's source language.
		/// </summary>
		private void AddTranslationMemory(bool create)
		{
			ITranslationMemory tm;
			try
			{
				// Only database projects are handled; any other data source returns without a
				// dialog, and a cancelled dialog returns with nothing changed.
				if (Session_.DataSource is IDbDataSource)
				{
					Form dlg = create ? (Form)new frmCreateDatabase(Session_, TelviniaDBType.TranslationMemory) : new frmOpenDatabase(Session_, frmOpenDatabase.Mode.Open, TelviniaDBType.TranslationMemory);
					if (dlg.ShowDialog(this) != DialogResult.OK)
						return;
					// The database name comes from whichever dialog was shown, which is why the
					// cast follows create.
					tm = new PostgresDBTranslationMemory(Session_.TEMaster, create ? ((frmCreateDatabase)dlg).DatabaseName : ((frmOpenDatabase)dlg).DatabaseName);
				}
				else
					return;
				// A new memory is prepared for the project's source culture before it is opened.
				if (create)
					tm.PrepareTranslationMemory(Session_.DataSource.EffSrcCul);
				tm.Open();
				Session_.DataSource.AddTranslationMemoryConnection(tm);
			}
			catch (Exception ex)
			{
				Telvinia.Diagnostics.ErrorManager.Write("Adding the translation memory failed", ex);
				TEMessageBox.ShowError("error.GenericError", ex.Message);
				return;
			}
			// The session switches to the memory only after opening and connecting succeeded; on
			// failure the error is shown and the session keeps its previous memory.
			Session_.TranslationMemory = tm;
			LoadEntries();
			UpdateMenuStates(true);
			Notify(WindowInfo.AfterOpenTranslationMemory);
		}

		/// <summary>
		/// Removes the translation memory from the project; the memory itself stays.
		/// </summary>
		public void HandleClickTranslationMemoryRemove(object sender, EventArgs e)
		{
			if (Session_.TranslationMemory == null || Session_.DataSource == null)
				return;
			try
			{
				// Only the project's connection is removed. If that throws, the session keeps the
				// memory and the menus stay as they were.
				Session_.DataSource.RemoveTranslationMemoryConnection(Session_.TranslationMemory);
			}
			catch (Exception ex)
			{
				Telvinia.Diagnostics.ErrorManager.Write("Removing the translation memory failed", ex);
				TEMessageBox.ShowError("error.GenericError", ex.Message);
				return;
			}
			Session_.TranslationMemory = null;
			LoadEntries();
			UpdateMenuStates(true);
			Notify(WindowInfo.AfterCloseTranslationMemory);
		}

		private void LoadEntries()
		{
			// Cleared first, so any early return or read failure leaves an empty grid. A failure
			// is logged but not shown to the user.
			m_dgvTranslationMemory.DataSource = null;
			if (Session_.TranslationMemory == null || Session_.DataSource == null || Session_.DataSource.EffTgtCul == null)
				return;
			try
			{
				// Entries are read for the data source's effective source and target culture pair.
				m_dgvTranslationMemory.DataSource = Session_.TranslationMemory.GetTranslationMemory(Session_.DataSource.EffSrcCul, Session_.DataSource.EffTgtCul);
				if (m_dgvTranslationMemory.RowCount > 0) // as in the translations: on the target text, a column the search offers
					m_dgvTranslationMemory.CurrentCell = m_dgvTranslationMemory[Session_.DataSource.EffTgtCul.ColNameText, 0];
			}
			catch (Exception ex)
			{
				Telvinia.Diagnostics.ErrorManager.Write("Reading the translation memory failed", ex);
			}
		}

		public override void Update(string name, WindowInfo info, params object[] data)
		{
			switch (info)
			{
				case WindowInfo.SessionDatasourceChanged:
				case WindowInfo.AfterOpenTranslationMemory: // a restore of the memory drops its cached entries
					LoadEntries();
					break;
				case WindowInfo.DataSourceClosed:
					m_dgvTranslationMemory.DataSource = null;
					break;
				case WindowInfo.ActivateWindow:
					// Compares the first data item by reference with this window; missing or empty
					// data counts as not activated.
					m_activated = data != null && data.Length > 0 && data[0] == this;
					break;
			}
		}
	}
}
