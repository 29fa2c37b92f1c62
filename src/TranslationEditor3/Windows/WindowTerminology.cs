/*
 * Shows one of the session's terminologies in a docked document window: a combo box picks the
 * terminology and a TermEditor edits its entries for the data source's effective source and target
 * cultures. Picking an item sets the session's current terminology index, loads its
 * TerminologyData into m_cache and binds that to the editor. The Terminology menu under Tools runs
 * commands on the current terminology: create, add, remove, Excel import and export, XML export,
 * fill and automatic generation. The long commands run their work in a ProgressWorker DoWork
 * delegate and report errors in its WorkCompleted delegate. Update reacts to WindowInfo
 * notifications by rebuilding the combo, the cache and the menu states, which depend on license
 * style, task rights, an open project and a loaded cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Telvinia.AutoTranslation;
using Telvinia.Diagnostics;
using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.Spreadsheet;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using Telvinia.TE.LicenseCheck;
using DialogResult=System.Windows.Forms.DialogResult;

namespace TranslationEditor3.Windows
{
    /// <summary>
    /// Dockable window hosting the terminology selector panel and the term editor; it takes part in
    /// the host's menu and clipboard handling through the Window overrides below.
    /// </summary>
    public class WindowTerminology : Window
    {
        #region Members and initialization

        /// <summary>
        /// Terms of the selected terminology for the effective source and target cultures. It is
        /// null while no data source or no terminology is loaded. SetBinding hides the editor when
        /// it is null, and UpdateMenuStates keeps Fill, Import, Export and Generate disabled in
        /// that case, which Generate depends on because it writes through m_cache.
        /// </summary>
        private TerminologyData m_cache;

        private Button btnRemoveTerm, btnUpdateTermCount;
        private Label lblTerm;

        /// <summary>
        /// Combo item i stands for Session_.Terminologies entry i. Every place that fills the combo
        /// adds items in session order and appends new ones at the end, and the selection handler
        /// uses the combo index directly as the session's current index.
        /// </summary>
        private ComboBox cbxTerm;

        private FlowLayoutPanel pnlTerm;
        private TermEditor m_TermEditor;

        // ToolStrip menu entries
        private ToolStripMenuItem mnuTerminology, mnuTerminologyCreate, mnuTerminologyAdd, mnuTerminologyExportXML,
                                  mnuTerminologyExportXLS, mnuTerminologyImportXLS, mnuTerminologyFill, mnuTerminologyGenerate;
        private ToolStripSeparator mnuTerminologySep1, mnuTerminologySep2;

        /// <summary>
        /// Entries are removed when a RemoveBgWorker notification names them.
        /// </summary>
        List<BgWorker> m_activeworkers=new List<BgWorker>();

        /// <summary>
        /// Builds the selector panel (label, combo, remove and count buttons) above the editor,
        /// then the Terminology menu. All menu items start disabled, and the license style decides
        /// which ones are available at all; Update and UpdateMenuStates enable them later.
        /// </summary>
        public WindowTerminology(SessionData session) : base(session, "WindowTerminology") {
            this.pnlTerm = new FlowLayoutPanel();
            this.pnlTerm.Dock = DockStyle.Top;
            this.pnlTerm.WrapContents = false;
            this.pnlTerm.AutoSize = true;

            this.lblTerm = new Label();
            this.lblTerm.Name = "lblTerminology";
            this.lblTerm.TabIndex = 0;
            this.lblTerm.Text = "Current Terminology";
            this.lblTerm.AutoSize = true;
            this.lblTerm.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblTerm.TextAlign = ContentAlignment.MiddleLeft;
            LanguageTexts.DefaultTexts.LocalizeControls(this.lblTerm, "WindowTerminology");

            this.cbxTerm = new ComboBox();
            this.cbxTerm.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxTerm.Name = "cbxTerminology";
            this.cbxTerm.Size = new System.Drawing.Size(292, 21);
            this.cbxTerm.TabIndex = 1;
            // Changing the selection is what loads a terminology: the handler switches the
            // session's current terminology and rebinds the editor.
            this.cbxTerm.SelectedIndexChanged += new EventHandler(this.HandleTerminologySelectedIndexChanged);

            this.btnRemoveTerm = new Button();
            this.btnRemoveTerm.Name = "btnRemoveTerminology";
            this.btnRemoveTerm.AutoSize = true;
            this.btnRemoveTerm.TabIndex = 2;
            this.btnRemoveTerm.Text = LanguageTexts.DefaultTexts.GetText("WindowTerminology.btnRemoveTerminology");
            this.btnRemoveTerm.Click += new EventHandler(this.HandleClickRemoveTerminology);
            // The remove button is shown only for the TeEnterprise, TeNet and TeNetExt program
            // styles; it stays hidden for every other style.
            this.btnRemoveTerm.Visible = ValidateLicense.ProgramStyle == LicDte.PrgStyle.TeEnterprise|| ValidateLicense.ProgramStyle ==LicDte.PrgStyle.TeNet || ValidateLicense.ProgramStyle == LicDte.PrgStyle.TeNetExt;

            this.btnUpdateTermCount = new Button();
            this.btnUpdateTermCount.Name = "btnUpdateTermCount";
            this.btnUpdateTermCount.AutoSize = true;
            this.btnUpdateTermCount.TabIndex = 3;
            this.btnUpdateTermCount.Text = LanguageTexts.DefaultTexts.GetText("WindowTerminology.btnUpdateTermCount");
            this.btnUpdateTermCount.Click += new EventHandler(this.HandleClickUpdateTermCount);

            this.pnlTerm.Controls.Add(this.lblTerm);
            this.pnlTerm.Controls.Add(this.cbxTerm);
            this.pnlTerm.Controls.Add(this.btnRemoveTerm);
            this.pnlTerm.Controls.Add(this.btnUpdateTermCount);
            this.pnlTerm.Refresh();

            // The editor starts 30 pixels down so it sits below the selector panel and fills the
            // rest of the client area. The anchors on all four sides make it resize with the
            // window.
            m_TermEditor			= new TermEditor();
            m_TermEditor.Location	= new Point(0, 30);
            m_TermEditor.Width		= ClientSize.Width;
            m_TermEditor.Height		= ClientSize.Height - 30;

            m_TermEditor.Anchor		= AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;

            this.Controls.Add(this.pnlTerm);
            this.Controls.Add(m_TermEditor);

            // The window can only be docked in the document area.
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
            this.Name = "WindowTerminology";
            this.TabText = "WindowTerminology";
            this.Text = "WindowTerminology";

            #region Menu Initialization

            // Terminology Menu
            mnuTerminology					= new ToolStripMenuItem("Terminology");
            mnuTerminology.Name				= "mnuTerminology";

            mnuTerminologyCreate			= new ToolStripMenuItem("Create Terminology...");
            mnuTerminologyCreate.Image      =Resources.Properties.Resources.menu_only_space;	
            mnuTerminologyCreate.ImageScaling=ToolStripItemImageScaling.None;
            mnuTerminologyCreate.Name		="mnuTerminologyCreate";
            mnuTerminologyCreate.Click		+=new EventHandler(HandleClickTerminologyCreate);			

            mnuTerminologyAdd				=new ToolStripMenuItem("Add Terminology...");
            mnuTerminologyAdd.Name			="mnuTerminologyAdd";
            mnuTerminologyAdd.Click			+=new EventHandler(HandleClickTerminologyAdd);

            mnuTerminologySep1              = new ToolStripSeparator();

            mnuTerminologyExportXLS			=new ToolStripMenuItem("Export to Excel...");
            mnuTerminologyExportXLS.Name	="mnuTerminologyExportXLS";
            mnuTerminologyExportXLS.Click	+=new EventHandler(HandleClickTerminologyExportXLS);

            mnuTerminologyImportXLS			=new ToolStripMenuItem("Import from Excel...");
            mnuTerminologyImportXLS.Name	="mnuTerminologyImportXLS";
            mnuTerminologyImportXLS.Click	+=new EventHandler(HandleClickTerminologyImportXLS);

            mnuTerminologyExportXML			=new ToolStripMenuItem("Export to XML...");
            mnuTerminologyExportXML.Name	="mnuTerminologyExportXML";
            mnuTerminologyExportXML.Click	+=new EventHandler(HandleClickTerminologyExportXML);

            mnuTerminologySep2              = new ToolStripSeparator();

            mnuTerminologyFill				=new ToolStripMenuItem("Fill Terminology");
            mnuTerminologyFill.Name			="mnuTerminologyFill";
            mnuTerminologyFill.Click		+=new EventHandler(HandleClickTerminologyFill);

            mnuTerminologyGenerate			=new ToolStripMenuItem("Generate terminology...");
            mnuTerminologyGenerate.Name		="mnuTerminologyGenerate";
            mnuTerminologyGenerate.Click	+=new EventHandler(HandleClickTerminologyGenerate);

            mnuTerminology.DropDownItems.AddRange(new ToolStripItem[] {mnuTerminologyCreate, mnuTerminologyAdd, mnuTerminologySep1, 
                                                                       mnuTerminologyExportXML, mnuTerminologyExportXLS, mnuTerminologyImportXLS, mnuTerminologySep2, 
                                                                       mnuTerminologyFill, mnuTerminologyGenerate});

            // A single chained assignment disables every command and hides both separators.
            // Nothing is usable until a project and a terminology are present.
            mnuTerminologyAdd.Enabled		= mnuTerminologyCreate.Enabled = mnuTerminologySep1.Available = 
            mnuTerminologyExportXML.Enabled	= mnuTerminologyExportXLS.Enabled = mnuTerminologyImportXLS.Enabled = 
            mnuTerminologySep2.Available = mnuTerminologyFill.Enabled = mnuTerminologyGenerate.Enabled = false;


            // The license style decides availability. TeEnterprise gets every entry. TeNet and
            // TeNetExt get all entries except Generate. TeExt gets only the two Excel entries and
            // the XML export. Any other style sees no entries, though the Terminology item itself
            // remains.
            bool isEval		= ValidateLicense.ProgramStyle == LicDte.PrgStyle.TeEnterprise;
            bool isPrem		= ValidateLicense.ProgramStyle == LicDte.PrgStyle.TeExt;
            bool isGem		= ValidateLicense.ProgramStyle == LicDte.PrgStyle.TeNet || ValidateLicense.ProgramStyle == LicDte.PrgStyle.TeNetExt;
            mnuTerminologyAdd.Available         = isEval               || isGem;
            mnuTerminologyCreate.Available      = isEval               || isGem;
            mnuTerminologySep1.Available        = isEval               || isGem;
            mnuTerminologyExportXML.Available   = isPrem || isEval || isGem;
            mnuTerminologyExportXLS.Available   = isPrem || isEval || isGem;
            mnuTerminologyImportXLS.Available   = isPrem || isEval || isGem;
            mnuTerminologySep2.Available	   = isEval               || isGem;
            mnuTerminologyFill.Available	   = isEval               || isGem;
            mnuTerminologyGenerate.Available   = isEval;

            #endregion

            // Menu texts are localized under the same "WindowTerminology" key as the panel
            // controls.
            LanguageTexts.DefaultTexts.LocalizeControls(this.mnuTerminology, "WindowTerminology");

            // The dock tab offers no close button for this window.
            CloseButton = false;
        }

        /// <summary>
        /// Runs again on a language switch, so it re-localizes every control that carries
        /// translated text: the menu, the label and both buttons.
        /// </summary>
        protected override void UpdateLanguage() {
            LanguageTexts.DefaultTexts.LocalizeControls(this.mnuTerminology, "WindowTerminology");
            LanguageTexts.DefaultTexts.LocalizeControls(this.lblTerm, "WindowTerminology");
            LanguageTexts.DefaultTexts.LocalizeControls(this.btnRemoveTerm, "WindowTerminology");
            LanguageTexts.DefaultTexts.LocalizeControls(this.btnUpdateTermCount, "WindowTerminology");
        }

        #endregion

        #region Window members

        public override bool CanActivate {
            get { return true; }
        }

        public override ContextTypes ContextTypes {
            get { return ContextTypes.Cut | ContextTypes.Copy | ContextTypes.Paste | ContextTypes.Delete; }
        }

        /// <summary>
        /// Each Can* property adds to the base rule that a data source is open. Read-only actions
        /// (copy, filter, print, search) also need read rights on terminology; changing actions
        /// (cut, delete, paste, replace) need both read and write rights.
        /// </summary>
        public override bool CanCopy {
            get { return base.CanCopy && Session_.DataSource!=null && Session_.TaskRights.CanReadTerminology;}
        }

        public override bool CanCut {
            get {return base.CanCut && Session_.DataSource!=null && Session_.TaskRights.CanReadTerminology && Session_.TaskRights.CanWriteTerminology;}
        }

        public override bool CanDelete {
            get {return base.CanDelete && Session_.DataSource!=null && Session_.TaskRights.CanReadTerminology && Session_.TaskRights.CanWriteTerminology;}
        }

        public override bool CanFilter {
            get {return base.CanFilter && Session_.DataSource!=null && Session_.TaskRights.CanReadTerminology;}
        }

        public override bool CanPaste {
            get {return base.CanPaste && Session_.DataSource!=null && Session_.TaskRights.CanReadTerminology && Session_.TaskRights.CanWriteTerminology;}
        }

        public override bool CanPrint {
            get {return base.CanPrint && Session_.DataSource!=null && Session_.TaskRights.CanReadTerminology;}
        }

        public override bool CanReplace {
            get {return base.CanReplace && Session_.DataSource!=null && Session_.TaskRights.CanReadTerminology && Session_.TaskRights.CanWriteTerminology;}
        }

        public override bool CanSearch {
            get {return base.CanSearch && Session_.DataSource!=null && Session_.TaskRights.CanReadTerminology;}
        }

        /// <summary>
        /// Undo and redo are never offered for this window.
        /// </summary>
        public override bool CanUndo {
            get { return false; }
        }

        public override bool CanRedo {
            get { return false; }
        }

        /// <summary>
        /// Both counts come straight from the editor, so they reflect whatever it currently has
        /// loaded.
        /// </summary>
        public override int RecordCount {
            get { return m_TermEditor.TermCurrentCount; }
        }

        public override int TotalRecords {
            get { return m_TermEditor.TermTotalCount; }
        }

        #endregion

        #region Database operations

        /// <summary>
        /// Sets the data binding of the form last after all text has been loaded.
        /// </summary>
        private void SetBinding()
        {
            // With no cache, the commands that need terminology data are disabled and the editor
            // is hidden. Add and Create stay untouched, because they do not depend on a loaded
            // terminology.
            if (m_cache==null)
            {
                mnuTerminologyFill.Enabled		= false;
                mnuTerminologyExportXML.Enabled	= false;
                mnuTerminologyExportXLS.Enabled	= false;
                mnuTerminologyImportXLS.Enabled	= false;
                mnuTerminologyGenerate.Enabled	= false;
                m_TermEditor.Visible			= false;
                return;
            }

            // The Display/SingleFont ini value defaults to "False". When it is true, the source
            // column uses the target culture's font, so both columns look the same.
            // Convert.ToBoolean accepts only "True" or "False" in any case, so any other stored
            // text throws a FormatException.
            if(Convert.ToBoolean(Session_.DataSource.IniObject.GetSectionValue("Display", "SingleFont", false.ToString())))
            {
                m_TermEditor.SourceFont = Helpers.BuildIniFont(Session_.DataSource.IniObject, Session_.DataSource.EffTgtCul);
            }
            else
            {
                // Here we send the source column's Culture
                m_TermEditor.SourceFont = Helpers.BuildIniFont(Session_.DataSource.IniObject, Session_.DataSource.EffSrcCul);
            }

             m_TermEditor.TargetFont = Helpers.BuildIniFont(Session_.DataSource.IniObject, Session_.DataSource.EffTgtCul);
            // Binding happens after both fonts are set.
            m_TermEditor.DataSource = m_cache;
        }

        #endregion

        #region Image and TermSet Related Methods

        /// <summary>
        /// Updates the term counts for the projects current terminology
        /// </summary>
        private void HandleClickUpdateTermCount(object sender, EventArgs e) {
            // Recounts term occurrences of the current terminology against the open data source on
            // the worker. The editor is refreshed whether or not an error occurred.
            ProgressWorker progressWorker = new ProgressWorker(LanguageTexts.DefaultTexts.GetText("progress.UpdateTermCount"), Session_.Terminologies.CurrentTerminology);
            int currentTerminologyIndex = this.cbxTerm.SelectedIndex;
            progressWorker.DoWork=delegate(object _sender, DoWorkEventArgs _e) {
                Session_.Terminologies.CurrentTerminology.UpdateTermCounts(Session_.DataSource);
            };
            progressWorker.WorkCompleted=delegate(object _sender, RunWorkerCompletedEventArgs _e) {
                if (_e.Error!=null) {
                    TEMessageBox.ShowError("error.GenericError", _e.Error.Message);
                }
                m_TermEditor.Refresh();
            };
            progressWorker.DoWorkerAndWait(true);
        }

        private void HandleClickTerminologyImportXLS(object sender, EventArgs e) {
            OpenFileDialog ofd = new OpenFileDialog();
            // The filter offers .xlsx first, then .xls. The chosen folder becomes the starting
            // folder for the next file dialog.
            ofd.Filter = LanguageTexts.DefaultTexts.GetText("select.XLSXFiles") + "|*.xlsx|" + LanguageTexts.DefaultTexts.GetText("select.XLSFiles") + "|*.xls";
            ofd.RestoreDirectory = true;
            ofd.InitialDirectory = Session_.UserSettings.LastDirectory;
            if (ofd.ShowDialog() == DialogResult.Cancel)
                return;
            Session_.UserSettings.LastDirectory = Path.GetDirectoryName(ofd.FileName);
            // The terminology is read at click time, so the import goes into the terminology that
            // was current when the command was chosen.
            ITerminology term = Session_.Terminologies.CurrentTerminology;
            new ProgressWorker(string.Format(LanguageTexts.DefaultTexts.GetText("progress.ImportXLS"), Path.GetFileName(ofd.FileName)), Session_.DataSource) {
                DoWork = delegate(object _sender, DoWorkEventArgs _e) {
                    ImportXLS(ofd.FileName, term, (BackgroundWorker)_sender);
                },
                WorkCompleted = delegate(object _sender, RunWorkerCompletedEventArgs _e) {
                    if (_e.Error != null) {
                        ErrorManager.Write("Terminology import XLS failed.", _e.Error);
                        TEMessageBox.ShowError("error.GenericError", _e.Error.Message);
                    }
                    // The editor reloads its cache even after an error or a cancel, because rows
                    // read before that point have already been written to the terminology.
                    m_TermEditor.UpdateDataCache(null, false);
                }
            }.DoWorkerAndWait(true);
            // Runs after DoWorkerAndWait returns, so other windows are told about the change after
            // the import ends, whatever its outcome.
            Notify(WindowInfo.TerminologyChanged);
        }

        /// <summary>
        /// Reads a sheet of ExportXLS back: a term known by its id (QID, ZID) takes the sheet's text, another
        /// text is added as a term to the entry of its group; abbreviations and comments are added as sub-terms.
        /// </summary>
        private void ImportXLS(string filename, ITerminology term, BackgroundWorker bw) {
            // Only the terms for the effective culture pair take part. known maps each existing
            // term's ID to the term object, so ID columns written by ExportXLS can be matched
            // back.
            Cul scul = Session_.DataSource.EffSrcCul;
            Cul tcul = Session_.DataSource.EffTgtCul;
            TerminologyData termData = term.GetTerminology(scul, tcul);
            Dictionary<Guid, MainTerm> known = new Dictionary<Guid, MainTerm>();
            foreach (MainTerm t in termData.Terms.Keys)
                known[t.ID] = t;
            BaseSpreadsheet spreadsheet = BaseSpreadsheet.OpenOrCreate(filename, false, true);
            try {
                BaseSheet sheet = spreadsheet.Sheets[0];
                // Row 4 is the header row that ExportXLS writes, with the culture names in the SRC
                // and TGT columns. A sheet made for another culture pair is rejected before
                // anything is changed.
                if (sheet.GetValue(4, (uint)XLSColumns.SRC) != scul.Name || sheet.GetValue(4, (uint)XLSColumns.TGT) != tcul.Name)
                    throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("WindowTerminology.XLSWrongCultureInfos"));
                Dictionary<string, TermRelation> groups = new Dictionary<string, TermRelation>();
                // Data starts at row 5, below ExportXLS's three info rows and its header. Progress
                // is scaled to the row count: for example, row 50 of 200 reports 25.
                for (uint row = 5; row <= sheet.RowCount; row++) {
                    bw.ReportProgress((int)(row * 100 / sheet.RowCount));
                    // A cancel stops reading at once. Terms already written stay, and the finally
                    // block still closes the file.
                    if (bw.CancellationPending)
                        return;
                    // a row without a group is an entry of its own
                    string group = sheet.GetValue(row, (uint)XLSColumns.GROUP);
                    TermRelation relation;
                    // groups maps each group value from the sheet to the entry built for it
                    // earlier in this import. The first row of a group starts with no relation, so
                    // its term opens a new entry or keeps its known one.
                    if (group == "" || !groups.TryGetValue(group, out relation))
                        relation = null;
                    // The source term goes first. The relation it returns is passed to the target
                    // call, so both texts of a row end up in the same entry. Only the target side
                    // reads the "x" mark of the not-word column.
                    relation = ImportXLSTerm(termData, known, relation, scul, sheet.GetValue(row, (uint)XLSColumns.SRC), sheet.GetValue(row, (uint)XLSColumns.SRCID),
                        sheet.GetValue(row, (uint)XLSColumns.SRCABB), sheet.GetValue(row, (uint)XLSColumns.SRCCOMMENT), false);
                    relation = ImportXLSTerm(termData, known, relation, tcul, sheet.GetValue(row, (uint)XLSColumns.TGT), sheet.GetValue(row, (uint)XLSColumns.TGTID),
                        sheet.GetValue(row, (uint)XLSColumns.TGTABB), sheet.GetValue(row, (uint)XLSColumns.TGTCOMMENT), sheet.GetValue(row, (uint)XLSColumns.TGTNOWORD) == "x");
                    // Rows without a group value are never remembered, so each of them forms its
                    // own entry.
                    if (group != "" && relation != null)
                        groups[group] = relation;
                }
            } finally {
                spreadsheet.Close();
            }
        }

        /// <summary>
        /// Resolves one cell of a row. If the ID parses as a Guid and is known, the existing term
        /// is kept and gets the sheet's text only when that text is non-empty and different; an
        /// empty cell never blanks a term. Otherwise a non-empty text becomes a new Term, or a
        /// NotTerm when noword is set, in the given relation. If the text is empty and the ID is
        /// unknown, the relation comes back unchanged and the sub-term cells are ignored.
        /// </summary>
        private static TermRelation ImportXLSTerm(TerminologyData termData, Dictionary<Guid, MainTerm> known, TermRelation relation, Cul cul,
                                                  string text, string id, string abbreviations, string comments, bool noword) {
            MainTerm t;
            Guid guid;
            text = text.Trim();
            if (Guid.TryParse(id, out guid) && known.TryGetValue(guid, out t)) {
                if (text != "" && text != t.Text) {
                    t.Text = text;
                    termData.Terminology.UpdateTerm(t);
                }
            }
            else if (text != "")
                t = termData.Terminology.AddTerm(noword ? TermType.NotTerm : TermType.Term, text, cul, "", PartOfSpeech.Unspecified, relation);
            else
                return relation;
            // Sub-terms are handled only when a term was found or created.
            ImportXLSSubTerms(termData.Terminology, t, TermType.Abbreviation, abbreviations);
            ImportXLSSubTerms(termData.Terminology, t, TermType.Description, comments);
            // Returns the term's own entry so that the caller can put the next term of the row
            // into it.
            return termData.Terms[t];
        }

        /// <summary>
        /// Splits on " | ", the separator ExportXLS uses for several abbreviations or comments.
        /// Empty pieces are dropped, so "ca. | approx." yields two texts. A piece that equals an
        /// existing sub-term of the same type (after trimming) or the term's own text is skipped,
        /// so importing the same sheet twice adds nothing the second time. The text is added as
        /// split, without trimming.
        /// </summary>
        private static void ImportXLSSubTerms(ITerminology terminology, MainTerm term, TermType type, string texts) {
            foreach (string text in texts.Split(new string[] { " | " }, StringSplitOptions.RemoveEmptyEntries)) {
                // an abbreviation or comment exported in place of its term is the term itself
                bool known = text.Trim() == term.Text;
                foreach (ITerm sub in term.SubTerms.Keys)
                    known |= sub.Type == type && sub.Text == text.Trim();
                if (!known)
                    terminology.AddSubTerm(term, type, text);
            }
        }

        /// <summary>
        /// Counts the entry's Term-type items whose culture equals tcul exactly. ExportXLS uses
        /// this to find entries with no target-culture term.
        /// </summary>
        private int getSubtermCOunt(List<ITerm> subterms, Cul tcul)
        {
            int i = 0;
            foreach (var term in subterms)
            {
                if ( (term.Type == TermType.Term)
                    && ((MainTerm)term).Culture.Equals(tcul))
                    i++;
            }
            return i;
        }

        /// <summary>
        /// Writes the current terminology for the effective cultures to the first sheet, one block
        /// of rows per entry. Returns false if cancelled, in which case the file is closed without
        /// saving, and true after saving. The layout is the one ImportXLS reads back.
        /// </summary>
        private bool ExportXLS(string filename, bool exportEmpty, bool exportNonProj, ITerminology term, BackgroundWorker bw) {
            Cul scul = Session_.DataSource.EffSrcCul;
            Cul tcul = Session_.DataSource.EffTgtCul;
            var termData = term.GetTerminology(scul, tcul);
          
            // Each term maps to its entry. The dictionary is used as a set, so every entry is
            // listed once even though it is reached through each of its terms.
            var unsorted = new Dictionary<TermRelation, object>();
            foreach (var term1 in termData.Terms)
            {
                if (!unsorted.ContainsKey(term1.Value))
                    unsorted.Add(term1.Value, null);
            }

            List<List<ITerm>> terms = new List<List<ITerm>>();
            foreach (var termRelation in unsorted.Keys)
            {
                List<ITerm> terms1 = new List<ITerm>();
                foreach (MainTerm t in termRelation.TermsRelated)
                    terms1.Add(t);
                // Terms within an entry are sorted with TermComparer. Entries are then sorted by
                // the text of their first term, compared in the source culture.
                terms1.Sort(new TermComparer());
                terms.Add(terms1);
            }
            terms.Sort(new Comparison<List<ITerm>>(delegate(List<ITerm> l1, List<ITerm> l2) {
                return ExtString.Compare(l1[0].Text, l2[0].Text, true, scul);
            }));

            BaseSpreadsheet spreadsheet = BaseSpreadsheet.OpenOrCreate(filename, true, false);
            try {
                BaseSheet sheet = spreadsheet.Sheets[0];
                BaseFont fontHeader = sheet.CreateFont();
                fontHeader.Bold = true;

 
                BaseFont fontIDs = sheet.CreateFont();
                fontIDs.Color = Color.Gray;

                BaseFill fillEven = sheet.CreateFill();
                fillEven.BackgroundColor = Color.White;

                BaseFill fillOdd = sheet.CreateFill();
                fillOdd.BackgroundColor = Color.LightGray;
                uint row = 1;


                // Rows 1 to 3 hold the terminology name, the export time and the user name (empty
                // if there is none). Row 4 gets the column headers, and entries start at row 5.
                sheet.SetValues(row++, "TermExport",term.Name);
                sheet.SetValues(row++, "am", ExtDateTime.ToString(DateTime.Now, "G", LanguageTexts.DefaultTexts.CurrentCulture));
                sheet.SetValues(row++, "von", Session_.Username ??"");

                sheet.SetColumnWidth((uint)XLSColumns.GROUP, 10f);
                sheet.SetValue(row, (uint)XLSColumns.GROUP, "Gruppe");
                sheet.SetColumnWidth((uint)XLSColumns.SRC, 40f);
                // The SRC and TGT headers hold the culture names that ImportXLS checks at row 4.
                sheet.SetValue(row, (uint)XLSColumns.SRC, scul.Name);
                sheet.SetColumnWidth((uint)XLSColumns.SRCABB, 40f);
                sheet.SetValue(row, (uint)XLSColumns.SRCABB, scul.Name + " Abk.");
                sheet.SetColumnWidth((uint)XLSColumns.SRCCOMMENT, 40f);
                sheet.SetValue(row, (uint)XLSColumns.SRCCOMMENT, "Kommentar");
                sheet.SetColumnWidth((uint)XLSColumns.TGT, 40f);
                sheet.SetValue(row, (uint)XLSColumns.TGT, tcul.Name);
                sheet.SetColumnWidth((uint)XLSColumns.TGTABB, 40f);
                sheet.SetValue(row, (uint)XLSColumns.TGTABB, tcul.Name + " Abk.");
                sheet.SetColumnWidth((uint)XLSColumns.TGTCOMMENT, 40f);
                sheet.SetValue(row, (uint)XLSColumns.TGTCOMMENT, tcul.Name + " Erläuterung");
                sheet.SetColumnWidth((uint)XLSColumns.TGTNOWORD, 10f);
                sheet.SetValue(row, (uint)XLSColumns.TGTNOWORD, "Unwort");
                sheet.SetColumnWidth((uint)XLSColumns.SRCID, 10f);
                sheet.SetValue(row, (uint)XLSColumns.SRCID, "QID");
                sheet.SetColumnWidth((uint)XLSColumns.TGTID, 10f);
                sheet.SetValue(row, (uint)XLSColumns.TGTID, "ZID");
                sheet.SetFont(row, fontHeader);
                row++;

                int i=0;
                bool even =true;
                foreach (List<ITerm> terms1 in terms) {
                    // Progress counts entries, not rows: for example, the 10th of 40 entries
                    // reports 25.
                    bw.ReportProgress((i++ * 100) / terms.Count);
                    if (bw.CancellationPending)
                        return false;
                    uint srcRow = row;
                
                    var termsubcount=getSubtermCOunt(terms1, tcul);
                    // When empty entries are not wanted, an entry without a target-culture Term is
                    // skipped and takes no rows.
                    if (termsubcount < 1 && exportEmpty == false) 
                        continue;

                    // When only project terms are wanted, an entry is kept only if the data source
                    // finds translations matching the text of at least one of its source-language
                    // terms or their sub-terms. This costs one query per term and sub-term.
                    if (exportNonProj == false)
                    {
                        var haveProjectRelevantTerms = false;
                        foreach (MainTerm srcTerm in terms1)
                        {
                            if (Culture.IsSameLanguage(srcTerm.Culture, scul))
                            {
                                List<object[]> _terms = Session_.DataSource.GetTranslationsMatchingTerm(null, srcTerm.Text, scul, tcul);
                                if (_terms.Count > 0)
                                {
                                    haveProjectRelevantTerms = true;
                                }
                                foreach (SubTerm sub in srcTerm.SubTerms.Keys)
                                {
                                    _terms = Session_.DataSource.GetTranslationsMatchingTerm(null, sub.Text, scul, tcul);
                                    if (_terms.Count > 0)
                                    {
                                        haveProjectRelevantTerms = true;
                                    }
                                }
                            }
                        }
                        if(!haveProjectRelevantTerms) continue;
                    }
                    foreach (MainTerm srcTerm in terms1)
                    {
                        // Clears the ten columns of the next source row before each term, so cells
                        // from a shorter target side or a skipped term are written empty.
                        sheet.SetValues(srcRow, "", "", "", "", "", "", "", "", "", "");
                        // Source-language terms go down from the block's first row. Abbreviation
                        // or description main terms put their text in the abbreviation or comment
                        // column instead of SRC. On import the empty SRC keeps the known term
                        // unchanged, and its own text is then skipped as a sub-term.
                        if (Culture.IsSameLanguage(srcTerm.Culture, scul)) {
                            string srcComments = "";
                            string srcAbbreviations = "";
                            // GROUP holds the entry's TermRelationID, so every row of the block
                            // carries the same group value and ImportXLS puts them back into one
                            // entry.
                            sheet.SetValue(srcRow, (uint)XLSColumns.GROUP, termData.Terms[srcTerm].TermRelationID.ToString());
                            sheet.SetFont(srcRow, (uint)XLSColumns.GROUP, fontIDs);

                            if (srcTerm.Type == TermType.Abbreviation)
                                srcAbbreviations = srcTerm.Text;
                            else if (srcTerm.Type == TermType.Description)
                                srcComments = srcTerm.Text;
                            else
                                sheet.SetValue(srcRow, (uint)XLSColumns.SRC, srcTerm.Text);
                            // Sub-terms of the same type are joined with " | ": for example, the
                            // abbreviations "ca." and "approx." become "ca. | approx.".
                            foreach (SubTerm sub in srcTerm.SubTerms.Keys) {
                                if (sub.Type == TermType.Abbreviation) {
                                    if (srcAbbreviations != "") {
                                        srcAbbreviations += " | ";
                                    }
                                    srcAbbreviations += sub.Text;
                                }
                                else if (sub.Type == TermType.Description) {
                                    if (srcComments != "") {
                                        srcComments += " | ";
                                    }
                                    srcComments += sub.Text;
                                }
                            }
                            sheet.SetValue(srcRow, (uint)XLSColumns.SRCABB, srcAbbreviations);
                            sheet.SetValue(srcRow, (uint)XLSColumns.SRCCOMMENT, srcComments);
                            sheet.SetValue(srcRow, (uint)XLSColumns.SRCID, srcTerm.ID.ToString());
                            sheet.SetFont(srcRow, (uint)XLSColumns.SRCID, fontIDs);
                            srcRow++;
                        }
                    }
                    // Target-language terms also start at the block's first row, so source and
                    // target share rows side by side. Each target row rewrites the same GROUP
                    // value.
                    uint tgtRow = row;
                    foreach (MainTerm tgtTerm in terms1) {
                        string tgtComments = "";
                        string tgtAbbreviations = "";
                        if (Culture.IsSameLanguage(tgtTerm.Culture, tcul)) {
                            sheet.SetValue(tgtRow, (uint)XLSColumns.GROUP, termData.Terms[tgtTerm].TermRelationID.ToString());
                            sheet.SetFont(tgtRow, (uint)XLSColumns.GROUP, fontIDs);
                            if (tgtTerm.Type == TermType.Abbreviation)
                                tgtAbbreviations = tgtTerm.Text;
                            else if (tgtTerm.Type == TermType.Description)
                                tgtComments = tgtTerm.Text;
                            else
                                sheet.SetValue(tgtRow, (uint)XLSColumns.TGT, tgtTerm.Text);

                            sheet.SetValue(tgtRow, (uint)XLSColumns.TGTID, tgtTerm.ID.ToString());
                            sheet.SetFont(tgtRow, (uint)XLSColumns.TGTID, fontIDs);
                            // A NotTerm is marked with "x", which ImportXLS reads back as noword.
                            // There is no such column for source terms.
                            if (tgtTerm.Type == TermType.NotTerm)
                                sheet.SetValue(tgtRow, (uint)XLSColumns.TGTNOWORD, "x");
                            foreach (SubTerm sub in tgtTerm.SubTerms.Keys) {
                                if (sub.Type == TermType.Abbreviation) {
                                    if (tgtAbbreviations != "") {
                                        tgtAbbreviations += " | ";
                                    }
                                    tgtAbbreviations += sub.Text;
                                }
                                else if (sub.Type == TermType.Description) {
                                    if (tgtComments != "") {
                                        tgtComments += " | ";
                                    }
                                    tgtComments += sub.Text;
                                }
                            }
                            sheet.SetValue(tgtRow, (uint)XLSColumns.TGTABB, tgtAbbreviations);
                            sheet.SetValue(tgtRow, (uint)XLSColumns.TGTCOMMENT, tgtComments);
                            tgtRow++;
                        }
                    }
                    // A block is as tall as its longer side. For example, 2 source and 3 target
                    // terms fill rows r to r+2, and the next entry starts at r+3. Blocks alternate
                    // fills, starting with light gray for the first entry, then white.
                    for (uint mergerow = row; mergerow < Math.Max(srcRow, tgtRow); mergerow++) {
                        if (even) {
                            sheet.SetFill(mergerow, fillOdd);
                        }
                        else {
                            sheet.SetFill(mergerow, fillEven);
                        }
                    }
                    even = !even;

                    row =  Math.Max(srcRow, tgtRow);
                }
                // The file is saved only after every entry is written. An exception or a cancel
                // leaves it closed without saving.
                spreadsheet.Save();
            } finally {
                spreadsheet.Close();
            }
            return true;
        }

        private void HandleClickTerminologyExportXML(object sender, EventArgs e) {
            SaveFileDialog sfd = new SaveFileDialog();
            // The filter offers the same XML entry twice.
            sfd.Filter = LanguageTexts.DefaultTexts.GetText("select.XLMFiles") + "|*.xml|" + LanguageTexts.DefaultTexts.GetText("select.XLMFiles") + "|*.xml";
            sfd.RestoreDirectory = true;
            sfd.InitialDirectory = Session_.UserSettings.LastDirectory;
            if (sfd.ShowDialog() == DialogResult.Cancel)
                return;
            Session_.UserSettings.LastDirectory = Path.GetDirectoryName(sfd.FileName);
            ITerminology term = Session_.Terminologies.CurrentTerminology;
            new ProgressWorker(string.Format(LanguageTexts.DefaultTexts.GetText("progress.ExportXLS"), Path.GetFileName(sfd.FileName)), Session_.DataSource) {
                DoWork = delegate(object _sender, DoWorkEventArgs _e) {
                    // The converter is given the whole Session_.Terminologies collection and the
                    // file name. Its boolean result decides whether the success message is shown.
                    Trados2005Converter trados2005Converter = new Trados2005Converter(Session_.Terminologies, sfd.FileName, (BackgroundWorker)_sender);
                    _e.Result = trados2005Converter.Export();
                },
                WorkCompleted = delegate(object _sender, RunWorkerCompletedEventArgs _e) {
                    if (_e.Error != null) {
                        ErrorManager.Write("Terminology export XLS failed.", _e.Error);
                        TEMessageBox.ShowError("error.XLSExportError", sfd.FileName);
                        return;
                    }
                    if (((bool)_e.Result))
                        TEMessageBox.ShowInfo("WindowTerminology.ExportXLSFinished");
                }
            }.DoWorkerAndWait(true);
        }

        private void HandleClickTerminologyExportXLS(object sender, EventArgs e) {
            // The options dialog comes first, so cancelling it never shows the file dialog.
            using (frmExportTerm dlg = new frmExportTerm()) {
            if (dlg.ShowDialog() == DialogResult.Cancel)
                return;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = LanguageTexts.DefaultTexts.GetText("select.XLSXFiles") + "|*.xlsx|" + LanguageTexts.DefaultTexts.GetText("select.XLSFiles") + "|*.xls";
            sfd.RestoreDirectory = true;
            sfd.InitialDirectory = Session_.UserSettings.LastDirectory;
            if (sfd.ShowDialog() == DialogResult.Cancel)
                return;
            Session_.UserSettings.LastDirectory = Path.GetDirectoryName(sfd.FileName);
                 // ProjektOnly turns off export of non-project entries, and RemoveEmpty turns off
                 // export of empty entries; both flags are passed inverted to ExportXLS.
                 bool exportnonProj = !dlg.Control.ProjektOnly;
            bool exportempty   = !dlg.Control.RemoveEmpty;
            ITerminology term = Session_.Terminologies.CurrentTerminology;
            new ProgressWorker(string.Format(LanguageTexts.DefaultTexts.GetText("progress.ExportXLS"), Path.GetFileName(sfd.FileName)), Session_.DataSource) {
                DoWork = delegate(object _sender, DoWorkEventArgs _e) {
                    _e.Result = ExportXLS(sfd.FileName, exportempty, exportnonProj, term, (BackgroundWorker)_sender);
                },
                WorkCompleted = delegate(object _sender, RunWorkerCompletedEventArgs _e) {
                    if (_e.Error != null) {
                        ErrorManager.Write("Terminology export XLS failed.", _e.Error);
                        TEMessageBox.ShowError("error.XLSExportError", sfd.FileName);
                        return;
                    }
                    // A false result means the export was cancelled, so no message is shown.
                    if (((bool)_e.Result))
                        TEMessageBox.ShowInfo("WindowTerminology.ExportXLSFinished");
                }
            }.DoWorkerAndWait(true);
            }
        }

        private void HandleClickTerminologyCreate(object sender, EventArgs e) {
            using (frmSelectCreateTerminology dlgNewTerminology = new frmSelectCreateTerminology(true, this.Session_))
            if (dlgNewTerminology.ShowDialog() == DialogResult.OK && dlgNewTerminology.Terminology != null) {
                try {
                    Session_.DataSource.AddTerminologyConnection(dlgNewTerminology.Terminology);
                    Session_.Terminologies.Add(dlgNewTerminology.Terminology);
                } catch (DataSourceException ex) {
                    TEMessageBox.ShowError("error.GenericError", "Create Terminology failed:\n" + ex.Message);
                    return;
                }
                this.cbxTerm.Enabled = this.Session_.TaskRights.CanReadTerminology;
                this.btnRemoveTerm.Enabled = this.Session_.TaskRights.CanReadTerminology;
                this.btnUpdateTermCount.Enabled = true;
                // The new item is appended and selected. Since it is also last in the session's
                // list, the combo index stays aligned with it, and the selection handler loads it
                // into m_cache.
                this.cbxTerm.Items.Add(dlgNewTerminology.Terminology.Description);
                this.cbxTerm.SelectedIndex = this.cbxTerm.Items.Count - 1;
                this.m_TermEditor.Visible = Session_.TaskRights.CanReadTerminology;
                // Runs after the selection, so m_cache is already set and the commands that depend
                // on data can be enabled.
                this.UpdateMenuStates(true);
                Notify(WindowInfo.UpdateMenu);
                Notify(WindowInfo.AfterOpenTerminology);
            }
        }

        private void HandleClickTerminologyAdd(object sender, EventArgs e) {
            using (frmSelectCreateTerminology dlgNewTerminology = new frmSelectCreateTerminology(false, this.Session_))
            if (dlgNewTerminology.ShowDialog() == DialogResult.OK && dlgNewTerminology.Terminology != null) {
                try {
                    // Database terminologies must pass the version check first; refusing an
                    // upgrade or failing the login cancels the add.
                    if (!CheckVersionUpdate(dlgNewTerminology.Terminology))
                        return;
                    dlgNewTerminology.Terminology.Open(); // a file it refuses is left out of the session and the project
                    // Unlike Create, the terminology joins the session before the data source
                    // connection is added.
                    Session_.Terminologies.Add(dlgNewTerminology.Terminology);
                    Session_.DataSource.AddTerminologyConnection(dlgNewTerminology.Terminology);
                } catch (DataSourceException ex) {
                    TEMessageBox.ShowError("error.GenericError", "Add Terminology failed:\n" + ex.Message);
                    return;
                }
                this.cbxTerm.Enabled = this.Session_.TaskRights.CanReadTerminology;
                this.btnRemoveTerm.Enabled = this.Session_.TaskRights.CanReadTerminology;
                this.btnUpdateTermCount.Enabled = true;
                this.cbxTerm.Items.Add(dlgNewTerminology.Terminology.Description);
                this.cbxTerm.SelectedIndex = this.cbxTerm.Items.Count - 1;
                this.m_TermEditor.Visible = Session_.TaskRights.CanReadTerminology;
                this.UpdateMenuStates(true);
                Notify(WindowInfo.UpdateMenu);
                Notify(WindowInfo.AfterOpenTerminology);
            }
        }

        /// <summary>
        /// Returns true for any terminology that is not a PostgresDBTerminology. For a database
        /// terminology it loops until the version can be read. An AccessDeniedException prompts a
        /// login to the same server port and retries with a new object for the same database name;
        /// giving up the login returns false.
        /// </summary>
        private bool CheckVersionUpdate(ITerminology term) {
            var mserver = this.Session_.TEMaster;
            PostgresDBTerminology dbterm = term as PostgresDBTerminology;
            if (dbterm == null)
                return true;
            var dname = dbterm.DatabaseName;
            for (; ; )
            {
                int version;
                try
                {
                    version = dbterm.GetDatabaseVersion();
                }
                catch (AccessDeniedException)
                {
                    mserver = Session_.DatabaseLogin(mserver.ServerPort, false, true, null, null, false);
                    if (mserver == null)
                        return false;
                    dbterm = new PostgresDBTerminology(mserver, dname);
                    continue;
                }
                // An older database is upgraded only if the user agrees, and saying no returns
                // false. A newer database than this program knows returns false after a message. A
                // matching version leaves the loop with true.
                if (version < dbterm.LatestVersion) {
                    if (TEMessageBox.ShowYesNo("info.UpgradeDatabaseShort","info.UpgradeDatabaseTerm") == DialogResult.Yes) {
                        bool upgradeFailed = false;
                        ProgressWorker upgradeWorker = new ProgressWorker(LanguageTexts.DefaultTexts.GetText("progress.UpgradeDatabase"), dbterm);
                        upgradeWorker.DoWork = delegate(object _sender, DoWorkEventArgs _e) {
                            dbterm.UpgradeDatabase();
                        };
                        upgradeWorker.WorkCompleted = delegate(object _sender, RunWorkerCompletedEventArgs _e) {
                            if (_e.Error != null) {
                                upgradeFailed = true;
                                ErrorManager.Write("Could not upgrade database", _e.Error);
                                TEMessageBox.ShowError("error.UpgradeDatabase", _e.Error);
                            }
                        };
                        // upgradeFailed is set in WorkCompleted and read right after
                        // DoWorkerAndWait returns, so this relies on the completion delegate
                        // having run by then. After a successful upgrade the loop ends without
                        // reading the version again.
                        upgradeWorker.DoWorkerAndWait(false);
                        if (upgradeFailed)
                            return false;
                    }
                    else {
                        return false;
                    }
                }
                else if (version > dbterm.LatestVersion) {
                    TEMessageBox.ShowInfo("info.DatabaseVersionNewer");
                    return false;
                }
                break;
            }
            return true;
        }

        private void HandleClickTerminologyFill(object sender, EventArgs e) {
            ITerminology currentTerminology = Session_.Terminologies.CurrentTerminology;
            using (frmGenerateTerminology generateDlg = new frmGenerateTerminology()) {
            LanguageTexts.DefaultTexts.LocalizeControls(generateDlg, "frmGenerateTerminology");
            // Source and target are fixed to the data source's effective cultures and cannot be
            // changed in the dialog.
            generateDlg.cboSource.Items.Add(Session_.DataSource.EffSrcCul);
            generateDlg.cboSource.SelectedIndex = 0;
            generateDlg.cboSource.Enabled = false;
            generateDlg.cboTarget.Items.Add(Session_.DataSource.EffTgtCul);
            generateDlg.cboTarget.SelectedIndex = 0;
            generateDlg.cboTarget.Enabled = false;
            if (generateDlg.ShowDialog() == DialogResult.Cancel)
                return;
            Cursor = Cursors.WaitCursor;
            bool casesensitive = generateDlg.chkCaseSensitive.Checked;
            bool translate = generateDlg.chkTranslate.Checked;
            new ProgressWorker(LanguageTexts.DefaultTexts.GetText("progress.GenerateTerminology"), Session_.DataSource) {
                DoWork = delegate(object _sender, DoWorkEventArgs _e) {
                    // Passes every translation of the data source, together with the
                    // case-sensitive and translate options read from the dialog before the work
                    // starts, to the current terminology's CreateEntries.
                    Session_.Terminologies.CurrentTerminology.CreateEntries(Session_.DataSource.GetTranslations(), casesensitive, translate);
                },
                WorkCompleted = delegate(object _sender, RunWorkerCompletedEventArgs _e) {
                    if (_e.Error != null) {
                        ErrorManager.Write("Terminology generation failed.", _e.Error);
                        TEMessageBox.ShowError("error.GenericError", _e.Error.Message);
                    }
                }
            }.DoWorkerAndWait(true);
            // The notifications and the cursor reset run after DoWorkerAndWait returns, even when
            // the work failed.
            Notify(WindowInfo.TerminologyChanged);
            Notify(WindowInfo.UpdateMenu);
            Cursor = Cursors.Default;
            }
        }

        private void HandleClickRemoveTerminology(object sender, EventArgs e) {
            // The index is taken before anything is removed, so it still names the removed
            // terminology's combo item.
            int removeIndex = this.cbxTerm.SelectedIndex;
            // Nothing is closed or removed unless the data source drops its connection to the
            // terminology; the terminology is closed only after that succeeds.
            if (!Session_.DataSource.RemoveTerminologyConnection(Session_.Terminologies.CurrentTerminology)) {
                TEMessageBox.ShowError("error.TerminologyConnectionRemoveFailed");
                return;
            }
            Session_.Terminologies.CurrentTerminology.Close();
            Session_.Terminologies.Remove(Session_.Terminologies.CurrentTerminology);
            this.cbxTerm.Items.RemoveAt(removeIndex);
            // Removing the last terminology clears the cache and the editor binding. Otherwise the
            // selection moves to the next item, or to the new last item when the removed one was
            // last. With 3 items, removing index 2 selects index 1, and removing index 0 selects
            // the former item 1, now at index 0.
            if (this.cbxTerm.Items.Count == 0) {
                this.cbxTerm.Enabled = false;
                this.btnRemoveTerm.Enabled = false;
                this.btnUpdateTermCount.Enabled = false;
                this.m_TermEditor.Visible = false;
                m_cache = null;
                m_TermEditor.DataSource = null;
                Notify(WindowInfo.TerminologyChanged);
                Notify(WindowInfo.UpdateMenu);
            }
            else if (removeIndex > this.cbxTerm.Items.Count - 1) {
                this.cbxTerm.SelectedIndex = this.cbxTerm.Items.Count - 1;
            }
            else {
                this.cbxTerm.SelectedIndex = removeIndex;
            }
            UpdateMenuStates(true);
        }

        private void HandleClickTerminologyGenerate(object sender, EventArgs e) {
            using (var dlg = new frmAutoGenerateTerminology(this.Session_)) {
            if (dlg.ShowDialog() == DialogResult.Cancel)
                return;
            // Generates entries into m_cache from translations, the translation memory or a
            // two-column Excel sheet, depending on the dialog's choice.
            ProgressWorker findTermWorker = new ProgressWorker(LanguageTexts.DefaultTexts.GetText("progress.GenerateTerminology"), null);
            int selectedIndex = this.cbxTerm.SelectedIndex;
            findTermWorker.DoWork = delegate(object _sender, DoWorkEventArgs _e) {
                BackgroundWorker worker = (BackgroundWorker)_sender;
                var dt = this.Session_.DataSource.GetTranslations(); //Daten auslesen
                // Spalten zuordnen
                var srccolumn  = this.Session_.DataSource .CulCol.Src.GetEffColName();
                var tgtcolumn  = this.Session_.DataSource .CulCol.Tgt.GetEffColName();
                var auto = new GenerateTerminology();
                // CopyCurrentTranslation turns each translation row into one entry: the whole
                // source text as a source term, plus the whole target text as a target term in the
                // same entry. AddTerm returns the term, and m_cache.Terms maps it to its entry.
                if (dlg.Selection .Equals(frmAutoGenerateTerminology.ButtonSelection.CopyCurrentTranslation))
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (worker.CancellationPending)
                                return;
                            var ctype = TEContentType.ParseContentType(dt.Rows[i]["contenttype"]);
                            var src = StringOps.SubstituteXMLText(dt.Rows[i][srccolumn].ToString(), true, true, ctype);
                            var tgt = StringOps.SubstituteXMLText(dt.Rows[i][tgtcolumn].ToString(), true, true, ctype);
                            var termrelation = m_cache.Terminology.AddTerm(TermType.Term, src, Session_.DataSource.EffSrcCul, "", PartOfSpeech.Unspecified, null);
                            var termrelation2 = m_cache.Terminology.AddTerm(TermType.Term, tgt, Session_.DataSource.EffTgtCul, "", PartOfSpeech.Unspecified, m_cache.Terms[termrelation]);
                            worker.ReportProgress((i * 100) / dt.Rows.Count);
                        }
                    }
                    else if (dlg.Selection.Equals(frmAutoGenerateTerminology.ButtonSelection.CurrentTranslation) || (dlg.Selection.Equals(frmAutoGenerateTerminology.ButtonSelection.TM)) || (dlg.Selection.Equals(frmAutoGenerateTerminology.ButtonSelection.SimpleExcel)))
                    {
                        // The other three choices feed text pairs to GenerateTerminology in a
                        // fixed order: a first pass calls fuelleWoerterlisten for every pair, then
                        // fillAllocation runs once, then a second pass calls fuelleZuordnung for
                        // every pair. Both passes must see the same pairs in the same order.
                        if (dlg.Selection.Equals(frmAutoGenerateTerminology.ButtonSelection.CurrentTranslation))
                        {
                            for (int j = 0; j < dt.Rows.Count; j++)
                            {
                                if (worker.CancellationPending)
                                    break;
                                var ctype = TEContentType.ParseContentType(dt.Rows[j]["contenttype"]);
                                var src = StringOps.SubstituteXMLText(dt.Rows[j][srccolumn].ToString(), true, true, ctype);
                                var tgt = StringOps.SubstituteXMLText(dt.Rows[j][tgtcolumn].ToString(), true, true, ctype);
                                auto.fuelleWoerterlisten(src, tgt);
                            }
                            auto.fillAllocation();
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                if (worker.CancellationPending)
                                    break;
                                var ctype = TEContentType.ParseContentType(dt.Rows[i]["contenttype"]);
                                var src = StringOps.SubstituteXMLText(dt.Rows[i][srccolumn].ToString(), true, true, ctype);
                                var tgt = StringOps.SubstituteXMLText(dt.Rows[i][tgtcolumn].ToString(), true, true, ctype);
                                auto.fuelleZuordnung(src, tgt);
                            }
                        }
                        else if(dlg.Selection.Equals(frmAutoGenerateTerminology.ButtonSelection.TM))
                        {
                            // Translation memory rows for the effective culture pair are read with
                            // the project's source and target column names, and replacement tags
                            // are removed rather than substituted.
                            var dt1 = this.Session_.TranslationMemory.GetTranslationMemory(Session_.DataSource.EffSrcCul, Session_.DataSource.EffTgtCul);
                            for (int i = 0; i < dt1.Rows.Count; i++)
                            {
                                if (worker.CancellationPending)
                                    break;
                                var ctype = TEContentType.ParseContentType(dt1.Rows[i]["contenttype"]);
                                var src = StringOps.RemoveReplacementTags(dt1.Rows[i][srccolumn].ToString(),ctype);
                                var tgt = StringOps.RemoveReplacementTags(dt1.Rows[i][tgtcolumn].ToString(),ctype);
                                auto.fuelleWoerterlisten(src, tgt);
                            }
                            auto.fillAllocation();
                            for (int i = 0; i < dt1.Rows.Count; i++)
                            {
                                if (worker.CancellationPending)
                                    break;
                                var ctype = TEContentType.ParseContentType(dt1.Rows[i]["contenttype"]);
                                var src = StringOps.RemoveReplacementTags(dt1.Rows[i][srccolumn].ToString(),ctype);
                                var tgt = StringOps.RemoveReplacementTags(dt1.Rows[i][tgtcolumn].ToString(),ctype);
                                auto.fuelleZuordnung(src, tgt);
                            }
                        }
                        else
                        {
                            var excelSpreadsheet = BaseSpreadsheet.OpenOrCreate(dlg.Excelpath, false, true);
                            try
                            {
                                var sheet = excelSpreadsheet.Sheets[0];
                                Cul xlscul;
                                Cul xlstgtcul;
                                try
                                {
                                    // Cells (1,1) and (1,2) must hold IETF culture tags. A tag
                                    // that cannot be parsed gives ImportXLSFailed, and tags whose
                                    // culture names differ from the effective cultures give
                                    // XLSWrongCultureInfos. Pairs are then read from column 1 and
                                    // column 2, starting at row 2.
                                    xlscul = CulFac.FromIETF(sheet.GetValue(1, 1), false);
                                    xlstgtcul = CulFac.FromIETF(sheet.GetValue(1, 2), false);
                                }
                                catch
                                {
                                    throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("WindowTerminology.ImportXLSFailed"));
                                }
                                if ((!Session_.DataSource.EffSrcCul.Name.Equals(xlscul.Name)) || (!Session_.DataSource.EffTgtCul.Name.Equals(xlstgtcul.Name)))
                                {
                                    throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("WindowTerminology.XLSWrongCultureInfos"));
                                }
                                var rowcounts = sheet.RowCount;
                                for (uint i = 2; i <= rowcounts; i++)
                                {
                                    if (worker.CancellationPending)
                                        break;
                                    var src = sheet.GetValue(i, 1);
                                    var tgt = sheet.GetValue(i, 2);
                                    auto.fuelleWoerterlisten(src, tgt);
                                }
                                auto.fillAllocation();
                                for (uint i = 2; i <= rowcounts; i++)
                                {
                                    if (worker.CancellationPending)
                                        break;
                                    var src = sheet.GetValue(i, 1);
                                    var tgt = sheet.GetValue(i, 2);
                                    auto.fuelleZuordnung(src, tgt);
                                }
                            }
                            finally
                            {
                                excelSpreadsheet.Close();
                            }
                        }

                    // Every pair in SichereZuordnungen becomes an entry of its own, and its source
                    // term gets Frequency 9999.
                    foreach (var wort in auto.SichereZuordnungen)
                    {
                        // Once a cancel is pending, every later loop stops at its first check, so
                        // no further terms are added. fillAllocation still runs in between.
                        if (worker.CancellationPending)
                            break;
                        var termrelation5 = m_cache.Terminology.AddTerm(TermType.Term, wort.Key, Session_.DataSource.EffSrcCul, "", PartOfSpeech.Unspecified, null);
                        termrelation5.Frequency = 9999;
                        var termrelation6 = m_cache.Terminology.AddTerm(TermType.Term, wort.Value,Session_.DataSource.EffTgtCul, "", PartOfSpeech.Unspecified, m_cache.Terms[termrelation5]);
                    }
                    // Zuordnung is indexed as [target word, source word]. A source word is skipped
                    // if any target word scores -1 for it. Otherwise, with a highest score above
                    // 0, it becomes a source term whose Frequency is its count in the data source,
                    // and every target word at that highest score joins its entry. For example,
                    // the scores 0.2, 0.5 and 0.5 add two target terms, while a row of zeros adds
                    // nothing.
                    for (int i = 0; i < auto.Quellwoerter.Count; i++)
                    {
                        if (worker.CancellationPending)
                            return;
                        worker.ReportProgress((i * 100) / auto.Quellwoerter.Count);
                        double maxwert = 0;
                        var noword="";
                        var nowordgefunden = false;
                        for (int j = 0; j < auto.Zielwoerter.Count; j++)
                        {
                            if (auto.Zuordnung[j, i] == -1)
                            {
                                nowordgefunden = true;
                                noword = noword + auto.Zielwoerter[j] + " ";
                            }
                            if (nowordgefunden == false)
                                if (auto.Zuordnung[j, i] > maxwert)
                                    maxwert = auto.Zuordnung[j, i];
                        }
                        if ((nowordgefunden == false) && (maxwert > 0))
                        {
                            var termrelation3 = m_cache.Terminology.AddTerm(TermType.Term, auto.Quellwoerter[i].ToString(), Session_.DataSource.EffSrcCul, "", PartOfSpeech.Unspecified, null);
                            termrelation3.Frequency = Session_.DataSource.GetTermCount(auto.Quellwoerter[i].ToString());
                            for (int j = 0; j < auto.Zielwoerter.Count; j++)
                            {
                                if (worker.CancellationPending)
                                    break;
                                if (auto.Zuordnung[j, i] >= maxwert)
                                {
                                    var termrelation4 = m_cache.Terminology.AddTerm(TermType.Term, auto.Zielwoerter[j].ToString(), Session_.DataSource.EffTgtCul, "", PartOfSpeech.Unspecified, m_cache.Terms[termrelation3]);
                                }
                            }
                        }
                    }
                }
            };
            // Errors are shown in a message box owned by the open "frmMain" form. The editor
            // reloads its cache whatever the outcome.
            findTermWorker.WorkCompleted = delegate(object _sender, RunWorkerCompletedEventArgs _e) {
                if (_e.Error != null) {
                    MessageBox.Show(Application.OpenForms["frmMain"], _e.Error.Message, LanguageTexts.DefaultTexts.GetText("msgBox.Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                m_TermEditor.UpdateDataCache(null, false);
                Notify(WindowInfo.UpdateMenu);
            };
            findTermWorker.DoWorkerAndWait(true);
            }
        }

        private void HandleTerminologySelectedIndexChanged(object sender, EventArgs e) {
            if (this.cbxTerm.SelectedIndex < 0) // Mono's combo on removing the selected item
                return;
            // The combo index is used directly as the session's index, which depends on both lists
            // sharing the same order.
            this.Session_.Terminologies.CurrentTerminologyIndex = this.cbxTerm.SelectedIndex;

            this.m_cache = Session_.Terminologies.CurrentTerminology.GetTerminology(Session_.DataSource.EffSrcCul, Session_.DataSource.EffTgtCul);
            SetBinding();
            Notify(WindowInfo.TerminologyChanged);
            Notify(WindowInfo.UpdateMenu);
        }

        #endregion

        #region General Methods

        /// <summary>
        /// Returns one Tools menu holder with the Terminology submenu as its only entry.
        /// </summary>
        public override Dictionary<ToolStripItem, List<MenuItemEntry>> GetMenu() {
            Dictionary<ToolStripItem, List<MenuItemEntry>> ret = new Dictionary<ToolStripItem, List<MenuItemEntry>>();

            List<MenuItemEntry> me;
            ToolStripItem item;

            item = new ToolStripMenuItem(LanguageTexts.DefaultTexts.GetText("frmMain.mnuTools"));
            item.Name = "mnuTools";

            me = new List<MenuItemEntry>();
            me.Add(new MenuItemEntry(0, mnuTerminology, new MenuEntry(false, true, false, true, true)));
            ret.Add(item, me);

            return ret;
        }

        /// <summary>
        /// active means the session holds at least one terminology, dataSource means m_cache is
        /// loaded, and projectOpen means the data source is an IDbDataSource. Add and Create need
        /// an open project and the create/add right. Generate also needs an active terminology,
        /// write rights and a loaded cache. Import and Fill need write rights and a cache, and both
        /// exports need read rights. Only Enabled changes here, so entries hidden by the license
        /// stay hidden.
        /// </summary>
        public override void UpdateMenuStates(bool enabled) {
            bool active = Session_.Terminologies != null && Session_.Terminologies.Count > 0 ;
            bool dataSource = m_cache != null;
            bool projectOpen = Session_.DataSource is IDbDataSource;

            mnuTerminologyAdd.Enabled = projectOpen && Session_.TaskRights.CanCreateOrAddTerminology;

            mnuTerminologyCreate.Enabled = projectOpen && Session_.TaskRights.CanCreateOrAddTerminology;

            mnuTerminologyGenerate.Enabled = (active && projectOpen && Session_.TaskRights.CanWriteTerminology && dataSource);

            mnuTerminologyImportXLS.Enabled = (active && Session_.TaskRights.CanWriteTerminology && dataSource);

            mnuTerminologyExportXLS.Enabled = (active && Session_.TaskRights.CanReadTerminology && dataSource);

            mnuTerminologyExportXML.Enabled = (active && Session_.TaskRights.CanReadTerminology && dataSource);

            mnuTerminologyFill.Enabled = (active && Session_.TaskRights.CanWriteTerminology && dataSource);

            // The remove button needs at least one terminology and an open project.
            if (Session_.Terminologies != null) {
                if (Session_.Terminologies.Count > 0)
                    btnRemoveTerm.Enabled = true;
                else
                    btnRemoveTerm.Enabled = false;
            }
            else {
                btnRemoveTerm.Enabled = false;
            }

            btnRemoveTerm.Enabled &= projectOpen;
        }

        /// <summary>
        /// The clipboard commands act only when focus is in a text box inside the editor; anywhere
        /// else they do nothing.
        /// </summary>
        public override void Cut(params object[] args) {
            if (ActiveControl == m_TermEditor && m_TermEditor.ActiveControl is TextBox) {
                ((TextBox)m_TermEditor.ActiveControl).Cut();
            }
        }

        public override void Copy(params object[] args) {
            if (ActiveControl == m_TermEditor && m_TermEditor.ActiveControl is TextBox) {
                ((TextBox)m_TermEditor.ActiveControl).Copy();
            }
        }

        public override void Paste(params object[] args) {
            if (ActiveControl == m_TermEditor && m_TermEditor.ActiveControl is TextBox) {
                ((TextBox)m_TermEditor.ActiveControl).Paste();
            }
        }

        /// <summary>
        /// Delete clears the whole text of the focused text box, not just the selected text.
        /// </summary>
        public override void Delete(params object[] args) {
            if (ActiveControl == m_TermEditor && m_TermEditor.ActiveControl is TextBox) {
                ((TextBox)m_TermEditor.ActiveControl).Clear();
            }
        }

        public override void Undo(params object[] args) {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void Redo(params object[] args) {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void InitSearch(Form dlg) {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void Filter(params object[] args) {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void RemoveFilter(params object[] args) {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void Print(params object[] args) {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void PrintPreview(params object[] args) {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region Update

        public override void Update(string name, WindowInfo info, params object[] data) {
            switch (info) {
                // Rebuilds the whole window for the current data source: menu states, combo
                // contents, cache and editor.
                case WindowInfo.WindowProps :                    
                    bool hasDataSource = Session_.DataSource != null;

                    bool canWrite = false, canRead = false;
                    if (hasDataSource) {
                        canWrite = Session_.TaskRights.CanWriteTerminology;
                        canRead = Session_.TaskRights.CanReadTerminology;
                    }

                    this.mnuTerminology.Enabled=hasDataSource;
                    this.mnuTerminologyAdd.Enabled = hasDataSource && Session_.TaskRights.CanCreateOrAddTerminology;

                    this.mnuTerminologyCreate.Enabled = hasDataSource && Session_.TaskRights.CanCreateOrAddTerminology;

                    this.mnuTerminologyFill.Enabled = hasDataSource && canWrite && (Session_.Terminologies.Count > 0);
                    this.mnuTerminologyImportXLS.Enabled = hasDataSource && canWrite && (Session_.Terminologies.Count > 0);
                    this.mnuTerminologyExportXLS.Enabled = hasDataSource && canWrite && (Session_.Terminologies.Count > 0);
                    this.mnuTerminologyExportXML.Enabled = hasDataSource && canWrite && (Session_.Terminologies.Count > 0);
                    this.mnuTerminologyGenerate.Enabled = hasDataSource && canWrite && (Session_.Terminologies.Count > 0);

                    // The combo is emptied first, so a closed project leaves no stale items.
                    this.cbxTerm.Items.Clear();

                    if (!hasDataSource) {
                        m_cache = null;
                        m_TermEditor.DataSource = null;
                        break;
                    }

                    m_TermEditor.Visible = canRead;

                    // With a project but no terminology, the selector is disabled and the editor
                    // is hidden.
                    if (Session_.Terminologies.Count == 0) {
                        this.cbxTerm.Enabled = false;
                        m_TermEditor.Visible = false;
                        this.btnRemoveTerm.Enabled = false;
                        this.btnUpdateTermCount.Enabled = false;
                        break;
                    }

                    this.cbxTerm.Enabled = canRead;
                    this.btnRemoveTerm.Enabled = Session_.TaskRights.CanCreateOrAddTerminology;
                    this.btnUpdateTermCount.Enabled = canWrite;

                    foreach (ITerminology term in Session_.Terminologies) {
                        this.cbxTerm.Items.Add(term.Description);
                    }


                    // Setting SelectedIndex to 0 on the freshly filled combo changes the
                    // selection, so the handler makes the first terminology current and reloads
                    // m_cache. SetBinding then binds once more.
                    m_cache = Session_.Terminologies.CurrentTerminology.GetTerminology(Session_.DataSource.EffSrcCul, Session_.DataSource.EffTgtCul);
                    this.cbxTerm.SelectedIndex = 0;
                    SetBinding();
                    break;
                case WindowInfo.UpdateMenu:
                    UpdateMenuStates(true);
                    break;
                // Content changes reload the editor's cache through UpdateDataCache with true,
                // while a reactivation uses false and only applies when data[0] is this window.
                case WindowInfo.ContentChanged:
                    m_TermEditor.UpdateDataCache(null, true);
                    break;
                case WindowInfo.RemoveBgWorker:
                    if (data != null) {
                        if (m_activeworkers.Contains((BgWorker)data[0])) {
                            m_activeworkers.Remove((BgWorker)data[0]);
                        }
                    }
                    break;
                case WindowInfo.ReActivatingModule:
                    if (data != null) {
                        if (data[0] == this) {
                            m_TermEditor.UpdateDataCache(null, false);
                            m_TermEditor.Refresh();
                        }
                    }

                    break;
                // The editor is only invalidated here so that it redraws.
                case WindowInfo.TranslationImported:
                    // Translations has been imported -> Update terms
                    m_TermEditor.Invalidate();
                    break;

            }
        }

        #endregion
        #region Enumerations

        /// <summary>
        /// One-based sheet columns shared by ExportXLS and ImportXLS, with the IDs last. There are
        /// ten columns, which matches the ten cells ExportXLS clears per row. Changing a value
        /// moves a column, so sheets exported with the old layout would no longer be read
        /// correctly.
        /// </summary>
        private enum XLSColumns : int {
            GROUP = 1,
            SRC = 2,
            SRCABB = 3,
            SRCCOMMENT = 4,
            TGT = 5,
            TGTABB = 6,
            TGTCOMMENT = 7,
            TGTNOWORD = 8,
            SRCID = 9,
            TGTID = 10
        }

        #endregion
    }
}
