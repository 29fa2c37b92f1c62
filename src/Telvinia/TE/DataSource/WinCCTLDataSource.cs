using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Threading;

using Telvinia.Data;
using Telvinia.IO.Stream;
using Telvinia.TE.Components;
using Telvinia.Globalization;
using static Telvinia.Globalization.LanguageTexts;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Representation of a .csv TextLibrary file
    /// </summary>
    public class WinCCTLDataSource : FileDataSource
    {
        #region STATIC_DATA
        private const string HEADER = "TEXT LIBRARY";
        private const string TEXTID = "Text-ID";
        // start at row 5 in the input file
        private const int STARTOFFSET = 4;
        #endregion

        // seperator for this datasorce is depending on the amount of 
        // commas used in the csv (",", ";", "\t")
        private char m_separator;

        public WinCCTLDataSource(string filename)
        {
            Filename = filename;
        }
        /// <summary>
        /// Supports replacement of markup tags for fonts/languages
        /// of the WinCC format?
        /// </summary>
        public override bool SupportsWinCCTags
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// What format is supported externally?
        /// </summary>
        public override ApplicationType ApplicationType
        {
            get
            {
                return ApplicationType.WinCCTL;
            }
        }
        /// <summary>
        /// What backup file should be used to recover?
        /// </summary>
        public override FileType FileType
        {
            get
            {
                return FileType.CSV;
            }
        }
        /// <summary>
        /// Can change fonts inside the Application?
        /// </summary>
        public override bool CanChangeFonts
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// How many cultures can be used at the same time?
        /// </summary>
        public override int MaxCultures
        {
            get
            {
                return 3;
            }
        }
        /// <summary>
        /// Can the user add new records to the file?
        /// </summary>
        public override bool CanAddNewRecords
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Get contextual info for the cells?
        /// </summary>
        public override bool SupportsContextInformation
        {
            get
            {
                return false;
            }
        }

        private void GetCultures()
        {
            string line = "";

            // skip lines until TextID is found
            m_workfilestream.Seek(0, SeekOrigin.Begin);
            while (line.IndexOf(TEXTID + m_separator) == -1)
            {
                try
                {
                    line = m_workfilestream.ReadCSVLine();
                }
                catch (IOException e)
                {
                    throw new DataSourceException(e.Message, e); ;
                }
                if (line == null)
                    throw new DataSourceException("Languages could not be found.");
            }

            String[] availcultures = Helpers.SplitCSVLine(line, m_separator);

            // strip " characters
            Helpers.StripCharacters(availcultures, false);

            // do not include Text-ID column; start
            // at culture one
            for (int cn = 1; cn < availcultures.Length; cn++)
            {
                Cul tmpcul = ResolveLanguage(availcultures[cn], cn);

                if (tmpcul == null)
                    CulCol.AddInternalCulture(Cul.InvariantCulture, availcultures[cn]);
                else
                    CulCol.AddInternalCulture(tmpcul.CreateSafeCulture, availcultures[cn]);
            }
        }

        private Cul ResolveLanguage(String lang, int column)
        {
            string englishname = null;
            string displayname = null;
            string nativename = null;

            Cul matchingCulture = null;
            
            // retrieve a culture by its displayname concerning version mismatches (eg. deutsch (schweiz)) 
            if (Culture.DisplayCultures.ContainsKey(lang.ToLowerInvariant()))
            {
                return CulFac.FromIETF(Culture.DisplayCultures[lang.ToLowerInvariant()]);
            }

            Cul[] installedCultures = Cul.GetCultures(System.Globalization.CultureTypes.SpecificCultures);

            // first get exact cultures
            foreach (Cul cul in installedCultures)
            {
                englishname = cul.EnglishName.Split('(')[0].Trim();
                displayname = cul.DisplayName.Split('(')[0].Trim();
                nativename = cul.NativeName.Split('(')[0].Trim();

                if (cul.EnglishName == lang || englishname == lang || 
                    cul.NativeName == lang || nativename == lang ||
                    cul.DisplayName == lang || displayname == lang)
                {
                    matchingCulture = CulFac.FromIETF(cul.Name);
                }
            }

            // get instance-less cultures; could be the language only.. check this
            installedCultures = Cul.GetCultures(System.Globalization.CultureTypes.NeutralCultures);
            string culturename = lang.Split('(')[0].Trim();
            foreach (Cul cul in installedCultures)
            {
                if ((matchingCulture == null || culturename == lang) &&
                    (cul.EnglishName == culturename ||
                    cul.NativeName == culturename ||
                    cul.DisplayName == culturename))
                {
                    matchingCulture = CulFac.FromIETF(cul.Name);
                }
            }


            // we have a culture of type zh-* (neutral). we need to find out which type of culture this is, 'cause this leeds to problems..
            if (matchingCulture != null && matchingCulture.Name.StartsWith("zh-"))
            {
                AsianProfile detector = new AsianProfile();
              
                String[] Fields;
                while ((Fields = ReadLineAsColumns(m_workfilestream)) != null)
                {
                    // take the actual column, minus the label column
                    if (column < Fields.Length) detector.Add(Fields[column]);
                    
                }
                if (detector.IsBIG5)
                    matchingCulture = CulFac.FromIETF("zh-TW");
                else
                    matchingCulture = CulFac.FromIETF("zh-CN");
                m_workfilestream.Seek(0, SeekOrigin.Begin);
            }            
            
            return matchingCulture;
        }

        private string[] ReadLineAsColumns(FileReaderWriter stream)
        {
            string[] cols = null;

            string line;
            try
            {
                line = stream.ReadCSVLine();
            }
            catch (IOException e)
            {
                throw new DataSourceException(e.Message, e);
            }
            if (line == null)
                return null;

            // empty line?
            if (line.Length == 0)
                return ReadLineAsColumns(stream);

            cols = Helpers.SplitCSVLine(line, m_separator);

            // can't be sure that data from an outside source is valid data.
            Helpers.StripCharacters(cols, true);

            return cols;
        }

        /// <summary>
        /// Open the data source.
        /// </summary>
        /// <returns>Success</returns>
        public override bool Open()
        {
            base.Open();

            try
            {
                m_separator = m_workfilestream.GetSeparator();

                GetCultures();
            }
            catch (IOException e)
            {
                Close();
                throw new DataSourceException(e.Message, e);
            }
            return true;
        }
        /// <summary>
        /// Save changes back to the data source.
        /// </summary>
        /// <param name="data">DataTable containing translations</param>
        /// <param name="cultures">List of cultures to export</param>
        protected override void SaveTranslations(object data, System.Collections.Generic.List<Cul> cultures)
        {
            if (!(data is DataTable))
            {
                throw new DataSourceException("WinCCTLDataSource: SaveTranslationsTo: Wrong data format.");
            }
            DataTable source = (DataTable)data;

            string line;
            int rn = 0;
            DataRow row;
            int tln = 0;

            if (cultures.Count == 0)
                return;

            string[] Fields;

            // which cultures are in/out ?
            List<CInfo> allculs = new List<CInfo>();

            foreach (CultureEntry ent in CulCol.getAllCuls())
            {
                if (cultures.Contains(ent.Eff) || cultures.Contains(ent.Int))
                    allculs.Add(new CInfo(ent, CulCol.GetIntIndex(ent)));
                else
                    allculs.Add(new CInfo(ent, -1));
            }

            // ready to make a new output file
            m_filestream.Seek(0, SeekOrigin.Begin);

            m_workfilestream.Seek(0, SeekOrigin.Begin);
            m_workfilestream.SetLength(0);

            try
            {
                while ((line = m_filestream.ReadCSVLine()) != null)
                {
                    // ready to do progress bar
                    ReportProgress(Convert.ToInt32((m_filestream.Position * 100) / m_filestream.Length));

                    // make this thread nicer to other operations
                    Thread.Sleep(0);

                    // skip header and empty lines.. just write them to the new file unchanged
                    if (line.Length == 0 || (tln < STARTOFFSET))
                    {
                        m_workfilestream.WriteLine(line);
                        tln++;
                        continue;
                    }
                    row = source.Rows[rn++];

                    if (((bool)row[Constants.FIELD_TRANSLATION_CHANGED]) == false)
                    {
                        // simply keep the original line
                        m_workfilestream.WriteLine(line);
                        continue;
                    }

                    // changed line.. re-build the strings
                    Fields = Helpers.SplitCSVLine(line, m_separator);

                    // can't be sure that data from an outside source is valid data.
                    Helpers.StripCharacters(Fields, true);

                    if (Fields.Length < CulCol.Count + 1)
                    {
                        String[] TmpFields = new String[CulCol.Count + 1];
                        Fields.CopyTo(TmpFields, 0);
                                                
                        Fields = TmpFields;
                    }

                    // deal with cultures
                    int cn = 0;
                    foreach (CInfo info in allculs)
                    {
                        if (info.pos != -1)
                        {
                            String str = row[info.culture.GetEffColName()].ToString();
                           
                            Fields[cn + 1] = StringConvert.FromUnicode(str, info.culture.EffANSICodePage);
                        }
                        cn++;
                    }
                    // write the new line
                    m_workfilestream.WriteLine(Helpers.BuildCSVLine(Fields, m_separator, false, false));
                }
            }
            catch (IOException e)
            {
                throw new DataSourceException(e.Message, e);
            }
            m_workfilestream.Flush();
        }
        /// <summary>
        /// Return the number of text records contained in this datasource.
        /// </summary>
        /// <returns>Number of Entries</returns>
        public override int GetTextCount()
        {
            m_workfilestream.Seek(0, SeekOrigin.Begin);

            string[] Fields = null;
            int tln = 0;

            // skip until STARTOFFSET line
            while (tln < STARTOFFSET)
            {
                tln++;
                try
                {
                    m_workfilestream.ReadCSVLine();
                }
                catch (IOException e)
                {
                    throw new DataSourceException(e.Message, e);
                }
            }
            // read next line, after STARTOFFSET
            Fields = ReadLineAsColumns(m_workfilestream);

            int count = 0;
            while (Fields != null)
            {
                count++;

                Fields = ReadLineAsColumns(m_workfilestream);
                // ready to do progress bar
                ReportProgress(Convert.ToInt32((m_workfilestream.Position * 100) / m_workfilestream.Length));
            }

            return count;
        }
        /// <summary>
        /// Return the text contained in the datasource.
        /// </summary>
        /// <returns>DataTable containing translations</returns>
        public override DataTable GetTranslations()
        {
            if (m_tblCache != null)
            {
                return m_tblCache;
            }
            m_tblCache = Helpers.CreateTranslationDataTable();

            m_tblCache.TableName = "WinCCTLDataSource";

            // first column is the Label column, internal for TextLibrary
            // does not contain '"' chars..
            DataColumn columndecl = new DataColumn(Constants.FIELD_TRANSLATION_LINELABEL, typeof(string));
            columndecl.AllowDBNull = false;
            columndecl.ReadOnly = true;          

            m_tblCache.Columns.Add(columndecl);

            // when is null; CulCol != initiated
            foreach (CultureEntry ent in CulCol.getAllCuls())
            {
                columndecl = new DataColumn(ent.GetEffColName(), typeof(string));
                columndecl.AllowDBNull = false;
                columndecl.DefaultValue = "";

                m_tblCache.Columns.Add(columndecl);
            }            

            m_workfilestream.Seek(0, SeekOrigin.Begin);

            string[] Fields = null;
            int tln = 0;

            // skip until STARTOFFSET line
            while (tln < STARTOFFSET)
            {
                tln++;
                try
                {
                    m_workfilestream.ReadCSVLine();
                }
                catch (IOException e)
                {
                    throw new DataSourceException(e.Message, e);
                }
            }
            Fields = ReadLineAsColumns(m_workfilestream);

            DataRow newrow;

            while (Fields != null)
            {
                newrow = Helpers.NewRow(m_tblCache);
                newrow[Constants.FIELD_TRANSLATION_LINELABEL] = Fields[0];

                if (m_recovered)
                    newrow[Constants.FIELD_TRANSLATION_CHANGED] = true;

                int cn = 0;
                foreach (CultureEntry ent in CulCol.getAllCuls())
                {
                    if ((Fields.Length - 1) <= cn)
                        newrow[ent.GetEffColName()] = "";
                    else
                        newrow[ent.GetEffColName()] = StringConvert.ToUnicode(Fields[cn + 1], ent.EffANSICodePage);
                    cn++;
                }
                m_tblCache.Rows.Add(newrow);

                Fields = ReadLineAsColumns(m_workfilestream);

                // ready to do progress bar
                ReportProgress(Convert.ToInt32((m_workfilestream.Position * 100) / m_workfilestream.Length));
            }

            m_tblCache.AcceptChanges();

            // this is used to track whether a change has been made to the source.
            m_tblCache.ColumnChanged += new DataColumnChangeEventHandler(HandleColumnChanged);

            return m_tblCache;
        }

        private void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Row.RowState == DataRowState.Deleted)
            {
                throw new NotSupportedException("row deletion is not supported.");
            }
            // internal column changes are not taken into account
            if (e.Column.ColumnName == Constants.FIELD_TRANSLATION_CHANGED || e.Column.ColumnName == Constants.FIELD_TRANSLATION_NEW)
                return;

            e.Row[Constants.FIELD_TRANSLATION_CHANGED] = true;

            // file data changed
            HasChanged = true;
            OnDataSourceChanged();
        }

        /// <summary>
        /// Return a description of the columns contained in the data source.
        /// </summary>
        /// <returns>DataTable containing columns</returns>
        public override DataTable GetTranslationColumns()
        {
            // write field descriptions
            DataTable descriptions = new DataTable();

            foreach (Constants.FieldDef def in Constants.FIELDS_COLDEF)
            {
                descriptions.Columns.Add(def.name, def.type);
            }
            // write field descriptions
            DataRow row;

            // fields declared in constants.cs::FIELDS_TRANSLATION
            foreach (Constants.FieldDef def in Constants.FIELDS_TRANSLATION)
            {
                row = descriptions.NewRow();
                row["columnname"] = def.name;
                row["sourcetable"] = "WinCCTLDataSource";
                row["columntype"] = def.type;
                row["defaultvalue"] = def.defaultvalue;

                if (def.name != Constants.FIELD_TRANSLATION_CHANGED)
                    row["readonly"] = true;
                else
                    row["readonly"] = false;

                row["displayname"] = def.name;

                if (def.name == "lineno")
                    row["visible"] = true;
                else
                    row["visible"] = false;

                row["xmlexportfield"] = def.name;
                row["isinternal"] = def.isinternal;
                row["isunique"] = def.isunique;

                descriptions.Rows.Add(row);
            }

            row = descriptions.NewRow();
            row["columnname"] = Constants.FIELD_TRANSLATION_LINELABEL;
            row["sourcetable"] = "WinCCTLDataSource";
            row["columntype"] = typeof(string);
            row["readonly"] = true;

            row["visible"] = true;
            row["displayname"] = WinCCTLDataSource.TEXTID;
            row["defaultvalue"] = "";
            row["xmlexportfield"] = Constants.FIELD_TRANSLATION_LINELABEL; 
            row["isinternal"] = false;
            row["isunique"] = false;

            descriptions.Rows.Add(row);

            // cultures are defined by the data table itself.
            foreach (CultureEntry ent in CulCol.getAllCuls())
            {
                row = descriptions.NewRow();
                row["columnname"] = ent.GetEffColName();
                row["sourcetable"] = "WinCCTLDataSource";
                row["columntype"] = typeof(string);
                row["readonly"] = false;

                row["displayname"] = ent.EffDispName;

                row["visible"] = false;
                row["defaultvalue"] = "";
                row["xmlexportfield"] = "";
                row["isinternal"] = false;
                row["isunique"] = false;

                descriptions.Rows.Add(row);
            }
            return descriptions;
        }

        /// <summary>
        /// Discern whether the file format of the underlying file is supported.
        /// </summary>
        /// <param name="filename">the name of the file</param>
        /// <returns>whether the file is supported</returns>
        public static bool SupportsFormat(string filename)
        {
            // masterplan;text library
            // header1  = TEXTLIBRARY
            // head1er2 = Kodierung=Einzelcodekodiert   

            using (FileReaderWriter reader = new FileReaderWriter(filename, true))
            {
                string line = "";
                bool CheckHeader = false;
                int StartNo = 0;

                int linecount = 0;
                // the first lines are metadata; not relevant for recognition
                // just see the first 500 lines
                while (linecount < 500)
                {
                    try
                    {
                        line = reader.ReadCSVLine();
                    }
                    catch (IOException e)
                    {
                        throw new DataSourceException(e.Message, e);
                    }
                    if (line == null)
                        break;

                    linecount++;

                    if (line.Length > 0 && Char.IsDigit(line[0]))
                        StartNo++;

                    // Header includes "TEXTLIBRARY" on first line of the file
                    if (linecount == 1)
                        CheckHeader = line.ToUpperInvariant().IndexOf(WinCCTLDataSource.HEADER) != -1;

                    // at least two lines have to start with a number
                    if (CheckHeader && StartNo >= 2)
                        return true;
                }
                // second chcek for not detected header but all others.
                if (StartNo < 2)
                    return false;

                return CheckHeader;

            }
        }

        public override ValueValidationType IsValidValue(string column, object value)
        {
            return ValueValidationType.Valid;
        }
    }
}
