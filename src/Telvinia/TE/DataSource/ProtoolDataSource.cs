using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using Telvinia.Data;
using Telvinia.Globalization;
using Telvinia.IO.Stream;
using Telvinia.TE.Components;
using System.Xml.Schema;

namespace Telvinia.TE.DataSource
{
	public class ProtoolDataSource : FileDataSource
	{
		#region private const
		/* Sectiondefinition in the StepExportfile ("//$_Export" will be ignored)*/
		private const string EXPORT = "\"//$_Export";
		private const string TYPE = "\"$_Typ";
		private const string LANGUAGES = "\"$_Languages";
        private const string COMMENT = "\"//";
        private const string FLEX_TAGOPEN = "<text>";
		private const string FLEX_TAGCLOSE = "</text>";
		private const int STARTOFFSET = 6; //The default start of translation is line 6
		#endregion

		/* da das CSV Zeichen variiert, in ProTool kann man das Zeichen wählen muss dies hier
		* gespeichert werden. 
		*/
		private char m_separator;

		#region constructor
		public ProtoolDataSource(string filename)
		{
			this.Filename = filename;
		}
		#endregion

        public override bool SupportsWinCCTags { get { return false; } }
        public override ApplicationType ApplicationType { get { return ApplicationType.ProTool; } }
        public override FileType FileType { get { return FileType.CSV; } }
        public override bool CanChangeFonts { get { return false; } }
        public override int MaxCultures { get { return 3; } }
        public override bool CanAddNewRecords { get { return false; } }
        public override bool SupportsContextInformation { get { return false; } }
                
		#region read Cultures from File and set main Culture
        /// <summary>
		/// This method reads Languages from a File and adds them into the CultureCollection
		/// </summary>
		private void GetCultures()
		{
            //Position the File at the beginning "0" = "//$_languages"
			string line="";
            m_workfilestream.Seek(0, SeekOrigin.Begin);
            while (!line.StartsWith(LANGUAGES)){
                try
                {
                    line = m_workfilestream.ReadCSVLine();
                }
                catch (IOException ex)
                {
                    throw new DataSourceException(ex.Message, ex);
                }
                if (line == null)
                    throw new DataSourceException("Languages could not be found.");
            }
           try
            {
                line = m_workfilestream.ReadCSVLine();
            }
                catch (IOException ex)
                {
                    throw new DataSourceException(ex.Message, ex);
                }
			if(line==null) 
				throw new DataSourceException("Languages could not be found.");


			
			string[] langs  = Helpers.SplitCSVLine(line,m_separator);
			if(langs.Length == 0)
				throw new DataSourceException("Languages could not be found.");

			int lcid = 0;
			int culturelcid = 0;
			
			foreach(string s in langs)
			{
                lcid = 0;
                culturelcid = 0;
				string[] strTemp = s.Split(' ');

				if(strTemp.Length>=2)
				{
					lcid =  Convert.ToInt32(strTemp[0].Replace("\"","").Split('(')[0]);
					string temp = strTemp[0].Replace("\"","").Split('(')[1];
					culturelcid = Convert.ToInt32(temp.Split(')')[0]);

                    Cul newCul;
                    try
                    {
                        newCul = CulFac.FromLng_Reg(lcid, culturelcid, false).CreateSafeCulture;
                    }
                    catch (ArgumentException ex)
                    {
                        throw new DataSourceException(
                            string.Format(
                            LanguageTexts.DefaultTexts.GetText("error.CultureNotSupported"),
                            strTemp[1]), ex);
                    }

                    try
                    {
                        CulCol.AddInternalCulture(newCul, strTemp[1]);
                    }
                    catch (ArgumentException ex)
                    {
                        throw new DataSourceException(
                            string.Format(
                            LanguageTexts.DefaultTexts.GetText("error.SameCultures")));
                    }
				}
			}
		}

        

        /// <summary>
		/// This method reads a line in a file and splits the line in its columns. Also the Stringconentent will be translated from 
		/// the old codepage to unicode (UTF-8)
		/// </summary>
		/// <param name="stream">The FileReaderWriter that should be read.</param>
		/// <returns>The Columns that belong to a line.</returns>
		private string[] ReadLineAsColumns(FileReaderWriter stream)
		{
			string[] result = null;
            string str;
            try
            {
                str = stream.ReadCSVLine();
            }
            catch (IOException ex)
            {
                throw new DataSourceException(ex.Message, ex);
            }

			//return when there is EOF
			if(str==null)
				return null;

			//Test If the current line is a comment read the next line
			if(str.StartsWith(COMMENT) || str.Length==0)
				return ReadLineAsColumns(stream);
			result = Helpers.SplitCSVLine(str, m_separator);

			for(int i = 0; i<result.Length; i++)
			{
				result[i] = result[i].Replace("\r\n", "\n").Replace("\n", "\r\n");
			}

			if(result.Length==1 && result[0].Length==0)
				return ReadLineAsColumns(stream);

			Helpers.StripCharacters(result, true);
			return result;
		}
		#endregion
	

