/*
 * Presents an XML language-text file, parsed by LanguageTexts, as an editable DataTable of line
 * labels and per-culture texts, and writes edits back into the same XML. Open must run first: it
 * parses the work stream into ltext and registers the file's cultures with CulCol. GetTranslations
 * builds and caches the table from ltext and hooks HandleColumnChanged, which flags edited rows
 * and remembers a renamed row's earlier label. SaveTranslations reloads the work stream as an
 * XmlDocument, appends elements for new rows, updates changed rows for the requested cultures and
 * overwrites the stream. IsValidValue reads the cached table, so it relies on GetTranslations
 * having run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using Telvinia.Globalization;
using System.Xml;
using Telvinia.TE.Components;
using Telvinia.Data;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// LText-Xml data provider.
    /// </summary>
    public class LanguageTextDataSource : FileDataSource
    {

        /// <summary>
        /// Does not support WinCC tags.
        /// </summary>
        public override bool SupportsWinCCTags
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// LText-Xml file type.
        /// </summary>
        public override ApplicationType ApplicationType
        {
            get
            {
                return ApplicationType.LText_Xml;
            }
        }

        /// <summary>
        /// XML file type.
        /// </summary>
        public override FileType FileType
        {
            get
            {
                return FileType.XML;
            }
        }

        /// <summary>
        /// Cannot change fonts.
        /// </summary>
        public override bool CanChangeFonts
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Does not support context information.
        /// </summary>
        public override bool SupportsContextInformation
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Is not limited in cultures.
        /// </summary>
        public override int MaxCultures
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// New rows are supported because SaveTranslations writes each row flagged by
        /// RowNew_Internal as a new ltext element.
        /// </summary>
        public override bool CanAddNewRecords
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Just a simple wrapper constructor.
        /// </summary>
        /// <param name="filename">
        /// The full original filename for this data source.
        /// </param>
        public LanguageTextDataSource(string filename)
        {
            // Only stores the name; nothing is read or parsed until Open.
            Filename = filename;
        }

        /// <summary>
        /// Handles the events within the returned language text table.
        /// </summary>
        private void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // Edits to a deleted row are refused; SaveTranslations has no step that removes an
            // ltext element, so a deletion could not be saved.
            if (e.Row.RowState == DataRowState.Deleted)
            {
                throw new NotSupportedException("row deletion is not supported.");
            }

            // The two bookkeeping columns are excluded because the assignment below raises
            // ColumnChanged again for RowChanged_Internal; without this check the handler would
            // recurse without end.
            if (e.Column.ColumnName != "RowChanged_Internal" &&
            e.Column.ColumnName != "RowNew_Internal")
            {
                e.Row["RowChanged_Internal"] = true;
                HasChanged = true;
                this.OnDataSourceChanged();
            }
            // After AcceptChanges in GetTranslations, the Original version holds the label from
            // load time, so a row loaded as "A" and renamed to "B" and then "C" keeps OldLineLabel
            // "A" throughout.
            if (e.Column.ColumnName == "linelabel")
            {
                // Rows added after load have no Original version, so there is no earlier label to
                // record; they are written as new elements instead.
                if (e.Row.RowState == DataRowState.Detached || !e.Row.HasVersion(DataRowVersion.Original))
                {
                    return;
                }
                // the label the file still has, to find the node when saving
                e.Row["OldLineLabel"]=
                    (string)e.Row["linelabel", DataRowVersion.Original];
            }
        }

        /// <summary>
        /// Parsed file contents, set by Open and null before it; GetTranslations, GetTextCount and
        /// SaveTranslations all read it.
        /// </summary>
        LanguageTexts ltext;

        /// <summary>
        /// Gets the list of cultures from the languagetext file.
        /// </summary>
        private void GetCultures()
        {
            // Each culture is registered under its own name, which later also names the
            // translation element's lang attribute when saving.
            foreach (Cul c in ltext.Cultures)
            {
                CulCol.AddInternalCulture(c,c.Name);
            }
        }

        /// <summary>
        /// Opens the datasource.
        /// </summary>
        public override bool Open()
        {
            // The base runs first; the parse below reads m_workfilestream, which SaveTranslations
            // later reloads and rewrites.
            base.Open();
            try
            {
                ltext = new LanguageTexts(m_workfilestream);
            } catch(System.Xml.Schema.XmlSchemaException ex)
            {
                // Only schema validation errors are rewrapped; any other exception from parsing
                // propagates unchanged.
                throw new DataSourceException("XML validation failed.",ex);
            }
            GetCultures();
            return true;
        }

        /// <summary>
        /// Builds an XPath string literal for the given value.
        /// </summary>
        private static string XPathLiteral(string value)
        {
            // XPath 1.0 string literals have no escape character, so the quote not present in the
            // value is used; with both present the value is split and joined by concat, e.g. It's
            // "x" becomes concat('It', "'", 's "x"').
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        /// <summary>
        /// Escapes a value for use inside a quoted LIKE pattern of a table filter.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            // In a DataTable filter, * and % are wildcards and brackets escape them, so each of
            // the four is wrapped in brackets; a single quote is doubled because the pattern sits
            // inside quotes, e.g. a*b'c becomes a[*]b''c.
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                if (ch == '*' || ch == '%' || ch == '[' || ch == ']')
                {
                    sb.Append('[').Append(ch).Append(']');
                }
                else if (ch == '\'')
                {
                    sb.Append("''");
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Saves all given translations.
        /// </summary>
        protected override void SaveTranslations(object data, List<Cul> cultures)
        {
            // The data must be a DataTable such as the one GetTranslations returns; an empty
            // culture list returns before the stream is touched.
            if (!(data is DataTable))
            {
                throw new DataSourceException(
                    "LanguageTextDataSource: SaveTranslationsTo: Wrong data format.");
            }
            if (cultures.Count == 0)
            {
                return;
            }
            DataTable dt = (DataTable)data;
            XmlDocument doc = new XmlDocument();
            // With no resolver the load does not fetch external resources such as a DTD.
            doc.XmlResolver = null;
            string ltextpath = string.Format("/{0}/{1}", "languagetexts", "ltext");

            // Rewinding is needed because earlier reads or saves leave the stream position at the
            // end.
            m_workfilestream.Seek(0, SeekOrigin.Begin);
            doc.Load(m_workfilestream);

            foreach (DataRow dr in dt.Rows)
            {
                // GetTranslations sets this column's default to true only after loading, so rows
                // added by the user afterwards take this branch.
                if ((bool)dr["RowNew_Internal"])
                {
                    XmlNode ltextNode = doc.CreateNode(XmlNodeType.Element, "ltext", null);
                    ((XmlElement)ltextNode).SetAttribute("tag", (string)dr["linelabel"]);
                    // A new element gets a translation child for every culture of the file, not
                    // only the passed ones, so the element is complete.
                    foreach (Cul c in ltext.Cultures)
                    {
                        XmlNode langNode = doc.CreateNode(XmlNodeType.Element, "translation", null);
                        ((XmlElement)langNode).SetAttribute("lang", c.Name);
                        langNode.AppendChild(doc.CreateTextNode((string)dr[c.ColNameText]));
                        ltextNode.AppendChild(langNode);
                    }
                    doc.DocumentElement.AppendChild(ltextNode);
                }
                else if ((bool)dr["RowChanged_Internal"])
                {
                    XmlNode workNode;
                    // The current label is tried first; if the row was renamed, the file still
                    // holds OldLineLabel, e.g. file tag "A" renamed to "B": the "B" query finds
                    // nothing, the "A" query finds the node and its tag becomes "B".
                    workNode = doc.SelectSingleNode(
                        string.Format("{0}[@{1}={2}]",
                        ltextpath,
                        "tag",
                        XPathLiteral((string)dr["linelabel"])));
                    if (workNode == null)
                    {
                        workNode = doc.SelectSingleNode(
                            string.Format("{0}[@{1}={2}]",
                            ltextpath,
                            "tag",
                            XPathLiteral((string)dr["OldLineLabel"])));
                        if (workNode == null)
                        {
                            throw new DataSourceException(
                                "could not find matching node entry");
                        }
                        workNode.Attributes["tag"].Value=(string)dr["linelabel"];
                    }
                    
                    // Cultures not in the passed list are skipped, so only their translation
                    // elements stay as the file had them.
                    foreach (Cul c in ltext.Cultures)
                    {
                        if (!cultures.Contains(c))
                        {
                            continue; // only perform update for the specific cultures
                        }
                        XmlNode langNode;
                        langNode = workNode.SelectSingleNode(
                            string.Format("{0}[@{1}='{2}']",
                            "translation",
                            "lang",
                            c.Name));
                        if (langNode == null)
                        {
                            throw new DataSourceException(
                                "could not find matching language entry");
                        }
                        // An empty translation element has no text child, so one is created
                        // instead of setting FirstChild.
                        if (langNode.HasChildNodes)
                        {
                            langNode.FirstChild.Value = (string)dr[c.ColNameText];
                        }
                        else
                        {
                            langNode.AppendChild(doc.CreateTextNode((string)dr[c.ColNameText]));
                        }
                    }
                }
            }
            // Truncating after rewinding keeps a shorter document from leaving trailing bytes of
            // the old content.
            m_workfilestream.Seek(0, SeekOrigin.Begin);
            m_workfilestream.SetLength(0);
            doc.Save(m_workfilestream);
        }

        /// <summary>
        /// Gets the columns for the datatable.
        /// </summary>
        public override DataTable GetTranslationColumns()
        {
            // Builds a metadata table with one row per described column: its schema comes from
            // FIELDS_COLDEF, then rows for each FIELDS_TRANSLATION field, linelabel, OldLineLabel
            // and each culture entry of CulCol. Among the FIELDS_TRANSLATION rows only the two
            // bookkeeping fields are writable and only lineno is visible.
            DataRow dr;
            DataTable metacols = new DataTable();
            foreach (Constants.FieldDef f in Constants.FIELDS_COLDEF)
            {
                metacols.Columns.Add(f.name, f.type);
            }

            foreach (Constants.FieldDef f in Constants.FIELDS_TRANSLATION)
            {
                dr = metacols.NewRow();
                dr["columnname"] = f.name;
                dr["sourcetable"] = "LanguageTextDataSource";
                dr["columntype"] = f.type;
                dr["defaultvalue"] = f.defaultvalue;
                if (f.name != "RowChanged_Internal" &&
                    f.name != "RowNew_Internal")
                {
                    dr["readonly"] = true;
                }
                else
                {
                    dr["readonly"] = false;
                }
                dr["displayname"] = f.name;
                if (f.name == "lineno")
                {
                    dr["visible"] = true;
                }
                else
                {
                    dr["visible"] = false;
                }
                dr["xmlexportfield"] = f.name;
                dr["isinternal"] = f.isinternal;
                dr["isunique"] = f.isunique;
                metacols.Rows.Add(dr);
            }

            dr = metacols.NewRow();
            dr["columnname"] = "linelabel";
            dr["sourcetable"] = "LanguageTextDataSource";
            dr["columntype"] = typeof(string);
            dr["readonly"] = false;
            dr["displayname"] = "Id";
            dr["visible"] = true;
            dr["defaultvalue"] = "TODO";
            dr["xmlexportfield"] = "linelabel";
            dr["isinternal"] = false;
            dr["isunique"] = true;
            metacols.Rows.Add(dr);

            // OldLineLabel is marked internal and hidden and has an empty export field name.
            dr = metacols.NewRow();
            dr["columnname"] = "OldLineLabel";
            dr["sourcetable"] = "LanguageTextDataSource";
            dr["columntype"] = typeof(string);
            dr["readonly"] = false;
            dr["displayname"] = "OldLineLabel";
            dr["visible"] = false;
            dr["defaultvalue"] = "";
            dr["xmlexportfield"] = "";
            dr["isinternal"] = true;
            dr["isunique"] = false;
            metacols.Rows.Add(dr);

            // Culture columns are named by GetIntColName and shown under EffDispName; they start
            // hidden.
            foreach (CultureEntry ce in CulCol.getAllCuls())
            {
                dr = metacols.NewRow();
                dr["columnname"] = ce.GetIntColName();
                dr["sourcetable"] = "LanguageTextDataSource";
                dr["columntype"] = typeof(string);
                dr["readonly"] = false;
                dr["visible"] = false;
                dr["displayname"] = ce.EffDispName;
                dr["defaultvalue"] = "";
                dr["xmlexportfield"] = "";
                dr["isinternal"] = false;
                dr["isunique"] = false;
                metacols.Rows.Add(dr);
            }

            return metacols;
        }


        /// <summary>
        /// Gets the amount of texts in this datasource.
        /// </summary>
        public override int GetTextCount()
        {
            // Requires Open, since ltext is null before it.
            return ltext.TranslationKeys.Length;
        }

        /// <summary>
        /// Gets the translations and converts them to a datatable.
        /// </summary>
        public override DataTable GetTranslations()
        {
            // Later calls return the same table with its edits and handler, so HandleColumnChanged
            // is attached only once.
            if (m_tblCache != null)
            {
                return m_tblCache;
            }

            int c = 0, max = 0;

            DataTable translations = Helpers.CreateTranslationDataTable();
            m_tblCache = translations;
            translations.TableName = "LanguageTextDataSource";
            
            // Because of the unique constraint, a label occurring twice in TranslationKeys makes
            // Rows.Add throw a ConstraintException.
            DataColumn dc = new DataColumn("linelabel", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = "TODO";
            dc.Unique = true; // line labels must be unique
            translations.Columns.Add(dc);

            dc = new DataColumn("OldLineLabel", typeof(string));
            dc.AllowDBNull = false;
            dc.DefaultValue = "";
            translations.Columns.Add(dc);

            foreach (Cul cul in ltext.Cultures)
            {
                dc = new DataColumn(cul.ColNameText, typeof(string));
                dc.AllowDBNull = false;
                dc.DefaultValue = "";
                translations.Columns.Add(dc);
            }

            c = 0;
            max = ltext.TranslationKeys.Length;
            DataRow dr;
            string translation;
            foreach (string k in ltext.TranslationKeys)
            {
                dr = Helpers.NewRow(translations);
                dr["linelabel"] = k;
                // When m_recovered is set, every loaded row is flagged changed, so the next save
                // writes all of them back.
                if(m_recovered){
                    dr["RowChanged_Internal"]=true;
                }
                foreach (Cul cul in ltext.Cultures)
                {
                    translation = ltext.GetText(k, cul);
                    // Endings are first collapsed to LF and then expanded, so "a\r\nb\nc" becomes
                    // "a\r\nb\r\nc" without any "\r\r\n".
                    translation=translation.Replace("\r\n", "\n").Replace("\n", "\r\n");
                    dr[cul.ColNameText] = translation;
                }
                translations.Rows.Add(dr);
                // Integer percentage of rows done, e.g. with 3 keys it reports 33, 66, 100; max is
                // never zero here because the loop runs only when keys exist.
                ReportProgress(++c * 100 / max);
            }
            // Accepting before attaching the handler makes the loaded labels the Original version
            // read by HandleColumnChanged, and keeps the filling itself from marking rows changed.
            translations.AcceptChanges();
            translations.ColumnChanged += HandleColumnChanged;
            translations.Columns["RowNew_Internal"].DefaultValue = true;
            return translations;
        }

        /// <summary>
        /// Checks if the given datasource supports this
        /// format.
        /// </summary>
        /// <param name="filename">the filename to check.</param>
        /// <returns>true if the format is supported.</returns>
        public static bool SupportsFormat(string filename)
        {
            // Any exception while parsing counts as unsupported, and so does a file with no
            // cultures or no keys.
            LanguageTexts l;
            try
            {
                l = new LanguageTexts(filename);
                if (l.Cultures.Length==0 ||
                    l.TranslationKeys.Length==0)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if this is a valid value for a given column.
        /// </summary>
        public override ValueValidationType IsValidValue(string column, object value)
        {
            // A label must be a non-empty string not starting with a digit; m_tblCache must
            // already exist, so GetTranslations has to have run.
            if (column == "linelabel")
            {
                string str_value = value as string;
                if (str_value == null)
                {
                    return ValueValidationType.Invalid;
                }
                if (str_value.Length == 0 || Char.IsDigit(str_value, 0))
                {
                    return ValueValidationType.Invalid;
                }
                // After escaping, the LIKE pattern has no wildcards left, so it acts as an
                // equality test; a single existing row with that label gives InvalidConstraint.
                if (m_tblCache.Select(
                    string.Format("{0} LIKE '{1}'", "linelabel", EscapeLikeValue(str_value))).Length == 1)
                {
                    return ValueValidationType.InvalidConstraint;
                }
            }
            // Other unique columns are checked the same way; strings go through the escaped LIKE,
            // other types are compared with = using the value's formatted text.
            if (m_tblCache.Columns[column].Unique)
            {
                if (m_tblCache.Columns[column].DataType == typeof(string))
                {
                    if (m_tblCache.Select(
                       string.Format("{0} LIKE '{1}'", column, EscapeLikeValue(Convert.ToString(value)))).Length == 1)
                    {   
                        return ValueValidationType.Invalid;
                    }
                }
                else
                {
                    if (m_tblCache.Select(
                       string.Format("{0} = {1}", column, value)).Length == 1)
                    {
                        return ValueValidationType.Invalid;
                    }
                }
            }
            return ValueValidationType.Valid;
        }
    }
}
