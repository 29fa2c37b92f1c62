using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Data;
using System.Xml;
using System.Collections.Generic;
using Telvinia.Spreadsheet;
using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.Data;
using Telvinia.TE.XML;
using Telvinia.IO.Stream;

namespace Telvinia.TE.DataSource {
    /// <summary>
    /// implementation of the TIA v1.1 DataSource
    /// </summary>
    public class TIAV11DataSource : FileDataSource {
        
        // xml excel format
        private XMLExcelSpreadsheet m_xlsxfile;

        public TIAV11DataSource(string filename) {
            Filename = filename;
        }

        #region Initialization Functions
        
        /// <summary>
        /// indicates whether the datasource has win cc tags or not.
        /// </summary>
        public override bool SupportsWinCCTags { get { return true; } }

        public override ApplicationType ApplicationType { get { return ApplicationType.TIA; } }
        public override FileType FileType { get { return FileType.XLSX; } }
        
        // translators are not allowed to change fonts
        public override bool CanChangeFonts { get { return false; } }
        
        public override int MaxCultures { get { return 2; } }

        /// <summary>
        /// the tia source does not allow new records to be added without
        /// manually adding them to the datasource.
        /// </summary>
        public override bool CanAddNewRecords { get { return false; } }

        /// <summary>
        /// the tia source does not provide any context information.
        /// </summary>
        public override bool SupportsContextInformation { get { return false; } }
        #endregion

        #region XMLEXcel Specific Functions

        private void GetCultures() {
            BaseSheet worksheet = m_xlsxfile.Sheets[0];

            // get culture information from the file -> defaults to cell(5, 1), cell(6, 1)
            // correct culture positions are: column 5 and 6
            for (uint i=5; i<=6; i++) {
                string ietfculture = worksheet.GetValue(1, i);
                // remove flag for "shared project"
                ietfculture = ietfculture.TrimEnd('*');
                try {
                    Cul culture = CulFac.FromIETF(ietfculture, false);
                    try {
                        CulCol.AddInternalCulture(culture, ietfculture);
                    }
                    catch (ArgumentException) {
                        // the efficient culture and internal culture specify the same culture
                        // which is not an intended behaviour
                        throw new DataSourceException(
                            String.Format(LanguageTexts.DefaultTexts.GetText("error.SameCultures"))
                        );
                    }
                }
                catch (ArgumentException e) {
                    // the culture is not supported
                    throw new DataSourceException(
                        String.Format(LanguageTexts.DefaultTexts.GetText("error.CultureNotSupported"), ietfculture), e
                    );
                }
            } // for 
            
            return;
        }
        #endregion


        #region Abstract and Virtual Functions
        public override bool Open() {
            base.Open();

            // load it into the excel sheet structure
            try {
                m_xlsxfile = new XMLExcelSpreadsheet(m_workfilestream);
                GetCultures();
            }
            catch (Exception e) {
                throw new DataSourceException("Error opening xlsx file", e);
            }
			return true;
        }

        /// <summary>
        /// saves the texts of <paramref name="cultures"/> to the file.
        /// this function handles all exceptions and wraps them into the DataSourceException wrapper.
        /// </summary>
        /// <param name="cultures"></param>
        /// <param name="backup"></param>
        /// <param name="backupformat"></param>
        public override void SaveTranslations(List<Cul> cultures, bool backup, BackupFileFormat backupformat) {

            if (IsReadOnly) {
                throw new InvalidOperationException("SaveTranslations: File is readonly");
            }

            // try saving the data
            try {
                // report progress to the client
                ReportProgress(0, LanguageTexts.DefaultTexts.GetText("actions.SaveData"));
                if (backup) {
                    Helpers.BackupFile(Filename, backupformat);
                }
                SaveTranslations(m_tblCache, cultures);

                // release xmlexcel space as we dont need it
                ReleaseFS();
                // invoke file copy -> at this point we assume the file was saved completly.
                // copy the temp file over the real file
                File.Copy(m_workfilename, Filename, true);
                // set all changed bits to zero
                foreach (DataRow row in m_tblCache.Rows) {
                    row["RowChanged_Internal"] = false;
                }
            }
            catch (Exception e) {
                // pass through DataSourceExceptions
                if (e is DataSourceException) {
                    throw;
                }
                else {
                    // wrap other exceptions into one
                    throw new DataSourceException("Saving the DataSource failed.", e);
                }
            }
            finally {
                // re-acquire the filesystem objects
                AcquireFS(false);
            }

            // we don't have any changes
            HasChanged = false;
            OnDataSourceChanged();
        } // SaveTranslations(List<Cul> cultures, bool backup, BackupFileFormat backupformat)
        
