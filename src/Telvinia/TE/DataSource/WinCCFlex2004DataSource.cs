using System;
using System.Data;
using System.Collections.Generic;
using System.IO;

using Telvinia.Data;
using Telvinia.Globalization;

using Telvinia.TE.Components;
using Telvinia.TE.XML;

namespace Telvinia.TE.DataSource
{
	/// <summary>
	/// This represents a .csv file exported from WinCCFlex Version 2004.
	/// Terena exports files in exactly the same format.
	/// </summary>
	public class WinCCFlex2004DataSource : FileDataSource
	{
		//normally full uppercase variablenames with undercore are constants
		private const string EXPORT = "\"//$_Export";
		private const string TYPE = "\"$_Typ";
		private const string LANGUAGES = "\"$_Languages";
		private const string COMMENT = "\"//";
		private const int STARTOFFSET = 4;

		private char m_separator;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="filename">filename</param>
		public WinCCFlex2004DataSource(string filename)
		{
			this.Filename = filename;
		}

		/// <summary>
		/// returns true
		/// </summary>
		public override bool SupportsWinCCTags
		{
			get { return true; }
		}

		/// <summary>
		/// ApplicationType.WinCCFlex2004
		/// </summary>
		public override ApplicationType ApplicationType
		{
			get { return ApplicationType.WinCCFlex2004; }
		}

		/// <summary>
		/// FileType.CSV
		/// </summary>
		public override FileType FileType
		{
			get { return FileType.CSV; }
		}

		/// <summary>
		/// returns false
		/// </summary>
		public override bool CanChangeFonts
		{
			get { return false; }
		}

		/// <summary>
		/// Always 3
		/// </summary>
		public override int MaxCultures
		{
			get { return 3; }
		}

		/// <summary>
		/// returns false
		/// </summary>
		public override bool CanAddNewRecords
		{
			get { return false; }
		}

		/// <summary>
		/// returns false
		/// </summary>
		public override bool SupportsContextInformation
		{
			get { return false; }
		}

		#region Implementation

		/// <summary>
		/// Gets the cultures from the file
		/// </summary>
		private void GetCultures()
		{
			string line = "";
			string[] tmparray;
			int csv_culture1 = 0;
			int csv_culture2 = 0;
			m_workfilestream.Seek(0, SeekOrigin.Begin);

			//search langugage-line
			while(!line.StartsWith(LANGUAGES))
			{
				try
				{
					line = m_workfilestream.ReadCSVLine();
				}
				catch (IOException ex)
				{
					throw new DataSourceException(ex.Message, ex);
				}

				if(line == null)
					throw new DataSourceException("Languages could not be found.");
			}
			
			//select language-line
			try
			{
				line = m_workfilestream.ReadCSVLine();
			}
			catch (IOException ex)
			{
				throw new DataSourceException(ex.Message, ex);
			}

			if(line == null)
				throw new DataSourceException("Languages could not be found.");

			tmparray = Helpers.SplitCSVLine(line, m_separator);
			if(tmparray.Length == 0)
				throw new DataSourceException("Languages could not be found.");
			foreach(string lang in tmparray)
			{
				csv_culture1 = 0;
				csv_culture2 = 0;
				string[] subtmparray = lang.Split(' ');
				if(subtmparray.Length >= 2)
				{
					csv_culture1 = Convert.ToInt32((subtmparray[0].Replace("\"", "").Split('('))[0]);
					string tmp = (subtmparray[0].Replace("\"", "").Split('('))[1];
					csv_culture2 = Convert.ToInt32(tmp.Split(')')[0]);
					Cul culture;
					try
					{
						culture = CulFac.FromLng_Reg(csv_culture1, csv_culture2, false).CreateSafeCulture;
					}
					catch(ArgumentException ex)
					{
						throw new DataSourceException(String.Format(LanguageTexts.DefaultTexts.GetText("error.CultureNotSupported"), subtmparray[1]), ex);
					}
					try
					{
						CulCol.AddInternalCulture(culture, subtmparray[1]);
					}
					catch(ArgumentException)
					{
						throw new DataSourceException(String.Format(LanguageTexts.DefaultTexts.GetText("error.SameCultures")));
					}
				}
			}
		}

