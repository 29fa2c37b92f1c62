/*
 * Reads and writes a translation spreadsheet in XLS form: the first sheet holds header rows,
 * language codes in row 2, and then one content row per text with one column per culture. Open
 * scans column 1 for header markers to find the first content row and an optional maximum-length
 * line, then registers the cultures from row 2. GetTranslations loads the content rows into a
 * cached DataTable whose edits are flagged through HandleColumnChanged. SaveTranslations rebuilds
 * the sheet from the original cells plus the flagged rows. Open, GetTextCount, GetTranslations and
 * SaveTranslations each close m_workfilestream, open the workbook, and recreate the stream
 * afterwards; the others depend on m_contentstart and the cultures that Open sets.
 */
#region using

using Telvinia.TE.Components;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Telvinia.Globalization;
using Telvinia.TE.Forms;
using Telvinia.IO.Stream;
using Telvinia.Diagnostics;
using Telvinia.Spreadsheet;

#endregion using

namespace Telvinia.TE.DataSource
{
    public class WinCCFlex2005XLSDataSource : FileDataSource
    {
        #region Fields
        /// <summary>
        /// Length rule id, "maxchars" followed by the number from a maximum-length header line; an
        /// empty value means no such line was found, and then no LengthRef column is created in
        /// GetTranslations or GetTranslationColumns.
        /// </summary>
        private string m_lenref = "";
        /// <summary>
        /// One-based row of the first content row, set by Open; header rows lie above it.
        /// </summary>
        private uint m_contentstart;
        /// <summary>
        /// Workbook opened by OpenXLS and closed by CloseXLS; it is only usable between those two
        /// calls.
        /// </summary>
        private XLSSpreadsheet m_xlsfile;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Only stores the name; nothing is read until Open.
        /// </summary>
        public WinCCFlex2005XLSDataSource(string filename)
        {
            Filename = filename;
        }
        #endregion Constructor

        #region Properties

        public override bool SupportsWinCCTags
        {
            get { return true; }
        }
        public override ApplicationType ApplicationType
        {
            get { return ApplicationType.WinCCFlex2005; }
        }

        public override FileType FileType
        {
            get { return FileType.XLS; }
        }

        public override bool CanChangeFonts
        {
            get { return false; }
        }

        /// <summary>
        /// Upper bound on the culture columns GetCultures reads from row 2.
        /// </summary>
        public override int MaxCultures
        {
            get { return 3; }
        }
        public override bool CanAddNewRecords
        { get { return false; } }

        public override bool SupportsContextInformation
        { get { return false; } }
        #endregion Properties

        #region Implementation of abstract methods/properties

        #region Private Methods

        private void OpenXLS(string filename)
        {
            m_xlsfile = new XLSSpreadsheet(filename);
        }

        private void CloseXLS()
        {
            m_xlsfile.Close();
        }


