/*
 * Stores and edits a translation project in PostgreSQL through connections from m_dbfactory, while
 * keeping the in-memory table m_tblCache in step with the database. The XML import matches cached
 * rows by id. The translation-table import matches rows by cleaned source text and writes every
 * change both to the cache and to tbl_translation. ImportData loads a new source file with its
 * cultures, font and length info inside one transaction, then passes the rows to the create, merge
 * and compress steps. Cell locks are rows in tbl_rowlock tagged with the session id m_pid, so
 * cells being edited in another session can be found and skipped. The batch writers set
 * SuspendColumnChanged and the translation memory's LockChanges before their loop and clear them
 * afterwards.
 */
namespace Telvinia.TE.DataSource
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using Telvinia.DbFactory;
    using Telvinia.Diagnostics;
    using Telvinia.Globalization;
    using Telvinia.TE.Components;
    using Telvinia.TE.Forms;
    using Telvinia.TE.XML;
    using System.Xml;
    using Telvinia.Data.SpellCheck;
    using System.Linq;
    using System.Text;
    using Telvinia.Spreadsheet;
    using System.IO;
    using System.Threading;
    using Telvinia.IO.Stream;
    using TEMaster;
    using System.Data.SqlTypes;
    using Telvinia.Data;
    using Telvinia.Data.RalroRix;

    public partial class PostgreSQLDataSource : IDbDataSource
    {
        /// <summary>
        /// Applies an XML export back onto the cached rows. Each entry is matched by id. Non-source
        /// cultures get their text and edit state replaced where they differ, while the source
        /// culture only raises a warning on a mismatch. Returns the number of warnings, or -1 when
        /// cancellation is pending. Afterwards the export's content streams and content references
        /// are merged into this source.
        /// </summary>
        public override int ImportXML(TelviniaXMLDocument import, ImportModes importmode)
        {
            //check database hash
            if (!import.Name.Equals(Filename))
            {
                // The export carries the name of the database it came from, so any other name
                // stops the import before a single row is read.
                throw new DataSourceException("XML file and database do not match.\nThe XML file has been exported from another database or file.");
            }

            //import culture check.
            List<Cul> lcul = import.Cultures;
            Cul cul_src = import.SourceCulture;

            // Every culture in the export must already exist as an internal culture; one unknown
            // culture aborts the import with nothing changed.
            foreach (Cul c in lcul)
            {
                if (!CulCol.HasIntCul(c))
                  throw new DataSourceException("Postgres:ImportData: cultures do not match.");
            }

            int nWarnings = 0;
            int id;

            //update cache
            Dictionary<int, DataRow> table = new Dictionary<int, DataRow>();
            // Indexes the cache rows by id so that each entry lookup is a single dictionary hit; a
            // duplicate id in the cache would make Add throw here.
            foreach (DataRow row in m_tblCache.Rows)
            {
                table.Add((int)row["id"], row);
            }

            var trans = import.Translations;
            var total = trans.Count;
            int i = 0;
            // Translation memory changes are held back while cached rows are rewritten, and
            // released again once the entry loop has finished.
            if (m_connected_translation_memory != null)
                m_connected_translation_memory.LockChanges = true;
            try
            {
            foreach (TelviniaXMLEntry e in trans)
            {
                if (CancellationPending) return -1;
                // Progress is reported before each entry is handled. With 200 entries the first
                // reports 1*100/200 = 0 in integer division and the last reports 100. When there
                // are no entries the loop never runs, so there is no division by zero.
                ReportProgress((++i) * 100 /total);
                id = e.Id;
                if (!table.ContainsKey(id))
                {
                    // An entry whose id is not in the cache is skipped with a warning that carries
                    // the entry's source text, and it adds one to the count.
                    OnDataSourceWarning("warning.ImportNoIDMatch", id, e[CulCol.Src.Int].Text);
                    nWarnings++;
                    continue;
                }

                foreach (Cul c in lcul)
                {
                    if (c.Equals(cul_src)) //check for different source text
                    {
                        if (!table[id][c.ColNameText].Equals(e[c].Text))
                        {
                            // The warning carries the database's current source text, not the
                            // imported text, and the source cell is left exactly as it was.
                            OnDataSourceWarning("message.ImportXMLdifferentSourcetext", id, table[id][c.ColNameText].ToString());
                            nWarnings++;
                        }
                    }
                    else
                    {
                        // A cell is assigned only when its value differs, so unchanged cells don't
                        // raise the table's column-change events.
                        if (!table[id][c.ColNameText].Equals(e[c].Text))
                        {
                            table[id][c.ColNameText] = e[c].Text;
                        }

                        // Edit state is kept per culture in an "editstate|<culture name>" column
                        // as the enum's integer in string form. For example, an edit state whose
                        // value is 2 is compared with and stored as "2".
                        if (!table[id]["editstate|" + c.Name].Equals(((int)e[c].EditState).ToString()))
                        {
                            table[id]["editstate|" + c.Name] = ((int)e[c].EditState).ToString();
                        }
                    }
                }
            }

            }
            finally
            {
                if (m_connected_translation_memory != null)
                    m_connected_translation_memory.LockChanges = false;
            }

            //---------
            //import text content references
            XMLContextInformation xmlcontext = new XMLContextInformation(import.Document);
            // All content streams from the export are stored here. References are then added only
            // for pairs of translation id and content id that this source doesn't already hold.
            IContextInformation selfcontext = this.GetContextInformation();
            List<ContentStream> contentlist = xmlcontext.GetAllContentAsList();
            foreach (ContentStream content in contentlist)
            {
                selfcontext.StoreContent(content);
            }
            Dictionary<int, List<int>> importReferences = xmlcontext.GetContentReferences();
            Dictionary<int, List<int>> selfReferences = selfcontext.GetContentReferences();
            foreach (KeyValuePair<int, List<int>> refEntry in importReferences)
            {
                foreach (int conid in refEntry.Value)
                {
                    // For example, if the import maps 5 to [1, 2] and this source maps 5 to [2],
                    // only the pair (5, 1) is added.
                    if (!selfReferences.ContainsKey(refEntry.Key) || !selfReferences[refEntry.Key].Contains(conid))
                        selfcontext.SetContentReference(refEntry.Key, conid);
                }
            }
            //---------
            ChangedFromCurrentRevision = true;
            // The count covers entries with no matching id and entries with a differing source
            // text.
            return nWarnings;
        }


        /// <summary>
        /// Fills target-language cells from an imported table by matching source text. First it
        /// builds a map from each import source text to its target text and row. Then it walks
        /// every cached row, skips targets that already have text unless overwrite is set, and
        /// converts the import text to the row's content type. Each change is written to the cache
        /// and to tbl_translation inside one transaction. nwarnings counts the rows where a
        /// LockedCellException was caught.
        /// </summary>
        protected void __importTranslationsbyContentTypev2(DataTable import, Cul sourceculture, Cul targetculture, bool overwrite, bool update_tm, out int nwarnings)
        {
            //check we have correct column names
            if (!Culture.IsSameLanguage(CulCol.Src.Eff, sourceculture) ||
                !Culture.IsSameLanguage(CulCol.Tgt.Eff, targetculture))
            {
                // Both cultures are compared by language only, against the project's effective
                // source and target, so a mismatch stops the import before any row is read.
                throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("exception.CulturesNotMatching"));
            }

            // The key is the import's source text exactly as written. The value pairs the import's
            // target text with its row, so later steps can read that row's content type and change
            // date.
            Dictionary<string, KeyValuePair<string, DataRow>> trans2add = new Dictionary<string, KeyValuePair<string, DataRow>>();

            nwarnings = 0;

            //fill the translations
            foreach (DataRow row in import.Rows)
            {
                try
                {
                    var srctext = row[sourceculture.ColNameText].ToString();
                    var tgttext = row[targetculture.ColNameText].ToString();

                    var contenttype = Components.TEContentType.ParseContentType(row["contenttype"]);

                    // The first row seen for a source text is kept unless a later row has a newer
                    // "changedate|" value. So of two rows with the same source text, the one
                    // changed later wins whichever comes first.
                    if (!trans2add.ContainsKey(srctext))
                    {
                        trans2add.Add(srctext, new KeyValuePair<string, DataRow>(tgttext, row));
                    }
                    else //re-use the translation with the latest change date
                    {
                        try
                        {
                            // When the column is missing, or either value is not a DateTime, the
                            // cast fails inside the try, and the row seen first stays in place.
                            if (row.Table.Columns.Contains("changedate|"))
                            {
                                var changedate1 = (DateTime)row["changedate|"];
                                var changedate2 = (DateTime)trans2add[srctext].Value["changedate|"];
                                if (changedate1 > changedate2)
                                {
                                    trans2add[srctext] =
                                        new KeyValuePair<string, DataRow>(tgttext, row);
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { } //skips identical source text
            }

            // When update_tm is false the memory is locked, so the writes below don't feed it. The
            // finally block unlocks it in every case.
            if (m_connected_translation_memory != null)
                m_connected_translation_memory.LockChanges = !update_tm;

            // Stays set for the whole batch and is cleared in the finally block, so column-change
            // handling is paused while the cache rows are rewritten.
            SuspendColumnChanged = true;

            using (var dbconnection = m_dbfactory.OpenConnection(true))
            {
                // Every update shares one transaction. Any exception other than a locked cell
                // rolls back all rows written so far and is rethrown as a DataSourceException.
                var dbtrans = dbconnection.BeginTransaction();
                try
                {
                    int progress = 0;
                    //insert translations
                    foreach (DataRow dbrow in m_tblCache.Rows)
                    {
                        // Progress is reported before each row. With 400 cached rows, row 0
                        // reports 0 and the last row reports 399*100/400 = 99.
                        ReportProgress((progress++) * 100 / m_tblCache.Rows.Count);
                        try
                        {
                            var contenttype = Components.TEContentType.ParseContentType(dbrow["contenttype"]);

                            //existing translation
                            var existingtrans = (string)dbrow[targetculture.ColNameText];
                            //substitue context elements
                            var existingtransclean = Components.StringOps.SubstituteXMLText(existingtrans, false, false, contenttype);

                            // Without overwrite, a row is left alone once its target has any text
                            // after substitution and trimming; targets that are only whitespace
                            // are still filled.
                            if (!overwrite && existingtransclean.Trim() != "") continue;

                            var dbsource = (string)dbrow[sourceculture.ColNameText];
                            //substitue context elements
                            var dbsourceclean = Components.StringOps.SubstituteXMLText(dbsource, false, false, contenttype);

                            // The cached source is cleaned in the same way before the lookup, but
                            // the import keys were stored as written, so a match needs the import
                            // text to equal the cleaned database text.
                            if (trans2add.ContainsKey(dbsourceclean))
                            {
                                var clean_importtrans = trans2add[dbsourceclean].Key;
                                var importcontenttype = Components.TEContentType.ParseContentType(trans2add[dbsourceclean].Value["contenttype"]);

                                string newtranslation = null;

                                //same content type (or general = general)
                                if (importcontenttype.Value == contenttype.Value)
                                {
                                    // When the content types match, the import text is used as it
                                    // is. For XML content, the field tags are then put back in
                                    // from the database source.
                                    newtranslation = clean_importtrans;

                                    //need to convert non-xml translations into XML if it's a XML source text
                                    if (contenttype.IsXMLContent)
                                    {
                                        // The field tags are read from the raw database source,
                                        // not the cleaned one, so the new translation gets the
                                        // same tags that the source text carries.
                                        var tags = Components.StringOps.GetTagList(dbsource, "field");
                                        newtranslation = Components.StringOps.SubstituteReplacementTags(newtranslation, tags, contenttype);
                                    }
                                }
                                //style conversions
                                else if (contenttype.Value == TEContentTypes.NONE) //if we don't know the format of the target text then just write the original plain text over the top
                                    newtranslation = clean_importtrans;
                                else if (importcontenttype.Value == TEContentTypes.NONE)
                                {
                                   
                                    // Plain import text going into a formatted target: the
                                    // existing translation is parsed, its text is cleared, the
                                    // plain text is inserted at the start, and the document is
                                    // serialized back, which keeps the existing structure.
                                    var parser = TextParserFactory.GetParser(contenttype);
                                    var doc = parser.ParseData(existingtrans);
                                    doc.ClearText();
                                    doc.Insert(0, 0, clean_importtrans);
                                    newtranslation = parser.GetData(doc);
                                }
                                //field to csv/exp
                                else if (contenttype.Value == TEContentTypes.EXPFILE)
                                {
                                    // For exp-file targets, a failed tag substitution skips the
                                    // row entirely and leaves its translation as it was.
                                    try
                                    {
                                        var tags = Components.StringOps.GetTagList(dbsource, "field");
                                        newtranslation = Components.StringOps.SubstituteReplacementTags(trans2add[dbsourceclean].Key, tags, contenttype);
                                    }
                                    catch (Exception) { continue; }

                                    // A result that is not already wrapped is put inside a text
                                    // element. WriteString escapes characters such as < and &, so
                                    // "A & B" becomes "<text>A &amp; B</text>".
                                    if (!newtranslation.StartsWith("<text"))
                                    {
                                        var sb = new System.Text.StringBuilder();
                                        using (var xmlwriter = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                                        {
                                            xmlwriter.WriteStartElement("text");
                                            xmlwriter.WriteString(newtranslation);
                                            xmlwriter.WriteEndElement();
                                            xmlwriter.Flush();
                                            newtranslation = sb.ToString();
                                            xmlwriter.Close();
                                        }
                                    }
                                }
                                // A row is written only when a non-empty translation was chosen
                                // and it differs from the cell. Content-type pairs that match no
                                // branch above leave newtranslation null, so nothing is written
                                // for them.
                                if (!String.IsNullOrEmpty(newtranslation) &&
                                    !(dbrow[targetculture.ColNameText]).Equals(newtranslation)) //only update if necessary!
                                {
                                    //trigger may indicate change is made to translation
                                    dbrow[targetculture.ColNameText] = newtranslation;
                                    // Marks the cached row as changed, next to the
                                    // TRANSLATION_CHANGED bit set below.
                                    dbrow["RowChanged_Internal"] = true;

                                    // The flag is OR-ed into this culture's existing flags, so
                                    // bits that are already set stay set, and importing the same
                                    // text again adds nothing new.
                                    var rowflags = ((long)dbrow["customflags|" + targetculture.Name] | (long)RowFlags.TRANSLATION_CHANGED);
                                    dbrow["customflags|" + targetculture.Name] = rowflags;

                                    //update database
                                    var cmd = m_dbfactory.CreateCommand(dbtrans, "update tbl_translation set (txt, changedate, changeusr, customflags) = (:v,:changedate,:changeusr, :flags) where tid=:tid and culture=:culture;");
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("v", DbType.String, newtranslation));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String, m_temaster.Username));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("flags", DbType.Int64, rowflags));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tid", DbType.Int32, dbrow["id"]));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, targetculture.Name));
                                    cmd.ExecuteNonQuery();
                                    //update tm
                                    if (m_connected_translation_memory != null)
                                        m_connected_translation_memory.UpdateEntry(dbsource, newtranslation, contenttype, CulCol.Src.Eff, CulCol.Tgt.Eff, Filename);
                                    // Notifies listeners of each changed cell by its row id and
                                    // column name, then marks the project as changed since the
                                    // current revision.
                                    OnDataChanged((int)dbrow["id"], targetculture.ColNameText);
                                    ChangedFromCurrentRevision = true;
                                }
                            }
                        }
                        catch (LockedCellException) //respect locked cells.  Just skip this one.
                        {
                            // A locked cell only costs a warning; the loop goes on and the
                            // transaction still commits.
                            OnDataSourceWarning("warning.LockedCellSkipped", (string)dbrow[sourceculture.ColNameText]);
                            nwarnings++;
                        }
                    }

                    dbtrans.Commit();
                }
                catch (Exception ex)
                {
                    // The rollback undoes every tbl_translation update from this call, and the
                    // original exception is kept as the inner exception.
                    dbtrans.Rollback();
                    throw new DataSourceException(ex.Message, ex);
                }
                finally
                {
                    if (m_connected_translation_memory != null)
                        m_connected_translation_memory.LockChanges = false;
                    SuspendColumnChanged = false;
                }
            }
        }


        /// <summary>
        /// Public entry point for importing a translation table; all the work is done in
        /// __importTranslationsbyContentTypev2.
        /// </summary>
        public override void ImportTranslations(DataTable import, Cul sourceculture, Cul targetculture, bool overwrite, bool update_tm, out int nwarnings)
        {
            __importTranslationsbyContentTypev2(import, sourceculture, targetculture, overwrite, update_tm, out nwarnings);
        }


        /// <summary>
        /// Empties one culture's text for the given rows while keeping each document's markup. Each
        /// text is parsed with the row's content type, cleared, and serialized back to both the
        /// cache and tbl_translation. Rows locked by another session are skipped. All updates share
        /// one transaction, which commits at the end or rolls back on any exception.
        /// </summary>
        public override void ClearTextColumn(List<DataRow> rows, Cul culture)
        {
            SuspendColumnChanged = true;
            using (var dbconnection = m_dbfactory.OpenConnection(true))
            {
                var dbtrans = dbconnection.BeginTransaction();
                try
                {
                    int progress = 0;
                    foreach (DataRow row in rows)
                    {
                        // Each row runs its own lock query on a fresh connection, so the check
                        // reflects the locks at that moment.
                        if (!IsCellLockedByOther("tbl_translation", (int)row["id"], "txt", culture.Name))
                        {
                            var parser = TextParserFactory.GetParser(row["contenttype"].ToString());
                            var txt = row[culture.ColNameText].ToString();
                            var doc = parser.ParseData(txt);
                            doc.ClearText();
                            var newtxt = parser.GetData(doc).ToString();
                            row[culture.ColNameText] = newtxt;

                            //update database
                            var cmd = m_dbfactory.CreateCommand(dbtrans, "update tbl_translation set (txt, changedate, changeusr) = (:v,:changedate,:changeusr) where tid=:tid and culture=:culture;");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("v", DbType.String, newtxt));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String, m_temaster.Username));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("tid", DbType.Int32, row["id"]));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, culture.Name));
                            cmd.ExecuteNonQuery();
                        }

                        // Progress counts every row, including skipped ones; with 10 rows it
                        // reports 0, 10, and so on up to 90.
                        ReportProgress((progress++) * 100 / rows.Count);
                    }
                    dbtrans.Commit();
                }
                catch (Exception e)
                {
                    dbtrans.Rollback();
                    SuspendColumnChanged = false;
                    throw new DataSourceException(e.Message, e);
                }
            }
            SuspendColumnChanged = false;
        }


        /// <summary>
        /// Checks a file against the sources recorded in tbl_datasource_files, by filename and CRC. The
        /// first row with the same filename decides the result: Identical when the stored CRC
        /// equals the file's CRC, otherwise CRCMismatch. When rows exist but none has that
        /// filename, the result is No; when the table is empty it stays Unknown.
        /// </summary>
        public override SourceExistState FileExists(FileDataSource fileds)
        {
            long closedxml_crc;
            var res = SourceExistState.Unknown;
            try
            {
                // Reading the stream for the CRC can fail; that failure is reported as a
                // DataSourceException with the cause attached.
                closedxml_crc = Helpers.CalculateCRC(fileds.FileStream);
            }
            catch (Exception e)
            {
                throw new DataSourceException("Could not open file for reading.", e);
            }

            DataTable tbl = new DataTable();
            using (var dbconnection = m_dbfactory.OpenConnection(false))
            {
                // The whole table is loaded and scanned in memory. The filename comparison uses
                // string equality, so it is exact and case-sensitive.
                DbDataAdapter myDataAdapter = m_dbfactory.CreateDataAdapter(dbconnection, string.Format("select * from {0};", "tbl_datasource_files"));
                myDataAdapter.Fill(tbl);
            }
            foreach (DataRow row in tbl.Rows)
            {
                if ((string)row["filename"] == fileds.Filename)
                {
                    if ((long)row["sourcefilecrc"] == closedxml_crc)
                    {
                        return SourceExistState.Identical;
                    }
                    return SourceExistState.CRCMismatch;
                }
                res = SourceExistState.No;
            }
            return res;
        }



        /// <summary>
        /// Removes the lock row for this table, id, culture and column whichever session holds it;
        /// database errors are logged rather than thrown. id must hold a boxed int: any other type
        /// throws InvalidCastException, which this catch does not handle.
        /// </summary>
        public override void UnlockCell(string sourcetable, object id, string column, string culture)
        {
            try
            {
                using (var dbconnection = m_dbfactory.OpenConnection(false))
                {
                    var dbcmd = m_dbfactory.CreateCommand(dbconnection, "delete from tbl_rowlock where sourcetable=:sourcetable AND tid=:tid AND culture=:culture AND columnname=:columnname");
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("sourcetable", DbType.String, sourcetable));
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("tid", DbType.Int32, (int)id));
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, culture));
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("columnname", DbType.String, column));
                    dbcmd.ExecuteNonQuery();
                }
            }
            catch (DbException e)
            {
                ErrorManager.Write("UnlockCell failed.", e);
            }
        }

        /// <summary>
        /// Counts the lock rows for a cell that are held by a session other than m_pid, so locks
        /// held by this session never count. A null culture drops the culture condition, and then a
        /// lock on that column in any culture counts.
        /// </summary>
        private bool IsCellLockedByOther(string srctable, int id, string column, string culture)
        {
            DbCommand dbcmd = null;
            var dbconnection = m_dbfactory.OpenConnection(false);
            try
            {
                if (culture != null)
                {
                    dbcmd = m_dbfactory.CreateCommand(dbconnection, "select count(*) from tbl_rowlock where sourcetable=:sourcetable AND tid=:tid AND culture=:culture AND columnname=:columnname AND usersessionid<>:usersessionid");
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, culture));
                }
                else
                    dbcmd = m_dbfactory.CreateCommand(dbconnection, "select count(*) from tbl_rowlock where sourcetable=:sourcetable AND tid=:tid AND columnname=:columnname AND usersessionid<>:usersessionid");
                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("sourcetable", DbType.String, srctable));
                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("tid", DbType.Int32, id));
                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("columnname", DbType.String, column));
                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("usersessionid", DbType.Int32, m_pid));

                var res = dbcmd.ExecuteScalar();
                // PostgreSQL returns count(*) as a 64-bit integer, hence the cast to long.
                if ((!(res is DBNull)) && ((long)res) > 0)
                {
                    return true;
                }

                return false;
            }
            finally
            {
                // The connection is disposed on every path, including when a query throws.
                if (dbconnection != null) dbconnection.Dispose();
            }
        }


        /// <summary>
        /// Tries to take a cell lock. First it clears the locks of disconnected users through
        /// removenotconnectedusers(). It then refuses if any lock exists on the cell, even one held
        /// by this session. Otherwise it inserts a lock tagged with the user name and m_pid.
        /// Returns false on an existing lock or on any database error.
        /// </summary>
        public override bool LockCell(string sourcetable, object id, string column, string culture)
        {
            try
            {
                using (var dbconnection = m_dbfactory.OpenConnection(false))
                {
                    //remove any locks from users not connected anymore
                    DbCommand dbcmd = m_dbfactory.CreateCommand(dbconnection, "select removenotconnectedusers()");
                    // This runs first so that stale locks from ended sessions don't block the
                    // count below.
                    dbcmd.ExecuteNonQuery();

                    dbcmd = m_dbfactory.CreateCommand(dbconnection, "select count(*) from tbl_rowlock where sourcetable=:sourcetable AND tid=:tid AND culture=:culture AND columnname=:columnname");
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("sourcetable", DbType.String, sourcetable));
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("tid", DbType.Int32, (int)id));
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, culture));
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("columnname", DbType.String, column));
                    var res = dbcmd.ExecuteScalar();
                    // Any existing lock blocks the request, so a second LockCell on the same cell
                    // from this session also returns false.
                    if ((!(res is DBNull)) && ((long)res) > 0)
                    {
                        return false;
                    }

                    dbcmd = m_dbfactory.CreateCommand(dbconnection, "insert into tbl_rowlock(sourcetable, tid, culture, columnname, username, usersessionid) values(:sourcetable,:tid,:culture,:columnname,:username,:usersessionid)");
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("sourcetable", DbType.String, sourcetable));
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("tid", DbType.Int32, id));
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, culture));
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("columnname", DbType.String, column));
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("username", DbType.String, m_temaster.Username));
                    dbcmd.Parameters.Add(m_dbfactory.CreateParameter("usersessionid", DbType.Int32, m_pid));
                    dbcmd.ExecuteNonQuery();
                }
            }
            catch (DbException e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Imports a new source file into the project inside one transaction. It records the data
        /// source and table definitions, stores new font and length info, builds the unique and
        /// duplicate tables, adds new cultures, inserts the new rows and runs compression. After
        /// the commit it updates the culture collection, vacuums the tables and drops the cache.
        /// Polling is paused throughout and resumed on both failure and success.
        /// </summary>
        public override void ImportData(FileDataSource ds, Cul refculture, Cul targetculture, bool keepnumbers, bool casesensitive, bool compressimport, bool compressambiguous)
        {
            var trimmedculcol = ds.CulCol;
            var compression = trimmedculcol.hasDuplicates;

            List<Cul> cols;
            List<Cul> current_cultures;
            List<Cul> new_cultures;

            DataTable tbl2;
            DataTable unqTable, dupTable;

            int table_nextid = 0;

            int nfileCultures; //this is not equal CulCol.Count, because we must allow for expand columns

            using (var dbconnection = m_dbfactory.OpenConnection(true))
            {
                 var dbtrans = dbconnection.BeginTransaction();
                try
                {
                    // Polling stays paused for the whole import; on failure it is resumed before
                    // the exception is rethrown.
                    suspendpolling = true;
                    //import data source
                    nfileCultures = ImportDataSourceFile(ds, dbtrans);
                    SynchronizeTableDefs(ds, dbtrans);

                    tbl2 = new DataTable();
                    // Column definitions are read after SynchronizeTableDefs has run on the same
                    // connection.
                    DbDataAdapter myDataAdapter = m_dbfactory.CreateDataAdapter(dbconnection, "select * from tbl_column_definitions");
                    myDataAdapter.Fill(tbl2);

                    //work out the new cultures that will be in the table and their effective cultures (if using expanded column feature)

                    cols = new List<Cul>(); //existing cultures that are not in the imported file
                    current_cultures = new List<Cul>();
                    // Project cultures are compared by their effective culture throughout this
                    // method.
                    foreach (var c in CulCol.getAllCuls()) current_cultures.Add(c.Eff);

                    new_cultures = new List<Cul>(); //these will be not be in the current TE collection
                    foreach (var c in trimmedculcol.getCulsForImport())
                    {
                        // For example, with a project of en and de and a file of en, de and fr,
                        // new_cultures ends up holding fr only.
                        if (!current_cultures.Contains(c.Eff))
                        {
                            new_cultures.Add(c.Eff);
                        }
                    }

                    // cols collects the project cultures that the file lacks. For example, a
                    // project of en, de and it with a file of en and de gives cols = [it].
                    foreach (var c in current_cultures)
                    {
                        if (!trimmedculcol.HasEffCul(c)) //Added Src culture needs to be included
                        {
                            cols.Add(c);
                        }
                    }

                    // The next header id is max(id)+1, so a maximum of 41 gives 42. On an empty
                    // table max returns NULL, which is not an int, so numbering starts at 0.
                    var cmd = m_dbfactory.CreateCommand(dbconnection, string.Format("select max({0}) from {1};", "id", "tbl_translation_header"));
                    var maxid = cmd.ExecuteScalar();
                    if (maxid is int)
                        table_nextid = (int)maxid + 1;
                    else
                        table_nextid = 0;

                    //create original tables  
                    var import = ds.GetTranslations();

                    //create unqiue table and dup table from original table
                    dupTable = new DataTable();
                    unqTable = new DataTable();

                    //FONT INFO table
                    Dictionary<string, Guid> fontref2fontidtocheck = new Dictionary<string, Guid>();
                    // Maps existing font refs to their ids, so that length entries can point at
                    // fonts stored earlier or added in this import.
                    cmd = m_dbfactory.CreateCommand(dbtrans, "select fontref,id from tbl_fontinfo");
                    using (var fontrefreader = cmd.ExecuteReader())
                    {
                        while (fontrefreader.Read())
                        {
                            fontref2fontidtocheck.Add((string)fontrefreader["fontref"], (Guid)fontrefreader["id"]);
                        }
                    }

                    if (ds.FontInfo != null)
                    {
                        foreach (var entry in ds.FontInfo)
                        {
                            
                            // A font already in m_fontinfo is not inserted again. The cache and
                            // the lookup gain a new entry only after its insert has run.
                            if (!m_fontinfo.ContainsKey(entry.Key))
                            {
                                cmd = m_dbfactory.CreateCommand(dbtrans, "insert into tbl_fontinfo (id, fontref, fonttype, fontdata) values(:id, :fontref, :fonttype, :fontdata)");
                                var fontguid = Guid.NewGuid();
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, fontguid));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("fontref", DbType.String, entry.Key));

                                if (entry.Value is FontCalcCSV)
                                {
                                    var csv = new StringBuilder();
                                    foreach (var fontentry in ((FontCalcCSV)entry.Value).Chars)
                                    {
                                        // CSV font data has one line per character giving code
                                        // point, width and height. For example, 'A' with width 7
                                        // and height 12 becomes "65,7,12\n".
                                        csv.Append(string.Format("{0},{1},{2}\n", (int)fontentry.Key, fontentry.Value.Width, fontentry.Value.Height));
                                    }
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("fonttype", DbType.String, "csv"));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("fontdata", DbType.Binary, System.Text.Encoding.ASCII.GetBytes(csv.ToString())));
                                }
                                else if (entry.Value is FontCalcTTF)
                                {
                                    // TTF fonts store only the family name and the size, as
                                    // "<family>,<size>\n".
                                    var ttf = string.Format("{0},{1}\n", ((FontCalcTTF)entry.Value).Font.FontFamily.Name, ((FontCalcTTF)entry.Value).Font.Size.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("fonttype", DbType.String, "ttf"));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("fontdata", DbType.Binary, System.Text.Encoding.ASCII.GetBytes(ttf)));
                                }

                                cmd.ExecuteNonQuery();
                                m_fontinfo.Add(entry.Key, entry.Value);
                               
                                fontref2fontidtocheck.Add(entry.Key, fontguid);
                               
                            }
                        }
                    }

                    if (ds.HasLengthInfo)
                    {
                        foreach (var entry in ds.LengthInfo)
                        {
                            // Length entries already in m_lengthinfo are skipped. fontid is the
                            // Guid of the referenced font, or null when there is no font or its
                            // ref is unknown.
                            if (!m_lengthinfo.ContainsKey(entry.Key))
                            {
                                cmd = m_dbfactory.CreateCommand(dbtrans, "insert into tbl_lengthinfo (id, lengthref, maxwidth, maxheight, maxchars, maxlines, fontid) values(:id, :lengthref, :maxwidth, :maxheight, :maxchars, :maxlines, :fontid)");

                                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, Guid.NewGuid()));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("lengthref", DbType.String, entry.Key));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("maxwidth", DbType.Int32, entry.Value.MaxWidth));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("maxheight", DbType.Int32, entry.Value.MaxHeight));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("maxchars", DbType.Int32, entry.Value.MaxChars));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("maxlines", DbType.Int32, entry.Value.MaxLines));
                                if (entry.Value.Font != null && fontref2fontidtocheck.ContainsKey(entry.Value.Font.ID))
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("fontid", DbType.Guid, fontref2fontidtocheck[entry.Value.Font.ID]));
                                else
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("fontid", DbType.Guid, null));

                                cmd.ExecuteNonQuery();
                                m_lengthinfo.Add(entry.Key, entry.Value);
                            }
                        }
                    }

                    cmd = m_dbfactory.CreateCommand(dbtrans, "select count(id) from tbl_translation_header;");
                    var existing_size = Convert.ToInt32(cmd.ExecuteScalar());
                    var size = import.Rows.Count;
                    // Estimated total steps: size*(file cultures + missing cultures + 1) +
                    // existing rows, plus size without compression or 5*(existing + size) with it.
                    // For example, 100 new rows, 3 file cultures, 1 missing culture, 50 existing
                    // rows and compression give 500 + 50 + 750 = 1300.
                    _progresscount = (size * (ds.CulCol.Count + cols.Count + 1)) + existing_size;
                    if (!compressimport)
                        _progresscount += size;
                    else
                        _progresscount += 5 * (existing_size + size);
                    _currentprogress = 0;


                    // Builds unqTable and dupTable from the import rows, using the column
                    // definitions, the reference culture and keepnumbers.
                    CreateUncompressedTables(ref unqTable, ref dupTable, tbl2, ds.CulCol, cols, import, refculture, keepnumbers);

                    //run the queries to create a new culture in the table
                    ImportNewCultures(ds, refculture, nfileCultures, dbtrans);
                    //import the new translations to the existing translation table as legacy data
                    ImportNewTranslations(table_nextid, unqTable, dupTable, nfileCultures, new_cultures, dbtrans);
                    //core of import process - find duplicates and compress how we store the data
                    CompressTables(table_nextid, ds.ApplicationType,
                        current_cultures, cols, new_cultures, refculture, dbtrans, casesensitive,
                        compressimport, compressambiguous);
                    


                    ReportProgress(100);
                    dbtrans.Commit();
                }
                catch (Exception ex)
                {
                    // A bare throw keeps the original stack trace after the rollback.
                    dbtrans.Rollback();
                    suspendpolling = false;
                    throw;
                }

                foreach (var c in new_cultures)
                {
                    // The collection changes only after the commit, so a failed import leaves the
                    // cultures as they were.
                    CulCol.AddInternalCulture(c, c.Name);
                }

                CulCol.SetSrc(refculture);
                CulCol.SetTgt(targetculture);
                ReferenceCulture = refculture;

                {
                    try
                    {
                        // PostgreSQL can't run VACUUM inside a transaction block, so it runs after
                        // the commit. Failures are ignored because the import is already
                        // committed.
                        string[] vacuum = { "tbl_datasource", "tbl_expand", "tbl_translation", "tbl_translation_header" };
                        foreach (var table in vacuum)
                        {
                            using (var dbcmd = m_dbfactory.CreateCommand(dbconnection, string.Format("VACUUM {0}", table)))
                            {
                                dbcmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // The cache no longer reflects the tables after the import, so it is dropped here.
            m_tblCache = null;
            suspendpolling = false;

            ChangedFromCurrentRevision = true;
        }

        /// <summary>
        /// Returns the first culture that shares the two-letter language name, or null. For
        /// example, it returns de-AT for de-DE when de-AT is listed first.
        /// </summary>
        private Cul FindSimilarCulture(List<Cul> current_cultures, Cul c)
        {
            foreach (Cul cc in current_cultures)
            {
                if (cc.TwoLetterISOLanguageName == c.TwoLetterISOLanguageName)
                    return cc;
            }
            return null;
        }


        /// <summary>
        /// Opens the project with change polling enabled.
        /// </summary>
        public override bool Open()
        {
            return Open(true);
        }

        /// <summary>
        /// Loads the project's state: cultures from tbl_cultures, then length info, the revision
        /// flags and the revision tree, and optionally starts the polling thread. Any failure is
        /// logged and rethrown as a DataSourceException; otherwise the method returns true.
        /// </summary>
        public bool Open(bool usepolling)
        {
            try
            {
                using (var dbconnection = m_dbfactory.OpenConnection(false))
                {
                    DbCommand cmd = m_dbfactory.CreateCommand(dbconnection, "select * from tbl_cultures");
                    Dictionary<Cul, bool> compressed = new Dictionary<Cul, bool>();
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Cul newcul = null;
                            // A non-empty replaceculture overrides the stored culture code, so
                            // several rows can map to the same Cul and are merged in the
                            // dictionary.
                            if (String.IsNullOrEmpty((string)dr["replaceculture"]))
                            {
                                newcul = CulFac.FromIETF((string)dr["culture"], false);
                            }
                            else
                            {
                                newcul = CulFac.FromIETF((string)dr["replaceculture"], false);
                            }
                            
                            if (!compressed.ContainsKey(newcul))
                                compressed.Add(newcul, false);
                            // A culture counts as compressed when any of its rows has compression
                            // set.
                            if ((bool)dr["compression"])
                            {
                                compressed[newcul] = true;
                                ReferenceCulture = newcul; //only actually set if last one has a compression of true
                            }
                        }
                    }

                    // Each culture is added once. SetSrc runs for every compressed culture in
                    // enumeration order, so when there are several, the last one enumerated stays
                    // the source.
                    foreach (KeyValuePair<Cul, bool> c in compressed)
                    {
                        CulCol.AddInternalCulture(c.Key, c.Key.Name);
                        if (c.Value)
                            CulCol.SetSrc(c.Key);
                    }

                    ReadLengthInfo(dbconnection);
                    Login();

                    //any changes from current revision and current revision
                    cmd = m_dbfactory.CreateCommand(dbconnection, "select changed_from_currentrevision from tbl_info");
                    // Each tbl_info value is read with ExecuteScalar, which takes the first column
                    // of the first row.
                    m_changedfromcurrentrevision = Convert.ToBoolean(cmd.ExecuteScalar());
                    cmd = m_dbfactory.CreateCommand(dbconnection, "select currentrevision from tbl_info");
                    var currentrevision = cmd.ExecuteScalar();

                    //revisions
                    List<Revision> revisions = new List<Revision>();
                    cmd = m_dbfactory.CreateCommand(dbconnection, "select * from tbl_revisions");
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Revision r = new Revision();
                            r.ID = (Guid)dr["ID"];
                            r.RevisionNumber = (int)dr["revision"];
                            // parent_rev may be NULL, and then ParentID is left at its default.
                            if (!(dr["parent_rev"] is DBNull))
                                r.ParentID = (Guid)dr["parent_rev"];
                            r.RevisionText = dr["comment"].ToString();
                            r.Username = dr["createusr"].ToString();
                            r.Date = Convert.ToDateTime(dr["createdate"]);
                            revisions.Add(r);
                        }
                    }

                    Revisions = new RevisionTree(revisions);

                    // The current revision is looked up in the tree by number only when it is an
                    // int, so a NULL leaves CurrentRevision unset.
                    if (currentrevision is int)
                        Revisions.CurrentRevision = Revisions[Convert.ToInt32(currentrevision)];

                    if (usepolling)
                    {
                        // A background thread, so polling doesn't keep the process alive on exit;
                        // it is started only after every table above has loaded.
                        m_threadpoll = new Thread(Poll);
                        m_threadpoll.IsBackground = true;
                        m_threadpoll.Name = "TENotificationPoll";
                        m_threadpoll.Start();
                    }
                }
            }
            catch (Exception e)
            {
                ErrorManager.Write(e);
                throw new DataSourceException("Could not open database", e);
            }
            return true;
        }

    }
}