		/// <summary>
		/// Directly read a columns from a line. The string array must be of size 2
		/// </summary>
		/// <param name="stream">Stream pointing one line</param>
		/// <returns>columns as string array of size 2</returns>
		private string[] ReadLineAsColumns(Telvinia.IO.Stream.FileReaderWriter stream)
		{
			string[] line_cols = null;
			string line;
			try
			{
				line = stream.ReadCSVLine();
			}
			catch (IOException ex)
			{
				throw new DataSourceException(ex.Message, ex);
			}

			if(line == null)
				return null;

			//if a line starts with // or is empty continue
			if(line.StartsWith(COMMENT) || line.Length == 0)
				return ReadLineAsColumns(stream);

			//split the line in columns
			line_cols = Helpers.SplitCSVLine(line, m_separator);
			for(int i = 0; i < line_cols.Length; i++)
				line_cols[i] = line_cols[i].Replace("\r\n", "\n").Replace("\n", "\r\n");

			//strip beginning and ending from quotes
			Helpers.StripCharacters(line_cols, true);

			return line_cols;
		}

		#endregion

		#region Open/Close/Save

		/// <summary>
		/// Opens the file and extracts the cultures
		/// </summary>
		/// <returns>everything is all right?</returns>
		public override bool Open()
		{
			base.Open ();
			try
			{
				m_separator = m_workfilestream.GetSeparator(); 
				GetCultures();
			}
			catch (IOException ex)
			{
				Close();
				throw new DataSourceException(ex.Message, ex);
			}
			catch (Exception)
			{
				Close();
				throw;
			}

			return true;
		}

		/// <summary>
		/// Saves the translations to a file
		/// </summary>
		/// <param name="data">DataTable with modified texts</param>
		/// <param name="cultures">All cultures that are in the database. These are the cultures to return.</param>
		protected override void SaveTranslations(object data, List<Cul> cultures)
		{
			if(!(data is DataTable))
				throw new DataSourceException("WinCCFlex2004DataSource: SaveTranslationsTo: Wrong data format.");
            
			DataTable dttranstmp = (DataTable)data;
			string line;
			int dttranstmpcnt = 0;
			int lineno = 0;
        
			if(cultures.Count == 0)
				return;

			//search the right index in the file order for the right cultures
			DataRow drDT;
			string[] columns;
			List<CInfo> newpositions = new List<CInfo>();
			foreach(CultureEntry entry in CulCol.getAllCuls())
			{
				if(cultures.Contains(entry.Int) || cultures.Contains(entry.Eff))
					newpositions.Add(new CInfo(entry, CulCol.GetIntIndex(entry)));
				else
					newpositions.Add(new CInfo(entry, -1));
			}

			m_filestream.Seek(0, SeekOrigin.Begin);
			m_workfilestream.Seek(0, SeekOrigin.Begin);
			m_workfilestream.SetLength(0);
			try
			{
				while((line = m_filestream.ReadCSVLine()) != null)
				{
					ReportProgress(Convert.ToInt32(m_filestream.Position * 100 / m_filestream.Length));		
					line = Helpers.CutLineEnd(line);

					if(line.StartsWith(COMMENT) || line.Length == 0 || lineno < STARTOFFSET)
					{
						m_workfilestream.WriteLine(line);
						lineno++;
						continue;
					}
					else
						drDT = dttranstmp.Rows[dttranstmpcnt++];

					//look if line has changed by the user
					if(!(bool)drDT["RowChanged_Internal"])
					{
						m_workfilestream.WriteLine(line);
						continue;
					}
            
					//rowchanged: write modified text to the trans file
					columns = Helpers.SplitCSVLine(line, m_separator);
					Helpers.StripCharacters(columns, true);
            
					//have to loop as the cultures can be in the file in a different order
					int cultureno = 0;
					foreach(CInfo c in newpositions)
					{
						if(c.pos != -1)
						{
							string newline = drDT[c.culture.GetEffColName()].ToString();
							//normalize newlines with only X'\n'
							newline = newline.Replace("\r\n", "\n");
							columns[cultureno] = StringConvert.FromUnicode(newline, c.culture.EffANSICodePage);
						}

						cultureno++;
					}
            
					m_workfilestream.WriteLine(Helpers.BuildCSVLine(columns, m_separator, true, false));			
				}
			}
			catch (IOException ex)
			{
				throw new DataSourceException(ex.Message, ex);
			}

			m_workfilestream.Flush();
		}