        /// <summary>
        /// Each row 2 cell is split on spaces: the first token, quotes removed, has the form
        /// number(number), and the second token is the culture name. For example, a first token
        /// 1031(7) gives lngid 1031 and stdid 7. Columns 1 and 2 are always read; column 3 is read
        /// only when its cell is non-empty, and column 4 would exceed MaxCultures. A parse failure
        /// is not caught here and surfaces through Open.
        /// </summary>
        private void GetCultures()
        {
            BaseSheet sheet = m_xlsfile.Sheets[0];
            string[] cultval = null;
            int lngid;
            int stdid;

            // two language columns, and a third one up to MaxCultures when it is filled
            for (uint i = 1; i < 3 || (i <= MaxCultures && !String.IsNullOrEmpty(sheet.GetValue(2, i))); i++)
            {
                cultval = sheet.GetValue(2, i).Trim().Split(new char[] { ' ' });
                lngid = Convert.ToInt32(cultval[0].Replace("\"", "").Split(new char[] { '(' })[0]);
                string m2 = cultval[0].Replace("\"", "").Split(new char[] { '(' })[1];
                stdid = Convert.ToInt32(m2.Split(new char[] { ')' })[0]);
                try
                {
                    // An ArgumentException from building the culture is reported as an unsupported
                    // culture, naming the second token.
                    Cul x = CulFac.FromLng_Reg(lngid, stdid, false).CreateSafeCulture;
                    try
                    {
                        // An ArgumentException here means this culture was already added, so it is
                        // reported as duplicate cultures instead.
                        CulCol.AddInternalCulture(x, cultval[1]);
                    }
                    catch (ArgumentException)
                    {
                        throw new DataSourceException(String.Format(LanguageTexts.DefaultTexts.GetText("error.SameCultures")));
                    }
                }
                catch (ArgumentException ex)
                {
                    throw new DataSourceException(String.Format(LanguageTexts.DefaultTexts.GetText("error.CultureNotSupported"), cultval[1]), ex);
                }
            }
        }
        /// <summary>
        /// Finds the last non-empty cell in row 2 among columns 1 to 220, assuming filled cells run
        /// contiguously from column 1. With columns 1 to 3 filled, mid goes 110, 55, 27, 13, 6 (all
        /// empty, shrinking r to 5) and then 3, which is filled while column 4 is empty, so 3 is
        /// returned. The result is 0 when column 1 is empty.
        /// </summary>
        uint GetMaxCols(BaseSheet sheet)
        {
            //binary search
            uint l = 1;
            uint r = 220;
            while (l <= r)
            {
                uint mid = l + (r - l) / 2;

                string m = sheet.GetValue(2, mid);
                if (!String.IsNullOrEmpty(m))
                {
                    if (String.IsNullOrEmpty(sheet.GetValue(2, mid + 1)))
                    {
                        return mid;
                    }
                    else
                    {
                        l = mid + 1;
                    }
                }
                else
                {
                    r = mid - 1;
                }
            }
            return 0;
        }

        public override bool Open()
        {
            // The work file stream is closed first so the spreadsheet library can open the same
            // file.
            base.Open();
            try
            {
                m_workfilestream.Close();
                OpenXLS(m_workfilename);
                var sheet = m_xlsfile.Sheets[0];
                uint i = 1;

                // The maximum-length line may be written in German or in English; the second
                // pattern is tried only when the first fails.
                Regex maxlendel = new System.Text.RegularExpressions.Regex(@"//Maximale Textlänge: (\d+) Zeichen", RegexOptions.None);
                Regex maxlendel2 = new System.Text.RegularExpressions.Regex(@"//Maximum text length: (\d+) characters", RegexOptions.None);

                while (i <= sheet.RowCount)
                {
                    string m = sheet.GetValue(i, 1);
                    Match a = maxlendel.Match(m);
                    if (!a.Success)
                    {
                        a = maxlendel2.Match(m);
                    }
                    if (a.Success)
                    {
                        int maxlen = int.Parse(a.Groups[1].Value);
                        // The dictionary is recreated on each match, so when several length lines
                        // exist only the last one is kept.
                        this.m_lengthinfo = new Dictionary<string, LengthInfo>();
                        m_lenref = string.Format("maxchars{0}", maxlen);
                        LengthInfo l = new LengthInfo();
                        l.ID = m_lenref;
                        l.MaxChars = maxlen; // default
                        m_lengthinfo.Add(m_lenref, l);

                        i++;

                    }
                    else if (m.StartsWith("//") || m.StartsWith("$_Typ"))
                    {
                        i++;
                    }
                    else if (m.StartsWith("$_Languages"))
                    {
                        // Skips the marker row and the row after it, which holds the language
                        // codes that GetCultures reads from row 2.
                        i += 2;
                    }
                    else
                    {
                        m_contentstart = i;
                        break;
                    }

                }
                // After the loop, i is the first row that matched no header rule, or RowCount + 1
                // when every row was a header row.
                m_contentstart = i;
                GetCultures();
                CloseXLS();
                m_workfilestream = new FileReaderWriter(m_workfilename, IsReadOnly);
            }
            catch (Exception e)
            {
                // Any failure, including bad culture cells, is rethrown as a DataSourceException
                // with the original as inner exception.
                throw new DataSourceException("Error opening xls file", e);
            }
            return true;
        }

