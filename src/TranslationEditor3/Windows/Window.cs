/*
 * Provides the abstract base for dockable editor panes. Each pane reports which editing commands
 * it supports, offers command handlers that do nothing until overridden, and relays its changes to
 * registered observers. The constructor ties the pane to a session and sets the name used for
 * observer messages and for the saved dock layout. It also subscribes to the session's
 * user-settings changes; each change marks that setting's name in a flag dictionary that
 * subclasses read and reset, and a UILanguage change also calls the subclass's UpdateLanguage.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Telvinia.Event;
using Telvinia.TE.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Telvinia.Diagnostics;

namespace TranslationEditor3.Windows {
	public abstract class Window : DockContent, ISubject, IObserver {
	
    #region  variables
		/// <summary>
		/// Observers are kept in registration order with duplicates, so one added twice is notified
		/// twice, and Remove drops only its first occurrence.
		/// </summary>
		private List<IObserver> m_observerlist = new List<IObserver >();
        /// <summary>
        /// Per-setting dirty flags keyed by property name, seeded to false for the known settings.
        /// </summary>
        private Dictionary<string, bool> m_usersettingchangedstates = new Dictionary<string, bool >();
		protected SessionData Session_;
    #endregion

    #region abstracts
        public abstract bool CanActivate { get; }
		public abstract ContextTypes ContextTypes { get; }
        public abstract void Update(string name, WindowInfo info, params object[] data);
        protected abstract void UpdateLanguage();
    #endregion

    #region .ctor
        public Window(SessionData session, string name) {
            this.Width = 1000;
            this.Height = 1000;
			Session_ = session;
			this.Name = name;
			// DockPanel Suite stores this string when saving a layout and matches it when
			// restoring, so each pane is identified in saved layouts by its Name.
			this.DockHandler.GetPersistStringCallback = () => { return this.Name; };
			#region changed state tracking
			// The event holds a reference to this pane, which keeps it reachable for as long as
			// the session's settings object is.
			Session_.UserSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(UserSettings_PropertyChanged);
            // Dictionary.Add throws on a duplicate key, so each name may appear only once here.
            m_usersettingchangedstates.Add("ActivateIME", false);
            m_usersettingchangedstates.Add("ActivateSpellCheck", false);
            m_usersettingchangedstates.Add("ActivateTargetHighlight", false);
            m_usersettingchangedstates.Add("AutoRowHeight", false);
            m_usersettingchangedstates.Add("AutosaveInterval", false);
            m_usersettingchangedstates.Add("BackupFiles", false);
            m_usersettingchangedstates.Add("BackupFilesFormat", false);
            m_usersettingchangedstates.Add("CheckForUpdates", false);
            m_usersettingchangedstates.Add("EnableRTLInput", false);
            m_usersettingchangedstates.Add("HighlightColor", false);
            m_usersettingchangedstates.Add("HighlightPercent", false);
            m_usersettingchangedstates.Add("LastBackupDirectory", false);
            m_usersettingchangedstates.Add("LastDirectory", false);
            m_usersettingchangedstates.Add("LastSelectedServer", false);
            m_usersettingchangedstates.Add("LastSelectedUsername", false);
            m_usersettingchangedstates.Add("PGDumpPath", false);
            m_usersettingchangedstates.Add("ReplaceHistory", false);
            m_usersettingchangedstates.Add("RowHeightLines", false);
            m_usersettingchangedstates.Add("SearchHistory", false);
            m_usersettingchangedstates.Add("Servers", false);
            m_usersettingchangedstates.Add("ShowCompressedNumbers", false);
            m_usersettingchangedstates.Add("SpellCheckDictionaryPath", false);
            m_usersettingchangedstates.Add("SpellCheckUserDictionaryPath", false);
            m_usersettingchangedstates.Add("tsFileEditLocation", false);
            m_usersettingchangedstates.Add("tsLayoutLocation", false);
            m_usersettingchangedstates.Add("tsQSFilterLocation", false);
            m_usersettingchangedstates.Add("tsWinCCFlexLocation", false);
            m_usersettingchangedstates.Add("UILanguage", false);
            m_usersettingchangedstates.Add("ValidateLanguages", false);
            m_usersettingchangedstates.Add("WindowLocation", false);
            m_usersettingchangedstates.Add("WindowMaximized", false);
            m_usersettingchangedstates.Add("WindowSize", false);
			#endregion
        }
    #endregion

    #region context-dependent properties

        /// <summary>
        /// True when the control returned by Helpers.GetActiveControl for this pane currently has
        /// focus.
        /// </summary>
        public virtual bool HasInputFocus {
            get {
                return Helpers.GetActiveControl(this).Focused;
            }
        }

        /// <summary>
        /// Each Can* property defaults to testing one flag of ContextTypes, so a subclass usually
        /// only needs to return the right flag combination.
        /// </summary>
        public virtual bool CanUndo {
            get {
                return SupportsContext(ContextTypes.Undo);
            }
        }
        public virtual bool CanRedo {
            get {
                return SupportsContext(ContextTypes.Redo);
            }
        }

        public virtual bool CanCut {
            get {
                return SupportsContext(ContextTypes.Cut);
            }
        }
        public virtual bool CanCopy {
            get {
                return SupportsContext(ContextTypes.Copy);
            }
        }
        public virtual bool CanPaste {
            get {
                return SupportsContext(ContextTypes.Paste);
            }
        }
        public virtual bool CanDelete {
            get {
                return SupportsContext(ContextTypes.Delete);
            }
        }

        public virtual bool CanFilter {
            get {
                return SupportsContext(ContextTypes.Filter);
            }
        }
        public virtual bool CanPrint {
            get {
                return SupportsContext(ContextTypes.Print);
            }
        }
        public virtual bool CanReplace {
            get {
                return SupportsContext(ContextTypes.Replace);
            }
        }
        public virtual bool CanSearch {
            get {
                return SupportsContext(ContextTypes.Search);
            }
        }

        /// <summary>
        /// The count properties return zero unless a subclass overrides them.
        /// </summary>
        public virtual int RecordCount {
            get { return 0; }
        }
        public virtual int TotalRecords {
            get { return 0; }
        }
        public virtual int FilterCount {
            get { return 0; }
        }

        
        /// <summary>
        /// The base returns null rather than an empty map, so callers have to treat null as no menu
        /// entries.
        /// </summary>
        public virtual Dictionary<ToolStripItem, List<MenuItemEntry>> GetMenu() {
            return null;
        }

        // this function gives the window a chance to provide its own tool strips
        public virtual List<System.Windows.Forms.ToolStrip> GetToolStripMenus()
        {
            // A new list is returned on every call, so callers may add to it without affecting the
            // pane.
            return new List<System.Windows.Forms.ToolStrip>();
        }
    #endregion

    #region context-dependent member functions

        /// <summary>
        /// The handlers below return without effect unless a subclass overrides them.
        /// </summary>
        public virtual void UpdateMenuStates(DSSignature dss, Window w)
        {
        }

        public virtual void UpdateMenuStates(bool enabled) {
        }

        public virtual void Cut(params object[] args) {
            return;
        }
        public virtual void Copy(params object[] args) {
            return;
        }
        public virtual void Paste(params object[] args) { 
            return;
        }
        public virtual void Delete(params object[] args) { 
            return;
        }

        public virtual void Undo(params object[] args) {
            return;
        }
        public virtual void Redo(params object[] args) {
            return;
        }

        public virtual void InitSearch(Form dialog) {
        }

        public virtual void Filter(params object[] args) {
            return;
        }
        public virtual void RemoveFilter(params object[] args) {
            return;
        }

        public virtual void Print(params object[] args) {
            return;
        }
        public virtual void PrintPreview(params object[] args) {
            return;
        }
        
        public virtual ExpandControl GetExpandControl() {
            return null;
        }
    #endregion

    #region observer pattern
        public void Add(IObserver observer) {
			m_observerlist.Add(observer);
		}

        public void Remove(IObserver observer) {
			m_observerlist.Remove(observer);
		}

        // notifies the observers about changes
        public void Notify(WindowInfo info, params object[] data) {
			// Passes the pane's Name as the sender. An observer that adds or removes itself inside
			// Update changes the list during this loop, and List enumeration then throws
			// InvalidOperationException.
			foreach (IObserver observer in m_observerlist) {
				observer.Update(this.Name, info, data);
			}
		}
    #endregion

    #region helpers
        public bool SupportsContext(ContextTypes type) {
            // Every bit of type must be set: with ContextTypes = Cut | Copy, Copy gives true,
            // while Paste and Copy | Paste give false.
            return (this.ContextTypes & type) == type;
        }

        /// <summary>
        /// Exposes the live dictionary, not a copy, so subclasses read flags and may reset them
        /// directly.
        /// </summary>
        protected Dictionary<string, bool> UserSettingChangedStates {
            get {
                return m_usersettingchangedstates;
            }
        }

        protected void ClearUserSettingsChangedStatus() {
            // The keys are copied first because assigning through the indexer while enumerating
            // Keys invalidates the enumerator and throws.
            List<String> settings = new List<String>(m_usersettingchangedstates.Keys);
            foreach (String setting in settings) {
                m_usersettingchangedstates[setting] = false;
            }
        }

        /// <summary>
        /// UpdateLanguage runs before the flag is set, so during that call UILanguage still reads
        /// false unless it was already marked. A property name not seeded in the constructor is
        /// added by the indexer instead of throwing.
        /// </summary>
        private void UserSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "UILanguage") {
                UpdateLanguage();
            }
            m_usersettingchangedstates[e.PropertyName] = true;
        }
    #endregion
	}
}