		#endregion
		#region Entries

		/// <summary>
		/// Returns number of source text
		/// </summary>
		/// <returns>Returns the count of source texts</returns>
		public override int GetTextCount()
		{
			m_workfilestream.Seek(0, SeekOrigin.Begin);
			string[] line_cols = null;
			int i;

			//read header
			i = 0;
			while(i < STARTOFFSET)
			{
				i++;
				try
				{
					m_workfilestream.ReadCSVLine();
				}
				catch (IOException ex)
				{
					throw new DataSourceException(ex.Message, ex);
				}
			}

			i = 0;
			line_cols = ReadLineAsColumns(m_workfilestream);
			while(line_cols != null)
			{
				i++;
				line_cols = ReadLineAsColumns(m_workfilestream);
				ReportProgress(Convert.ToInt32(m_workfilestream.Position * 100 / m_workfilestream.Length));		
			}

			return i;
		}

		/// <summary>
		/// Gets the translated texts from the file
		/// </summary>
		/// <returns>DataTable of loaded texts</returns>
		public override DataTable GetTranslations()
		{
			if(m_tblCache != null)
				return m_tblCache;

			m_tblCache = Helpers.CreateTranslationDataTable();
			m_tblCache.TableName = "WinCCFlex2004DataSource";

			//create culture-columns
			DataColumn dc;
			foreach(CultureEntry entry in CulCol.getAllCuls())
			{
				dc = new DataColumn(entry.GetEffColName(), typeof(string));
				dc.AllowDBNull = false;
				dc.DefaultValue = "";
				m_tblCache.Columns.Add(dc);
			}

			m_workfilestream.Seek(0, SeekOrigin.Begin);

			//read header
			int i = 0;
			while(i < STARTOFFSET)
			{
				i++;
				try
				{
					m_workfilestream.ReadCSVLine();
				}
				catch (IOException ex)
				{
					throw new DataSourceException(ex.Message, ex);
				}
			}

			string[] line_cols = null;
			line_cols = ReadLineAsColumns(m_workfilestream);

			i = 0;
			DataRow dr;
			string newline;
			string checkstring;
			while (line_cols != null)
			{
				dr = Helpers.NewRow(m_tblCache);

				if(m_recovered)
					dr["RowChanged_Internal"] = true;

				//loop over all cultures
				int k = 0;
				foreach(CultureEntry entry in CulCol.getAllCuls())
				{
					newline = StringConvert.ToUnicode(line_cols[k], entry.EffANSICodePage);

					//only strings that do not contain XML-tags are good
					if(!StringOps.CheckWinCCFlexXMLConformance(newline))
						throw new DataSourceException(String.Format(LanguageTexts.DefaultTexts.GetText("WinCCFlex.InvalidCSVXML"), (i+STARTOFFSET), newline));

					dr[entry.GetEffColName()] = newline;
					if(k == 0 && newline.StartsWith("<text>") && newline.EndsWith("</text>"))
						dr[DBConstants.F_CONTENTTYPE_TBL_TRANS_HEADER] = TEContentTypes.XMLText.ToString();

					/*********** non ASCII-Tag-Handling ***********/
					if((checkstring = Helpers.CheckForASCIITags((string)dr[entry.GetEffColName()])) != null)
						OnDataSourceWarning("info.nonASCIItags", checkstring);
					/*********** non ASCII-Tag-Handling ***********/

					k++;
				}

				m_tblCache.Rows.Add(dr);

				line_cols = ReadLineAsColumns(m_workfilestream);
				i++;

				ReportProgress(Convert.ToInt32(m_workfilestream.Position * 100 / m_workfilestream.Length));		
			}

			//accept to get unchanged state
			m_tblCache.AcceptChanges();
			m_tblCache.ColumnChanged += new DataColumnChangeEventHandler(HandleColumnChanged);
			return m_tblCache;
		}