        /// <summary>
        /// saves the rows of <paramref name="data"/> marked as RowChanged_Internal
        /// </summary>
        /// <param name="data"></param>
        /// <param name="cultures"></param>
        protected override void SaveTranslations(object data, List<Cul> cultures) {
            if (!(data is DataTable)) {
                throw new DataSourceException("TIAV11DataSource: SaveTranslationsTo: Wrong data format.");
            }

            if (cultures.Count == 0)
            {
                return;
            }
            DataTable curdata = (DataTable)data;

            BaseSheet worksheet = m_xlsxfile.Sheets[0];

            List<CInfo> cinflist = new List<CInfo>();
            foreach(CultureEntry centry in CulCol.getAllCuls()) {
                if (cultures.Contains(centry.Int)
                    || cultures.Contains(centry.Eff)) {
                    cinflist.Add(new CInfo(centry, CulCol.GetIntIndex(centry)));
                }
                else {
                    cinflist.Add(new CInfo(centry, -1));
                }
            }


            uint progsum = 0;
            uint progmax = (uint)curdata.Rows.Count;
            foreach (DataRow row in curdata.Rows) {
                ReportProgress((int)(progsum*100)/(int)progmax);
                // we save only rows were the translation changed
                if ((bool)row["RowChanged_Internal"]) {

                    // get the contenttype
                    TEContentType ctype = TEContentType.ParseContentType(row["contenttype"]);
                    foreach (CInfo cinf in cinflist) {
                        if (cinf.pos != -1) {
                            // save the actual text
                            string curtext = row[cinf.culture.GetEffColName()].ToString();

                            // ... and unescape the curtext
                            // to do this, use the XmlDocument
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml(curtext);
                            // the tags are not needed, so simply remove them
                            foreach (XmlNode node in doc.SelectNodes("/text/field")) {
                                node.Attributes.RemoveNamedItem("type");
                                node.Attributes.RemoveNamedItem("name");
                                node.Attributes.RemoveNamedItem("length");
                            }
                            // get the inner xml (only the elements in text -> XML ouf bands browser aimed)
                            string curouttext = doc.DocumentElement.InnerXml;
                            // replace escaped xml text
                            curouttext = curouttext.Replace("&gt;", ">");
                            curouttext = curouttext.Replace("&lt;", "<");
                            curouttext = curouttext.Replace("&amp;", "&");
                            
                            // and save it into the file at cell (where cellline is calulated as
                            // the cell starts at line 2)
                            worksheet.SetValue(progsum + 2u, (uint)(cinf.pos + 5), curouttext);
                        }
                    } // foreach colpair
                }

                progsum++;
            }

            try {
                // close the filestream to allow editing by xmlexcel
                if (m_workfilestream != null)
                    m_workfilestream.Close();

                m_xlsxfile.Save(m_workfilename);
            }
            catch (Exception e) {
            if (e is DataSourceException) {
                    throw;
                }
                else {
                    // wrap other exceptions into one
                    throw new DataSourceException("Saving the DataSource failed.", e);
                }
            }
            finally {
                // re-acquire excel objects
                // after the work has been done, recreate the filestream (input filestreams must access the lock too)
                m_workfilestream = new FileReaderWriter(m_workfilename, false);
                m_xlsxfile = new XMLExcelSpreadsheet(m_workfilestream);
            }
            
            return;
        }// SaveTranslations(object data, List<Cul> cultures)

        /// <summary>
        /// returns the amount of texts
        /// </summary>
        /// <returns>textcount</returns>
        public override int GetTextCount() {
            return (int)m_xlsxfile.Sheets[0].RowCount - 1;
        }

