/*
 * Manages the main window's menu bar and tool strip: enabling items from the session's data
 * source, rights and license, and hiding items by program style. It also inserts extra menus and
 * routes edit, print, filter and search commands to the active docked window. UpdateMenus is the
 * entry point: it resets the general states first, lets the active window override them, and
 * applies the license-based hiding last. It also builds the per-window click handlers, which are
 * kept in m_mnuevtdict so they can be detached on the next switch. The remaining handlers cover
 * help, the spell-check dictionary installer and the translation upload.
 */
#region Using

using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;

using Telvinia;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
using static Telvinia.Globalization.LanguageTexts;
using Telvinia.Event;
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.Data.SpellCheck;
using Telvinia.Spreadsheet;
using Telvinia.TE.DataSource;
using Telvinia.TE.XML;
using Telvinia.TE.Forms;
using Telvinia.TE.Components;
using Telvinia.TE.Components.Search;

using TranslationEditor3.Windows;


using Telvinia.IO.Stream;
using Telvinia.DbFactory;
using Telvinia.Drawing.Text;
using Telvinia.TE.ApplicationSettings;

#endregion

namespace TranslationEditor3
{
	public partial class frmMain : Form, ISubject, IObserver
	{
#region Private Methods

        /// <summary>
        /// Depth-first search by Name that returns the first match, checking the menu itself before
        /// its children. Separators and other non-menu items in a drop-down are skipped, and null
        /// means no item in the subtree has that name.
        /// </summary>
        private ToolStripMenuItem FindMenu(ToolStripMenuItem menu, string menuname)
        {
            if (menu.Name == menuname)
                return menu;
            if (menu.HasDropDownItems)
            {
                // Holds the result of the last child searched; the loop stops as soon as a child
                // subtree reports a match.
                ToolStripMenuItem found = null;
                foreach (ToolStripItem item in menu.DropDownItems)
                {
                    if (item is ToolStripMenuItem)
                    {
                        found = FindMenu(item as ToolStripMenuItem, menuname);
                        if (found != null)
                            break;
                    }
                }
                return found;
            }
            return null;
        }
        /// <summary>
        /// Merges extra menus into the main menu strip. Each key names a menu, and each value lists
        /// the items to put into that menu. A null dictionary does nothing.
        /// </summary>
        private void InsertMenu(Dictionary<ToolStripItem,List<MenuItemEntry>> menus)
        {
            ToolStripMenuItem menuitem = null;
            if (menus == null)
                return;

            foreach (KeyValuePair<ToolStripItem, List<MenuItemEntry>> kvp in menus)
            {
                // The key is looked up by name anywhere in the existing tree, so items can be
                // added to a nested submenu as well as to a top-level menu.
                foreach (ToolStripMenuItem item in MainMenuStrip.Items)
                {
                    menuitem = FindMenu(item, kvp.Key.Name);
                    if (menuitem != null)
                        break;
                }
                if (menuitem == null)
                {
                    if (!MainMenuStrip.Items.ContainsKey(kvp.Key.Name))
                    {
                        // A new top-level menu is placed before the last two strip items. For
                        // example, with 7 items it is inserted at index 5, ahead of the final two.
                        MainMenuStrip.Items.Insert(MainMenuStrip.Items.Count - 2, kvp.Key);
                        menuitem = MainMenuStrip.Items[kvp.Key.Name] as ToolStripMenuItem;
                    }
                }

                foreach (MenuItemEntry mie in kvp.Value)
                {
                    // An index of -1 appends the item to the end of the drop-down; any other value
                    // inserts it at that position.
                    if (mie.index == -1)
                        menuitem.DropDownItems.Add(mie.menuitem);
                    else
                        menuitem.DropDownItems.Insert(mie.index, mie.menuitem);

                    // Registering the entry's MenuEntry means HideMismatchedEntries applies the
                    // same program-style visibility rules to inserted items as to the built-in
                    // ones.
                    m_menuentries[mie.menuitem] = mie.entry;
                }
            }
        }
        /// <summary>
        /// Refreshes all menu state after the active window changes or may be null. The order
        /// matters: each window first clears its own items, then the general states are set, then
        /// click handlers are rewired. After that the active window applies its own states with
        /// true, and license-based hiding runs last so its Visible=false is not undone.
        /// </summary>
        private void UpdateMenus(Window window)
        {
			// The translation window receives a signature of the current session and data source
			// together with the window being activated, unlike the terminology and memory windows,
			// which only get false.
			DSSignature signature = new DSSignature(session_, session_.DataSource);
			m_wndTerminology.UpdateMenuStates(false);
            m_wndTranslation.UpdateMenuStates(signature, window);
			m_wndTranslationMemory.UpdateMenuStates(false);
            UpdateMenuStates(window);
            ConnectMenuEvents(window);

            // Runs after the general state update, so window-specific settings override what
            // UpdateMenuStates and UpdateWindowStates set.
            if (window != null)
                window.UpdateMenuStates(true);

            HideMismatchedEntries ();
        }
        /// <summary>
        /// Derives enabled and visible flags from the session. The session has a master connection,
        /// a data source, rights in TaskRights, and a license check on the data source. Every flag
        /// that reads session_.DataSource members is guarded by hasDataSource first, so &amp;&amp;
        /// short-circuits when no data source is open.
        /// </summary>
        private void UpdateMenuStates(Window window)
        {
            // The menu entry table is built lazily on first use; HideMismatchedEntries depends on
            // it being present.
            if (m_menuentries == null)
                GenerateMenuEntries();

            bool hasMaster = (session_.TEMaster != null);
            bool hasDataSource = (session_.DataSource != null);
            // A data source counts as active only when it is an IDbDataSource; the database-only
            // items below depend on this flag.
            bool hasActiveDataSource = hasDataSource && session_.DataSource is IDbDataSource;
            bool hasActiveWindow = (window != null);
            bool licenseValid = hasDataSource && Helpers.IsDataSourceLicensed(session_.DataSource);

			// enable/disable file menu entries
			mnuFileClose.Enabled = hasDataSource;
            mnuFileSave.Enabled = hasDataSource && session_.DataSource.CanSave && session_.DataSource.HasChanged && licenseValid;
            mnuFileSaveAs.Enabled = hasDataSource && session_.DataSource.CanSave && session_.DataSource.CanSaveAs && licenseValid;
            // The task menu needs an open non-project task whose data source belongs to one of the
            // two application types named here.
            mnuFileTask.Enabled = hasDataSource && session_.TaskRights.TaskType != TEMaster.TaskType.Project &&
                ((session_.DataSource.ApplicationType == ApplicationType.TelviniaTranslatorLix) || (session_.DataSource.ApplicationType == ApplicationType.TelviniaTranslatorReviewer));

			// enable/disable tool strip entries
			tsbtnSave.Enabled = hasDataSource && session_.DataSource.CanSave && session_.DataSource.HasChanged && licenseValid;

			// Upload is disabled unconditionally here, whatever the session state.
			mnuFileUploadTranslations.Enabled = false;
            mnuFileProperties.Enabled = hasDataSource && session_.TaskRights.CanReadTranslation && session_.DataSource.EffTgtCul != null; // a new, empty project has no languages yet
            mnuFileImportExportFiles.Enabled = hasDataSource && ((session_.TaskRights.CanImportFiles && session_.DataSource.CanImport) || (session_.TaskRights.CanReadTranslation && session_.DataSource.CanExport && licenseValid));
            mnuFileStatistics.Enabled = hasDataSource && session_.TaskRights.CanReadTranslation;

            // Translation export and import require a database-backed source, while the
            // spreadsheet variants work with any open data source.
            mnuFileExportTranslation.Enabled = hasActiveDataSource && session_.TaskRights.CanReadTranslation;
            mnuFileExportXLS.Enabled = hasDataSource && session_.TaskRights.CanReadTranslation;

            mnuFileImportTranslation.Enabled = hasActiveDataSource && session_.TaskRights.CanImportTranslation;
            mnuFileImportXLS.Enabled = hasDataSource && session_.TaskRights.CanImportTranslation;

            tsSepFileImportPrint.Enabled = hasDataSource;

			// enable/disable database menu entries
			mnuDatabaseOpen.Enabled = hasMaster;
            mnuDatabaseCreate.Enabled = hasMaster;
            // Delete, revisions, backup, restore and admin act on the open database, whereas open
            // and create only need a master connection.
            mnuDatabaseDelete.Enabled = hasActiveDataSource;
            mnuDatabaseRevisions.Enabled = hasActiveDataSource;
            mnuDatabaseBackup.Enabled = hasActiveDataSource;
            mnuDatabaseRestore.Enabled = hasActiveDataSource;
            mnuDatabaseAdmin.Enabled = hasActiveDataSource;

            // Login and logout are mutually exclusive on whether a master connection exists.
            mnuDatabaseLogin.Enabled = !hasMaster;
            mnuDatabaseLogout.Enabled = hasMaster;

			// enable/disable tool strip entries
			tsbtnOpenDB.Enabled = hasMaster;

			// enable/disable tools menu entries
			mnuToolsUserAdministration.Enabled = hasMaster;

            // enable/disable view menu entries
            mnuViewTextFilter.Enabled = hasDataSource && hasActiveWindow && window.CanFilter;
			mnuViewExpandCell.Enabled = hasDataSource;
			mnuViewMessages.Enabled = hasDataSource;
			mnuViewAutoTranslation.Enabled = hasDataSource;
            mnuViewContextContent.Enabled = hasDataSource && session_.DataSource.SupportsContextInformation;
            // Setting Available to false keeps this item out of the menu even when Enabled is
            // computed as true just above.
            mnuViewContextContent.Available = false;
			mnuViewRevisionContext.Enabled = hasDataSource && hasActiveDataSource;
			mnuViewTerminologyContextWindow.Enabled = hasDataSource && session_.TaskRights.CanReadTerminology && session_.TaskRights.CanReadTranslation;
			mnuViewTranslationMemoryContext.Enabled = hasDataSource && session_.TaskRights.CanReadTranslationMemory && session_.TaskRights.CanReadTranslation;
            mnuViewCompressionInfo.Available = hasActiveDataSource;
            // The cast is reached only when hasActiveDataSource is true, so the source is an
            // IDbDataSource at that point.
            mnuViewCompressionInfo.Enabled = hasDataSource && hasActiveDataSource && ((IDbDataSource)session_.DataSource).ReferenceCulture != null;
            mnuViewContextLinks.Enabled = hasDataSource;

			// enable/disable tsbtnlayout buttons
			tsbtnLayoutTransDetailTermTM.Enabled	= hasDataSource && session_.TaskRights.CanReadTranslation	&& session_.TaskRights.CanReadTerminology && session_.TaskRights.CanReadTranslationMemory;
			tsbtnLayoutTransTerm.Enabled			= hasDataSource && session_.TaskRights.CanReadTranslation	&& session_.TaskRights.CanReadTerminology;
			tsbtnLayoutTransTermTM.Enabled			= hasDataSource && session_.TaskRights.CanReadTranslation	&& session_.TaskRights.CanReadTerminology && session_.TaskRights.CanReadTranslationMemory;
			tsbtnLayoutTransTM.Enabled				= hasDataSource && session_.TaskRights.CanReadTranslation	&& session_.TaskRights.CanReadTranslationMemory;

			// update all window related menu states	window related states will be overwritten witrh updateWindowsStates depending on the type of window
			UpdateWindowStates(window);
        }

