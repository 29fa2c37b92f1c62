/*
 * Shows a modal properties dialog that edits one session's column languages, fonts, IME start-up,
 * length highlighting, spell-check dictionaries and control-character display. The constructor
 * fills three language combo boxes from the data source's cultures and then wires
 * SelectedValueChanged. When one selection changes, UpdateLists rebuilds the other lists so the
 * columns keep distinct languages, and each column's font is reloaded from the INI settings. The
 * public properties read and write the controls directly. m_locked suppresses the change handlers
 * while code itself reassigns lists and selections, because those assignments raise the same
 * events. btnOK_Click can keep the form open when the target language changes over unsaved file
 * data.
 */
using System;
using System.Drawing;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telvinia.TE.Forms;
using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.TE.XML;
using Telvinia.TE.DataSource;
using Telvinia.AutoTranslation;
using Telvinia.TE.LicenseCheck;
using System.ComponentModel;


namespace TranslationEditor3
{
	/// <summary>
	/// Each public property maps onto one control or a group of controls, so values take effect in
	/// the UI as soon as they are set.
	/// </summary>
	public class frmProperties : System.Windows.Forms.Form
	{
		/// <summary>
		/// These names serve as the DataTable column names, the grid column names and their
		/// DataPropertyName, which binds each grid column to its table column.
		/// </summary>
		const string LANGUAGE = "Language";
		const string DICTIONARY = "Dictionary";

		/// <summary>
		/// Fonts kept for each column: set through the font properties or the font dialog and
		/// returned unchanged by the getters; the text boxes only preview the family.
		/// </summary>
		Font m_source1font;
		Font m_source2font;
		Font m_targetfont;
		SessionData m_session;
		/// <summary>
		/// Master list of effective cultures; each combo box except source 1 gets its own copy so
		/// that their selections stay independent.
		/// </summary>
		List<Cul> m_cultures;
		/// <summary>
		/// When true, source 1 cannot be changed, and the list rebuilds drop the changed selection
		/// from the other combo boxes.
		/// </summary>
		bool m_fixedsource = false;

		/// <summary>
		/// Re-entrancy guard shared by SelectedValueChanged and chkSource2Visible_CheckedChanged;
		/// both return at once while it is set.
		/// </summary>
		bool m_locked = false;
		/// <summary>
		/// Target culture as it was when the dialog opened; btnOK_Click compares it with the
		/// current selection.
		/// </summary>
		Cul m_targetorig;

	
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TabControl tabProperties;
		private System.Windows.Forms.TabPage tbpgColumns;
		private System.Windows.Forms.TabPage tbpgFont;
		private System.Windows.Forms.TabPage tbpgIME;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblSourceLanguage1;
		private System.Windows.Forms.ComboBox cbxSourceLanguage1;
		private System.Windows.Forms.Label lblTargetLanguage;
		private System.Windows.Forms.ComboBox cbxTargetLanguage;
		private System.Windows.Forms.Label lblSourceLanguage2;
		private System.Windows.Forms.ComboBox cbxSourceLanguage2;
		private System.Windows.Forms.Label lblFontTarget;
		private System.Windows.Forms.Label lblFontSource2;
		private System.Windows.Forms.Label lblFontSource1;
		private System.Windows.Forms.Button btnFont2;
		private System.Windows.Forms.TextBox txtFontSource2;
		private System.Windows.Forms.Button btnFont1;
		private System.Windows.Forms.TextBox txtFontSource1;
		private System.Windows.Forms.Button btnFont3;
		private System.Windows.Forms.TextBox txtFontTarget;
		private System.Windows.Forms.RadioButton radioAsian;
		private System.Windows.Forms.RadioButton radioASCII;
		private System.Windows.Forms.CheckBox chkAutoStartIME;
		private System.Windows.Forms.TabPage tbpgDisplay;
		private System.Windows.Forms.CheckBox chkEditHidden;
		private System.Windows.Forms.CheckBox chkSource2Visible;
		private System.Windows.Forms.NumericUpDown numHighlightPercent;
		private System.Windows.Forms.Label lblPercent;
		private System.Windows.Forms.CheckBox chkCompareByLines;
		private System.Windows.Forms.TabPage tbpgSpellCheck;
		private System.Windows.Forms.DataGridView dgvSpellCheck;
		private System.Windows.Forms.CheckBox chkEnableSpellCheck;
		private System.Windows.Forms.CheckBox chkHighlightLength;
		private System.Windows.Forms.Label lblCharacters;
		private System.Windows.Forms.NumericUpDown numHighlightAbsolute;
		private System.Windows.Forms.RadioButton radioHighlightAbsolute;
		private System.Windows.Forms.RadioButton radioHighlightThreshold;
		private System.Windows.Forms.CheckBox chkSingleFont;
		private System.Windows.Forms.RadioButton radioHighlightLengthInfo;

		/// <summary>
		/// Set by btnOK_Click: true only after the user answered Yes to the save prompt, false when
		/// no prompt was needed.
		/// </summary>
		public bool SaveNeeded = false;
		private TabPage tbpgControlChars;
        private CheckBox cbTabulator;
        private CheckBox cbDirectional;
        private CheckBox cbBlank;
        private CheckBox cbLineFeed;

