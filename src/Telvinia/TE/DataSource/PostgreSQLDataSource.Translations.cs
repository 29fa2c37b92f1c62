/*
 * Builds an in-memory DataTable copy of the PostgreSQL translation tables, writes each user edit
 * in that table back to the database through column events, and exports rows to a Telvinia XML
 * document. GetTranslations fills m_tblCache once from one query that joins tbl_expand, the
 * translation header and one tbl_translation alias per culture. It also records in
 * m_translationcoldefs which source table each column belongs to, and then attaches
 * HandleColumnChanging and HandleColumnChanged, which rely on that map and on the "id" column. The
 * GetXML overloads read rows of that cache, look up each entry's source file and add all context
 * content. The remaining methods manage connected clients, history clearing, restoring imported
 * files, culture mappings and the tbl_dictionaries links to translation memories and
 * terminologies.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Data;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Telvinia.Globalization;
using TEMaster;
using Telvinia.TE.Components;
using Telvinia.Data;
using Telvinia.DbFactory;
using Telvinia.TE.XML;


namespace Telvinia.TE.DataSource
{
    public partial class PostgreSQLDataSource : IDbDataSource
    {
        /// <summary>
        /// Returns the cached table if it was already built. Otherwise it queries the database
        /// once, fills the cache, and only then attaches the change handlers, so loading rows never
        /// runs the database write-back. If anything fails, m_tblCache is left null and the next
        /// call starts again from scratch.
        /// </summary>
        public override DataTable GetTranslations()
        {
            // Later calls return this same instance, including any edits made to it since it was
            // built, without touching the database.
            if (m_tblCache != null) { return m_tblCache; }

            m_tblCache = new DataTable();

            DbCommand cmd;

            
            // One connection serves both queries, and it is closed when the using block ends,
            // before AcceptChanges runs and the handlers are attached.
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                try
                {
                    // The column-to-source-table map is rebuilt together with the cache, and both
                    // change handlers look up every edited column in it.
                    m_translationcoldefs = new Dictionary<string, string>();
                
                    // get all compress entries and store them in a dictionary
                    Dictionary<int, int> compress_entries = new Dictionary<int, int>();

                    // Counts how many tbl_expand rows share each compressid. That count is later
                    // written into the "compressed" column, and the number of distinct groups is
                    // the divisor for progress reporting.
                    cmd = m_dbfactory.CreateCommand(conn, "select compressid, count(compressid) from tbl_expand group by compressid");

                    using (DbDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // PostgreSQL count() returns a 64-bit value, so it is read with
                            // GetInt64 and narrowed to int. The group by makes every compressid
                            // key unique, so Add cannot collide.
                            compress_entries.Add(r.GetInt32(0), (int)r.GetInt64(1));
                        }
                    }

                    // get the translation table entries as columns in the cache table
                    Dictionary<String, Int32> culture_map = new Dictionary<string, int>();
                    {
                        // Each culture gets a sequential index that becomes the suffix of its
                        // table alias in the query: the first culture is t0, the second t1, and so
                        // on.
                        int i = 0;
                        foreach (CultureEntry ci in CulCol.getAllCuls())
                        {
                            // Keyed by the effective culture name, which has to match both the
                            // part after '|' in translation column names and the culture value
                            // stored in tbl_translation. Two cultures with the same effective name
                            // would make Add throw.
                            culture_map.Add(ci.EffName, i++);
                        }
                    }

                    StringBuilder sb = new StringBuilder();

                    // Holds one select expression per database-backed column, in the same order as
                    // the cache columns.
                    List<String>     tselectcolnames = new List<string>();
                    {
                        // Each row here describes one cache column: its name, its CLR type, its
                        // default value and the table it comes from. The cache columns are created
                        // in the order of these rows.
                        DataTable dtTranslationColumns = GetTranslationColumns();
                        foreach (DataRow dr in dtTranslationColumns.Rows)
                        {
                            string colname = dr["columnname"].ToString();
                            
                            // AllowDBNull is false, so every cell must hold a value. The default
                            // value fills cells that are never assigned, such as the internal
                            // columns the fill loop skips.
                            var col = new DataColumn(colname, (Type) dr["columntype"])
                                {
                                    // please note DataColumn.DefaultValue 
                                    // requires that the value is exactly of columntype 
                                    DefaultValue = dr["defaultvalue"], 
                                    AllowDBNull = false
                                };

                            m_tblCache.Columns.Add(col);

                            // create the colname<->tablename mapping
                            m_translationcoldefs.Add((string) dr["columnname"], (string) dr["sourcetable"]);

                            // Columns whose source table matches none of the three branches get no
                            // select expression. The fill loop below must either skip them or fill
                            // them from elsewhere, as it does for "compressed" and the internal
                            // flag columns.
                            if (dr["sourcetable"].Equals("tbl_expand"))
                            {
                                // The quoted alias keeps the column name's exact case in the
                                // result set, so reader[colname] finds it later.
                                tselectcolnames.Add(String.Format("tex.{0} as \"{0}\"", colname));
                            }
                            else if (dr["sourcetable"].Equals("tbl_translation_header"))
                            {
                                tselectcolnames.Add(String.Format("th.{0} as \"{0}\"", colname));
                            }
                            else if (dr["sourcetable"].Equals("tbl_translation"))
                            {
                                // example for this case would be colname = "txt|en"
                                string[] mm = colname.Split(new char[] {'|'});

                                // For colname "txt|en", with "en" mapped to index 2, this yields
                                // t2.txt as "txt|en". The quotes also allow the '|' in the alias.
                                // A culture suffix missing from culture_map throws
                                // KeyNotFoundException, which the catch below wraps.
                                tselectcolnames.Add(String.Format("t{0}.{1} as \"{2}\"", 
                                                                  culture_map[mm[1]], 
                                                                  mm[0], 
                                                                  colname)); 
                            }
                        }

                        // tbl_expand drives the query, so each of its rows can appear even when
                        // the header or translation rows are missing.
                        sb.Append(String.Format("select {0} from tbl_expand tex\n", String.Join(",", tselectcolnames.ToArray())));

                        sb.Append("left join tbl_translation_header th on th.id=tex.compressid\n");

                        foreach (KeyValuePair<string,int> kvp in culture_map)
                        {
                            // One left join per culture, each limited to that culture, turns the
                            // per-culture translation rows into side-by-side columns of a single
                            // result row.
                            sb.Append(String.Format("left join tbl_translation t{0} on t{0}.tid=tex.compressid and t{0}.culture='{1}'\n",
                                                      kvp.Value,
                                                      kvp.Key));
                        }

                        // Keeps only rows whose fullid equals their compressid. Ordering by fullid
                        // fixes the row order of the cache.
                        sb.Append("where compressid=fullid order by fullid");



                        cmd = m_dbfactory.CreateCommand(conn, sb.ToString());

                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            int i = 0;
                            // Progress is reported before each row is added. With 200 groups, the
                            // fifth row reports 4 * 100 / 200 = 2 percent.
                            while (reader.Read())
                            {
                                // report the progress
                                ReportProgress((i++) * 100 / compress_entries.Count);

                                DataRow dr = m_tblCache.NewRow();

                                // The query has to return an integer "id" column, and its value is
                                // used as the key into compress_entries for this row.
                                int id = (int)reader["id"];


                                foreach (DataColumn c in m_tblCache.Columns)
                                {
                                    string cc = c.ColumnName;
                                    
                                    // The "compressed" column is not selected from the database.
                                    // It gets the group size counted earlier, for example 3 when
                                    // three expand rows share this compressid.
                                    if (cc == "compressed")
                                    {
                                        dr[cc] = compress_entries[id];
                                    }
                                    else if (cc == "RowChanged_Internal"
                                        || cc == "RowNew_Internal"
                                        || cc == "compressid"
                                        || cc == "compressed")
                                    {
                                        // These columns are not in the query, so skipping them
                                        // leaves their default values in place.
                                        continue;
                                    }
                                    else
                                    {
                                        // Copies by name, so every other cache column has to
                                        // appear under the same alias in the select list.
                                        dr[cc] = reader[cc];
                                    }
                                }

                                m_tblCache.Rows.Add(dr);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Drops the partly filled table so the early return at the top does not hand
                    // out an incomplete cache on the next call.
                    m_tblCache = null;
                    throw new DataSourceException(
                        "Error during creation of internal database cache table.", e);
                }
            }

            // Marks all loaded rows as unchanged, so only later edits show up as modified.
            m_tblCache.AcceptChanges();

            // HandleColumnChanging can reject an edit by throwing before the value is stored.
            // HandleColumnChanged then writes the stored value back to the database.
            m_tblCache.ColumnChanging += HandleColumnChanging;
            m_tblCache.ColumnChanged += HandleColumnChanged;


            return m_tblCache;
        }

        /// <summary>
        /// Counts source-culture translations, in rows where fullid equals compressid, whose text
        /// matches the term according to the database function contains_term. The term is passed as
        /// a parameter, while the source culture's effective name is formatted into the SQL.
        /// </summary>
        public override int GetTermCount(string txt)
        {
            Int64 i = 0;
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {

             DbCommand cmd = m_dbfactory.CreateCommand(conn, String.Format("select count(t1.tid) from tbl_expand tex left join tbl_translation t1 on tex.compressid=t1.tid and culture='{0}' where tex.fullid=tex.compressid and contains_term(t1.txt, :txt)", 
                                                        CulCol.Src.Eff.Name));

            cmd.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, txt));


            // The COUNT result arrives boxed as a 64-bit integer, so it is unboxed as Int64 before
            // being narrowed to int.
            i = (Int64)cmd.ExecuteScalar();

            return (int)i;
        }
        }

        // dont call Control.Invoke() in this method !!
        public override List<object[]> GetTranslationsMatchingTerm(BackgroundWorker worker, string term, Cul srccul, Cul tgtcul)
        {
            // Each result row is an object array of eight values in select order: an empty string,
            // compressid, source culture and text, target culture and text, another empty string,
            // and the header content type.
            List<object[]> retval = new List<object[]>();

            // Because of the left joins, the target culture, target text and content type can come
            // back as DBNull when no matching row exists for that entry.
            string cmd_txt = String.Format("select '', compressid, t1.culture, t1.txt, t2.culture, t2.txt, '', tth.contenttype from tbl_expand tex left join tbl_translation t1 on t1.tid=tex.compressid and t1.culture='{0}' left join tbl_translation t2 on t2.tid=tex.compressid and t2.culture='{1}' left join tbl_translation_header tth on tth.id=tex.compressid where compressid=fullid and contains_term(t1.txt, :txt);"
                                           , srccul.Name
                                           , tgtcul.Name);
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn, cmd_txt);
                cmd.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, term));

                using (DbDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // cancel the search in the middle if a cancel is
                        // requested
                        if (worker != null && worker.CancellationPending)
                        {
                            // Stops reading here. The rows gathered so far are discarded after the
                            // loop.
                            break;
                        }

                        // A new array is created for every row, because the same array is both
                        // kept in the list and passed to the worker.
                        object[] row = new object[r.FieldCount];
                        r.GetValues(row);
                        retval.Add(row);

                        // let searcher know what's going on (e.g., progress for progress bar)
                        if (worker != null)
                        {
                            // Passes the row itself as user state with the percentage fixed at 0,
                            // so the listener can show each match as it arrives.
                            worker.ReportProgress(0, row);
                        }

                    }
                }
            }
         

            // clean up the results of a cancel
            if (worker != null && worker.CancellationPending)
            {
                // A cancelled search returns an empty list rather than a partial one, whether the
                // cancel was seen inside the loop or arrived just after it.
                retval.Clear();
            }

            return retval;
        }


        /// <summary>
        /// Returns null if the cache has never been built. Otherwise it exports every cached row
        /// and then copies all context content and its references into the document. The connection
        /// opened below is reused for one source-file lookup per row, and a cancel during export
        /// also returns null.
        /// </summary>
        public override TelviniaXMLDocument GetXML()
        {
            if (m_tblCache == null) { return null; }

            TelviniaXMLDocument doc = new TelviniaXMLDocument();

            doc.Name = Filename;

            doc.SourceCulture = CulCol.Src.Eff;

            List<Cul> cultures = new List<Cul>();

            foreach (CultureEntry culture in CulCol.getAllCuls())
            {
                cultures.Add(culture.Int);
            }

            doc.Cultures = cultures;

            doc.FontInfo = m_fontinfo;
            doc.LenghtInfo = m_lengthinfo;


            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // Progress uses pre-increment, so the last row reports exactly 100: with 50 rows,
                // row 50 gives 50 * 100 / 50.
                int entrycount = m_tblCache.Rows.Count;
                int i = 0;
                foreach (DataRow row in m_tblCache.Rows)
                {
                    // report the progress
                    ReportProgress(((++i) * 100) / entrycount);
                    
                    // set the translation primary key
                    int tid = (int) row["id"];


                    TEContentType ct = TEContentType.ParseContentType(row["contenttype"]);

                    TelviniaXMLEntry entry = doc.CreateTranslation(tid);

                    entry.ContentType = ct;

                    // LengthRef is exported only when length info is loaded, the column exists and
                    // the cell holds a value.
                    if (m_lengthinfo != null && m_tblCache.Columns.Contains("LengthRef") && row["LengthRef"] != DBNull.Value)
                    {
                        entry.LengthRef = (string)row["LengthRef"];
                    }

                    // The comment columns are optional. Empty comments are left unset on the
                    // entry.
                    if (m_tblCache.Columns.Contains("CommentEN"))
                    {
                        if (!String.IsNullOrEmpty((string)row["CommentEN"]))
                        {
                            entry.CommentEN = (string)row["CommentEN"];
                        }
                    }

                    if (m_tblCache.Columns.Contains("CommentDE"))
                    {
                        if (!String.IsNullOrEmpty((string)row["CommentDE"]))
                        {
                            entry.CommentDE = (string)row["CommentDE"];
                        }
                    }

                    // The source file name is not kept in the cache, so it is fetched for each
                    // entry by its id. If no header row matches the id, Sourcefile stays unset.
                    string cmd_txt =
                        String.Format(
                            "select t2.sourcefilename from tbl_translation_header t1 left join tbl_datasource t2 on t1.sourcefileid=t2.id where t1.id={0};",
                            tid);

                    DbCommand cmd = m_dbfactory.CreateCommand(conn, cmd_txt);

                    using (DbDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            entry.Sourcefile = r.GetString(0);
                        }
                    }

                    foreach (Cul c in cultures)
                    {
                        // Checked once per culture, so a cancel aborts the whole export with null
                        // instead of returning a partial document.
                        if (CancellationPending) { return null; }

                        // The cached editstate text has to name an EditState member, otherwise
                        // Enum.Parse throws.
                        entry[c].EditState =
                            (EditState)Enum.Parse(typeof(EditState), row["editstate|" + c.Name].ToString());

                        row[c.ColNameText].ToString();

                        // Text, change user and change date come from the per-culture columns
                        // whose names end in '|' plus the culture name, for example changeusr|de.
                        // ColNameText supplies the name of the text column.
                        entry[c].Text = (string)row[c.ColNameText];

                        entry[c].ChangeUser = row["changeusr|" + c.Name].ToString();

                        // Convert.ToDateTime accepts a stored DateTime as it is, and would also
                        // parse a string value.
                        entry[c].ChangeDate = Convert.ToDateTime(row["changedate|" + c.Name]);
                    }
                }
               
                // now merge the content data into the xml document
                IContextInformation ci = GetContextInformation();

                // After all entries exist, every content stream from the context information is
                // stored into the document's XML, whichever rows were exported.
                List<ContentStream> contents = ci.GetAllContentAsList();

                XMLContextInformation xci = new XMLContextInformation(doc.Document);

                foreach (ContentStream c in contents)
                {
                    xci.StoreContent(c);
                }

                // Each key is linked to every id in its list, with one SetContentReference call
                // per pair.
                Dictionary<int, List<int>> refs = ci.GetContentReferences();

                foreach (KeyValuePair<int, List<Int32>> kvp in refs)
                {
                    foreach (int refid in kvp.Value)
                    {
                        xci.SetContentReference(kvp.Key, refid);
                    }
                }
                
                return doc;
            }
        }
        
        /// <summary>
        /// Does the same export as GetXML() but for a list of rows chosen by the caller, and
        /// returns null only when that list is null. The column checks still read m_tblCache, so
        /// the rows are expected to come from that table and the cache has to exist already.
        /// </summary>
        public override TelviniaXMLDocument GetXML(List<DataRow> datarowlist)
        {
            if (datarowlist == null) { return null; }

            TelviniaXMLDocument doc = new TelviniaXMLDocument();

            doc.Name = Filename;

            doc.SourceCulture = CulCol.Src.Eff;

            List<Cul> cultures = new List<Cul>();

            foreach (CultureEntry culture in CulCol.getAllCuls())
            {
                cultures.Add(culture.Int);
            }

            doc.Cultures = cultures;
            
            doc.FontInfo = m_fontinfo;
            doc.LenghtInfo = m_lengthinfo;

            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // An empty list skips the loop, so the progress division is never reached with a
                // zero divisor.
                int entrycount = datarowlist.Count;
                int i = 0;
                foreach (DataRow row in datarowlist)
                {
                    // report the progress
                    ReportProgress(((++i) * 100) / entrycount);

                    // set the translation primary key
                    int tid = (int)row["id"];

                    
                    TEContentType ct = TEContentType.ParseContentType(row["contenttype"]);

                    TelviniaXMLEntry entry = doc.CreateTranslation(tid);

                    entry.ContentType = ct;

                    if (m_lengthinfo != null && m_tblCache.Columns.Contains("LengthRef") && row["LengthRef"] != DBNull.Value)
                    {
                        entry.LengthRef = (string)row["LengthRef"];
                    }

                    if (m_tblCache.Columns.Contains("CommentEN"))
                    {
                        if (!String.IsNullOrEmpty((string)row["CommentEN"]))
                        {
                            entry.CommentEN = (string)row["CommentEN"];
                        }
                    }

                    if (m_tblCache.Columns.Contains("CommentDE"))
                    {
                        if (!String.IsNullOrEmpty((string)row["CommentDE"]))
                        {
                            entry.CommentDE = (string)row["CommentDE"];
                        }
                    }
                    
                    string cmd_txt =
                        String.Format(
                            "select t2.sourcefilename from tbl_translation_header t1 left join tbl_datasource t2 on t1.sourcefileid=t2.id where t1.id={0};",
                            tid);

                    DbCommand cmd = m_dbfactory.CreateCommand(conn, cmd_txt);

                    using (DbDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            entry.Sourcefile = r.GetString(0);
                        }
                    }

                    foreach (Cul c in cultures)
                    {
                        // As in the full export, a cancel returns null for the whole document.
                        if (CancellationPending) { return null; }

                        entry[c].EditState =
                            (EditState)Enum.Parse(typeof(EditState), row["editstate|" + c.Name].ToString());

                        row[c.ColNameText].ToString();

                        entry[c].Text = (string)row[c.ColNameText];

                        entry[c].ChangeUser = row["changeusr|" + c.Name].ToString();

                        entry[c].ChangeDate = Convert.ToDateTime(row["changedate|" + c.Name]);
                    }
                }


                // now merge the content data into the xml document
                IContextInformation ci = GetContextInformation();

                List<ContentStream> contents = ci.GetAllContentAsList();

                XMLContextInformation xci = new XMLContextInformation(doc.Document);

                // The context content is copied in full, even when only a few rows were exported.
                foreach (ContentStream c in contents)
                {
                    xci.StoreContent(c);
                }

                Dictionary<int, List<int>> refs = ci.GetContentReferences();

                foreach (KeyValuePair<int, List<Int32>> kvp in refs)
                {
                    foreach (int refid in kvp.Value)
                    {
                        xci.SetContentReference(kvp.Key, refid);
                    }
                }

                return doc;


            }
        }

        /// <summary>
        /// Runs before a proposed value is stored. Throwing LockedCellException here rejects the
        /// edit, so the cell keeps its old value. A column missing from m_translationcoldefs throws
        /// KeyNotFoundException, and columns mapped to other tables, such as tbl_expand, pass
        /// without any lock check.
        /// </summary>
        private void HandleColumnChanging(object sender, DataColumnChangeEventArgs e)
        {
            // whenever a column changing event is happening we need to check
            // if this cell can be altered.

            string tblname = m_translationcoldefs[e.Column.ColumnName];
            // The row's id is the tid used for the lock check.
            int tid = (int)e.Row["id"];

            if (tblname == "tbl_translation_header")
            {
                // Header cells do not belong to a culture, so the culture argument is null.
                if (IsCellLockedByOther(tblname, tid, e.Column.ColumnName, null))
                {
                    throw new LockedCellException();
                }
            }
            else if (tblname == "tbl_translation")
            {
                // Translation columns are named field|culture, so "txt|en" gives field txt and
                // culture en for the lock lookup.
                string[] m = e.Column.ColumnName.Split(new char[] {'|'});

                if (m.Length != 2)
                {
                    throw new DataSourceException(String.Format("wrong column format: {0}", e.Column.ColumnName));
                }

                if (IsCellLockedByOther(tblname, tid, m[0], m[1]))
                {
                    throw new LockedCellException();
                }
            }
        }

        /// <summary>
        /// Writes a cell value that was just stored to its source table, together with the current
        /// time and user, and then marks the data source as changed since the current revision.
        /// Only header and translation columns are written; columns from any other source table are
        /// ignored.
        /// </summary>
        private void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // suspend the code if the entire class is currently in a suspend state
            if (SuspendColumnChanged) { return; }

            // if the row is detached (happens during accepting subchanges) we donot
            // want to write back the column either.
            if (e.Row.RowState == DataRowState.Detached) { return; }

            DbCommand cmd;

            string colname = e.Column.ColumnName;
            
            int tid = (int)e.Row["id"];

            // A deleted row cannot be written back column by column, so this event refuses it.
            if (e.Row.RowState == DataRowState.Deleted)
            {
                throw new NotSupportedException("row deletion is not supported.");
            }

            // The content type is needed by the translation memory update further down.
            TEContentType ct = TEContentType.ParseContentType(e.Row["contenttype"]);
            
            // For a row that carries errors, the errors are cleared and nothing is written, so the
            // stored value stays in the cache without reaching the database.
            if (e.Row.HasErrors)
            {
                e.Row.ClearErrors();
                return;
            }

            
            // A column missing from the map throws at this lookup.
            string tablename = this.m_translationcoldefs[colname];

            if (tablename == "tbl_translation_header")
            {

                using (DbConnection conn = m_dbfactory.OpenConnection(true))
                {
                    // The column name is formatted into the SQL, while the value, time and user
                    // are passed as parameters. The row-tuple SET updates all three in one
                    // statement.
                    cmd =
                        m_dbfactory.CreateCommand(conn,
                                                   String.Format(
                                                                 "update tbl_translation_header set ({0}, changedate, changeusr) = (:v, :changedate, :changeusr) where id={1};",
                                                                 colname,
                                                                 tid.ToString()));

                    // The parameter's DbType comes from the CLR type of the proposed value via
                    // DbTypeMappings, so a type without a mapping throws.
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("v",
                        m_dbfactory.DbTypeMappings[e.ProposedValue.GetType()],
                        e.ProposedValue));

                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, System.DateTime.Now));

                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String, m_temaster.Username));

                    int i = cmd.ExecuteNonQuery();

                    // Exactly one header row has to match the id. If zero or several rows change,
                    // DataSourceException is raised while the cache already holds the new value.
                    if (i != 1)
                    {
                        throw new DataSourceException("Update Error, no records were modified.");
                    }
                }
                // Reached only after the write has succeeded.
                ChangedFromCurrentRevision = true;
            }
            else if (tablename == "tbl_translation")
            {
                string[] tmp = colname.Split(new char[] { '|' });

                if (tmp.Length != 2)
                {
                    throw new DataSourceException(String.Format("wrong column format: {0}", colname));
                }

                // if its not editstate we update the editstate colulmn accordently
                if (!colname.StartsWith("editstate|") && !colname.StartsWith("customflags|"))
                {
                    // For column txt|de, if editstate|de currently reads PreTranslated, it is
                    // switched to Edited.
                    if (e.Row["editstate|" + tmp[1]].ToString().Equals(EditState.PreTranslated.ToString()))
                    {
                        // This assignment raises the column events again for the editstate column,
                        // which writes it to the database through the same path. Editstate columns
                        // are excluded from this check, so the recursion stops after one level.
                        e.Row["editstate|" + tmp[1]] = EditState.Edited.ToString();

                        // Passes the id and the column name of the automatic change to
                        // OnDataChanged.
                        OnDataChanged(tid, "editstate|" + tmp[1]);
                    }
                }

                // Only edits of the target-culture text are pushed to a connected translation
                // memory, paired with the row's source text, and only while that memory's
                // LockChanges is false.
                if (m_connected_translation_memory != null && (!m_connected_translation_memory.LockChanges))
                {
                    if (colname.Equals(CulCol.Tgt.Eff.ColNameText))
                    {
                     m_connected_translation_memory.UpdateEntry(e.Row[CulCol.Src.Eff.ColNameText].ToString(),
                                                                e.Row[CulCol.Tgt.Eff.ColNameText].ToString(),
                                                                ct, CulCol.Src.Eff, CulCol.Tgt.Eff, Filename);
                    }
                }

                using (DbConnection conn = m_dbfactory.OpenConnection(true))
                {
                    // Updates the row for this tid and the culture taken from the column suffix,
                    // using the prefix as the field name. For example, txt|de updates txt where
                    // culture is 'de'.
                    cmd =
                        m_dbfactory.CreateCommand(conn,
                                                   String.Format(
                                                                 "update tbl_translation set ({0}, changedate, changeusr) = (:v,:changedate,:changeusr) where tid={1} and culture='{2}';",
                                                                 tmp[0], tid.ToString(), tmp[1]));

                    cmd.Parameters.Add(m_dbfactory.CreateParameter("v",
                        m_dbfactory.DbTypeMappings[e.ProposedValue.GetType()],
                        e.ProposedValue));

                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));

                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String, m_temaster.Username));

                    int i = cmd.ExecuteNonQuery();

                    if (i != 1)
                    {
                        // As for header columns, exactly one row has to change.
                        throw new DataSourceException("update Error, no records were modified");
                    }
                }

                ChangedFromCurrentRevision = true;
            }
        }
        
        /// <summary>
        /// Stops the polling thread and waits for it to finish before logging out and disposing the
        /// factory, so the thread does not run against a disposed factory.
        /// </summary>
        public override void Close()
        {
            m_PollStop = true;

            // warten bis thread nicht mehr pollt.
            if (m_threadpoll != null) { m_threadpoll.Join(); }

            m_contextinfo = null;
            Logout();


            // lock und connection schliessen
            m_dbfactory.Dispose();
        }

        public override void Dispose()
        {
            // Disposing shuts the data source down through the same steps as Close.
            Close();
        }

        protected override History GetHistoryObject()
        {
            // The history object receives the cache, its key column "id", the client id m_pid, and
            // a callback that reads SuspendColumnChanged on every call, so it always sees the
            // current suspend state.
            return new HistoryDB(m_tblCache, "id", m_dbfactory, m_pid, m_temaster.Username, () => { return SuspendColumnChanged; });
        }

        protected override IniObject GetIniObject()
        {
            return new IniObjectDB(m_dbfactory, m_temaster.Username);
        }


        /// <summary>
        /// Reads the whole tbl_connectedclients table into a new DataTable with all rows marked
        /// unchanged. Database errors are wrapped in DataSourceException.
        /// </summary>
        public override DataTable GetConnectedClients()
        {
            DataTable dt = new DataTable();

            try
            {
                using (DbConnection conn = m_dbfactory.OpenConnection())
                {
                    // remove stale entries before the get trying to
                    // fetch the list
                    DbCommand remove_stale = m_dbfactory.CreateCommand(conn, "select removenotconnectedusers()");

                    // ExecuteNonQuery discards the result of this select; only the side effect of
                    // calling the function matters.
                    remove_stale.ExecuteNonQuery();

                    DbDataAdapter dda = m_dbfactory.CreateDataAdapter(conn, "select * from tbl_connectedclients");

                    dda.Fill(dt);

                    dt.AcceptChanges();

                    return dt;
                }
            }
            catch (DbException dbex)
            {
                throw new DataSourceException("could not retrieve client table", dbex);
            }
        }

        /// <summary>
        /// Deletes all of tbl_history only when exactly one client is connected. It returns false
        /// when zero or several clients are listed, and throws when the single listed client is not
        /// m_pid.
        /// </summary>
        public override bool ClearHistory()
        {
            DataTable dt = GetConnectedClients();

            // do we have more connected clients
            if (dt.Rows.Count != 1)
            {
                return false;
            }

            if (((int)dt.Rows[0]["clientconnectionid"]) != m_pid)
            {
                throw new DataSourceException("could not delete the history: client id mismatch.");
            }

            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                try
                {
                    DbCommand clear = m_dbfactory.CreateCommand(conn, "delete from tbl_history");

                    clear.ExecuteNonQuery();
                }
                catch (DbException dbex)
                {
                    throw new DataSourceException("could not delete the history", dbex);
                }
            }

            return true;
        }

        /// <summary>
        /// Writes every stored file that belongs to the named data source into folder, keeping only
        /// the file name part of each stored name. It returns false at the first IOException,
        /// possibly after earlier files were written, and true otherwise, including when no files
        /// match.
        /// </summary>
        public override bool RestoreImportedFiles(string folder, string file)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand getFiles = m_dbfactory.CreateCommand(conn, "SELECT filename, sourcefiledata from tbl_datasource_files, tbl_datasource WHERE tbl_datasource_files.datasource_id = tbl_datasource.id AND tbl_datasource.sourcefilename = :filename");
                getFiles.Parameters.Add(m_dbfactory.CreateParameter("filename", DbType.String, file));
                using (DbDataReader reader = getFiles.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string origfile = (string)reader[0];
                        var filepath = Path.Combine(folder, Path.GetFileName(origfile));
                        // The blob column is read whole as a byte array.
                        byte[] data = (byte[])reader[1];
                        try
                        {
                            // FileMode.Create overwrites any existing file with the same name.
                            using (FileStream fileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                            {
                                using (var dataStream = new BinaryWriter(new BufferedStream(fileStream)))
                                {
                                    dataStream.Write(data);
                                }
                            }
                        }
                        catch (System.IO.IOException)
                        {
                            // Files written before the failure stay on disk.
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Builds a culture collection from the tbl_cultures rows of the given source file. A row
        /// without replaceculture adds the culture as itself. A row with one adds the culture with
        /// replaceculture as its effective culture, and falls back to the invariant culture,
        /// keeping the stored tag, when CulFac cannot parse the culture tag.
        /// </summary>
        public override CultureCollection GetCultureMappings(string filename)
        {
            CultureCollection cc = new CultureCollection();

            // A result of -1 is treated as failure and turned into an exception.
            int srcfileid = FindSourcefileID(0, filename, true);

            if (srcfileid == -1)
            {
                throw new DataSourceException("could not retrieve the culture mappings");
            }
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                try
                {
                    DbCommand fetch = m_dbfactory.CreateCommand(conn, String.Format("select * from tbl_cultures where sourcefileid={0}", srcfileid));

                    using (DbDataReader r = fetch.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            string culture = r["culture"].ToString();
                            string replaceculture = r["replaceculture"].ToString();

                            if (String.IsNullOrEmpty(replaceculture))
                            {
                                cc.AddInternalCulture(CulFac.FromIETF(culture, false), culture);
                            }
                            else
                            {
                                // The replacement tag is parsed outside the try, so only the
                                // original culture tag gets the invariant fallback.
                                Cul replace = CulFac.FromIETF(replaceculture, false);
                                Cul newculture = null;

                                try
                                {
                                    newculture = CulFac.FromIETF(culture, false);

                                    CultureEntry ce = cc.AddInternalCulture(newculture, culture);

                                    ce.SetEff(replace);
                                }
                                catch (ArgumentException)
                                {
                                    CultureEntry ce = cc.AddInternalCulture(Cul.InvariantCulture, culture);

                                    ce.SetEff(replace);
                                }
                            }
                        }
                    }
                }
                catch (DbException dbex)
                {
                    throw new DataSourceException("could not retrieve the culture mappings", dbex);
                }
            }

            return cc;
        }

        /// <summary>
        /// Scans all dictionary links and replaces m_connected_translation_memory for each PGTM or
        /// TMXTM row, so with several such rows the last one read wins. Other types are ignored,
        /// and when none match, the memory held before the call is returned unchanged.
        /// </summary>
        public override ITranslationMemory GetConnectedTranslationMemory()
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand fetchtc = m_dbfactory.CreateCommand(conn, "select * from tbl_dictionaries");

                using (DbDataReader r = fetchtc.ExecuteReader())
                {
                    while (r.Read())
                    {
                        DictionaryType c = (DictionaryType)Enum.Parse(typeof(DictionaryType), r["dictionarytype"].ToString());

                        string d = r["dictionary"].ToString();

                        if (c == DictionaryType.PGTM)
                        {
                            string host, db;
                            int port;

                            // Splits the link string into database, host and port; the memory
                            // below is built from the database name.
                            StringOps.GetDBHostPort(d, out db, out host, out port);

                            // we have only a single tm connection atm
                            m_connected_translation_memory = new PostgresDBTranslationMemory(m_temaster, db);
                        }
                        else if (c == DictionaryType.TMXTM)
                        {
                            m_connected_translation_memory = new TMXTranslationMemory((string)r["dictionary"]);
                        }
                    }
                }
            }

            return m_connected_translation_memory;
        }

        /// <summary>
        /// Accepts only PostgresDBTranslationMemory. The link is stored in the form db@host:port
        /// with the memory's Type as dictionarytype, and tm becomes the connected memory only after
        /// the insert has succeeded.
        /// </summary>
        public override void AddTranslationMemoryConnection(ITranslationMemory tm)
        {
            if (!(tm is PostgresDBTranslationMemory))
            {
                // currently only connection to the own type of translation
                // memory allowed.
                throw new ArgumentException("only connection to postgres translation memory allowed");
            }

            string host, db;
            int port;

            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                StringOps.GetDBHostPort(tm.Name, out db, out host, out port);

                try
                {
                    DbCommand addtmcmd =
                        m_dbfactory.CreateCommand(conn,
                                                   String.Format(
                                                                 "insert into tbl_dictionaries (dictionary, dictionarytype) values(:dictionary, '{0}');",
                                                                 tm.Type));

                    // For example, database db on host host at port 5432 is stored as
                    // "db@host:5432".
                    addtmcmd.Parameters.Add(m_dbfactory.CreateParameter("dictionary", DbType.String, String.Format("{0}@{1}:{2}", db, host, port)));

                    addtmcmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw new DataSourceException("Could not add translation memory connection", e);
                }
            }

            m_connected_translation_memory = tm;
        }

        /// <summary>
        /// Deletes the link in both stored forms, with and without the port, and clears the
        /// connected memory even when no row matched.
        /// </summary>
        public override void RemoveTranslationMemoryConnection(ITranslationMemory tm)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // set the hostname, dbname and port
                string host, db;
                int port;

                StringOps.GetDBHostPort(tm.Name, out db, out host, out port);

                DbCommand deltmconn = CreateDeleteDictionaryCommand(conn, db, host, port, tm.Type.ToString());

                deltmconn.ExecuteNonQuery();
            }

            m_connected_translation_memory = null;
        }

        /// <summary>
        /// Collects every PGTerm and TBXTerm link into a new collection. Database terminologies are
        /// built from the database name, and TBX ones from the stored path.
        /// </summary>
        public override TerminologyCollection GetConnectedTerminologies()
        {
            TerminologyCollection terminologies = new TerminologyCollection();

            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand fetchdicts = m_dbfactory.CreateCommand(conn, "select * from tbl_dictionaries");
                using (DbDataReader r = fetchdicts.ExecuteReader())
                {
                    while (r.Read())
                    {
                        DictionaryType c = (DictionaryType)Enum.Parse(typeof(DictionaryType), r["dictionarytype"].ToString());
                        string d = r["dictionary"].ToString();

                        if (c == DictionaryType.PGTerm)
                        {
                            string host, db;
                            int port;

                            StringOps.GetDBHostPort(d, out db, out host, out port);
                            terminologies.Add(new PostgresDBTerminology(m_temaster, db));
                        }
                        else if (c == DictionaryType.TBXTerm)
                        {
                            terminologies.Add(new TBXTerminology((string)r["dictionary"]));
                        }
                    }
                }
            }

            return terminologies;
        }

        public override void AddTerminologyConnection(ITerminology terminology)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand addtdictcmd = m_dbfactory.CreateCommand(conn, String.Format("insert into tbl_dictionaries (dictionary, dictionarytype) values(:dictionary, '{0}')", terminology.Type));
                // A null Name is stored as an empty string.
                addtdictcmd.Parameters.Add(m_dbfactory.CreateParameter("dictionary", DbType.String, terminology.Name ?? String.Empty));
                addtdictcmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true as soon as one delete removes a row. TBX links are matched by exact path.
        /// Database links are tried first with the host as given, then with the host's DNS
        /// canonical name, then with each of its IP addresses, each time with and without the port.
        /// </summary>
        public override bool RemoveTerminologyConnection(ITerminology terminology)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                if (terminology == null) { return false; }

                // a terminology file is stored by its path
                if (terminology.Type == DictionaryType.TBXTerm)
                {
                    DbCommand deltbx = m_dbfactory.CreateCommand(conn, "delete from tbl_dictionaries where dictionary=:dictionary and dictionarytype=:dictionarytype");
                    deltbx.Parameters.Add(m_dbfactory.CreateParameter("dictionary", DbType.String, terminology.Name));
                    deltbx.Parameters.Add(m_dbfactory.CreateParameter("dictionarytype", DbType.String, terminology.Type.ToString()));
                    return deltbx.ExecuteNonQuery() > 0;
                }

                // set the hostname and port
                string host, db;
                int port;

                StringOps.GetDBHostPort(terminology.Name, out db, out host, out port);

                DbCommand deltconn = CreateDeleteDictionaryCommand(conn, db, host, port, terminology.Type.ToString());

                if (deltconn.ExecuteNonQuery() > 0) { return true; }

                // do a querie on the ips
                try
                {
                    // DNS failures are swallowed by the catch below, and the method ends with
                    // false.
                    IPHostEntry ipHostEntry = Dns.GetHostEntry(host);

                    deltconn = CreateDeleteDictionaryCommand(conn, db, ipHostEntry.HostName, port, terminology.Type.ToString());

                    if (deltconn.ExecuteNonQuery() > 0) { return true; }

                    foreach (IPAddress ipAddress in ipHostEntry.AddressList)
                    {
                        deltconn = CreateDeleteDictionaryCommand(conn, db, ipAddress.ToString(), port, terminology.Type.ToString());

                        if (deltconn.ExecuteNonQuery() > 0) { return true; }
                    }
                }
                catch (Exception) { }
            }

            return false;
        }

        /// <summary>
        /// Builds a delete that matches both link forms, db@host and db@host:port, for the given
        /// type, so a link stored either way is removed.
        /// </summary>
        private DbCommand CreateDeleteDictionaryCommand(DbConnection conn, string db, string host, int port, string type)
        {
            DbCommand cmd = m_dbfactory.CreateCommand(conn, String.Format("delete from tbl_dictionaries where (dictionary=:dictionary or dictionary=:dictionaryport) and dictionarytype='{0}'", type));

            cmd.Parameters.Add(m_dbfactory.CreateParameter("dictionary", DbType.String, String.Format("{0}@{1}", db, host)));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("dictionaryport", DbType.String, String.Format("{0}@{1}:{2}", db, host, port)));

            return cmd;
        }



        /// <summary>
        /// Every value is reported as valid, whatever the column.
        /// </summary>
        public override ValueValidationType IsValidValue(string column, object value)
        {
            // this is handled by the DBFactory...
            return ValueValidationType.Valid;
        }

        /// <summary>
        /// Changing fonts is not supported by this data source, so the call always throws.
        /// </summary>
        public override void ChangeFonts(Dictionary<CultureEntry, string> fonts, bool backup, BackupFileFormat format)
        {
            throw new NotImplementedException("The method or operation is not supported.");
        }
    }
}