        /// <summary>
        /// Sets the edit, print and filter items from the active window's capabilities, with every
        /// flag false when the window is null. Menu items and their tool strip twins always receive
        /// the same value.
        /// </summary>
        private void UpdateWindowStates(Window window)
        {
            bool active = window != null;
            bool canCopy = active && window.CanCopy;
            bool canCut = active && window.CanCut;
            bool canPaste = active && window.CanPaste;
            bool canDelete = active && window.CanDelete;
            bool canFilter = active && window.CanFilter;
            bool canSearch = active && window.CanSearch;
            bool canUndo = active && window.CanUndo;
            bool canRedo = active && window.CanRedo;
            bool canPrint = active && window.CanPrint;

            // edit menu
            mnuEditCopy.Enabled = canCopy;
            tsbtnCopy.Enabled = canCopy;
            mnuEditCut.Enabled = canCut;
            tsbtnCut.Enabled = canCut;
            mnuEditDelete.Enabled = canDelete;
            tsbtnDelete.Enabled = canDelete;
            mnuEditPaste.Enabled = canPaste;
            tsbtnPaste.Enabled = canPaste;
            mnuEditRedo.Enabled = canRedo;
            tsbtnRedo.Enabled = canRedo;
            mnuEditUndo.Enabled = canUndo;
            tsbtnUndo.Enabled = canUndo;
            tsbtnSearchReplace.Enabled = canSearch;
            mnuEditSearchReplace.Enabled = canSearch;
            // While the translation memory window is activated, the search command is relabelled
            // with the memory search text; otherwise it shows the search/replace text.
            tsbtnSearchReplace.Text = canSearch && m_wndTranslationMemory.IsActivated ? LanguageTexts.DefaultTexts.GetText("frmMain.mnuEditSearchTM") : LanguageTexts.DefaultTexts.GetText("frmMain.mnuEditSearchReplace");
            mnuEditSearchReplace.Text = canSearch && m_wndTranslationMemory.IsActivated ? LanguageTexts.DefaultTexts.GetText("frmMain.mnuEditSearchTM") : LanguageTexts.DefaultTexts.GetText("frmMain.mnuEditSearchReplace");

            // file menu
            mnuFilePrint.Enabled = canPrint;
            mnuFilePrintPreview.Enabled = canPrint;

            // view menu
            mnuViewApplyTextFilter.Enabled = canFilter;
            tsbtnApplyFilter.Enabled = canFilter;
            // The window is non-null here because canFilter is already false for a null window.
            // Remove filter additionally needs at least one filter applied.
            mnuViewRemoveFilter.Enabled = canFilter && window.FilterCount != 0;
            tsbtnRemoveFilter.Enabled = canFilter && window.FilterCount != 0;
        }
		/// <summary>
		/// Wires the click handlers that do not depend on which window is active. Tool strip
		/// buttons share handlers with their menu equivalents, so both routes run the same code.
		/// </summary>
		private void ConnectMenuEvents()
		{
			// file
			mnuFileOpen.Click += new EventHandler(HandleClickFileOpen);
			mnuFileClose.Click += new EventHandler(HandleClickFileClose);
			mnuFileSave.Click += new EventHandler(HandleClickFileSave);
			mnuFileSaveAs.Click += new EventHandler(HandleClickFileSaveAs);
			mnuFileImportExportFiles.Click += new EventHandler(HandleClickFileImportExportFiles);
			mnuFileExportXLS.Click += new EventHandler(HandleClickFileExportXLS);
			mnuFileExportTranslation.Click += new EventHandler(HandleClickFileExportDTX);
			mnuFileImportXLS.Click += new EventHandler(HandleClickFileImportXLS);
			mnuFileImportTranslation.Click += new EventHandler(HandleClickFileImportDTX);
			mnuFileStatistics.Click += new EventHandler(HandleClickFileStatistics);
			mnuFileProperties.Click += new EventHandler(HandleClickFileProperties);
			mnuFileExit.Click += new EventHandler(HandleClickFileExit);

			// database
			mnuDatabaseCreate.Click += new EventHandler(HandleClickDatabaseCreate);
			mnuDatabaseOpen.Click += new EventHandler(HandleClickDatabaseOpen);
			mnuDatabaseDelete.Click += new EventHandler(HandleClickDatabaseDelete);
			mnuDatabaseRevisions.Click += new EventHandler(HandleClickDatabaseRevisions);
			mnuDatabaseBackup.Click += new EventHandler(HandleClickDatabaseBackup);
			mnuDatabaseRestore.Click += new EventHandler(HandleClickDatabaseRestore);
			mnuDatabaseAdmin.Click += new EventHandler(HandleClickDatabaseAdmin);
			mnuDatabaseLogin.Click += new EventHandler(HandleClickDatabaseLogin);
			mnuDatabaseLogout.Click += new EventHandler(HandleClickDatabaseLogout);

			// view
			mnuViewTerminologyContextWindow.Click += new EventHandler(HandleClickViewTerminologyContextWindow);
			mnuViewTranslationMemoryContext.Click += new EventHandler(HandleClickViewTranslationMemoryContext);
            mnuViewCompressionInfo.Click += new EventHandler(HandleClickViewCompressionInfo);
			mnuViewAutoTranslation.Click += new EventHandler(HandleClickViewAutoTranslation);
			mnuViewExpandCell.Click += new EventHandler(HandleClickViewExpandCell);
			mnuViewMessages.Click += new EventHandler(HandleClickViewMessages);
            mnuViewContextContent.Click += new EventHandler(HandleClickViewContent);
			mnuViewContextLinks.Click += new EventHandler(HandleClickViewContextLinks);
			mnuViewRevisionContext.Click += new EventHandler(HandleClickViewRevisionContext);

			// tools
			mnuToolsOptions.Click += new EventHandler(HandleClickToolsOptions);
			mnuToolsUserAdministration.Click += new EventHandler(HandleClickToolsUserAdministration);

			// help
			mnuHelpAbout.Click += new EventHandler(HandleClickHelpAbout);
			mnuHelpUpdateCheck.Click += new EventHandler(HandleClickHelpUpdateCheck);
			mnuHelpContents.Click += new EventHandler(HandleClickHelpContents);
            mnuHelpDictInstall.Click += new EventHandler(HandleClickDictInstall);

            // toolstrip entries, which are actually toolstripbuttons
			tsbtnOpen.Click += new EventHandler(HandleClickFileOpen);
			tsbtnOpenDB.Click += new EventHandler(HandleClickDatabaseOpen);
			tsbtnSave.Click += new EventHandler(HandleClickFileSave);

			// layout handlings
			tsbtnLayoutTransTermTM.Click		+= new EventHandler(HandleClickViewLayout1);
			tsbtnLayoutTransDetailTermTM.Click	+= new EventHandler(HandleClickViewLayout2);
			tsbtnLayoutTransTM.Click			+= new EventHandler(HandleClickViewLayout3);
			tsbtnLayoutTransTerm.Click			+= new EventHandler(HandleClickViewLayout4);
		}

