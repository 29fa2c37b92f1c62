/*
 * The rest of the main window: its fields, constructor and Dispose, the dock windows it creates,
 * the menu handlers ConnectMenuEvents() names, opening files and project databases, the recent
 * files list, the status strip and the docking layouts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Telvinia.Data;
using Telvinia.Diagnostics;
using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.TE.ApplicationSettings;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using Telvinia.TE.LicenseCheck;
using Telvinia.TE.XML;

using TranslationEditor3.Windows;
using WeifenLuo.WinFormsUI.Docking;

namespace TranslationEditor3
{
	public partial class frmMain : Form, ISubject, IObserver
	{
		/// <summary>Edge length of the tool strip buttons.</summary>
		private const int LabelWidth4Digits = 31;
		/// <summary>Width of the status strip labels of the edit context.</summary>
		private const int EditContextLabelWidth = 90;
		private const int MRU_CAPACITY = 8;

		[DllImport("user32.dll", EntryPoint = "GetWindow")]
		private static extern IntPtr GetNextWindow(IntPtr hWnd, uint wCmd);
		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		private static extern bool SetWindowPos(int hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, int flags);
		[DllImport("hhctrl.ocx", CharSet = CharSet.Unicode)]
		private static extern IntPtr HtmlHelp(IntPtr hwndCaller, string pszFile, int uCommand, int dwData);

		private IContainer components = null;

		private SessionData session_;
		private List<IObserver> m_observerlist = new List<IObserver>();
		private Dictionary<ToolStripItem, MenuEntry> m_menuentries;
		private Dictionary<ToolStripItem, EventHandler> m_mnuevtdict = new Dictionary<ToolStripItem, EventHandler>();
		private Window m_activewindow;
		private Window lastActiveWindow;
		private System.Windows.Forms.Timer m_autosavetimer;
		private frmSearch m_dlgSearch;
		private Process m_imeprocess;
		private System.Windows.Forms.Timer m_timerIME;
		private bool m_suspendactivecontentchange;
		private MRUList m_mrulist;
		private List<ToolStrip> m_toolstrips;

		private WindowTranslation m_wndTranslation;
		private WindowTerminology m_wndTerminology;
		private WindowTranslationMemory m_wndTranslationMemory;
		private WindowContextInformation m_wndContextInformation;
		private WindowTranslationMemoryContext m_wndTranslationMemoryContext;
		private WindowTerminologyContext m_wndTerminologyContext;
		private WindowContextContent m_wndContextContent;
		private WindowExpanded m_wndExpanded;
		private WindowMessages m_wndMessages;
		private WindowAutoTranslationContext m_wndAutoTranslationContext;
		private WindowCompressionInfo m_wndCompressionInfo;
		private WindowContextLinks m_wndContextLinks;
		private WindowRevisionContext m_wndRevisionContext;

		public frmMain(SessionData session)
		{
			session_ = session;
			InitializeComponent();
			// Mono's ToolStripContainer keeps its content panel at the designer size
			m_toolstripMain.ContentPanel.Dock = DockStyle.Fill;

			m_suspendactivecontentchange = true;

			m_wndTranslation = new WindowTranslation(session_, this);
			m_wndTerminology = new WindowTerminology(session_);
			m_wndTranslationMemory = new WindowTranslationMemory(session_);
			m_wndContextInformation = new WindowContextInformation(session_);
			m_wndTranslationMemoryContext = new WindowTranslationMemoryContext(session_);
			m_wndTerminologyContext = new WindowTerminologyContext(session_);
			m_wndContextContent = new WindowContextContent(session_);
			m_wndExpanded = new WindowExpanded(session_);
			m_wndMessages = new WindowMessages(session_);
			m_wndAutoTranslationContext = new WindowAutoTranslationContext(session_);
			m_wndCompressionInfo = new WindowCompressionInfo(session_);
			m_wndContextLinks = new WindowContextLinks(session_);
			m_wndRevisionContext = new WindowRevisionContext(session_);

			// every window observes the main window and the other windows, the main window all of them
			foreach (Window w in DockWindows)
			{
				Add(w);
				w.Add(this);
				foreach (Window other in DockWindows)
				{
					if (other != w)
						w.Add(other);
				}
				w.FormClosing += HandlePanelWindowClosing;
				w.VisibleChanged += HandleDockPanelActiveContentChanged;
				string title = LanguageTexts.DefaultTexts.GetText(w.Name + ".Title");
				if (!string.IsNullOrEmpty(title))
					w.Text = w.TabText = title;
			}

			m_dlgSearch = new frmSearch();
			m_dlgSearch.SearchStateChanged += HandleDlgsearchSearchStateChanged;

			GenerateMenuEntries();
			ConnectMenuEvents();
			foreach (Window w in DockWindows)
				InsertMenu(w.GetMenu());

			m_toolstrips = new List<ToolStrip>(new ToolStrip[] { tsFileEdit, tsLayout, tsQSFilter });
			foreach (Window w in DockWindows)
				m_toolstrips.AddRange(w.GetToolStripMenus());
			Helpers.SetToolstripPositions(session_, m_toolstripMain, m_toolstrips);

			LanguageTexts.DefaultTexts.LocalizeControls(this, "frmMain");
			Text = LanguageTexts.DefaultTexts.GetText("frmMain.Title");

			m_mrulist = new MRUList(this, Constants.REGISTRYKEY, mnuFileRecent, MRU_CAPACITY, ValidateRecentFile);
			m_mrulist.MRUItemClicked += HandleClickMRUItem;

			m_dockPanelMain.ActiveContentChanged += HandleDockPanelActiveContentChanged;
			m_dockPanelMain.Visible = false;
			FormClosing += HandlefrmMainFormClosing;
			Shown += HandlefrmMainShown;

			UpdateMenus(null);
			UpdateStatusStrip();

			// window size and position of the last session
			if (session_.UserSettings.WindowSize.Width > MinimumSize.Width && session_.UserSettings.WindowSize.Height > MinimumSize.Height)
				Size = session_.UserSettings.WindowSize;
			Point loc = session_.UserSettings.WindowLocation;
			if (loc.X >= 0 && loc.Y >= 0 && Screen.PrimaryScreen.WorkingArea.Contains(loc))
			{
				StartPosition = FormStartPosition.Manual;
				Location = loc;
			}
			if (session_.UserSettings.WindowMaximized)
				WindowState = FormWindowState.Maximized;

			m_suspendactivecontentchange = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (disposing)
			{
				// windows taken out of the dock panel are not disposed with it
				foreach (Window w in DockWindows)
				{
					if (w != null && !w.IsDisposed)
						w.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private Window[] DockWindows
		{
			get
			{
				return new Window[] { m_wndTranslation, m_wndTerminology, m_wndTranslationMemory, m_wndContextInformation,
					m_wndTranslationMemoryContext, m_wndTerminologyContext, m_wndContextContent, m_wndExpanded, m_wndMessages,
					m_wndAutoTranslationContext, m_wndCompressionInfo, m_wndContextLinks, m_wndRevisionContext };
			}
		}

		#region start and end

		private void HandlefrmMainShown(object sender, EventArgs e)
		{
			ParseArguments();
			CloseSplash();
			frmSplash.WorkDone = true;

			if (session_.UserSettings.CheckForUpdates)
			{
				// the answer comes on a download thread: the dialogs belong on this one
				UpdateCheck check = new UpdateCheck();
				check.UpdateInfoAvailable += (s, a) => BeginInvoke(new EventHandler(check_UpdateInfoAvailable), s, a);
				check.Start(true);
			}
		}

		private void HandlefrmMainFormClosing(object sender, FormClosingEventArgs e)
		{
			if (!CloseFile(false))
			{
				e.Cancel = true;
				return;
			}

			m_dlgSearch.Close();

			session_.UserSettings.WindowMaximized = WindowState == FormWindowState.Maximized;
			if (WindowState == FormWindowState.Normal)
			{
				session_.UserSettings.WindowSize = Size;
				session_.UserSettings.WindowLocation = Location;
			}
			Helpers.SaveToolstripPositions(session_, m_toolstrips);

			if (session_.TEMaster != null)
				DatabaseLogout();

			ExceptionalClose();
		}

		#endregion

		#region files

		private void HandleClickFileOpen(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = GetFilterString();
			ofd.RestoreDirectory = true;
			ofd.InitialDirectory = session_.UserSettings.LastDirectory;
			if (ofd.ShowDialog(this) != DialogResult.OK)
			{
				Focus(); // as in CloseFile: under Mono the keyboard otherwise reaches no control of the window
				return;
			}

			session_.UserSettings.LastDirectory = Path.GetDirectoryName(ofd.FileName);
			if (!CloseFile(false))
				return;
			OpenFile(ofd.FileName);
		}

		private void HandleClickFileClose(object sender, EventArgs e)
		{
			CloseFile(false);
		}

		private void HandleClickFileExit(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Opens a project file: the reader is chosen by DataSourceBase.CreateFileDatasource.
		/// </summary>
		private bool OpenFile(string filename)
		{
			if (session_.DataSource != null && !CloseFile(false))
				return false;

			if (!File.Exists(filename))
			{
				TEMessageBox.ShowError("error.FileNotFound", filename);
				return false;
			}

			string usage;
			if (!Helpers.CheckExclusive(filename, out usage))
			{
				CloseSplash();
				TEMessageBox.ShowError("error.OpenFile", filename, usage);
				return false;
			}

			DataSourceBase ds = null;
			Cursor = Cursors.WaitCursor;
			tssLabelInfo.Text = string.Format(LanguageTexts.DefaultTexts.GetText("actions.OpenFile"), Path.GetFileName(filename));
			try
			{
				ds = DataSourceBase.CreateFileDatasource(filename, false);
			}
			catch (Exception ex)
			{
				if (!(ex is DataSourceException))
					ErrorManager.Write("Opening " + filename + " failed", ex);
				CloseSplash();
				TEMessageBox.ShowError("error.OpenFile", filename, ex.Message);
				return false;
			}
			finally
			{
				Cursor = Cursors.Default;
				tssLabelInfo.Text = null;
			}

			if (!OpenDataSource(ds))
				return false;

			m_mrulist.Add(filename, true);
			return true;
		}

		/// <summary>
		/// Opens a project database of the server the session is logged in to.
		/// </summary>
		private bool OpenDB(string dbname, bool fixedsource)
		{
			if (session_.TEMaster == null)
				return false;
			if (session_.DataSource != null && !CloseFile(false))
				return false;

			PostgreSQLDataSource ds = null;
			Cursor = Cursors.WaitCursor;
			try
			{
				ds = new PostgreSQLDataSource(session_.TEMaster, dbname);
				ds.PrepareDatabase();
				if (!UpgradeDB(ds) || !ds.Open())
				{
					ds = null;
				}
			}
			catch (Exception ex)
			{
				ErrorManager.Write("Opening database " + dbname + " failed", ex);
				CloseSplash();
				TEMessageBox.ShowError("error.OpenDB", dbname, ex.Message);
				ds = null;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			if (ds == null || !OpenDataSource(ds))
				return false;

			m_mrulist.Add(string.Format("{0} on {1} (PostgreSQL)", dbname, session_.TEMaster.ServerPort), true);
			return true;
		}

		/// <summary>
		/// A project database of an older version is upgraded if the user agrees; one of a newer
		/// version is not opened.
		/// </summary>
		private bool UpgradeDB(PostgreSQLDataSource db)
		{
			int version = db.GetDatabaseVersion();
			if (version > db.LatestVersion)
			{
				CloseSplash();
				TEMessageBox.ShowInfo("info.DatabaseVersionNewer");
				return false;
			}
			if (version == db.LatestVersion)
				return true;
			CloseSplash();
			if (TEMessageBox.ShowYesNo("info.UpgradeDatabaseShort", "info.UpgradeDatabase") != DialogResult.Yes)
				return false;
			bool upgraded = true;
			ProgressWorker worker = new ProgressWorker(LanguageTexts.DefaultTexts.GetText("progress.UpgradeDatabase"), db);
			worker.DoWork = (_sender, _e) => { db.UpgradeDatabase(); };
			worker.WorkCompleted = (_sender, _e) =>
			{
				if (_e.Error != null)
				{
					ErrorManager.Write("Could not upgrade database", _e.Error);
					TEMessageBox.ShowError("error.UpgradeDatabase", _e.Error.Message);
					upgraded = false;
				}
			};
			worker.DoWorkerAndWait(false);
			return upgraded;
		}

		/// <summary>
		/// Makes an opened data source the session's one: project settings, languages, windows.
		/// </summary>
		private bool OpenDataSource(DataSourceBase ds)
		{
			IniObject ini = ds.IniObject;
			if (ini.GetSectionValue(IniConstants.SECTION_VERSION, IniConstants.KEY_VERSION_NO) == null)
			{
				InitSessionIni(ini);
			}
			if (!CheckIniCompatibility(ini))
			{
				ds.Close();
				return false;
			}

			session_.DataSource = ds;

			// languages of the project: from its settings, else chosen by the user
			if (!SetCulturesFromIni(ds) && ds.CulCol.getAllCuls().Any())
			{
				CloseSplash();
				List<CultureEntry> culs = ds.CulCol.getAllCuls().ToList();
				if (culs.Count > 0)
					ds.CulCol.SetSrc(culs[0].Eff);
				if (culs.Count > 1)
					ds.CulCol.SetTgt(culs[1].Eff);
				frmProperties dlg = new frmProperties(session_, ds.EffSrcCul, null, false);
				LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
				if (dlg.ShowDialog(this) != DialogResult.OK || dlg.TargetCulture == null)
				{
					session_.DataSource = null;
					ds.Close();
					return false;
				}
				ApplyProperties(dlg);
				ini.Save(false);
			}

			Text = string.Format("{0} - {1}", LanguageTexts.DefaultTexts.GetText("frmMain.Title"), ds is FileDataSource ? Path.GetFileName(ds.Filename) : ds.Filename);
			if (ds.EffTgtCul == null) // a new, empty project: its languages and windows come with its first file (File > Import/Export Files)
			{
				UpdateMenus(null);
				return true;
			}
			ds.DataSourceWarning += HandleDataSourceWarning;
			session_.Terminologies = ds.GetConnectedTerminologies();
			foreach (ITerminology terminology in session_.Terminologies)
				terminology.Open();
			session_.TranslationMemory = ds.GetConnectedTranslationMemory();

			ShowDockWindows();
			Notify(WindowInfo.SessionDatasourceChanged);
			m_activewindow = null;
			m_wndTranslation.Activate();
			if (m_activewindow == null) // already the active content, made so while ShowDockWindows held the notice back
				Notify(WindowInfo.ActivateWindow, m_wndTranslation);
			UpdateMenus(m_wndTranslation);
			m_activewindow = m_wndTranslation;
			UpdateStatusStrip();

			if (ds is FileDataSource && session_.UserSettings.AutosaveInterval > 0)
			{
				m_autosavetimer = new System.Windows.Forms.Timer();
				m_autosavetimer.Interval = session_.UserSettings.AutosaveInterval * 60000;
				m_autosavetimer.Tick += HandleAutosaveTimerTick;
				m_autosavetimer.Enabled = true;
			}
			return true;
		}

		/// <summary>
		/// A project without settings gets the current version and the user's defaults.
		/// </summary>
		private void InitSessionIni(IniObject ini)
		{
			ini.SetSectionValue(IniConstants.SECTION_VERSION, IniConstants.KEY_VERSION_NO, IniConstants.INIVERSION);
			ini.SetSectionValue(IniConstants.SECTION_LANG, IniConstants.KEY_LANG_SPELLCHECK, session_.UserSettings.ActivateSpellCheck.ToString());
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_DISP_HIGHLIGHT, session_.UserSettings.ActivateTargetHighlight.ToString());
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_DISP_HIGHLIGHTMODE, HighlightMode.Comparative.ToString());
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_DISP_HIGHLIGHTPERCENT, session_.UserSettings.HighlightPercent.ToString());
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_DISP_HIGHLIGHTABSOLUTE, "20");
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWBLANKS, bool.FalseString);
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWLINEFEEDS, bool.FalseString);
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWTABS, bool.FalseString);
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWDIRECTIONALS, bool.FalseString);
		}

		/// <summary>
		/// Brings the settings of an older project to the current version (CheckIniCompatibility).
		/// </summary>
		private void UpdateSessionIni(IniObject ini)
		{
			IniUpdate.Update(ini, session_);
			ini.SetSectionValue(IniConstants.SECTION_VERSION, IniConstants.KEY_VERSION_NO, IniConstants.INIVERSION);
		}

		private bool SetCulturesFromIni(DataSourceBase ds)
		{
			IniObject ini = ds.IniObject;
			string src = ini.GetSectionValue(IniConstants.SECTION_LANG, IniConstants.KEY_LANG_SOURCE);
			string tgt = ini.GetSectionValue(IniConstants.SECTION_LANG, IniConstants.KEY_LANG_TARGET);
			if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(tgt))
				return false;
			Cul srccul = null, tgtcul = null, src2cul = null;
			string src2 = ini.GetSectionValue(IniConstants.SECTION_LANG, "SourceCulture2");
			foreach (CultureEntry ce in ds.CulCol.getAllCuls())
			{
				if (ce.Eff.Name == src) srccul = ce.Eff;
				if (ce.Eff.Name == tgt) tgtcul = ce.Eff;
				if (ce.Eff.Name == src2) src2cul = ce.Eff;
			}
			if (srccul == null || tgtcul == null || CC.STRICT.Equals(srccul, tgtcul))
				return false;
			SetCultures(ds, srccul, src2cul, tgtcul);
			return true;
		}

		private static void SetCultures(DataSourceBase ds, Cul src, Cul src2, Cul tgt)
		{
			ds.CulCol.HideAll();
			ds.CulCol.SetSrc(src);
			ds.CulCol.SetTgt(tgt);
			if (src2 != null)
			{
				foreach (CultureEntry ce in ds.CulCol.getAllCuls())
				{
					if (CC.STRICT.Equals(ce.Eff, src2))
						ds.CulCol.SetVisible(ce.Int, true);
				}
			}
			ds.IniObject.SetSectionValue(IniConstants.SECTION_LANG, IniConstants.KEY_LANG_SOURCE, src.Name);
			ds.IniObject.SetSectionValue(IniConstants.SECTION_LANG, IniConstants.KEY_LANG_TARGET, tgt.Name);
			ds.IniObject.SetSectionValue(IniConstants.SECTION_LANG, "SourceCulture2", src2 == null ? "" : src2.Name);
		}

		/// <summary>
		/// Takes the languages, fonts and display settings of the properties dialog into the project.
		/// </summary>
		private void ApplyProperties(frmProperties dlg)
		{
			DataSourceBase ds = session_.DataSource;
			IniObject ini = ds.IniObject;
			SetCultures(ds, dlg.SourceCulture1, dlg.SourceCulture2, dlg.TargetCulture);

			SetIniFont(ini, dlg.SourceCulture1, dlg.Source1Font);
			if (dlg.SourceCulture2 != null)
				SetIniFont(ini, dlg.SourceCulture2, dlg.Source2Font);
			SetIniFont(ini, dlg.TargetCulture, dlg.TargetFont);

			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_SINGLEFONT, dlg.SingleFont.ToString());
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_DISP_EDITHIDDEN, dlg.EditHiddenRecords.ToString());
			ini.SetSectionValue(IniConstants.SECTION_LANG, IniConstants.KEY_LANG_SPELLCHECK, dlg.EnableSpellCheck.ToString());
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_DISP_HIGHLIGHT, dlg.EnableTargetHighlighting.ToString());
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWBLANKS, dlg.ShowBlanks.ToString());
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWLINEFEEDS, dlg.ShowLineFeed.ToString());
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWTABS, dlg.ShowTabulator.ToString());
			ini.SetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWDIRECTIONALS, dlg.ShowDirectionalChars.ToString());
			if (dlg.Dictionaries != null)
			{
				foreach (KeyValuePair<Cul, string> kvp in dlg.Dictionaries)
					ini.SetSectionValue(IniConstants.SECTION_LANG, Helpers.BuildIniName(kvp.Key.Name, IniConstants.KEY_LANG_DICT), kvp.Value);
			}
		}

		private static void SetIniFont(IniObject ini, Cul culture, Font font)
		{
			if (culture == null || font == null)
				return;
			ini.SetSectionValue(IniConstants.SECTION_COLS, Helpers.BuildIniName(culture.Name, IniConstants.KEY_COL_FONTNAME), font.Name);
			ini.SetSectionValue(IniConstants.SECTION_COLS, Helpers.BuildIniName(culture.Name, IniConstants.KEY_COL_FONTSIZE), font.Size.ToString(System.Globalization.CultureInfo.InvariantCulture));
			ini.SetSectionValue(IniConstants.SECTION_COLS, Helpers.BuildIniName(culture.Name, IniConstants.KEY_COL_FONTSTYLE), font.Style.ToString());
		}

		private void HandleClickFileProperties(object sender, EventArgs e)
		{
			if (session_.DataSource == null)
				return;
			Notify(WindowInfo.CancelEdit);
			frmProperties dlg = new frmProperties(session_, session_.DataSource.EffSrcCul, session_.DataSource.CulCol.SecondSourceCulture, !(session_.DataSource is FileDataSource));
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			if (dlg.ShowDialog(this) != DialogResult.OK)
				return;
			if (dlg.SaveNeeded)
				HandleClickFileSave(this, EventArgs.Empty);
			ApplyProperties(dlg);
			session_.DataSource.IniObject.Save(false);
			Notify(WindowInfo.SessionDatasourceChanged);
			UpdateMenus(m_activewindow);
			UpdateStatusStrip();
		}

		/// <summary>
		/// Saves the project (file sources only; a database keeps every change at once).
		/// </summary>
		private void HandleClickFileSave(object sender, EventArgs e)
		{
			if (session_.DataSource == null || !session_.DataSource.CanSave)
				return;
			if (!Helpers.IsDataSourceLicensed(session_.DataSource))
			{
				TEMessageBox.ShowError("error.NoLicenseForSave");
				return;
			}
			Notify(WindowInfo.CancelEdit);
			FileDataSource fds = session_.DataSource as FileDataSource;
			if (fds == null)
				return;

			List<Cul> cultures = fds.CulCol.getAllCuls().Select(ce => ce.Eff).ToList();
			ProgressWorker worker = new ProgressWorker(string.Format(LanguageTexts.DefaultTexts.GetText("progress.SaveFile"), Path.GetFileName(fds.Filename)), fds);
			worker.DoWork = (_sender, _e) =>
			{
				fds.SaveTranslations(cultures, session_.UserSettings.BackupFiles, session_.UserSettings.BackupFilesFormat);
			};
			worker.WorkCompleted = (_sender, _e) =>
			{
				if (_e.Error != null)
				{
					ErrorManager.Write("Saving failed", _e.Error);
					TEMessageBox.ShowError("error.SaveFile", fds.Filename, _e.Error.Message);
				}
			};
			worker.DoWorkerAndWait(false);
			fds.IniObject.Save(false);
			UpdateUndoRedoStates();
			UpdateMenus(m_activewindow);
			UpdateStatusStrip();
		}

		private void HandleClickFileSaveAs(object sender, EventArgs e)
		{
			FileDataSource fds = session_.DataSource as FileDataSource;
			if (fds == null || !fds.CanSaveAs)
				return;
			if (!Helpers.IsDataSourceLicensed(fds))
			{
				TEMessageBox.ShowError("error.NoLicenseForSave");
				return;
			}
			Notify(WindowInfo.CancelEdit);
			SaveFileDialog sfd = new SaveFileDialog();
			string ext = Path.GetExtension(fds.Filename);
			sfd.Filter = string.Format("{0} (*{1})|*{1}", LanguageTexts.DefaultTexts.GetText("select.ProjectFiles"), ext);
			sfd.InitialDirectory = session_.UserSettings.LastDirectory;
			sfd.FileName = Path.GetFileName(fds.Filename);
			if (sfd.ShowDialog(this) != DialogResult.OK)
				return;
			if (string.Equals(Path.GetFullPath(sfd.FileName), Path.GetFullPath(fds.Filename), StringComparison.OrdinalIgnoreCase))
			{
				HandleClickFileSave(sender, e);
				return;
			}
			try
			{
				if (File.Exists(sfd.FileName))
					File.Delete(sfd.FileName);
				fds.SaveTranslations(sfd.FileName, fds.CulCol.getAllCuls().Select(ce => ce.Eff).ToList());
				// the project settings go with the file
				IniObjectFile newini = new IniObjectFile(sfd.FileName + IniConstants.INISUFFIX, false);
				foreach (KeyValuePair<string, Dictionary<string, string>> section in fds.IniObject.Sections)
					foreach (KeyValuePair<string, string> kvp in section.Value)
						newini.SetSectionValue(section.Key, kvp.Key, kvp.Value);
				newini.Save(false);
			}
			catch (Exception ex)
			{
				ErrorManager.Write("Save as failed", ex);
				TEMessageBox.ShowError("error.SaveFile", sfd.FileName, ex.Message);
				return;
			}
			session_.UserSettings.LastDirectory = Path.GetDirectoryName(sfd.FileName);
			m_mrulist.Add(sfd.FileName, true);
			Text = string.Format("{0} - {1}", LanguageTexts.DefaultTexts.GetText("frmMain.Title"), Path.GetFileName(sfd.FileName));
			Notify(WindowInfo.SaveAsFinished);
			UpdateMenus(m_activewindow);
		}

		private void HandleAutosaveTimerTick(object sender, EventArgs e)
		{
			FileDataSource fds = session_.DataSource as FileDataSource;
			if (fds == null || !fds.HasChanged || fds.Worker != null || !Helpers.IsDataSourceLicensed(fds))
				return;
			try
			{
				fds.Autosave(fds.CulCol.getAllCuls().Select(ce => ce.Eff).ToList());
			}
			catch (Exception ex)
			{
				ErrorManager.Write("Autosave failed", ex);
			}
		}

		/// <summary>
		/// Reads a control file: "[Control]" section with File= (or Database=db@host:port), an
		/// optional SourceCulture= / TargetCulture= and Username= / Password= for the database.
		/// </summary>
		private bool ReadControlFile(string ctrlfile)
		{
			if (!File.Exists(ctrlfile))
			{
				CloseSplash();
				TEMessageBox.ShowError("error.FileNotFound", ctrlfile);
				return false;
			}
			IniObjectFile ctrl = new IniObjectFile(ctrlfile, true);
			string file = ctrl.GetSectionValue("Control", "File");
			string db = ctrl.GetSectionValue("Control", "Database");
			bool opened;
			if (!string.IsNullOrEmpty(file))
			{
				if (!Path.IsPathRooted(file))
					file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ctrlfile)), file);
				opened = OpenFile(file);
			}
			else if (!string.IsNullOrEmpty(db))
			{
				if (!Helpers.IsNetworkingLicensed())
				{
					CloseSplash();
					TEMessageBox.ShowError("error.DatabaseLicenseNeeded");
					return false;
				}
				string dbname, host;
				int port;
				try
				{
					StringOps.GetDBHostPort(db, out dbname, out host, out port);
				}
				catch (ArgumentException)
				{
					CloseSplash();
					TEMessageBox.ShowError("error.ControlFile", ctrlfile);
					return false;
				}
				session_.TEMaster = session_.DatabaseLogin(host + ":" + port, true, false,
					ctrl.GetSectionValue("Control", "Username"), ctrl.GetSectionValue("Control", "Password"), true);
				if (session_.TEMaster == null)
					return false;
				session_.TaskRights = new TEMaster.TaskRights(session_.TEMaster.GetUserWithEffectiveRights(session_.Username, Guid.Empty, Guid.Empty), TEMaster.TaskType.Project);
				opened = OpenDB(dbname, true);
			}
			else
			{
				CloseSplash();
				TEMessageBox.ShowError("error.ControlFile", ctrlfile);
				return false;
			}

			string src = ctrl.GetSectionValue("Control", IniConstants.KEY_LANG_SOURCE);
			string tgt = ctrl.GetSectionValue("Control", IniConstants.KEY_LANG_TARGET);
			if (opened && !string.IsNullOrEmpty(src) && !string.IsNullOrEmpty(tgt))
			{
				Cul srccul = null, tgtcul = null;
				foreach (CultureEntry ce in session_.DataSource.CulCol.getAllCuls())
				{
					if (ce.Eff.Name == src) srccul = ce.Eff;
					if (ce.Eff.Name == tgt) tgtcul = ce.Eff;
				}
				if (srccul != null && tgtcul != null)
				{
					SetCultures(session_.DataSource, srccul, null, tgtcul);
					Notify(WindowInfo.SessionDatasourceChanged);
					UpdateMenus(m_activewindow);
				}
			}
			return opened;
		}

		private void HandleClickFileImportExportFiles(object sender, EventArgs e)
		{
			if (session_.DataSource == null)
				return;
			frmImportExportFiles dlg = new frmImportExportFiles(session_);
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			dlg.ShowDialog(this);
			if (dlg.DataChanged && session_.DataSource.EffTgtCul == null)
			{
				// the new, empty project has its first file: its languages are chosen and its windows shown as on opening
				if (!OpenDataSource(session_.DataSource))
					UpdateMenus(null);
			}
			else if (dlg.DataChanged)
			{
				Notify(WindowInfo.SessionDatasourceChanged);
				UpdateMenus(m_activewindow);
				UpdateStatusStrip();
			}
		}

		/// <summary>
		/// Writes the project (all rows or the filtered ones) to a translation file (.dtx).
		/// </summary>
		private void HandleClickFileExportDTX(object sender, EventArgs e)
		{
			if (session_.DataSource == null)
				return;
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = LanguageTexts.DefaultTexts.GetText("select.DTXFiles") + "|*.dtx";
			sfd.InitialDirectory = session_.UserSettings.LastDirectory;
			if (sfd.ShowDialog(this) != DialogResult.OK)
				return;
			try
			{
				Cursor = Cursors.WaitCursor;
				TelviniaXMLDocument doc = m_wndTranslation.FilterCount > 0 ? session_.DataSource.GetXML(m_wndTranslation.Translationcache.Rows) : session_.DataSource.GetXML();
				doc.Save(sfd.FileName);
				TEMessageBox.ShowInfo("info.XMLExportSuccess", Path.GetFileName(sfd.FileName));
			}
			catch (Exception ex)
			{
				ErrorManager.Write("Export translation file failed", ex);
				TEMessageBox.ShowError("error.XMLExportError", sfd.FileName, ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Reads the translations of a translation file (.dtx) into the project.
		/// </summary>
		private void HandleClickFileImportDTX(object sender, EventArgs e)
		{
			if (session_.DataSource == null)
				return;
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = LanguageTexts.DefaultTexts.GetText("select.DTXFiles") + "|*.dtx";
			ofd.InitialDirectory = session_.UserSettings.LastDirectory;
			if (ofd.ShowDialog(this) != DialogResult.OK)
				return;
			Notify(WindowInfo.CancelEdit);
			AutoRevisionContext av = new AutoRevisionContext(session_);
			try
			{
				Cursor = Cursors.WaitCursor;
				TelviniaXMLDocument doc = new TelviniaXMLDocument();
				doc.Load(ofd.FileName);
				av.CreateRevision("info.AutoRevXMLImportDescBefore", false, false);
				int n = session_.DataSource.ImportXML(doc, ImportModes.External);
				TEMessageBox.ShowInfo("frmMain.ImportTranslationFinished", Path.GetFileName(ofd.FileName), n);
			}
			catch (Exception ex)
			{
				ErrorManager.Write("Import translation file failed", ex);
				TEMessageBox.ShowError("frmMain.ImportTranslationError", ofd.FileName, ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			Notify(WindowInfo.DataChanged);
			UpdateMenus(m_activewindow);
		}

		private void HandleClickFileStatistics(object sender, EventArgs e)
		{
			if (session_.DataSource == null)
				return;
			frmStatistics dlg = new frmStatistics(session_);
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			if (dlg.ShowDialog(this) != DialogResult.Yes)
				return;

			// "Export": the statistics sheet of a project database
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = LanguageTexts.DefaultTexts.GetText("select.XLSXFiles") + "|*.xlsx";
			sfd.InitialDirectory = session_.UserSettings.LastDirectory;
			if (sfd.ShowDialog(this) != DialogResult.OK)
				return;
			ProgressWorker worker = new ProgressWorker(string.Format(LanguageTexts.DefaultTexts.GetText("progress.ExportXLS"), Path.GetFileName(sfd.FileName)), session_.DataSource);
			worker.DoWork = (_sender, _e) => { _e.Result = ExportStats(sfd.FileName, _sender as BackgroundWorker); };
			worker.WorkCompleted = (_sender, _e) =>
			{
				if (_e.Error != null)
				{
					ErrorManager.Write("Export statistics failed", _e.Error);
					TEMessageBox.ShowError("error.XLSExportError", sfd.FileName);
				}
				else if ((bool)_e.Result)
				{
					TEMessageBox.ShowInfo("info.XMLExportSuccess", Path.GetFileName(sfd.FileName));
				}
			};
			worker.DoWorkerAndWait(false);
		}

		private object UploadTranslationWorker(TelviniaXMLDocument doc, BackgroundWorker bw)
		{
			try
			{
				using (System.Net.WebClient client = new System.Net.WebClient())
				{
					client.Headers[System.Net.HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
					client.UploadString(doc.WorkflowServer, "PUT", doc.Document.OuterXml);
				}
				return null;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		#endregion

		#region database

		private void HandleClickDatabaseLogin(object sender, EventArgs e)
		{
			if (!Helpers.IsNetworkingLicensed())
			{
				TEMessageBox.ShowError("error.DatabaseLicenseNeeded");
				return;
			}
			session_.TEMaster = session_.DatabaseLogin();
			if (session_.TEMaster == null)
				return;
			session_.TaskRights = new TEMaster.TaskRights(session_.TEMaster.GetUserWithEffectiveRights(session_.Username, Guid.Empty, Guid.Empty), TEMaster.TaskType.Project);
			UpdateMenus(m_activewindow);
			UpdateStatusStrip();
		}

		private void HandleClickDatabaseLogout(object sender, EventArgs e)
		{
			DatabaseLogout();
		}

		/// <summary>
		/// Closes an open project database and leaves the server.
		/// </summary>
		private bool DatabaseLogout()
		{
			if (session_.DataSource is IDbDataSource && !CloseFile(false))
				return false;
			session_.TEMaster = null;
			session_.CurrentTask = null;
			session_.TaskRights = new TEMaster.TaskRights(null, TEMaster.TaskType.Project);
			UpdateMenus(m_activewindow);
			UpdateStatusStrip();
			return true;
		}

		private void HandleClickDatabaseOpen(object sender, EventArgs e)
		{
			if (session_.TEMaster == null)
				return;
			frmOpenDatabase dlg = new frmOpenDatabase(session_, frmOpenDatabase.Mode.Open);
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			if (dlg.ShowDialog(this) != DialogResult.OK)
				return;
			if (!CloseFile(false))
				return;
			OpenDB(dlg.DatabaseName, false);
		}

		private void HandleClickDatabaseCreate(object sender, EventArgs e)
		{
			if (session_.TEMaster == null)
				return;
			frmCreateDatabase dlg = new frmCreateDatabase(session_);
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			if (dlg.ShowDialog(this) != DialogResult.OK)
				return;
			// the open file's texts and languages go into the new project
			FileDataSource file = session_.DataSource as FileDataSource;
			if (file != null)
			{
				PostgreSQLDataSource db = new PostgreSQLDataSource(session_.TEMaster, dlg.DatabaseName);
				try
				{
					db.PrepareDatabase();
					db.Open(false);
					db.ImportData(file, file.EffSrcCul, file.EffTgtCul, dlg.ImportOptions.KeepNumbers, dlg.ImportOptions.CaseSensitive, dlg.ImportOptions.Compress, dlg.ImportOptions.CompressAmbiguous);
					SetCultures(db, file.EffSrcCul, null, file.EffTgtCul);
					db.IniObject.Save(false);
				}
				catch (Exception ex)
				{
					ErrorManager.Write("Creating database " + dlg.DatabaseName + " failed", ex);
					TEMessageBox.ShowError("error.CreateDatabase", dlg.DatabaseName, ex.Message);
					return;
				}
				finally
				{
					db.Close();
				}
			}
			if (!CloseFile(false))
				return;
			if (OpenDB(dlg.DatabaseName, false) && session_.DataSource.EffTgtCul != null)
				Notify(WindowInfo.AfterCreateTranslationDatabase);
		}

		private void HandleClickDatabaseDelete(object sender, EventArgs e)
		{
			if (session_.TEMaster == null)
				return;
			frmOpenDatabase dlg = new frmOpenDatabase(session_, frmOpenDatabase.Mode.Delete);
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			if (dlg.ShowDialog(this) != DialogResult.OK)
				return;
			string dbname = dlg.DatabaseName;
			if (TEMessageBox.ShowYesNoNoAsDefault("frmMain.DeleteDatabaseTitle", "frmMain.DeleteDatabase", dbname) != DialogResult.Yes)
				return;
			PostgreSQLDataSource open = session_.DataSource as PostgreSQLDataSource;
			if (open != null && open.DatabaseName == dbname && !CloseFile(false))
				return;
			try
			{
				if (!session_.TEMaster.DeleteDatabase("trans_" + dbname))
					TEMessageBox.ShowError("error.DeleteDatabase", dbname, "");
			}
			catch (Exception ex)
			{
				ErrorManager.Write("Deleting database failed", ex);
				TEMessageBox.ShowError("error.DeleteDatabase", dbname, ex.Message);
			}
		}

		private void HandleClickDatabaseRevisions(object sender, EventArgs e)
		{
			if (!(session_.DataSource is IDbDataSource))
				return;
			frmRevisions dlg = new frmRevisions(session_);
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			dlg.ShowDialog(this);
			Notify(WindowInfo.DataChanged);
		}

		private void HandleClickDatabaseBackup(object sender, EventArgs e)
		{
			if (!(session_.DataSource is IDbDataSource))
				return;
			frmDumpDatabase dlg = new frmDumpDatabase(session_);
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			dlg.TerminologyEnabled = session_.Terminologies != null && session_.Terminologies.Count > 0;
			dlg.TranslationMemoryEnabled = session_.TranslationMemory != null;
			if (dlg.ShowDialog(this) != DialogResult.OK)
				return;
			Cursor = Cursors.WaitCursor;
			try
			{
				BackupDatabase(dlg.BackupFile, dlg.Translations, dlg.Terminology, dlg.TranslationMemory);
				TEMessageBox.ShowInfo("info.XMLExportSuccess", dlg.BackupFile);
			}
			catch (Exception ex)
			{
				ErrorManager.Write("Backup failed", ex);
				TEMessageBox.ShowError("error.XMLExportError", dlg.BackupFile, ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void HandleClickDatabaseRestore(object sender, EventArgs e)
		{
			if (!(session_.DataSource is IDbDataSource))
				return;
			frmRestoreDatabase dlg = new frmRestoreDatabase(session_);
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			if (dlg.ShowDialog(this) != DialogResult.OK)
				return;
			Notify(WindowInfo.CancelEdit);
			Cursor = Cursors.WaitCursor;
			try
			{
				RestoreDatabase(dlg.BackupFile, dlg.Translations, dlg.Terminology, dlg.TranslationMemory);
			}
			catch (Exception ex)
			{
				ErrorManager.Write("Restore failed", ex);
				TEMessageBox.ShowError("error.GenericError", ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			Notify(WindowInfo.DataChanged);
		}

		/// <summary>
		/// Writes a backup file (.dtb): the header frmRestoreDatabase reads (identifier; number of texts and length
		/// of the translation XML; number of terminologies and length of their part; the project's name, length
		/// first; offset of the translation memory XML, 0 when left out), then the chosen parts: the project's
		/// translation XML, each terminology's XML (length first) and the translation memory's XML.
		/// </summary>
		private void BackupDatabase(string filename, bool translations, bool terminology, bool memory)
		{
			DataSourceBase ds = session_.DataSource;
			byte[] trans = translations ? XmlBytes(ds.GetXML().Document) : new byte[0];
			MemoryStream terms = new MemoryStream();
			BinaryWriter termwriter = new BinaryWriter(terms);
			int nterm = 0;
			if (terminology)
			{
				foreach (ITerminology term in session_.Terminologies)
				{
					term.GetTerminology(ds.EffSrcCul, ds.EffTgtCul);
					System.Xml.XmlElement martif = (System.Xml.XmlElement)term.GetXML();
					// the terminology's import keeps terms changed after this date
					martif.SetAttribute("exportdate", DateTime.Now.ToString("s"));
					byte[] data = XmlBytes(martif.OwnerDocument);
					termwriter.Write(data.Length);
					termwriter.Write(data);
					nterm++;
				}
			}
			byte[] tm = new byte[0];
			if (memory)
			{
				session_.TranslationMemory.Open();
				session_.TranslationMemory.GetTranslationMemory(ds.EffSrcCul, ds.EffTgtCul);
				tm = XmlBytes(session_.TranslationMemory.GetXML().TMXRoot.OwnerDocument);
			}
			byte[] name = Encoding.UTF8.GetBytes(ds.Filename);
			using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
			{
				writer.Write(Encoding.ASCII.GetBytes("DCCTEBACKUP"));
				writer.Write(translations ? ds.GetTextCount() : 0);
				writer.Write(trans.Length);
				writer.Write(nterm);
				writer.Write((int)terms.Length);
				writer.Write(name.Length);
				writer.Write(name);
				int offset = (int)writer.BaseStream.Position + 4 + trans.Length + (int)terms.Length;
				writer.Write(memory ? offset : 0);
				writer.Write(trans);
				writer.Write(terms.ToArray());
				writer.Write(tm);
			}
		}

		/// <summary>
		/// Reads the chosen parts of a backup file (BackupDatabase) back into the open project, its terminologies
		/// (in their order) and its translation memory.
		/// </summary>
		private void RestoreDatabase(string filename, bool translations, bool terminology, bool memory)
		{
			DataSourceBase ds = session_.DataSource;
			using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
			{
				reader.ReadBytes("DCCTEBACKUP".Length);
				reader.ReadInt32();
				int translength = reader.ReadInt32();
				int nterm = reader.ReadInt32();
				reader.ReadInt32();
				reader.ReadBytes(reader.ReadInt32());
				int offset = reader.ReadInt32();
				byte[] trans = reader.ReadBytes(translength);
				if (translations)
				{
					TelviniaXMLDocument doc = new TelviniaXMLDocument();
					doc.Load(LoadXml(trans));
					ds.GetTranslations();
					ds.ImportXML(doc, ImportModes.External);
				}
				for (int i = 0; i < nterm; i++)
				{
					byte[] data = reader.ReadBytes(reader.ReadInt32());
					if (!terminology || i >= session_.Terminologies.Count)
						continue;
					ITerminology term = session_.Terminologies.ElementAt(i);
					term.GetTerminology(ds.EffSrcCul, ds.EffTgtCul);
					term.ImportXML(LoadXml(data).DocumentElement, ImportModes.External);
					Notify(WindowInfo.ContentChanged); // the terminology window lists the restored terms
				}
				if (memory && offset > 0 && session_.TranslationMemory != null)
				{
					reader.BaseStream.Seek(offset, SeekOrigin.Begin);
					TMXDocument doc = new TMXDocument();
					doc.Load(LoadXml(reader.ReadBytes((int)(reader.BaseStream.Length - offset))));
					session_.TranslationMemory.Open();
					session_.TranslationMemory.GetTranslationMemory(ds.EffSrcCul, ds.EffTgtCul);
					session_.TranslationMemory.ImportXML(doc);
					Notify(WindowInfo.AfterOpenTranslationMemory); // the completion reads the restored memory
				}
			}
		}

		private static byte[] XmlBytes(System.Xml.XmlDocument doc)
		{
			MemoryStream stream = new MemoryStream();
			doc.Save(stream);
			return stream.ToArray();
		}

		private static System.Xml.XmlDocument LoadXml(byte[] data)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(new MemoryStream(data));
			return doc;
		}

		private void HandleClickDatabaseAdmin(object sender, EventArgs e)
		{
			if (!(session_.DataSource is IDbDataSource))
				return;
			frmDatabaseAdministration dlg = new frmDatabaseAdministration(session_);
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			dlg.ShowDialog(this);
		}

		private void HandleClickToolsUserAdministration(object sender, EventArgs e)
		{
			if (session_.TEMaster == null)
				return;
			frmUserAdministration dlg = new frmUserAdministration(session_);
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			dlg.ShowDialog(this);
		}

		#endregion

		#region view and tools

		private void ToggleWindow(Window window, ToolStripMenuItem item, DockState state)
		{
			if (window.Visible && window.DockPanel != null && !window.IsHidden)
			{
				window.Hide();
				item.Checked = false;
			}
			else
			{
				if (window.DockPanel == null)
					window.Show(m_dockPanelMain, state);
				else
					window.Show();
				item.Checked = true;
			}
		}

		private void HandleClickViewTerminologyContextWindow(object sender, EventArgs e)
		{
			ToggleWindow(m_wndTerminologyContext, mnuViewTerminologyContextWindow, DockState.DockRight);
		}

		private void HandleClickViewTranslationMemoryContext(object sender, EventArgs e)
		{
			ToggleWindow(m_wndTranslationMemoryContext, mnuViewTranslationMemoryContext, DockState.DockBottom);
		}

		private void HandleClickViewCompressionInfo(object sender, EventArgs e)
		{
			ToggleWindow(m_wndCompressionInfo, mnuViewCompressionInfo, DockState.DockBottom);
		}

		private void HandleClickViewAutoTranslation(object sender, EventArgs e)
		{
			ToggleWindow(m_wndAutoTranslationContext, mnuViewAutoTranslation, DockState.DockBottom);
		}

		private void HandleClickViewExpandCell(object sender, EventArgs e)
		{
			ToggleWindow(m_wndExpanded, mnuViewExpandCell, DockState.DockBottom);
		}

		private void HandleClickViewMessages(object sender, EventArgs e)
		{
			ToggleWindow(m_wndMessages, mnuViewMessages, DockState.DockBottom);
		}

		private void HandleClickViewContent(object sender, EventArgs e)
		{
			ToggleWindow(m_wndContextContent, mnuViewContextContent, DockState.DockRight);
		}

		private void HandleClickViewContextLinks(object sender, EventArgs e)
		{
			ToggleWindow(m_wndContextLinks, mnuViewContextLinks, DockState.DockRight);
		}

		private void HandleClickViewRevisionContext(object sender, EventArgs e)
		{
			ToggleWindow(m_wndRevisionContext, mnuViewRevisionContext, DockState.DockBottom);
		}

		private void HandleClickToolsOptions(object sender, EventArgs e)
		{
			List<Cul> langs = new List<Cul>();
			foreach (Cul c in LanguageTexts.DefaultTexts.Cultures)
				langs.Add(c);
			frmOptions dlg = new frmOptions(langs.ToArray(), Helpers.IsNetworkingLicensed(), session_);
			LanguageTexts.DefaultTexts.LocalizeControls(dlg, dlg.Name);
			if (dlg.ShowDialog(this) != DialogResult.OK)
				return;
			// the dialog shows the settings; what the user chose goes back into them
			TEUserSettings settings = session_.UserSettings;
			if (dlg.MenuLanguage != null)
				settings.UILanguage = dlg.MenuLanguage.cul;
			settings.EnableRTLInput = dlg.EnableRTL;
			settings.ActivateIME = dlg.ActivateIME;
			settings.ValidateLanguages = dlg.ValidateLanguages;
			settings.AutoRowHeight = dlg.AutoRowHeight;
			settings.RowHeightLines = dlg.RowHeightLines;
			settings.ShowCompressedNumbers = dlg.ShowCompressedNumbers;
			settings.ActivateTargetHighlight = dlg.ActivateTargetHighlight;
			settings.HighlightColor = dlg.HighlightColor;
			settings.SpellCheckDictionaryPath = dlg.SpellCheckDictionaryPath;
			settings.SpellCheckUserDictionaryPath = dlg.SpellCheckUserDictionaryPath;
			settings.ActivateSpellCheck = dlg.ActivateSpellCheck;
			settings.AutosaveInterval = dlg.AutosaveInterval;
			settings.CheckForUpdates = dlg.CheckForUpdates;
			settings.PGDumpPath = dlg.PGDumpPath;
			settings.BackupFiles = dlg.BackupFiles;
			settings.BackupFilesFormat = dlg.BackupFileFormat;
			settings.CloseOnExitButton = dlg.CloseOnExitButton;
			settings.GoogleAPIkey = dlg.GoogleAPIkey;
			settings.DeeplAPIkey = dlg.DeeplAPIkey;
			settings.TermMatchOption = dlg.matchTermChoice;
			settings.AutoRevision = dlg.AutorevisionState.ToString();
			settings.AutoCompletionEnabled = dlg.AutoCompletionEnabled.ToString();
			if (Helpers.IsNetworkingLicensed())
				settings.Servers = dlg.Servers;
			session_.UserSettings.Save();
			if (session_.UserSettings.UILanguage != null)
			{
				try
				{
					LanguageTexts.DefaultTexts.SetLanguage(session_.UserSettings.UILanguage.Name);
					LanguageTexts.DefaultTexts.LocalizeControls(this, "frmMain");
				}
				catch (ArgumentException)
				{
				}
			}
			Notify(WindowInfo.GlobalSettingsChanged);
			UpdateMenus(m_activewindow);
		}

		/// <summary>
		/// Layout 1: translations, terminology and translation memory context.
		/// </summary>
		private void HandleClickViewLayout1(object sender, EventArgs e)
		{
			ApplyLayout(m_wndTerminologyContext, m_wndTranslationMemoryContext);
		}

		/// <summary>
		/// Layout 2: translations with the expanded cell, terminology and translation memory context.
		/// </summary>
		private void HandleClickViewLayout2(object sender, EventArgs e)
		{
			ApplyLayout(m_wndExpanded, m_wndTerminologyContext, m_wndTranslationMemoryContext);
		}

		/// <summary>
		/// Layout 3: translations and translation memory context.
		/// </summary>
		private void HandleClickViewLayout3(object sender, EventArgs e)
		{
			ApplyLayout(m_wndTranslationMemoryContext);
		}

		/// <summary>
		/// Layout 4: translations and terminology context.
		/// </summary>
		private void HandleClickViewLayout4(object sender, EventArgs e)
		{
			ApplyLayout(m_wndTerminologyContext);
		}

		private void ApplyLayout(params Window[] shown)
		{
			if (session_.DataSource == null)
				return;
			m_suspendactivecontentchange = true;
			m_dockPanelMain.SuspendLayout(true);
			ClearDockWindows();
			ShowDefaultLayout(new List<Window>(shown));
			m_dockPanelMain.ResumeLayout(true, true);
			SendAutoHideStripBack();
			m_suspendactivecontentchange = false;
			m_wndTranslation.Activate();
			UpdateViewChecks();
		}

		/// <summary>
		/// The auto-hide strip spans the whole dock panel under Mono: behind the docked windows
		/// it no longer covers them.
		/// </summary>
		private void SendAutoHideStripBack()
		{
			foreach (Control c in m_dockPanelMain.Controls)
			{
				if (c is AutoHideStripBase)
					c.SendToBack();
			}
		}

		/// <summary>
		/// Shows the dock windows in the user's last layout, else in the default one.
		/// </summary>
		private void ShowDockWindows()
		{
			m_suspendactivecontentchange = true;
			ClearDockWindows();
			m_dockPanelMain.Visible = true; // before the windows are shown: on a hidden panel DockPanelSuite leaves a document behind another one visible
			bool loaded = false;
			MemoryStream layout = session_.UserSettings.DockingLayout;
			if (layout != null && layout.Length > 0)
			{
				try
				{
					layout.Position = 0;
					m_dockPanelMain.LoadFromXml(new MemoryStream(layout.ToArray()), GetContentFromPersistString);
					loaded = m_wndTranslation.DockPanel != null;
				}
				catch (Exception ex)
				{
					ErrorManager.Write("Docking layout could not be restored", ex);
					ClearDockWindows();
				}
			}
			if (!loaded)
				ShowDefaultLayout(new List<Window>(new Window[] { m_wndTerminologyContext, m_wndTranslationMemoryContext, m_wndMessages }));
			else // the saved layout holds the terminology and memory windows of the project it was saved with
			{
				ShowIfPresent(m_wndTerminology, session_.Terminologies.Count > 0);
				ShowIfPresent(m_wndTranslationMemory, session_.TranslationMemory != null);
			}
			foreach (Window w in DockWindows) // under Mono a window shown before in this run comes back to its pane on screen though hidden, and showing it then raises no VisibleChanged: shown and hidden once, the click on its tab is seen as at the first start
			{
				if (w.Pane != null && w.Pane.ActiveContent != w)
				{
					w.Visible = true;
					w.Visible = false;
				}
			}
			m_toolstripMain.ContentPanel.PerformLayout();
			SendAutoHideStripBack();
			m_suspendactivecontentchange = false;
			UpdateViewChecks();
		}

		private void ShowIfPresent(Window w, bool present)
		{
			if (!present)
				w.DockPanel = null;
			else if (w.DockPanel == null)
				w.Show(m_dockPanelMain, DockState.Document);
		}

		private void ShowDefaultLayout(List<Window> shown)
		{
			m_wndTranslation.Show(m_dockPanelMain, DockState.Document);
			ShowIfPresent(m_wndTerminology, session_.Terminologies.Count > 0);
			ShowIfPresent(m_wndTranslationMemory, session_.TranslationMemory != null);
			if (shown.Contains(m_wndExpanded))
				m_wndExpanded.Show(m_dockPanelMain, DockState.DockBottom);
			if (shown.Contains(m_wndTerminologyContext))
				m_wndTerminologyContext.Show(m_dockPanelMain, DockState.DockRight);
			if (shown.Contains(m_wndTranslationMemoryContext))
				m_wndTranslationMemoryContext.Show(m_dockPanelMain, DockState.DockBottom);
			if (shown.Contains(m_wndMessages))
				m_wndMessages.Show(m_dockPanelMain, DockState.DockBottom);
		}

		private void UpdateViewChecks()
		{
			mnuViewExpandCell.Checked = IsShown(m_wndExpanded);
			mnuViewTerminologyContextWindow.Checked = IsShown(m_wndTerminologyContext);
			mnuViewTranslationMemoryContext.Checked = IsShown(m_wndTranslationMemoryContext);
			mnuViewAutoTranslation.Checked = IsShown(m_wndAutoTranslationContext);
			mnuViewContextLinks.Checked = IsShown(m_wndContextLinks);
			mnuViewContextContent.Checked = IsShown(m_wndContextContent);
			mnuViewCompressionInfo.Checked = IsShown(m_wndCompressionInfo);
			mnuViewRevisionContext.Checked = IsShown(m_wndRevisionContext);
			mnuViewMessages.Checked = IsShown(m_wndMessages);
		}

		private static bool IsShown(Window w)
		{
			return w.DockPanel != null && !w.IsHidden;
		}

		/// <summary>
		/// Takes every dock window out of the dock panel.
		/// </summary>
		private void ClearDockWindows()
		{
			foreach (Window w in DockWindows)
			{
				if (w.DockPanel != null)
					w.DockPanel = null;
			}
			m_activewindow = null;
			lastActiveWindow = null;
		}

		#endregion

		#region status strip

		private void UpdateStatusStrip()
		{
			DataSourceBase ds = session_.DataSource;
			Window w = m_activewindow ?? m_wndTranslation;
			if (ds == null)
			{
				tssLabelRecords.Text = "";
				tssLabelFilter.Text = "";
				tssLabelDBType.Text = "";
				tssLabelCursor.Text = "";
				tssLabelMaxLen.Text = "";
				tssLabelCurLen.Text = "";
				tssLabelSelLen.Text = "";
			}
			else
			{
				tssLabelRecords.Text = string.Format(LanguageTexts.DefaultTexts.GetText("frmMain.StatusRecords"), w.RecordCount, w.TotalRecords);
				tssLabelFilter.Text = w.FilterCount > 0 ? string.Format(LanguageTexts.DefaultTexts.GetText("frmMain.StatusFilter"), w.FilterCount) : "";
				tssLabelDBType.Text = Helpers.GetApplicationTypeFullName(ds.ApplicationType);
			}
			tssLabelUser.Text = session_.Username ?? "";
			tssLabelTask.Text = session_.CurrentTask != null ? session_.CurrentTask.TaskName : "";
		}

		#endregion

		#region IME

		/// <summary>
		/// Switches the input method helper to the one of the column's language; without the helper
		/// process (IME\DCCIME.exe) nothing happens.
		/// </summary>
		private void SwitchIMEForColumn(DataGridViewColumn column)
		{
			if (!session_.UserSettings.ActivateIME || column == null || session_.DataSource == null)
				return;
			Cul culture = Helpers.GetCultureFromTranslationColumn(column);
			if (culture == null)
				return;
			if (m_imeprocess == null || m_imeprocess.HasExited)
			{
				string exe = Path.Combine(Path.Combine(Application.StartupPath, IMEConstants.IME_DIRECTORY), IMEConstants.IME_EXECUTABLE);
				if (!File.Exists(exe))
					return;
				try
				{
					m_imeprocess = Process.Start(exe, IMEConstants.IME_ARGUMENTS);
					m_timerIME = new System.Windows.Forms.Timer();
					m_timerIME.Interval = 5000;
					m_timerIME.Tick += (s, a) => SendDCCIMEMessage(IMEConstants.IME_MSG_M91KEEPALIVE, 0);
					m_timerIME.Start();
				}
				catch (Exception ex)
				{
					ErrorManager.Write("IME helper could not be started", ex);
					m_imeprocess = null;
					return;
				}
			}
			IMEConstants.IME_INPUT_METHOD im = IMEConstants.IME_INPUT_METHOD.M9ImLatin;
			switch (culture.TwoLetterISOLanguageName)
			{
				case "zh": im = culture.Name.EndsWith("TW") ? IMEConstants.IME_INPUT_METHOD.M9ImZhuyin : IMEConstants.IME_INPUT_METHOD.M9ImPinyin; break;
				case "ja": im = IMEConstants.IME_INPUT_METHOD.M9ImRomanji; break;
				case "ko": im = IMEConstants.IME_INPUT_METHOD.M9ImHangulHanja; break;
				case "ru":
				case "uk":
				case "bg": im = IMEConstants.IME_INPUT_METHOD.M9ImCyrillic; break;
				case "th": im = IMEConstants.IME_INPUT_METHOD.M9ImThaiKedmanee; break;
			}
			SendDCCIMEMessage(IMEConstants.IME_MSG_M91IM, (int)im);
		}

		private void SendDCCIMEMessage(WindowsMessages msg, int param)
		{
			if (m_imeprocess == null || m_imeprocess.HasExited)
				return;
			try
			{
				Win32Helpers.SendMessage(m_imeprocess.MainWindowHandle, msg, param, IntPtr.Zero);
			}
			catch (Exception ex)
			{
				ErrorManager.Write("IME helper not reachable", ex);
			}
		}

		private void StopTELVINIAIme()
		{
			if (m_timerIME != null)
			{
				m_timerIME.Dispose();
				m_timerIME = null;
			}
			if (m_imeprocess != null && !m_imeprocess.HasExited)
				SendDCCIMEMessage(WindowsMessages.CLOSEDCCIME, 0);
			m_imeprocess = null;
		}

		#endregion
	}
}