		/// <summary>
		/// Handles a column change
		/// </summary>
		/// <param name="sender">object that changed</param>
		/// <param name="e">DataColumnChangeEventArgs</param>
		private void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			//deletion not supported
			if(e.Row.RowState == DataRowState.Deleted)
				throw new NotSupportedException("row deletion is not supported.");

			//ignore dummy rows
			if(e.Column.ColumnName == "RowChanged_Internal" || e.Column.ColumnName == "RowNew_Internal")
				return;				

			//remember which row is changed
			e.Row["RowChanged_Internal"] = true;
                
			HasChanged = true;

			OnDataSourceChanged();
		}

		/// <summary>
		/// Returns the definition about the columns in class File
		/// </summary>
		/// <returns>the table with the definitions</returns>
		public override DataTable GetTranslationColumns()
		{
			DataRow drDT;
			DataTable transdef = new DataTable();

			foreach(Constants.FieldDef fdef in Constants.FIELDS_COLDEF)
				transdef.Columns.Add(fdef.name, fdef.type);

			foreach(Constants.FieldDef fdef in Constants.FIELDS_TRANSLATION)
			{
				drDT = transdef.NewRow();
				drDT["columnname"] = fdef.name;
				drDT["sourcetable"] = "WinCCFlex2004DataSource";
				drDT["columntype"] = fdef.type;
				drDT["defaultvalue"] = fdef.defaultvalue;
				if(fdef.name != "RowChanged_Internal")
					drDT["readonly"] = true;
				else
					drDT["readonly"] = false;
				drDT["displayname"] = fdef.name;
				if(fdef.name == "lineno")
					drDT["visible"] = true;
				else
					drDT["visible"] = false;
				drDT["xmlexportfield"] = fdef.name;
				drDT["isinternal"] = fdef.isinternal;
				drDT["isunique"] = fdef.isunique;
				transdef.Rows.Add(drDT);
			}

			//add culture-fields
			foreach(CultureEntry entry in CulCol.getAllCuls())
			{
				drDT = transdef.NewRow();
				drDT["columnname"] = entry.GetEffColName();
				drDT["sourcetable"] = "WinCCFlex2004DataSource";
				drDT["columntype"] = typeof(string);
				drDT["readonly"] = false;
				drDT["displayname"] = entry.EffDispName;
				drDT["visible"] = false;
				drDT["defaultvalue"] = "";
				drDT["xmlexportfield"] = "";
				drDT["isinternal"] = false;
				drDT["isunique"] = false;
				transdef.Rows.Add(drDT);
			}
			return transdef;
		}

		#endregion

		/// <summary>
		/// Returns true if the given stream could contain a valid file of this type
		/// </summary>
		/// <param name="filename">filename to check</param>
		/// <returns>true/false</returns>
		public static bool SupportsFormat(string filename)
		{
			using(Telvinia.IO.Stream.FileReaderWriter stream = new Telvinia.IO.Stream.FileReaderWriter(filename, true))
			{
				string line = "";
				int check = 0;
				int check2 = 0;
				int i = 0;
				while(i < 200)
				{
                    try
                    {
                        line = stream.ReadCSVLine();
                    }
                    catch (IOException ex)
                    {
                        throw new DataSourceException(ex.Message, ex);
                    }

					if (line == null)
						break;

					i++;

					if(line.StartsWith("\""))
						check++;

					//check cultures
					if((i < 7 && line.StartsWith(EXPORT)) || line.StartsWith(TYPE) || line.StartsWith(LANGUAGES))
						check2++;

					//check that its not TERENA
					if(i < 3 && line.StartsWith("\"//"))
						check2--;
				}

				return (check > 6 && check2 >= 2);
			}
		}
		
		public override ValueValidationType IsValidValue(string column, object value)
		{
			return ValueValidationType.Valid;
		}
	}
}