        public override DataTable GetTranslations() {
            if (m_tblCache != null) {
                return m_tblCache;
            }

            // create a data table to put data in
            m_tblCache = Helpers.CreateTranslationDataTable();

            string curtext;

            DataRow curRow;
            DataColumn datacolumn;

            BaseSheet worksheet = m_xlsxfile.Sheets[0];
            m_tblCache.TableName = typeof(TIAV11DataSource).Name;
            uint iend = worksheet.RowCount;

            // create columns in data table.
            foreach (CultureEntry curentry in CulCol.getAllCuls()) {
                datacolumn = new DataColumn(curentry.GetEffColName(), typeof(string));
                datacolumn.AllowDBNull = false;
                datacolumn.DefaultValue = "";

                m_tblCache.Columns.Add(datacolumn);
            }

            // skip first line (column headers)
            for (uint row = 2u; row <= iend; row++) {
                curRow = Helpers.NewRow(m_tblCache);
                if (m_recovered) {
                    curRow["RowChanged_Internal"] = true;
                }

                curRow["contenttype"] = TEContentTypes.TIAV11.ToString();

                uint colpos = 5u;
                // for each culture, read the text
                foreach (CultureEntry curentry in CulCol.getAllCuls()) {
                    // read the culture
                    curtext = worksheet.GetValue(row, colpos);

                    // transform the text in a xml tree
                    XmlDocument doc = new XmlDocument();
                    // surround the text with <text> tags
                    doc.LoadXml("<text>" + XmlEscape(curtext) + "</text>");
                    // get all the child nodes and append the correct length tag.
                    foreach (XmlNode childnode in doc.SelectNodes("/text/field")) {
                        XmlElement childelem = (XmlElement)childnode;
                        childelem.IsEmpty = true;
                    // extract the tags from another column
                        // get the text ref
                        object tagrefs = childnode.Attributes["ref"].Value;
                        uint tagref = Convert.ToUInt32(tagrefs);
                        string tag = worksheet.GetValue(row, 7u + tagref);
                    // remove surrounding quotes
                        // tag == "\"<File : 16, text.txt>\""
                        tag = tag.Replace("\"", "");
                    
                        Regex regex = new Regex("^<(.+) : (\\d+), (.+)>$");
                        Regex noLengthRegex = new Regex("<(.+), (.+)>");
                        MatchCollection mc = regex.Matches(tag);
                        MatchCollection mcNL = noLengthRegex.Matches(tag);
                        if (mc.Count > 0) {
                            childnode.Attributes.Append(doc.CreateAttribute("type")).Value = mc[0].Groups[1].Value;
                            childnode.Attributes.Append(doc.CreateAttribute("name")).Value = mc[0].Groups[3].Value;
                            childnode.Attributes.Append(doc.CreateAttribute("length")).Value = mc[0].Groups[2].Value;
                        }
                        else if (mcNL.Count > 0) {
                            childnode.Attributes.Append(doc.CreateAttribute("type")).Value = mcNL[0].Groups[1].Value;
                            childnode.Attributes.Append(doc.CreateAttribute("name")).Value = mcNL[0].Groups[2].Value;
                        }
                        else {
                            throw new DataSourceException(
                                string.Format(LanguageTexts.DefaultTexts.GetText("TIAV11DataSource.TagError"), row, (7u + tagref))
                            );
                        }
                    }

                    // save the outer xml => throws all other tags away.
                    curtext = doc.OuterXml;
                    curtext = curtext.Replace("\n", "\r\n");
                    
                    curtext = curtext.Replace("&lt;br /&gt;", "\r\n");
                    curtext = curtext.Replace("&lt;b&gt;", "<b>");
                    curtext = curtext.Replace("&lt;/b&gt;", "</b>");
                    curtext = curtext.Replace("&lt;i&gt;", "<i>");
                    curtext = curtext.Replace("&lt;/i&gt;", "</i>");
                    curtext = curtext.Replace("&lt;u&gt;", "<u>");
                    curtext = curtext.Replace("&lt;/u&gt;", "</u>");
                    curtext = curtext.Replace("&lt;blink&gt;", "<blink>");
                    curtext = curtext.Replace("&lt;/blink&gt;", "</blink>");
                    curtext = curtext.Replace("&quot;", "\"");
                    curtext = curtext.Replace("&apos;", "'");
                    

                    curRow[curentry.Eff.ColNameText] = curtext;

                    colpos++;
                }
                m_tblCache.Rows.Add(curRow);
                ReportProgress((int)(row*100)/(int)iend);
            }

            m_tblCache.AcceptChanges();
            // if the data changes, this will do the save the changes to the datatable - thus it is invoked at the very end.
            m_tblCache.ColumnChanged += new DataColumnChangeEventHandler(HandleColumnChanged);
            return m_tblCache;
        }

        /// <summary>
        /// marks the row as changed whenever one of its texts changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleColumnChanged(object sender, DataColumnChangeEventArgs e) {
            if (e.Row.RowState == DataRowState.Deleted) {
                throw new NotSupportedException("row deletion is not supported.");
            }
            // changes of the internal flags are no changes of the data
            if (e.Column.ColumnName == "RowChanged_Internal" || e.Column.ColumnName == "RowNew_Internal") {
                return;
            }
            e.Row["RowChanged_Internal"] = true;
            HasChanged = true;
            OnDataSourceChanged();
        }