        /// <summary>
        /// A second workbook object is opened on the same file: cells are read from m_xlsfile and
        /// written into wb, which is then saved. The DataTable rows are written in order starting
        /// at m_contentstart, so they must match the sheet rows as loaded by GetTranslations. An
        /// empty culture list returns before the file or stream is touched.
        /// </summary>
        protected override void SaveTranslations(Object data, List<Cul> cultures)
        {
            if (!(data is DataTable))
            {
                throw new DataSourceException("WinCCFlex2005XLSDataSource: SaveTranslationsTo: Wrong data format.");
            }
            if (cultures.Count == 0)
            {
                return;
            }
            DataTable oSourceTable = (DataTable)data;
            m_workfilestream.Close();
            OpenXLS(m_workfilename);
            XLSSpreadsheet wb = new XLSSpreadsheet(m_workfilename);
            BaseSheet outsheet = wb.Sheets[0];
            BaseSheet insheet = m_xlsfile.Sheets[0];

            UInt32 rows = insheet.RowCount;
            UInt32 cols = GetMaxCols(insheet);

            UInt32 row = 0;
            UInt32 col = 0;

            string val;

            //=========================================
            //write header
            //===============
            List<CInfo> Cinfo = new List<CInfo>();
            // One entry per culture in CulCol order, so an entry's list position equals its sheet
            // column minus one; pos -1 marks a culture that was not selected for saving.
            foreach (CultureEntry ce in CulCol.getAllCuls())
            {
                if (cultures.Contains(ce.Int) || cultures.Contains(ce.Eff))
                {
                    Cinfo.Add(new CInfo(ce, CulCol.GetIntIndex(ce)));
                }
                else
                {
                    Cinfo.Add(new CInfo(ce, -1));
                }

            }

            if (!insheet.Name.Equals(outsheet.Name))
            {
                outsheet.Name = insheet.Name;
            }
            // Header rows above the content are copied cell by cell over the full width found by
            // GetMaxCols.
            for (row = 1; row < m_contentstart; row++)
            {
                for (col = 1; col < cols + 1; col++)
                {
                    val = insheet.GetValue(row, col);
                    if (val != null)
                    {
                        outsheet.SetValue(row, col, val);
                    }
                }
            }
            //=========================================
            row = m_contentstart;
            int crow = 0;

            int dlen = oSourceTable.Rows.Count;
            foreach (DataRow item in oSourceTable.Rows)
            {
                // Progress is computed before the row is written; for 4 rows it reports 25, 50, 75
                // and 100. The loop body never runs for an empty table, so dlen is never used as a
                // divisor when it is zero.
                ReportProgress((++crow * 100) / dlen);
                {
                    // Rows not flagged by HandleColumnChanged keep the file's original culture
                    // cells unchanged.
                    if ((bool)item["RowChanged_Internal"] == false)
                    {
                        for (col = 0; col < CulCol.Count; col++)
                        {
                            val = insheet.GetValue(row, col + 1);
                            if (val != null)
                            {
                                outsheet.SetValue(row, col + 1, val);
                            }
                        }
                    }
                    else
                    {
                        // write new data
                        col = 0;
                        foreach (CInfo ci in Cinfo)
                        {
                            if (ci.pos != -1)
                            {
                                string txt = item[ci.culture.GetEffColName()].ToString();
                                //write culX
                                outsheet.SetValue(row, col + 1, txt.Replace("\r\n", "\n"));
                            }
                            else
                            {
                                // Cultures that were not selected keep their original cell value,
                                // even in changed rows.
                                val = insheet.GetValue(row, col + 1);
                                outsheet.SetValue(row, col + 1, val);
                            }
                            col += 1;
                        }
                    }


                }
                row += 1;
            }
            //=========================================
            //write trailing stuff

            for (row = m_contentstart + 1; row < rows + 1; row++)
            {
                // Columns to the right of the culture columns, up to the header width, are copied
                // from the original sheet.
                for (col = (UInt32)(CulCol.Count + 1); col < cols + 1; col++)
                {
                    val = insheet.GetValue(row, col);
                    if (val != null)
                    {
                        outsheet.SetValue(row, col, val);
                    }
                }
            }
            //=========================================
            //save
            wb.Save();
            wb.Close();
            outsheet = null;
            insheet = null;
            wb = null;
            //========
            CloseXLS();


            // The stream is reopened with a read-only flag of false, regardless of IsReadOnly.
            m_workfilestream = new FileReaderWriter(m_workfilename, false);
        }

