/*
 * Carries the main form's startup and coordination logic. It handles command-line opening of
 * files, control files and databases, closing the splash screen, and the update notice. It
 * validates and records task completion, including propagating statistics to sibling tasks. It
 * keeps docked tool windows alive by hiding them instead of closing, tracks the active window, and
 * restores layouts by persist string. Background workers run with the UI locked while messages are
 * pumped. The form is both subject and observer, relaying window notifications, and it defines
 * which menu entries each licensed program style shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Telvinia.Data;
using Telvinia.Diagnostics;
using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.IO.Stream;
using Telvinia.TE.ApplicationSettings;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;
using Telvinia.TE.LicenseCheck;
using Telvinia.TE.XML;
using Telvinia.TE.DataSource;

using WeifenLuo.WinFormsUI.Docking;

namespace TranslationEditor3 {
	public partial class frmMain : Form, ISubject, IObserver {
		/// <summary>
		/// Handles the command line in two passes. The first collects credentials from anywhere in
		/// the list. The second acts on the first recognised option or existing file path and then
		/// stops. Index 0 is skipped because GetCommandLineArgs returns the program path first.
		/// </summary>
		private void ParseArguments() {
			string pw=null;
			string user=null;
			List<string> argslist=new List<string>();
			
			foreach (string arg in System.Environment.GetCommandLineArgs()) {
				argslist.Add(arg);
			}
			
			// parse username && password if defined (needed for database operations when target database has networking enabled)
			for (int i = 1; i < argslist.Count; ++i) {
				// A flag counts only when a non-empty value follows it; if a flag is repeated, the
				// last occurrence wins.
				if (argslist[i].Equals("-username") && i + 1 < argslist.Count && !string.IsNullOrEmpty(argslist[i + 1])) {
					user = argslist[i + 1];
				}
				if (argslist[i].Equals("-password") && i + 1 < argslist.Count && !string.IsNullOrEmpty(argslist[i + 1])) {
					pw = argslist[i + 1];
				}
			}
			
			for (int i = 1; i < argslist.Count; ++i) {
				
				// Each branch below breaks after handling its argument, so at most one open action
				// runs per start.
				if (argslist[i] == "-ctrl" && i + 1 < argslist.Count) {
					m_wndTranslation.Focus();
					ReadControlFile(argslist[i + 1]);
					break;
				}
				
				if (argslist[i] == "-openfile" && i + 1 < argslist.Count) {
					m_wndTranslation.Focus();
					OpenFile(argslist[i + 1]);
					break;
				}

				// The value is a database spec that StringOps splits into a database name, host
				// and port. A syntax error there reports the whole command line.
				if (argslist[i] == "-opendb" && i + 1 < argslist.Count) {
					try {
						if (!Helpers.IsNetworkingLicensed()) {
							CloseSplash();
							TEMessageBox.ShowError("error.DatabaseLicenseNeeded");
							break;
						}
						
						m_wndTranslation.Focus();

						// retrieve database name, hostname and port
						string dbname, host, hostport;
						int port;
						try {
							StringOps.GetDBHostPort(argslist[i + 1],
							                                  out dbname, out host, out port);
							hostport = host + ":" + port;
						} catch (ArgumentException) {
							CloseSplash();
							TEMessageBox.ShowError("error.GenericError", "Syntax error in command line:\n" + Environment.CommandLine);
							break;
						}
						
						// An existing master connection is reused only when it points at the same
						// host:port string; otherwise a new login is made with any credentials
						// from the command line.
						if (session_.TEMaster == null || (session_.TEMaster!=null &&
						                                  session_.TEMaster.ServerPort!=hostport)) {
							CloseSplash();

							session_.TEMaster = session_.DatabaseLogin(hostport, true, false, user, pw, true);
						}
						
						if (session_.TEMaster == null) {
							// either not logged in, or something wrong with the path? either way, no return.
							break;
						}
						
						// if dbname exists, open it. else error.
						if (session_.TEMaster.TranslationDatabaseExists(dbname)) {
							// Opening a database from the command line grants project-level rights
							// computed for the user with empty task identifiers. Menus are
							// refreshed with these rights before OpenDB runs.
							session_.TaskRights = new TEMaster.TaskRights(
								session_.TEMaster.GetUserWithEffectiveRights(session_.Username, Guid.Empty, Guid.Empty),
								TEMaster.TaskType.Project
							);
							UpdateMenuStates(null);
							
							OpenDB(dbname,true);
						} else {
							CloseSplash();
							TEMessageBox.ShowError("error.DBNotFound",argslist[i+1]);
						}
					} catch (Exception ex) {
						CloseSplash();
						TEMessageBox.ShowError("error.GenericError",ex.Message);
						ErrorManager.Write(ex);
					}
					break;
				}

				// Any other argument that names an existing file is opened as a file; unknown
				// flags and missing paths are passed over.
				if (File.Exists(argslist[i])) {
					m_wndTranslation.Focus();
					OpenFile(argslist[i]);
					break;
				}
			}
		}
		
		/// <summary>
		/// Brings the main form to the foreground and repositions it in the window stack relative
		/// to its neighbour, so it stays visible when the splash closes.
		/// </summary>
		private void ZOrder() {
			int nextW2 = (int)GetNextWindow(this.Handle, 3);
			SetForegroundWindow(this.Handle);
			SetWindowPos((int)this.Handle, nextW2, 0, 0, 0, 0, 19);
		}

		/// <summary>
		/// Does nothing when no splash is open, so it can be called before every message box
		/// without checking first.
		/// </summary>
		private void CloseSplash() {
			if (!frmSplash.IsOpen) {
				return;
			}
			
			ZOrder();
			frmSplash.CloseForm();
		}

		/// <summary>
		/// Fired when the update check finishes. It prompts only when the check succeeded and the
		/// server version is strictly newer than the running product version, for example 3.1
		/// against 3.2.
		/// </summary>
		private void check_UpdateInfoAvailable(object sender, EventArgs e) {
			UpdateCheck uc = sender as UpdateCheck;
			Version version = new Version(Application.ProductVersion);

			if (uc.CheckAvailable && version < uc.ServerVersion)
			{
				CloseSplash();

				TEMessageBox.ShowInfo("info.MessageUpdateAvailable");
				frmVersionCheck frmVC = new frmVersionCheck();
				frmVC.Add(this);
				frmVC.StartPosition = FormStartPosition.CenterScreen;
				frmVC.ShowDialog();
			}
		}
		
		/// <summary>
		/// Moves the current task to a new state. Finishing runs a per-task-type gate; a warning
		/// there returns without any change being stored. The state goes to the master database
		/// when logged in, or into an XML data source for the Tms application type. After a
		/// successful finish, the form may upload and then close.
		/// </summary>
		private void SetTaskState(TEMaster.TaskState state) {
			if (session_.CurrentTask == null) {
				// no task open
				return;
			}

			if (session_.TaskRights.TaskType == TEMaster.TaskType.Project || session_.TaskRights.TaskType == TEMaster.TaskType.Project) {
				// regular project: task button always disabled
				return;
			}

			try {
				TEMaster.Task task=null;
				bool dbLoggedIn=false;
				
				// Without a master connection, task stays null and the database-only steps below
				// are skipped.
				if (session_.TEMaster != null) {
					task = session_.TEMaster.GetTask(session_.CurrentTask.Id);
					dbLoggedIn=true;
				}

				if (state == TEMaster.TaskState.Finished) {
					int total;
					string codename;
					string trim;
					
					switch (session_.TaskRights.TaskType) {
							// A finished translation copies its total text length to the project's
							// correction, revision and central QA tasks, so those start with
							// matching totals.
							case TEMaster.TaskType.Translation:
								// make sure stats of final translation task are updated
								if (dbLoggedIn) {
									total = m_wndTranslation.Translationcache.TotalLength;
									List<TEMaster.Task> projtasks=session_.TEMaster.GetProjectTasks(task.ProjectId);
									foreach (TEMaster.Task t in projtasks) {
										TEMaster.TaskDefinition def = session_.TEMaster.GetTaskDefinition(t.TaskDefinitionId);
										if (def != null) {
											switch ((TEMaster.TaskType)def.TaskStep) {
												case TEMaster.TaskType.Correction:
												case TEMaster.TaskType.Revision:
												case TEMaster.TaskType.CentralQA:
													t.TextNTotal = total;
													session_.TEMaster.UpdateTask(t);
													break;
												default:
												break;
											}
										}
									}
									task.TextNTotal = total;
								}
								break;
							// Term totals and translated counts are summed over all open
							// terminologies and written to the project's terminology translation
							// tasks. Only the total is stored on the current task.
							case TEMaster.TaskType.TerminologyCreation:
								if (dbLoggedIn) {
									int tot = 0;
									int done = 0;
									foreach (ITerminology term in session_.Terminologies) {
										tot += term.GetTermCount();
										done += term.GetTranslatedTermCount();
									}
									List<TEMaster.Task> projtasks=session_.TEMaster.GetProjectTasks(task.ProjectId);
									foreach (TEMaster.Task t in projtasks) {
										TEMaster.TaskDefinition def = session_.TEMaster.GetTaskDefinition(t.TaskDefinitionId);
										if (def!=null && def.TaskStep==(int)TEMaster.TaskType.TerminologyTranslation) {
											t.TextNTotal=tot;
											t.TextNDone=done;
											session_.TEMaster.UpdateTask(t);
										}
									}
									task.TextNTotal=tot;
								}
								break;
							// Finishing is refused while any terminology still has untranslated
							// entries.
							case TEMaster.TaskType.TerminologyTranslation:
								foreach (ITerminology term in session_.Terminologies) {
									if (!term.AllEntriesTranslated()) {
										TEMessageBox.ShowWarning("task.TermNotFullyTranslated");
										return;
									}
								}
								break;
							// Rows are checked in the column named "editstate|" plus the target
							// culture. Every row must be Translated or Approved, and the first
							// other state stops the finish.
							case TEMaster.TaskType.Correction:
								codename = "editstate|" + session_.DataSource.EffTgtCul;
								string trans = Enum.GetName(typeof(TEMaster.EditState), TEMaster.EditState.Translated);
								string review = Enum.GetName(typeof(TEMaster.EditState), TEMaster.EditState.Approved);
								foreach (DataRow row in m_wndTranslation.Translationcache.Rows) {
									trim = row[codename].ToString();
									if (trim != trans && trim != review) {
										TEMessageBox.ShowWarning("task.TranslationsIncomplete");
										return;
									}
								}
								break;
							case TEMaster.TaskType.Revision:
							case TEMaster.TaskType.CentralQA:
								codename = "editstate|" + session_.DataSource.EffTgtCul;
								string app = Enum.GetName(typeof(TEMaster.EditState), TEMaster.EditState.Approved);
								string rej = Enum.GetName(typeof(TEMaster.EditState), TEMaster.EditState.NeedsCorrection);
								// tnd counts rows not marked NeedsCorrection. For example, 10 rows
								// with 2 rejected give tnd 8, rejected true and approved false.
								int tnd = 0;
								bool rejected=false;
								bool approved=true;
								foreach (DataRow row in m_wndTranslation.Translationcache.Rows) {
									++tnd;
									if (row[codename].ToString() == rej) {
										--tnd;
										rejected=true;
										approved=false;
									} else if (row[codename].ToString()!=app) {
										approved=false;
									}
								}

								// A rejection while logged in sends the previous task back. Its
								// finish date is cleared, its done count becomes tnd, its state
								// becomes Problem, and the form closes. Without a login, the flow
								// continues and stops at the not-approved warning.
								if (rejected) {
									if (dbLoggedIn) {
										TEMaster.Task prev = session_.TEMaster.GetPreviousTask(task.Id);
										if (prev != null) {
											prev.FinishDate = null;
											prev.TextNDone = tnd;
											prev.TaskState = TEMaster.TaskState.Problem;
											session_.TEMaster.UpdateTask(prev);
											Close();
										}
										return;
									}
								}

								// Central QA additionally requires the translation window to
								// confirm that its required QA filters were run.
								if (session_.TaskRights.TaskType == TEMaster.TaskType.CentralQA && !m_wndTranslation.RequiredQAFiltersExecuted()) { 
									TEMessageBox.ShowWarning("task.MissingQAFilters");
									return;
								}
								
								if (!approved) {
									TEMessageBox.ShowWarning("task.TranslationsNotApproved");
									return;
								}
							
								break;
					}

					if (task != null) {
						task.FinishDate = DateTime.Now;
					}
				}

				// The database path stores the new state on the task fetched at the start; the
				// offline path only touches XML data sources of the Tms type.
				if (dbLoggedIn) {
					task.TaskState = state;
					session_.TEMaster.UpdateTask(task);
				} else if (session_.DataSource.ApplicationType == ApplicationType.Tms) {
					((TelviniaXMLDataSource)session_.DataSource).TaskState = state;
				}
			} catch (Exception ex) {
				ErrorManager.Write(ex);
				TEMessageBox.ShowError("error.GenericError", "Failed to update the _taskid:\n" + ex.ToString());
				return;
			}

			// The condition short-circuits. With a master connection, the upload question is
			// skipped. Without one, declining the upload continues, while accepting it makes the
			// finish depend on UploadTranslations succeeding. A failed upload returns without the
			// finish question.
			if (state == TEMaster.TaskState.Finished) {
				// DB present?? If not, offer option to upload finished translations.
				if (session_.TEMaster != null || TEMessageBox.ShowYesNo("task.UploadShort", "task.UploadLong") != DialogResult.Yes || UploadTranslations()) {
					if (TEMessageBox.ShowYesNo("task.FinishShort", "task.FinishLong") == DialogResult.No)
						return;

					Close();
				}
			}
		}
		
		/// <summary>
		/// Keeps docked tool windows alive: any close other than an application exit is cancelled.
		/// Known windows are hidden instead and their view menu item unchecked, so the same
		/// instance can be shown again. Other senders stay open.
		/// </summary>
		private void HandlePanelWindowClosing(object sender, FormClosingEventArgs e) {
			if (e.CloseReason == CloseReason.ApplicationExitCall) {
				return;
			}

			e.Cancel = true;

			if (sender is Windows.WindowExpanded) {
				m_wndExpanded.Hide();
				mnuViewExpandCell.Checked = false;
				
			} else if (sender is Windows.WindowTerminologyContext) {
				m_wndTerminologyContext.Hide();
				mnuViewTerminologyContextWindow.Checked = false;

			} else if (sender is Windows.WindowContextLinks) {
				m_wndContextLinks.Hide();
				mnuViewContextLinks.Checked = false;

			} else if (sender is Windows.WindowTranslationMemoryContext) {
				m_wndTranslationMemoryContext.Hide();
				mnuViewTranslationMemoryContext.Checked = false;

			} else if (sender is Windows.WindowAutoTranslationContext) {
				m_wndAutoTranslationContext.Hide();
				mnuViewAutoTranslation.Checked = false;

			} else if (sender is Windows.WindowCompressionInfo) {
				m_wndCompressionInfo.Hide();
				mnuViewCompressionInfo.Checked = false;

			} else if (sender is Windows.WindowMessages) {
				m_wndMessages.Hide();
				mnuViewMessages.Checked = false;

			} else if (sender is Windows.WindowContextContent) {
				m_wndContextContent.Hide();
				mnuViewContextContent.Checked = false;

			} else if (sender is Windows.WindowRevisionContext) {
				m_wndRevisionContext.Hide();
				mnuViewRevisionContext.Checked = false;

			}
		}

		/// <summary>
		/// Tracks the active document window. A switch happens only for a window that can be
		/// activated and is not already active. Observers are notified and menus updated before
		/// m_activewindow changes, so those steps still see the previous window there.
		/// </summary>
		private void HandleDockPanelActiveContentChanged(object sender, EventArgs e) {
			// Prevent changing while initializing
			if (m_suspendactivecontentchange) {
				return;
			}

			// under Mono DockPanelSuite tracks no focus (its ActiveContent stays null): a window shown in its pane, its tab chosen, is the active one
			IDockContent active = m_dockPanelMain.ActiveContent ?? (sender is Windows.Window && ((Windows.Window)sender).Visible ? (IDockContent)sender : null);
			if (active is Windows.Window) {
				Windows.Window wnd = (Windows.Window)active;

				// The first time a window is seen, the current active window becomes the previous
				// one, so handleActivated has a value to compare with.
				if (lastActiveWindow == null) {
					lastActiveWindow = m_activewindow;
				}

				// Only change if new window can be activated
				if (wnd.CanActivate && wnd != m_activewindow) {
					lastActiveWindow = m_activewindow;
					Notify(WindowInfo.ActivateWindow, wnd);
					UpdateMenus(wnd);
					m_activewindow = wnd;
					UpdateStatusStrip();
				}
			}
		}

		/// <summary>
		/// Maps a saved layout entry back to the existing window instance. Any namespace prefix is
		/// stripped, so "A.B.WindowMessages" becomes "WindowMessages", and that is compared with
		/// each window's persist string.
		/// </summary>
		private IDockContent GetContentFromPersistString(string persistString) {
			if (persistString.Contains(".")) {
				persistString = persistString.Substring(persistString.LastIndexOf('.') + 1);
			}
			
			// Do a comparison of the type name and the name that we expect
			if (persistString == m_wndTranslation.DockHandler.GetPersistStringCallback()) {
				return m_wndTranslation;
			} else if (persistString == m_wndTerminology.DockHandler.GetPersistStringCallback()) {
				return m_wndTerminology;
			} else if (persistString == m_wndTranslationMemory.DockHandler.GetPersistStringCallback()) {
				return m_wndTranslationMemory;
			} else if (persistString == m_wndContextInformation.DockHandler.GetPersistStringCallback()) {
				return m_wndContextInformation;
			} else if (persistString == m_wndTranslationMemoryContext.DockHandler.GetPersistStringCallback()) {
				return m_wndTranslationMemoryContext;
			} else if (persistString == m_wndTerminologyContext.DockHandler.GetPersistStringCallback()) {
				return m_wndTerminologyContext;
			} else if (persistString == m_wndContextContent.DockHandler.GetPersistStringCallback()) {
				return m_wndContextContent;
			} else if (persistString == m_wndExpanded.DockHandler.GetPersistStringCallback()) {
				return m_wndExpanded;
			} else if (persistString == m_wndMessages.DockHandler.GetPersistStringCallback()) {
				return m_wndMessages;
			} else if (persistString == m_wndAutoTranslationContext.DockHandler.GetPersistStringCallback()) {
				return m_wndAutoTranslationContext;
			} else if (persistString == m_wndCompressionInfo.DockHandler.GetPersistStringCallback()) {
				return m_wndCompressionInfo;
			} else if (persistString == m_wndContextLinks.DockHandler.GetPersistStringCallback()) {
				return m_wndContextLinks;
			} else if (persistString == m_wndRevisionContext.DockHandler.GetPersistStringCallback()) {
				return m_wndRevisionContext;
			} else {
				// An unknown name throws, which aborts loading the saved layout.
				throw new ApplicationException("Error loading layout from file.");
			}
		}
		
		/// <summary>
		/// Decides whether a recent-files entry can still be offered. Entries with the
		/// database-connection suffix depend on the networking license; anything else must exist as
		/// a file.
		/// </summary>
		private bool ValidateRecentFile(object file) {
			string tosearch = file.ToString();
			if (tosearch.EndsWith("(PostgreSQL)")) {
				// this is a database connection (PostgreSQL), need to check license
				return Helpers.IsNetworkingLicensed();
			} else {
				// must be a file name, check for existance
				return File.Exists(tosearch);
			}
		}
		
		/// <summary>
		/// Prepares a worker run: the main UI is disabled, progress is shown with the worker's
		/// description, and the worker is attached to the data source. A data source must be open,
		/// since it is used without a null check.
		/// </summary>
		private void LockWorker(BgWorker bgWorker) {
			//Disable GUI elements from use
			m_dockPanelMain.Enabled = false;
			MainMenuStrip.Enabled = false;
			m_toolstripMain.Enabled = false;

			bgWorker.WorkerReportsProgress = true;
			bgWorker.ProgressChanged += HandleWorkerProgressChanged;
			tssProgress.Visible = true;
			tssLabelInfo.Text = bgWorker.Description;
			session_.DataSource.Worker = bgWorker;
			bgWorker.RunWorkerCompleted += RunWorkerCompleted;
		}

		/// <summary>
		/// Runs the worker and blocks the caller until it finishes, while the UI keeps processing
		/// messages.
		/// </summary>
		private void ExecuteBgWorker(BgWorker bgWorker) {
			LockWorker(bgWorker);

			//Start background thread
			bgWorker.Run();

			// Wait while thread is running, go on with main thread
			// If a method from the main thread is needed while a background worker is running, call it in this loop
			WaitForWorker(bgWorker);
		}
		
		/// <summary>
		/// Application.DoEvents pumps messages on the UI thread so progress and completion events
		/// and repaints are handled while the loop waits. The UI is re-enabled and observers are
		/// told to drop the worker only after it stops.
		/// </summary>
		private void WaitForWorker(BgWorker worker) {
			while (worker.IsBusy) {
				//Check if a method in the main thread needs to be called....
				Application.DoEvents();
			}
			if (session_.DataSource != null) {
				session_.DataSource.Worker = null;
			}
			// This catch covers the form being disposed while messages were pumped; the cleanup is
			// then skipped.
			try {
				tssLabelInfo.Text = null;
				tssProgress.Visible = false;
				m_toolstripMain.Enabled = true;
				MainMenuStrip.Enabled = true;
				m_dockPanelMain.Enabled = true;
				Notify(WindowInfo.ClearWorker, worker);
			} catch {
				// Form object disposed
			}
		}
		
		private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			if (e.Error != null) {
				TEMessageBox.ShowError("error.GenericError", e.Error.Message);
			}
		}
		
		// Stuff for observers to implement ISubject
		public void Add(IObserver ob) {
			m_observerlist.Add(ob);
		}
		
		public void Remove(IObserver ob) {
			m_observerlist.Remove(ob);
		}
		
		/// <summary>
		/// Every observer receives this form's name, the info code and the payload unchanged.
		/// </summary>
		public void Notify(WindowInfo info, params object[] data) {
			foreach (IObserver ob in m_observerlist) {
				ob.Update("frmMain", info, data);
			}
		}
		/// <summary>
		/// Dispatches notifications from child windows and components. Each case assumes its own
		/// payload shape, such as a bool in data[0] for filter state, a grid cell in data[1] for
		/// IME switching, or a BgWorker in data[0].
		/// </summary>
		public void Update(string name, WindowInfo info, params object[] data) {
			switch (info) {
				case WindowInfo.SetRowCount: //Called by Status Strip
					UpdateStatusStrip();
					break;
				case WindowInfo.SetTextFilterState: //Called by textbox filter
					// The remove-filter commands follow the filter state the sender reports, not
					// the active window's filter count.
					mnuViewRemoveFilter.Enabled = (bool)data[0];
					tsbtnRemoveFilter.Enabled = (bool)data[0];
					UpdateStatusStrip();
					break;
				case WindowInfo.UpdateMenu: //Called by Undo/Redo stack
					UpdateUndoRedoStates();
					break;
				case WindowInfo.UpdateRedoUndoTextBoxes: //Called by Undo/Redo stack
					UpdateStatusStrip();
					break;
				case WindowInfo.SwitchIMEForColumn: //Called by DataGridView OnCurrentCellChange
					if (data.Length < 2) {
						return;
					}
					DataGridViewCell cell = data[1] as DataGridViewCell;

					if (cell != null) {
						SwitchIMEForColumn(cell.OwningColumn);
					}
					break;
				case WindowInfo.ExecuteBgWorker:
					if (data != null) {
						ExecuteBgWorker((BgWorker)data[0]);
					}
					break;
				case WindowInfo.CheckSaved:
					if (data.Length < 1) {
						return;
					}
					State<bool> sb = data[0] as State<bool>;
					// The caller gets back the result of CloseFile(false) through the shared State
					// object.
					sb.Value = CloseFile(false);
					break;
				case WindowInfo.PrintMessage:
					if (data[0] is string) {
						m_wndMessages.AddMessage(data[0] as string);
					}
					break;
				case WindowInfo.AfterOpenTerminology: //Called by the terminology window after a terminology was created or added
					m_wndTerminology.Show(m_dockPanelMain, DockState.Document);
					m_wndTranslation.Activate();
					break;
				case WindowInfo.AfterOpenTranslationMemory: //Called by the translation memory window after a memory was created or added
					m_wndTranslationMemory.Show(m_dockPanelMain, DockState.Document);
					m_wndTranslation.Activate();
					break;
				case WindowInfo.StatusbarEditContextChange: //Called by the translation grid's editor
					// Status labels change only when the payload is an edit context; other
					// payloads leave them as they are.
					Telvinia.Data.RalroRix.EditContext ec = data.Length > 0 ? data[0] as Telvinia.Data.RalroRix.EditContext : null;
					if (ec != null) {
						tssLabelCursor.Text = ec.getCompleteCursorString();
						tssLabelMaxLen.Text = ec.getLimitString();
						tssLabelCurLen.Text = ec.getCurrentString();
						tssLabelSelLen.Text = ec.getSelectString();
					}
					break;
			}
		}

		/// <summary>
		/// Shutdown for error paths. It saves user settings, stops the IME timer and process, and
		/// deletes temp files. Any failure is logged and rethrown.
		/// </summary>
		public void ExceptionalClose() {
			try {

				// The normal closing handler is detached first so it cannot run its own logic
				// during this shutdown.
				FormClosing -= HandlefrmMainFormClosing;

				if (session_.UserSettings != null) {
					session_.UserSettings.Save();
				}

				if (m_timerIME != null) {
					// Close timer
					m_timerIME.Dispose();
				}
				m_timerIME = null;

				// The IME process is asked to close through a window message only while it is
				// still running.
				if (m_imeprocess != null && !m_imeprocess.HasExited) {
					// Tell process to exit
					SendDCCIMEMessage(WindowsMessages.CLOSEDCCIME, 0);
				}
				m_imeprocess = null;

				TempFile.Clean();
			} catch (Exception ex ) {
				ErrorManager.Write("Error during ExceptionalClose",ex);
				throw;
			}
		}
		
		/// <summary>
		/// Builds the visibility table that HideMismatchedEntries reads. Each item gets five flags,
		/// one per licensed program style, and an item whose flag is false for the running style is
		/// hidden. Nested items are listed under their parent menu.
		/// </summary>
		private void GenerateMenuEntries() {
			m_menuentries = new Dictionary<ToolStripItem, MenuEntry>();
			m_menuentries[ mnuFile ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuFileOpen ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuFileClose ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ tsSepFileCloseSave ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuFileSave ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuFileSaveAs ]=new MenuEntry(true,true,true,true,true);
				// All five flags are false for the upload item, so HideMismatchedEntries hides it
				// under each of the five styles it checks.
				m_menuentries[ mnuFileUploadTranslations ]=new MenuEntry(false,false,false,false,false);
				m_menuentries[ mnuFileTask ]=new MenuEntry(false,false,true,true,true);
				m_menuentries[ tsSepFileSaveAsCreateDB ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuFileImportExportFiles ]=new MenuEntry(false,false,true,true,true);
				m_menuentries[ tsSepFileExportDBExportTrans ]=new MenuEntry(false,false,true,true,true);
				m_menuentries[ mnuFileImportTranslation ]=new MenuEntry(false,false,false,true,true);
				m_menuentries[ mnuFileImportXLS ]=new MenuEntry(false,true,true,true,true);
				m_menuentries[ mnuFileExportTranslation ]=new MenuEntry(false,false,false,true,true);
				m_menuentries[ mnuFileExportXLS ]=new MenuEntry(false,true,true,true,true);
				m_menuentries[ tsSepFileImportPrint ]=new MenuEntry(false,true,true,true,true);
				m_menuentries[ mnuFilePrint ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuFilePrintPreview ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ tsSepFilePrintStatistics ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuFileStatistics ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuFileProperties ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ tsSepFilePropRecent ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuFileRecent ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ tsSepFileRecentExit ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuFileExit ]=new MenuEntry(true,true,true,true,true);
			m_menuentries[ mnuDatabase ]=new MenuEntry(false,false,true,true,true);
			m_menuentries[ mnuEdit ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuEditUndo ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuEditRedo ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ tsSepEditRedoCut ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuEditCut ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuEditPaste ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuEditCopy ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ tsSepCopyPaste ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuEditDelete ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ tsSepDeleteUndo ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ tsSepEditPasteSearch ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuEditSearchReplace ]=new MenuEntry(true,true,true,true,true);
			m_menuentries[ mnuFormat ]=new MenuEntry(true,true,true,true,true);
			m_menuentries[ mnuView ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuViewApplyTextFilter ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuViewRemoveFilter ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ tsSepViewFilterExpand ]=new MenuEntry(true,true,true,true,true);
				
				m_menuentries[ tsSepFilter ]=new MenuEntry(true,true,true,true,true);
				
				m_menuentries[ mnuViewExpandCell ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuViewTerminologyContextWindow ]=new MenuEntry(false,true,true,true,true);
				m_menuentries[ mnuViewTranslationMemoryContext ]=new MenuEntry(false,true,true,true,true);
				m_menuentries[ mnuViewCompressionInfo ]=new MenuEntry(false,false,true,true,true);
				m_menuentries[ mnuViewContextLinks ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuViewAutoTranslation ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuViewMessages ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuViewContextContent ]=new MenuEntry(false,true,true,true,false);
				m_menuentries[ mnuViewRevisionContext ]=new MenuEntry(false,false,true,true,true);
			m_menuentries[ mnuTools ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuToolsOptions ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuToolsUserAdministration ]=new MenuEntry(false,false,true,true,true);
				m_menuentries[ tsSepToolsOption ]=new MenuEntry(false,true,true,true,true);
			m_menuentries[ mnuHelp ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuHelpContents ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ tsSepHelpContentsDict ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuHelpDictInstall ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ tsSepHelpDictCheck ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuHelpUpdateCheck ]=new MenuEntry(true,true,true,true,true);
				m_menuentries[ mnuHelpAbout ]=new MenuEntry(true,true,true,true,true);
		}

		/// <summary>
		/// Hides every registered menu item whose flag is false for the licensed program style. It
		/// only sets Visible to false and never back to true. If the style matches none of the five
		/// checks, nothing is hidden.
		/// </summary>
		private void HideMismatchedEntries() {
			LicDte.PrgStyle style = ValidateLicense.ProgramStyle;
			
			foreach( ToolStripItem tsi in m_menuentries.Keys ) {
				if (style == LicDte.PrgStyle.Te && !m_menuentries[tsi].te ||
				    style == LicDte.PrgStyle.TeExt && !m_menuentries[tsi].teext ||
				    style == LicDte.PrgStyle.TeNet && !m_menuentries[tsi].tenet ||
				    style == LicDte.PrgStyle.TeNetExt && !m_menuentries[tsi].tenetext ||
				    style == LicDte.PrgStyle.TeEnterprise && !m_menuentries[tsi].tee) {
					tsi.Visible = false;
				}
			}
		}
	}
}