        /// <summary>
        /// Rebinds the window-dependent commands to the given window. Each lambda captures that
        /// window, so the handlers must be swapped whenever the active window changes. If window is
        /// null, only the search grid is cleared; the handlers already in m_mnuevtdict stay
        /// attached.
        /// </summary>
        private void ConnectMenuEvents(Window window)
        {
            // Removing before adding keeps exactly one subscription. Two delegates for the same
            // method and target compare equal, so -= detaches an earlier one and a repeated call
            // does not stack handlers.
            m_dockPanelMain.ActiveContentChanged -= new EventHandler(handleActivated);
            m_dockPanelMain.ActiveContentChanged += new EventHandler(handleActivated);

            if(window == null)
                m_dlgSearch.Grid = null;   

            if (window == null)
                return;

            // The previous window's handlers are detached and forgotten first. Dictionary.Add
            // throws on a duplicate key, so the map must be empty before the same items are added
            // again below.
            if (m_mnuevtdict.Count > 0)
            {
                foreach (ToolStripItem item in m_mnuevtdict.Keys)
                    item.Click -= m_mnuevtdict[item];
                m_mnuevtdict.Clear();
            }

            // Each handler is recorded once per item it is attached to; menu items and tool strip
            // buttons are separate keys that share one delegate.
            EventHandler handler = (sender, e) => { window.Print(sender, e); };
            mnuFilePrint.Click += handler;
            m_mnuevtdict.Add(mnuFilePrint, handler);

            handler = (sender, e) => { window.PrintPreview(sender, e); };
            mnuFilePrintPreview.Click += handler;
            m_mnuevtdict.Add(mnuFilePrintPreview, handler);

			handler = (sender, e) => { window.Undo(sender, e); };
			mnuEditUndo.Click += handler;
			tsbtnUndo.Click += handler;
            m_mnuevtdict.Add(mnuEditUndo, handler);
            m_mnuevtdict.Add(tsbtnUndo, handler);

			handler = (sender, e) => { window.Redo(sender, e); };
			mnuEditRedo.Click += handler;
			tsbtnRedo.Click += handler;
            m_mnuevtdict.Add(mnuEditRedo, handler);
            m_mnuevtdict.Add(tsbtnRedo, handler);

            // When the window does not hold input focus, the command goes to whichever control is
            // active in the form, such as a text box in another pane, instead of the window.
            handler = (sender, e) => { if (window.HasInputFocus) window.Cut(sender, e); else Helpers.CutFromControl(Helpers.GetActiveControl(this)); };
			mnuEditCut.Click += handler;
			tsbtnCut.Click += handler;
            m_mnuevtdict.Add(mnuEditCut, handler);
            m_mnuevtdict.Add(tsbtnCut, handler);

            handler = (sender, e) => { if (window.HasInputFocus) window.Copy(sender, e); else Helpers.CopyFromControl(Helpers.GetActiveControl(this)); };
            mnuEditCopy.Click += handler;
			tsbtnCopy.Click += handler;
            m_mnuevtdict.Add(mnuEditCopy, handler);
            m_mnuevtdict.Add(tsbtnCopy, handler);

            handler = (sender, e) => { if (window.HasInputFocus) window.Paste(sender, e); else Helpers.PasteToControl(Helpers.GetActiveControl(this)); };
            mnuEditPaste.Click += handler;
			tsbtnPaste.Click += handler;
            m_mnuevtdict.Add(mnuEditPaste, handler);
            m_mnuevtdict.Add(tsbtnPaste, handler);

            handler = (sender, e) => { if (window.HasInputFocus) window.Delete(sender, e); else Helpers.ClearControl(Helpers.GetActiveControl(this)); };
            mnuEditDelete.Click += handler;
			tsbtnDelete.Click += handler;
            m_mnuevtdict.Add(mnuEditDelete, handler);
            m_mnuevtdict.Add(tsbtnDelete, handler);

            // Search goes through frmMain rather than the window, because the shared search dialog
            // has to be bound to the translation or memory window.
            handler = new EventHandler(HandleSearchRequest);
            mnuEditSearchReplace.Click += handler;
            tsbtnSearchReplace.Click += handler;
            m_mnuevtdict.Add(mnuEditSearchReplace, handler);
            m_mnuevtdict.Add(tsbtnSearchReplace, handler);

            // Apply filter calls Filter with no arguments, unlike the other commands, which pass
            // sender and event args through.
            handler = (sender, e) => { window.Filter(); };
            mnuViewApplyTextFilter.Click += handler;
			tsbtnApplyFilter.Click += handler;
            m_mnuevtdict.Add(mnuViewApplyTextFilter, handler);
            m_mnuevtdict.Add(tsbtnApplyFilter, handler);

            handler = (sender, e) => { window.RemoveFilter(sender, e); };
			mnuViewRemoveFilter.Click += handler;
			tsbtnRemoveFilter.Click += handler;
            m_mnuevtdict.Add(mnuViewRemoveFilter, handler);
            m_mnuevtdict.Add(tsbtnRemoveFilter, handler);
        }