        public override int GetTextCount()
        {
            m_workfilestream.Close();
            try
            {

                OpenXLS(m_workfilename);
                // Counts the rows from m_contentstart to the last row inclusive, matching the
                // range GetTranslations loads; RowCount 10 with content starting at row 4 gives 7.
                int count = (int)(m_xlsfile.Sheets[0].RowCount - m_contentstart) + 1;
                CloseXLS();
                return count;
            }
            finally
            {
                // The stream is recreated even when opening or reading the workbook throws.
                m_workfilestream = new FileReaderWriter(m_workfilename, IsReadOnly);
            }
        }

        public override DataTable GetTranslations()
        {
            // Later calls return the same table, including any unsaved edits, without rereading
            // the file.
            if (m_tblCache != null)
            {
                return m_tblCache;
            }
            m_tblCache = Helpers.CreateTranslationDataTable();
            m_workfilestream.Close();
            OpenXLS(m_workfilename);
            // The stream is recreated right away, so the error path below only has to close the
            // workbook.
            m_workfilestream = new FileReaderWriter(m_workfilename, IsReadOnly);


            DataRow row;
            string val;
            DataColumn column;
            var tmpwb = m_xlsfile.Sheets[0];

            m_tblCache.TableName = "WinCCFlex2005XLSDataSource";
            UInt32 rows = tmpwb.RowCount;

            foreach (CultureEntry CE in CulCol.getAllCuls())
            {
                column = new DataColumn(CE.GetEffColName(), typeof(string));
                column.AllowDBNull = false;
                column.DefaultValue = "";
                m_tblCache.Columns.Add(column);
            }
            if (m_lenref != "")
            {
                column = new DataColumn("LengthRef", typeof(string));
                column.DefaultValue = "";
                m_tblCache.Columns.Add(column);
            }

            // Each sheet row from m_contentstart to the last row becomes one table row, reading
            // column cnum + 1 for the culture at position cnum in CulCol order.
            for (UInt32 rnum = m_contentstart; rnum < rows + 1; rnum++)
            {
                row = Helpers.NewRow(m_tblCache);
                // After recovery, every row is marked changed so that the next save rewrites all
                // of them.
                if (m_recovered)
                {
                    row["RowChanged_Internal"] = true;
                }
                UInt32 cnum = 0;
                foreach (CultureEntry ce in CulCol.getAllCuls())
                {
                    val = tmpwb.GetValue(rnum, cnum + 1);
                    if (val == null)
                    {
                        val = "";
                    }
                    //add data
                    val = val.Replace("\r\n", "\n").Replace("\n", "\r\n");
                    if (!StringOps.CheckWinCCFlexXMLConformance(val))
                    {
                        // On a nonconforming cell, the cache is discarded so that the next call
                        // rereads the file; the error names the row, the column and the value.
                        CloseXLS();
                        m_tblCache = null;
                        throw new DataSourceException(String.Format(LanguageTexts.DefaultTexts.GetText("WinCCFlex.InvalidXLSXML"), rnum, cnum + 1, val));
                    }
                    row[ce.Eff.ColNameText] = val;
                    // Only the first culture column decides whether a row gets the Text content
                    // type.
                    if (cnum == 0 && val.StartsWith("<text>") && val.EndsWith("</text>"))
                    {
                        row["contenttype"] = TEContentTypes.Text.ToString();
                    }
                    cnum += 1;
                }
                if (m_lenref != "")
                {
                    row["LengthRef"] = m_lenref;
                }
                m_tblCache.Rows.Add(row);
                // With 10 rows, the progress for row 4 is 40, and the last row reports 100.
                ReportProgress((int)(rnum * 100) / (int)rows);
            }
            tmpwb = null;
            // Changes are accepted before the handler is attached, so filling the table does not
            // flag any row as changed.
            m_tblCache.AcceptChanges();
            m_tblCache.ColumnChanged += HandleColumnChanged;
            CloseXLS();

            return m_tblCache;
        }

        /// <summary>
        /// Flags the edited row so that SaveTranslations writes it, and marks the source as
        /// changed.
        /// </summary>
        private void HandleColumnChanged(System.Object sender, System.Data.DataColumnChangeEventArgs e)
        {
            if (e.Row.RowState == System.Data.DataRowState.Deleted)
            {
                throw new NotSupportedException("row deletion is not supported."); // this cannot work because we lose information in the save process.
            }

            if (e.Column.ColumnName == "RowChanged_Internal" || e.Column.ColumnName == "RowNew_Internal")
            {
                // Setting RowChanged_Internal below raises this event again; returning early here
                // stops that from recursing.
                return;
            }
            e.Row["RowChanged_Internal"] = true;
            HasChanged = true;
            OnDataSourceChanged();
        }