        /// <summary>
        /// A null source2 starts the dialog with the second source column switched off.
        /// </summary>
        public frmProperties(SessionData session, Cul source1, Cul source2, bool fixedsource)
		{
			InitializeComponent();

			// Captured before any combo box is touched, so it reflects the session rather than the
			// dialog.
			m_targetorig = session.DataSource.EffTgtCul;
            m_session = session;
			m_fixedsource = fixedsource;

			m_cultures = new List<Cul>();

			foreach (CultureEntry ce in session.DataSource.CulCol.getAllCuls())
			{
				m_cultures.Add(ce.Eff);
			}

			// Separate list copies: combo boxes on one form bound to the same list instance share
			// a binding position and would change selection together.
			List<Cul> srcs = new List<Cul>(m_cultures);
			List<Cul> targets = new List<Cul>(m_cultures);

			cbxSourceLanguage1.DataSource = m_cultures;
			cbxSourceLanguage1.DisplayMember = "DisplayName";
			cbxSourceLanguage1.SelectedItem = source1;
			cbxSourceLanguage1.Enabled = !m_fixedsource;
			// With a fixed source, source 1 still offers every culture, but the other two lists
			// lose it.
			if (m_fixedsource)
			{
				srcs.Remove(source1);
				targets.Remove(source1);
			}
			
			// No second source: its combo box is left unbound and its font controls are disabled.
			if (source2 == null)
			{
				cbxSourceLanguage2.Enabled = false;
				chkSource2Visible.Checked = false;
				txtFontSource2.Enabled = false;
				btnFont2.Enabled = false;
			}
			else
			{
				cbxSourceLanguage2.DataSource = srcs;
				cbxSourceLanguage2.DisplayMember = "DisplayName";
				cbxSourceLanguage2.SelectedItem = source2;

				// Locking makes chkSource2Visible_CheckedChanged return early, so it does not
				// rebuild the list that was just bound.
				m_locked = true;
				chkSource2Visible.Checked = true;
				m_locked = false;
			}

			// Three distinct columns need at least three cultures, so the second source cannot be
			// switched on with two or fewer.
			if (m_cultures.Count <= 2)
			{
				chkSource2Visible.Enabled = false;
			}

			cbxTargetLanguage.DataSource = targets;
			cbxTargetLanguage.DisplayMember = "DisplayName";
			cbxTargetLanguage.SelectedItem = session.DataSource.EffTgtCul;

			// Handlers are attached only after the initial selections are set, so those
			// assignments do not run the sync logic.
			cbxSourceLanguage1.SelectedValueChanged += new EventHandler(SelectedValueChanged);
			cbxSourceLanguage2.SelectedValueChanged += new EventHandler(SelectedValueChanged);
			cbxTargetLanguage.SelectedValueChanged += new EventHandler(SelectedValueChanged);

			// Runs the sync once as if source 1 had changed, which removes duplicate selections
			// and loads the INI font for each column.
			SelectedValueChanged(cbxSourceLanguage1, EventArgs.Empty);

			btnFont1.Click += new EventHandler(btnFont_Click);
			btnFont2.Click += new EventHandler(btnFont_Click);
			btnFont3.Click += new EventHandler(btnFont_Click);
			
			// Goes through the property so the IME mode radio buttons are disabled too.
			AutoStartIME = false;

			// Backing table for the spell-check grid: one row per culture, keyed by display name,
			// with a dictionary's display name or null.
			DataTable table = new DataTable();
			table.Columns.Add(LANGUAGE, typeof(string));
			table.Columns.Add(DICTIONARY, typeof(string));


            dgvSpellCheck.DataError += new DataGridViewDataErrorEventHandler(Helpers.HandleDataError);
			// Mono's combo editor of a bound column shows the list's first dictionary, not the cell's, which leaving it would keep;
			// its list position is its own: the form's, left on the last cell's dictionary, would go to the first for an empty cell
			dgvSpellCheck.EditingControlShowing += (s, e) => { e.Control.BindingContext = new BindingContext(); ((ComboBox)e.Control).SelectedValue = dgvSpellCheck.CurrentCell.Value; };
			// Column generation is off so the grid shows only the two columns added below.
			dgvSpellCheck.AutoGenerateColumns = false;
			dgvSpellCheck.DataSource = table;
			dgvSpellCheck.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

			dgvSpellCheck.Columns.Add(LANGUAGE, LanguageTexts.DefaultTexts.GetText("frmProperties.HeaderLanguage"));
			dgvSpellCheck.Columns[LANGUAGE].DataPropertyName = LANGUAGE;

			DataGridViewComboBoxColumn dictCol = new DataGridViewComboBoxColumn();
			dictCol.DataPropertyName = DICTIONARY;
			dictCol.Name = DICTIONARY;
			dictCol.HeaderText = LanguageTexts.DefaultTexts.GetText("frmProperties.HeaderDictionary");

			// Without a dictionary manager or list, the combo column has no items to pick from.
			if (m_session.DictionaryManager != null && m_session.DictionaryManager.Dictionaries != null)
			{
				dictCol.DataSource = m_session.DictionaryManager.Dictionaries;
				dictCol.DisplayMember = "DisplayName";
				dictCol.ValueMember = "DisplayName";
			}
			dgvSpellCheck.Columns.Add(dictCol);
			
			foreach (Cul c in m_cultures)
			{
				DataRow row = table.NewRow();
				row[LANGUAGE] = c.DisplayName;
				row[DICTIONARY] = null;
				table.Rows.Add(row);
			}

			// the project's current settings, which OK writes back
			Telvinia.Data.IniObject ini = session.DataSource.IniObject;
			SingleFont = Convert.ToBoolean(ini.GetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_SINGLEFONT, bool.FalseString));
			EditHiddenRecords = Convert.ToBoolean(ini.GetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_DISP_EDITHIDDEN, bool.FalseString));
			EnableSpellCheck = Convert.ToBoolean(ini.GetSectionValue(IniConstants.SECTION_LANG, IniConstants.KEY_LANG_SPELLCHECK, bool.FalseString));
			EnableTargetHighlighting = Convert.ToBoolean(ini.GetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_DISP_HIGHLIGHT, bool.FalseString));
			ShowBlanks = Convert.ToBoolean(ini.GetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWBLANKS, bool.FalseString));
			ShowLineFeed = Convert.ToBoolean(ini.GetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWLINEFEEDS, bool.FalseString));
			ShowTabulator = Convert.ToBoolean(ini.GetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWTABS, bool.FalseString));
			ShowDirectionalChars = Convert.ToBoolean(ini.GetSectionValue(IniConstants.SECTION_DISPLAY, IniConstants.KEY_CTRLCHAR_SHOWDIRECTIONALS, bool.FalseString));
			Dictionaries = m_cultures.ToDictionary(c => c, c => ini.GetSectionValue(IniConstants.SECTION_LANG, Helpers.BuildIniName(c.Name, IniConstants.KEY_LANG_DICT)));

			if (!Helpers.IsNetworkingLicensed())
			{
				chkEditHidden.Visible = false;
			}

			// datagrid settings
			dgvSpellCheck.Columns[LANGUAGE].ReadOnly = true;
			// Programmatic sort mode stops header clicks from reordering the rows.
			dgvSpellCheck.Columns[LANGUAGE].SortMode = DataGridViewColumnSortMode.Programmatic;
			dgvSpellCheck.Columns[DICTIONARY].SortMode = DataGridViewColumnSortMode.Programmatic;

		}

		#region *** Properties ***

		/// <summary>
		/// The setter clamps to the control's range (10 to 500 by default), so 1000 becomes 500 and
		/// 5 becomes 10 instead of NumericUpDown throwing an out-of-range exception.
		/// </summary>
		public int HighlightPercent
		{
			get
			{
				return (int)numHighlightPercent.Value;
			}
			set
			{
				numHighlightPercent.Value = Math.Min(
					numHighlightPercent.Maximum, 
					Math.Max(numHighlightPercent.Minimum, value));
			}
		}

		/// <summary>
		/// Clamped like HighlightPercent, to 1 to 9999, so 0 becomes 1.
		/// </summary>
		public int HighlightAbsolute
		{
			get
			{
				return (int)numHighlightAbsolute.Value;
			}
			set
			{
				numHighlightAbsolute.Value = Math.Min(
					numHighlightAbsolute.Maximum, 
					Math.Max(numHighlightAbsolute.Minimum, value));
			}
		}

		/// <summary>
		/// The getter falls back to LengthInfo when neither other radio is checked, including when
		/// none is checked at all.
		/// </summary>
		public HighlightMode HighlightMode
		{
			get
			{
				if (radioHighlightAbsolute.Checked)
				{
					return HighlightMode.Absolute;
				}
				else if (radioHighlightThreshold.Checked)
				{
					return HighlightMode.Comparative;
				}
				else
				{
					return HighlightMode.LengthInfo;
				}
			}

			set
			{
				// Any value outside these three cases leaves the radio buttons unchanged.
				switch (value)
				{
					case HighlightMode.Comparative:
						radioHighlightThreshold.Checked = true;
						break;
					case HighlightMode.Absolute:
						radioHighlightAbsolute.Checked = true;
						break;
					case HighlightMode.LengthInfo:
						radioHighlightLengthInfo.Checked = true;
						break;
				}
			}
		}

		public bool CompareByLines
		{
			set
			{
				chkCompareByLines.Checked = value;
			}
			get
			{
				return chkCompareByLines.Checked;
			}
		}

		/// <summary>
		/// The setter enables the mode radios directly as well, so they match even when Checked
		/// does not change and CheckedChanged does not fire.
		/// </summary>
		public bool AutoStartIME
		{
			get
			{
				return chkAutoStartIME.Checked;
			}
			set
			{
				chkAutoStartIME.Checked = value;
				radioASCII.Enabled = value;
				radioAsian.Enabled = value;
			}
		}

		/// <summary>
		/// Returns Asian whenever ASCII is unchecked, including when neither radio is checked.
		/// </summary>
		public DCCIMEMode IMEMode
		{
			get
			{
				if (radioASCII.Checked)
				{
					return DCCIMEMode.ASCII;
				}
				else
				{
					return DCCIMEMode.Asian;
				}
			}
			set
			{
				switch (value)
				{
					case DCCIMEMode.ASCII:
						radioASCII.Checked = true;
						break;
					case DCCIMEMode.Asian:
						radioAsian.Checked = true;
						break;
				}
			}
		}

		public Cul SourceCulture1
		{
			get
			{
				return cbxSourceLanguage1.SelectedItem as Cul;
			}
		}

		/// <summary>
		/// Null whenever the visibility checkbox is off, even if the combo box still holds a
		/// selection.
		/// </summary>
		public Cul SourceCulture2
		{
			get
			{
				if (chkSource2Visible.Checked)
				{
					return cbxSourceLanguage2.SelectedItem as Cul;
				}
				else return null;
			}
		}

		public Cul TargetCulture
		{
			get
			{
				return cbxTargetLanguage.SelectedItem as Cul;
			}
		}

		/// <summary>
		/// The preview text box takes only the font family at its own size, so its height does not
		/// change; the text spells out the full font.
		/// </summary>
		public Font Source1Font
		{
			get
			{
				return m_source1font;
			}
			set
			{
				m_source1font = value;
				txtFontSource1.Font = new Font(value.FontFamily, txtFontSource1.Font.Size);
                txtFontSource1.Text = GetFontInfo(value);
			}
		}

		public Font Source2Font
		{
			get
			{
				return m_source2font;
			}
			set
			{
				m_source2font = value;
				txtFontSource2.Font = new Font(value.FontFamily, txtFontSource2.Font.Size);
                txtFontSource2.Text = GetFontInfo(value);
			}
		}

		public Font TargetFont
		{
			get
			{
				return m_targetfont;
			}
			set
			{
				m_targetfont = value;
				txtFontTarget.Font = new Font(value.FontFamily, txtFontTarget.Font.Size);
                txtFontTarget.Text = GetFontInfo(value);
			}
		}

		public bool SingleFont
		{
			get
			{
				return chkSingleFont.Checked;
			}
			set
			{
				chkSingleFont.Checked = value;
			}
		}

		public bool EditHiddenRecords
		{
			get
			{
				return chkEditHidden.Checked;
			}
			set
			{
				chkEditHidden.Checked = value;
			}
		}

		public bool EnableSpellCheck
		{
			get
			{
				return chkEnableSpellCheck.Checked;
			}
			set
			{
				chkEnableSpellCheck.Checked = value;
			}
		}

		/// <summary>
		/// The handler is called explicitly because CheckedChanged does not fire when the value is
		/// unchanged, and the dependent controls must still be enabled or disabled to match.
		/// </summary>
		public bool EnableTargetHighlighting
		{
			get
			{
				return chkHighlightLength.Checked;
			}
			set
			{
				chkHighlightLength.Checked = value;
				chkHighlightLength_CheckedChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The getter maps each grid row back to a culture by display name. A null cell yields an
		/// empty string. A dictionary name not found in the manager's list leaves that culture out
		/// entirely. For example, rows {German, null} and {French, "fr"} give German→"" and
		/// French→"fr.dic" if "fr" exists.
		/// </summary>
		public Dictionary<Cul, string> Dictionaries
		{
			get
			{
				Dictionary<Cul, string> ret = new Dictionary<Cul, string>();

				foreach (DataRow row in (dgvSpellCheck.DataSource as DataTable).Rows)
				{
					string culture = (string)row[LANGUAGE];
					Cul cul = m_cultures.Find(c => c.DisplayName == culture);

					if (cul != null)
					{
						if (row[DICTIONARY] != DBNull.Value)
						{
							SpellingDict dict = m_session.DictionaryManager.Dictionaries.Find(
								d => d.DisplayName == (string)row[DICTIONARY]);
							
							if (dict != null)
							{
								ret.Add(cul, dict.DictName);
							}
						}
						else
						{
							ret.Add(cul, "");
						}
					}
				}

				return ret;
			}
			// For each row, the first entry whose culture display name matches the row and whose
			// dictionary exists is written; rows with no such entry keep their current value.
			set
			{
				DataTable table = dgvSpellCheck.DataSource as DataTable;

				for (int i = 0; i < table.Rows.Count; i++)
				{
					string sLanguage = (string)table.Rows[i][LANGUAGE];

					foreach (KeyValuePair<Cul, string> kv in value)
					{
						if (kv.Key.DisplayName == sLanguage)
						{

							SpellingDict dict = m_session.DictionaryManager.Dictionaries.Find(
								d => d.DictName == kv.Value);
							
							if (dict != null)
							{
								table.Rows[i][DICTIONARY] = dict.DisplayName;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// These map one to one onto the Control Chars checkboxes; the directional checkbox is
		/// hidden by the designer but its value still round-trips.
		/// </summary>
		public bool ShowBlanks
		{
			get { return this.cbBlank.Checked; }
			set { this.cbBlank.Checked = value; }
		}

		public bool ShowLineFeed
		{
			get { return this.cbLineFeed.Checked; }
			set { this.cbLineFeed.Checked = value; }
		}

		public bool ShowDirectionalChars
		{
			get { return this.cbDirectional.Checked; }
			set { this.cbDirectional.Checked = value; }
		}

		public bool ShowTabulator
		{
			get { return this.cbTabulator.Checked; }
			set { this.cbTabulator.Checked = value; }
		}

		#endregion // *** Properties ***

		#region *** Methods ***

		private void chkAutoStartIME_CheckedChanged(object sender, System.EventArgs e)
		{
			radioAsian.Enabled = chkAutoStartIME.Checked;
			radioASCII.Enabled = chkAutoStartIME.Checked;
		}
		
		/// <summary>
		/// Orders two cultures by DisplayName using the culture-sensitive string.CompareTo, in the
		/// shape of a Comparison&lt;Cul&gt; delegate.
		/// </summary>
		private static int CompareCultures(Cul x, Cul y)
		{
			return x.DisplayName.CompareTo(y.DisplayName);
		}

		/// <summary>
		/// UpdateLists reassigns DataSource and SelectedItem on the other combo boxes, which raises
		/// this handler again; m_locked turns those nested calls into no-ops.
		/// </summary>
		private void SelectedValueChanged(object sender, System.EventArgs e)
		{
			if (m_locked) return;

			m_locked = true;

			if (sender == cbxSourceLanguage1)
			{
				// Source 2 takes part in the sync only while its combo box is enabled.
				if (cbxSourceLanguage2.Enabled)
				{
					UpdateLists(cbxSourceLanguage1, cbxSourceLanguage2, cbxTargetLanguage);
				}
				else
				{
					UpdateLists(cbxSourceLanguage1, null, cbxTargetLanguage);
				}
				// Fonts are reloaded for every column, not only the changed one, because
				// UpdateLists may have moved the other selections.
				Source1Font = Helpers.BuildIniFont(m_session.DataSource.IniObject, (Cul)cbxSourceLanguage1.SelectedItem);
				if (chkSource2Visible.Checked) Source2Font = Helpers.BuildIniFont(m_session.DataSource.IniObject, (Cul)cbxSourceLanguage2.SelectedItem);
				TargetFont = Helpers.BuildIniFont(m_session.DataSource.IniObject, (Cul)cbxTargetLanguage.SelectedItem);
			}
			else if (sender == cbxSourceLanguage2)
			{
				UpdateLists(cbxSourceLanguage2, cbxSourceLanguage1, cbxTargetLanguage);
				Source1Font = Helpers.BuildIniFont(m_session.DataSource.IniObject, (Cul)cbxSourceLanguage1.SelectedItem);
				if (chkSource2Visible.Checked) Source2Font = Helpers.BuildIniFont(m_session.DataSource.IniObject, (Cul)cbxSourceLanguage2.SelectedItem);
				TargetFont = Helpers.BuildIniFont(m_session.DataSource.IniObject, (Cul)cbxTargetLanguage.SelectedItem);
			}
			else if (sender == cbxTargetLanguage)
			{
				if (cbxSourceLanguage2.Enabled)
				{
					UpdateLists(cbxTargetLanguage, cbxSourceLanguage1, cbxSourceLanguage2);
				}
				else
				{
					UpdateLists(cbxTargetLanguage, cbxSourceLanguage1, null);
				}
				Source1Font = Helpers.BuildIniFont(m_session.DataSource.IniObject, (Cul)cbxSourceLanguage1.SelectedItem);
				if (chkSource2Visible.Checked) Source2Font = Helpers.BuildIniFont(m_session.DataSource.IniObject, (Cul)cbxSourceLanguage2.SelectedItem);
				TargetFont = Helpers.BuildIniFont(m_session.DataSource.IniObject, (Cul)cbxTargetLanguage.SelectedItem);
			}
			
			m_locked = false;
		}

		/// <summary>
		/// changed is the combo box the user edited. Each other non-null box gets a fresh copy of
		/// m_cultures, minus changed's culture when the source is fixed. Its old selection is
		/// restored unless it now collides, in which case the first non-colliding entry is chosen.
		/// Example: cultures [de, en, fr], target changed to en, source 1 was en and becomes de;
		/// source 2 was de, now equals source 1, so it becomes fr.
		/// </summary>
		private void UpdateLists(ComboBox changed, ComboBox comboBox, ComboBox comboBox2)
		{
			// Without a ValueMember, SelectedValue returns the bound item itself.
			Cul c = changed.SelectedValue as Cul;
			Cul cul;
			List<Cul> newList;

			if (comboBox != null)
			{
				newList = new List<Cul>(m_cultures);
				if (m_fixedsource)
				{
					newList.Remove(c);
				}
				// The selection is read before the DataSource is replaced, because rebinding
				// resets the selection.
				cul = comboBox.SelectedValue as Cul;
				comboBox.DataSource = newList;
				// Cultures are compared by Name, not by reference.
				if (cul.Name == c.Name)
				{
					for (int i = 0; i < newList.Count; i++)
					{
						if (newList[i].Name != cul.Name)
						{
							comboBox.SelectedIndex = i;
							break;
						}
					}
				}
				else
				{
					comboBox.SelectedItem = cul;
				}
			}

			if (comboBox2 != null)
			{
				newList = new List<Cul>(m_cultures);
				if (m_fixedsource)
				{
					newList.Remove(c);
				}
				cul = comboBox2.SelectedValue as Cul;
				comboBox2.DataSource = newList;

				// comboBox2 is checked against both changed and comboBox's already-updated
				// selection, so comboBox must be settled first.
				if (comboBox != null)
				{
					Cul other = comboBox.SelectedValue as Cul;
					if (cul.Name == c.Name || other.Name == cul.Name)
					{
						for (int i = 0; i < newList.Count; i++)
						{
							if (newList[i].Name != c.Name && newList[i].Name != other.Name)
							{
								comboBox2.SelectedIndex = i;
								break;
							}
						}
					}
					else
					{
						comboBox2.SelectedItem = cul;
					}
				}
				else
				{
					if (cul.Name == c.Name)
					{
						for (int i = 0; i < newList.Count; i++)
						{
							if (newList[i].Name != c.Name)
							{
								comboBox2.SelectedIndex = i;
								break;
							}
						}
					}
					else
					{
						comboBox2.SelectedItem = cul;
					}
				}
			}
		}

		/// <summary>
		/// One handler serves all three font buttons, told apart by sender. The dialog opens on the
		/// column's current font. Cancel leaves everything unchanged; OK stores the dialog's font
		/// and refreshes the preview.
		/// </summary>
		private void btnFont_Click(object sender, System.EventArgs e)
		{
			FontDialog dialog = new FontDialog();
			dialog.AllowVerticalFonts = false;
			dialog.AllowVectorFonts = true;

			if (sender == btnFont1)
			{
				dialog.Font = m_source1font;
			}
			else if (sender == btnFont2)
			{
				dialog.Font = m_source2font;
			}
			else if (sender == btnFont3)
			{
				dialog.Font = m_targetfont;
			}

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				if (sender == btnFont1)
				{
					txtFontSource1.Font = new Font(dialog.Font.FontFamily, txtFontSource1.Font.Size);
                    txtFontSource1.Text = GetFontInfo(dialog.Font);
					m_source1font = dialog.Font;
				}
				else if (sender == btnFont2)
				{
					txtFontSource2.Font = new Font(dialog.Font.FontFamily, txtFontSource2.Font.Size);
                    txtFontSource2.Text = GetFontInfo(dialog.Font);
					m_source2font = dialog.Font;
				}
				else if (sender == btnFont3)
				{
					txtFontTarget.Font = new Font(dialog.Font.FontFamily, txtFontTarget.Font.Size);
                    txtFontTarget.Text = GetFontInfo(dialog.Font);
					m_targetfont = dialog.Font;
				}
			}
		}

        /// <summary>
        /// Builds a format string containing only the styles that are set. Size is rounded with
        /// Math.Round's default banker's rounding, so bold Arial at 10.5 shows "[Name=Arial,
        /// Size=10, Bold=true]".
        /// </summary>
        private string GetFontInfo(Font font)
        {
            string sformat = "[Name={0}, Size={1}";

            if (font.Bold)
            {
                sformat += ", Bold=true";
            }
            if (font.Italic)
            {
                sformat += ", Italic=true";
            }
            if (font.Underline)
            {
                sformat += ", Underline=true";
            }
            sformat += "]";
           
            return String.Format(sformat, font.Name, (int)(Math.Round(font.Size)));
        }

		/// <summary>
		/// When checked, this rebinds source 2 to a fresh list, moves it off index 0 when source 1
		/// sits there, loads its font, and then syncs all three lists as if the target had changed.
		/// The lock keeps the nested events from re-entering.
		/// </summary>
		private void chkSource2Visible_CheckedChanged(object sender, System.EventArgs e)
		{
			if (m_locked) return;

			if (chkSource2Visible.Checked)
			{
				m_locked = true;

				cbxSourceLanguage2.Enabled = true;
				List<Cul> newList = new List<Cul>(m_cultures);

				if (m_fixedsource)
				{
					newList.Remove(cbxSourceLanguage1.SelectedItem as Cul);
				}
				cbxSourceLanguage2.DataSource = newList;
				cbxSourceLanguage2.DisplayMember = "DisplayName";
				// Moving to index 1 assumes the list has at least two entries, which the
				// constructor's count check enforces by disabling the checkbox otherwise.
				if (cbxSourceLanguage1.SelectedIndex == 0)
				{
					cbxSourceLanguage2.SelectedIndex = 1;
				}
				chkSource2Visible.Checked = true;

				Source2Font = Helpers.BuildIniFont(m_session.DataSource.IniObject, (Cul)cbxSourceLanguage2.SelectedItem);
				txtFontSource2.Enabled = true;
				btnFont2.Enabled = true;

				UpdateLists(cbxTargetLanguage, cbxSourceLanguage1, cbxSourceLanguage2);

				m_locked = false;
			}
			else
			{
				// When unchecked, source 2 is disabled and its font preview is cleared;
				// SourceCulture2 then returns null.
				cbxSourceLanguage2.Enabled = false; btnFont2.Enabled = false;
				txtFontSource2.Enabled = false; txtFontSource2.Text = "";
			}
		}

		/// <summary>
		/// The length-info radio is enabled only when the data source reports length information;
		/// the other controls follow the checkbox alone.
		/// </summary>
		private void chkHighlightLength_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkHighlightLength.Checked)
			{
				radioHighlightAbsolute.Enabled = true;
				radioHighlightThreshold.Enabled = true;
				radioHighlightLengthInfo.Enabled = m_session.DataSource.HasLengthInfo;
				numHighlightAbsolute.Enabled = true;
				numHighlightPercent.Enabled = true;
				lblPercent.Enabled = true;
				lblCharacters.Enabled = true;
			}
			else
			{
				radioHighlightAbsolute.Enabled = false;
				radioHighlightThreshold.Enabled = false;
				radioHighlightLengthInfo.Enabled = false;
				numHighlightAbsolute.Enabled = false;
				numHighlightPercent.Enabled = false;
				lblPercent.Enabled = false;
				lblCharacters.Enabled = false;
			}
		}

		/// <summary>
		/// Only the source font controls are disabled; the target font stays editable because it is
		/// the font used for all columns.
		/// </summary>
		private void chkSingleFont_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkSingleFont.Checked)
			{
				btnFont1.Enabled = false;
				btnFont2.Enabled = false;
				txtFontSource1.Enabled = false;
				txtFontSource2.Enabled = false;
			}
			else
			{
				btnFont1.Enabled = true;
				btnFont2.Enabled = true;
				txtFontSource1.Enabled = true;
				txtFontSource2.Enabled = true;
			}
		}
		
		/// <summary>
		/// btnOK already closes the form with DialogResult.OK through the designer. Changing the
		/// target of a modified file data source prompts the user first; answering No resets
		/// DialogResult to None, so the form stays open.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (m_session.DataSource is FileDataSource && m_session.DataSource.HasChanged
				&& m_targetorig != TargetCulture)
			{
				if (TEMessageBox.ShowYesNo("", "frmProperties.SaveNeeded") == DialogResult.No)
				{
					this.DialogResult = DialogResult.None;
					return;
				}
				else SaveNeeded = true;
			}
			else SaveNeeded = false;
		}

		private void chkCompareByLines_CheckedChanged(object sender, System.EventArgs e)
		{
		}
		#endregion // *** Methods ***

		#region *** Disposing ***

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Components are released only on an explicit Dispose, not from the finalizer path.
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion *** Disposing ***

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.tabProperties = new System.Windows.Forms.TabControl();
            this.tbpgColumns = new System.Windows.Forms.TabPage();
            this.chkSource2Visible = new System.Windows.Forms.CheckBox();
            this.lblTargetLanguage = new System.Windows.Forms.Label();
            this.cbxTargetLanguage = new System.Windows.Forms.ComboBox();
            this.lblSourceLanguage2 = new System.Windows.Forms.Label();
            this.cbxSourceLanguage2 = new System.Windows.Forms.ComboBox();
            this.lblSourceLanguage1 = new System.Windows.Forms.Label();
            this.cbxSourceLanguage1 = new System.Windows.Forms.ComboBox();
            this.tbpgFont = new System.Windows.Forms.TabPage();
            this.chkSingleFont = new System.Windows.Forms.CheckBox();
            this.btnFont3 = new System.Windows.Forms.Button();
            this.txtFontTarget = new System.Windows.Forms.TextBox();
            this.btnFont2 = new System.Windows.Forms.Button();
            this.txtFontSource2 = new System.Windows.Forms.TextBox();
            this.btnFont1 = new System.Windows.Forms.Button();
            this.txtFontSource1 = new System.Windows.Forms.TextBox();
            this.lblFontTarget = new System.Windows.Forms.Label();
            this.lblFontSource2 = new System.Windows.Forms.Label();
            this.lblFontSource1 = new System.Windows.Forms.Label();
            this.tbpgIME = new System.Windows.Forms.TabPage();
            this.radioAsian = new System.Windows.Forms.RadioButton();
            this.radioASCII = new System.Windows.Forms.RadioButton();
            this.chkAutoStartIME = new System.Windows.Forms.CheckBox();
            this.tbpgDisplay = new System.Windows.Forms.TabPage();
            this.radioHighlightLengthInfo = new System.Windows.Forms.RadioButton();
            this.lblCharacters = new System.Windows.Forms.Label();
            this.numHighlightAbsolute = new System.Windows.Forms.NumericUpDown();
            this.radioHighlightAbsolute = new System.Windows.Forms.RadioButton();
            this.radioHighlightThreshold = new System.Windows.Forms.RadioButton();
            this.chkHighlightLength = new System.Windows.Forms.CheckBox();
            this.chkCompareByLines = new System.Windows.Forms.CheckBox();
            this.lblPercent = new System.Windows.Forms.Label();
            this.numHighlightPercent = new System.Windows.Forms.NumericUpDown();
            this.chkEditHidden = new System.Windows.Forms.CheckBox();
            this.tbpgSpellCheck = new System.Windows.Forms.TabPage();
            this.chkEnableSpellCheck = new System.Windows.Forms.CheckBox();
            this.dgvSpellCheck = new System.Windows.Forms.DataGridView();
            this.tbpgControlChars = new System.Windows.Forms.TabPage();
            this.cbTabulator = new System.Windows.Forms.CheckBox();
            this.cbDirectional = new System.Windows.Forms.CheckBox();
            this.cbBlank = new System.Windows.Forms.CheckBox();
            this.cbLineFeed = new System.Windows.Forms.CheckBox();
            this.tabProperties.SuspendLayout();
            this.tbpgColumns.SuspendLayout();
            this.tbpgFont.SuspendLayout();
            this.tbpgIME.SuspendLayout();
            this.tbpgDisplay.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numHighlightAbsolute)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHighlightPercent)).BeginInit();
            this.tbpgSpellCheck.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSpellCheck)).BeginInit();
            this.tbpgControlChars.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(403, 248);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(307, 248);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // tabProperties
            // 
            this.tabProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabProperties.Controls.Add(this.tbpgColumns);
            this.tabProperties.Controls.Add(this.tbpgFont);
            this.tabProperties.Controls.Add(this.tbpgIME);
            this.tabProperties.Controls.Add(this.tbpgDisplay);
            this.tabProperties.Controls.Add(this.tbpgSpellCheck);
            this.tabProperties.Controls.Add(this.tbpgControlChars);
            this.tabProperties.Location = new System.Drawing.Point(12, 12);
            this.tabProperties.Name = "tabProperties";
            this.tabProperties.SelectedIndex = 0;
            this.tabProperties.Size = new System.Drawing.Size(481, 230);
            this.tabProperties.TabIndex = 0;
            // 
            // tbpgColumns
            // 
            this.tbpgColumns.Controls.Add(this.chkSource2Visible);
            this.tbpgColumns.Controls.Add(this.lblTargetLanguage);
            this.tbpgColumns.Controls.Add(this.cbxTargetLanguage);
            this.tbpgColumns.Controls.Add(this.lblSourceLanguage2);
            this.tbpgColumns.Controls.Add(this.cbxSourceLanguage2);
            this.tbpgColumns.Controls.Add(this.lblSourceLanguage1);
            this.tbpgColumns.Controls.Add(this.cbxSourceLanguage1);
            this.tbpgColumns.Location = new System.Drawing.Point(4, 22);
            this.tbpgColumns.Name = "tbpgColumns";
            this.tbpgColumns.Padding = new System.Windows.Forms.Padding(3);
            this.tbpgColumns.Size = new System.Drawing.Size(473, 204);
            this.tbpgColumns.TabIndex = 0;
            this.tbpgColumns.Text = "Columns";
            this.tbpgColumns.UseVisualStyleBackColor = true;
            // 
            // chkSource2Visible
            // 
            this.chkSource2Visible.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkSource2Visible.Location = new System.Drawing.Point(387, 59);
            this.chkSource2Visible.Name = "chkSource2Visible";
            this.chkSource2Visible.Size = new System.Drawing.Size(80, 21);
            this.chkSource2Visible.TabIndex = 6;
            this.chkSource2Visible.Text = "Visible";
            this.chkSource2Visible.UseVisualStyleBackColor = true;
            this.chkSource2Visible.CheckedChanged += new System.EventHandler(this.chkSource2Visible_CheckedChanged);
            // 
            // lblTargetLanguage
            // 
            this.lblTargetLanguage.AutoSize = true;
            this.lblTargetLanguage.Location = new System.Drawing.Point(3, 83);
            this.lblTargetLanguage.Name = "lblTargetLanguage";
            this.lblTargetLanguage.Size = new System.Drawing.Size(92, 13);
            this.lblTargetLanguage.TabIndex = 4;
            this.lblTargetLanguage.Text = "&Target Language:";
            // 
            // cbxTargetLanguage
            // 
            this.cbxTargetLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxTargetLanguage.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cbxTargetLanguage.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbxTargetLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxTargetLanguage.FormattingEnabled = true;
            this.cbxTargetLanguage.Location = new System.Drawing.Point(6, 99);
            this.cbxTargetLanguage.Name = "cbxTargetLanguage";
            this.cbxTargetLanguage.Size = new System.Drawing.Size(375, 21);
            this.cbxTargetLanguage.TabIndex = 5;
            // 
            // lblSourceLanguage2
            // 
            this.lblSourceLanguage2.AutoSize = true;
            this.lblSourceLanguage2.Location = new System.Drawing.Point(3, 43);
            this.lblSourceLanguage2.Name = "lblSourceLanguage2";
            this.lblSourceLanguage2.Size = new System.Drawing.Size(104, 13);
            this.lblSourceLanguage2.TabIndex = 2;
            this.lblSourceLanguage2.Text = "Source Language &2:";
            // 
            // cbxSourceLanguage2
            // 
            this.cbxSourceLanguage2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxSourceLanguage2.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cbxSourceLanguage2.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbxSourceLanguage2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxSourceLanguage2.FormattingEnabled = true;
            this.cbxSourceLanguage2.Location = new System.Drawing.Point(6, 59);
            this.cbxSourceLanguage2.Name = "cbxSourceLanguage2";
            this.cbxSourceLanguage2.Size = new System.Drawing.Size(375, 21);
            this.cbxSourceLanguage2.TabIndex = 3;
            // 
            // lblSourceLanguage1
            // 
            this.lblSourceLanguage1.AutoSize = true;
            this.lblSourceLanguage1.Location = new System.Drawing.Point(3, 3);
            this.lblSourceLanguage1.Name = "lblSourceLanguage1";
            this.lblSourceLanguage1.Size = new System.Drawing.Size(104, 13);
            this.lblSourceLanguage1.TabIndex = 0;
            this.lblSourceLanguage1.Text = "Source Language &1:";
            // 
            // cbxSourceLanguage1
            // 
            this.cbxSourceLanguage1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxSourceLanguage1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cbxSourceLanguage1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbxSourceLanguage1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxSourceLanguage1.FormattingEnabled = true;
            this.cbxSourceLanguage1.Location = new System.Drawing.Point(6, 19);
            this.cbxSourceLanguage1.Name = "cbxSourceLanguage1";
            this.cbxSourceLanguage1.Size = new System.Drawing.Size(375, 21);
            this.cbxSourceLanguage1.TabIndex = 1;
            // 
            // tbpgFont
            // 
            this.tbpgFont.Controls.Add(this.chkSingleFont);
            this.tbpgFont.Controls.Add(this.btnFont3);
            this.tbpgFont.Controls.Add(this.txtFontTarget);
            this.tbpgFont.Controls.Add(this.btnFont2);
            this.tbpgFont.Controls.Add(this.txtFontSource2);
            this.tbpgFont.Controls.Add(this.btnFont1);
            this.tbpgFont.Controls.Add(this.txtFontSource1);
            this.tbpgFont.Controls.Add(this.lblFontTarget);
            this.tbpgFont.Controls.Add(this.lblFontSource2);
            this.tbpgFont.Controls.Add(this.lblFontSource1);
            this.tbpgFont.Location = new System.Drawing.Point(4, 22);
            this.tbpgFont.Name = "tbpgFont";
            this.tbpgFont.Padding = new System.Windows.Forms.Padding(3);
            this.tbpgFont.Size = new System.Drawing.Size(473, 204);
            this.tbpgFont.TabIndex = 1;
            this.tbpgFont.Text = "Fonts";
            this.tbpgFont.UseVisualStyleBackColor = true;
            // 
            // chkSingleFont
            // 
            this.chkSingleFont.AutoSize = true;
            this.chkSingleFont.Location = new System.Drawing.Point(6, 124);
            this.chkSingleFont.Name = "chkSingleFont";
            this.chkSingleFont.Size = new System.Drawing.Size(213, 17);
            this.chkSingleFont.TabIndex = 9;
            this.chkSingleFont.Text = "Use target language font for all columns";
            this.chkSingleFont.UseVisualStyleBackColor = true;
            this.chkSingleFont.CheckedChanged += new System.EventHandler(this.chkSingleFont_CheckedChanged);
            // 
            // btnFont3
            // 
            this.btnFont3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFont3.Location = new System.Drawing.Point(418, 98);
            this.btnFont3.Name = "btnFont3";
            this.btnFont3.Size = new System.Drawing.Size(34, 20);
            this.btnFont3.TabIndex = 8;
            this.btnFont3.Text = "...";
            this.btnFont3.UseVisualStyleBackColor = true;
            // 
            // txtFontTarget
            // 
            this.txtFontTarget.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFontTarget.Location = new System.Drawing.Point(6, 98);
            this.txtFontTarget.Name = "txtFontTarget";
            this.txtFontTarget.ReadOnly = true;
            this.txtFontTarget.Size = new System.Drawing.Size(406, 20);
            this.txtFontTarget.TabIndex = 7;
            // 
            // btnFont2
            // 
            this.btnFont2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFont2.Location = new System.Drawing.Point(418, 59);
            this.btnFont2.Name = "btnFont2";
            this.btnFont2.Size = new System.Drawing.Size(34, 20);
            this.btnFont2.TabIndex = 5;
            this.btnFont2.Text = "...";
            this.btnFont2.UseVisualStyleBackColor = true;
            // 
            // txtFontSource2
            // 
            this.txtFontSource2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFontSource2.Location = new System.Drawing.Point(6, 59);
            this.txtFontSource2.Name = "txtFontSource2";
            this.txtFontSource2.ReadOnly = true;
            this.txtFontSource2.Size = new System.Drawing.Size(406, 20);
            this.txtFontSource2.TabIndex = 4;
            // 
            // btnFont1
            // 
            this.btnFont1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFont1.Location = new System.Drawing.Point(418, 19);
            this.btnFont1.Name = "btnFont1";
            this.btnFont1.Size = new System.Drawing.Size(34, 20);
            this.btnFont1.TabIndex = 2;
            this.btnFont1.Text = "...";
            this.btnFont1.UseVisualStyleBackColor = true;
            // 
            // txtFontSource1
            // 
            this.txtFontSource1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFontSource1.Location = new System.Drawing.Point(6, 19);
            this.txtFontSource1.Name = "txtFontSource1";
            this.txtFontSource1.ReadOnly = true;
            this.txtFontSource1.Size = new System.Drawing.Size(406, 20);
            this.txtFontSource1.TabIndex = 1;
            // 
            // lblFontTarget
            // 
            this.lblFontTarget.AutoSize = true;
            this.lblFontTarget.Location = new System.Drawing.Point(3, 82);
            this.lblFontTarget.Name = "lblFontTarget";
            this.lblFontTarget.Size = new System.Drawing.Size(92, 13);
            this.lblFontTarget.TabIndex = 6;
            this.lblFontTarget.Text = "&Target Language:";
            // 
            // lblFontSource2
            // 
            this.lblFontSource2.AutoSize = true;
            this.lblFontSource2.Location = new System.Drawing.Point(3, 43);
            this.lblFontSource2.Name = "lblFontSource2";
            this.lblFontSource2.Size = new System.Drawing.Size(104, 13);
            this.lblFontSource2.TabIndex = 3;
            this.lblFontSource2.Text = "Source Language &2:";
            // 
            // lblFontSource1
            // 
            this.lblFontSource1.AutoSize = true;
            this.lblFontSource1.Location = new System.Drawing.Point(3, 3);
            this.lblFontSource1.Name = "lblFontSource1";
            this.lblFontSource1.Size = new System.Drawing.Size(104, 13);
            this.lblFontSource1.TabIndex = 0;
            this.lblFontSource1.Text = "Source Language &1:";
            // 
            // tbpgIME
            // 
            this.tbpgIME.Controls.Add(this.radioAsian);
            this.tbpgIME.Controls.Add(this.radioASCII);
            this.tbpgIME.Controls.Add(this.chkAutoStartIME);
            this.tbpgIME.Location = new System.Drawing.Point(4, 22);
            this.tbpgIME.Name = "tbpgIME";
            this.tbpgIME.Padding = new System.Windows.Forms.Padding(3);
            this.tbpgIME.Size = new System.Drawing.Size(473, 204);
            this.tbpgIME.TabIndex = 2;
            this.tbpgIME.Text = "Input Method Editor";
            this.tbpgIME.UseVisualStyleBackColor = true;
            // 
            // radioAsian
            // 
            this.radioAsian.AutoSize = true;
            this.radioAsian.Location = new System.Drawing.Point(24, 52);
            this.radioAsian.Name = "radioAsian";
            this.radioAsian.Size = new System.Drawing.Size(81, 17);
            this.radioAsian.TabIndex = 2;
            this.radioAsian.TabStop = true;
            this.radioAsian.Text = "&Asian Mode";
            this.radioAsian.UseVisualStyleBackColor = true;
            // 
            // radioASCII
            // 
            this.radioASCII.AutoSize = true;
            this.radioASCII.Location = new System.Drawing.Point(24, 29);
            this.radioASCII.Name = "radioASCII";
            this.radioASCII.Size = new System.Drawing.Size(82, 17);
            this.radioASCII.TabIndex = 1;
            this.radioASCII.TabStop = true;
            this.radioASCII.Text = "A&SCII Mode";
            this.radioASCII.UseVisualStyleBackColor = true;
            // 
            // chkAutoStartIME
            // 
            this.chkAutoStartIME.AutoSize = true;
            this.chkAutoStartIME.Location = new System.Drawing.Point(6, 6);
            this.chkAutoStartIME.Name = "chkAutoStartIME";
            this.chkAutoStartIME.Size = new System.Drawing.Size(134, 17);
            this.chkAutoStartIME.TabIndex = 0;
            this.chkAutoStartIME.Text = "Start &IME automatically";
            this.chkAutoStartIME.UseVisualStyleBackColor = true;
            this.chkAutoStartIME.CheckedChanged += new System.EventHandler(this.chkAutoStartIME_CheckedChanged);
            // 
            // tbpgDisplay
            // 
            this.tbpgDisplay.Controls.Add(this.radioHighlightLengthInfo);
            this.tbpgDisplay.Controls.Add(this.lblCharacters);
            this.tbpgDisplay.Controls.Add(this.numHighlightAbsolute);
            this.tbpgDisplay.Controls.Add(this.radioHighlightAbsolute);
            this.tbpgDisplay.Controls.Add(this.radioHighlightThreshold);
            this.tbpgDisplay.Controls.Add(this.chkHighlightLength);
            this.tbpgDisplay.Controls.Add(this.chkCompareByLines);
            this.tbpgDisplay.Controls.Add(this.lblPercent);
            this.tbpgDisplay.Controls.Add(this.numHighlightPercent);
            this.tbpgDisplay.Controls.Add(this.chkEditHidden);
            this.tbpgDisplay.Location = new System.Drawing.Point(4, 22);
            this.tbpgDisplay.Name = "tbpgDisplay";
            this.tbpgDisplay.Padding = new System.Windows.Forms.Padding(3);
            this.tbpgDisplay.Size = new System.Drawing.Size(473, 204);
            this.tbpgDisplay.TabIndex = 3;
            this.tbpgDisplay.Text = "Display";
            this.tbpgDisplay.UseVisualStyleBackColor = true;
            // 
            // radioHighlightLengthInfo
            // 
            this.radioHighlightLengthInfo.AutoSize = true;
            this.radioHighlightLengthInfo.Location = new System.Drawing.Point(23, 127);
            this.radioHighlightLengthInfo.Name = "radioHighlightLengthInfo";
            this.radioHighlightLengthInfo.Size = new System.Drawing.Size(209, 17);
            this.radioHighlightLengthInfo.TabIndex = 11;
            this.radioHighlightLengthInfo.TabStop = true;
            this.radioHighlightLengthInfo.Text = "Use length information from datasource";
            this.radioHighlightLengthInfo.UseVisualStyleBackColor = true;
            // 
            // lblCharacters
            // 
            this.lblCharacters.AutoSize = true;
            this.lblCharacters.Location = new System.Drawing.Point(97, 103);
            this.lblCharacters.Name = "lblCharacters";
            this.lblCharacters.Size = new System.Drawing.Size(58, 13);
            this.lblCharacters.TabIndex = 9;
            this.lblCharacters.Text = "Characters";
            // 
            // numHighlightAbsolute
            // 
            this.numHighlightAbsolute.Location = new System.Drawing.Point(41, 101);
            this.numHighlightAbsolute.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.numHighlightAbsolute.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numHighlightAbsolute.Name = "numHighlightAbsolute";
            this.numHighlightAbsolute.Size = new System.Drawing.Size(50, 20);
            this.numHighlightAbsolute.TabIndex = 8;
            this.numHighlightAbsolute.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            // 
            // radioHighlightAbsolute
            // 
            this.radioHighlightAbsolute.AutoSize = true;
            this.radioHighlightAbsolute.Location = new System.Drawing.Point(23, 78);
            this.radioHighlightAbsolute.Name = "radioHighlightAbsolute";
            this.radioHighlightAbsolute.Size = new System.Drawing.Size(211, 17);
            this.radioHighlightAbsolute.TabIndex = 7;
            this.radioHighlightAbsolute.TabStop = true;
            this.radioHighlightAbsolute.Text = "T&hreshold for absolute character count:";
            this.radioHighlightAbsolute.UseVisualStyleBackColor = true;
            // 
            // radioHighlightThreshold
            // 
            this.radioHighlightThreshold.AutoSize = true;
            this.radioHighlightThreshold.Location = new System.Drawing.Point(23, 29);
            this.radioHighlightThreshold.Name = "radioHighlightThreshold";
            this.radioHighlightThreshold.Size = new System.Drawing.Size(231, 17);
            this.radioHighlightThreshold.TabIndex = 6;
            this.radioHighlightThreshold.TabStop = true;
            this.radioHighlightThreshold.Text = "&Threshold from target to source language 1:";
            this.radioHighlightThreshold.UseVisualStyleBackColor = true;
            // 
            // chkHighlightLength
            // 
            this.chkHighlightLength.AutoSize = true;
            this.chkHighlightLength.Location = new System.Drawing.Point(6, 6);
            this.chkHighlightLength.Name = "chkHighlightLength";
            this.chkHighlightLength.Size = new System.Drawing.Size(192, 17);
            this.chkHighlightLength.TabIndex = 0;
            this.chkHighlightLength.Text = "E&nable target language highlighting";
            this.chkHighlightLength.UseVisualStyleBackColor = true;
            this.chkHighlightLength.CheckedChanged += new System.EventHandler(this.chkHighlightLength_CheckedChanged);
            // 
            // chkCompareByLines
            // 
            this.chkCompareByLines.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkCompareByLines.AutoSize = true;
            this.chkCompareByLines.Location = new System.Drawing.Point(6, 156);
            this.chkCompareByLines.Name = "chkCompareByLines";
            this.chkCompareByLines.Size = new System.Drawing.Size(138, 17);
            this.chkCompareByLines.TabIndex = 4;
            this.chkCompareByLines.Text = "Co&mpare lengths by line";
            this.chkCompareByLines.UseVisualStyleBackColor = true;
            this.chkCompareByLines.CheckedChanged += new System.EventHandler(this.chkCompareByLines_CheckedChanged);
            // 
            // lblPercent
            // 
            this.lblPercent.AutoSize = true;
            this.lblPercent.Location = new System.Drawing.Point(95, 54);
            this.lblPercent.Name = "lblPercent";
            this.lblPercent.Size = new System.Drawing.Size(44, 13);
            this.lblPercent.TabIndex = 3;
            this.lblPercent.Text = "Percent";
            // 
            // numHighlightPercent
            // 
            this.numHighlightPercent.Location = new System.Drawing.Point(41, 52);
            this.numHighlightPercent.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numHighlightPercent.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numHighlightPercent.Name = "numHighlightPercent";
            this.numHighlightPercent.Size = new System.Drawing.Size(50, 20);
            this.numHighlightPercent.TabIndex = 2;
            this.numHighlightPercent.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            // 
            // chkEditHidden
            // 
            this.chkEditHidden.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkEditHidden.AutoSize = true;
            this.chkEditHidden.Location = new System.Drawing.Point(6, 179);
            this.chkEditHidden.Name = "chkEditHidden";
            this.chkEditHidden.Size = new System.Drawing.Size(122, 17);
            this.chkEditHidden.TabIndex = 5;
            this.chkEditHidden.Text = "&Edit hidden Records";
            this.chkEditHidden.UseVisualStyleBackColor = true;
            // 
            // tbpgSpellCheck
            // 
            this.tbpgSpellCheck.Controls.Add(this.chkEnableSpellCheck);
            this.tbpgSpellCheck.Controls.Add(this.dgvSpellCheck);
            this.tbpgSpellCheck.Location = new System.Drawing.Point(4, 22);
            this.tbpgSpellCheck.Name = "tbpgSpellCheck";
            this.tbpgSpellCheck.Padding = new System.Windows.Forms.Padding(3);
            this.tbpgSpellCheck.Size = new System.Drawing.Size(473, 204);
            this.tbpgSpellCheck.TabIndex = 4;
            this.tbpgSpellCheck.Text = "Spell Check";
            this.tbpgSpellCheck.UseVisualStyleBackColor = true;
            // 
            // chkEnableSpellCheck
            // 
            this.chkEnableSpellCheck.AutoSize = true;
            this.chkEnableSpellCheck.Location = new System.Drawing.Point(6, 6);
            this.chkEnableSpellCheck.Name = "chkEnableSpellCheck";
            this.chkEnableSpellCheck.Size = new System.Drawing.Size(119, 17);
            this.chkEnableSpellCheck.TabIndex = 0;
            this.chkEnableSpellCheck.Text = "&Enable Spell Check";
            this.chkEnableSpellCheck.UseVisualStyleBackColor = true;
            // 
            // dgvSpellCheck
            // 
            this.dgvSpellCheck.AllowUserToAddRows = false;
            this.dgvSpellCheck.AllowUserToDeleteRows = false;
            this.dgvSpellCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvSpellCheck.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSpellCheck.Location = new System.Drawing.Point(6, 29);
            this.dgvSpellCheck.Name = "dgvSpellCheck";
            this.dgvSpellCheck.RowHeadersVisible = false;
            this.dgvSpellCheck.Size = new System.Drawing.Size(450, 195);
            this.dgvSpellCheck.TabIndex = 2;
            // 
            // tbpgControlChars
            // 
            this.tbpgControlChars.Controls.Add(this.cbTabulator);
            this.tbpgControlChars.Controls.Add(this.cbDirectional);
            this.tbpgControlChars.Controls.Add(this.cbBlank);
            this.tbpgControlChars.Controls.Add(this.cbLineFeed);
            this.tbpgControlChars.Location = new System.Drawing.Point(4, 22);
            this.tbpgControlChars.Name = "tbpgControlChars";
            this.tbpgControlChars.Padding = new System.Windows.Forms.Padding(3);
            this.tbpgControlChars.Size = new System.Drawing.Size(473, 204);
            this.tbpgControlChars.TabIndex = 5;
            this.tbpgControlChars.Text = "Control Chars";
            this.tbpgControlChars.UseVisualStyleBackColor = true;
            // 
            // cbTabulator
            // 
            this.cbTabulator.AutoSize = true;
            this.cbTabulator.Location = new System.Drawing.Point(6, 52);
            this.cbTabulator.Name = "cbTabulator";
            this.cbTabulator.Size = new System.Drawing.Size(71, 17);
            this.cbTabulator.TabIndex = 4;
            this.cbTabulator.Text = "&Tabulator";
            this.cbTabulator.UseVisualStyleBackColor = true;
            // 
            // cbDirectional
            // 
            this.cbDirectional.AutoSize = true;
            this.cbDirectional.Location = new System.Drawing.Point(6, 75);
            this.cbDirectional.Name = "cbDirectional";
            this.cbDirectional.Size = new System.Drawing.Size(76, 17);
            this.cbDirectional.TabIndex = 3;
            this.cbDirectional.Text = "&Directional";
            this.cbDirectional.UseVisualStyleBackColor = true;
            this.cbDirectional.Visible = false;
            // 
            // cbBlank
            // 
            this.cbBlank.AutoSize = true;
            this.cbBlank.Location = new System.Drawing.Point(6, 29);
            this.cbBlank.Name = "cbBlank";
            this.cbBlank.Size = new System.Drawing.Size(53, 17);
            this.cbBlank.TabIndex = 2;
            this.cbBlank.Text = "&Blank";
            this.cbBlank.UseVisualStyleBackColor = true;
            // 
            // cbLineFeed
            // 
            this.cbLineFeed.AutoSize = true;
            this.cbLineFeed.Location = new System.Drawing.Point(6, 6);
            this.cbLineFeed.Name = "cbLineFeed";
            this.cbLineFeed.Size = new System.Drawing.Size(73, 17);
            this.cbLineFeed.TabIndex = 1;
            this.cbLineFeed.Text = "&Line Feed";
            this.cbLineFeed.UseVisualStyleBackColor = true;
            // 
            // frmProperties
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(505, 283);
            this.Controls.Add(this.tabProperties);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmProperties";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Properties";
            this.tabProperties.ResumeLayout(false);
            this.tbpgColumns.ResumeLayout(false);
            this.tbpgColumns.PerformLayout();
            this.tbpgFont.ResumeLayout(false);
            this.tbpgFont.PerformLayout();
            this.tbpgIME.ResumeLayout(false);
            this.tbpgIME.PerformLayout();
            this.tbpgDisplay.ResumeLayout(false);
            this.tbpgDisplay.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numHighlightAbsolute)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHighlightPercent)).EndInit();
            this.tbpgSpellCheck.ResumeLayout(false);
            this.tbpgSpellCheck.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSpellCheck)).EndInit();
            this.tbpgControlChars.ResumeLayout(false);
            this.tbpgControlChars.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
