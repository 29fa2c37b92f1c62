using System;
using System.Collections.Generic;
using System.Data;
using Telvinia.Data;
using Telvinia.Data.SpellCheck;
using Telvinia.Diagnostics;
using Telvinia.TE.Forms;
using System.Windows.Forms;

using Telvinia.IO.Stream;
using Telvinia.TE.Components;
using Telvinia.Globalization;
using static Telvinia.Globalization.LanguageTexts;
using Telvinia.TE.XML;

namespace Telvinia.TE.DataSource
{
    public class EPlan5DataSource : FileDataSource
    {
        public EPlan5DataSource(string filename)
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
                return ApplicationType.EPlan5;
            }
        }
        /// <summary>
        /// What backup file should be used to recover?
        /// </summary>
        public override FileType FileType
        {
            get
            {
                return FileType.EPLAN5;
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
                return -1;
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

            List<CultureEntry> cultures = new List<CultureEntry>(); // order is important; use ArrayList/List
            m_workfilestream.Seek(0, System.IO.SeekOrigin.Begin);
            line = m_workfilestream.ReadCSVLine();
            String[] availcultures = Helpers.SplitCSVLine(line, ',');
            foreach (String avcul in availcultures)
            {
                string culstr = avcul.Trim('"');
                String[] entry = culstr.Split(':');

                Cul tmpcul = Cul.InvariantCulture;
                switch (entry[1].Trim())
                {
                    case "deutsch":
                        tmpcul = CulFac.FromIETF("de-DE");
                        break;
                    case "englisch":
                        tmpcul = CulFac.FromIETF("en-GB");
                        break;
                    case "russisch":
                        tmpcul = CulFac.FromIETF("ru-RU");
                        break;
                }
                try
                {
                    CulCol.AddInternalCulture(tmpcul, entry[1].Trim());
                }
                catch (System.ArgumentException)
                {
                    throw new DataSourceException(string.Format(LanguageTexts.DefaultTexts.GetText("error.SameCultures")));
                }
            }
        }
        /// <summary>
        /// Open the data source.
        /// </summary>
        /// <returns>Success</returns>
        public override bool Open()
        {
            base.Open();
            GetCultures();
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
                throw new DataSourceException("EPlan5DataSource: SaveTranslationsTo: Wrong data format.");
            }
            DataTable source = (DataTable)data;

            if (cultures.Count == 0)
                return;

            string line;
            DataRow row;
            int n = 0;

            string[] Fields;

            // which cultures are in/out ?
            List<CInfo> allculs = new List<CInfo>();

            foreach (CultureEntry ent in CulCol.getAllCuls())
            {
                if (cultures.Contains(ent.Int) || cultures.Contains(ent.Eff))
                    allculs.Add(new CInfo(ent, CulCol.GetIntIndex(ent)));
                else
                    allculs.Add(new CInfo(ent, -1));
            }

            // ready to make a new output file
            m_filestream.Seek(0, System.IO.SeekOrigin.Begin);

            m_workfilestream.Seek(0, System.IO.SeekOrigin.Begin);
            m_workfilestream.SetLength(0);

            // Header-Line
            m_workfilestream.WriteLine(m_filestream.ReadCSVLine());

            try
            {
                while ((line = m_filestream.ReadCSVLine()) != null)
                {
                    // ready to do progress bar
                    ReportProgress(Convert.ToInt32((m_filestream.Position * 100) / m_filestream.Length));

                    row = source.Rows[n++];

                    if (((bool)row[Constants.FIELD_TRANSLATION_CHANGED]) == false)
                    {
                        // simply keep the original line
                        m_workfilestream.WriteLine(line);
                        continue;
                    }

                    // changed line.. re-build the strings
                    Fields = Helpers.SplitCSVLine(line, ',');

                    // deal with cultures
                    int cn = 0;
                    foreach (CInfo info in allculs)
                    {
                        if (info.pos != -1)
                        {
                            String str = row[info.culture.Eff.ColNameText].ToString();
                           
                            Fields[cn] = StringConvert.FromUnicode(str, info.culture.EffOEMCodePage);
                        }
                        cn++;
                    }
                    // write the new line
                    m_workfilestream.WriteLine(Helpers.BuildCSVLine(Fields, ',', true, false));
                }
            }
            catch (System.IO.IOException e)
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
            m_workfilestream.Seek(0, System.IO.SeekOrigin.Begin);

            string[] Fields = null;

            try
            {
                // get REF-header
                m_workfilestream.ReadCSVLine();
            }
            catch (System.IO.IOException e)
            {
                throw new DataSourceException(e.Message, e);
            }

            string line = m_workfilestream.ReadCSVLine();
            Fields = Helpers.SplitCSVLine(line, ',');            

            int count = 0;
            while (Fields != null)
            {
                count++;

                line = m_workfilestream.ReadCSVLine();
                if (line == null)
                    break;
                // ready to do progress bar
                ReportProgress(Convert.ToInt32((m_workfilestream.Position * 100) / m_workfilestream.Length));
                Fields = Helpers.SplitCSVLine(line, ',');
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

            m_tblCache.TableName = "EPlan5DataSource";

            // when is null; CulCol != initiated
            foreach (CultureEntry ent in CulCol.getAllCuls())
            {
                DataColumn columndecl = new DataColumn(ent.Eff.ColNameText, typeof(string));
                columndecl.AllowDBNull = false;
                columndecl.DefaultValue = "";

                m_tblCache.Columns.Add(columndecl);
            }
            m_workfilestream.Seek(0, System.IO.SeekOrigin.Begin);

            string[] Fields = null;

            try
            {
                // get away header not in translations
                m_workfilestream.ReadCSVLine();
            }
            catch (System.IO.IOException e)
            {
                throw new DataSourceException(e.Message, e);
            }
            DataRow newrow;

            // read all records into a datatable
            string line = m_workfilestream.ReadCSVLine();
            Fields = Helpers.SplitCSVLine(line, ',');

            while (Fields != null)
            {
                newrow = Helpers.NewRow(m_tblCache);

                if (m_recovered)
                    newrow[Constants.FIELD_TRANSLATION_CHANGED] = true;

                int cn = 0;
                foreach (CultureEntry ent in CulCol.getAllCuls())
                {
                    newrow[ent.Eff.ColNameText] = StringConvert.ToUnicode(Fields[cn].Trim('"'), ent.EffOEMCodePage);
                    cn++;
                }
                m_tblCache.Rows.Add(newrow);

                line = m_workfilestream.ReadCSVLine();
                if (line == null)
                    break;

                Fields = Helpers.SplitCSVLine(line, ',');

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
                row["sourcetable"] = "EPlan5DataSource";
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

            // cultures are defined by the data table itself.
            foreach (CultureEntry ent in CulCol.getAllCuls())
            {
                row = descriptions.NewRow();
                row["columnname"] = ent.Eff.ColNameText;
                row["sourcetable"] = "EPlan5DataSource";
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
            // eplan;draw -> multiple column

            // header contains ':' in every column
            using (FileReaderWriter reader = new FileReaderWriter(filename, true))
            {
                string line = "";

                try
                {
                    line = reader.ReadCSVLine();
                }
                catch (System.IO.IOException e)
                {
                    throw new DataSourceException(e.Message, e);
                }
                if (line == null)
                    return false;

                string[] Fields = Helpers.SplitCSVLine(line, ',');

                foreach (string field in Fields)
                {
                    string[] items = field.Split(':');
                    if (items.Length != 2)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override ValueValidationType IsValidValue(string column, object value)
        {
            return ValueValidationType.Valid;
        }
    }
}
