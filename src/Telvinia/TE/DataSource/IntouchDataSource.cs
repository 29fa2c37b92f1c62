/*
 * Reads and writes InTouch recipe CSV files as a translation table. Open detects the separator,
 * then GetCultures reads the two ":" header lines and registers one culture for each column marked
 * RECIPE, with m_startcol set to the first such column. GetTranslations skips the two header lines
 * and builds a cached DataTable: linelabel comes from column 0, and each culture's text comes from
 * consecutive columns starting at m_startcol. SaveTranslations copies the original stream into the
 * work stream line by line and rewrites only rows flagged RowChanged_Internal. Its skipping rules
 * must keep the nth data line paired with the nth table row. SupportsFormat checks the first lines
 * for the header keywords.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

using Telvinia.Data;
using Telvinia.Diagnostics;
using Telvinia.IO.Stream;
using Telvinia.Globalization;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
	public class IntouchDataSource : FileDataSource
	{
		/// <summary>
		/// Marker in the first header line that identifies a text column. It is compared without
		/// regard to case.
		/// </summary>
		const string RECIPE = "RECIPE";
		const string UNIT = "UNIT";
		/// <summary>
		/// Prefix of the header lines and of comment lines that the data readers skip.
		/// </summary>
		const string COMMENT = ":";
		/// <summary>
		/// Number of leading lines passed over before data rows begin.
		/// </summary>
		const int STARTOFFSET = 2;
		char m_separator;
		/// <summary>
		/// Index of the first RECIPE column. It stays -1 until GetCultures finds one.
		/// </summary>
		int m_startcol=-1;
		
		public IntouchDataSource(string filename)
		{
			this.Filename = filename ;
		}// [constructor IntouchDataSource]
		
		public override bool SupportsWinCCTags {
			get {
				return false;
			}
		}// [bool SupportsWinCCTags]
		
		public override ApplicationType ApplicationType {
			get {
				return ApplicationType.InTouch;
			}
		}// [ApplicationType ApplicationType]
		
		public override FileType FileType {
			get {
				return FileType.CSV;
			}
		}// [FileType FileType]
		
		public override bool CanChangeFonts {
			get {
				return false;
			}
		}// [bool CanChangeFonts]
		
		public override int MaxCultures {
			get {
				return 3;
			}
		}// [int MaxCultures]
		
		public override bool CanAddNewRecords {
			get {
				return false;
			}
		}// [bool CanAddNewRecords]
		
		public override bool SupportsContextInformation {
			get {
				return false;
			}
		}// [bool SupportsContextInformation]
		
		/// <summary>
		/// Collects ":" lines from the start of the work stream, skipping blank lines. The loop
		/// stops after two of them, at end of file, or at the first non-empty line that does not
		/// start with ":". Fewer than two header lines, or two with different cell counts, raise
		/// "Languages could not be found."
		/// </summary>
		void GetCultures()
		{
			int columns = 0;
			bool end = true;
			List<string[]> lines = new List<string[]>();
			string line = null;
			
			m_workfilestream.Seek(0, SeekOrigin.Begin);
			
			while(columns < 2 && end!=false)
			{
				try {
					line = m_workfilestream.ReadCSVLine(false);
				} catch (IOException e2) {
					throw new DataSourceException(e2.Message, e2);
				}
				if(line == null) {
					end = false;
					break;
				}
				// Header lines are always split on ',' here, not on the detected separator.
				string[] split = Helpers.SplitCSVLine(line, ',');
				Helpers.StripCharacters(split, true);
				if(split[0].StartsWith(COMMENT))
				{
					lines.Add(split);
					columns++;
				} else {
					if(line.Length!=0)
						end = false;
				}
			}// while
			if(!end || columns<2)
				throw new DataSourceException("Languages could not be found.");
			if(lines[0].Length!=lines[1].Length)
				throw new DataSourceException("Languages could not be found.");
			
			// Each column whose first-header cell is "RECIPE" becomes a culture named by the
			// second-header cell below it. Later code reads cultures from consecutive columns
			// after m_startcol, in the order CulCol returns them.
			for(int x=0;x<lines[0].Length;x++) {
				if(lines[0][x].ToUpperInvariant() == RECIPE) {
					if(m_startcol==-1)
						m_startcol = x;
					Cul lang = ResolveLanguage(lines[1][x]);
					try {
						// An unrecognised language name still gets a column, registered under the
						// invariant culture and labelled with the header text.
						if (lang == null) {
							CulCol.AddInternalCulture(Cul.InvariantCulture, lines[1][x]);
						}
						else {
							CulCol.AddInternalCulture(lang.CreateSafeCulture, lines[1][x]);
						}
					} catch(ArgumentException) {
						throw new DataSourceException(String.Format(LanguageTexts.DefaultTexts.GetText("error.SameCultures")));
					}
				}
			}
		}// [void GetCultures]
		
		/// <summary>
		/// Tries several matches in order: fixed abbreviations (for example "d", "de" or "deutsch"
		/// give de-DE), then the Culture.DisplayCultures lookup, then specific cultures by full or
		/// trimmed English, native or display name, then neutral cultures. It returns null when
		/// nothing matches. Only the switch ignores case.
		/// </summary>
		Cul ResolveLanguage(string lang)
		{
			string englishname = null, displayname = null, nativename = null;
			
			switch(lang.ToLowerInvariant()) {
				case "d":
				case "de":
				case "deutsch":
				return CulFac.FromIETF("de-DE");
				case "e":
				case "english":
				return CulFac.FromIETF("en");
				case "c":
				case "chinese":
				return CulFac.FromIETF("zh-CN");
				default:
					if(Culture.DisplayCultures.ContainsKey(lang.ToLowerInvariant()))
						return CulFac.FromIETF(Culture.DisplayCultures[lang.ToLowerInvariant()]);
					break;
			}
			Cul[] cultures;
			cultures = Cul.GetCultures(CultureTypes.SpecificCultures);
			
			foreach(Cul cul in cultures)
			{
				// The part before "(" is trimmed, so "German (Germany)" gives "German". The first
				// specific culture in enumeration order whose short name equals the header wins.
				englishname = cul.EnglishName.Split( new char[] {'('})[0].Trim();
				displayname = cul.DisplayName.Split( new char[] { '('})[0].Trim();
				nativename = cul.NativeName.Split( new char[] { '(' })[0].Trim();
				if(cul.EnglishName==lang || englishname==lang || cul.NativeName==lang ||
				   nativename == lang || cul.DisplayName==lang || displayname==lang)
				{
					return CulFac.FromIETF(cul.Name);
				}
			}// foreach
			
			cultures = Cul.GetCultures(CultureTypes.NeutralCultures);
			// This cut is not trimmed, so "Deutsch (x)" becomes "Deutsch " with a trailing space
			// and matches only a name that has that space.
			string trimedlang = lang.Split('(')[0];
			foreach(Cul cul in cultures)
			{
				if(cul.EnglishName==trimedlang || cul.NativeName==trimedlang || cul.DisplayName==trimedlang)
				{
					return CulFac.FromIETF(cul.Name);
				}
			}
			return null;
		}// [Cul ResolveLanguage]
		
		/// <summary>
		/// Returns the next line split on m_separator, calling itself once for each blank or ":"
		/// line it skips, and returns null at end of stream.
		/// </summary>
		private string[] ReadLineAsColumns(FileReaderWriter stream)
		{
			string[] split = null;
			string line;
			try {
				line = stream.ReadCSVLine(false);
			} catch (IOException e2) {
				throw new DataSourceException(e2.Message, e2);
			}
			if(line == null)
				return null;
			if(line.StartsWith(COMMENT) || line.Length==0)
				return ReadLineAsColumns(stream);
			split = Helpers.SplitCSVLine(line, m_separator);
			Helpers.StripCharacters(split, true);
			return split;
		}// [string[] ReadLineAsColumns]
		
		public override bool Open()
		{
			base.Open();
			try
			{
				m_separator = m_workfilestream.GetSeparator();
				GetCultures();
				return true;
			} catch (IOException e2) {
				// The source is closed before the I/O error is rethrown as a DataSourceException.
				Close();
				throw new DataSourceException(e2.Message, e2);
			}
		}// [bool Open]
		
		protected override void SaveTranslations(object data, List<Cul> cultures)
		{
			if (!(data is DataTable))
				throw new DataSourceException("IntouchDataSource: SaveTranslationsTo: Wrong data format.");
			
			DataTable result = (DataTable) data;
			string line;
			
			int resultpos = 0;
			
			if (cultures.Count == 0)
				return;
			
			// There is one entry per registered culture, in CulCol order. Cultures not being saved
			// get pos -1 but still take up a column slot, so the column offsets stay aligned.
			List<CInfo> culturePositions = new List<CInfo>();
			foreach (CultureEntry culture in CulCol.getAllCuls()) {
				if (cultures.Contains(culture.Int) || cultures.Contains(culture.Eff))
					culturePositions.Add(new CInfo(culture, CulCol.GetIntIndex(culture)));
				else
					culturePositions.Add(new CInfo(culture, -1));
			}//for
			
			// The original file stream is the source, and the work stream is truncated and rebuilt
			// from it.
			m_filestream.Seek(0, SeekOrigin.Begin);
			m_workfilestream.Seek(0, SeekOrigin.Begin);
			m_workfilestream.SetLength(0);
			
			int writelines = 0;
			try {
				while((line = m_filestream.ReadCSVLine(false)) != null) {
					// Progress is the percentage of the source read. For example, position 500 of
					// 2000 gives 25.
					ReportProgress(Convert.ToInt32(m_filestream.Position*100/m_filestream.Length));
					string[] columns = Helpers.SplitCSVLine(line, m_separator);
					Helpers.StripCharacters(columns, true);
					
					// The first two lines written, comment lines, and lines with no text from
					// m_startcol onward are copied unchanged. GetTranslations made no rows for
					// these lines, so they must not use up a row.
					if(writelines<STARTOFFSET || line.StartsWith(COMMENT) || Helpers.IsColumnsEmpty(columns, m_startcol)) {
						m_workfilestream.WriteLine(line);
						writelines ++;
						continue;
					}
					DataRow row = result.Rows[resultpos++];
					// Unchanged rows keep their original line text byte for byte.
					if(!(bool) row["RowChanged_Internal"]) {
						m_workfilestream.WriteLine(line);
						continue;
					}
					int posinculturepositions=0;
					foreach(CInfo pos in culturePositions)
					{
						if(pos.pos!=-1) {
							string resval = row[pos.culture.Eff.ColNameText].ToString();
							// A short line is padded with empty cells. Example: m_startcol 3, the
							// third culture (slot 2) and a 4-cell line give index 5, so the line
							// is resized to 6 cells, cells 4 and 5 are set to "", and cell 5 then
							// gets the text.
							if(m_startcol+posinculturepositions >= columns.Length) {
								int oldlength = columns.Length;
								Array.Resize(ref columns, m_startcol+posinculturepositions+1);
								for(int i=oldlength;i<columns.Length;i++)
									columns[i] = "";
							}
							// The text is converted back into the culture's ANSI code page,
							// reversing the ToUnicode call made on load.
							columns[m_startcol+posinculturepositions] = resval.FromUnicode(pos.culture.EffANSICodePage);
						}
						posinculturepositions++;
					}
					m_workfilestream.WriteLine(Helpers.BuildCSVLine(columns, m_separator, false, false));
				}// while reader not EOF
			} catch (IOException e2) {
				throw new DataSourceException(e2.Message, e2);
			}
			m_workfilestream.Flush();
		}// [void SaveTranslations]
		
		/// <summary>
		/// Counts data lines using the same skipping and emptiness rules as GetTranslations, so the
		/// count equals the number of rows it would load.
		/// </summary>
		public override int GetTextCount()
		{
			int c=0;
			m_workfilestream.Seek(0, SeekOrigin.Begin);
			
			int startingline = 0;
			while(startingline<STARTOFFSET) {
				startingline ++;
				try {
					m_workfilestream.ReadCSVLine(false);
				} catch(IOException e2) {
					throw new DataSourceException(e2.Message, e2);
				}
			}// while startingline<STARTOFFSET
			string[] columns = ReadLineAsColumns(m_workfilestream);
			while(columns!=null) {
				if(!Helpers.IsColumnsEmpty(columns, m_startcol))
					c++;
				columns = ReadLineAsColumns(m_workfilestream);
				ReportProgress(Convert.ToInt32(m_workfilestream.Position*100/m_workfilestream.Length));
			}
			return c;
		}// [int GetTextCount]
		
		public override DataTable GetTranslations()
		{
			// The cached table is returned as is, so later file changes are not reread.
			if (m_tblCache!=null)
				return m_tblCache;
			
			m_tblCache = Helpers.CreateTranslationDataTable();
			m_tblCache.TableName = "IntouchDataSource";
			
			DataColumn col = new DataColumn("linelabel", typeof(string));
			col.AllowDBNull=false;
			col.ReadOnly=true;
			m_tblCache.Columns.Add(col);
			foreach (CultureEntry culture in CulCol.getAllCuls()) {
				col = new DataColumn(culture.Eff.ColNameText, typeof(string));
				col.AllowDBNull = false;
				col.DefaultValue = "";
				m_tblCache.Columns.Add(col);
			}
			
			m_workfilestream.Seek(0, SeekOrigin.Begin);
			
			int startingline = 0;
			while(startingline<STARTOFFSET) {
				startingline ++;
				try {
					m_workfilestream.ReadCSVLine(false);
				} catch(IOException e2) {
					throw new DataSourceException(e2.Message, e2);
				}
			}
			
			string[] columns = ReadLineAsColumns(m_workfilestream);
			while(columns!=null) {
				if(!Helpers.IsColumnsEmpty(columns, m_startcol)) {
					DataRow rec = Helpers.NewRow(m_tblCache);
					rec["linelabel"] = columns[0];
					// For a recovered file, every row is flagged as changed so that the next save
					// rewrites all of them.
					if(m_recovered) {
						rec["RowChanged_Internal"] = true;
					}
					int posinculturepositions=0;
					foreach (CultureEntry culture in CulCol.getAllCuls()) {
						// Cells missing at the end of a short line leave the column default of "".
						if(m_startcol+posinculturepositions < columns.Length) {
							rec[culture.Eff.ColNameText] = columns[m_startcol+posinculturepositions].ToUnicode(culture.EffANSICodePage);
						}
						posinculturepositions++;
					}
					
					m_tblCache.Rows.Add(rec);
				}// containsline
				columns = ReadLineAsColumns(m_workfilestream);
				ReportProgress(Convert.ToInt32(m_workfilestream.Position*100/m_workfilestream.Length));
			}// while
			
			// Accepting changes before subscribing means the load itself neither raises
			// HandleColumnChanged nor leaves rows marked as modified.
			m_tblCache.AcceptChanges();
			m_tblCache.ColumnChanged += new DataColumnChangeEventHandler(HandleColumnChanged);
			return m_tblCache;
		}// [DataTable GetTranslations]
		
		/// <summary>
		/// Flags any user edit, so the data source reports a pending change and SaveTranslations
		/// rewrites that row.
		/// </summary>
		void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			if(e.Row.RowState==DataRowState.Deleted) {
				throw new NotSupportedException("row deletion is not supported.");
			}
			// Setting RowChanged_Internal below raises ColumnChanged again. This check ends that
			// second call.
			if(e.Column.ColumnName=="RowChanged_Internal" || e.Column.ColumnName=="RowNew_Internal")
				return;
			e.Row["RowChanged_Internal"] = true;
			HasChanged = true;
			OnDataSourceChanged();
		}// [void HandleColumnChanged]
		
		/// <summary>
		/// Builds a metadata table with one row per column. Among the fixed fields only
		/// RowChanged_Internal is editable and only lineno is visible. linelabel is read-only and
		/// visible as "Text-ID", and the culture columns are editable but hidden.
		/// </summary>
		public override DataTable GetTranslationColumns()
		{
			DataRow rec;
			DataTable dt = new DataTable();
			//create columns
			foreach (Constants.FieldDef column in Constants.FIELDS_COLDEF) {
				dt.Columns.Add(column.name, column.type);
			}
			foreach (Constants.FieldDef def in Constants.FIELDS_TRANSLATION)
			{
				rec = dt.NewRow();
				rec["columnname"] = def.name;
				rec["sourcetable"] = "IntouchDataSource";
				rec["columntype"] = def.type;
				rec["defaultvalue"] = def.defaultvalue;
				if(def.name!="RowChanged_Internal")
					rec["readonly"] = true;
				else
					rec["readonly"] = false;
				rec["displayname"] = def.name;
				if(def.name=="lineno")
					rec["visible"] = true;
				else
					rec["visible"] = false;
				rec["xmlexportfield"] = def.name;
				rec["isinternal"] = def.isinternal;
				rec["isunique"] = def.isunique;
				dt.Rows.Add(rec);
			}
			
			rec = dt.NewRow();
			rec["columnname"] = "linelabel";
			rec["sourcetable"] = "IntouchDataSource";
			rec["columntype"] = typeof(string);
			rec["readonly"] = true;
			rec["displayname"] = "Text-ID";
			rec["visible"] = true;
			rec["defaultvalue"] = "";
			rec["xmlexportfield"] = "linelabel";
			rec["isinternal"] = false;
			rec["isunique"] = false;
			dt.Rows.Add(rec);
			
			foreach (CultureEntry culture in CulCol.getAllCuls())
			{
				rec = dt.NewRow();
				rec["columnname"] = culture.Eff.ColNameText;
				rec["sourcetable"] = "IntouchDataSource";
				rec["columntype"] = typeof(string);
				rec["readonly"] = false;
				rec["visible"] = false;
				rec["displayname"] = culture.EffDispName;
				rec["defaultvalue"] = "";
				rec["xmlexportfield"] = "";
				rec["isinternal"] = false;
				rec["isunique"] = false;
				dt.Rows.Add(rec);
			} //foreach
			return dt;
		}// [DataTable GetTranslationColumns]
		
		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		// Should be okay here, since FilerReaderWriter.Dispose can be called multiple times.
		public static bool SupportsFormat(string filename)
		{
			using(FileReaderWriter fs = new FileReaderWriter(filename, true)) { //dispose closes everything
				int linecount = 0;
				int matchedkeywords = 0;
				string line = null;
				
				// Reads up to three lines split on ','. It stops at an empty line or at one with
				// fewer than three cells.
				while(linecount<3) {
					try {
						line = fs.ReadCSVLine(false);
					} catch(IOException e2) {
						throw new DataSourceException(e2.Message, e2);
					}
					if(String.IsNullOrEmpty(line))
						break;
					linecount ++;
					string[] split = Helpers.SplitCSVLine(line, ',');
					Helpers.StripCharacters(split, true);
					if(split.Length<3)
						break;
					// The first line earns one point for containing "RECIPE" and one for
					// containing "UNIT" anywhere in its text. The second line earns one point for
					// starting with ":". All three points are needed, so the third line read can
					// never add one.
					if(linecount==1 && split[0].StartsWith(COMMENT)) {
						if(line.ToUpperInvariant().IndexOf(RECIPE)!=-1) {
							matchedkeywords ++;
						}
						if(line.ToUpperInvariant().IndexOf(UNIT)!=-1) {
							matchedkeywords ++;
						}
					} else {
						if(linecount==2 && split[0].StartsWith(COMMENT)) {
							matchedkeywords ++;
						}
					}
				}
				return matchedkeywords >= 3;
			}
		}// [bool SupportsFormat]
		
		public override ValueValidationType IsValidValue (string column, object value)
		{
			// Every value is accepted, whatever the column.
			return ValueValidationType.Valid;
		}
		
	}// [class IntouchDataSource : FileDataSource]
}// [namespace Telvinia.TE.DataSource]
