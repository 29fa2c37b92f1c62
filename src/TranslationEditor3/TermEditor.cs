/*
 * Lets the user browse and edit a bilingual terminology. A virtual-mode grid lists the
 * source-language entries that pass the type check boxes and the prefix filter, and two
 * owner-drawn list boxes show the source and target entries of the selected row's relation.
 * m_datacache is the shared row model: UpdateDataCache rebuilds it, the grid reads cell values
 * from it by row index, and the selection, add and delete handlers take the current relation from
 * it. The detail group edits one entry, and m_currentmode, set by the add buttons, decides what
 * the edit button does. The DataSource setter must run before any handler that reads the cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telvinia.Event;
using Telvinia.TE.DataSource;
using Telvinia.Globalization;
using Telvinia.Diagnostics;

using TranslationEditor3.Windows;



namespace TranslationEditor3
{
    public partial class TermEditor : UserControl
    {

        #region Class Members
        /// <summary>
        /// Horizontal indent in pixels for subterm rows in the list boxes.
        /// HandleMeasureItem_lstTerms subtracts it from the width it wraps against, and
        /// HandleDrawItem_lstTerms shifts the text right by it. Both must use the same value, or
        /// the drawn text will not fit the measured height.
        /// </summary>
        private const int OFFSET_SUBTERM = 10;
        /// <summary>
        /// Height cap in pixels for the layout box passed to MeasureString, so a wrapped entry's
        /// measured row height never goes past 255.
        /// </summary>
        private const int MAX_ENTRY_HEIGHT = 255;

        
        /// <summary>
        /// Chooses what HandleClick_btnEdit does. EditTerm saves the entry shown in the detail
        /// group. NewTerm and NewSynonym insert a main term, the second into the current row's
        /// relation. NewSubTermSource and NewSubTermTarget add a subterm under the entry selected
        /// in that list. Each add button sets its mode, and SaveTerm, UpdateEditData, cancel and
        /// grid selection changes set it back to EditTerm.
        /// </summary>
        private enum EditMode { NewTerm, EditTerm, NewSynonym, NewSubTermSource, NewSubTermTarget };

        /// <summary>
        /// Terminology being edited, assigned only through the DataSource setter. UpdateDataCache
        /// and TermTotalCount return early while it is null, but the click handlers read it
        /// directly.
        /// </summary>
        private TerminologyData                                 m_datasource;
        /// <summary>
        /// Row model for the grid: row i shows Keys[i], and Values[i] is the relation whose entries
        /// fill both list boxes. It holds main terms and abbreviation subterms together, ordered by
        /// the TermComparer it was built with. A subterm is stored with its main term's relation,
        /// so both rows show the same lists.
        /// </summary>
        private SortedList<ITerm, TermRelation>                 m_datacache;
        /// <summary>
        /// Flag images keyed by the resource name without its "ImageFlag_" prefix, looked up by a
        /// culture's FlagStr when the data source is set.
        /// </summary>
        private Dictionary<string, Image>                       m_nationalflagmappings;

        // Font for source and target language terms
        private Font                                            m_sourcefontitalic;
        /// <summary>
        /// Normal fonts draw main terms and non-Note subterms, and italic fonts draw Note subterms.
        /// The source pair is used when the entry's culture (a subterm's owner culture) equals the
        /// source culture, otherwise the target pair.
        /// </summary>
        private Font                                            m_sourcefontnormal;
        private Font                                            m_targetfontitalic;
        private Font                                            m_targetfontnormal;
        
        /// <summary>
        /// Current meaning of the edit button; also read by UpdateEditButton to decide when saving
        /// or inserting becomes possible.
        /// </summary>
        private EditMode                                        m_currentmode;
        /// <summary>
        /// Entry last picked in either list box. SaveTerm changes this same object in place, and
        /// cancel reloads it into the detail group; it stays null until a list selection happens.
        /// </summary>
        private ITerm                                           m_currentterm;
        /// <summary>
        /// While true, the change handlers of txtTerm and the detail combo boxes return at once.
        /// Values filled in by code therefore do not count as user edits that enable the edit and
        /// cancel buttons.
        /// </summary>
        private bool                                            m_suspendbuttonchange;

        /// <summary>
        /// Prefix typed into txtFilter; null or empty lets every entry that passes the type check
        /// boxes into the grid.
        /// </summary>
        private string m_filter;
        #endregion



        #region Constructor
        /// <summary>
        /// Builds the flag lookup, default 11-point sans-serif fonts, list and combo bindings, the
        /// two-column grid and the fixed type and part-of-speech choices. m_suspendbuttonchange
        /// stays true throughout, so the designer-wired change handlers ignore the initial values.
        /// No data source exists yet, so the grid starts empty.
        /// </summary>
        public TermEditor()
        {
            InitializeComponent();

            // Disable event when initializing control
            m_suspendbuttonchange = true;

            // Create mapping of national flags from resource data
            this.m_nationalflagmappings = new Dictionary<string, Image>();
            // Walks every entry of the invariant-culture resource set. The two false arguments
            // tell GetResourceSet not to create a set that is not already loaded and not to try
            // parent cultures.
            foreach (System.Collections.DictionaryEntry resourceset in Resources.Properties.Resources.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, false, false))
            {
                string resourcename = (string)resourceset.Key;

                if (resourcename.StartsWith("ImageFlag_"))
                {
                    Image resourceimage = (Image)resourceset.Value;
                    // Substring(10) strips the ten-character prefix "ImageFlag_", so the resource
                    // ImageFlag_de is stored under "de". If two resources give the same key, the
                    // first image found is kept.
                    string countrykey = resourcename.Substring(10);
                    if (!m_nationalflagmappings.ContainsKey(countrykey)) m_nationalflagmappings.Add(countrykey, resourceimage);
                }
            }

            // Default fonts 
            m_sourcefontnormal = new Font(FontFamily.GenericSansSerif, 11.0F);
            // The italic variants derive from the normal fonts, so the SourceFont and TargetFont
            // setters rebuild both members of a pair together.
            m_sourcefontitalic = new Font(m_sourcefontnormal, FontStyle.Italic);
            m_targetfontnormal = new Font(FontFamily.GenericSansSerif, 11.0F);
            m_targetfontitalic = new Font(m_targetfontnormal, FontStyle.Italic);

            // Listboxes contain Id: Key, Data: Item
            this.lstSourceTerms.DisplayMember = "Text";
            // Items are ListItem objects: the list shows their Text, and SelectedValue returns
            // their Data, which FillListBox sets to the term object itself. This is why handlers
            // can cast SelectedValue to ITerm.
            this.lstSourceTerms.ValueMember = "Data";
            this.lstTargetTerms.DisplayMember = "Text";
            this.lstTargetTerms.ValueMember = "Data";

            // Selecting an entry in either list loads it into the detail group and clears the
            // other list's selection.
            this.lstSourceTerms.SelectedIndexChanged += HandleSourceTermsSelectedIndexChanged;
            this.lstTargetTerms.SelectedIndexChanged += HandleTargetTermsSelectedIndexChanged;

            // OwnerDrawVariable makes each row ask HandleMeasureItem_lstTerms for its own height,
            // so long entries wrap onto taller rows. HandleDrawItem_lstTerms then paints them.
            // Both lists share the two handlers and tell themselves apart by the sender.
            this.lstSourceTerms.DrawMode = DrawMode.OwnerDrawVariable;
            this.lstSourceTerms.DrawItem += HandleDrawItem_lstTerms;
            this.lstSourceTerms.MeasureItem += HandleMeasureItem_lstTerms;
            this.lstTargetTerms.DrawMode = DrawMode.OwnerDrawVariable;
            this.lstTargetTerms.DrawItem += HandleDrawItem_lstTerms;
            this.lstTargetTerms.MeasureItem += HandleMeasureItem_lstTerms;

            // Every keystroke in the term box goes through UpdateEditButton unless
            // m_suspendbuttonchange is set.
            this.txtTerm.TextChanged += HandleTextChanged_txtTerm;

            // ComboBoxes contain Id: Key, Data: Item
            this.cboLanguage.DisplayMember = "Text";
            // Like the lists, SelectedValue of these combos yields the Cul or TermType object,
            // which SaveTerm and the insert methods cast directly.
            this.cboLanguage.ValueMember = "Data";
            this.cboType.DisplayMember = "Text";
            this.cboType.ValueMember = "Data";

            // Fill term types
            List<ListItem<TermType>> types = new List<ListItem<TermType>>( new ListItem<TermType>[] {
                                                    new ListItem<TermType>("Term", TermType.Term),
                                                    new ListItem<TermType>("Unwort", TermType.NotTerm),
                                                    new ListItem<TermType>("Abkürzung", TermType.Abbreviation),
                                                    new ListItem<TermType>("Erläuterung", TermType.Description)
                                                } );
            // Any SelectedIndexChanged raised by binding is ignored, because m_suspendbuttonchange
            // is still true at this point.
            this.cboType.DataSource = types;
            
            // Fill part of speech
            this.cboPartOfSpeech.DisplayMember = "Text";
            this.cboPartOfSpeech.ValueMember = "Data";
            List<ListItem<PartOfSpeech>> pos = new List<ListItem<PartOfSpeech>>( new ListItem<PartOfSpeech>[] {
                                                    new ListItem<PartOfSpeech>("Substantiv", PartOfSpeech.Noun),
                                                    new ListItem<PartOfSpeech>("Verb", PartOfSpeech.Verb),
                                                    new ListItem<PartOfSpeech>("Adjektiv", PartOfSpeech.Adjective),
                                                    new ListItem<PartOfSpeech>("Adverb", PartOfSpeech.Adverb),
                                                    new ListItem<PartOfSpeech>("Präposition", PartOfSpeech.Preposition),
                                                    new ListItem<PartOfSpeech>("Andere", PartOfSpeech.Other)            
                                                } );
            // The part-of-speech values are cast back to PartOfSpeech by SaveTerm, NewTerm and
            // NewSynonym, so every item must carry one.
            this.cboPartOfSpeech.DataSource = pos;

            // The detail group stays hidden until an entry is picked in a list or an add button is
            // pressed.
            this.grpTermDetail.Visible = false;
            // Mono moves no hidden anchored control when its parent is resized, so the detail group
            // takes its place below the lists each time it is shown or hidden.
            this.grpTermDetail.VisibleChanged += HandleVisibleChanged_grpTermDetail;
            this.m_currentmode = EditMode.EditTerm;

            // Initialize term grid
            this.dgvTerms.ColumnHeaderMouseClick += this.HandleGridColumnHeaderMouseClick;
            this.dgvTerms.ReadOnly = true;
            this.dgvTerms.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvTerms.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // Alternate rows get a tinted background to make long lists easier to scan.
            this.dgvTerms.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(0xcb, 0xdc, 0xe1);
            
            // Column 0 shows the entry's Text and column 1 its Frequency. The grid runs in virtual
            // mode (set in the designer), so cells store nothing and HandleGridCellValueNeeded
            // fetches each value from m_datacache by row index.
            this.dgvTerms.Columns.Add("text", "Term");
            this.dgvTerms.Columns[0].FillWeight = 95.0f;
            this.dgvTerms.Columns[0].SortMode = DataGridViewColumnSortMode.Programmatic;
            this.dgvTerms.Columns.Add("usecount", "#");
            this.dgvTerms.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.dgvTerms.Columns[1].SortMode = DataGridViewColumnSortMode.Programmatic;

            // CellFormatting runs after CellValueNeeded, so it sees the raw Frequency value and
            // can replace it for display.
            this.dgvTerms.CellValueNeeded += this.HandleGridCellValueNeeded;
            this.dgvTerms.CurrentCellChanged += this.HandleGridCurrentCellChanged;
            this.dgvTerms.CellFormatting += dgvTerms_CellFormatting;
            

            // Fill term data from cache for current culture information
            this.HandleGridCurrentCellChanged(null, EventArgs.Empty);

            // Notifications when controls modified
            this.m_suspendbuttonchange = false;
            // The HandleGridCurrentCellChanged call above found no current cell: it disabled the
            // per-row buttons, unbound both lists and, with no parent yet, notified nobody.
            // UpdateButtonState(true) now leaves btnAddTerm and the filter controls enabled.
            this.UpdateButtonState(true);
        }

        /// <summary>
        /// Shows a usage count of exactly 9999 as "!" and leaves every other value and column 0
        /// unchanged. The cast needs column 1 values to be boxed int. The null check skips rows
        /// past the cache, which get no value.
        /// </summary>
        void dgvTerms_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if(e.Value != null )
                if (e.ColumnIndex == 1 && ((int)e.Value) == 9999)
                {
                    e.Value = "!";                    
                }
        }

        /// <summary>
        /// Write-only. It builds regular and italic fonts from the given font's family and size,
        /// and they apply from the next measure and draw of the list rows.
        /// </summary>
        public Font TargetFont
        {
            set
            { m_targetfontnormal.Dispose(); m_targetfontitalic.Dispose(); m_targetfontnormal = new Font(value, FontStyle.Regular); m_targetfontitalic = new Font(value, FontStyle.Italic); }
        }
        public Font SourceFont
        {
            set
            { m_sourcefontnormal.Dispose(); m_sourcefontitalic.Dispose(); m_sourcefontnormal = new Font(value, FontStyle.Regular); m_sourcefontitalic = new Font(value, FontStyle.Italic); }
        }

        /// <summary>
        /// Number of rows currently listed, i.e. entries that pass the type check boxes and the
        /// prefix filter; 0 before any data source is set.
        /// </summary>
        public int TermCurrentCount 
        { 
            get 
            { 
                if (m_datacache != null) return m_datacache.Count;
                else return 0; 
            } 
        }
        /// <summary>
        /// Counts without the grid's filters: each main term in the source language that is not a
        /// Note, plus every Abbreviation subterm found under the main terms. For example, a source
        /// Term with two Abbreviation subterms and one Note subterm adds 3. Unlike the grid, Unwort
        /// and Abbreviation main terms count whatever the check boxes say.
        /// </summary>
        public int TermTotalCount
        {
            get
            {
                if (m_datasource == null) return 0;

                int count = 0;
                foreach (MainTerm term in m_datasource.Terms.Keys)
                {
                    if (term.Type != TermType.Description && Culture.IsSameLanguage(term.Culture, m_datasource.SourceCulture))
                    {
                        count++;
                    }

                    foreach (SubTerm subterm in term.SubTerms.Keys)
                    {
                        if (subterm.Type == TermType.Abbreviation)
                        {
                            count++;
                        }
                    }
                }
                return count;
            }
        }

        #endregion

        /// <summary>
        /// Scrolls the grid by the system's wheel-lines setting. A negative Delta moves down and a
        /// positive Delta moves up, stopping at row 0. For example, with 3 lines per notch and row
        /// 10 shown first, one notch up shows row 7 first.
        /// </summary>
        private void HandleMouseWheel(object sender, MouseEventArgs e)
        {
            int scrolllines = SystemInformation.MouseWheelScrollLines;

            if (e.Delta < 0)
            {
                if (dgvTerms.FirstDisplayedScrollingRowIndex + scrolllines < dgvTerms.Rows.Count)
                    dgvTerms.FirstDisplayedScrollingRowIndex += scrolllines;
                else
                    dgvTerms.FirstDisplayedScrollingRowIndex = dgvTerms.Rows.Count - 1;
            }
            else if (e.Delta > 0)
            {
                if (dgvTerms.FirstDisplayedScrollingRowIndex - scrolllines >= 0)
                    dgvTerms.FirstDisplayedScrollingRowIndex -= scrolllines;
                else
                    dgvTerms.FirstDisplayedScrollingRowIndex = 0;
            }
        }

        /// <summary>
        /// Enter without modifiers acts like clicking the edit button, but only while that button
        /// is enabled. SuppressKeyPress keeps the key from reaching the text box.
        /// </summary>
        private void HandleKeyDown_txtTerm(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.None && e.KeyCode == Keys.Return && btnEdit.Enabled)
            {
                e.SuppressKeyPress = true;
                HandleClick_btnEdit(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Rebuilds m_datacache from the data source, resizes the grid and, when updateselection is
        /// true, picks the new current row. The order is: newselection if still listed, else the
        /// previous row's main term or subterm, else the main term owning the previous subterm,
        /// else the first listed source-language term related to the previous main term, else the
        /// first displayed row. With updateselection false, the grid keeps its current cell.
        /// </summary>
        public void UpdateDataCache(ITerm newselection, bool updateselection)
        {
            if (this.m_datasource == null) return;


            // Preserve current selection
            MainTerm currentmainterm = null;
            SubTerm currentsubterm = null;
            TermRelation currentrelation = null;

            // The previous row's entry and relation are captured before Clear, because afterwards
            // the same row index points at a different entry. The Y check guards against a current
            // cell beyond the cache.
            if (this.dgvTerms.CurrentCell != null)
            {  
                if (this.dgvTerms.CurrentCellAddress.Y < m_datacache.Keys.Count)
                {
                    ITerm currentterm = m_datacache.Keys[this.dgvTerms.CurrentCellAddress.Y];
                    if ( currentterm is MainTerm ) currentmainterm = (MainTerm)currentterm;
                    else if ( currentterm is SubTerm ) currentsubterm = (SubTerm)currentterm;

                    currentrelation = m_datacache.Values[this.dgvTerms.CurrentCellAddress.Y];
                }
            }


            // Prevent cell updates during refresh
            if( updateselection ) this.dgvTerms.CurrentCell = null;
            

            // Fill source cache with source culture terms and subterms
            this.m_datacache.Clear();
            // Only main terms in the source language are considered; target entries appear only in
            // the target list box, never as grid rows.
            foreach (KeyValuePair<MainTerm,TermRelation> termpair in m_datasource.Terms)
            {
                if (!Culture.IsSameLanguage(termpair.Key.Culture, m_datasource.SourceCulture)) continue;

                // ContainsKey uses the active TermComparer. An entry that compares equal to one
                // already added is therefore skipped, and SortedList.Add never gets a duplicate
                // key.
                if (!this.m_datacache.ContainsKey(termpair.Key))
                {
                    // chkFilterTerm admits Term and Unwort main terms, and chkFilterAbbrev admits
                    // Abbreviation main terms. Note main terms never become grid rows.
                    if ((this.chkFilterTerm.Checked && (termpair.Key.Type == TermType.Term || termpair.Key.Type == TermType.NotTerm)) ||
                        (this.chkFilterAbbrev.Checked && (termpair.Key.Type == TermType.Abbreviation)))
                    {
                        // Both the entry text and the filter pass through ExtString.ToLower with
                        // the source culture before the StartsWith test, so the match does not
                        // depend on the capitalisation typed into the filter.
                        if (string.IsNullOrEmpty(m_filter) || (!string.IsNullOrEmpty(m_filter) && ExtString.ToLower(termpair.Key.Text, m_datasource.SourceCulture).StartsWith(ExtString.ToLower(m_filter, m_datasource.SourceCulture))))
                        {
                            this.m_datacache.Add(termpair.Key, termpair.Value);
                        }
                    }
                }

                // Abbreviation subterms get their own rows whether or not their main term passed
                // the type filter. They use the same prefix test and carry the main term's
                // relation.
                if( this.chkFilterAbbrev.Checked )
                {
                    foreach (SubTerm sterm in termpair.Key.SubTerms.Keys)
                    {
                        if (sterm.Type != TermType.Abbreviation) continue;

                        if (!this.m_datacache.ContainsKey(sterm))
                        {
                            if (string.IsNullOrEmpty(m_filter) || (!string.IsNullOrEmpty(m_filter) && ExtString.ToLower(sterm.Text, m_datasource.SourceCulture).StartsWith(ExtString.ToLower(m_filter, m_datasource.SourceCulture))))
                            {
                                this.m_datacache.Add(sterm, termpair.Value);
                            }
                        }
                    }
                }
            }


            // Update cells with data from cache 
            this.dgvTerms.Rows.Clear();
            // Setting RowCount on the virtual-mode grid creates rows whose cells are filled on
            // demand from the new cache. Clearing first drops rows built for the old indexes.
            this.dgvTerms.RowCount = this.m_datacache.Keys.Count;
                
            
            // Update to new selection if specified or restore old one
            if (updateselection)
            {
                // Each branch turns a cache key into a row index with IndexOfKey. ContainsKey is
                // checked first, because IndexOfKey returns -1 for a missing key and the grid
                // indexer would then fail.
                if ( newselection != null && this.m_datacache.ContainsKey(newselection) )
                {
                    this.dgvTerms.CurrentCell = this.dgvTerms[0, this.m_datacache.IndexOfKey(newselection)];
                }
                else if (currentmainterm != null && this.m_datacache.ContainsKey(currentmainterm))
                {
                    this.dgvTerms.CurrentCell = this.dgvTerms[0, this.m_datacache.IndexOfKey(currentmainterm)];
                }
                else if (currentsubterm != null && this.m_datacache.ContainsKey(currentsubterm))
                {
                    this.dgvTerms.CurrentCell = this.dgvTerms[0, this.m_datacache.IndexOfKey(currentsubterm)];
                }
                else if (currentsubterm != null && this.m_datasource.SubTerms.ContainsKey(currentsubterm) && this.m_datacache.ContainsKey(this.m_datasource.SubTerms[currentsubterm]))
                {
                    // A subterm that no longer passes the filters falls back to its owning main
                    // term, found through m_datasource.SubTerms, if that term is still listed.
                    this.dgvTerms.CurrentCell = this.dgvTerms[0, this.m_datacache.IndexOfKey(this.m_datasource.SubTerms[currentsubterm]) ];
                }
                else if (currentmainterm != null && currentrelation != null && currentrelation.TermsRelated.Count > 0)
                {
                    // Takes the first related source-language main term that is still listed, so
                    // removing one synonym moves the selection to another synonym of the same
                    // relation. If none is listed, no row becomes current.
                    foreach (MainTerm mterm in currentrelation.TermsRelated)
                    {
                        if (Culture.IsSameLanguage(mterm.Culture, m_datasource.SourceCulture) && this.m_datacache.ContainsKey(mterm))
                        {
                            this.dgvTerms.CurrentCell = this.dgvTerms[0, this.m_datacache.IndexOfKey(mterm)]; break;
                        }
                    }
                }
                else
                {
                    // FirstDisplayedCell is null when the grid has no rows, and then no row is
                    // current.
                    this.dgvTerms.CurrentCell = this.dgvTerms.FirstDisplayedCell;
                }
            }
            // Redraws the visible cells so they ask HandleGridCellValueNeeded again for the
            // rebuilt cache.
            this.dgvTerms.Invalidate();
        }

        /// <summary>
        /// The setter binds a terminology to the panel: it stores the terminology, creates an empty
        /// cache with a default TermComparer, updates flags, labels and language choices, then
        /// fills the grid.
        /// </summary>
        public TerminologyData DataSource
        {
            get 
            { 
                return m_datasource; 
            }
            set 
            {
                // If no terminology information is available disable all controls
                if (value == null)
                {
                    // A null value empties the grid and both lists and drops the cache, so
                    // TermCurrentCount reports 0 and UpdateDataCache does nothing until a new
                    // terminology is set.
                    this.dgvTerms.Rows.Clear();
                    this.dgvTerms.RowCount = 0;

                    m_datasource = null;
                    m_datacache = null;

                    this.lstSourceTerms.DataSource = null;
                    this.lstTargetTerms.DataSource = null;
                    this.lstSourceTerms.Items.Clear();
                    this.lstTargetTerms.Items.Clear();
                    return;
                }

                // Suspend events due to control enumeration
                m_suspendbuttonchange = true;

                // Store reference of editor terminology for displaying entries
                this.m_datasource = value;

                // Allocate cache for fast access to terms
                this.m_datacache = new SortedList<ITerm, TermRelation>(new TermComparer());

                // Update source and target language information
                if (this.m_nationalflagmappings.ContainsKey(m_datasource.SourceCulture.FlagStr))
                    picSourceTerm.Image = this.m_nationalflagmappings[m_datasource.SourceCulture.FlagStr];
                // The label always takes the culture's DisplayName, while the flag image above
                // changes only when m_nationalflagmappings has an image for FlagStr.
                lblSourceTerm.Text = m_datasource.SourceCulture.DisplayName;

                if ( this.m_nationalflagmappings.ContainsKey(m_datasource.TargetCulture.FlagStr))
                    picTargetTerm.Image = this.m_nationalflagmappings[m_datasource.TargetCulture.FlagStr];
                lblTargetTerm.Text = m_datasource.TargetCulture.DisplayName;

                // Update languages available for add and edit
                List<ListItem<Cul>> languages = new List<ListItem<Cul>>(new ListItem<Cul>[] {
                                                    new ListItem<Cul>(m_datasource.SourceCulture.DisplayName, m_datasource.SourceCulture),
                                                    new ListItem<Cul>(m_datasource.TargetCulture.DisplayName, m_datasource.TargetCulture)
                                                } );
                // cboLanguage offers exactly the source and target culture. The list-selection and
                // add handlers set it by SelectedValue, and SaveTerm, NewSynonym and NewSubTerm
                // read the chosen Cul back from it.
                this.cboLanguage.DataSource = languages;


                // Update data cache and grid additionally
                this.UpdateDataCache(null, false);
                

                // Notify about changes to buttons, ... again
                this.m_suspendbuttonchange = false;
            }
        }

        /// <summary>
        /// A header click toggles its column between ascending and descending, and any other
        /// previous order starts at ascending. For example: text ascending, click column 0, text
        /// descending; then click column 1, usage ascending, and column 0's glyph is cleared.
        /// Because a SortedList cannot change its comparer, the entries are copied into a new one.
        /// </summary>
        private void HandleGridColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            TermComparer currentcomparer = (TermComparer)this.m_datacache.Comparer;
            TermComparer newcomparer = new TermComparer();

            if (e.ColumnIndex == 0)
            {
                if (currentcomparer.CompareMethod == TermComparer.CompareMethods.TextAscending)
                {
                    newcomparer.CompareMethod = TermComparer.CompareMethods.TextDescending;
                    dgvTerms.Columns[0].HeaderCell.SortGlyphDirection = SortOrder.Descending;
                }
                else
                {
                    newcomparer.CompareMethod = TermComparer.CompareMethods.TextAscending;
                    dgvTerms.Columns[0].HeaderCell.SortGlyphDirection = SortOrder.Ascending;
                }
                dgvTerms.Columns[1].HeaderCell.SortGlyphDirection = SortOrder.None;
            }
            else if (e.ColumnIndex == 1)
            {
                if (currentcomparer.CompareMethod == TermComparer.CompareMethods.FrequencyAscending)
                {
                    newcomparer.CompareMethod = TermComparer.CompareMethods.FrequencyDescending;
                    dgvTerms.Columns[1].HeaderCell.SortGlyphDirection = SortOrder.Descending;
                }
                else
                {
                    newcomparer.CompareMethod = TermComparer.CompareMethods.FrequencyAscending;
                    dgvTerms.Columns[1].HeaderCell.SortGlyphDirection = SortOrder.Ascending;
                }
                dgvTerms.Columns[0].HeaderCell.SortGlyphDirection = SortOrder.None;
            }

            // Resort existing cached data
            SortedList<ITerm, TermRelation> newcache = new SortedList<ITerm,TermRelation>(newcomparer);
            foreach (KeyValuePair<ITerm, TermRelation> pair in m_datacache)
            {
                newcache.Add(pair.Key, pair.Value);
            }
            m_datacache = newcache;

            dgvTerms.Refresh();
            // The current cell keeps its row index, which after re-sorting may hold a different
            // entry, so the lists and detail are reloaded for whatever entry is now there.
            HandleGridCurrentCellChanged(sender, EventArgs.Empty);
        }

        
        /// <summary>
        /// Lists each main term of the relation whose culture matches cul, each followed at once by
        /// all its subterms of any type, so subterms sit under their owner. The items are rebuilt
        /// on every call. When selection is not null, it is matched against item Data through
        /// ValueMember.
        /// </summary>
        private void FillListBox(ListBox listbox, TermRelation rel, Cul cul, ITerm selection)
        {
            listbox.ClearSelected();

            List<ListItem<ITerm>> items = new List<ListItem<ITerm>>();
            foreach (MainTerm mterm in rel.TermsRelated)
            {
                if (Culture.IsSameLanguage(mterm.Culture, cul))
                {
                    items.Add(new ListItem<ITerm>(mterm.Text, mterm));

                    foreach (SubTerm sterm in mterm.SubTerms.Keys)
                    {
                        items.Add(new ListItem<ITerm>(sterm.Text, sterm));
                    }
                }
            }

            // Disable selected index changed event (by detaching the handler: Mono's ListBox throws
            // when the data source changes while SelectionMode is None)
            EventHandler handler = listbox == lstSourceTerms ? (EventHandler)HandleSourceTermsSelectedIndexChanged : HandleTargetTermsSelectedIndexChanged;
            listbox.SelectedIndexChanged -= handler;

            // Update datasource of listbox, nothing selected
            listbox.DataSource = items;
            listbox.SelectedIndex = -1;

            // Reattach to allow for events
            listbox.SelectedIndexChanged += handler;

            // Additional selection to new term
            if (selection != null) listbox.SelectedValue = selection;
        }

        /// <summary>
        /// Runs on every grid row change and after reloads. With no current row, it disables the
        /// per-row buttons, unbinds both lists, hides the detail group and notifies the parent with
        /// two nulls. Otherwise, it fills the source list with the row's entry preselected, which
        /// fires HandleSourceTermsSelectedIndexChanged and loads the detail group. It then fills
        /// the target list and notifies the parent with the cell address, the cell and true. A
        /// non-null parent must implement ISubject.
        /// </summary>
        private void HandleGridCurrentCellChanged(object sender, EventArgs e)
        {
            if (this.dgvTerms.CurrentCell == null)
            {
                this.btnDeleteTerm.Enabled = false;
                this.btnDeleteTermSource.Enabled = false;
                this.btnAddSynonymSource.Enabled = false;
                this.btnAddSubTermSource.Enabled = false;
                this.btnDeleteTermTarget.Enabled = false;
                this.btnAddSynonymTarget.Enabled = false;
                this.btnAddSubTermTarget.Enabled = false;

                this.lstSourceTerms.DataSource = null;
                this.lstTargetTerms.DataSource = null;
                this.grpTermDetail.Visible = false;

                if( this.Parent != null) ((ISubject)this.Parent).Notify(WindowInfo.TerminologySelectionChanged, new object[2]);
            }
            else 
            {
                // Update available source and target terms
                TermRelation selectedrel = m_datacache.Values[this.dgvTerms.CurrentCellAddress.Y];
                ITerm selectedterm = m_datacache.Keys[this.dgvTerms.CurrentCellAddress.Y];

                // Relation selection changed update list boxes and buttons accordingly
                FillListBox(this.lstSourceTerms, selectedrel, m_datasource.SourceCulture, selectedterm );
                FillListBox(this.lstTargetTerms, selectedrel, m_datasource.TargetCulture, null);
                this.lstTargetTerms.ClearSelected();
                // Any pending add mode is dropped when the row changes, so the edit button means
                // saving again.
                this.m_currentmode = EditMode.EditTerm;
                this.btnEdit.Text = "Speichern";
                this.UpdateButtonState(true);
                // Nothing has been edited yet, so saving stays disabled until an input change runs
                // UpdateEditButton.
                this.btnEdit.Enabled = false;

                // Notify about new term selection
                if(this.Parent != null) ((ISubject)this.Parent).Notify(WindowInfo.TerminologySelectionChanged, new object[] { this.dgvTerms.CurrentCellAddress, this.dgvTerms[0, this.dgvTerms.CurrentCellAddress.Y], true });
            }
        }

        /// <summary>
        /// Index -1, a cleared selection, only disables the source-side delete and subterm buttons.
        /// Otherwise, the picked entry is loaded into the detail group and remembered for SaveTerm
        /// and cancel, the language combo switches to the source culture, and the target list's
        /// selection is cleared so only one list holds a selection.
        /// </summary>
        private void HandleSourceTermsSelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.lstSourceTerms.SelectedIndex == -1)
            {
                this.btnDeleteTermSource.Enabled = false;
                this.btnAddSubTermSource.Enabled = false;
                return;
            }

            this.UpdateEditData((ITerm)this.lstSourceTerms.SelectedValue);
            this.m_currentterm = (ITerm)this.lstSourceTerms.SelectedValue;
            this.cboLanguage.SelectedValue = this.m_datasource.SourceCulture;
            this.lstTargetTerms.ClearSelected();
            this.grpTermDetail.Visible = true;
            // UpdateEditData has already reset m_suspendbuttonchange, so the cboLanguage change
            // above may have run UpdateEditButton and locked the panel. These two calls unlock it
            // and leave saving disabled.
            this.UpdateButtonState(true );
            this.btnEdit.Enabled = false;
        }

        /// <summary>
        /// Mirror of the source-list handler for the target list: the language combo switches to
        /// the target culture and the source list's selection is cleared.
        /// </summary>
        private void HandleTargetTermsSelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.lstTargetTerms.SelectedIndex == -1)
            {
                this.btnDeleteTermTarget.Enabled = false;
                this.btnAddSubTermTarget.Enabled = false;
                return;
            }

            this.UpdateEditData((ITerm)this.lstTargetTerms.SelectedValue);
            this.m_currentterm = (ITerm)this.lstTargetTerms.SelectedValue;
            this.cboLanguage.SelectedValue = this.m_datasource.TargetCulture;
            this.lstSourceTerms.ClearSelected();
            this.grpTermDetail.Visible = true;
            this.UpdateButtonState(true );
            this.btnEdit.Enabled = false;
        }

        /// <summary>
        /// Virtual-mode callback: column 0 gets the entry's Text and column 1 its Frequency. Row
        /// indexes at or beyond the cache size get no value.
        /// </summary>
        private void HandleGridCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < this.m_datacache.Keys.Count)
            {
                if (e.ColumnIndex == 0)
                {
                    e.Value = this.m_datacache.Keys[e.RowIndex].Text;
                }
                else
                {
                    e.Value = this.m_datacache.Keys[e.RowIndex].Frequency;
                }
            }
        }

        /// <summary>
        /// Loads one entry into the detail group with the change handlers muted. Subterms hide part
        /// of speech and category, since SaveTerm writes only their type and text. Main terms show
        /// both and also set the part of speech. The category combo is not set from the term.
        /// Either way the panel ends in EditTerm mode with edit and cancel disabled; a null entry
        /// just hides the group.
        /// </summary>
        private void UpdateEditData(ITerm v)
        {
            if (v == null)
            {
                grpTermDetail.Visible = false;
                return;
            }

            // Prevent events while updating controls
            m_suspendbuttonchange = true;


            if (v is SubTerm)
            {
                SubTerm sub = (SubTerm)v;
                this.lblPartOfSpeech.Visible = false;
                this.cboPartOfSpeech.Visible = false;
                this.lblCategory.Visible = false;
                this.cboCategory.Visible = false;

                // Update control data type, text, ...
                this.cboType.SelectedValue = sub.Type;
                this.txtTerm.Text = sub.Text;
            }
            else
            {
                MainTerm main = (MainTerm)v;
                this.lblPartOfSpeech.Visible = true;
                this.cboPartOfSpeech.Visible = true;
                this.lblCategory.Visible = true;
                this.cboCategory.Visible = true;

                // Update control data type, text and part of speech
                this.cboType.SelectedValue = main.Type;
                this.txtTerm.Text = main.Text;
                this.cboPartOfSpeech.SelectedValue = main.PartOfSpeech;
            }

            btnEdit.Text = "Speichern";
            btnEdit.Enabled = false;
            m_suspendbuttonchange = false;
            btnCancel.Enabled = false;
            m_currentmode = EditMode.EditTerm;
        }

        /// <summary>
        /// Copies the detail fields into m_currentterm in place, stamps the change date and user,
        /// and hands the object to UpdateTerm. The clone, taken outside the try so m_currentterm
        /// must be set, lets the catch restore type and text (plus culture, category and part of
        /// speech for main terms) if any step throws. The detail group and grid cell are then
        /// redrawn from the restored object. update is passed on as UpdateDataCache's
        /// updateselection.
        /// </summary>
        private void SaveTerm( bool update )
        {
            m_currentmode = EditMode.EditTerm;

            ITerm oldterm = (ITerm)this.m_currentterm.Clone();
            try
            {
                // Set language and term, ...
                Cul oldculture = (Cul)this.cboLanguage.SelectedValue;
                ITerm oldselection = this.m_currentterm;
                m_currentterm.ChangeDate = DateTime.Now;
                m_currentterm.ChangeUser = "unknown";

                if (m_currentterm is MainTerm)
                {
                    // Update data source manually, only updated in memory and database not committed
                    MainTerm main = (MainTerm)m_currentterm;
                    main.Type = (TermType)this.cboType.SelectedValue;
                    main.Text = this.txtTerm.Text;

                    // A main term's culture follows cboLanguage, so a save can move it between the
                    // source and target lists.
                    main.Culture = (Cul)this.cboLanguage.SelectedValue;
                    // a term read with a part of speech the list doesn't offer (Unspecified) keeps it
                    if (this.cboPartOfSpeech.SelectedValue != null)
                        main.PartOfSpeech = (PartOfSpeech)this.cboPartOfSpeech.SelectedValue;
                    m_datasource.Terminology.UpdateTerm(main);
                }
                else if (m_currentterm is SubTerm)
                {
                    // Update data source manually, only updated in memory and database not committed
                    SubTerm sub = (SubTerm)m_currentterm;
                    sub.Type = (TermType)this.cboType.SelectedValue;
                    sub.Text = this.txtTerm.Text;
                    m_datasource.Terminology.UpdateTerm(sub);
                }
                // The rebuild may change the current row and refill both lists. The entry is then
                // selected again in the list for the language read from cboLanguage at the start,
                // which for a main term is also the culture just saved.
                UpdateDataCache(null, update);

                // Reselect modified term in same list as before changing 
                if (oldculture.Equals(m_datasource.SourceCulture))
                {
                    this.lstSourceTerms.SelectedValue = oldselection;
                }
                else if (oldculture.Equals(m_datasource.TargetCulture))
                {
                    this.lstTargetTerms.SelectedValue = oldselection;
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Write("Error update term", ex);
                TEMessageBox.ShowError("error.UpdateTerm", ex.Message);

                // Restore old data of term
                if (m_currentterm is MainTerm)
                {
                    MainTerm main = (MainTerm)m_currentterm;
                    main.Type = oldterm.Type;
                    main.Text = oldterm.Text;
                    main.Culture = ((MainTerm)oldterm).Culture;
                    main.Category = ((MainTerm)oldterm).Category;
                    main.PartOfSpeech = ((MainTerm)oldterm).PartOfSpeech;
                }
                else if (m_currentterm is SubTerm)
                {
                    SubTerm sub = (SubTerm)m_currentterm;
                    sub.Type = oldterm.Type;
                    sub.Text = oldterm.Text;
                }
                UpdateEditData(m_currentterm);
                // Redraws the current grid cell so it shows the restored text instead of the
                // failed edit.
                dgvTerms.InvalidateCell(dgvTerms.CurrentCell);
            }

            UpdateButtonState(true);
        }

        /// <summary>
        /// Adds a main term in the source culture, whatever cboLanguage shows, with type, text,
        /// category and part of speech from the detail group. It passes null as the relation, where
        /// NewSynonym passes the current one. The grid is then rebuilt with the new term selected
        /// if it passes the filters. A failure is logged and shown, and the panel is unlocked
        /// either way.
        /// </summary>
        private void NewTerm(bool update)
        {
            try
            {
                // Add new term using information in edit control
                TermType type = (TermType)this.cboType.SelectedValue;
                String text = this.txtTerm.Text;
                Cul culture = m_datasource.SourceCulture;
                String category = (string)this.cboCategory.SelectedValue;
                PartOfSpeech pos = (PartOfSpeech)this.cboPartOfSpeech.SelectedValue;
                MainTerm newterm = m_datasource.Terminology.AddTerm(type, text, culture, category, pos, null);
                UpdateDataCache(newterm, update);
            }
            catch (Exception ex)
            {
                ErrorManager.Write("Error add main term", ex);
                TEMessageBox.ShowError("error.AddTerm", ex.Message);
            }

            this.UpdateButtonState(true);
        }

        /// <summary>
        /// Adds a main term in the chosen language to the current row's relation, so it appears as
        /// a synonym in the source list or a translation in the target list. The relation is read
        /// before UpdateDataCache, which can change the current row. The list for the matching
        /// language is then refilled from that same relation with the new term selected.
        /// </summary>
        private void NewSynonym(bool update)
        {
            try
            {
                // Add synonym related to selected term
                Cul culture = (Cul)this.cboLanguage.SelectedValue;
                TermRelation rel = this.m_datacache.Values[this.dgvTerms.CurrentCellAddress.Y];
                MainTerm newterm = this.m_datasource.Terminology.AddTerm((TermType)this.cboType.SelectedValue, this.txtTerm.Text, 
                                        culture, (string)this.cboCategory.SelectedValue, 
                                        (PartOfSpeech)this.cboPartOfSpeech.SelectedValue, rel);
                UpdateDataCache(newterm, update);

                // Update listboxes with terms related to source
                if (Culture.IsSameLanguage(this.m_datasource.SourceCulture, culture))
                {
                    FillListBox(this.lstSourceTerms, rel, this.m_datasource.SourceCulture, newterm);
                }
                else if (Culture.IsSameLanguage(this.m_datasource.TargetCulture, culture))
                {
                    FillListBox(this.lstTargetTerms, rel, this.m_datasource.TargetCulture, newterm);
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Write("Error add synonym term", ex);
                TEMessageBox.ShowError("error.AddTerm", ex.Message);
            }

            this.UpdateButtonState(true);
        }



        private void HandleVisibleChanged_grpTermDetail(object sender, EventArgs e)
        {
            grpTermDetail.Location = new Point(panel3.Right - grpTermDetail.Width, panel2.Bottom + panel2.Top);
        }

        /// <summary>
        /// Prepares the detail group for a new main term: NewTerm mode, the insert caption, empty
        /// text, type Term, part of speech Other and the source language. UpdateButtonState(false)
        /// locks the grid, lists and filters until insert or cancel. Emptying txtTerm runs
        /// UpdateEditButton, which keeps the insert button disabled until text is typed.
        /// </summary>
        private void HandleClick_btnNewTerm(object sender, EventArgs e)
        {
            m_currentmode = EditMode.NewTerm;
            grpTermDetail.Visible = true;
            btnEdit.Text = "Einfügen";
            cboType.SelectedValue = TermType.Term;
            txtTerm.Text = "";
            cboLanguage.SelectedValue = m_datasource.SourceCulture;
            cboPartOfSpeech.SelectedValue = PartOfSpeech.Other;
            cboCategory.Visible = true;
            cboPartOfSpeech.Visible = true;
            UpdateButtonState(false);
            btnCancel.Text = "Abbrechen";
            txtTerm.Focus();
        }

        /// <summary>
        /// Deletes every selected grid row. Confirmation is asked only when at least one selected
        /// row is a main term, with wording for one or several entries; abbreviation subterms alone
        /// are deleted without asking. The keys are copied into a list first, because the rebuild
        /// afterwards replaces the cache that the row indexes point into.
        /// </summary>
        private void HandleClick_btnDeleteTerm(object sender, EventArgs e)
        {
            // Warn if main terms are selected for deleting
            bool warning = false;
            foreach (DataGridViewRow row in this.dgvTerms.SelectedRows)
            {
                ITerm term = m_datacache.Keys[row.Index];
                if( term is MainTerm )
                {
                    warning = true;
                    break;
                }
            }
            if (warning)
            {
                DialogResult res;
                if(this.dgvTerms.SelectedRows.Count>1) 
                    res = TEMessageBox.ShowYesNo("WindowTerminology.YesNoTitle", "WindowTerminology.EntriesDeleteYesNo");
                else
                    res = TEMessageBox.ShowYesNo("WindowTerminology.YesNoTitle", "WindowTerminology.EntryDeleteYesNo");
                
                if (res == DialogResult.No) return;
            }

            // Remove selected terms from terminology, duplicate list of terms to delete
            List<ITerm> lstterms = new List<ITerm>();
            foreach (DataGridViewRow row in this.dgvTerms.SelectedRows)
            {
                ITerm term = m_datacache.Keys[row.Index];
                lstterms.Add(term);
            }

            // Delete term and update grid
            this.m_datasource.Terminology.DeleteTerms(lstterms, true);
            this.UpdateDataCache(null, true);
        }

        /// <summary>
        /// Adds a subterm of the chosen type under the main term behind the entry selected in the
        /// given list. If that entry is itself a subterm, its owner from m_datasource.SubTerms is
        /// used, so subterms always hang directly under main terms. As in NewSynonym, the relation
        /// is read before the rebuild. The list matching cboLanguage is refilled with the new
        /// subterm selected, and the other list's selection is cleared.
        /// </summary>
        private void NewSubTerm(ListBox listbox, bool update)
        {
            try
            {
                // Add subterm related to selected term
                TermRelation rel = this.m_datacache.Values[this.dgvTerms.CurrentCellAddress.Y];
                ITerm term = (ITerm) listbox.SelectedValue;
                
                MainTerm mainterm = null;
                if (term is SubTerm)
                {
                    SubTerm subterm = (SubTerm)term;
                    mainterm = m_datasource.SubTerms[subterm];
                }
                else
                {
                    mainterm = (MainTerm)term;
                }
 
                SubTerm newterm = m_datasource.Terminology.AddSubTerm(mainterm, (TermType)this.cboType.SelectedValue, this.txtTerm.Text);
                UpdateDataCache(null, update);

                // Update list with available terms
                if (Culture.IsSameLanguage(m_datasource.SourceCulture, (Cul)this.cboLanguage.SelectedValue))
                {
                    FillListBox(this.lstSourceTerms, rel, m_datasource.SourceCulture, newterm);
                    this.lstTargetTerms.ClearSelected();
                }
                else if (Culture.IsSameLanguage(m_datasource.TargetCulture, (Cul)this.cboLanguage.SelectedValue))
                {
                    FillListBox(this.lstTargetTerms, rel, m_datasource.TargetCulture, newterm);
                    this.lstSourceTerms.ClearSelected();
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Write("Error add subterm", ex);
                TEMessageBox.ShowError("error.AddTerm", ex.Message);
            }

            this.UpdateButtonState(true);

        }




        /// <summary>
        /// Dispatches on m_currentmode, passing true so the grid selection is restored or moved to
        /// the new entry. The parent, which must be a WindowTerminology, is then told the
        /// terminology changed, even when the chosen action failed and showed an error.
        /// </summary>
        private void HandleClick_btnEdit(object sender, EventArgs e)
        {
            switch ( this.m_currentmode )
            {
                case EditMode.EditTerm:
                    SaveTerm(true);
                    break;

                case EditMode.NewTerm:
                    NewTerm(true);
                    break;

                case EditMode.NewSynonym:
                    NewSynonym(true);
                    break;

                case EditMode.NewSubTermSource:
                    NewSubTerm(this.lstSourceTerms, true);
                    break;

                case EditMode.NewSubTermTarget:
                    NewSubTerm(this.lstTargetTerms, true);
                    break;
            }

            // Notify update to main window
            ((WindowTerminology)this.Parent).Notify(WindowInfo.TerminologyChanged);
        }

        /// <summary>
        /// Drops unsaved input by reloading m_currentterm into the detail group and unlocking the
        /// panel. After a cancelled add, the group shows the entry picked before the add, or is
        /// hidden if none has been picked yet.
        /// </summary>
        private void HandleClick_btnCancel(object sender, EventArgs e)
        {
            this.m_currentmode = EditMode.EditTerm;
            this.UpdateEditData(this.m_currentterm);
            this.btnEdit.Enabled = false;
            this.btnCancel.Enabled = false;
            this.UpdateButtonState(true);
        }

        private void HandleCheckedChanged_chkFilterTerm(object sender, EventArgs e)
        {
            // Rebuilds with selection restore, so the current entry stays selected if it still
            // passes the changed type filter.
            this.UpdateDataCache(null, true);
        }

        private void HandleCheckedChanged_chkFilterAbbrev(object sender, EventArgs e)
        {
            this.UpdateDataCache(null, true);
        }

        /// <summary>
        /// Same setup as a new term, but in NewSynonym mode with the source language, so inserting
        /// adds to the current row's relation. The target selection is cleared so only the source
        /// side is active.
        /// </summary>
        private void HandleClick_btnAddSynonymSource(object sender, EventArgs e)
        {
            m_currentmode = EditMode.NewSynonym;
            grpTermDetail.Visible = true;
            btnEdit.Text = "Einfügen";
            cboType.SelectedValue = TermType.Term;
            txtTerm.Text = "";
            cboLanguage.SelectedValue = m_datasource.SourceCulture;
            cboPartOfSpeech.SelectedValue = PartOfSpeech.Other;
            cboCategory.Visible = true;
            cboPartOfSpeech.Visible = true;
            lstTargetTerms.ClearSelected();
            UpdateButtonState(false);
            btnCancel.Text = "Abbrechen";
            txtTerm.Focus();
        }

        /// <summary>
        /// With enable false, every action button, the grid, both lists, the filters and the
        /// category combo are disabled and only btnCancel is enabled, locking the panel during an
        /// edit. With enable true, grid-level buttons follow whether a row is current, each list's
        /// buttons follow that list's selection, btnAddTerm and the filters come on and btnCancel
        /// goes off. btnEdit is never touched here, so callers set it afterwards.
        /// </summary>
        private void UpdateButtonState( bool enable )
        {
            bool an = (this.dgvTerms.CurrentCell != null);
            bool sn = (this.lstSourceTerms.SelectedValue != null );
            bool tn = (this.lstTargetTerms.SelectedValue != null );

            btnAddSynonymSource.Enabled = enable ? an : false;
            btnAddSynonymTarget.Enabled = enable ? an : false;
            btnAddSubTermSource.Enabled = enable ? sn : false;
            btnAddSubTermTarget.Enabled = enable ? tn : false;
            btnDeleteTerm.Enabled = enable ? an : false;
            btnDeleteTermSource.Enabled = enable ? sn : false;
            btnDeleteTermTarget.Enabled = enable ? tn : false;
            btnAddTerm.Enabled = enable;
            btnCancel.Enabled = !enable;
            dgvTerms.Enabled = enable;
            lstSourceTerms.Enabled = enable;
            lstTargetTerms.Enabled = enable;
            chkFilterAbbrev.Enabled = enable;
            chkFilterTerm.Enabled = enable;
            cboCategory.Enabled = enable;
            txtFilter.Enabled = enable;
            if (enable) cboLanguage.Enabled = true;
        }

        /// <summary>
        /// Prepares a source-side subterm: type defaults to Note, and the language is fixed to the
        /// source culture and disabled. Category and part of speech are hidden because NewSubTerm
        /// passes only type and text.
        /// </summary>
        private void HandleClick_btnAddSubTermSource(object sender, EventArgs e)
        {
            m_currentmode = EditMode.NewSubTermSource;
            grpTermDetail.Visible = true;
            btnEdit.Text = "Einfügen";
            cboType.SelectedValue = TermType.Description;
            txtTerm.Text = "";
            cboLanguage.SelectedValue = m_datasource.SourceCulture;
            cboLanguage.Enabled = false;
            lblCategory.Visible = false;
            cboCategory.Visible = false;
            lblPartOfSpeech.Visible = false;
            cboPartOfSpeech.Visible = false;
            UpdateButtonState(false);
            btnCancel.Text = "Abbrechen";
            txtTerm.Focus();
        }

        /// <summary>
        /// After confirmation, deletes the selected source entry. The parent is notified inside the
        /// try, so a failed delete skips both the notification and the refresh below.
        /// </summary>
        private void HandleClick_btnDeleteTermSource(object sender, EventArgs e)
        {
            if (TEMessageBox.ShowYesNo("WindowTerminology.YesNoTitle", "WindowTerminology.TranslationDeleteYesNo") == DialogResult.No)
            {
                return;
            }

            // Related terms currently displayed in source/target list
            TermRelation relbefore = m_datacache.Values[this.dgvTerms.CurrentCellAddress.Y];

            // Determine number of main term entries in language list
            int sourcetermcount = 0;
            // Counts the relation's source-language main terms before deleting. For example, one
            // source term with two translations gives 1, so deleting that main term passes true;
            // two source synonyms give 2 and pass false.
            foreach (MainTerm mterm in relbefore.TermsRelated)
            {
                if (Culture.IsSameLanguage(mterm.Culture, m_datasource.SourceCulture)) sourcetermcount++;
            }

            // Update datastore of terminology by deleting: term/subterm for current language
            try
            {
                // If remaining terms only 1 delete main - else only delete subterm
                if (sourcetermcount == 1 && (this.lstSourceTerms.SelectedValue is MainTerm) )
                {
                    this.m_datasource.Terminology.DeleteTerm((ITerm)this.lstSourceTerms.SelectedValue, true);
                }
                else
                {
                    this.m_datasource.Terminology.DeleteTerm((ITerm)this.lstSourceTerms.SelectedValue, false);
                }
                ((WindowTerminology)this.Parent).Notify(WindowInfo.TerminologyChanged);
            }
            catch (Exception ex)
            {
                ErrorManager.Write("Error delete source entry", ex);
                TEMessageBox.ShowError("error.DeleteTerm", ex.Message);
                return;
            }

            // Update grid - rather heavy handed
            int oldselected = lstSourceTerms.SelectedIndex;
            // oldselected was read before this rebuild, which may move the current row and refill
            // both lists.
            UpdateDataCache(null, true);
            
            // If list contains term for source language update additionally
            if (sourcetermcount > 1)
            {
                // With other source terms left, the list is refilled from the relation captured
                // before the delete, and the same index is selected again, or the last item if the
                // list got shorter. For example, in a three-item list, deleting index 1 reselects
                // index 1 (the old third item), while deleting index 2 selects index 1.
                FillListBox(lstSourceTerms, relbefore, m_datasource.SourceCulture, null);

                if (oldselected < lstSourceTerms.Items.Count)
                {
                    lstSourceTerms.SelectedValue = ((ListItem<ITerm>)lstSourceTerms.Items[oldselected]).Data;
                }
                else if (lstSourceTerms.Items.Count > 0)
                {
                    lstSourceTerms.SelectedValue = ((ListItem<ITerm>)lstSourceTerms.Items[lstSourceTerms.Items.Count - 1]).Data;
                }

                // Disable editing if no more terms available in listbox
                if (this.lstSourceTerms.Items.Count == 0)
                {
                    this.grpTermDetail.Visible = false;
                }
            }

            // If no term entries remain no update grid to call selectionchanged event and update buttons
            if (dgvTerms.CurrentCell == null)
            {
                this.lstSourceTerms.DataSource = null;
                this.lstTargetTerms.DataSource = null;
            }
            else
            {
                // With a current row left, the row's lists and detail are reloaded; with none,
                // both lists are unbound above.
                HandleGridCurrentCellChanged(null, EventArgs.Empty);
            }
            this.UpdateButtonState(true);
        }


        /// <summary>
        /// Same setup as the source synonym, but in the target language, so NewSynonym adds a
        /// translation to the current relation.
        /// </summary>
        private void HandleClick_btnAddSynonymTarget(object sender, EventArgs e)
        {
            m_currentmode = EditMode.NewSynonym;
            grpTermDetail.Visible = true;
            btnEdit.Text = "Einfügen";
            cboType.SelectedValue = TermType.Term;
            txtTerm.Text = "";
            cboLanguage.SelectedValue = m_datasource.TargetCulture;
            cboPartOfSpeech.SelectedValue = PartOfSpeech.Other;
            cboCategory.Visible = true;
            cboPartOfSpeech.Visible = true;
            lstSourceTerms.ClearSelected();
            UpdateButtonState(false);
            btnCancel.Text = "Abbrechen";
            txtTerm.Focus();
        }

        /// <summary>
        /// Target-side counterpart of the source subterm setup: Note type, target language fixed,
        /// category and part of speech hidden.
        /// </summary>
        private void HandleClick_btnAddSubTermTarget(object sender, EventArgs e)
        {
            m_currentmode = EditMode.NewSubTermTarget;
            grpTermDetail.Visible = true;
            btnEdit.Text = "Einfügen";
            cboType.SelectedValue = TermType.Description;
            txtTerm.Text = "";
            cboLanguage.SelectedValue = m_datasource.TargetCulture;
            cboLanguage.Enabled = false;
            lblCategory.Visible = false;
            cboCategory.Visible = false;
            lblPartOfSpeech.Visible = false;
            cboPartOfSpeech.Visible = false;
            UpdateButtonState(false);
            btnCancel.Text = "Abbrechen";
            txtTerm.Focus();
        }

        /// <summary>
        /// After confirmation, deletes the selected target entry, always passing false. After the
        /// rebuild, the relation is read again from the current row, and the target list is
        /// refilled and reselected by the same index rule as on the source side.
        /// </summary>
        private void HandleClick_btnDeleteTermTarget(object sender, EventArgs e)
        {
            if (TEMessageBox.ShowYesNo("WindowTerminology.YesNoTitle", "WindowTerminology.TranslationDeleteYesNo") == DialogResult.No)
            {
                return;
            }

            // Update datastore of terminology
            try
            {
                this.m_datasource.Terminology.DeleteTerm((ITerm)this.lstTargetTerms.SelectedValue, false);
                ((WindowTerminology)this.Parent).Notify(WindowInfo.TerminologyChanged);
            }
            catch (Exception ex)
            {
                ErrorManager.Write("Error delete target entry", ex);
                TEMessageBox.ShowError("error.DeleteTerm", ex.Message);
                return;
            }

            // Update grid - rather heavy handed
            int oldselected = lstTargetTerms.SelectedIndex;
            UpdateDataCache(null, true);

            TermRelation reloaded = m_datacache.Values[this.dgvTerms.CurrentCellAddress.Y];
            FillListBox(lstTargetTerms, reloaded, m_datasource.TargetCulture, null);

            if (oldselected < lstTargetTerms.Items.Count)
            {
                lstTargetTerms.SelectedValue = ((ListItem<ITerm>)lstTargetTerms.Items[oldselected]).Data;
            }
            else if (lstTargetTerms.Items.Count > 0)
            {
                lstTargetTerms.SelectedValue = ((ListItem<ITerm>)lstTargetTerms.Items[lstTargetTerms.Items.Count - 1]).Data;
            }

            // Disable editing if no more terms available in listbox
            if (this.lstTargetTerms.Items.Count == 0)
            {
                this.grpTermDetail.Visible = false;
            }

            this.UpdateButtonState(true);
        }


        /// <summary>
        /// In the add modes, the insert button is enabled only while txtTerm is not empty. In
        /// EditTerm mode, any input change enables both saving and discarding and sets the cancel
        /// caption to "Verwerfen".
        /// </summary>
        private void UpdateEditButton()
        {
            if ((this.m_currentmode == EditMode.NewTerm) || (this.m_currentmode == EditMode.NewSynonym) ||
                (this.m_currentmode == EditMode.NewSubTermSource) || (this.m_currentmode == EditMode.NewSubTermTarget))
            {
                if (this.txtTerm.Text != "") this.btnEdit.Enabled = true;
                else this.btnEdit.Enabled = false;
            }
            else if (this.m_currentmode == EditMode.EditTerm)
            {
                btnCancel.Text = "Verwerfen";
                btnEdit.Enabled = true;
                btnCancel.Enabled = true;
            }
        }




        /// <summary>
        /// Shared pattern for every detail input: ignore changes made by code; otherwise refresh
        /// the edit button and lock the rest of the panel until save or cancel.
        /// </summary>
        private void HandleSelectedIndexChanged_cboType(object sender, EventArgs e)
        {
            if (m_suspendbuttonchange) return;
            this.UpdateEditButton();
            this.UpdateButtonState(false);
        }

        /// <summary>
        /// Also runs when code empties txtTerm in the add setups, which keeps the insert button
        /// disabled until text is typed.
        /// </summary>
        private void HandleTextChanged_txtTerm(object sender, EventArgs e)
        {
            if (m_suspendbuttonchange) return;
            this.UpdateEditButton();
            this.UpdateButtonState(false);
        }

        /// <summary>
        /// Fires when the list-selection handlers set the language after m_suspendbuttonchange was
        /// cleared; those handlers unlock the panel again afterwards.
        /// </summary>
        private void HandleSelectedIndexChanged_cboLanguage(object sender, EventArgs e)
        {
            if (m_suspendbuttonchange) return;
            this.UpdateEditButton();
            this.UpdateButtonState(false);
        }

        /// <summary>
        /// Category changes count as edits even though SaveTerm writes no category.
        /// </summary>
        private void HandleSelectedIndexChanged_cboCategory(object sender, EventArgs e)
        {
            if (m_suspendbuttonchange) return;
            this.UpdateEditButton();
            this.UpdateButtonState(false);
        }

        /// <summary>
        /// Part-of-speech changes enable saving; SaveTerm writes the value only for main terms.
        /// </summary>
        private void HandleSelectedIndexChanged_cboPartOfSpeech(object sender, EventArgs e)
        {
            if (m_suspendbuttonchange) return;
            this.UpdateEditButton();
            this.UpdateButtonState(false);
        }

        /// <summary>
        /// Sets each row's height to its wrapped text height, using the same font and width as the
        /// draw handler: full client width for main terms, less the icon width for Unwort main
        /// terms, less OFFSET_SUBTERM for subterms, at
        /// most MAX_ENTRY_HEIGHT. Unwort rows are at least as tall as the term_unwort icon. Main
        /// terms pick the font from their own culture, subterms from their owner's culture, and
        /// Note subterms use italics.
        /// </summary>
        private void HandleMeasureItem_lstTerms(object sender, MeasureItemEventArgs e)
        {
            ListBox sourcetarget = sender as ListBox;

            ListItem<ITerm> item = (ListItem<ITerm>)sourcetarget.Items[e.Index];
            // Starts from the default item size, so an item that is neither term type keeps the
            // default height.
            SizeF textsize = new SizeF(e.ItemWidth, e.ItemHeight);
            
            Font fnt = this.m_sourcefontnormal;
            if (item.Data is MainTerm)
            {
                MainTerm mt = (MainTerm)item.Data;
                if (mt.Culture.Equals(this.m_datasource.SourceCulture)) fnt = this.m_sourcefontnormal;
                else fnt = this.m_targetfontnormal;

                textsize = e.Graphics.MeasureString(mt.Text, fnt, new SizeF(sourcetarget.ClientSize.Width - (mt.Type == TermType.Unwort ? Resources.Properties.Resources.term_unwort.Width : 0), MAX_ENTRY_HEIGHT), StringFormat.GenericTypographic);

                if (mt.Type == TermType.NotTerm)
                    textsize.Height = Math.Max(textsize.Height, Resources.Properties.Resources.term_unwort.Height);
            }
            else if (item.Data is SubTerm)
            {
                SubTerm st = (SubTerm)item.Data;
                if (this.m_datasource.SubTerms[st].Culture.Equals(this.m_datasource.SourceCulture))
                {
                    if (st.Type == TermType.Description)
                        fnt = this.m_sourcefontitalic;
                    else
                        fnt = this.m_sourcefontnormal;
                }
                else
                {
                    if (st.Type == TermType.Description)
                        fnt = this.m_targetfontitalic;
                    else
                        fnt = this.m_targetfontnormal;
                }

                textsize = e.Graphics.MeasureString(st.Text, fnt, new SizeF(sourcetarget.ClientSize.Width - OFFSET_SUBTERM, MAX_ENTRY_HEIGHT), StringFormat.GenericTypographic);
            }

            e.ItemWidth = sourcetarget.ClientRectangle.Width;
            // Rounds the fractional measured height up so wrapped text is not clipped; for
            // example, 31.2 pixels gives a 32-pixel row.
            e.ItemHeight = (int)Math.Ceiling( textsize.Height );            
        }

        /// <summary>
        /// Paints one list row with the fonts chosen as in HandleMeasureItem_lstTerms, using
        /// GenericTypographic so the drawn text wraps as it was measured. Unwort main terms get the
        /// term_unwort icon drawn 16 by 16 at the left, with the text shifted by the icon's width.
        /// Subterms are indented by OFFSET_SUBTERM. e.ForeColor already reflects selection, so
        /// selected rows draw in the selection text color.
        /// </summary>
        private void HandleDrawItem_lstTerms(object sender, DrawItemEventArgs e)
        {
            ListBox sourcetarget = sender as ListBox;

            // Exit if no item in given index
            if (e.Index < 0 || e.Index >= sourcetarget.Items.Count) return;

            // Draw with/without selection
            e.DrawBackground();
            SolidBrush forebrush = new SolidBrush(e.ForeColor);
            SolidBrush backbrush = new SolidBrush(e.BackColor);

            // Get item data to draw
            ListItem<ITerm> item = (ListItem<ITerm>)sourcetarget.Items[e.Index];
            if (item.Data is MainTerm)
            {
                Font fnt = this.m_sourcefontnormal;
                MainTerm mt = (MainTerm)item.Data;
                if (mt.Culture.Equals(this.m_datasource.SourceCulture)) fnt = this.m_sourcefontnormal;
                else fnt = this.m_targetfontnormal;

                if (mt.Type == TermType.NotTerm)
                {
                    int iconwidth = Resources.Properties.Resources.term_unwort.Width;
                    e.Graphics.DrawImage(Resources.Properties.Resources.term_unwort, new Rectangle(e.Bounds.X, e.Bounds.Y, 16, 16));
                    e.Graphics.DrawString(mt.Text, fnt, forebrush, new Rectangle(e.Bounds.X + iconwidth, e.Bounds.Y, e.Bounds.Width - iconwidth, e.Bounds.Height), StringFormat.GenericTypographic);
                }
                else
                {
                    e.Graphics.DrawString(mt.Text, fnt, forebrush, e.Bounds, StringFormat.GenericTypographic);
                }
            }
            else if (item.Data is SubTerm)
            {
                Font fnt = this.m_sourcefontnormal;
                SubTerm st = (SubTerm)item.Data;
                if (this.m_datasource.SubTerms[st].Culture.Equals(this.m_datasource.SourceCulture))
                {
                    if (st.Type == TermType.Description)
                        fnt = this.m_sourcefontitalic;
                    else
                        fnt = this.m_sourcefontnormal;
                }
                else
                {
                    if (st.Type == TermType.Description)
                        fnt = this.m_targetfontitalic;
                    else
                        fnt = this.m_targetfontnormal;
                }

                Rectangle textarea = new Rectangle(e.Bounds.Location.X + OFFSET_SUBTERM, e.Bounds.Location.Y, e.Bounds.Width - OFFSET_SUBTERM, e.Bounds.Height);
                e.Graphics.DrawString(st.Text, fnt, forebrush, textarea, StringFormat.GenericTypographic);
            }

            e.DrawFocusRectangle();
            forebrush.Dispose();
            backbrush.Dispose();
        }

        /// <summary>
        /// Each keystroke stores the prefix and rebuilds the grid, keeping the current entry if it
        /// still matches. Focus is then put back on the filter box after the grid and list refresh.
        /// </summary>
        private void HandleTextChanged_txtFilter(object sender, EventArgs e)
        {
            this.m_filter = this.txtFilter.Text;
            this.UpdateDataCache(null, true);
            this.txtFilter.Focus();
        }
    }
}