		#region public method: Open, SaveTranslations and FillDataSet
		/// <summary>
		/// This method shold be called instead of Open. This methode gets Cultures and Seperator
		/// </summary>
		public override bool Open()
		{
            base.Open();
            try
            {
                m_separator = m_workfilestream.GetSeparator();
                GetCultures();
            }
            catch (IOException ex)
            {
                throw new DataSourceException(ex.Message, ex);
            }
            catch (Exception)
            {
                Close();
                throw;
            }
            return true;
		}

        protected override void SaveTranslations(object data, List<Cul> cultures)
		{
			if(!(data is DataTable))
			{
				throw new DataSourceException("ProToolDataSource: SaveTranslationsTo: Wrong data format.");
			}

			DataTable tbl = (DataTable)data;
			string str;

			int dtRowIndex = 0;
			int lineNumber = 0;
            if (cultures.Count == 0) return;

            List<CInfo> cinfos = new List<CInfo>();
            foreach (CultureEntry culentry in CulCol.getAllCuls())
            {
                if (cultures.Contains(culentry.Int) || cultures.Contains(culentry.Eff))
                {
                    cinfos.Add(new CInfo(culentry, CulCol.GetIntIndex(culentry)));
                }
                else
                {
                    cinfos.Add(new CInfo(culentry, -1));
                }
            }
            
            m_workfilestream.Seek(0, SeekOrigin.Begin);			
            m_filestream.Seek(0, SeekOrigin.Begin);
            m_workfilestream.SetLength(0);
				

			try
			{	
				while ((str = m_filestream.ReadCSVLine()) != null)
				{
                    ReportProgress(Convert.ToInt32(m_filestream.Position * 100 / m_filestream.Length));

					if(str.StartsWith(COMMENT) || str.Length==0 || lineNumber<STARTOFFSET)
					{
						m_workfilestream.WriteLine(str);
						lineNumber++;
						continue;
					}


					DataRow row = tbl.Rows[dtRowIndex++];
					
					if(!(bool)row["RowChanged_Internal"])
					{
						m_workfilestream.WriteLine(str);	
						continue;
					}

                    // cultures not being saved keep the line's own text
                    string[] strs = Helpers.SplitCSVLine(str, m_separator);
                    Helpers.StripCharacters(strs, true);
                    int counter = 0;
					foreach(CInfo cinfo in cinfos)
					{
                        if (cinfo.pos != -1)
                        {
                            string tmp = row[cinfo.culture.Eff.ColNameText].ToString();
                            tmp = tmp.Replace("\r\n", "\n");
                            strs[counter] = StringConvert.FromUnicode(tmp, cinfo.culture.EffANSICodePage);
                        }
                        counter++;
					}
                    m_workfilestream.WriteLine(Helpers.BuildCSVLine(strs, m_separator, true, false));
				}
               
			}
			catch (IOException ex)
			{
				throw new DataSourceException(ex.Message, ex);
			}

            m_workfilestream.Flush();
		}

        public override int GetTextCount()
        {
            m_workfilestream.Seek(0, SeekOrigin.Begin);
            string[] strs = null;
            int i = 0;
            //start with entry
            while (i < STARTOFFSET)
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

            strs = ReadLineAsColumns(m_workfilestream);
            int count = 0;
            while (strs != null)
            {
                count++;
                strs = ReadLineAsColumns(m_workfilestream);
                ReportProgress(Convert.ToInt32(m_workfilestream.Position * 100 / m_workfilestream.Length));
            }
            return count;
        }

		public override DataTable GetTranslations()
		{
            if (m_tblCache != null)
                return m_tblCache;

            m_tblCache = Helpers.CreateTranslationDataTable();
            m_tblCache.TableName = "ProtoolDataSource";

			DataColumn col;
			foreach(CultureEntry culentry in CulCol.getAllCuls())
            {
				col = new DataColumn(culentry.Eff.ColNameText, typeof(string));
				col.AllowDBNull = false; col.DefaultValue = "";
				m_tblCache.Columns.Add(col);			
			}

			/*Now Parse the file for each table*/
			m_workfilestream.Seek(0, SeekOrigin.Begin);
			
			string[] strs = null;
			
			/*skip empty entries until we are on the right lineNumber */
			int i = 0;
			while (i < STARTOFFSET)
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

			/*proceed reading*/
			strs = ReadLineAsColumns(m_workfilestream);
			while (strs != null) 
			{
				DataRow row = Helpers.NewRow(m_tblCache);
                if (m_recovered)
                    row["RowChanged_Internal"] = true;

				int j = 0;
                foreach (CultureEntry culentry in CulCol.getAllCuls())
                {
					row[culentry.Eff.ColNameText] = StringConvert.ToUnicode(strs[j],culentry.EffANSICodePage);
					j++;
				}
                
				//add the row
				m_tblCache.Rows.Add(row);
				
				//read next line		
				strs = ReadLineAsColumns(m_workfilestream);
                ReportProgress(Convert.ToInt32(m_workfilestream.Position * 100 / m_workfilestream.Length));

			}

			m_tblCache.AcceptChanges();
            m_tblCache.ColumnChanged += new DataColumnChangeEventHandler(HandleColumnChanged);
            
            
			return m_tblCache;
		}
		#endregion

        

