/*
 * Reads and writes translations held in the first sheet of a spreadsheet, where row 1 names each
 * column and every later row is one text. Open closes the work stream, opens the spreadsheet and
 * reopens the stream, then GetCultures maps the header names to column indices and registers each
 * culture column. GetTranslations turns rows 2 onward into a cached DataTable in sheet order and
 * builds shared length and font records. SaveTranslations writes the table back row by row into
 * the same cells, so the table's row order must match the sheet's. Edits are tracked by a
 * ColumnChanged handler that flags the row and the source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Telvinia.Data.SpellCheck;
using Telvinia.Globalization;
using Telvinia.IO.Stream;
using Telvinia.Spreadsheet;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;

namespace Telvinia.TE.DataSource
{
    public class SimpleXLSDataSource : FileDataSource
    {
        /// <summary>
        /// Spreadsheet opened by OpenXLS; SaveTranslations closes and reopens it around every
        /// write.
        /// </summary>
        private BaseSpreadsheet m_xlsfile;

        /// <summary>
        /// One-based column indices found in the header row, with -1 marking a column the sheet
        /// lacks. Each optional column adds a field to the table and to the column definitions only
        /// when it is present.
        /// </summary>
        private int m_idcolumn;
        private int m_fontcolumn = -1;
        private int m_fontsizecolumn = -1;
        private int m_maxlencolumn = -1;
        private int m_typecolumn = -1;
        private int m_windowname = -1;

        /// <summary>
        /// Maps each culture read from the header to its one-based column; SaveTranslations writes
        /// only the cultures found here.
        /// </summary>
        private Dictionary<Cul, int> m_culturecolumns = new Dictionary<Cul, int>();

        public SimpleXLSDataSource(string filename)
        {
            Filename = filename;
        }

        #region FileDataSource implementation

        public override bool SupportsWinCCTags
        {
            get { return false; }
        }

        public override ApplicationType ApplicationType
        {
            get { return ApplicationType.SimpleXLS; }
        }

        public override FileType FileType
        {
            get
            {
                return FileType.XLS;
            }
        }

        public override bool CanChangeFonts
        {
            get { return false; }
        }

        public override int MaxCultures
        {
            get { return -1; }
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
        /// Shared by Open and SaveTranslations, so both open the file with the same IsReadOnly
        /// setting.
        /// </summary>
        private void OpenXLS(string filename)
        {
            m_xlsfile = BaseSpreadsheet.OpenOrCreate(filename, false, IsReadOnly);
        }


        /// <summary>
        /// Scans header row 1 from column 1 rightward and stops at the first empty cell or after
        /// column 99, so a gap in the header hides every column to its right. Known keywords set
        /// their index fields, "Ignore" columns are skipped, and any other header is treated as an
        /// IETF culture tag.
        /// </summary>
        private void GetCultures()
        {
            m_idcolumn = -1;

            var sheet = m_xlsfile.Sheets[0];
            for (int i = 1; i < 100; i++)
            {
                if (string.IsNullOrEmpty(sheet.GetValue(1, (uint)i))) break;

                string curculture = sheet.GetValue(1, (uint)i);
                if (curculture == "TextID")
                {
                    m_idcolumn = i;
                }
                else if (curculture == "TextType")
                {
                    m_typecolumn = i;
                }
                else if (curculture == "MaxLength")
                {
                    m_maxlencolumn = i;
                }
                else if (curculture == "Font")
                {
                    m_fontcolumn = i;
                }
                else if (curculture == "FontSize")
                {
                    m_fontsizecolumn = i;
                }
                else if (curculture == "WindowName")
                {
                    m_windowname = i;
                }
                else if (curculture == "Ignore")
                {
                    continue;
                }
                else
                {
                    try
                    {
                        // A tag the culture factory rejects with ArgumentException becomes a
                        // DataSourceException naming the header, which makes Open fail.
                        Cul c = CulFac.FromIETF(curculture, false);
                        // The culture is registered in CulCol under its own name before its column
                        // is recorded, so GetTranslations and GetTranslationColumns reach it
                        // through CulCol.getAllCuls.
                        CulCol.AddInternalCulture(c, c.Name);
                        m_culturecolumns.Add(c, i);
                    }
                    catch (ArgumentException)
                    {
                        throw new DataSourceException("Culture not supported: " + curculture);
                    }
                }
            }
        }

        public override bool Open()
        {
            // Must run first because it supplies the work file name and stream used below.
            base.Open();

            try
            {
                m_workfilestream.Close(); // xls lib needs FileSream, not FileReaderWriter
                OpenXLS(m_workfilename);
                // Reopened after the spreadsheet is loaded so the data source holds the work file
                // again while it stays open.
                m_workfilestream = new FileReaderWriter(m_workfilename, IsReadOnly);
            }
            catch (Exception e)
            {
                // Any failure in the close, open and reopen steps is wrapped, with the cause kept
                // as the inner exception.
                throw new DataSourceException("Error opening file", e);
            }

            // Runs only after the spreadsheet is open, since it reads the header row of the first
            // sheet.
            GetCultures();

            return true;
        }

        /// <summary>
        /// Each DataTable row goes to sheet row 2 plus its table index, so the row order must match
        /// what GetTranslations produced. Cultures without a sheet column are skipped, and
        /// non-culture columns are never written.
        /// </summary>
        protected override void SaveTranslations(object data, List<Cul> cultures)
        {
            if (!(data is DataTable))
            {
                throw new DataSourceException(@"SimpleXLSDataSource: SaveTranslationsTo: Wrong data format.");
            }

            // With no cultures there is nothing to write, and the file is not touched.
            if (cultures.Count == 0) return;

            DataTable dt = (DataTable)data;
            // The work stream and any open spreadsheet handle are closed so OpenXLS can open the
            // file itself again.
            m_workfilestream.Close();
            if (m_xlsfile != null) m_xlsfile.Close();
            OpenXLS(m_workfilename);
            try
            {
                var sheet = m_xlsfile.Sheets[0];

                uint rowindex = 2;
                int translationsave_index = 0;
                
                foreach (DataRow dr in dt.Rows)
                {
                    // Progress in percent from the rows already done; entering the third of four
                    // rows reports 2 * 100 / 4 = 50.
                    ReportProgress(translationsave_index++ * 100 / dt.Rows.Count);

                    for (int i = 0; i < cultures.Count; i++)
                    {
                        if (m_culturecolumns.ContainsKey(cultures[i]))
                        {
                            Cul cul = cultures[i];
                            string newtext = dr[cul.ColNameText].ToString();
                            uint curcol = (uint)m_culturecolumns[cul];
                            // Cells store bare LF line breaks; GetTranslations turns them back
                            // into CRLF on reading.
                            sheet.SetValue(rowindex, curcol, newtext.Replace("\r\n", "\n"));
                        }
                    }
                    rowindex++;
                }

                m_xlsfile.Save();
            }
            finally
            {
                // The spreadsheet is closed even if writing or saving fails.
                m_xlsfile.Close();
            }
            // The work stream is reopened for writing, so the source holds the file again after
            // saving.
            m_workfilestream = new FileReaderWriter(m_workfilename, false);
        }

        public override int GetTextCount()
        {
            // One sheet row is the header, so a sheet with RowCount 11 reports 10 texts.
            return (int)m_xlsfile.Sheets[0].RowCount - 1;
        }

        /// <summary>
        /// Builds the table once and returns the cached instance on later calls. Culture columns
        /// come from CulCol, and optional columns appear only when GetCultures found them.
        /// </summary>
        public override DataTable GetTranslations()
        {
            if (m_tblCache != null) return m_tblCache;

            m_tblCache = Helpers.CreateTranslationDataTable();

            DataRow dr;
            string curvalue;
            DataColumn dc;

            BaseSheet sheet = m_xlsfile.Sheets[0];
            m_tblCache.TableName = @"SimpleXLSDataSource";
            uint maxrow = sheet.RowCount;

            // create columns
            foreach (CultureEntry culentry in CulCol.getAllCuls())
            {
                dc = new DataColumn(culentry.Eff.ColNameText, typeof(string));
                dc.AllowDBNull = false;
                dc.DefaultValue = "";
                m_tblCache.Columns.Add(dc);
            }
            if (m_windowname != -1)
            {
                dc = new DataColumn("WindowName", typeof(string));
                dc.DefaultValue = "";
                m_tblCache.Columns.Add(dc);
            }
            if (m_idcolumn != -1)
            {
                dc = new DataColumn("TextID", typeof(string));
                dc.DefaultValue = "";
                m_tblCache.Columns.Add(dc);
            }
            if (m_typecolumn != -1)
            {
                dc = new DataColumn("TextType", typeof(string));
                dc.DefaultValue = "";
                m_tblCache.Columns.Add(dc);
            }
            if (m_maxlencolumn != -1)
            {
                dc = new DataColumn("LengthRef", typeof(string));
                dc.DefaultValue = "";
                m_tblCache.Columns.Add(dc);

                // Length records are rebuilt on each load and keyed by LengthRef, so rows with
                // identical width, font and size share one record.
                m_lengthinfo = new Dictionary<string, LengthInfo>();
            }

            // Reads rows 2 through RowCount, matching the count from GetTextCount.
            for (uint pos = 2; pos < maxrow+1; pos++)
            {
                dr = Helpers.NewRow(m_tblCache);
                // When m_recovered is set, every loaded row starts out marked as changed.
                if (m_recovered) dr[@"RowChanged_Internal"] = true;

                uint culcounter = 0;
                foreach (CultureEntry culentry in CulCol.getAllCuls())
                {
                    // Cells are looked up by the culture's internal entry, which is the key
                    // GetCultures stored.
                    curvalue = sheet.GetValue(pos, (uint)m_culturecolumns[culentry.Int]);
                    if (curvalue == null) curvalue = "";
                    // Normalizing CRLF to LF first keeps existing pairs from doubling: "a\r\nb"
                    // becomes "a\nb" and then "a\r\nb" again.
                    curvalue = curvalue.Replace("\r\n", "\n").Replace("\n", "\r\n");

                    dr[culentry.Eff.ColNameText] = curvalue;
                    culcounter++;
                }
                if (m_windowname != -1)
                {
                    dr["WindowName"] = sheet.GetValue(pos, (uint)m_windowname);
                }
                if (m_idcolumn != -1)
                {
                    dr["TextID"] = sheet.GetValue(pos, (uint)m_idcolumn);
                }
                if (m_typecolumn != -1)
                {
                    dr["TextType"] = sheet.GetValue(pos, (uint)m_typecolumn);
                }
                // special handling of context information columns
                if (m_maxlencolumn != -1)
                {
                    string maxlen = sheet.GetValue(pos, (uint)m_maxlencolumn);
                    string font = m_fontcolumn != -1 ? sheet.GetValue(pos, (uint)m_fontcolumn) : "";
                    string size = m_fontsizecolumn != -1 ? sheet.GetValue(pos, (uint)m_fontsizecolumn) : "";

                    // The key joins the raw cell strings, so MaxLength "200", Font "Arial" and
                    // FontSize "12" give "200Arial12". A row with all three cells empty gets an
                    // empty LengthRef and no record.
                    string lengthref = maxlen + font + size;
                    if (lengthref != "")
                    {
                        if (!m_lengthinfo.ContainsKey(lengthref))
                        {
                            LengthInfo li = new LengthInfo();
                            li.ID = lengthref;
                            li.MaxChars = 0;
                            li.MaxHeight = 0;
                            li.MaxLines = 0;
                            int maxwidth;
                            // A MaxLength that is not an integer leaves MaxWidth at 0.
                            int.TryParse(maxlen, out maxwidth);
                            li.MaxWidth = maxwidth;
                            if (m_fontinfo == null) m_fontinfo = new Dictionary<string, FontCalc>();
                            int fontsize;
                            // Without a font name, or with a non-integer size, no font measurement
                            // is attached. Otherwise one FontCalcTTF is created per font-and-size
                            // string, such as "Arial12", and reused through m_fontinfo.
                            if (string.IsNullOrEmpty(font) || !int.TryParse(size, out fontsize))
                            {
                                li.Font = null;
                            }
                            else if (!m_fontinfo.ContainsKey(font + size))
                            {
                                li.Font = new FontCalcTTF(font + size, font, fontsize);
                                m_fontinfo.Add(font + size, li.Font);
                            }
                            else
                            {
                                li.Font = m_fontinfo[font + size];
                            }
                            m_lengthinfo.Add(lengthref, li);
                        }
                        dr["LengthRef"] = lengthref;
                    }
                    else
                    {
                        dr["LengthRef"] = "";
                    }
                }

                m_tblCache.Rows.Add(dr);
                // Progress from the sheet row number; row 2 of 11 reports 200 / 11 = 18.
                ReportProgress((int)(pos * 100) / (int)maxrow);
            }

            // Changes are accepted and the handler attached only after loading, so filling the
            // table marks nothing as edited.
            m_tblCache.AcceptChanges();
            m_tblCache.ColumnChanged += HandleColumnChanged;

            return m_tblCache;
        }

        /// <summary>
        /// Flags the edited row and the whole source as changed. Returning early on the two
        /// internal flag columns also stops the handler's own write to RowChanged_Internal from
        /// re-entering it endlessly.
        /// </summary>
        private void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // if row has been changed (not the metarow), set changed flag
            if (e.Column.ColumnName == @"RowChanged_Internal" ||
                e.Column.ColumnName == @"RowNew_Internal") return;

            e.Row[@"RowChanged_Internal"] = true;
            HasChanged = true;

            OnDataSourceChanged();
        }

        /// <summary>
        /// Describes each table column for display. Internal fields from Constants are hidden and
        /// read-only except RowChanged_Internal, and culture columns are editable. TextID,
        /// WindowName and TextType are visible but read-only, LengthRef is read-only and hidden,
        /// and each of these appears only when its sheet column exists.
        /// </summary>
        public override DataTable GetTranslationColumns()
        {
            var coldef = new DataTable();

            foreach (var fielddef in Constants.FIELDS_COLDEF)
            {
                coldef.Columns.Add(fielddef.name, fielddef.type);
            }

            DataRow dr;

            foreach (var fielddef in Constants.FIELDS_TRANSLATION)
            {
                dr = coldef.NewRow();
                dr["columnname"] = fielddef.name;
                dr["sourcetable"] = @"SimpleXLSDataSource";
                dr["columntype"] = fielddef.type;
                dr["defaultvalue"] = fielddef.defaultvalue;
                if (fielddef.name != @"RowChanged_Internal") dr["readonly"] = true;
                else dr["readonly"] = false;
                dr["displayname"] = fielddef.name; // displayname = columnname
                dr["visible"] = false;
                dr["xmlexportfield"] = fielddef.name; // xmlexportfield = columnname
                dr["isinternal"] = fielddef.isinternal;
                dr["isunique"] = fielddef.isunique;
                coldef.Rows.Add(dr);
            }

            foreach (var culentry in CulCol.getAllCuls())
            {
                dr = coldef.NewRow();
                dr["columnname"] = culentry.Eff.ColNameText;
                dr["sourcetable"] = @"SimpleXLSDataSource";
                dr["columntype"] = typeof(string);
                dr["readonly"] = false;
                dr["displayname"] = culentry.EffDispName;
                dr["visible"] = false;
                dr["defaultvalue"] = @"";
                dr["xmlexportfield"] = "";
                dr["isinternal"] = false;
                dr["isunique"] = false;
                coldef.Rows.Add(dr);
            }

            if (m_idcolumn != -1)
            {
                dr = coldef.NewRow();
                dr["columnname"] = @"TextID";
                dr["sourcetable"] = @"SimpleXLSDataSource";
                dr["columntype"] = typeof(string);
                dr["readonly"] = true;
                dr["displayname"] = "TextID";
                dr["visible"] = true;
                dr["defaultvalue"] = @"";
                dr["xmlexportfield"] = "";
                dr["isinternal"] = false;
                dr["isunique"] = false;
                coldef.Rows.Add(dr);
            }
            if (m_windowname != -1)
            {
                dr = coldef.NewRow();
                dr["columnname"] = @"WindowName";
                dr["sourcetable"] = @"SimpleXLSDataSource";
                dr["columntype"] = typeof(string);
                dr["readonly"] = true;
                dr["displayname"] = "WindowName";
                dr["visible"] = true;
                dr["defaultvalue"] = @"";
                dr["xmlexportfield"] = "";
                dr["isinternal"] = false;
                dr["isunique"] = false;
                coldef.Rows.Add(dr);
            }
            if (m_typecolumn != -1)
            {
                dr = coldef.NewRow();
                dr["columnname"] = @"TextType";
                dr["sourcetable"] = @"SimpleXLSDataSource";
                dr["columntype"] = typeof(string);
                dr["readonly"] = true;
                dr["displayname"] = "TextType";
                dr["visible"] = true;
                dr["defaultvalue"] = @"";
                dr["xmlexportfield"] = "";
                dr["isinternal"] = false;
                dr["isunique"] = false;
                coldef.Rows.Add(dr);
            }
            if (m_maxlencolumn != -1)
            {
                dr = coldef.NewRow();
                dr["columnname"] = @"LengthRef";
                dr["sourcetable"] = @"SimpleXLSDataSource";
                dr["columntype"] = typeof(string);
                dr["readonly"] = true;
                dr["displayname"] = "LengthRef";
                dr["visible"] = false;
                dr["defaultvalue"] = @"";
                dr["xmlexportfield"] = "";
                dr["isinternal"] = false;
                dr["isunique"] = false;
                coldef.Rows.Add(dr);
            }

            return coldef;
        }

        /// <summary>
        /// Every value is accepted; no per-column check is made.
        /// </summary>
        public override ValueValidationType IsValidValue(string column, object value)
        {
            return ValueValidationType.Valid;
        }

        /// <summary>
        /// classmethod - check if a given file is a SimpleXLS file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool SupportsFormat(string filename)
        {
            BaseSpreadsheet spreadsheet = null;

            FileStream fsbintest;
            try
            {
                // FileShare.None fails when another handle holds the file, and that case throws
                // instead of returning false.
                fsbintest = File.Open(filename,
                                                   FileMode.Open,
                                                   FileAccess.Read,
                                                   FileShare.None);
            }
            catch (Exception)
            {
                throw new DataSourceException("File cannot be read as it is already opened.");
            }
            fsbintest.Close();

            // try to open and parse
            try
            {
                spreadsheet = Telvinia.Spreadsheet.BaseSpreadsheet.OpenOrCreate(filename, false, true);
                // A header row alone is not enough; at least one text row is required.
                if (spreadsheet.Sheets[0].RowCount < 2) return false;
            }
            catch (Exception)
            {
                // Any error while parsing means the file is not treated as this format.
                return false;
            }
            finally
            {
                if (spreadsheet != null) spreadsheet.Close();
            }

            return true;
        }
        
        #endregion
    }
}