        /// <summary>
        /// Retargets an already open search dialog when the active docked content changes. Nothing
        /// happens unless the dialog is visible and the active window differs from the one recorded
        /// before the last switch.
        /// </summary>
        private void handleActivated(object o, EventArgs e)
        {
            if (m_activewindow == lastActiveWindow)
                return;

            if (!m_dlgSearch.Visible)
                return;

            // Only the translation and memory windows can own the search dialog; any other window
            // detaches its grid.
            if (m_activewindow == m_wndTranslation)
                m_wndTranslation.updateSearchDialog(m_dlgSearch);
			else if (m_activewindow == m_wndTranslationMemory)
				m_wndTranslationMemory.updateSearchDialog(m_dlgSearch);
			else
				m_dlgSearch.Grid = null;
        }

		/// <summary>
		/// Opens the shared search dialog for the active window. If the dialog is already visible,
		/// it is left as it is and not reinitialised. For windows other than translation or memory,
		/// nothing is shown.
		/// </summary>
		private void HandleSearchRequest(object sender, EventArgs e)
		{
			if (m_dlgSearch.Visible)
				return;

			if (m_activewindow == m_wndTranslation)
			{
				m_wndTranslation.updateSearchDialog(m_dlgSearch);
				m_wndTranslation.InitSearch(m_dlgSearch);
			}
			else if (m_activewindow == m_wndTranslationMemory)
			{
				m_wndTranslationMemory.updateSearchDialog(m_dlgSearch);
				m_wndTranslationMemory.InitSearch(m_dlgSearch);
			}
			else
				return;

			m_dlgSearch.Show();
		}
		/// <summary>
		/// Forwards search dialog actions to the active window, except Close, which is dropped
		/// here. The two checks are independent ifs, but the active window can equal only one of
		/// them at a time.
		/// </summary>
		private void HandleDlgsearchSearchStateChanged(object sender, SearchEventArgs args)
        {
            if (args.Action == SearchAction.Close)
                return;

            if (m_activewindow == m_wndTranslation)
                m_wndTranslation.HandleDlgsearchSearchStateChanged(sender, args);
            if (m_activewindow == m_wndTranslationMemory)
                m_wndTranslationMemory.HandleSearchRequest(sender, args);
        }

