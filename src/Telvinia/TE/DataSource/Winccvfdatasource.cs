/*
 * Reads and writes a bracket-sectioned CSV translation file as a DataTable holding one text column
 * per language. Open detects the separator, then GetCultures maps each [Languages] entry to the
 * start of a six-column block. GetTranslations and GetTextCount scan rows between a [Picture:
 * header (plus the line after it) and [EndPicture], skipping tooltip rows whose language cells are
 * blank. SaveTranslations repeats that scan so its row counter matches the table's row index, and
 * rewrites the work file from the original file. ChangeFonts writes the work file back into the
 * main file and reopens both streams.
 */
using Telvinia.Data;
using Telvinia.Globalization;
using Telvinia.IO.Stream;
using Telvinia.TE.Components;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Telvinia.TE.DataSource
{
	public class WinCCVFDataSource : FileDataSource
	{
		private const string HEADER = "[Header]";
		private const string LANGUAGES = "[Languages]";
		private const string PICTURES = "[Pictures]";
		private const string PICTURE = "[Picture:";
		private const string TAGOPEN = "[";
		private const string DATASTART = "[Picture:";
		private const string DATAEND = "[EndPicture]";
		/// <summary>
		/// Maps each language from [Languages] to the first column of its six-column block. Open
		/// fills it, and it then serves as the language list and the column index for reading,
		/// saving and font changes.
		/// </summary>
		private Dictionary<CultureEntry, int> m_column_order;
		/// <summary>
		/// Detected in Open; every split and rebuild of a CSV line uses it.
		/// </summary>
		private char m_separator;

		public WinCCVFDataSource(string filename)
		{
			Filename = filename;
		}

		public override bool SupportsWinCCTags
		{
			get { return false; }
		}

		public override ApplicationType ApplicationType
		{
			get { return ApplicationType.WinCCVF; }
		}

		public override FileType FileType
		{
			get { return FileType.CSV; }
		}

		public override bool CanChangeFonts
		{
			get { return true; }
		}

		/// <summary>
		/// With three languages, GetCultures places their blocks at columns 2, 8 and 14.
		/// </summary>
		public override int MaxCultures
		{
			get { return 3; }
		}

		public override bool CanAddNewRecords
		{
			get { return false; }
		}

		public override bool SupportsContextInformation
		{
			get { return false; }
		}

		/// <summary>
		/// Seeks to the start and skips forward to the [Languages] line. Each following line, up to
		/// the next line starting with [, is one language: elements[0] is its name and elements[1]
		/// its LCID. Language n, counting from 0, gets column 2 + 6n. Reaching end of file at any
		/// point raises DataSourceException.
		/// </summary>
		private Dictionary<CultureEntry, int> GetCultures()
		{
			string line = "";
			string[] elements;
			Cul culture;
			Dictionary<CultureEntry, int> columnOrder = new Dictionary<CultureEntry, int>();

			m_workfilestream.Seek(0, SeekOrigin.Begin);
			while (!line.StartsWith(LANGUAGES))
			{
				try
				{
					line = m_workfilestream.ReadCSVLine();
				}
				catch (IOException ioe)
				{
					throw new DataSourceException(ioe.Message, ioe);
				}

				if (line == null)
					throw new DataSourceException("Languages could not be found.");
			}

			try
			{
				line = m_workfilestream.ReadCSVLine();
			}
			catch (IOException ioe)
			{
				throw new DataSourceException(ioe.Message, ioe);
			}

			if (line == null)
				throw new DataSourceException("Languages could not be found.");

			do
			{
				elements = Helpers.SplitCSVLine(line, m_separator);
				if (elements.Length != 0)
				{
					// ResolveLanguage may read to the end and seek to the start, so the position
					// is saved and restored before the next language line is read.
					long columnpos = m_workfilestream.Position; //store position
					Cul cul = ResolveLanguage(elements[1], 2 + columnOrder.Count * 6, elements[0]);
					m_workfilestream.Position = columnpos; //set back to original position

					// An LCID that does not parse as an integer falls back to the invariant
					// culture instead of failing.
					if (cul == null)
						culture = Cul.InvariantCulture;
					else
						culture = cul.CreateSafeCulture;

					CultureEntry entry = CulCol.AddInternalCulture(culture, elements[0]);
					try
					{
						// Dictionary.Add throws when the same entry is added twice, which aborts
						// opening with the localized error below.
						columnOrder.Add(entry, 2 + columnOrder.Count * 6);
					}
					catch (ArgumentException)
					{ //Same Culture twice
						throw new DataSourceException(string.Format(LanguageTexts.DefaultTexts.GetText("error.SameCultures")));
					}
				}

				try
				{
					line = m_workfilestream.ReadCSVLine();
				}
				catch (IOException ioe)
				{
					throw new DataSourceException(ioe.Message, ioe);
				}

				if (line == null)
					throw new DataSourceException("Languages could not be found.");
			} while (!line.StartsWith(TAGOPEN));

			return columnOrder;
		}

		/// <summary>
		/// Turns the LCID text into a culture. For a zh- culture, the name Chinese (PRC) selects
		/// zh-CN directly. Otherwise each remaining line's cell at this language's column, when
		/// column &lt; length - 1, is fed to AsianProfile. BIG5 text then selects zh-TW and GBK
		/// text selects zh-CN; if neither is detected, the LCID's culture is kept.
		/// </summary>
		private Cul ResolveLanguage(string lcid, int column, string culture)
		{
			Cul result = null;
			int lcidnum;

			if (int.TryParse(lcid, out lcidnum))
			{
				result = CulFac.FromLCID(lcidnum);

				if (result.Name.StartsWith("zh-"))
				{
					if (culture == "Chinese (PRC)")
                    {
						result = CulFac.FromIETF("zh-CN");
                    }
                    else
                    {
						    var ap = new AsianProfile();
						    string[] elements;
						    while ((elements = ReadLineAsColumns(m_workfilestream)) != null)
						    {
							    if (column < elements.Length - 1)
								    ap.Add(elements[column]);
						    }

						    if (ap.IsBIG5)
							    result = CulFac.FromIETF("zh-TW");
						    else if (ap.IsGBK)
							    result = CulFac.FromIETF("zh-CN");

						    // The scan consumed the rest of the file; GetCultures restores its
						    // saved position afterwards.
						    m_workfilestream.Seek(0, SeekOrigin.Begin);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the next non-empty line split into cells and passed through StripCharacters, or
		/// null at end of file. Empty lines are skipped by calling itself again. A | inside a cell
		/// becomes a line break, so a|b becomes a, CRLF, b.
		/// </summary>
		private string[] ReadLineAsColumns(FileReaderWriter stream)
		{
			string[] result = null;
			string line;

			try
			{
				line = stream.ReadCSVLine();
			}
			catch (IOException ioe)
			{
				throw new DataSourceException(ioe.Message, ioe);
			}

			if (line == null)
				return null;

			if (line.Length == 0)
				return ReadLineAsColumns(stream);

			result = Helpers.SplitCSVLine(line, m_separator);
			Helpers.StripCharacters(result, false);
			for (int i = 0; i < result.Length; i++)
			{
				//check for older csv versions which uses | instead of linebreaks
				if (result[i].IndexOf('|') != -1)
				{
					result[i] = result[i].Replace("|", "\r\n");
				}

				// Collapsing CRLF to LF first stops existing CRLF pairs from doubling when every
				// LF is then widened to CRLF.
				result[i] = result[i].Replace("\r\n", "\n").Replace("\n", "\r\n");
			}

			return result;
		}

		/// <summary>
		/// The separator must be set before GetCultures splits the language lines. An IOException
		/// closes the source before it is rethrown.
		/// </summary>
		public override bool Open()
		{
			base.Open();

			try
			{
				m_separator = m_workfilestream.GetSeparator();
				m_column_order = GetCultures();
			}
			catch (IOException ioe)
			{
				Close();
				throw new DataSourceException(ioe.Message, ioe);
			}

			return true;
		}

		/// <summary>
		/// Rebuilds the work file line by line from m_filestream. Lines outside pictures, empty
		/// lines, each picture header with its following line, and rows not flagged
		/// RowChanged_Internal are copied verbatim. Flagged rows get their language cells replaced.
		/// lineno advances only on rows that GetTranslations also loaded, which keeps it aligned
		/// with tbl.Rows.
		/// </summary>
		protected override void SaveTranslations(object data, List<Cul> cultures)
		{
			if (!(data is DataTable))
				throw new DataSourceException("WinCCVFDataSource: SaveTranslationsTo: Wrong data format.");

			DataTable tbl = (DataTable)data;
			string line;
			int i = 0;
			DataRow tblRow;
			int lineno = 0;
			bool ispicture = false;

			// With no cultures to save, the work file is left untouched.
			if (cultures.Count == 0)
				return;

			string[] elements;

			//set the column positions of the cultures we will save
			List<CInfo> saveCultures = new List<CInfo>();
			// A language being saved gets its block column, and any other language gets -1 so it
			// is skipped when cells are written.
			foreach (CultureEntry culture in CulCol.getAllCuls())
			{
				if (cultures.Contains(culture.Int) || cultures.Contains(culture.Eff))
				{
					saveCultures.Add(new CInfo(culture, m_column_order[culture]));
				}
				else
				{
					saveCultures.Add(new CInfo(culture, -1));
				}
			}

			m_filestream.Seek(0, SeekOrigin.Begin);
			m_workfilestream.Seek(0, SeekOrigin.Begin);
			// The work file is emptied and written again entirely from m_filestream, which this
			// method only reads.
			m_workfilestream.SetLength(0);

			try
			{
				while ((line = m_filestream.ReadCSVLine()) != null)
				{
					ReportProgress(Convert.ToInt32(m_filestream.Position * 100L / m_filestream.Length));

					// A [Picture: line opens a block and [EndPicture] closes it, and ispicture
					// records which side the scan is on. The line directly after the header is
					// copied unchanged and never counted as a row.
					if (line.StartsWith(PICTURE) || (ispicture && line.StartsWith(DATAEND)))
					{
						ispicture = !ispicture;
						m_workfilestream.WriteLine(line);
						if (line.StartsWith(PICTURE))
						{
							line = m_filestream.ReadCSVLine();
							if (line != null)
								m_workfilestream.WriteLine(line);
						}
					}
					else if (!ispicture || line.Length == 0)
					{
						m_workfilestream.WriteLine(line);
						continue;
					}
					else
					{
						elements = Helpers.SplitCSVLine(line, m_separator);
						Helpers.StripCharacters(elements, false);

						// A tooltip row whose language cells are all blank (spaces ignored) was
						// never loaded as a table row, so it is copied without consuming one.
						if (elements[1] == "T") //no tooltiptext
						{
							bool found = false;
							for (int j = 0; j < m_column_order.Keys.Count; j++)
							{
								if (j + 2 < elements.Length && elements[j + 2].Replace(" ", "") != "")
								{
									found = true;
									break;
								}
							}

							if (!found)
							{
								m_workfilestream.WriteLine(line);
								continue;
							}
						}

						tblRow = tbl.Rows[lineno++]; //inc for next line
						if (!(bool)tblRow["RowChanged_Internal"])
						{
							m_workfilestream.WriteLine(line);
						}
						else
						{
							// Tooltip rows use consecutive columns starting at 2; other rows use
							// the block start from m_column_order. For example, the second
							// language writes column 3 in a tooltip row and column 8 otherwise. A
							// tooltip row too short for the next index stops further languages
							// from being written.
							int j = 2;
							foreach (CInfo curinfo in saveCultures)
							{
								if (elements[1] == "T")
								{
									i = j;
									if (i >= elements.Length)
										break;
								}
								else
								{
									i = m_column_order[curinfo.culture];
								}

								if (curinfo.pos != -1)
								{
									//Read the value
									string str = tblRow[curinfo.culture.GetEffColName()].ToString();
									// Table text is Unicode and is converted back to the
									// language's ANSI code page. Line breaks are stored as |,
									// which ReadLineAsColumns turns back into line breaks.
									elements[i] = StringConvert.FromUnicode(str, curinfo.culture.EffANSICodePage);

									//check for multiple lines and replace
									elements[i] = elements[i].Replace("\r\n", "|");
								}

								j++;
							}
							m_workfilestream.WriteLine(
								Helpers.BuildCSVLine(elements, m_separator, false, false)); //write values
						}
					}
				}
			}
			catch (IOException ioe)
			{
				throw new DataSourceException(ioe.Message, ioe);
			}

			m_workfilestream.Flush();
		}

		/// <summary>
		/// Counts the rows GetTranslations would load, using the same picture scan and the same
		/// skip of blank tooltip rows, without building a table.
		/// </summary>
		public override int GetTextCount()
		{
			m_workfilestream.Seek(0, SeekOrigin.Begin);

			//skip to pictures
			//Skip the Header and Language Section
			string[] columns = ReadLineAsColumns(m_workfilestream);
			while (!columns[0].StartsWith(PICTURE))
			{
				columns = ReadLineAsColumns(m_workfilestream);
			}

			bool ispicture = false;
			int count = 0;

			while (columns != null)
			{
				if (columns[0].StartsWith(DATAEND))
					ispicture = false;

				// The first read consumes the line after the header; the second lands on the
				// picture's first row.
				if (columns[0].StartsWith(PICTURE) && !ispicture)
				{
					columns = ReadLineAsColumns(m_workfilestream);
					columns = ReadLineAsColumns(m_workfilestream);
					ispicture = true;
					continue;
				}
				else if (!ispicture)
				{
					columns = ReadLineAsColumns(m_workfilestream);
					continue;
				}
				else
				{
					//no tooltiptext
					if (columns[1] == "T")
					{
						bool found = false;
						for (int j = 0; j < m_column_order.Keys.Count; j++)
						{
							if (j + 2 < columns.Length && columns[j + 2].Replace(" ", "") != "")
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							columns = ReadLineAsColumns(m_workfilestream);
							continue;
						}
					}
					count++;

					columns = ReadLineAsColumns(m_workfilestream);
					// Progress is the stream position as a percentage of its length; the 100L
					// keeps the product in 64 bits.
					ReportProgress(Convert.ToInt32(m_workfilestream.Position * 100L / m_workfilestream.Length));
				}
			}

			return count;
		}

		/// <summary>
		/// Once the cached table exists, it is returned as is. Otherwise this builds a read-only
		/// linelabel column plus one column per language in m_column_order, then adds one row per
		/// text line of every picture.
		/// </summary>
		public override DataTable GetTranslations()
		{
			//provide a cached version
			if (m_tblCache != null)
				return m_tblCache;

			m_tblCache = Helpers.CreateTranslationDataTable();
			m_tblCache.TableName = "WinCCVFDataSource";

			DataColumn col = new DataColumn("linelabel", typeof(string));
			col.ReadOnly = true;
			col.AllowDBNull = false;
			m_tblCache.Columns.Add(col);

			foreach (CultureEntry culture in m_column_order.Keys)
			{
				col = new DataColumn(culture.Eff.ColNameText, typeof(string));
				col.AllowDBNull = false;
				col.DefaultValue = "";
				m_tblCache.Columns.Add(col);
			}

			//Skip the Header and Language Section
			m_workfilestream.Seek(0, SeekOrigin.Begin);
			string[] columns = ReadLineAsColumns(m_workfilestream);
			while (!columns[0].StartsWith(PICTURE))
			{
				columns = ReadLineAsColumns(m_workfilestream);
			}

			DataRow row;
			int i = 0;
			bool ispicture = false;

			while (columns != null)
			{
				if (columns[0].StartsWith(DATAEND))
					ispicture = false;

				if (columns[0].StartsWith(PICTURE) && !ispicture)
				{
					columns = ReadLineAsColumns(m_workfilestream);
					columns = ReadLineAsColumns(m_workfilestream);
					ispicture = true;
					continue;
				}
				else if (!ispicture)
				{
					columns = ReadLineAsColumns(m_workfilestream);
					continue;
				}
				else
				{
					//no tooltiptext
					if (columns[1] == "T")
					{
						bool found = false;
						for (int k = 0; k < m_column_order.Keys.Count; k++)
						{
							if (k + 2 < columns.Length && columns[k + 2].Replace(" ", "") != "")
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							columns = ReadLineAsColumns(m_workfilestream);
							continue;
						}
					}

					row = Helpers.NewRow(m_tblCache);
					row["linelabel"] = columns[0];
					if (columns[1] == "T")
						row["texttype"] = "Tooltip";
					else
						row["texttype"] = "Text";

					if (m_recovered)
						row["RowChanged_Internal"] = true;

					// Uses the same column rule as SaveTranslations: consecutive cells for tooltip
					// rows and block starts for all other rows.
					int j = 2;
					foreach (CultureEntry culture in m_column_order.Keys)
					{
						if (columns[1] == "T")
						{
							i = j;
							if (i >= columns.Length)
								break;
						}
						else
						{
							i = m_column_order[culture];
						}

						// File cells are in the language's ANSI code page and are converted to
						// Unicode for the table.
						row[culture.GetEffColName()] = StringConvert.ToUnicode(columns[i], culture.EffANSICodePage);
						j++;
					}
					m_tblCache.Rows.Add(row);

					columns = ReadLineAsColumns(m_workfilestream);
					ReportProgress(Convert.ToInt32(m_workfilestream.Position * 100L / m_workfilestream.Length));
				}
			}

			// AcceptChanges marks the loaded rows as unchanged. Attaching the handler only after
			// loading stops filling the table from setting RowChanged_Internal or HasChanged.
			m_tblCache.AcceptChanges();
			m_tblCache.ColumnChanged += new DataColumnChangeEventHandler(HandleColumnChanged);

			return m_tblCache;
		}

		/// <summary>
		/// Flags the edited row with RowChanged_Internal, which SaveTranslations checks to decide
		/// which lines to rewrite, then marks the source as changed. Edits to either internal flag
		/// column return early, which also stops the assignment below from re-entering this
		/// handler. Deleting a row throws.
		/// </summary>
		private void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			if (e.Row.RowState == DataRowState.Deleted)
				throw new NotSupportedException("row deletion is not supported.");

			//Skip if one of the internal columns changed
			switch (e.Column.ColumnName)
			{
				case "RowChanged_Internal":
				case "RowNew_Internal":
					return;
				default:
					e.Row["RowChanged_Internal"] = true;
					break;
			}

			HasChanged = true;
			OnDataSourceChanged();
		}

		/// <summary>
		/// Lists the fixed translation fields, where only RowChanged_Internal is writable and only
		/// lineno is visible. Then come visible read-only linelabel and texttype entries, then one
		/// editable, hidden entry per known language.
		/// </summary>
		public override DataTable GetTranslationColumns()
		{
			DataRow row;

			DataTable tblReturn = new DataTable();

			foreach (Constants.FieldDef field in Constants.FIELDS_COLDEF)
			{
				tblReturn.Columns.Add(field.name, field.type);
			}

			foreach (Constants.FieldDef field2 in Constants.FIELDS_TRANSLATION)
			{
				//Raw field definition in database
				//Add to translations columns list
				row = tblReturn.NewRow();
				row["columnname"] = field2.name;
				row["sourcetable"] = "WinCCVFDataSource";
				row["columntype"] = field2.type;
				row["defaultvalue"] = field2.defaultvalue;
				if (field2.name != "RowChanged_Internal")
				{
					row["readonly"] = true;
				}
				else
				{
					row["readonly"] = false;
				}
				row["displayname"] = field2.name;
				if (field2.name == "lineno")
				{
					row["visible"] = true;
				}
				else
				{
					row["visible"] = false;
				}
				row["xmlexportfield"] = field2.name;
				row["isinternal"] = field2.isinternal;
				row["isunique"] = field2.isunique;
				tblReturn.Rows.Add(row);
			}

			//===================================
			// Columns from DataSource
			row = tblReturn.NewRow();
			row["columnname"] = "linelabel";
			row["sourcetable"] = "WinCCVFDataSource";
			row["columntype"] = typeof(string);
			row["readonly"] = true;
			row["displayname"] = "Object";
			row["visible"] = true;
			row["defaultvalue"] = "";
			row["xmlexportfield"] = "linelabel";
			row["isinternal"] = false;
			row["isunique"] = false;
			tblReturn.Rows.Add(row);
			//-----------------------------------
			row = tblReturn.NewRow();
			row["columnname"] = "texttype";
			row["sourcetable"] = "WinCCVFDataSource";
			row["columntype"] = typeof(string);
			row["readonly"] = true;
			row["displayname"] = "Text Type";
			row["visible"] = true;
			row["defaultvalue"] = "";
			row["xmlexportfield"] = "texttype";
			row["isinternal"] = false;
			row["isunique"] = false;
			tblReturn.Rows.Add(row);
			//-----------------------------------
			//ADD Columns for translations
			foreach (CultureEntry cul in CulCol.getAllCuls())
			{
				row = tblReturn.NewRow();
				row["columnname"] = cul.Eff.ColNameText;
				row["sourcetable"] = "WinCCVFDataSource";
				row["columntype"] = typeof(string);
				row["readonly"] = false;
				row["displayname"] = cul.EffDispName;
				row["visible"] = false;
				row["defaultvalue"] = "";
				row["xmlexportfield"] = "";
				row["isinternal"] = false;
				row["isunique"] = false;
				tblReturn.Rows.Add(row);
			}

			return tblReturn;
		}

		/// <summary>
		/// DataSource implementation
		/// </summary>
		/// <param name="filename">File to test</param>
		/// <returns>True if DataSource has the syntax of the required type</returns>
		public static bool SupportsFormat(string filename)
		{
			// Reads at most 500 lines and returns true once more than three lines start with [ and
			// at least two of those are [Languages], [Pictures], [Picture: or [Header]. For
			// example, [Header], [Languages], [Picture:A], [EndPicture] gives startcount 4 and
			// datafound 3, so the result is true.
			using (FileReaderWriter fs = new FileReaderWriter(filename, true))
			{
				string line = "";
				int datafound = 0;
				int startcount = 0;
				int linecount = 0;

				while (linecount < 500) //System may take very long if long lines are tested
				{
					try
					{
						line = fs.ReadCSVLine();
					}
					catch (IOException ioe)
					{
						throw new DataSourceException(ioe.Message, ioe);
					}

					if (line == null)
						break;
					linecount++;

					if (line.StartsWith(TAGOPEN))
					{
						startcount++;

						if (line.StartsWith(LANGUAGES) ||
							line.StartsWith(PICTURES) ||
							line.StartsWith(PICTURE) ||
							line.StartsWith(HEADER))
							datafound++;
					}

					if (startcount > 3 && datafound >= 2)
						return true;
				}

				return ((datafound > 3) && (datafound >= 2));
			}
		}

		/// <summary>
		/// Every value is accepted for every column.
		/// </summary>
		public override ValueValidationType IsValidValue(string column, object value)
		{
			//No changes will be made or validations needed
			return ValueValidationType.Valid;
		}

		/// <summary>
		/// First saves pending translations with the requested backup. Then it copies the work file
		/// into the main file, replacing each given language's font-name cell in every non-tooltip
		/// picture row. Finally it copies the main file over the work file.
		/// </summary>
		public override void ChangeFonts(Dictionary<CultureEntry, string> fonts, bool backup, BackupFileFormat format)
		{
			if (IsReadOnly)
				throw new System.InvalidOperationException("ChangeFonts: File is readonly");

			try
			{
				//SaveTranslations() - backup file
				var result = new List<Cul>();
				foreach (CultureEntry cultureKey in fonts.Keys)
				{
					result.Add(cultureKey.Eff);
				}
				SaveTranslations(result, backup, format);

				string elementValue;
				bool ispicture = false;
				string[] elements;

				//set all internalcolumn numbers to the effective culture
				Dictionary<CultureEntry, int> tempcultures = new Dictionary<CultureEntry, int>();
				foreach (KeyValuePair<CultureEntry, int> entry in m_column_order)
				{
					tempcultures.Add(entry.Key, entry.Value);
				}

				m_filestream.Seek(0, SeekOrigin.Begin);
				m_workfilestream.Seek(0, SeekOrigin.Begin);
				m_filestream.SetLength(0);

				while ((elementValue = m_workfilestream.ReadCSVLine()) != null)
				{
					ReportProgress(Convert.ToInt32(m_workfilestream.Position * 100L / m_workfilestream.Length));

					//copy headers
					if (elementValue.StartsWith(PICTURE) || (ispicture && elementValue.StartsWith(DATAEND)))
					{
						ispicture = !ispicture;
						m_filestream.WriteLine(elementValue);

						if (elementValue.StartsWith(PICTURE))
						{
							elementValue = m_workfilestream.ReadCSVLine();
							if (elementValue != null)
								m_filestream.WriteLine(elementValue);

							elements = Helpers.SplitCSVLine(elementValue, m_separator); //read font line

							//Detect fontname index column - the other culture information is not needed anymore
							//remap columns to be accessed
							foreach (CultureEntry cul in new List<CultureEntry>(tempcultures.Keys))
							{
								// The offset within a language's block whose font-line text is
								// FontName becomes its write column. For example, a block starting
								// at 8 with FontName at offset 3 maps to column 11.
								for (int i = 0; i < 6; i++)
								{
									if (elements[tempcultures[cul] + i] == "FontName")
									{
										tempcultures[cul] += i;
										break; //only one font line is expected
									}
								}
							}
						}
					}
					else if (!ispicture || elementValue.Length == 0)
					{
						m_filestream.WriteLine(elementValue);
						continue;
					}
					else
					{
						elements = Helpers.SplitCSVLine(elementValue, m_separator);

						//tooltiptext - not translatable
						if (elements[1] == "T")
						{
							// Tooltip rows are copied unchanged.
							m_filestream.WriteLine(elementValue);
							continue;
						}

						//Apply changes
						foreach (var kvp in fonts)
						{
							// Font names are converted to the language's ANSI code page like other
							// cells. Each key in fonts must be a language read from [Languages],
							// since it indexes tempcultures.
							elements[tempcultures[kvp.Key]] = StringConvert.FromUnicode(kvp.Value, kvp.Key.EffANSICodePage); //write values
						}

						//write to data file
						m_filestream.WriteLine(Helpers.BuildCSVLine(elements, m_separator, false, false));
					}
				}

				m_filestream.Close();
				m_workfilestream.Close();
				File.Copy(Filename, m_workfilename, true);
			}
			catch (Exception ex)
			{
				// DataSourceExceptions pass through unchanged; any other failure is wrapped.
				if (ex is DataSourceException)
					throw;

				throw new DataSourceException("Saving the DataSource failed.", ex);
			}
			finally
			{
				//reopen for reading
				m_filestream.Close();
				m_workfilestream.Close();
				m_filestream = new FileReaderWriter(Filename, IsReadOnly);
				m_workfilestream = new FileReaderWriter(m_workfilename, IsReadOnly);
			}
		}
    }
}