        void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Row.RowState == DataRowState.Deleted)
                throw new NotSupportedException("row deletion is not supported.");

            //diesmal nicht mittels Konstruktor, wegen xmlingestring und cache vor load
            if (e.Column.ColumnName == "RowChanged_Internal" || e.Column.ColumnName == "RowNew_Internal") return;
            e.Row["RowChanged_Internal"] = true;
            HasChanged = true;
            OnDataSourceChanged();
        }

        public override DataTable GetTranslationColumns()
		{
			DataRow row;

			//now create the table
			DataTable columns = new DataTable();
			//so kann die Struktur von Internal_TranslationFields verwendet werden
			foreach (Constants.FieldDef field in Constants.FIELDS_COLDEF)
				columns.Columns.Add(field.name, field.type);

			

			foreach (Constants.FieldDef field in Constants.FIELDS_TRANSLATION)
			{
				row = columns.NewRow();
				row["columnname"] = field.name;
                row["sourcetable"] = "ProtoolDataSource";
				row["columntype"] = field.type;

				row["defaultvalue"] = field.defaultvalue;

                if (field.name != "RowChanged_Internal")
                    row["readonly"] = true;
                else
                    row["readonly"] = false;

				row["displayname"] = field.name;
				if (field.name == "lineno")
					row["visible"] = true;
				else 
					row["visible"] = false;
				row["xmlexportfield"] = field.name;

                row["isinternal"] = field.isinternal;
                row["isunique"] = field.isunique;

				columns.Rows.Add(row);
			}

			foreach (CultureEntry culentry in CulCol.getAllCuls())
			{
				row = columns.NewRow();
				row["columnname"] = culentry.Eff.ColNameText;
                row["sourcetable"] = "ProtoolDataSource";
				row["columntype"] = typeof(string);
				row["readonly"] = false;
                row["visible"] = false;
				row["displayname"] = culentry.EffDispName;
				row["defaultvalue"] = "";
				row["xmlexportfield"] = "";
				row["isinternal"] = false;
                row["isunique"] = false;
				columns.Rows.Add(row);
			}

			return columns;
		}

       
		#region Format und validity checks
		/// <summary>
		/// This static method checks if the file given with the name is a format that can be opened with the 
		/// ProtoolDataSource 
		/// </summary>
		/// <param name="filename">The filename of the file that should be checked.</param>
		/// <returns>true when yes false if its a wrong format</returns>
		public static bool SupportsFormat(string filename)
		{
            using (FileReaderWriter fs = new FileReaderWriter(filename, true))
            {
                int lines = 0;
                int count = 0;
                int found = 0;
                int tagsstart = 0;
                int tagsclose = 0;

                string str = null;
                
                
                //read all lines and find the Flexform in the first lines
                while (true)
                {
                    try
                    {
                        str = fs.ReadCSVLine();
                    }
                    catch (IOException ex)
                    {
                        throw new DataSourceException(ex.Message, ex);
                    }
                    
                    if (str == null)
                        break;

                    lines++;
                    if (str.StartsWith("\""))
                        count++;
                    
                    //Erste 6 Zeilen kontrollieren, ob die Flexform da ist
                    if (lines < 7)
                    {
                        if (str.StartsWith(EXPORT) || str.StartsWith(TYPE) || str.StartsWith(LANGUAGES))
                            found++;
                    }

                    //the reader skips STARTOFFSET header lines: there a text (a WinCC flexible file's first row) is no ProTool layout
                    if (lines == STARTOFFSET && !str.StartsWith(COMMENT))
                        return false;
                    //Kommentax nur in den ersten beiden Zeilen
                    if (lines < 3)
                    {
                        if (str.StartsWith(COMMENT))
                            found++;
                    }
                    //den Rest zählen, <text> und /text zählen, diese müssen in der Datei gleich oft vorkommen
                    if (lines > 6)
                    {
                        tagsstart += Helpers.CountWord(str, FLEX_TAGOPEN);
                        tagsclose += Helpers.CountWord(str, FLEX_TAGCLOSE);
                    }
                }
                
                
                //When the Flexform is in the first 6 lines and more than 6 lines start with a quote
                return ((count > 6) && (found == 5) && (tagsstart == tagsclose) && (tagsstart == 0));
            }
		}

        public override ValueValidationType IsValidValue(string column, object value)
        {
            return ValueValidationType.Valid;
        }
        #endregion
	}
}