		/// <summary>
		/// Refreshes undo/redo and save states after an edit. If no window is active, the
		/// translation window is used. Each command needs the window to support that context type
		/// and to report that the action is possible.
		/// </summary>
		private void UpdateUndoRedoStates()
		{
			Window w = m_activewindow ?? m_wndTranslation;
			mnuEditUndo.Enabled = w.SupportsContext(ContextTypes.Undo) && w.CanUndo;
			tsbtnUndo.Enabled = w.SupportsContext(ContextTypes.Undo) && w.CanUndo;
			mnuEditRedo.Enabled = w.SupportsContext(ContextTypes.Redo) && w.CanRedo;
			tsbtnRedo.Enabled = w.SupportsContext(ContextTypes.Redo) && w.CanRedo;
			
			// Save depends on unsaved changes, a writable source and a valid license, the same
			// rule UpdateMenuStates uses.
			if (session_.DataSource != null)
			{
				bool licenseValid = Helpers.IsDataSourceLicensed(session_.DataSource);
				mnuFileSave.Enabled = session_.DataSource.HasChanged && session_.DataSource.CanSave && licenseValid;
				tsbtnSave.Enabled = session_.DataSource.HasChanged && session_.DataSource.CanSave && licenseValid;
			}
		}

        private void HandleClickHelpAbout(object sender, EventArgs e)
        {
            frmAbout frm = new frmAbout(this);
            DefaultTexts.LocalizeControls(frm, frm.Name);
            frm.ShowDialog();
        }
        /// <summary>
        /// Runs the spell-check dictionary installer when a newer dictionary version is published.
        /// The version check shows its own messages and returns true to mean stop, covering
        /// up-to-date, download failure and parse errors alike.
        /// </summary>
        private void HandleClickDictInstall(object sender, EventArgs e)
        {
            string link, message;
            if (IsNewestDictVersion(out link, out message))
                return;

            frmInstallDictionaries dlg = new frmInstallDictionaries();
            DefaultTexts.LocalizeControls(dlg, dlg.Name);
            // The dialog is given the download text read from the version file, not the download
            // address.
            dlg.Link = message;

            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            // The installer is expected beside the application executable; if it is missing, an
            // error is shown and nothing is started.
            string cmd = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "TESpellCheckInstaller.exe");
            if (!System.IO.File.Exists(cmd))
            {
                TEMessageBox.ShowError("error.InstallationBroken");
                return;
            }

