/*
 * Keeps a translation memory in a PostgreSQL database named "tm_" plus the given name, opened
 * through a connection factory built from the master server's host, port and credentials. Each
 * entry is a row in tbl_tm_entries that points at one source row and one target row in
 * tbl_tm_texts and carries a group id, project name, temporary flag, content type and audit
 * columns; tbl_info holds the memory's language and schema version. Open or GetTranslationMemory
 * sets the current cultures that most other methods compare against, and GetTranslationMemory also
 * builds the cached DataTable that the write methods drop, rebuild or report changes against.
 * UpdateEntry records edits as temporary per-project entries, which ConvertTemporaryEntries later
 * merges into permanent ones. UpgradeDatabase moves older schemas forward one version step at a
 * time inside a single transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.ComponentModel;
using Telvinia.Diagnostics;
using Telvinia.DbFactory;
using Telvinia.TE.Components;
using Telvinia.TE.XML;
using Telvinia.Globalization;
using System.Xml;
using TEMaster;

namespace Telvinia.TE.DataSource
{
	/// <summary>
	/// One instance serves one memory database; it overrides the base members for the PGTM
	/// dictionary type. Every method opens its own short-lived connection, so no connection or
	/// transaction is held between calls. The shared state is the current source and target
	/// cultures, the cached table and the change lock used during bulk writes.
	/// </summary>
	public class PostgresDBTranslationMemory : ITranslationMemory
	{
        /// <summary>
        /// Master database descriptor that supplies server, port, user name and plain password for
        /// every connection, and the user name written into the audit columns.
        /// </summary>
        private TEMasterDB m_temaster;
        /// <summary>
        /// Bare memory name without the "tm_" prefix. Name uses it, and UpgradeToVersion2 uses it
        /// to look up references in meta_info.
        /// </summary>
        private string m_dbname;
        /// <summary>
        /// Connection and command factory bound to the "tm_" database. It is created once in the
        /// constructor and reused by every query in this class.
        /// </summary>
        private TelviniaDbFactory m_dbfactory;
        /// <summary>
        /// Schema version that PrepareTranslationMemory writes into tbl_info and that LatestVersion
        /// reports. UpgradeDatabase declares its own local constant with the same value, so both
        /// must be raised together when a new upgrade step is added.
        /// </summary>
        private const int CURRENT_DB_VERSION = 5;

        /// <summary>
        /// Only stores references and builds the factory; no connection is opened here, so a wrong
        /// name or credentials first show up in Open or a later call. For example, dbname "legal"
        /// targets the database "tm_legal".
        /// </summary>
        public PostgresDBTranslationMemory(TEMasterDB temaster, string dbname)
        {
            m_temaster = temaster;
            m_dbname = dbname;
            // The "tm_" prefix keeps memory databases apart from other databases on the same
            // server, such as the "trans_" databases read during the version 2 upgrade.
            m_dbfactory = TelviniaDbFactory.GetTelviniaDbFactory(m_temaster.Server, m_temaster.Port, "tm_" + dbname,
                m_temaster.Username, m_temaster.PasswordPlain);
        }

        /// <summary>
        /// Display identifier made of the bare name and the master's server/port string, for
        /// example "legal@" followed by ServerPort. GetXML stamps it into the exported document as
        /// TMOrigin.
        /// </summary>
        public override string Name
        {
            get { return m_dbname + "@" + m_temaster.ServerPort; }
        }

        public string DatabaseName
        {
            get { return m_dbname; }
        }

        /// <summary>
        /// Reports the schema version this code writes and upgrades to. Callers can compare it with
        /// GetDatabaseVersion to decide whether UpgradeDatabase must run.
        /// </summary>
        public override int LatestVersion
        {
            get { return CURRENT_DB_VERSION; }
        }

        public override DictionaryType Type
        {
            get { return DictionaryType.PGTM; }
        }

        /// <summary>
        /// Opens the translation memory
        /// </summary>
        /// <exception cref="DataSourceException">thrown if database is not a translation memory</exception>
        /// <exception cref="AccessDeniedException">thrown if database could not be opened due to insufficient user rights</exception>
        public override void Open()
        {
            // The count query on tbl_tm_entries is only a probe: its result is discarded, and a
            // failing query means the table is missing. The DbException is then rewrapped as a
            // DataSourceException.
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                DbCommand command = m_dbfactory.CreateCommand(connection, "select count(*) from tbl_tm_entries");
                try
                {
                    command.ExecuteScalar();
                }
                catch (DbException e)
                {
                    throw new DataSourceException("Database is not a translation memory", e);
                }

                // Only the first tbl_info row is read. Its languages value becomes the memory's
                // source culture, which CreateEntries, UpdateEntry and ImportXML compare against.
                // A tbl_info table with no rows makes Open fail.
                command = m_dbfactory.CreateCommand(connection, "select languages from tbl_info;");
                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        m_sourceculture = CulFac.FromIETF(reader.GetString(0), false);
                    }
                    else
                        throw new DataSourceException("Postgres Translation Memory could not be opened.");
                }
            }
        }

        #region PrepareTranslationMemory

        /// <summary>
        /// Prepares an empty database TMX translation memory
        /// </summary>
        /// <exception cref="DataSourceException">thrown if database scripts could not be found</exception>
        public override void PrepareTranslationMemory(Cul sourceculture)
        {
            //Get sql scripts to create tm db
            DirectoryInfo scriptdir = Helpers.TryToFindScripts("SQLCreateDBTranslationMemory");
            // Without the script directory nothing can be created, so the method stops before it
            // opens any connection.
            if (scriptdir == null)
                throw new DataSourceException("Could not find SQL scripts.");
            // Scripts are picked by name: only files whose name starts with a digit and whose
            // extension is exactly ".sql" are run. Any other file in the directory is ignored.
            FileInfo[] files = scriptdir.GetFiles();
            List<string> filenames = new List<string>();
            foreach (FileInfo info in files)
            {
                if ((info.Name[0] >= '0' && info.Name[0] <= '9') && info.Extension == ".sql")
                    filenames.Add(info.FullName);
            }
            // The numeric prefix fixes the execution order through a plain string sort. The sort
            // compares character by character, so "10_x.sql" runs before "2_x.sql"; prefixes need
            // equal width, such as "01" and "02", to keep numeric order.
            filenames.Sort();
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                // All scripts and the tbl_info row run in one transaction. PostgreSQL DDL is
                // transactional, so a failing script leaves no partly created schema after the
                // rollback.
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        foreach (string filename in filenames)
                        {
                            StreamReader reader = null;
                            reader = new StreamReader(filename);
                            string sql = reader.ReadToEnd();
                            reader.Close();
                            // Each script file is executed as one command text, so a file may hold
                            // several semicolon-separated statements.
                            DbCommand createcommand = m_dbfactory.CreateCommand(transaction, sql);
                            createcommand.ExecuteNonQuery();
                        }

                        //Insert version information
                        DbCommand infocommand = m_dbfactory.CreateCommand(connection,
                                                                          string.Format(
                                                                              "insert into tbl_info (infoid, kundennr, " +
                                                                              "orgname, statefinished, art, projektnr, languages, projecttype, version, createdate, changedate, createusr, changeusr) " +
                                                                              "values(0, 0, '', false, '', '', :languages, '', {0}, :createdate, :changedate, '','')",
                                                                              CURRENT_DB_VERSION));
                        // The full culture name, for example a region-specific code, is stored
                        // here; Open later parses it back with CulFac.FromIETF.
                        infocommand.Parameters.Add(m_dbfactory.CreateParameter("languages", DbType.String, sourceculture.Name));
                        infocommand.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                        infocommand.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                        infocommand.ExecuteNonQuery();
                        transaction.Commit();
                    }
                    catch (IOException e)
                    {
                        // Read errors and database errors both roll back and are rewrapped.
                        // Exceptions of other types are not caught here and leave through the
                        // using blocks, which dispose the transaction.
                        transaction.Rollback();
                        throw new DataSourceException("Could not read SQL script.", e);
                    }
                    catch (DbException e)
                    {
                        transaction.Rollback();
                        throw new DataSourceException("Could not prepare database", e);
                    }
                }
            }
        }

        #endregion

        #region GetSimilarTranslations

        /// <summary>
        /// Returns fuzzy matches for one segment, scored by q-gram similarity, together with each
        /// stored translation and its metadata. The worker, when given, allows the search to be
        /// cancelled.
        /// </summary>
        public override List<SimilarTranslation> GetSimilarTranslations(BackgroundWorker worker, string text, 
            TEContentType contenttype, Cul srcculture, Cul tgtculture, string projectname)
        {
            QGramsDistance qgd = new QGramsDistance();
            List<SimilarTranslation> matches =  new List<SimilarTranslation>();
            // A request in another language than the memory gets an empty list, not an exception.
            // Culture.IsSameLanguage compares language only, so a different region of the same
            // language still passes.
            if (!Culture.IsSameLanguage(srcculture, m_sourceculture))
                return matches;
            // sensitivetext keeps the case-sensitive normalized form for the exactness check
            // further down, while compareto is the trimmed, culture-aware lower-case form used for
            // scoring.
            string sensitivetext = StringOps.SubstituteXMLText(text, false, true, contenttype);
            string compareto = ExtString.ToLower(sensitivetext.Trim(), srcculture);
            List<XmlNode> replacementnodes = null;
            // Field tags of the query text are collected only for XML content; for any other
            // content type replacementnodes stays null when it is passed to
            // SubstituteReplacementTags.
            if (contenttype.IsXMLContent)
                replacementnodes = StringOps.GetTagList(text, "field");
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                // Cultures are matched on their first two characters, so with a LngStr of "de",
                // stored cultures "de-DE" and "de-CH" both match. Permanent entries are always
                // included; temporary entries only when they belong to the given project.
                DbCommand command = m_dbfactory.CreateCommand(connection,
                                                              "select t.id,t.contenttype,t.projectname,t.changedate,t.changeid,t.istemporary," +
                                                              "ts.txt as src,tt.txt as tgt," +
                                                              "ts.culture as srcculture,tt.culture as tgtculture " +
                                                              "from tbl_tm_entries t, tbl_tm_texts ts, tbl_tm_texts tt " +
                                                              "where t.sourceid=ts.id and substr(ts.culture, 1, 2)=:srclng and " +
                                                              "t.targetid=tt.id and substr(tt.culture, 1, 2)=:tgtlng and " +
                                                              "(not t.istemporary or (t.istemporary and t.projectname=:prjname))");
                command.Parameters.Add(m_dbfactory.CreateParameter("srclng", DbType.String, srcculture.LngStr));
                command.Parameters.Add(m_dbfactory.CreateParameter("tgtlng", DbType.String, tgtculture.LngStr));
                command.Parameters.Add(m_dbfactory.CreateParameter("prjname", DbType.String, projectname));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Cancellation is checked once per row and stops reading. The partial
                        // result is then discarded by the check after the loop.
                        if (worker != null)
                        {
                            if (worker.CancellationPending)
                                break;
                        }

                        string srctext;
                        string srccompare;
                        string tgttext;
                        TEContentType entrycontent;
                        entrycontent = TEContentType.ParseContentType(reader["contenttype"]);
                        srctext = reader["src"].ToString();
                        srccompare = ExtString.ToLower(srctext.Trim(), srcculture);
                        tgttext = reader["tgt"].ToString();
                        bool istemporary = (bool)reader["istemporary"];
                        // Entries whose target is empty or only whitespace are never offered as
                        // matches.
                        if (tgttext.Trim() == "")
                            continue;
                        // Only scores strictly above 0.2 are kept, so a score of exactly 0.2 is
                        // dropped. FilterTranslations instead uses its threshold inclusively.
                        float dist = qgd.getSimilarity(compareto, srccompare);
                        if (dist > 0.2)
                        {
                            // For XML entries the stored field tags are replaced by the query's
                            // tags before the exactness check, so the check below compares the
                            // substituted text; RTF entries are substituted only after that check.
                            if (entrycontent.Value == TEContentTypes.XML)
                            {
                                srctext = StringOps.SubstituteReplacementTags(srctext, replacementnodes,
                                                                              entrycontent);
                                tgttext = StringOps.SubstituteReplacementTags(tgttext, replacementnodes,
                                                                              entrycontent);
                            }

                            // A score of 1 comes from the lower-cased, trimmed texts. If the
                            // case-sensitive normalized forms still differ, the match is lowered
                            // to 0.99. Example: query "Save file" against stored "save file"
                            // scores 1 and is reported as 0.99.
                            if (dist == 1 && sensitivetext != StringOps.SubstituteXMLText(srctext, false, true, contenttype))
                                dist = (float) 0.99;
                            if (entrycontent.Value == TEContentTypes.RTF)
                            {
                                srctext = StringOps.SubstituteReplacementTags(srctext, replacementnodes,
                                                                              entrycontent);
                                tgttext = StringOps.SubstituteReplacementTags(tgttext, replacementnodes,
                                                                              entrycontent);
                            }
                            // Cultures are read back from the stored codes, so the match reports
                            // the exact regional cultures of the entry, which may differ from the
                            // requested ones. "QGram" labels the scoring method of the match.
                            matches.Add(new SimilarTranslation("QGram", dist, istemporary, srctext,
                                                               CulFac.FromIETF(reader["srcculture"].ToString(), false),
                                                               tgttext,
                                                               CulFac.FromIETF(reader["tgtculture"].ToString(), false),
                                                               reader["projectname"].ToString(),
                                                               entrycontent, (DateTime) reader["changedate"],
                                                               reader["changeid"].ToString()));
                        }
                    }
                }
            }
            // A cancellation that arrives after the last row also empties the result, so a
            // cancelled search always returns an empty list.
            if (worker != null)
            {
                if (worker.CancellationPending)
                {
                    matches.Clear();
                    return matches;
                }
            }
            // The order is defined by SimilarTranslation's own comparison; the array sort only
            // applies it.
            SimilarTranslation[] match = matches.ToArray();
            Array.Sort(match);
            return new List<SimilarTranslation>(match);
        }

        #endregion

        #region CreateEntries

        /// <summary>
        /// Creates entries from an XML document
        /// </summary>
        /// <returns>number of created entries</returns>
        /// <exception cref="DataSourceException">thrown if the source culture differs or the entries could not be created</exception>
        public override int CreateEntries(TelviniaXMLDocument doc, Cul srcculture, Cul tgtculture)
        {
            // Counts only the entries actually inserted; skipped duplicates and empty targets are
            // not counted.
            int retval = 0;
            // Unlike GetSimilarTranslations, this needs full culture equality, so a different
            // region of the same language is rejected.
            if (!m_sourceculture.Equals(srcculture))
                throw new DataSourceException("Translation Memory has a different source culture.");
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // While set, UpdateEntry returns at once, so edits arriving during the
                        // bulk insert are not written as temporary entries. The finally block
                        // always clears it.
                        m_lockchanges = true;
                        int curentry = 0;
                        foreach (TelviniaXMLEntry entry in doc.Translations)
                        {
                            // The counter is read before it is incremented, so reports run from 0
                            // below 100. With 4 entries they are 0, 25, 50 and 75. An empty
                            // document never enters the loop, so the division cannot see a zero
                            // count.
                            ReportProgress((curentry++*100)/doc.Translations.Count);
                            TEContentType contenttype = entry.ContentType;
                            TelviniaXMLText srct = entry[srcculture];
                            string srcs = srct.Text;
                            TelviniaXMLText tgtt = entry[tgtculture];
                            string tgts = tgtt.Text;
                            // Texts are normalized the same way UpdateEntry and
                            // GetSimilarTranslations normalize them, so stored text and later
                            // lookups compare in one form.
                            srcs = StringOps.SubstituteXMLText(srcs, false, true, contenttype);
                            tgts = StringOps.SubstituteXMLText(tgts, false, true, contenttype);
                            if (tgts.Trim().Equals(""))
                                continue;
                            string path= entry.Sourcefile;
                            //look whether entry exists
                            DbCommand command =
                                m_dbfactory.CreateCommand(transaction,
                                                          "select count(groupid) from tbl_tm_entries t1, tbl_tm_texts ts, tbl_tm_texts tt\r\n" +
                                                          "                            where ts.txt=:stxt and tt.txt=:ttxt and \r\n" +
                                                          "                            ts.culture=:scul and tt.culture=:tcul and \r\n" +
                                                          "                            t1.sourceid=ts.id and t1.targetid=tt.id");
                            command.Parameters.Add(m_dbfactory.CreateParameter("stxt", DbType.String, srcs));
                            command.Parameters.Add(m_dbfactory.CreateParameter("ttxt", DbType.String, tgts));
                            command.Parameters.Add(m_dbfactory.CreateParameter("scul", DbType.String, srcculture.Name));
                            command.Parameters.Add(m_dbfactory.CreateParameter("tcul", DbType.String, tgtculture.Name));
                            if (Convert.ToInt32(command.ExecuteScalar()) > 0)
                                continue;

                            // Reuses the group id of an existing entry with the same source text,
                            // so different translations of one source share a group. When no such
                            // row exists, ExecuteScalar returns null and the freshly made Guid
                            // stays in use.
                            command =
                                m_dbfactory.CreateCommand(transaction,
                                                          "select groupid from tbl_tm_entries t1, tbl_tm_texts ts, tbl_tm_texts tt\r\n" +
                                                          "                            where ts.txt=:txt and ts.culture=:srcculture and tt.culture=:tgtculture and t1.sourceid=ts.id");
                            command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, srcs));
                            command.Parameters.Add(m_dbfactory.CreateParameter("srcculture", DbType.String, srcculture.Name));
                            command.Parameters.Add(m_dbfactory.CreateParameter("tgtculture", DbType.String, tgtculture.Name));
                            object groupid = command.ExecuteScalar();
                            Guid groupx = Guid.NewGuid();
                            if (groupid != null)
                                groupx = (Guid) groupid;
                            // New ids for the source and target text rows. They must be inserted
                            // before the entry row that points at them.
                            Guid id1 = Guid.NewGuid();
                            Guid id2 = Guid.NewGuid();

                            //inserting source
                            command =
                                m_dbfactory.CreateCommand(transaction,
                                                          "insert into tbl_tm_texts (id, txt, culture) values (:id, :txt, :culture)");
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, id1));
                            command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, srcs));
                            command.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, srcculture.Name));
                            command.ExecuteNonQuery();

                            //inserting target
                            command =
                                m_dbfactory.CreateCommand(transaction,
                                                          "insert into tbl_tm_texts (id, txt, culture) values (:id, :txt, :culture)");
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, id2));
                            command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, tgts));
                            command.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, tgtculture.Name));
                            command.ExecuteNonQuery();

                            //insert entry
                            command =
                                m_dbfactory.CreateCommand(transaction,
                                                          string.Format(
                                                              "insert into tbl_tm_entries( id, sourceid, targetid, groupid, projectname, istemporary, contenttype, createdate, createid, changedate, changeid)\r\n" +
                                                              "                                                  values(:id,:sourceid,:targetid,:groupid,:projectname,:istemporary,:contenttype,:createdate,:createid,:changedate,:changeid)"));
                            // Bulk-created entries are permanent, carry the document name as
                            // project name, and get identical create and change stamps from one
                            // DateTime.Now reading.
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, Guid.NewGuid()));
                            command.Parameters.Add(m_dbfactory.CreateParameter("sourceid", DbType.Guid, id1));
                            command.Parameters.Add(m_dbfactory.CreateParameter("targetid", DbType.Guid, id2));
                            command.Parameters.Add(m_dbfactory.CreateParameter("groupid", DbType.Guid, groupx));
                            command.Parameters.Add(m_dbfactory.CreateParameter("projectname", DbType.String, doc.Name));
                            command.Parameters.Add(m_dbfactory.CreateParameter("contenttype", DbType.String, contenttype.Value.ToString()));
                            command.Parameters.Add(m_dbfactory.CreateParameter("istemporary", DbType.Boolean, false));
                            DateTime modified = DateTime.Now;
                            command.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, modified));
                            command.Parameters.Add(m_dbfactory.CreateParameter("createid", DbType.String, m_temaster.Username));
                            command.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, modified));
                            command.Parameters.Add(m_dbfactory.CreateParameter("changeid", DbType.String, m_temaster.Username));
                            command.ExecuteNonQuery();
                            retval++;
                        }
                        // All inserts of the document are committed together; any failure rolls
                        // back every entry of this call.
                        transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        // Any exception, including ones from the document accessors, rolls back
                        // and is rewrapped, so callers only see DataSourceException.
                        transaction.Rollback();
                        throw new DataSourceException("Error creating translation memory entries", e);
                    }
                    finally
                    {
                        // Runs on success and on failure: it unlocks UpdateEntry and rebuilds the
                        // cache. GetTranslationMemory also makes the given cultures the current
                        // pair.
                        m_lockchanges = false;
                        m_tblCache = null;
                        GetTranslationMemory(srcculture, tgtculture);
                    }
                }
            }
            return retval;
        }

        #endregion

        #region UpdateEntry

        /// <summary>
        /// Records one edited translation for a project as a temporary entry and reports the change
        /// to listeners of OnDataChangedEx. Errors are logged, not thrown.
        /// </summary>
        public override void UpdateEntry(string src, string tgt, TEContentType contenttype, Cul srccul, Cul tgtcul, string projectname)
        {
            // Calls that arrive during CreateEntries or ImportXML are dropped, not queued.
            if (m_lockchanges)
                return;
            // Only edits in the memory's current source culture are stored; others are ignored
            // without notice.
            if (!srccul.Equals(m_sourceculture))
                return;
            src = StringOps.SubstituteXMLText(src, false, true, contenttype);
            tgt = StringOps.SubstituteXMLText(tgt, false, true, contenttype);

            //Look for old entries
            DbCommand command;
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                // The transaction is not in a using block; every path ends in Commit or in the
                // Rollback of the outer catch.
                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    // Looks for a stored entry with exactly these texts and cultures that is
                    // either permanent or belongs to this project. If one exists, finished is true
                    // and no new entry is created.
                    command = m_dbfactory.CreateCommand(connection,
                                                        "select t.id\r\n" +
                                                        "                            from tbl_tm_entries t\r\n" +
                                                        "                                left join tbl_tm_texts ts on ts.id=t.sourceid\r\n" +
                                                        "                                left join tbl_tm_texts tt on tt.id=t.targetid\r\n" +
                                                        "                            where ts.culture=:srccul and\r\n" +
                                                        "                                tt.culture=:tgtcul and\r\n" +
                                                        "\t\t\t\t\t\t\t\t(t.istemporary='false' or t.projectname=:prj) and\r\n" +
                                                        "                                ts.txt=:srctxt and tt.txt=:tgttxt");
                    command.Parameters.Add(m_dbfactory.CreateParameter("srccul", DbType.String, srccul.Name));
                    command.Parameters.Add(m_dbfactory.CreateParameter("tgtcul", DbType.String, tgtcul.Name));
                    command.Parameters.Add(m_dbfactory.CreateParameter("srctxt", DbType.String, src));
                    command.Parameters.Add(m_dbfactory.CreateParameter("tgttxt", DbType.String, tgt));
                    command.Parameters.Add(m_dbfactory.CreateParameter("prj", DbType.String, projectname));
                    object id;
                    string changedEntryRemoved = string.Empty;
                    Guid changedEntryRemovedId = Guid.Empty;
                    Guid srcTextId = Guid.Empty;
                    Guid targetTextId = Guid.Empty;
                    bool finished = command.ExecuteScalar()!=null;
                    // The pair already exists: the project's temporary entry with the same source
                    // text, if there is one, is deleted. ExecuteScalar takes the first match, and
                    // this path raises no notification.
                    if (finished)
                    {

                        command = m_dbfactory.CreateCommand(transaction,
                                                            "select t.id\r\n" +
                                                            "                                from tbl_tm_entries t\r\n" +
                                                            "                                    left join tbl_tm_texts ts on ts.id=t.sourceid\r\n" +
                                                            "                                    left join tbl_tm_texts tt on tt.id=t.targetid\r\n" +
                                                            "                                where ts.culture=:srccul and\r\n" +
                                                            "                                    tt.culture=:tgtcul and\r\n" +
                                                            "                                    t.projectname=:prjname and t.istemporary and\r\n" +
                                                            "                                    ts.txt=:srctxt");
                        command.Parameters.Add(m_dbfactory.CreateParameter("srccul", DbType.String, srccul.Name));
                        command.Parameters.Add(m_dbfactory.CreateParameter("tgtcul", DbType.String, tgtcul.Name));
                        command.Parameters.Add(m_dbfactory.CreateParameter("prjname", DbType.String, projectname));
                        command.Parameters.Add(m_dbfactory.CreateParameter("srctxt", DbType.String, src));
                        id = command.ExecuteScalar();
                        if (id != null)
                        {
                            // The subselects find the text ids through the entry row, so the entry
                            // row is removed in the last statement.
                            command = m_dbfactory.CreateCommand(transaction,
                                                                "delete from tbl_tm_texts where id=(select sourceid from tbl_tm_entries where id=:id);\r\n" +
                                                                "                                  delete from tbl_tm_texts where id=(select targetid from tbl_tm_entries where id=:id);\r\n" +
                                                                "                                  delete from tbl_tm_entries where id=:id;");
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, (Guid) id));
                            command.ExecuteNonQuery();
                        }
                    }
                    else
                    { 
                        //look if text were changed
                        command = m_dbfactory.CreateCommand(connection,
                            "select t.id\r\n                                 from tbl_tm_entries t\r\n                                    left join tbl_tm_texts ts on ts.id=t.sourceid\r\n                                    left join tbl_tm_texts tt on tt.id=t.targetid\r\n                                 where ts.culture=:srccul and\r\n                                       tt.culture=:tgtcul and\r\n                                       t.projectname=:prjname and t.istemporary and\r\n                                       ts.txt=:srctxt");
                        command.Parameters.Add(m_dbfactory.CreateParameter("srccul", DbType.String, srccul.Name));
                        command.Parameters.Add(m_dbfactory.CreateParameter("tgtcul", DbType.String, tgtcul.Name));
                        command.Parameters.Add(m_dbfactory.CreateParameter("prjname", DbType.String, projectname));
                        command.Parameters.Add(m_dbfactory.CreateParameter("srctxt", DbType.String, src));
                        id = command.ExecuteScalar();
                        DateTime modified = DateTime.Now;
                        // First edit of this source in the project: two new text rows and a
                        // temporary entry with a fresh group id are inserted.
                        if (id == null)
                        {
                            // create a new one
                            srcTextId = Guid.NewGuid();
                            targetTextId = Guid.NewGuid();
                            command = m_dbfactory.CreateCommand(transaction,
                                                                "insert into tbl_tm_texts (id, txt, culture) values(:id, :txt, :culture)");
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, srcTextId));
                            command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, src));
                            command.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, srccul.Name));
                            command.ExecuteNonQuery();
                            command = m_dbfactory.CreateCommand(transaction,
                                                                "insert into tbl_tm_texts (id, txt, culture) values(:id, :txt, :culture)");
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, targetTextId));
                            command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, tgt));
                            command.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, tgtcul.Name));
                            command.ExecuteNonQuery();
                            command = m_dbfactory.CreateCommand(transaction,
                                                                "insert into tbl_tm_entries(id,sourceid,targetid,groupid,projectname,istemporary,contenttype,createdate,createid,changedate,changeid)\r\n                                values(:id,:sourceid,:targetid,:groupid,:prjname,:istemp,:contenttype,:createdate,:createid,:changedate,:changeid)");
                            // id now holds the new entry id, which the notification row below
                            // reports.
                            id = Guid.NewGuid();
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, (Guid) id));
                            command.Parameters.Add(m_dbfactory.CreateParameter("sourceid", DbType.Guid, srcTextId));
                            command.Parameters.Add(m_dbfactory.CreateParameter("targetid", DbType.Guid, targetTextId));
                            command.Parameters.Add(m_dbfactory.CreateParameter("groupid", DbType.Guid, Guid.NewGuid()));
                            command.Parameters.Add(m_dbfactory.CreateParameter("prjname", DbType.String, projectname));
                            command.Parameters.Add(m_dbfactory.CreateParameter("istemp", DbType.Boolean, true));
                            command.Parameters.Add(m_dbfactory.CreateParameter("contenttype", DbType.String, contenttype.Value.ToString()));
                            command.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, modified));
                            command.Parameters.Add(m_dbfactory.CreateParameter("createid", DbType.String, m_temaster.Username ));
                            command.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, modified));
                            command.Parameters.Add(m_dbfactory.CreateParameter("changeid", DbType.String, m_temaster.Username));
                            command.ExecuteNonQuery();

                        }
                        else
                        { 
                            // Reads the old target text and entry id so a Removal notification for
                            // the replaced translation can be sent after commit. Columns are read
                            // by position: 0 is the text and 2 is the entry id.
                            string queryStr = "select t.txt, t.id, e.id from tbl_tm_entries e left join tbl_tm_texts t on t.id = e.targetid where sourceid IN (select id from tbl_tm_texts  where txt=:srcTXT) and e.istemporary = true and e.id=:entryid";
                            command = m_dbfactory.CreateCommand(transaction, queryStr);
                            command.Parameters.Add(m_dbfactory.CreateParameter("srcTXT", DbType.String,src));
                            command.Parameters.Add(m_dbfactory.CreateParameter("entryid", DbType.Guid, (Guid) id));
                            DbDataReader reader = command.ExecuteReader();
                            if (reader.Read())
                            {
                                changedEntryRemoved = reader.GetString(0);
                                changedEntryRemovedId = reader.GetGuid(2);
                            }
                            // The reader is closed before the next command runs on the same
                            // connection.
                            reader.Close();

                            // update the modified date of the old one
                            command = m_dbfactory.CreateCommand(transaction,
                                                                "update tbl_tm_entries set (changedate,changeid) = (:changedate,:changeid) where id=:id");
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, (Guid) id));
                            command.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, modified));
                            command.Parameters.Add(m_dbfactory.CreateParameter("changeid", DbType.String, m_temaster.Username));
                            command.ExecuteNonQuery();
                            //set new modified translation
                            command = m_dbfactory.CreateCommand(transaction,
                                                                "update tbl_tm_texts set txt=:txt where id=(select targetid from tbl_tm_entries where id=:id)");
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, (Guid) id));
                            command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, tgt));
                            command.ExecuteNonQuery();
                        }
                    }
                    // Notifications are built only after the commit, so listeners never see a
                    // change that is later rolled back.
                    transaction.Commit();
                    // Listeners are told only about insertions and replacements, not about the
                    // deletion on the finished path.
                    if (!finished)
                    {
                        // signal for autocompletion if we have a new entry or modified
                        try
                        {
                            DataRow[] changedRow = null;
                            // The rows are created from m_tblCache's schema, so the cache must
                            // exist here. When it does not, NewRow throws; the catch below logs
                            // that, and the committed database change stays.
                            if (!string.IsNullOrEmpty(changedEntryRemoved))
                            {
                                DataRow modtext = m_tblCache.NewRow();
                                modtext["id"] = changedEntryRemovedId;
                                modtext[tgtcul.ColNameText] = changedEntryRemoved;
                                modtext[srccul.ColNameText] = src;
                                modtext["contenttype"] = contenttype;
                                modtext["projectname"] = projectname;
                                changedRow = new DataRow[] { modtext };
                                if (changedRow != null && changedRow[0] != null)
                                    OnDataChangedEx(new TMDataChangedEventargs(changedRow, TMDataChangeActions.Removal));

                            }
                            DataRow newtext = m_tblCache.NewRow();
                            // id holds the entry id from either the insert or the update branch.
                            newtext["id"] = id ?? targetTextId;
                            newtext["contenttype"] = contenttype;
                            newtext[srccul.ColNameText] = src;
                            newtext[tgtcul.ColNameText] = tgt;
                            newtext["projectname"] = projectname;
                            TMDataChangedEventargs eventargs = new TMDataChangedEventargs(new[] { newtext }, TMDataChangeActions.Addition);
                            OnDataChangedEx(eventargs);
                        }
                        catch (Exception e)
                        {
                            ErrorManager.Write("Failed to Update AutoCompletionProvider from PostgresDBTranslationMemory", e);
                        }
                    }

                }
                catch (Exception e)
                {
                    ErrorManager.Write("TM update failed", e);
                    transaction.Rollback();
                }
                
            }
        }

        #endregion

        #region RemoveEntry

        /// <summary>
        /// Runs without an explicit transaction; both statements go in one command text. An unknown
        /// id matches no rows and removes nothing. The cache is not touched and no notification is
        /// raised.
        /// </summary>
        public override void RemoveEntry(Guid id)
        {
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                DbCommand command =
                    m_dbfactory.CreateCommand(connection,
                                              "delete from tbl_tm_texts where id=(select sourceid from tbl_tm_entries where id=:id) or\r\n" +
                                                  "                                                     id=(select targetid from tbl_tm_entries where id=:id);\r\n" +
                                                  "                      delete from tbl_tm_entries where id=:id;");
                command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// True when the project has at least one temporary entry, in any culture pair.
        /// </summary>
        public override bool HasTemporaryEntries(string projectname)
        {
            using(DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                DbCommand command = m_dbfactory.CreateCommand(connection, "select count(id) from tbl_tm_entries where istemporary and projectname=:project");
                command.Parameters.Add(m_dbfactory.CreateParameter("project", DbType.String, projectname));
                return Convert.ToInt32(command.ExecuteScalar())>0;
            }
        }

        /// <summary>
        /// Uses the current source and target cultures, which GetTranslationMemory sets, so it must
        /// be called after that method for the right pair.
        /// </summary>
        public override void ConvertTemporaryEntries(String projectname)
        {
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                List<Guid> ids = new List<Guid>();
                List<string> src = new List<string>();
                List<string> tgt = new List<string>();
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // All temporary entries of the project are read into three parallel lists
                        // first, so the reader is closed before the update and delete commands run
                        // on the same connection.
                        DbCommand command = m_dbfactory.CreateCommand(transaction, @"
						select te.id as id, ts.txt as srctxt, tt.txt as tgttxt
                        from tbl_tm_entries te 
						left join tbl_tm_texts ts on ts.id=te.sourceid 
						left join tbl_tm_texts tt on tt.id=te.targetid
						 where istemporary and projectname=:project and ts.culture=:srccul and tt.culture=:tgtcul");
                        command.Parameters.Add(m_dbfactory.CreateParameter("project", DbType.String, projectname));
                        command.Parameters.Add(m_dbfactory.CreateParameter("srccul", DbType.String, m_sourceculture.Name));
                        command.Parameters.Add(m_dbfactory.CreateParameter("tgtcul", DbType.String, m_targetculture.Name));
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ids.Add((Guid) reader["id"]);
                                src.Add((string) reader["srctxt"]);
                                tgt.Add((string) reader["tgttxt"]);
                            }
                        }

                        // For each temporary entry, first look for a permanent entry of the same
                        // project with the same source text; its target is then overwritten
                        // instead of keeping two entries.
                        for (int i = 0; i < ids.Count; i++)
                        {
                            command = m_dbfactory.CreateCommand(transaction, @"select te.id as id from tbl_tm_entries te
                                 left join tbl_tm_texts ts on ts.id=te.sourceid
                                 left join tbl_tm_texts tt on tt.id=te.targetid
                              where ts.culture=:srccul and tt.culture=:tgtcul and ts.txt=:txt and not istemporary and projectname=:project");
                            command.Parameters.Add(m_dbfactory.CreateParameter("srccul", DbType.String, m_sourceculture.Name));
                            command.Parameters.Add(m_dbfactory.CreateParameter("tgtcul", DbType.String, m_targetculture.Name));
                            command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, src[i]));
                            command.Parameters.Add(m_dbfactory.CreateParameter("project", DbType.String, projectname));
                            var obj = command.ExecuteScalar();
                            // No permanent entry in this project: look for a group id from any
                            // project's permanent entry with this source text.
                            if (obj == null)//no corresponding normal entry
                            {
                                //look for group entry corresponding to source language
                                command = m_dbfactory.CreateCommand(transaction, @"select groupid from tbl_tm_entries te 
                                     left join tbl_tm_texts ts on ts.id=te.sourceid
                                     left join tbl_tm_texts tt on tt.id=te.targetid
                                     where ts.culture=:srcculture and tt.culture=:tgtculture and ts.txt=:txt and not istemporary");
                                command.Parameters.Add(m_dbfactory.CreateParameter("srcculture", DbType.String,
                                                                                   m_sourceculture.Name));
                                command.Parameters.Add(m_dbfactory.CreateParameter("tgtculture", DbType.String,
                                                                                   m_targetculture.Name));
                                command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, src[i]));
                                var groupid = command.ExecuteScalar();
                                //if null convert temporary entry to regular entry
                                if (groupid == null)
                                {
                                    command = m_dbfactory.CreateCommand(transaction,
                                                                        "update tbl_tm_entries set istemporary=false where id=:id");
                                    command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, ids[i]));
                                    command.ExecuteNonQuery();
                                }
                                else // else convert temporary to group entry and assigning groupid
                                {
                                    // The entry becomes permanent and joins the existing group, so
                                    // it is grouped with the other translations of that source.
                                    command =
                                        m_dbfactory.CreateCommand(transaction,
                                                                  "update tbl_tm_entries set groupid=:groupid,istemporary=false where id=:id");
                                    command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, ids[i]));
                                    command.Parameters.Add(m_dbfactory.CreateParameter("groupid", DbType.Guid,
                                                                                       (Guid) groupid));
                                    command.ExecuteNonQuery();
                                }
                            }
                            else//update target of normal entry, adjust modification date, remove corresponding sourceid,targetid and temporary entry
                            {
                                // Copies the temporary target text and its change date and user
                                // into the permanent entry, then deletes the temporary texts and
                                // entry. The deletes come last because the earlier statements read
                                // from the temporary rows.
                                command =
                                    m_dbfactory.CreateCommand(transaction, @"update tbl_tm_texts set txt=(select txt from tbl_tm_texts where id=(select targetid from tbl_tm_entries where id=:tempid))
                                      where id=(select targetid from tbl_tm_entries where id=:id);
                                  update tbl_tm_entries set changedate=(select changedate from tbl_tm_entries where id=:tempid),
                                                            changeid=(select changeid from tbl_tm_entries where id=:tempid)
                                      where id=:id;
                                  delete from tbl_tm_texts where id=(select sourceid from tbl_tm_entries where id=:tempid) or
                                                                 id=(select targetid from tbl_tm_entries where id=:tempid);
                                  delete from tbl_tm_entries where id=:tempid;");
                                command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, (Guid) obj));
                                command.Parameters.Add(m_dbfactory.CreateParameter("tempid", DbType.Guid, ids[i]));
                                command.ExecuteNonQuery();
                            }
                            //remove all other temporary entries with the same src and tgt
                            string GetMatchingtemporaryentriesStr =
                                @"select te.id as id from tbl_tm_entries te
									left join tbl_tm_texts ts on ts.id=te.sourceid
									left join tbl_tm_texts tt on tt.id=te.targetid
								where ts.txt=:srctxt and tt.txt=:tgttxt and ts.culture=:srccul and tt.culture=:tgtcul and te.istemporary";
                            command = m_dbfactory.CreateCommand(transaction, GetMatchingtemporaryentriesStr);
                            command.Parameters.Add(m_dbfactory.CreateParameter("srccul", DbType.String,
                                                                               m_sourceculture.Name));
                            command.Parameters.Add(m_dbfactory.CreateParameter("tgtcul", DbType.String,
                                                                               m_targetculture.Name));
                            command.Parameters.Add(m_dbfactory.CreateParameter("srctxt", DbType.String, src[i]));
                            command.Parameters.Add(m_dbfactory.CreateParameter("tgttxt", DbType.String, tgt[i]));

                            // Ids are collected as strings and parsed back to Guid for each
                            // delete; the reader is closed before any delete runs.
                            List<string> _ids = new List<string>();
                            using (DbDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    _ids.Add((reader["id"]).ToString());
                                }
                            }
                            for (int j = 0; j < _ids.Count; j++)
                            {
                                command = m_dbfactory.CreateCommand(transaction,
                                                                    @"delete from tbl_tm_texts where id=(select sourceid from tbl_tm_entries where id=:teid) or id=(select targetid from tbl_tm_entries where id=:teid);
                                delete from tbl_tm_entries where id=:teid;");
                                command.Parameters.Add(m_dbfactory.CreateParameter("teid", DbType.Guid,
                                                                                   new Guid(_ids[j])));
                                command.ExecuteNonQuery();
                            }
                        }
                        // One commit covers the whole project, and any failure rolls everything
                        // back.
                        transaction.Commit();
                        m_tblCache = null; // the window reads the authorized entries anew
                    }
                    catch (Exception e)
                    {
                        transaction.Rollback();
                        throw new DataSourceException("Converting temporary TM entries failed", e);
                    }
                }
            }

        }

        #endregion

        #region GetXML

        /// <summary>
        /// Exports the entries of the current language pair as a TMX document, one translation unit
        /// per entry with a source variant and a target variant.
        /// </summary>
        public override TMXDocument GetXML()
        {
            TMXDocument retval = new TMXDocument();
            Dictionary<Guid,TMXTUEntry> entries =  new Dictionary<Guid, TMXTUEntry>();
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                // This counts every entry, while the export query below is filtered by language
                // pair, so progress may end below 100.
                DbCommand command = m_dbfactory.CreateCommand(connection, "select count(*) from tbl_tm_entries");
                int totalcount = Convert.ToInt32(command.ExecuteScalar());

                command = m_dbfactory.CreateCommand(connection,
                        "select t.id,t.contenttype,t.projectname,t.changedate,t.changeid,t.istemporary," +
                        "ts.txt as src,tt.txt as tgt," +
                        "ts.culture as srcculture,tt.culture as tgtculture " +
                        "from tbl_tm_entries t, tbl_tm_texts ts, tbl_tm_texts tt " +
                        "where t.sourceid=ts.id and substr(ts.culture, 1, 2)=:srclng and " +
                        "t.targetid=tt.id and substr(tt.culture, 1, 2)=:tgtlng");
                command.Parameters.Add(m_dbfactory.CreateParameter("srclng", DbType.String, m_sourceculture.LngStr));
                command.Parameters.Add(m_dbfactory.CreateParameter("tgtlng", DbType.String, m_targetculture.LngStr));
                using (DbDataReader reader = command.ExecuteReader())
                {
                    int current = 0;
                    while (reader.Read())
                    {
                        // The pre-increment makes the last row report 100 when counts agree. With
                        // 200 rows, row 1 gives 0 and row 200 gives 100. With no rows the loop
                        // does not run, so a zero total never divides.
                        ReportProgress(((++current) * 100) / totalcount);
                        Guid entryguid = (Guid)reader["id"];
                        TMXTUEntry entry;
                        // The dictionary ensures each entry id creates only one translation unit,
                        // even if the id appears in more than one row.
                        if (entries.ContainsKey(entryguid))
                            entry = entries[entryguid];
                        else
                        {
                            entry = retval.CreateTranslationUnit(entryguid);
                            entries.Add(entryguid,entry);
                        }
                        entry.ContentType = TEContentType.ParseContentType(reader["contenttype"]);
                        entry.IsTemporary = (bool)reader["istemporary"];
                        entry.ProjectName = reader["projectname"].ToString();
                        Cul culture = CulFac.FromIETF(reader["srcculture"].ToString(),false);
                        // Both variants get the entry's change date and change user, because
                        // per-text audit data is not stored.
                        TMXTUVEntry src = entry.CreateTranslationUnit(culture);
                        src.Text = reader["src"].ToString();
                        src.ChangeDate = (DateTime) reader["changedate"];
                        src.ChangeId = reader["changeid"].ToString();
                        culture = CulFac.FromIETF(reader["tgtculture"].ToString(), false);
                        TMXTUVEntry tgt = entry.CreateTranslationUnit(culture);
                        tgt.Text = reader["tgt"].ToString();
                        tgt.ChangeDate = (DateTime) reader["changedate"];
                        tgt.ChangeId = reader["changeid"].ToString();
                    }
                }
            }
            // The origin and source language let ImportXML check the language when the document is
            // imported elsewhere.
            retval.TMOrigin = this.Name;
            retval.SourceLang = m_sourceculture;
            return retval;
        }

        #endregion

        #region GetTranslationMemory(srccul,tgtculture)

        /// <summary>
        /// Builds a fresh table, not cached, of one project's temporary entries in the given
        /// language pair, newest first. Filename is matched against the project name column, and
        /// the table has no changedate column.
        /// </summary>
        virtual public DataTable GetTemporaryTranslationsCultureInfo(Cul srccul, Cul tgtcul, string Filename)
        {
            DataTable tblCache;
            tblCache = new DataTable();
            tblCache.Columns.Add("id", typeof(Guid));
            tblCache.Columns.Add("contenttype", typeof(string));
            tblCache.Columns.Add(srccul.ColNameText, typeof(string));
            tblCache.Columns.Add(tgtcul.ColNameText, typeof(string));
            tblCache.Columns.Add("projectname", typeof(string));

            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {

                DbCommand command = m_dbfactory.CreateCommand(connection, @"select t.id,t.contenttype,t.projectname,t.changedate,t.changeid,
                       ts.txt as src,tt.txt as tgt
                     from tbl_tm_entries t, tbl_tm_texts ts, tbl_tm_texts tt
                     where 
                           t.sourceid=ts.id and substr(ts.culture, 1, 2)=:srclng and 
                           t.targetid=tt.id and substr(tt.culture, 1, 2)=:tgtlng and
                           t.projectname=:PRNAME and
                           t.istemporary order by t.changedate DESC");
                command.Parameters.Add(m_dbfactory.CreateParameter("srclng", DbType.String, srccul.LngStr));
                command.Parameters.Add(m_dbfactory.CreateParameter("tgtlng", DbType.String, tgtcul.LngStr));
                command.Parameters.Add(m_dbfactory.CreateParameter("PRNAME", DbType.String, Filename));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DataRow row = tblCache.NewRow();
                        row["id"] = reader["id"];
                        row["contenttype"] = reader["contenttype"];
                        row[srccul.ColNameText] = reader["src"];
                        row[tgtcul.ColNameText] = reader["tgt"];
                        row["projectname"] = reader["projectname"];
                        tblCache.Rows.Add(row);
                    }
                }
            }
            // AcceptChanges marks the loaded rows as unchanged, so later edits of the table can be
            // told apart from loaded data.
            tblCache.AcceptChanges();


            return tblCache;


        }

        /// <summary>
        /// Returns the cached table when both cultures equal the current pair. Otherwise it
        /// switches the current pair, which later calls to GetXML, ImportXML and
        /// ConvertTemporaryEntries depend on, and reloads from the database.
        /// </summary>
        public override DataTable GetTranslationMemory(Cul srccul, Cul tgtcul)
        {
            if (m_tblCache != null && srccul.Equals(this.m_sourceculture) && tgtcul.Equals(this.m_targetculture))
                return m_tblCache;
            m_sourceculture = srccul;
            m_targetculture = tgtcul;
            // The text columns are named by each culture's ColNameText, so the table's shape
            // depends on the pair. UpdateEntry builds its notification rows from this schema.
            m_tblCache = new DataTable();
            m_tblCache.Columns.Add("id", typeof (Guid));
            m_tblCache.Columns.Add("contenttype",typeof(string));
            m_tblCache.Columns.Add(srccul.ColNameText, typeof (string));
            m_tblCache.Columns.Add(tgtcul.ColNameText, typeof (string));
            m_tblCache.Columns.Add("changedate", typeof (DateTime));
            m_tblCache.Columns.Add("projectname", typeof (string));

            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {

                // Only permanent entries are cached, newest first. Temporary ones are read
                // separately by GetTemporaryTranslationsCultureInfo.
                DbCommand command = m_dbfactory.CreateCommand(connection, 
                    @"select t.id,t.contenttype,t.projectname,t.changedate,t.changeid,
                       ts.txt as src,tt.txt as tgt
                     from tbl_tm_entries t, tbl_tm_texts ts, tbl_tm_texts tt
                     where t.sourceid=ts.id and substr(ts.culture, 1, 2)=:srclng and 
                           t.targetid=tt.id and substr(tt.culture, 1, 2)=:tgtlng and
                           not t.istemporary order by t.changedate DESC");
                command.Parameters.Add(m_dbfactory.CreateParameter("srclng", DbType.String, srccul.LngStr));
                command.Parameters.Add(m_dbfactory.CreateParameter("tgtlng", DbType.String, tgtcul.LngStr));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DataRow row = m_tblCache.NewRow();
                        row["id"] = reader["id"];
                        row["contenttype"] = reader["contenttype"];
                        row[srccul.ColNameText] = reader["src"];
                        row[tgtcul.ColNameText] = reader["tgt"];
                        // A NULL change date comes back as DBNull, the cast throws, and the row
                        // gets DateTime.MinValue instead of failing the whole load.
                        try
                        {
                            row["changedate"] = (DateTime) reader["changedate"];
                        }
                        catch (Exception)
                        {
                            row["changedate"] = DateTime.MinValue;
                        }
                        
                        row["projectname"] = reader["projectname"];
                        m_tblCache.Rows.Add(row);
                    }
                }
            }
            m_tblCache.AcceptChanges();
            
            
            return m_tblCache;
        }

        #endregion

        #region ImportXML

        /// <summary>
        /// Merges a TMX document into the current pair. Units whose id already exists only get
        /// their target text and change stamp replaced; new units are inserted with their own id.
        /// </summary>
        public override void ImportXML(TMXDocument import)
        {
            // The document's source language must equal the memory's current source culture
            // exactly.
            if (!m_sourceculture.Equals(import.SourceLang))
                throw new DataSourceException("Different source language in translation memories");
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Blocks UpdateEntry during the import; the finally below always releases
                        // it.
                        m_lockchanges = true;
                        List<TMXTUEntry> units = import.TranslationUnits;
                        int unitcount = units.Count;
                        int currentunit = 0;
                        foreach (TMXTUEntry entry in units)
                        {
                            // With zero units the loop never runs, so the division is never
                            // reached. For 3 units the reports are 33, 66 and 100.
                            ReportProgress(((++currentunit)*100)/unitcount);
                            Guid entryguid = entry.Id;
                            DbCommand command =
                                m_dbfactory.CreateCommand(transaction,
                                                          "select count(id) from tbl_tm_entries where id=:id");
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, entryguid));
                            // Entry ids are primary keys, so a count of 1 means this unit was
                            // imported or exported before. Its source text is left unchanged.
                            if (Convert.ToInt32(command.ExecuteScalar()) == 1)
                            {
                                //entry exists, just update the target text
                                foreach (TMXTUVEntry tu in entry.Entries)
                                {
                                    // Only variants in the current target culture are written;
                                    // variants in other languages of the unit are ignored.
                                    if (!tu.Culture.Equals(m_targetculture))
                                        continue;
                                    command =
                                        m_dbfactory.CreateCommand(transaction,
                                                                  "update tbl_tm_entries set changedate=:changedate, changeid=:changeid where id=:id");
                                    command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, entryguid));
                                    command.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime,
                                                                                       tu.ChangeDate));
                                    command.Parameters.Add(m_dbfactory.CreateParameter("changeid", DbType.String,
                                                                                       tu.ChangeId));
                                    command.ExecuteNonQuery();
                                    command =
                                        m_dbfactory.CreateCommand(transaction,
                                                                  "update tbl_tm_texts set txt=:txt where id=(select targetid from tbl_tm_entries where id=:id)");
                                    command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, entryguid));
                                    command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, tu.Text));
                                    command.ExecuteNonQuery();
                                }
                                continue;
                            }
                            Guid guid1 = Guid.NewGuid();
                            Guid guid2 = Guid.NewGuid();

                            // Units lacking a source or target variant for the current pair are
                            // skipped without a warning.
                            TMXTUVEntry src = entry[m_sourceculture];
                            TMXTUVEntry tgt = entry[m_targetculture];
                            if (src == null || tgt == null)
                                continue;
                            command =
                                m_dbfactory.CreateCommand(transaction,
                                                          "insert into tbl_tm_texts (id, txt, culture) values(:id,:txt,:culture)");
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, guid1));
                            command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, src.Text));
                            command.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String,
                                                                               m_sourceculture.Name));
                            command.ExecuteNonQuery();
                            command =
                                m_dbfactory.CreateCommand(transaction,
                                                          "insert into tbl_tm_texts (id, txt, culture) values(:id,:txt,:culture)");
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, guid2));
                            command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, tgt.Text));
                            command.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String,
                                                                               m_targetculture.Name));
                            command.ExecuteNonQuery();
                            command =
                                m_dbfactory.CreateCommand(transaction,
                                                          "insert into tbl_tm_entries ( id, sourceid, targetid, groupid, projectname, istemporary, contenttype, createdate, createid, changedate, changeid) values (:id, :sourceid, :targetid, :groupid, :prjname,\r\n                                        :istmp, :contenttype, :createdate, :createid, :changedate, :changeid)");
                            // Keeping the TMX unit id as the entry id makes a repeated import of
                            // the same file take the update path instead of duplicating entries.
                            // Each inserted unit gets its own new group id.
                            command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, entryguid));
                            command.Parameters.Add(m_dbfactory.CreateParameter("sourceid", DbType.Guid, guid1));
                            command.Parameters.Add(m_dbfactory.CreateParameter("targetid", DbType.Guid, guid2));
                            command.Parameters.Add(m_dbfactory.CreateParameter("groupid", DbType.Guid, Guid.NewGuid()));
                            command.Parameters.Add(m_dbfactory.CreateParameter("prjname", DbType.String, entry.ProjectName));
                            command.Parameters.Add(m_dbfactory.CreateParameter("istmp", DbType.Boolean, entry.IsTemporary));
                            command.Parameters.Add(m_dbfactory.CreateParameter("contenttype", DbType.String, entry.ContentType.Value.ToString()));
                            // Create and change stamps come from the target variant, since the
                            // entry row holds only one set of audit columns.
                            command.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, tgt.CreateDate));
                            command.Parameters.Add(m_dbfactory.CreateParameter("createid", DbType.String, tgt.CreateId));
                            command.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, tgt.ChangeDate));
                            command.Parameters.Add(m_dbfactory.CreateParameter("changeid", DbType.String, tgt.ChangeId));
                            command.ExecuteNonQuery();
                        }
                        transaction.Commit();
                        // The cache is dropped only after a successful commit, so the next
                        // GetTranslationMemory reloads the imported rows.
                        m_tblCache = null;
                    }
                    catch (Exception e)
                    {
                        transaction.Rollback();
                        throw new DataSourceException("Import from XML failed.", e);
                    }
                    finally
                    {
                        m_lockchanges = false;
                    }
                }
            }
        }

        #endregion

        #region GetDatabaseVersion

        /// <summary>
        /// Returns the stored version, or 0 when the value is not a boxed int, for example when the
        /// column is NULL or tbl_info has no row.
        /// </summary>
        public int GetDatabaseVersion()
        {
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                try
                {
                    DbCommand command = m_dbfactory.CreateCommand(connection, "select version from tbl_info");
                    object ret = command.ExecuteScalar();
                    if (ret is int)
                        return Convert.ToInt32(ret);
                    return 0;
                }
                catch (DbException e)
                {
                    // This PostgreSQL SQLSTATE becomes AccessDeniedException; any other database
                    // error is rethrown unchanged with its stack trace.
                    if ((e as Npgsql.PostgresException)?.SqlState == "42501")
                        throw new AccessDeniedException(e);
                    throw;
                }
            }
        }

        #endregion

        #region FilterTranslations

        /// <returns>a list of DataRows with filtered translations</returns>
        public override List<DataRow> FilterTranslations(List<DataRow> rowstofilter, Cul sourcecul, Cul targetcul,
                                                 string projectname, bool casesensitive, bool showmatching, 
                                                 bool filterspecial, double threshold)
        {
            // Filters the given rows against the stored pairs. First the matching stored
            // source/target texts are loaded into memory, then every row is compared with every
            // loaded pair, so the cost grows with rows times entries.
            List<object[]> entries  = new List<object[]>();
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                // The count uses the two-character language match while the fetch below uses exact
                // culture names; the count only scales progress.
                DbCommand command = m_dbfactory.CreateCommand(connection,
                                                              "select count(*) from tbl_tm_entries t, tbl_tm_texts ts, tbl_tm_texts tt\r\n                     where t.sourceid=ts.id and substr(ts.culture, 1, 2)=:srclng and \r\n                           t.targetid=tt.id and substr(tt.culture, 1, 2)=:tgtlng and \r\n                           (not t.istemporary or (t.istemporary and t.projectname=:prjname))");
                command.Parameters.Add(m_dbfactory.CreateParameter("srclng", DbType.String, sourcecul.LngStr));
                command.Parameters.Add(m_dbfactory.CreateParameter("tgtlng", DbType.String, targetcul.LngStr));
                command.Parameters.Add(m_dbfactory.CreateParameter("prjname", DbType.String, projectname));
                int totalcount = Convert.ToInt32(command.ExecuteScalar());
                command = m_dbfactory.CreateCommand(connection, @"select ts.txt as src,tt.txt as tgt
                     from tbl_tm_entries t, tbl_tm_texts ts, tbl_tm_texts tt
                     where t.sourceid=ts.id and ts.culture=:srccul and 
                           t.targetid=tt.id and tt.culture=:tgtcul and 
                           (not t.istemporary or (t.istemporary and t.projectname=:prjname))");
                command.Parameters.Add(m_dbfactory.CreateParameter("srccul", DbType.String, sourcecul.Name));
                command.Parameters.Add(m_dbfactory.CreateParameter("tgtcul", DbType.String, targetcul.Name));
                command.Parameters.Add(m_dbfactory.CreateParameter("prjname", DbType.String, projectname));
                int current = 0;
                using(DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ReportProgress((current++ * 100) / totalcount);
                        // Cancellation returns null, not an empty list, so callers must check for
                        // null.
                        if (CancellationPending)
                            return null;
                        // Each stored pair is kept as an object array: index 0 is the source text
                        // and index 1 the target text.
                        object[] vals = new object[reader.FieldCount];
                        reader.GetValues(vals);
                        entries.Add(vals);
                    }
                }
            }
            //filter the translations

            //calculate distances
            QGramsDistance qgram = new QGramsDistance();
            List<DataRow> filteredtranslations = new List<DataRow>();
            string scolname = sourcecul.ColNameText;
            string tcolname = targetcul.ColNameText;
            int totalrows = rowstofilter.Count;
            int currentrow = 0;
            foreach (DataRow row in rowstofilter)
            {
                ReportProgress((++currentrow * 100) / totalrows);
                if (CancellationPending)
                    return null;
                TEContentType entrycontent;
                // Each row is normalized with its own content type, the same way stored texts are
                // normalized when CreateEntries and UpdateEntry write them.
                entrycontent = TEContentType.ParseContentType(row["contenttype"]);
                string source =
                    StringOps.SubstituteXMLText(row[scolname].ToString(), false, true, entrycontent);
                string target =
                    StringOps.SubstituteXMLText(row[tcolname].ToString(), false, true, entrycontent);
                
                //predispose for case insensitive matching
                if (!casesensitive)
                    target = ExtString.ToLower(target, targetcul);


                if (!casesensitive)
                    source = ExtString.ToLower(source, sourcecul);
                // FilterSpecial applies to targets only, and stored targets get it only after a
                // similar source is found, so both sides of the equality test are filtered alike.
                if (filterspecial)
                    target = StringOps.FilterSpecial(target);

                bool exactmatch = false;
                bool similar = false;
                foreach (object[] entry in entries)
                {
                    if (CancellationPending)
                        return null;
                    string srct = entry[0].ToString().Trim();
                    string tgtt = entry[1].ToString().Trim();
                    // Stored pairs with an empty target never count as similar or matching.
                    if (tgtt == "")
                        continue;

                    if (!casesensitive)
                            tgtt = ExtString.ToLower(tgtt, targetcul);
                    if (!casesensitive)
                        srct = ExtString.ToLower(srct, sourcecul);

                    float dist = qgram.getSimilarity(source, srct);
                    // The threshold is inclusive. Example: with threshold 0.8, a score of exactly
                    // 0.8 marks the row as similar, and the first stored pair with an equal target
                    // ends the scan.
                    if (dist >= threshold)
                    {
                        similar = true;
                        if (filterspecial)
                            tgtt = StringOps.FilterSpecial(tgtt);
                        if (target.Equals(tgtt))
                        {
                            exactmatch = true;
                            break;
                        }
                    }
                }
                // With showmatching, rows are kept when a similar stored source has the same
                // target. Without it, rows are kept when similar stored sources exist but none has
                // the same target. Rows with no similar source are dropped in both modes.
                if (showmatching)
                {
                    if (similar)
                    {
                        if (exactmatch)
                            filteredtranslations.Add(row);
                    }
                }
                else if (similar && !exactmatch)
                    filteredtranslations.Add(row);
            }
            return filteredtranslations;
        }

        #endregion

        #region UpgradeDatabase

        /// <summary>
        /// Upgrades any schema from version 0 to 4 up to 5 in one transaction and writes the final
        /// version only at the end, so a failed step leaves the previous schema and version in
        /// place.
        /// </summary>
        public void UpgradeDatabase()
        {
            //DB versions
            //version 1: Definition of version info table
            //version 2: Conversion of old style database to new, version information is stored in the database itself
            //version 3: Added grant for public usage of everything.
            //version 4: Added xml to contenttype
            //version 5: Added daily export target to version info table
            const int CURRENT_DB_VERSION = 5;
            int currentdbversion = -1;
            using (DbConnection connection = m_dbfactory.OpenConnection(false))
            {
                DbTransaction transaction = connection.BeginTransaction();
                try
                {

                    // A missing tbl_info table is treated as the oldest layout: the table is
                    // created and the version starts at 1. The count comes back as a bigint, hence
                    // the cast to long.
                    DbCommand command =
                        m_dbfactory.CreateCommand(transaction, "select count(*) from pg_tables where schemaname='public' and tablename='tbl_info';");
                    long numinfotables = (long)command.ExecuteScalar();
                    if (numinfotables == 0)
                    {
                        UpgradeToVersion1(transaction);
                        currentdbversion = 1;
                    }
                    else
                    {
                        // If tbl_info has no row, ExecuteScalar returns null and Convert.ToInt32
                        // gives 0, which takes the full upgrade path. A NULL version throws and is
                        // rewrapped below.
                        command = m_dbfactory.CreateCommand(transaction, "select version from tbl_info");
                        currentdbversion = Convert.ToInt32(command.ExecuteScalar());
                    }

                    // Each case runs every later step in ascending order; for example, version 2
                    // runs steps 3, 4 and 5. Version 5 runs nothing, and an unknown or newer
                    // version aborts.
                    switch (currentdbversion)
                    {
                        case -1:
                        case 0:
                            UpgradeToVersion2(transaction);
                            UpgradeToVersion3(transaction);
                            UpgradeToVersion4(transaction);
                            UpgradeToVersion5(transaction);
                            break;
                        case 1:
                            UpgradeToVersion2(transaction);
                            UpgradeToVersion3(transaction);
                            UpgradeToVersion4(transaction);
                            UpgradeToVersion5(transaction);
                            break;
                        case 2:
                            UpgradeToVersion3(transaction);
                            UpgradeToVersion4(transaction);
                            UpgradeToVersion5(transaction);
                            break;
                        case 3:
                            UpgradeToVersion4(transaction);
                            UpgradeToVersion5(transaction);
                            break;
                        case 4:
                            UpgradeToVersion5(transaction);
                            break;
                        case CURRENT_DB_VERSION:
                            break;
                        default:
                            throw new DataSourceException("Database upgrade failed. Unknown database version or version newer.");
                    }

                    // Written unconditionally, so a database that was already at version 5 is
                    // rewritten with the same value.
                    command = m_dbfactory.CreateCommand(transaction, string.Format("update tbl_info set version={0}", CURRENT_DB_VERSION));
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }

                catch (Exception e)
                {
                    // Any failure, including the unknown-version exception, rolls back every step
                    // of this call and is rewrapped.
                    transaction.Rollback();
                    throw new DataSourceException("Database upgrade failed.", e);
                }
            }
        }

        /// <summary>
        /// Creates the minimal info table and its single row with version 1 and a fixed user name
        /// for both audit columns.
        /// </summary>
        private void UpgradeToVersion1(DbTransaction action)
        {
            //create version info table
            DbCommand command = m_dbfactory.CreateCommand(action,
                    "create table tbl_info(infoid serial not NULL primary key,version integer,createdate timestamp with time zone,createusr character varying(255),changedate timestamp with time zone,changeusr character varying(255))");
            command.ExecuteNonQuery();
            command =
                m_dbfactory.CreateCommand(action,
                        "insert into tbl_info (version,changedate,changeusr,createdate,createusr) values (:version,:changedate,:changeusr,:createdate,:createusr)");
            command.Parameters.Add(m_dbfactory.CreateParameter("version", DbType.Int32, 1));
            command.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
            command.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String, "Administrator"));
            command.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
            command.Parameters.Add(m_dbfactory.CreateParameter("createusr", DbType.String, "Administrator"));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Converts the older single-table layout into the tbl_tm_texts and tbl_tm_entries layout
        /// and drops the old table. Along the way it maps old source file names to project names
        /// through the meta_info database.
        /// </summary>
        private void UpgradeToVersion2(DbTransaction action)
        {
            // Warns listeners before the conversion starts, passing the target version.
            OnDataSourceWarning("message.ConvertTMDB","2");
            DbCommand command;
            Dictionary<string, string> TMtranslations = new Dictionary<string, string>();
            // Project names are recovered only when meta_info exists. Otherwise every converted
            // entry gets the project name "Unspecified".
            if(m_temaster.DatabaseExists("meta_info"))
            {
                List<string> databases = new List<string>();
                TelviniaDbFactory tmfact = TelviniaDbFactory.GetTelviniaDbFactory(m_temaster.Server, m_temaster.Port, "meta_info", m_temaster.Username, m_temaster.PasswordPlain);

                using (DbConnection connection = tmfact.OpenConnection(false))
                {
                    // Lists the databases that reference this memory; each one is read below
                    // through its "trans_" database.
                    command =
                        tmfact.CreateCommand(connection, "select dbname1 from tbl_refinfo where dbname2=:tm and reftype='PGTM'");
                    command.Parameters.Add(tmfact.CreateParameter("tm", DbType.String, m_dbname));
                    using(DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            databases.Add(reader[0].ToString());
                        }
                    }
                }
                foreach (string database in databases)
                {
                    TelviniaDbFactory datfact = TelviniaDbFactory.GetTelviniaDbFactory(m_temaster.Server, m_temaster.Port, "trans_" + database, m_temaster.Username, m_temaster.PasswordPlain);
                    using (DbConnection connection = datfact.OpenConnection(false))
                    {
                        command = datfact.CreateCommand(connection, "select sourcefilename from tbl_datasource");
                        using(DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Maps each source file name to "database@server:port". When a
                                // file name appears in several databases, the first one read wins.
                                if (!TMtranslations.ContainsKey(reader[0].ToString()))
                                    TMtranslations.Add(reader[0].ToString(), string.Format("{0}@{1}:{2}", database, m_temaster.Server, m_temaster.Port));

                            }
                        }

                    }
                }

            }
            //convert tbl_translationmemory to new structure
            command = m_dbfactory.CreateCommand(action, "select languages from tbl_info");
            // The languages value is reduced to its neutral culture, and that becomes the stored
            // source culture at the end of this step.
            Cul tmculture = CulFac.FromIETF(command.ExecuteScalar().ToString(),false);
            tmculture = tmculture.ConvertNeutralCulture;
            Dictionary<int, object[]> sourceentries = new Dictionary<int, object[]>();
            Dictionary<int, List<object[]>> targetentries = new Dictionary<int, List<object[]>>();
            //fetch source entries
            command = m_dbfactory.CreateCommand(action,
                    "select * from tbl_translationmemory where substr(culture, 1, 2)=:lng");
            command.Parameters.Add(m_dbfactory.CreateParameter("lng", DbType.String, tmculture.LngStr));
            
            using(DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Column 0 of the old table is an integer id that pairs a source row with its
                    // target rows. A repeated source id only raises a warning, and its later rows
                    // are ignored.
                    int id = reader.GetInt32(0);
                    if (sourceentries.ContainsKey(id))
                    {
                        OnDataSourceWarning("message.ConvertTMDBMultiID", id);
                    }
                    else
                    {
                        object[] vals = new object[reader.FieldCount];
                        reader.GetValues(vals);
                        sourceentries.Add(id, vals);
                        targetentries.Add(id, new List<object[]>());
                    }
                }
            }
            //fetch target entries
            command = m_dbfactory.CreateCommand(action,
                    "select * from tbl_translationmemory where substr(culture, 1, 2)<>:lng");
            command.Parameters.Add(m_dbfactory.CreateParameter("lng", DbType.String, tmculture.LngStr));
            using(DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    int id = reader.GetInt32(0);
                    // Target rows whose id has no source row are reported and skipped.
                    if (!targetentries.ContainsKey(id))
                    {
                        OnDataSourceWarning("message.ConvertTMDBMissingID", id);
                    }
                    else
                    {
                        object[] vals = new object[reader.FieldCount];
                        reader.GetValues(vals);
                        targetentries[id].Add(vals);
                    }
                }
            }
            //process entries for each database
            Dictionary<string, List<int>> idByName = new Dictionary<string, List<int>>();
            // Source ids are grouped by source text (column 1), so equal source texts share one
            // group id below.
            foreach (KeyValuePair<int, object[]> sourceentry in sourceentries)
            {
                string name = (string)sourceentry.Value[1];
                if (!idByName.ContainsKey(name))
                    idByName.Add(name, new List<int>());
                idByName[name].Add(sourceentry.Key);
            }
            // The new tables are created inside the same transaction as the copy, so a failure
            // leaves the old table in place after the rollback.
            command = m_dbfactory.CreateCommand(action, @"CREATE TABLE tbl_tm_texts
                (
                  id uuid NOT NULL PRIMARY KEY,
                  txt text NOT NULL,
                  culture character varying(15) NOT NULL
                );
                CREATE TABLE tbl_tm_entries
                (
	              id uuid NOT NULL PRIMARY KEY,
	              sourceid uuid NOT NULL REFERENCES tbl_tm_texts(id) ON DELETE CASCADE,
	              targetid uuid NOT NULL REFERENCES tbl_tm_texts(id) ON DELETE CASCADE,
	              groupid uuid NOT NULL,
	              projectname text,
                  isxml boolean,
                  istemporary boolean NOT NULL,
	              createdate timestamp with time zone,
                  createid text,
                  changedate timestamp with time zone,
                  changeid text
                );");
            command.ExecuteNonQuery();
            foreach (KeyValuePair<string, List<int>> name in idByName)
            {
                Guid groupid = Guid.NewGuid();
                // One entry is written per target row. A source id without any target rows
                // produces no entry, and its text is not carried over.
                foreach (int id in name.Value)
                {
                    List<object[]> targets = targetentries[id];
                    foreach (object[] target in targets)
                    {
                        Guid src = Guid.NewGuid();
                        Guid tgt = Guid.NewGuid();
                        command =
                            m_dbfactory.CreateCommand(action,
                                                      "insert into tbl_tm_texts(id, txt, culture) values(:id,:txt,:culture)");
                        command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, src));
                        command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, name.Key));
                        command.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, tmculture.Name));
                        command.ExecuteNonQuery();
                        command =
                            m_dbfactory.CreateCommand(action,
                                                      "insert into tbl_tm_texts(id, txt, culture) values(:id,:txt,:culture)");
                        command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, tgt));
                        command.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, target[1]));
                        command.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, (string)target[2]));
                        command.ExecuteNonQuery();
                        command =
                            m_dbfactory.CreateCommand(action,
                                                      "insert into tbl_tm_entries(id, sourceid, targetid, groupid, projectname, isxml, istemporary, createdate, createid, changedate, changeid)values(:id,:sourceid,:targetid,:groupid,:project,:isxml,false,:createdate,:createid,:changedate,:changeid)");
                        command.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, Guid.NewGuid()));
                        command.Parameters.Add(m_dbfactory.CreateParameter("sourceid", DbType.Guid, src));
                        command.Parameters.Add(m_dbfactory.CreateParameter("targetid", DbType.Guid, tgt));
                        command.Parameters.Add(m_dbfactory.CreateParameter("groupid", DbType.Guid, groupid));
                        // Old target columns are read by position: 1 text, 2 culture, 3 xml flag,
                        // 4 source file name, 5 create date, 6 create user, 7 change date, 8
                        // change user.
                        if (TMtranslations.ContainsKey(target[4].ToString()))
                            command.Parameters.Add(m_dbfactory.CreateParameter("project", DbType.String, TMtranslations[target[4].ToString()]));
                        else
                            command.Parameters.Add(m_dbfactory.CreateParameter("project", DbType.String, "Unspecified"));
                        command.Parameters.Add(m_dbfactory.CreateParameter("isxml", DbType.Boolean, (bool)target[3]));
                        // A NULL create or change date is replaced by the current time.
                        if (target[5] is DBNull)
                            command.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                        else
                            command.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, (DateTime)target[5]));
                        command.Parameters.Add(m_dbfactory.CreateParameter("createid", DbType.String, target[6].ToString()));
                        if (target[7] is DBNull)
                            command.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                        else
                            command.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, (DateTime)target[7]));
                        command.Parameters.Add(m_dbfactory.CreateParameter("changeid", DbType.String, target[8].ToString()));
                        command.ExecuteNonQuery();
                    }
                }
            }
            // The old table is dropped only after every row has been copied.
            command = m_dbfactory.CreateCommand(action, "drop table tbl_translationmemory");
            command.ExecuteNonQuery();
            command = m_dbfactory.CreateCommand(action, "update tbl_info set languages=:languages");
            command.Parameters.Add(m_dbfactory.CreateParameter("languages", DbType.String, tmculture.Name));
            command.ExecuteNonQuery();

        }

        /// <summary>
        /// Grants all privileges on the three tables to the PUBLIC role, so any database user can
        /// read and change them.
        /// </summary>
        private void UpgradeToVersion3(DbTransaction action)
        {
            DbCommand command = m_dbfactory.CreateCommand(action, @"GRANT ALL PRIVILEGES ON tbl_info TO public;
                GRANT ALL PRIVILEGES ON tbl_tm_texts TO public;
                GRANT ALL PRIVILEGES ON tbl_tm_entries TO public;");
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Replaces the boolean xml flag with a text content type holding the enum name. Rows whose
        /// flag is NULL match neither update and keep a NULL content type.
        /// </summary>
        private void UpgradeToVersion4(DbTransaction action)
        {
            DbCommand command = m_dbfactory.CreateCommand(action, @"alter table tbl_tm_entries add contenttype text");
            command.ExecuteNonQuery();
            command = m_dbfactory.CreateCommand(action, @"update tbl_tm_entries set contenttype='" + TEContentTypes.PLAIN.ToString() + "' where isxml=false");
            command.ExecuteNonQuery();
            command = m_dbfactory.CreateCommand(action, @"update tbl_tm_entries set contenttype='" + TEContentTypes.XML.ToString() + "' where isxml=true");
            command.ExecuteNonQuery();
            command = m_dbfactory.CreateCommand(action, @"alter table tbl_tm_entries drop isxml");
            command.ExecuteNonQuery();

        }

        /// <summary>
        /// Adds a nullable column to tbl_info; existing rows get NULL in it.
        /// </summary>
        private void UpgradeToVersion5(DbTransaction action)
        {
            DbCommand command = m_dbfactory.CreateCommand(action, @"alter table tbl_info add dailyexportto character varying(255);");
            command.ExecuteNonQuery();
        }

        #endregion
    }
}
