/*
 * Reads and writes translation texts in separated-text exports, where lines wrapped in angle
 * brackets are section markers and rows starting with "Object" or "TextId" are column headers.
 * Open reads the first line to choose between two field layouts, then finds the separator, then
 * loads cultures from a sibling language file; each step needs the one before it. GetTranslations
 * turns every other line into one DataTable row in file order. SaveTranslations rebuilds the work
 * file from m_filestream, consuming table rows in that same order and rewriting only rows flagged
 * as changed, and ChangeFonts copies the work file back into m_filestream with new font names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Data;
using Telvinia.Data.SpellCheck;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource
{
    using IO.Stream;
    using TE.Components;

    /// <summary>
    /// Datasource to manage WinCC 7.0 _pdl and the _fpt file
    /// </summary>
    public class WinCC7DataSource : FileDataSource
    {
        // separator for __pdl files
        char m_separator;

        // is this a global pdl
        bool m_ispdl;

        #region ** interface FileDataSource **

        public WinCC7DataSource(string filename)
        {
            Filename = filename;
        }

        public override bool SupportsWinCCTags
        {
            get { return true; }
        }

        /// <summary>
        /// SaveAs is not supported
        /// </summary>
        public override bool CanSaveAs
        {
            get { return false; }
        }

        public override ApplicationType ApplicationType
        {
            get { return ApplicationType.WinCC7; }
        }

        public override FileType FileType
        {
            get
            {
                // The comparison is case-sensitive, so ".CSV" yields FileType.Unknown, and Open
                // then probes the separator from the content, as it does for ".csv".
                if (Path.GetExtension(Filename).Equals(".csv")) return FileType.CSV;
                if (Path.GetExtension(Filename).Equals(".txt")) return FileType.TXT;
                return FileType.Unknown;
            }
        }

        public override int MaxCultures
        {
            get { return 3; }
        }


        public override bool CanAddNewRecords
        {
            get { return false; }
        }


        public override bool CanChangeFonts
        {
            get
            {
                // Only the pdl layout carries font fields, so fonts can change only when the
                // header marked the file that way.
                if (m_ispdl) return true;
                return false;
            }
        }

        public override bool SupportsContextInformation
        {
            get { return false; }
        }

        /// <summary>
        /// Skips the first line, which is the angle-bracket marker, and inspects the second. A
        /// semicolon wins over a comma, so a line containing both is read as semicolon-separated; a
        /// line with neither throws.
        /// </summary>
        char GetSeparator()
        {
            m_workfilestream.Seek(0, SeekOrigin.Begin);

            string line = m_workfilestream.ReadLine();
            line = m_workfilestream.ReadLine();

            if (line.Contains(";")) return ';';
            else if (line.Contains(",")) return ',';

            throw new DataSourceException("WinCC7DataSource: separator could not be determined.");
        }

        /// <summary>
        /// Finds the language file by stripping one trailing "_" segment at a time and checking for
        /// name + "_Languages" + extension in the same folder. For "Plant_Screen_Texts.csv" it
        /// tries "Plant_Screen_Languages.csv", then "Plant_Languages.csv", and uses the first that
        /// exists; a name without "_" finds nothing and throws.
        /// </summary>
        void GetCultures()
        {
            string line;
            string languagepath = Path.GetDirectoryName(Filename);
            string filename = Path.GetFileNameWithoutExtension(Filename);
            string extension = Path.GetExtension(Filename);

            string tmp = filename;
            string path = "";
            bool langfileexists = false;
            while (tmp.Contains("_"))
            {
                tmp = tmp.Remove(tmp.LastIndexOf('_'));
                path = Path.Combine(languagepath, tmp + "_Languages" + extension);
                if (File.Exists(path))
                {
                    langfileexists = true;
                    break;
                }
            }
            if (!langfileexists)
            {
                throw new DataSourceException("Language file " + tmp + "_Languages" + extension + " not found.");
            }

            using (StreamReader sr = new StreamReader(path))
            {
            line = sr.ReadLine();
            // The file must begin with the exact line "<Languages>"; the line after it is read and
            // discarded.
            if (!line.Equals("<Languages>")) throw new DataSourceException("Language file " + tmp + "_Languages" + extension + " invalid.");
            line = sr.ReadLine();

            while ((line = sr.ReadLine()) != null)
            {
                // Entries are split with the text file's separator: field 0 is the language name,
                // field 1 a numeric LCID, and lines with fewer than two fields are ignored.
                string[] fields = line.Split(m_separator);

                if (fields.Length > 1)
                {
                    Cul c;
                    try
                    {
                        // A culture rejected with ArgumentException is reported with the language
                        // name from field 0. Accepted cultures are registered in CulCol under that
                        // name.
                        c = CulFac.FromLCID(int.Parse(fields[1]), false).CreateSafeCulture;
                    }
                    catch (ArgumentException e)
                    {
                        throw new DataSourceException(
                            string.Format(LanguageTexts.DefaultTexts.GetText(@"error.CultureNotSupported"), fields[0]), e);
                    }
                    CulCol.AddInternalCulture(c, fields[0]);
                }
            }
            }
        }

        public override bool Open()
        {
            base.Open();

            try
            {
                // read header
                string header = m_workfilestream.ReadLine();
                // Brackets and trailing whitespace are removed and the rest is lowercased, so
                // "<Screen.PDL>" gives "screen.pdl" and selects the pdl layout.
                string type = header.TrimEnd().Trim("<>".ToCharArray()).ToLowerInvariant();
                if (type.EndsWith(".pdl") ||
                    type.EndsWith(".fpt"))
                {
                    m_ispdl = true; // global pdl file
                }
                else
                {
                    m_ispdl = false;    // normal pdl file
                }

                // take care of separator
                if (FileType == FileType.TXT) m_separator = '\t';
                else m_separator = GetSeparator();

                // get Cultures
                GetCultures();
            }
            catch (Exception)
            {
                // On any failure the source is closed before the exception continues, so a
                // half-opened source does not keep its files.
                Close();
                throw;
            }
            return true;
        }

        /// <summary>
        /// Marker lines, header rows and rows whose RowChanged_Internal flag is false are copied
        /// verbatim. In a changed row only the fields of the requested cultures are replaced, and
        /// the row is rebuilt with BuildCSVLine.
        /// </summary>
        protected override void SaveTranslations(object data, List<Cul> cultures)
        {
            if (!(data is DataTable))
            {
                throw new DataSourceException(@"WinCC7DataSource: SaveTranslationsTo: Wrong data format.");
            }

            DataTable dt = (DataTable)data;

            string line;
            int translationsave_index = 0;

            if (cultures.Count == 0) return;

            // create CInfo array
            List<CInfo> cinfos = new List<CInfo>();
            // One CInfo is created per culture, in CulCol order. Cultures not being saved get -1,
            // so they keep their slot without being written. A culture matches if either its
            // internal or its effective culture is in the list.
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
            // Truncating after the seek leaves an empty work file, which the loop below refills.
            m_workfilestream.SetLength(0);

            while ((line = m_filestream.ReadLine()) != null)
            {
                // Progress from bytes read; position 512 of 2048 reports 25.
                ReportProgress(Convert.ToInt32(m_filestream.Position * 100 / m_filestream.Length));

                // only write internal fields to temp-file
                if (line.StartsWith(@"<") &&
                    line.TrimEnd().EndsWith(@">"))
                {
                    m_workfilestream.WriteLine(line);
                    continue;
                }

                // parse line
                string[] fields = Helpers.SplitCSVLine(line, m_separator);
                if (fields[0].Equals("Object") ||
                    fields[0].Equals("TextId"))
                {
                    m_workfilestream.WriteLine(line);
                    continue;
                }

                // Data lines map to table rows by position. This holds only if the table rows are
                // still in the order GetTranslations loaded them and none were added or removed.
                DataRow dr = dt.Rows[translationsave_index++];
                if (!(bool)dr[@"RowChanged_Internal"])
                {
                    m_workfilestream.WriteLine(line);
                    continue;
                }

                // fields only has the original length, so entries which have just been added
                // will not be seen in here. But no need to worry about that here, they are already
                // covered in the other parts.
                int count = 0;
                // count advances for every culture, skipped or not, so it stays the culture's
                // column slot. With three cultures and only the second saved, the pdl layout
                // writes field 2 + 1 * 6 = 8 and the other layout writes field 1 + 1 = 2. Line
                // breaks are stored as {CR} and {LF}, which GetTranslations decodes.
                foreach (CInfo cinfo in cinfos)
                {
                    if (cinfo.pos != -1)
                    {
                        string newtext = dr[cinfo.culture.GetEffColName()].ToString();

                        if (m_ispdl)
                        {
                            fields[2 + count * 6] = newtext.Replace("\r", "{CR}").Replace("\n", "{LF}");
                        }
                        else
                        {
                            fields[1 + count] = newtext.Replace("\r", "{CR}").Replace("\n", "{LF}");
                        }
                    }
                    count++;
                }

                m_workfilestream.WriteLine(Helpers.BuildCSVLine(fields, m_separator, false, true));
            }

            // Flushed so later reads of the work stream see every rewritten line.
            m_workfilestream.Flush();
        }

        /// <summary>
        /// Internal fields are hidden and read-only except RowChanged_Internal, and lineno is the
        /// only one shown. linelabel is shown read-only, titled "ObjectId" in the pdl layout and
        /// "TextId" otherwise, and culture columns are editable.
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
                dr["sourcetable"] = @"WinCC7DataSource";
                dr["columntype"] = fielddef.type;
                dr["defaultvalue"] = fielddef.defaultvalue;
                if (fielddef.name != @"RowChanged_Internal") dr["readonly"] = true;
                else dr["readonly"] = false;
                dr["displayname"] = fielddef.name; // displayname = columnname
                if (fielddef.name == @"lineno") dr["visible"] = true;
                else dr["visible"] = false;
                dr["xmlexportfield"] = fielddef.name; // xmlexportfield = columnname
                dr["isinternal"] = fielddef.isinternal;
                dr["isunique"] = fielddef.isunique;
                coldef.Rows.Add(dr);
            }

            dr = coldef.NewRow();
            dr["columnname"] = @"linelabel";
            dr["sourcetable"] = @"WinCC7DataSource";
            dr["columntype"] = typeof(string);
            dr["readonly"] = true;
            dr["visible"] = true;
            if (m_ispdl) dr["displayname"] = "ObjectId";
            else dr["displayname"] = "TextId";
            dr["defaultvalue"] = @"";
            dr["xmlexportfield"] = @"linelabel";
            dr["isinternal"] = false;
            dr["isunique"] = false;
            coldef.Rows.Add(dr);

            foreach (CultureEntry culentry in CulCol.getAllCuls())
            {
                dr = coldef.NewRow();
                dr["columnname"] = culentry.GetEffColName();
                dr["sourcetable"] = @"WinCC7DataSource";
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

            return coldef;
        }

        public override int GetTextCount()
        {
            // Skips lines by the same rules as GetTranslations, so the result equals the number of
            // rows that method creates.
            m_workfilestream.Seek(0, SeekOrigin.Begin);

            string[] fields = null;
            string line;
            int ret = 0;

            while ((line = m_workfilestream.ReadLine()) != null)
            {
                if (line.StartsWith("<") &&
                    line.TrimEnd().EndsWith(">")) continue;
                fields = Helpers.SplitCSVLine(line, m_separator);
                if (fields[0].Equals("Object") ||   // map pdl
                    fields[0].Equals("TextId"))    // global pdl
                {
                    continue;
                }
                ret++;
                ReportProgress(Convert.ToInt32(m_workfilestream.Position * 100 / m_workfilestream.Length));
            }

            return ret;
        }

        /// <summary>
        /// The structure of the __pdl files is a bit complicated.
        /// For each culture: EN, GR, LO
        ///     For each call: linefont linesize linedir,lineSWAP fillstyle colorspec
        /// End
        /// ObjectId TextId ParameterReferences Translations1 Translations2 Translations3
        /// 07B79536281000012F:Text1	Text1	ObjectTag0	ENG_TEXT1	GER_Text1	LOW_Text1
        /// 
        /// Because of this some tricks are needed to assure correct access.
        /// Also the TextId is not unique, only ObjectId is.
        /// </summary>
        /// <returns></returns>
        public override DataTable GetTranslations()
        {
            if (m_tblCache != null) return m_tblCache;

            m_tblCache = Helpers.CreateTranslationDataTable();
            m_tblCache.TableName = @"WinCC7DataSource";

            int pos;

            // insert linelabel
            DataColumn dc = new DataColumn(@"linelabel", typeof(string));
            // linelabel holds field 0 of each data line, the key shown beside the texts; it cannot
            // be null.
            dc.AllowDBNull = false;
            dc.ReadOnly = true;
            m_tblCache.Columns.Add(dc);

            // create culumns
            foreach (CultureEntry culentry in CulCol.getAllCuls())
            {
                dc = new DataColumn(culentry.GetEffColName(), typeof(string));
                dc.AllowDBNull = false;
                dc.DefaultValue = "";
                m_tblCache.Columns.Add(dc);
            }

            // read dataset
            m_workfilestream.Seek(0, SeekOrigin.Begin);

            string[] fields = null;
            string line;

            // Counts every physical line, markers and headers included, so the error message below
            // can name the line in the file.
            int translationen_lineno = 0;
            while ((line = m_workfilestream.ReadLine()) != null)
            {
                translationen_lineno++;
                // only read external fields
                if (line.StartsWith("<") &&
                    line.TrimEnd().EndsWith(">")) continue;
                fields = Helpers.SplitCSVLine(line, m_separator);
                if (fields[0].Equals("Object") ||   // map pdl
                    fields[0].Equals("TextId"))    // global pdl
                {
                    continue;
                }

                // line fields
                for (pos = 0; pos < fields.Length; pos++)
                {
                    // Quoted fields are unwrapped and doubled quotes collapsed, so "a""b" with its
                    // outer quotes becomes a"b. Then {CR} and {LF} turn back into real line
                    // breaks.
                    if (fields[pos].StartsWith("\"") &&
                        fields[pos].EndsWith("\""))
                    {
                        fields[pos] =
                            fields[pos].Substring(1, fields[pos].Length - 2).Replace("\"\"", "\"");
                    }
                    fields[pos] = fields[pos].Replace("{CR}", "\r").Replace("{LF}", "\n");
                }

                DataRow dr = Helpers.NewRow(m_tblCache);
                dr[@"linelabel"] = fields[0];
                if (m_recovered) dr[@"RowChanged_Internal"] = true;
                pos = 0;
                foreach (CultureEntry culentry in CulCol.getAllCuls())
                {
                    // Culture k reads field 2 + 6k in the pdl layout and field 1 + k otherwise;
                    // the third culture reads field 14 or field 3. A short row raises an index
                    // error, which is rethrown with the file name, line number and line text.
                    try
                    {
                        // depending on whether it is a font file or not
                        if (m_ispdl)
                            dr[culentry.GetIntColName()] = fields[2 + pos * 6];
                        else
                            dr[culentry.GetIntColName()] = fields[1 + pos];
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("Not enough columns in this row.\r\n\r\nFile:\r\n{0}\r\n\r\nLine number: {1}\r\n\r\nText:\r\n{2}",
                                                    m_workfilestream.Name, translationen_lineno, line);
                        throw new Exception(msg, e);
                    }
                    pos++;
                }
                m_tblCache.Rows.Add(dr);
                ReportProgress(Convert.ToInt32(m_workfilestream.Position * 100 / m_workfilestream.Length));
            }
            // Accepting changes before attaching the handler keeps the load itself from flagging
            // rows.
            m_tblCache.AcceptChanges();
            m_tblCache.ColumnChanged += HandleColumnChanged;

            return m_tblCache;
        }

        /// <summary>
        /// Returning early on the internal flag columns also stops the handler's own write to
        /// RowChanged_Internal from re-entering it.
        /// </summary>
        void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // deleting rows is not supported yet
            if (e.Row.RowState == DataRowState.Deleted)
            {
                throw new NotSupportedException("row deletion is not supported.");
            }

            // if row has been changed (not the metarow), set changed flag
            if (e.Column.ColumnName == @"RowChanged_Internal" ||
                e.Column.ColumnName == @"RowNew_Internal") return;

            e.Row[@"RowChanged_Internal"] = true;
            HasChanged = true;

            OnDataSourceChanged();
        }

        /// <summary>
        /// classmethod - check if a given file is a WinCC pdl file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool SupportsFormat(string filename)
        {
            // Accepts only UTF-16 files whose first line is wrapped in angle brackets; an empty
            // file fails the null check.
            using (FileReaderWriter frw = new FileReaderWriter(filename, true))
            {
                string line = "";

                // not unicode
                if (frw.FileEncoding != FileEncoding.UTF16) return false;

                // check first line
                line = frw.ReadLine();
                if (line == null || !line.StartsWith("<") || !line.TrimEnd().EndsWith(">"))
                    return false;

                return true;
            }
            
        }

        /// <summary>
        /// Works only in the pdl layout and when the source is writable. It first runs
        /// SaveTranslations for the effective cultures of the font entries. Then it rewrites
        /// m_filestream from the work file, putting the new font name into each culture's font
        /// field.
        /// </summary>
        public override void ChangeFonts(Dictionary<CultureEntry, string> fonts, bool backup, BackupFileFormat format)
        {
            if (IsReadOnly) return;

            if (!m_ispdl) return;

            try
            {
                string line;
                int curpos;

                try
                {
                    List<Cul> newculs = new List<Cul>();
                    foreach (CultureEntry culentry in fonts.Keys)
                    {
                        newculs.Add(culentry.Eff);
                    }
                    SaveTranslations(newculs, backup, format);

                    m_filestream.Seek(0, SeekOrigin.Begin);
                    m_workfilestream.Seek(0, SeekOrigin.Begin);
                    // m_filestream is emptied and refilled line by line from the work file.
                    m_filestream.SetLength(0);
                    while ((line = m_workfilestream.ReadLine()) != null)
                    {
                        ReportProgress(Convert.ToInt32(m_workfilestream.Position * 100 / m_workfilestream.Length));

                        // only write internal fields to temp-file
                        if (line.StartsWith("<") &&
                            line.TrimEnd().EndsWith(">"))
                        {
                            m_filestream.WriteLine(line);
                            continue;
                        }

                        string[] fields = Helpers.SplitCSVLine(line, m_separator);
                        // Only the "Object" header row is copied unchanged here.
                        if (fields[0].Equals("Object"))
                        {
                            m_filestream.WriteLine(line);
                            continue;
                        }

                        foreach (KeyValuePair<CultureEntry, string> kvp in fonts)
                        {
                            // The font sits one field after the culture's text, at 3 + 6k, with k
                            // taken from the effective index; k = 2 gives field 15. Empty font
                            // fields stay empty.
                            curpos = CulCol.GetEffIndex(kvp.Key);
                            if (fields[3 + curpos * 6] == "") continue;
                            fields[3 + curpos * 6] = kvp.Value;
                        }

                        m_filestream.WriteLine(Helpers.BuildCSVLine(fields, m_separator, false, true));
                    }

                    m_filestream.Flush();
                    m_filestream.Close(); // to write out all buffers!
                    m_workfilestream.Close();

                    OnDataSourceChanged();
                }
                catch (DataSourceException)
                {
                    // DataSourceExceptions pass through unchanged; any other error is wrapped as
                    // "Font change failed."
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DataSourceException("Font change failed.", ex);
                }
            }
            finally
            {
                // Both streams are closed and reopened for writing whether or not the change
                // succeeded, so the source remains usable afterwards.
                m_workfilestream.Close();
                m_filestream.Close();
                m_workfilestream = new FileReaderWriter(m_workfilename, false);
                m_filestream = new FileReaderWriter(Filename, false);
            }
        }

        public override ValueValidationType IsValidValue(string column, object value)
        {
            // Every value is accepted; no per-column check is made.
            return ValueValidationType.Valid;
        }

        #endregion
    }
}
