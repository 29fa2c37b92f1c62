/*
 * Configures the translation grid for the current data source and its INI settings, and supports
 * editing in it. Column setup decides which columns are visible, read-only or styled, and in what
 * display order. It marks the target column, whose spell checker is rebuilt and whose user
 * dictionary is saved before each rebuild. Row heights are measured from the visible text and
 * comment columns, either for one row or for all rows on a background worker. Selected cells can
 * be exported as a SpreadsheetML workbook. Search dialog events are turned into find and replace
 * steps on the grid, using the grid, the row cache and the session state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.TE.Components;
using Telvinia.Globalization;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Telvinia.TE.Components.Search;
using Telvinia.Data.SpellCheck;
using Telvinia.TE.ApplicationSettings;
using Telvinia.Event;
using Telvinia.Drawing.Text;
using System.IO.Ports;
using Telvinia.TE.LicenseCheck;

namespace TranslationEditor3.Windows
{
	public partial class WindowTranslation : Window, IDocumentCallbacks, IBulkDelegateCallbackSource {
		/// <summary>
		/// Runs once the grid's columns exist, visiting each column a single time. A column named
		/// "prefix|culture" gets its role from the prefix and culture. Every column gets a sort key
		/// in allTranslationColumns, and after the loop the display order follows those keys. It
		/// also sets m_translationsourcecolumns and m_translationtargetcolumn, and reloads spell
		/// checking for the target column.
		/// </summary>
		private void SetSourceAndTargetColumns() {
			IniObject ini = Session_.DataSource.IniObject;
			List<DataGridViewColumn> sourceColumns = new List<DataGridViewColumn>();
			SortedDictionary<int, DataGridViewColumn> allTranslationColumns = new SortedDictionary<int, DataGridViewColumn>();
			bool setSingleFont = Convert.ToBoolean(ini.GetSectionValue("Display", "SingleFont", bool.FalseString));
			int lastcolumn = 1;
			foreach (DataGridViewColumn column in m_dgvTranslation.Columns) {
				if (column.Name.Contains("|")) {
					string[] parts = column.Name.Split('|');
					// Split drops the bar, so it is put back here so the checks below can compare
					// against "txt|", "editstate|" and the other prefixes.
					parts[0] = parts[0] + "|";
					Cul culture = CulFac.FromIETFRef(parts[1]);
					// Source columns are the text columns of visible cultures other than the
					// effective target; they are always read-only.
					if (parts[0] == "txt|" && Session_.DataSource.CulCol.IsVisible(culture) && !CC.STRICT.Equals(culture, Session_.DataSource.EffTgtCul)) {
						// source
						if (setSingleFont) {
							column.DefaultCellStyle.Font = Helpers.BuildIniFont(ini, Session_.DataSource.EffTgtCul);
						} else {
							column.DefaultCellStyle.Font = Helpers.BuildIniFont(ini, culture);
						}
						column.Visible = true;
						column.ReadOnly = true;
						if (column is TETextBoxColumn && culture.UsesRTLScript) {
							((TETextBoxColumn)column).RTLEnabled = Session_.UserSettings.EnableRTLInput;
						}
						sourceColumns.Add(column);
					} else if (parts[0] == "txt|" && CC.STRICT.Equals(culture, Session_.DataSource.EffTgtCul)) {
						// target
						// configure highlighting even if column is not visible
						if (ini.GetSectionValue("Display", "EnableTargetHighlight") == bool.TrueString) {
							// If no HighlightMode is stored, the default is LengthInfo when the
							// data source has length info and Comparative otherwise. The length
							// check is switched on only when the mode is LengthInfo and length
							// info actually exists.
							if (ini.GetSectionValue("Display", "HighlightMode", Session_.DataSource.HasLengthInfo ? HighlightMode.LengthInfo.ToString() : HighlightMode.Comparative.ToString()) == HighlightMode.LengthInfo.ToString() && Session_.DataSource.HasLengthInfo) {
								((TETextBoxColumn)column).LengthCheck = true;
								((TETextBoxColumn)column).LengthInfo = Session_.DataSource.LengthInfo;
							}
						}
						column.DefaultCellStyle.Font = Helpers.BuildIniFont(ini, Session_.DataSource.EffTgtCul);
						// The header font is taken from the header's own style, then the grid's
						// header default, then the inherited style. The bold italic copy marks the
						// target column.
						Font f;
						if (column.HeaderCell.HasStyle && column.HeaderCell.Style.Font != null) {
							f = column.HeaderCell.Style.Font;
						} else if (column.HasDefaultCellStyle) {
							f = m_dgvTranslation.ColumnHeadersDefaultCellStyle.Font;
						} else {
							f = column.InheritedStyle.Font;
						}
						f = new Font(f, FontStyle.Bold | FontStyle.Italic);
						column.HeaderCell.Style.Font = f;
						column.Visible = true;

						// when applicationtype is AbroadAT and there is no matching key in the License File, make it readonly.
						if (Session_.DataSource.ApplicationType == ApplicationType.ABROAD_AT && !Helpers.IsDataSourceLicensed(Session_.DataSource)) {
							column.ReadOnly = true;
						} else {
							// In all other cases, write access follows the task rights of the
							// session.
							column.ReadOnly = !Session_.TaskRights.CanWriteTranslation;
						}
						if (column is TETextBoxColumn && Session_.DataSource.CulCol.Tgt.Eff.UsesRTLScript) {
							((TETextBoxColumn)column).RTLEnabled = Session_.UserSettings.EnableRTLInput;
						}
						// This is the only column passed to ReloadSpellCheck here, so spell
						// checking covers the target text.
						m_translationtargetcolumn = column;
						ReloadSpellCheck((TETextBoxColumn)column, Session_.DataSource.CulCol.Tgt.Eff);
					} else if (parts[0] == "editstate|") {
						// Edit state columns stay visible only for the target culture; custom flag
						// columns are handled the same way below.
						if (!culture.Equals(Session_.DataSource.CulCol.Tgt.Eff)) {
							column.Visible = false;
						}
					} else if (parts[0].Equals("customflags|") && !culture.Equals(Session_.DataSource.CulCol.Tgt.Eff)) {
						column.Visible = false;
					}
					// all translation metacolumns that were set visible
					if (Session_.DataSource.CulCol.IsVisible(culture)) {
						// Order key: index times 100 plus a type code. The source is index 1, the
						// target 100, and additional source culture n is 2+n. For example, the
						// source changedate column gets 1*100+3 = 103, and the target text column
						// gets 10000.
						int index = 0;
						if (CC.STRICT.Equals(culture, Session_.DataSource.CulCol.Src.Eff)) {
							index = 1;
						} else if (CC.STRICT.Equals(culture, Session_.DataSource.CulCol.Tgt.Eff)) {
							index = 100;
						} else {
							for (int addcol = 0; addcol < Session_.DataSource.CulCol.AdditionalSourceCultures.Count; addcol++) {
								if (CC.IETF.Equals(Session_.DataSource.CulCol.AdditionalSourceCultures[addcol].Eff, culture)) {
									index = 2 + addcol;
								}
							}
						}
						// Columns with other prefixes, such as customflags, keep type -1, get no
						// key, and so keep their current DisplayIndex.
						int type = -1;
						if (parts[0] == "txt|") {
							type = 0;
						} else if (parts[0] == "editstate|") {
							type = 1;
						} else if (parts[0] == "changeusr|") {
							type = 2;
						} else if (parts[0] == "changedate|") {
							type = 3;
						}
						if (type != -1) {
							allTranslationColumns.Add(index * 100 + type, column);
						}
					}
				} else if (column.Name == "compressed") {
					// Key 0 puts the compressed number column first, but only when it is shown.
					column.Width = 45;
					column.DefaultCellStyle.Font = Helpers.DefaultCellFont;
					column.Visible = Session_.UserSettings.ShowCompressedNumbers && Session_.DataSource is IDbDataSource;
					if (column.Visible) {
						allTranslationColumns.Add(0, column);
					}
				} else {
					// all columns that are non "txt|"
					column.DefaultCellStyle.Font = Helpers.DefaultCellFont;
					// Columns without a culture get keys 1, 2, 3… in grid order, so they sit after
					// the compressed column and before the source columns.
					allTranslationColumns.Add(lastcolumn++, column);
				}
				// resizing columns has to happen here since all columns are created only now
				string columnwidth = ini.GetSectionValue("ColumnWidths", column.Name);
				// A stored width is applied as FillWeight, and only to visible columns.
				if (column.Visible && columnwidth != null) {
					column.FillWeight = float.Parse(columnwidth);
				}
			}
			m_translationsourcecolumns = sourceColumns.ToArray();
			int displayindex = 0;
			// The SortedDictionary lists keys in ascending order, so display indexes 0, 1, 2…
			// follow the order keys.
			foreach (KeyValuePair<int, DataGridViewColumn> kvp in allTranslationColumns) {
				kvp.Value.DisplayIndex = displayindex++;
			}
		}

		/// <summary>
		/// Rebuilds the grid's spell checker for one column and culture. Any changes to the old
		/// user dictionary are saved first, then the checker is reset. A new one is created only
		/// when spell check is enabled in the INI, the script is not right-to-left, and a
		/// dictionary file is found.
		/// </summary>
		internal void ReloadSpellCheck(TETextBoxColumn column, Cul culture) {
			SpellingDict dict = null;
			bool recheckspell = Convert.ToBoolean(Session_.DataSource.IniObject.GetSectionValue("Languages", "EnableSpellCheck"));
			if (recheckspell) {
				recheckspell = !culture.UsesRTLScript;
			}
			// Saving must come before ResetSpellCheck, or new user dictionary words from the old
			// checker would be lost.
			SaveSpellCheck();
			m_dgvTranslation.ResetSpellCheck();
			if (recheckspell) {
				// set up spell check dictionaries
				string dictpath = Session_.DictionaryPath;
				string dictname = Session_.DataSource.IniObject.GetSectionValue("Languages", Helpers.BuildIniName(culture.Name, "Dictionary"));
				// A dictionary name stored in the INI counts only if the manager has a dictionary
				// with exactly that name. Otherwise the name is cleared and the lookup by culture
				// below is used.
				if (dictname != null) {
					foreach (SpellingDict dictionary in Session_.DictionaryManager.Dictionaries) {
						if (dictionary.DictName == dictname) {
							dict = dictionary;
							break;
						}
					}
					if (dict == null) {
						dictname = null;
					}
				}
				if (dictname == null) {
					// The dictionary found by culture is written back into the INI, so the next
					// reload finds it by name.
					dict = Session_.DictionaryManager.FindMatchingDict(culture);
					if (dict != null) {
						Session_.DataSource.IniObject.SetSectionValue("Languages", Helpers.BuildIniName(culture.Name, "Dictionary"), dict.DictName);
						dictname = dict.DictName;
					}
				}
				if (dict != null && dict.DictName.Length > 0) {
					// check in dictionary path
					string dictfile = Path.Combine(dictpath, dict.DictName);
					string affixfile = Path.Combine(dictpath, dict.AffixName);
					if (!File.Exists(dictfile)) {
						// A missing dictionary file or a failed CreateSpellCheck returns early, so
						// the column gets no new checker.
						return;
					}
					if (!m_dgvTranslation.CreateSpellCheck(delegate(int row) { return m_translationcache.Rows[row]; }, dictfile, affixfile)) {
						return;
					}
					// Load user dictionary
					if (string.IsNullOrEmpty(Session_.UserSettings.SpellCheckUserDictionaryPath)) {
						// With no user dictionary folder configured, the application data folder
						// is used and saved in the settings.
						Session_.UserSettings.SpellCheckUserDictionaryPath = Constants.APP_DATA_DIR;
					}
					dictpath = Session_.UserSettings.SpellCheckUserDictionaryPath;
					// Example: dictionary "en_US.dic" gives the user dictionary file
					// "en_US_spellcheck.txt".
					string userfile = Path.Combine(dictpath, Path.GetFileNameWithoutExtension(dict.DictName) + "_spellcheck.txt");
					m_dgvTranslation.SpellCheck.UserDict = null;
					if (File.Exists(userfile)) {
						string exclusiveError = null;
						// If another process holds the file, an error is shown and UserDict stays
						// null, so this file is neither loaded nor tracked.
						if (!Helpers.CheckExclusive(userfile, out exclusiveError)) {
							TEMessageBox.ShowError("error.OpenUserDict", userfile, exclusiveError);
						} else {
							try {
								m_dgvTranslation.SpellCheck.LoadOwn(userfile);
								m_dgvTranslation.SpellCheck.UserDict = userfile;
							} catch (Exception ex) {
								TEMessageBox.ShowError("error.OpenUserDict", userfile, ex.Message);
							}
						}
					} else {
						// A user dictionary that does not exist yet is still recorded, so
						// SaveSpellCheck can create it once words are added.
						m_dgvTranslation.SpellCheck.UserDict = userfile;
					}
					m_dgvTranslation.SpellCheck.Columns = new List<DataGridViewColumn>(new DataGridViewColumn[] {
						column
					});
				}
				// Runs whenever spell check is enabled, so the column shares whatever checker the
				// grid holds after the reset.
				column.SpellCheck = m_dgvTranslation.SpellCheck;
			}
		}

		/// <summary>
		/// Writes the user dictionary, but only when the grid has a checker that reports changes.
		/// </summary>
		private void SaveSpellCheck() {
			if (Session_.DataSource != null && m_dgvTranslation != null) {
				if (m_dgvTranslation.SpellCheck == null) {
					return;
				}
				if (!m_dgvTranslation.SpellCheck.HasChanged) {
					return;
				}
				string userfile = m_dgvTranslation.SpellCheck.UserDict;
				try {
					// A new file is written directly. An existing file is first checked for
					// exclusive access, so another user's copy is not overwritten.
					if (!File.Exists(userfile)) {
						m_dgvTranslation.SpellCheck.SaveOwn(userfile);
					} else {
						string exclusiveError = null;
						if (!Helpers.CheckExclusive(userfile, out exclusiveError)) {
							TEMessageBox.ShowError("error.SaveUserDict", userfile, exclusiveError);
						} else {
							m_dgvTranslation.SpellCheck.SaveOwn(userfile);
						}
					}
				} catch (Exception ex) {
					// Save failures are shown to the user and not passed on to the caller.
					TEMessageBox.ShowError("error.SaveUserDict", userfile, ex.Message);
				}
			}
		}

		/// <summary>
		/// Sets the height of one row, if auto row height is on and the index is within the grid.
		/// The height comes from the tallest visible text or comment column, capped at
		/// RowHeightLines lines.
		/// </summary>
		private void UpdateRowHeight(int rowindex) {
			if (rowindex >= m_dgvTranslation.RowCount || rowindex < 0) {
				return;
			}
			if (!Session_.UserSettings.AutoRowHeight) {
				return;
			}
			int maxlines = Session_.UserSettings.RowHeightLines;
			List<TETextBoxColumn> TeTextBoxColumns = new List<TETextBoxColumn>();
			// The column list comes from the schema of the first cached row, which exists whenever
			// the index check passed.
			foreach (DataColumn column in m_translationcache.Rows[0].Table.Columns) {
				if (column.DataType == typeof(System.String)) {
					if (column.ColumnName.StartsWith("txt|") || column.ColumnName.StartsWith("Comment")) {
						TETextBoxColumn col = (TETextBoxColumn)m_dgvTranslation.Columns[column.ColumnName];
						if (col.Visible) {
							TeTextBoxColumns.Add(col);
						}
					}
				}
			}
			DataRow datarow = m_translationcache.Rows[rowindex];
			int rowheight = 0;
			using (Control c = new Control())
			using (Graphics g = c.CreateGraphics()) {
				foreach (TETextBoxColumn column in TeTextBoxColumns) {
					Font font;
					if (column.HasDefaultCellStyle) {
						font = column.DefaultCellStyle.Font;
					} else {
						font = column.InheritedStyle.Font;
					}
					string value = ((string)datarow[column.Name]);
					// Example: with RowHeightLines 3, a five-line value is cut to its first three
					// lines before it is measured.
					string[] lines = value.Split('\n');
					if (lines.Length > maxlines) {
						value = String.Join("\n", lines, 0, maxlines);
					}
					rowheight = Math.Max(rowheight, GDI.GetMultilineTextSize(g, font, value, (int)TextFormatFlags.Right).Height);
				}
				// Eight pixels of padding are added to the tallest measured text, and the result
				// is stored in the cache before the grid is told to refresh that row.
				m_translationcache.SetRowHeight(datarow, rowheight + 8);
				m_dgvTranslation.UpdateRowHeightInfo(rowindex, false);
			}
		}
		/// <summary>
		/// Works out the heights of all rows in the same way as UpdateRowHeight, but on a
		/// BackgroundWorker. It returns at once if there is no cache, no rows, or auto row height
		/// is off.
		/// </summary>
		private void UpdateRowHeights() {
			if (m_translationcache == null) {
				return;
			}
			if (!Session_.UserSettings.AutoRowHeight) {
				return;
			}
			int rowheight = 0;
			int maxlines = Session_.UserSettings.RowHeightLines;

			if (m_translationcache.Rows.Count == 0) {
				return;
			}
			System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
			bw.DoWork += delegate(object _sender, DoWorkEventArgs _e) {
				List<TETextBoxColumn> TeTextBoxColumns = new List<TETextBoxColumn>();
				foreach (DataColumn column in m_translationcache.Rows[0].Table.Columns) {
					if (column.DataType == typeof(System.String)) {
						if (column.ColumnName.StartsWith("txt|") || column.ColumnName.StartsWith("Comment")) {
							TETextBoxColumn col = (TETextBoxColumn)m_dgvTranslation.Columns[column.ColumnName];
							if (col.Visible) {
								TeTextBoxColumns.Add(col);
							}
						}
					}
				}
				using (Control c = new Control())
				using (Graphics g = c.CreateGraphics()) {
					// Heights are measured for the data source's translation rows and stored in
					// the cache by DataRow.
					foreach (DataRow datarow in Session_.DataSource.GetTranslations().Rows) {
						rowheight = 0;
						foreach (TETextBoxColumn column in TeTextBoxColumns) {
							Font font;
							if (column.HasDefaultCellStyle) {
								font = column.DefaultCellStyle.Font;
							} else {
								font = column.InheritedStyle.Font;
							}
							string value = ((string)datarow[column.Name]);
							string[] lines = value.Split('\n');
							if (lines.Length > maxlines) {
								value = String.Join("\n", lines, 0, maxlines);
							}
							rowheight = Math.Max(rowheight, GDI.GetMultilineTextSize(g, font, value, (int)TextFormatFlags.Right).Height);
						}
						m_translationcache.SetRowHeight(datarow, rowheight + 8);
					}
				}
				return;
			};
			bw.RunWorkerCompleted += delegate(object _sender, RunWorkerCompletedEventArgs _e) {
				// Only a successful run tells the grid to reload all height info from row 0 and
				// repaint; if the worker failed, the old heights stay.
				if (_e.Error == null) {
					Trace.WriteLine("Rowheightinfo complete");
					m_dgvTranslation.UpdateRowHeightInfo(0, true);
					m_dgvTranslation.Refresh();
				}
			};
			bw.RunWorkerAsync();
		}
		private void CreateMenu() {
			// The bulk group routes clicks to HandleClickBulkFilter and HandleClickBulkOP, and
			// registers the filter and block operation plugins from the two dictionaries.
			this.masterMenuPlugin = new TranslationWindowBulkDelegateGroup(HandleClickBulkFilter, HandleClickBulkOP);
			masterMenuPlugin.RegisterFilterPlugins(filterDict);
			masterMenuPlugin.RegisterBlockOpPlugins(blockDict);
			// Each non-null plugin gets a link back to this window, so it can work on its grid.
			foreach (IBulkOpDelegate filter in blockDict.Values) {
				if (filter != null) {
					(filter as BulkOpGeneric).WinTrans = this;
				}
			}
			foreach (IBulkFilterDelegate filter in filterDict.Values) {
				if (filter != null) {
					filter.WinTrans = this;
				}
			}

			tsWinCCFlex = new WinCCFlexToolbar();
			// The toolbar's texts are localized under the "WindowTranslation" section before the
			// toolbar is laid out.
			Telvinia.Globalization.LanguageTexts.DefaultTexts.LocalizeControls(tsWinCCFlex, "WindowTranslation");
			mnuEditTexts = new ToolStripMenuItem();
			mnuEditChangeFonts = new ToolStripMenuItem();
			//
			// tsWinCCFlex
			//
			tsWinCCFlex.Dock = DockStyle.None;
			tsWinCCFlex.Location = new System.Drawing.Point(833, 0);
			tsWinCCFlex.Name = "tsWinCCFlex";
			tsWinCCFlex.Size = new System.Drawing.Size(122, 31);
			tsWinCCFlex.TabIndex = 2;
			//
			// mnuEditChangeFonts
			//
			mnuEditChangeFonts.Name = "mnuEditChangeFonts";
			mnuEditChangeFonts.Text = Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("frmMain.mnuEditChangeFonts");
			mnuEditChangeFonts.Click += HandleClickEditChangeFonts;
		}

		/// <summary>
		/// Turns the selected cells into a SpreadsheetML workbook string, or an empty string if
		/// nothing is selected. Rows run from the smallest to the largest visible selected row.
		/// Columns are the distinct selected column indexes in ascending order. Gaps in a scattered
		/// selection become empty cells.
		/// </summary>
		private string GetXMLSpreadsheet(DataGridViewSelectedCellCollection cells) {
			if (cells.Count == 0) {
				return "";
			}
			SortedDictionary<int, DataGridViewCell[]> b = new SortedDictionary<int, DataGridViewCell[]>();
			// Every visible cell widens the row range, even if its value is not a string and it
			// gets no column below.
			int minrow = int.MaxValue;
			int maxrow = int.MinValue;
			DataGridView c = cells[0].DataGridView;
			foreach (DataGridViewCell currentCell in cells) {
				if (currentCell.Visible) {
					// detect first row
					minrow = Math.Min(minrow, currentCell.RowIndex);
					maxrow = Math.Max(maxrow, currentCell.RowIndex);
				}
			}
			// build map col(row)=>cell
			foreach (DataGridViewCell currentCell in cells) {
				// build cell sets like DataGridView show: cells may be scattered.
				if (currentCell.Visible && currentCell.FormattedValue is string) {
					DataGridViewCell[] e;
					// Example: cells at (column 3, row 5) and (column 1, row 7) give minrow 5 and
					// maxrow 7. That makes two arrays of length 3, under keys 1 and 3, with row 7
					// at offset 2.
					if (!b.ContainsKey(currentCell.ColumnIndex)) {
						e = new DataGridViewCell[maxrow - minrow + 1];
						b.Add(currentCell.ColumnIndex, e);
					} else {
						e = b[currentCell.ColumnIndex];
					}
					e[currentCell.RowIndex - minrow] = currentCell;
				}
			}
			StringBuilder builder = new StringBuilder();
			builder.Append("<?xml version=\"1.0\"?>\n");
			builder.Append("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\"");
			builder.Append(" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"");
			builder.Append(" xmlns:html=\"http://www.w3.org/TR/REC-html40\">\n");
			builder.Append("<Styles>\n");
			builder.Append("   <Style ss:ID=\"s21\">\n");
			builder.Append("      <Alignment ss:Vertical=\"Bottom\" ss:WrapText=\"1\"/>\n");
			builder.Append("   </Style>\n");
			builder.Append("</Styles>\n");
			builder.Append("<Worksheet ss:Name=\"Tabelle1\">\n");
			// The declared column and row counts match the map size and the row span, so the
			// reader expects exactly these cells.
			builder.Append(String.Format("<Table ss:ExpandedColumnCount=\"{0}\" ss:ExpandedRowCount=\"{1}\"", b.Keys.Count, maxrow - minrow + 1));
			builder.Append(" ss:DefaultColumnWidth=\"60\">\n");
			int row;
			DataGridViewCell setcell;
			TEContentType type;
			string escaped;
			XmlDocument xmltemp = new XmlDocument();
			XmlText txtnode;
			for (row = 0; row < maxrow - minrow + 1; row++) {
				// rows
				builder.Append("<Row ss:AutoFitHeight=\"0\" ss:Height=\"100\">\n");
				foreach (KeyValuePair<int, DataGridViewCell[]> dpair in b) {
					// columns
					setcell = dpair.Value[row];
					if (setcell != null) {
						// The content type is read from the "contenttype" cell of the same grid
						// row, and decides whether text cells get XML substitution.
						type = TEContentType.ParseContentType(m_dgvTranslation["contenttype", setcell.RowIndex].Value);
						// valid cell: formatted output
						escaped = setcell.FormattedValue.ToString();
						if ((c.Columns[dpair.Key] is TETextBoxColumn) && type.IsXMLContent) {
							escaped = StringOps.SubstituteXMLText(escaped, false, false, type);
						}
						// Creating a text node and using its OuterXml escapes characters such as <
						// and & for the Data element.
						txtnode = xmltemp.CreateTextNode(escaped);
						builder.Append("  <Cell><Data ss:Type=\"String\">" + txtnode.OuterXml + "</Data></Cell>\n");
					} else {
						// free cell
						builder.Append("  <Cell><Data ss:Type=\"String\"></Data></Cell>\n");
					}
				}
				builder.Append("</Row>\n");
			}
			builder.Append("</Table>\n");
			builder.Append("</Worksheet>\n");
			builder.Append("</Workbook>\n");
			return builder.ToString();
		}
		/// <summary>
		/// Reacts only to events from frmSearch while a data source is loaded. It focuses the grid,
		/// requires a current cell, and runs the requested action through a GridTraverser built for
		/// this grid, with a wait cursor shown meanwhile.
		/// </summary>
		internal void HandleDlgsearchSearchStateChanged(object sender, SearchEventArgs args) {
			if (!(sender is frmSearch) || Session_.DataSource == null) {
				return;
			}
			frmSearch searchdlg = (frmSearch)sender;
			if (!m_dgvTranslation.Focused) {
				Activate();
				m_dgvTranslation.Focus();
			}
			if (m_dgvTranslation.CurrentCell == null || m_dgvTranslation.RowCount == 0) {
				return;
			}
			Helpers.GetCultureFromTranslationColumn(m_dgvTranslation.CurrentCell.OwningColumn);
			GridTraverser trav = new GridTraverser(m_dgvTranslation, args);
			TopLevelControl.Cursor = Cursors.WaitCursor;
			switch (args.Action) {
				case SearchAction.Find:
					args.Engine.FindNextAndSelect(trav, args);
					break;
				case SearchAction.Replace:
					args.Engine.ReplaceAndSelectNext(trav, args);
					// Replacing changes translations, so the window reports TranslationEA after
					// each replace action.
					Notify(WindowInfo.TranslationEA, null, null);
					break;
				case SearchAction.ReplaceAll:
					// Replace all waits for every holder of the window lock to finish before
					// changing cached rows.
					this.Lock.WaitForAll();
					args.Engine.ReplaceAllAndSelectLast(trav, m_translationcache, args);
					Notify(WindowInfo.TranslationEA, null, null);
					break;
				// Any other action is treated as the dialog closing, and its search and replace
				// histories are stored in the user settings.
				default:
					// close
					Session_.UserSettings.SearchHistory = searchdlg.SearchHistory;
					Session_.UserSettings.ReplaceHistory = searchdlg.ReplaceHistory;
					break;
			}
			trav.DetachEvents(); // a traverser left on the grid would follow later cell changes (filters)
			TopLevelControl.Cursor = Cursors.Default;
		}
		/// <summary>
		/// Searches the current column only, going down from the current row to the end without
		/// wrapping. It returns true on a hit, after moving the current cell there and, if the
		/// column is editable and editing starts, selecting the match. With matchword set, the
		/// whole cell text must equal the search.
		/// </summary>
		private bool FindNext(DataGridView grid, DataRowCache<int> cache, string search, bool insensitive, bool matchword) {
			int rows = cache.Length;
			string column = grid.CurrentCell.OwningColumn.Name;
			string t;
			int start = grid.CurrentRow.Index;
			Cul culture = Helpers.GetCultureFromTranslationColumn(grid.CurrentCell.OwningColumn);
			if (insensitive) {
				// Lowercasing uses the column's culture, and each text it is compared with is
				// lowercased the same way.
				search = search.ToLower(culture);
			}
			if (grid.CurrentCell is TETextBoxCell) {
				TETextBoxEditingControl tb = null;
				// Also search current edited cell
				if (grid.CurrentCell.IsInEditMode) {
					// In edit mode the live editor text is searched first, from the end of the
					// current selection, so repeated calls move on to later matches in the same
					// cell.
					tb = (TETextBoxEditingControl)grid.EditingControl;
					if (matchword) {
						t = tb.Document.GetText();
						if (insensitive) {
							t = t.ToLower(culture);
						}
						if (t == search) {
							tb.Select(PositionFactory.Create(0, 0), PositionFactory.Create(tb.Document.LineCount - 1, tb.Document.GetLineLength(tb.Document.LineCount - 1)));
							return true;
						}
					} else {
						IPosition previous, current;
						if (tb.Document.FindText(search, insensitive, culture, tb.Document.SelectionEndOffset, out previous, out current)) {
							tb.Select(previous, current);
							return true;
						}
					}
					// With no further hit in the edited cell, editing ends and the scan starts at
					// the next row. Otherwise the current row is scanned from its start.
					grid.EndEdit();
					start++;
				}
				for (int rowIndex = start; rowIndex < rows; rowIndex++) {
					TEContentType ct = TEContentType.ParseContentType(cache.Rows[rowIndex]["contenttype"]);
					TextParserBase parser = TextParserFactory.GetParser(ct);
					// Each cached value is parsed with the parser for its row's content type, so
					// the search runs on the parsed document.
					IDocument doc = parser.ParseData(cache.Rows[rowIndex][column].ToString());
					if (matchword) {
						t = doc.GetText();
						if (insensitive) {
							t = t.ToLower(culture);
						}
						if (t == search) {
							grid.CurrentCell = grid[column, rowIndex];
							// On read-only columns the current cell still moves to the hit, but
							// nothing is selected.
							if (!grid.CurrentCell.OwningColumn.ReadOnly && grid.BeginEdit(false)) {
								tb = (TETextBoxEditingControl)grid.EditingControl;
								tb.Select(PositionFactory.Create(0, 0), PositionFactory.Create(tb.Document.LineCount - 1, tb.Document.GetLineLength(tb.Document.LineCount - 1)));
							}
							return true;
						}
					} else {
						IPosition previous, current;
						if (doc.FindText(search, insensitive, culture, 0, out previous, out current)) {
							grid.CurrentCell = grid[column, rowIndex];
							if (!grid.CurrentCell.OwningColumn.ReadOnly && grid.BeginEdit(false)) {
								tb = (TETextBoxEditingControl)grid.EditingControl;
								tb.Select(previous, current);
							}
							return true;
						}
					}
				}
			} else if (grid.CurrentCell is DataGridViewTextBoxCell) {
				if (grid.CurrentCell.IsInEditMode) {
					TextBox tb = (TextBox)grid.EditingControl;
					// Plain text cells are matched with string comparisons, and the match index
					// from the lowercased text is used for the selection.
					t = tb.Text;
					if (insensitive) {
						t = t.ToLower(culture);
					}
					if (matchword) {
						if (t == search) {
							tb.SelectAll();
							return true;
						}
					} else {
						if (t.Contains(search)) {
							tb.Select(t.IndexOf(search), search.Length);
							return true;
						}
					}
					grid.EndEdit();
					start++;
				}
				for (int rowIndex = start; rowIndex < rows; rowIndex++) {
					t = cache.Rows[rowIndex][column].ToString();
					if (insensitive) {
						t = t.ToLower(culture);
					}
					if (matchword) {
						if (t == search) {
							grid.CurrentCell = grid[column, rowIndex];
							if (!grid.CurrentCell.OwningColumn.ReadOnly) {
								// BeginEdit(true) selects the whole text, which is the match in
								// whole-cell mode.
								grid.BeginEdit(true);
							}
							return true;
						}
					} else {
						if (t.Contains(search)) {
							grid.CurrentCell = grid[column, rowIndex];
							if (!grid.CurrentCell.OwningColumn.ReadOnly && grid.BeginEdit(false)) {
								TextBox tb = (TextBox)grid.EditingControl;
								tb.Select(t.IndexOf(search), search.Length);
							}
							return true;
						}
					}
				}
			}
			// Reached when no row from the start position to the last row matches.
			return false;
		}
		#region EVENT HANDLERS

		private void SetWinCCFlexToolstripButtonsEnabled(bool enabled) {
			// Applies the same enabled state to every item on the toolbar.
			foreach (ToolStripItem item in tsWinCCFlex.Items) {
				item.Enabled = enabled;
			}
		}
		private void HandleExpandedCellNextRecordWanted(Object sender, EventArgs e) {
			Point currentCell;
			Point nextCell;
			currentCell = m_dgvTranslation.CurrentCellAddress;
			// Moves to the same column one row down. The row is clamped to the range 0 to
			// RowCount-1, so on the last row of 10 the target row 10 becomes 9 and the cell stays
			// put.
			nextCell = new Point(currentCell.X, m_dgvTranslation.CurrentCellAddress.Y + 1);
			if (nextCell.Y < 0) {
				nextCell.Y = 0;
			}
			if (nextCell.Y >= m_dgvTranslation.RowCount) {
				nextCell.Y = m_dgvTranslation.RowCount - 1;
			}
			m_dgvTranslation.CurrentCell = m_dgvTranslation[nextCell.X, nextCell.Y];
		}
		#endregion
	}
}