        public override DataTable GetTranslationColumns() {
            // create a table to put column data in
            DataTable coldef = new DataTable();
            foreach (Constants.FieldDef fielddef in Constants.FIELDS_COLDEF) {
                coldef.Columns.Add(fielddef.name, fielddef.type);
            }

            DataRow curRow;

            foreach (Constants.FieldDef fielddef in Constants.FIELDS_TRANSLATION) {
                curRow = coldef.NewRow();
                curRow["columnname"] = fielddef.name;
                curRow["sourcetable"] = "Translations";
                curRow["columntype"] = fielddef.type;
                curRow["defaultvalue"] = fielddef.defaultvalue;
                if (fielddef.name != "RowChanged_Internal") {
                    curRow["readonly"] = true;
                }
                else {
                    curRow["readonly"] = false;
                }
                curRow["displayname"] = fielddef.name;
                if (fielddef.name == "lineno") {
                    curRow["visible"] = true;
                } 
                else {
                    curRow["visible"] = false;
                }
                curRow["xmlexportfield"] = fielddef.name;
                curRow["isinternal"] = fielddef.isinternal;
                curRow["isunique"] = fielddef.isunique;
                coldef.Rows.Add(curRow);
            }

            foreach (CultureEntry curculture in CulCol.getAllCuls()) {
                curRow = coldef.NewRow();
                curRow["columnname"] = curculture.GetEffColName();
                curRow["sourcetable"] = "WinCCTIADataSource";
                curRow["columntype"] = typeof(string);
                curRow["readonly"] = false;
                curRow["displayname"] = curculture.EffDispName;
                curRow["visible"] = false;
                curRow["defaultvalue"] = "";
                curRow["xmlexportfield"] = "";
                curRow["isinternal"] = false;
                curRow["isunique"] = false;
                coldef.Rows.Add(curRow);
            }


            return coldef;
        }
        
        /// <summary>
        /// determines wheter this class supports the file format
        /// </summary>
        /// <returns></returns>
        public static bool SupportsFormat(String filename) {

            FileStream fs = null;
            try {
                fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None);

            }
            catch (Exception) {
                throw new DataSourceException("File cannot be read as it is already opened.");
            }

            fs.Close();

            XMLExcelSpreadsheet excelfile = null;
            try {
                excelfile = new XMLExcelSpreadsheet(filename, true);


                string version = excelfile.GetCustomPropertyValue("TIA_Version").ToString();

                if (!(version == "1.0"
                   || version == "1.1"
                   || version == "1.2"
                   || version == "1.3")) {
                    return false;
                }
            }
            catch (Exception) {
                return false;
            }
            finally {
                if (excelfile != null)
                    excelfile.Close();
            }

            return true;
        }
        
        public override ValueValidationType IsValidValue(string column, object value) {
            return ValueValidationType.Valid;
        }
        #endregion

        #region Data Saving Functions
        /// <summary>
        /// escapes the unescaped xml string to be put into the xml.
        /// </summary>
        /// <param name="unescaped"></param>
        /// <returns></returns>
		public static string XmlEscape(string unescaped) {
            // use an doc inner xml to escape the string
            // otherwise, the XML will be escaped too much: &lt;field ref="0" /&gt; will be &amp;lt;field ref="0" /&amp;gt;
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("root");
            root.InnerText = unescaped;
            string escaped = root.InnerXml;
            escaped = escaped.Replace("&lt;field ref=\"0\" /&gt;", "<field ref=\"0\" />");
            escaped = escaped.Replace("&lt;field ref=\"1\" /&gt;", "<field ref=\"1\" />");
            escaped = escaped.Replace("&lt;field ref=\"2\" /&gt;", "<field ref=\"2\" />");
            escaped = escaped.Replace("&lt;field ref=\"3\" /&gt;", "<field ref=\"3\" />");
            escaped = escaped.Replace("&lt;field ref=\"4\" /&gt;", "<field ref=\"4\" />");
            escaped = escaped.Replace("&lt;field ref=\"5\" /&gt;", "<field ref=\"5\" />");
            escaped = escaped.Replace("&lt;field ref=\"6\" /&gt;", "<field ref=\"6\" />");
            escaped = escaped.Replace("&lt;field ref=\"7\" /&gt;", "<field ref=\"7\" />");
            escaped = escaped.Replace("&lt;field ref=\"8\" /&gt;", "<field ref=\"8\" />");
            escaped = escaped.Replace("&lt;field ref=\"9\" /&gt;", "<field ref=\"9\" />");
            escaped = escaped.Replace("&lt;field ref=\"10\" /&gt;", "<field ref=\"10\" />");
            escaped = escaped.Replace("&lt;field ref=\"11\" /&gt;", "<field ref=\"11\" />");	
            escaped = escaped.Replace("&lt;field ref=\"12\" /&gt;", "<field ref=\"12\" />");
            escaped = escaped.Replace("&lt;field ref=\"13\" /&gt;", "<field ref=\"13\" />");
            escaped = escaped.Replace("&lt;field ref=\"14\" /&gt;", "<field ref=\"14\" />"); 
            escaped = escaped.Replace("&lt;field ref=\"15\" /&gt;", "<field ref=\"15\" />");

            return escaped;
        } // XMLEscape

		public static string XmlUnescape(string escaped) {
            // use a doc inner xml to unescape the element
            // otherwise the entities would not be converted into the text
            // for example: "&lt;field ref=\"0\" /&gt;" is not converted into "<field ref=\"0\" />" and thus this would be saved into the xml file.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("root");
            root.InnerXml = escaped;
            return root.InnerText;
		}
        #endregion
    }
}