            // Double quotes in the link are percent-encoded so the link cannot end its quoted
            // command-line argument early. A null link stays null.
            string safeLink = link == null ? link : link.Replace("\"", "%22");
            // Arguments are the quoted startup path, the quoted link, and the current UI culture
            // name, for example a path, a link and "de-DE".
            ProcessStartInfo pinfo = new ProcessStartInfo(cmd, String.Concat("\"",System.Windows.Forms.Application.StartupPath,"\" \"", safeLink, "\" ", DefaultTexts.CurrentCulture.Name));
            Process cmdProc = new Process();
            // EnableRaisingEvents is required for Exited to fire. Without a SynchronizingObject,
            // the .NET Process class raises Exited on a thread-pool thread.
            cmdProc.Exited += HandleDictInstallerExited;
            cmdProc.EnableRaisingEvents = true;

            cmdProc.StartInfo = pinfo;
            cmdProc.Start();
        }
        /// <summary>
        /// Returns false only when the published dictionary version is newer than the installed
        /// one, meaning an install should be offered. A missing download, equal or older versions,
        /// and any error all return true after a message, and on failure both out values are null.
        /// </summary>
        private bool IsNewestDictVersion(out string dlurl,out string message)
        {
            string path;
            // initialize FileDownloader
            FileDownload.FileDownloader filedlr = new FileDownload.FileDownloader();
            // The download gives up after 10 seconds, and an existing copy of the version file in
            // the temp folder is overwritten.
            filedlr.Timeout = new TimeSpan(0, 0, 10);
            filedlr.Overwrite = true;

            string dictpath = this.session_.DictionaryPath;

			string tmpPath = System.IO.Path.GetTempPath();
			// The downloaded file is expected under the temp folder with this name; its presence
			// is the only check that the download worked.
			path = System.IO.Path.Combine(tmpPath, "actualversion.xml");
            Cursor = Cursors.WaitCursor;
            filedlr.Download("https://download.example/versioncheck/te3dic/actualversion.xml", tmpPath);
			Cursor = Cursors.Default;

            if (!System.IO.File.Exists(path))
            {
                dlurl = message = null;
                TEMessageBox.ShowInfo("info.FileNotRetrieved");
                return true;
            }

            try
            {
                System.Xml.XmlDocument obj = new System.Xml.XmlDocument();
                // Resolving external resources is disabled while the downloaded XML is loaded.
                obj.XmlResolver = null;
                Version installed;
                try
                {
                    // tries to open the stored version file and retrieve the version
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(System.IO.Path.Combine(dictpath, "version.txt")))
                    {
                        installed = new Version(sr.ReadLine());
                    }
                }
                catch (Exception)
                {
                    // in case of errors the version is assumed as 0
                    installed = new Version(0, 0, 0, 0);
                }
                // get the actual version
                obj.Load(path);
                // Only the first match of each path is used. A missing node makes [0] fail, which
                // lands in the catch and counts as a failed check.
                Version other = new Version(obj.SelectNodes("version/lastversion")[0].InnerText);
                dlurl = obj.SelectNodes("version/downloadurl")[0].InnerText;
                message = obj.SelectNodes("version/downloadtext")[0].InnerText;
                if (other <= installed)
                {
                    TEMessageBox.ShowInfo("info.MessageInstalledVersionEqual");
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                dlurl = message = null;
                ErrorManager.Write("Could not check dictionary versions", ex);
                TEMessageBox.ShowError("error.UpdateVersionCheck", ex.Message);
                return true;
            }
        }
        /// <summary>
        /// Picks up the dictionary location after the installer process ends. It reads the first
        /// line of a fixed file in the temp folder, deletes that file, and if the line names an
        /// existing directory, points the spell-check settings there and turns spell checking on.
        /// </summary>
        private void HandleDictInstallerExited(object sender, EventArgs e)
        {
            Process proc = sender as Process;
            if (proc == null)
                return;
            // exchange the paths if necessary and create new usersettings
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "te_spellcheckinstallpath.dccte");
            if (!System.IO.File.Exists(file))
                return;
            try
            {
                // The reader is closed before the delete below, so the file is no longer held open
                // when removal is attempted.
                System.IO.StreamReader sr = new System.IO.StreamReader(file);
                string path = sr.ReadLine();
                sr.Close();
                try
                {
                    // A failed delete is ignored; the path already read is still applied.
                    System.IO.File.Delete(file);
                }
                catch (Exception)
                {
                }
                if (path != null && path.Length > 0)
                {
                    if (!System.IO.Directory.Exists(path))
                        return;
                    session_.UserSettings.SpellCheckDictionaryPath = path;
                    session_.UserSettings.ActivateSpellCheck = true;
                    // The session's dictionary manager is cleared after the path change.
                    session_.DictionaryManager = null;
                }

                // A user dictionary path is filled in with the application data folder only when
                // none is set, even if the installer gave no path.
                if (String.IsNullOrEmpty(session_.UserSettings.SpellCheckUserDictionaryPath))
                    session_.UserSettings.SpellCheckUserDictionaryPath = Constants.APP_DATA_DIR;
            }
            catch (Exception)
            {
                //here no message!
            }
        }
		/// <summary>
		/// Opens the version check dialog modally and registers the main form with it through Add.
		/// </summary>
		private void HandleClickHelpUpdateCheck(object sender, EventArgs e)
		{
			frmVersionCheck frm = new frmVersionCheck();
			frm.Add(this);

			frm.ShowDialog();
		}
		/// <summary>
		/// Opens the compiled help file that matches the UI language: the two-letter code of the
		/// current culture is appended, so a German UI looks for a file ending in "_de.chm" in the
		/// startup folder.
		/// </summary>
		private void HandleClickHelpContents(object sender, EventArgs e)
		{
			IntPtr result = IntPtr.Zero;
			string helpName = string.Format("Translation Editor_{0}.chm", DefaultTexts.CurrentCulture.TwoLetterISOLanguageName);

			try
			{
				result = HtmlHelp(Handle, System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, helpName), 0, 0);
			}
			catch (Exception ex)
			{
				ErrorManager.Write("Could not open help file", ex);
				TEMessageBox.ShowError("frmMain.HelpError");
			}

			// A zero handle means the help window did not open. This also shows after an
			// exception, because result stays zero, so the user can see both messages.
			if (result.Equals(IntPtr.Zero))
				TEMessageBox.ShowError("frmMain.HelpNotFound");
		}

		/// <summary>
		/// Sends the data source's translations to the workflow server in a progress worker and
		/// reports whether it worked. The completion callback sets the captured flag, which is read
		/// only after DoWorkerAndWait returns.
		/// </summary>
		private bool UploadTranslations()
		{
			TelviniaXMLDocument doc = session_.DataSource.GetXML();

			ProgressWorker worker = new ProgressWorker(String.Format(DefaultTexts.GetText("progress.UploadTranslations"), doc.WorkflowServer), session_.DataSource);
			// The worker's return value is treated as an error text: any non-null Result counts as
			// failure, just like a thrown exception.
			worker.DoWork = (_sender, _e) => {
				_e.Result = UploadTranslationWorker(doc, _sender as System.ComponentModel.BackgroundWorker);
			};
			bool success = true;
			worker.WorkCompleted = (_sender, _e) =>
				{
					if (_e.Error != null)
					{
						TEMessageBox.ShowError("error.OfflineAccessError", _e.Error.Message);
						success = false;
					}
					if (_e.Result != null)
					{
						TEMessageBox.ShowError("error.OfflineAccessError", _e.Result.ToString());
						success = false;
					}
				};
			worker.DoWorkerAndWait(false);
			return success;
		}

		/// <summary>
		/// Uploading applies only to data sources of the translator application type; for any other
		/// type, the click does nothing.
		/// </summary>
		private void HandleClickFileUploadTranslations(object sender, EventArgs e)
		{
			if (session_.DataSource.ApplicationType != ApplicationType.TelviniaTranslatorLix)
				return;
			UploadTranslations();
		}
#endregion
	}
}