        /// <summary>
        /// Builds the column description table: of the fixed fields, only RowChanged_Internal is
        /// writable and only lineno is visible. Culture columns are writable but hidden and use the
        /// culture display name. LengthRef is added read-only only when Open found a length line.
        /// </summary>
        public override DataTable GetTranslationColumns()
        {
            DataRow row;
            DataTable otbl = new DataTable();
            foreach (Constants.FieldDef fd in Constants.FIELDS_COLDEF)
            {
                otbl.Columns.Add(fd.name, fd.type);
            }

            foreach (Constants.FieldDef fd in Constants.FIELDS_TRANSLATION)
            {
                row = otbl.NewRow();
                row["columnname"] = fd.name;
                row["sourcetable"] = "WinCCFlex2005XLSDataSource";
                row["columntype"] = fd.type;
                row["defaultvalue"] = fd.defaultvalue;
                if (fd.name != "RowChanged_Internal")
                {
                    row["readonly"] = true;
                }
                else
                {
                    row["readonly"] = false;
                }
                row["displayname"] = fd.name;
                if (fd.name == "lineno")
                {
                    row["visible"] = true;
                }
                else
                {
                    row["visible"] = false;
                }
                row["xmlexportfield"] = fd.name;
                row["isinternal"] = fd.isinternal;
                row["isunique"] = fd.isunique;
                otbl.Rows.Add(row);
            }

            foreach (CultureEntry ce in CulCol.getAllCuls())
            {
                row = otbl.NewRow();
                row["columnname"] = ce.GetEffColName();
                row["sourcetable"] = "WinCCFlex2005XLSDataSource";
                row["columntype"] = typeof(string);
                row["readonly"] = false;
                row["displayname"] = ce.EffDispName;
                row["visible"] = false;
                row["defaultvalue"] = "";
                row["xmlexportfield"] = "";
                row["isinternal"] = false;
                row["isunique"] = false;
                otbl.Rows.Add(row);
            }
            if (m_lenref != "")
            {
                row = otbl.NewRow();
                row["columnname"] = "LengthRef";
                row["sourcetable"] = "WinCCFlex2005XLSDataSource";
                row["columntype"] = typeof(string);
                row["readonly"] = true;
                row["displayname"] = "LengthRef";
                row["visible"] = false;
                row["defaultvalue"] = "";
                row["xmlexportfield"] = "";
                row["isinternal"] = false;
                row["isunique"] = false;
                otbl.Rows.Add(row);
            }
            return otbl;
        }



        #endregion

        #region static methods

        /// <summary>
        /// The file is first opened with FileShare.None, so a file that is in use elsewhere throws
        /// a DataSourceException instead of returning false. A file the spreadsheet library cannot
        /// open returns false. Otherwise the sheet must have more than 4 rows, "$_Languages" in
        /// cell A1 and a value starting with "$_Typ" in cell A3.
        /// </summary>
        public static bool SupportsFormat(string filename)
        {
            XLSSpreadsheet wb;
            BaseSheet tmpsheet;

            bool dfound = false;
            FileStream fs;
            try
            {
                fs = File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.None);
            }
            catch (Exception)
            {
                throw new DataSourceException("File cannot be read as it is already opened.");
            }
            fs.Close();
            try
            {
                wb = new XLSSpreadsheet(filename);
            }
            catch (Exception)
            {
                return false;
            }
            tmpsheet = wb.Sheets[0];

            if (tmpsheet.RowCount > 4)
            {
                string val = tmpsheet.GetValue(1, 1).Trim();
                if (val == "$_Languages")
                {
                    val = tmpsheet.GetValue(3, 1).Trim();
                    dfound = val.StartsWith("$_Typ");
                }
            }

            wb.Close();
            return dfound;
        }
        #endregion static methods


        /// <summary>
        /// Every value is accepted for every column.
        /// </summary>
        public override ValueValidationType IsValidValue(string column, object value)
        {
            return ValueValidationType.Valid;
        }

        #endregion Implementation of abstract methods/properties
    }
}
