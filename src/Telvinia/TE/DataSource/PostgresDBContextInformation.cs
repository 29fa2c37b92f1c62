/*
 * Stores context-information items (binary content with a datatype, title and description) in
 * tbl_contextinformation, and links between translation string ids and content ids in
 * tbl_translation_contextinfo. Each operation opens its own connection from the factory, and a
 * DbException is rethrown as DataSourceException. The constructor reads the highest stored id into
 * m_lastcid; CreateContent and StoreFiles hand out new ids by incrementing that counter.
 * GetAllContent builds a metadata DataTable once and caches it. StoreContent, StoreFiles and
 * RemoveContent keep that cache in step, and edits to its cells are written back through
 * HandleColumnChanged. Content bytes are fetched only on demand, through LoadStream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telvinia.DbFactory;
using Telvinia.TE.Components;
using System.Data.Common;
using System.Data;
using System.IO;

namespace Telvinia.TE.DataSource
{
        /// <summary>
        /// Class for handling acccess to the context information for Postgres
        /// </summary>
        public class PostgresDBContextInformation : IContextInformation
        {
                /// <summary>
                /// Creates a new instance
                /// </summary>
                /// <param name="factory">the db factory</param>
                /// <param name="username">the current user</param>
                public PostgresDBContextInformation(TelviniaDbFactory factory, string username)
                {
                        // Used for every connection, command and parameter this class creates.
                        m_dbfactory = factory;
                        // Written into createusr and changeusr on every insert and update.
                        m_username = username;
                        // Runs a query during construction, so creating an instance needs a
                        // reachable database and can throw DataSourceException.
                        CalcLastCID();
                }

                /// <summary>
                /// Returns the number of available context items
                /// </summary>
                public override int Count
                {
                        get
                        {
                                try
                                {
                                        int count = 0;
                                        // need open connection here since it will not impact transaction for the current connection
                                        using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                        {
                                                // COUNT(id) counts only rows whose id is not null.
                                                // The count is read on a separate connection, so
                                                // rows inserted inside an uncommitted StoreContent
                                                // or StoreFiles transaction are not counted.
                                                string cmd = "SELECT count (id) from tbl_contextinformation";

                                                DbCommand dbcmd = m_dbfactory.CreateCommand(dbconn, cmd);

                                                // ExecuteScalar returns the count as an object.
                                                // Convert.ToInt32 converts it to int whatever
                                                // numeric type the provider returns.
                                                count = Convert.ToInt32(dbcmd.ExecuteScalar());
                                        }
                                        return count;
                                }
                                catch (DbException e)
                                {
                                        throw new DataSourceException("Could not retrieve the amount of context information", e);
                                }
                        }
                }

                /// <summary>
                /// Calculates the last context id
                /// </summary>
                private void CalcLastCID()
                {
                        // Reads every id and takes the largest one on the client, rather than
                        // asking the database for the maximum.
                        string cmd = "SELECT id FROM tbl_contextinformation";
                        List<int> ids = new List<int>();

                        try
                        {
                                using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                {

                                        DbCommand dbcmd = m_dbfactory.CreateCommand(dbconn, cmd);
                                        using (DbDataReader Reader = dbcmd.ExecuteReader())
                                        {
                                                while (Reader.Read())
                                                {
                                                        // The unboxing cast only succeeds if the provider
                                                        // returns the id column as Int32.
                                                        ids.Add((int)Reader["id"]);
                                                }
                                                Reader.Close();
                                        }
                                        // Sorting ascending puts the maximum last. For example,
                                        // ids {3, 7, 5} sort to {3, 5, 7}, so m_lastcid becomes 7
                                        // and the next CreateContent returns 8.
                                        ids.Sort();
                                        if (ids.Count == 0)
                                        {
                                                // An empty table gives 0, so the first id handed out
                                                // is 1.
                                                m_lastcid = 0;
                                        }
                                        else
                                        {
                                                m_lastcid = ids[ids.Count - 1];
                                        }
                                }
                        }
                        catch (DbException e)
                        {
                                throw new DataSourceException("Could not retrieve the referenced content", e);
                        }
                }

                /// <summary>
                /// Handles column value changed events
                /// </summary>
                private void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
                {
                        // must only write back for existing rows that have not been rejected, since the values are
                        // set in the dataset when the dataset is filled from the database.
                        if (e.Row.RowState == DataRowState.Detached || _suspendcolumnchanged)
                        {
                                // Detached rows are ones made by NewRow and not yet added, as
                                // StoreContent and StoreFiles do while filling new rows. The flag
                                // is set while StoreContent mirrors values it has already written.
                                // In both cases, returning here avoids a second UPDATE.
                                return;
                        }
                        string colname = e.Column.ColumnName;
                        // The column name fills both the column and the parameter name. For
                        // example, editing "title" gives "set title=:title,
                        // changedate=:changedate, changeusr=:changeusr WHERE id=:id".
                        string cmd = "UPDATE tbl_contextinformation set {0}=:{0}, changedate=:changedate, changeusr=:changeusr WHERE id=:id";
                        try
                        {
                                using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                {

                                        // Each cell edit runs its own UPDATE on a fresh
                                        // connection, outside any transaction.
                                        DbCommand dbcmd = m_dbfactory.CreateCommand(dbconn, string.Format(cmd, colname));
                                        // These parameters are created without values. Their
                                        // values are assigned after Prepare, further down.
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int64));
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime));
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String));
                                        switch (colname)
                                        {
                                        case "content":
                                                MemoryStream content;
                                                // A missing value (null, DBNull or Stream.Null) is
                                                // stored as an empty byte array, so the column never
                                                // receives NULL from this path.
                                                if (e.ProposedValue == Stream.Null || e.ProposedValue == null || e.ProposedValue == DBNull.Value)
                                                {
                                                        content = new MemoryStream(new byte[0]);
                                                }
                                                else
                                                {
                                                        // Any other proposed value must be a MemoryStream,
                                                        // or the cast throws InvalidCastException, which the
                                                        // DbException handler does not catch.
                                                        content = (MemoryStream)e.ProposedValue;
                                                }
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter(colname, DbType.Binary));
                                                dbcmd.Prepare();
                                                // Encode rewinds the stream and copies all of it
                                                // into a byte array.
                                                dbcmd.Parameters[colname].Value = Encode(content);
                                                break;
                                        default:
                                                // The DbType is looked up from the column's CLR type
                                                // in the factory's mapping, keyed by
                                                // e.Column.DataType.
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter(colname, m_dbfactory.DbTypeMappings[e.Column.DataType]));
                                                dbcmd.Prepare();
                                                // ProposedValue is used because the row still holds
                                                // the old value while ColumnChanged is being
                                                // handled.
                                                dbcmd.Parameters[colname].Value = e.ProposedValue;
                                                break;
                                        }

                                        // The row's id picks the database row, so editing a cached
                                        // row only touches the record with the same id.
                                        dbcmd.Parameters["id"].Value = e.Row["id"];
                                        dbcmd.Parameters["changedate"].Value = DateTime.Now;
                                        dbcmd.Parameters["changeusr"].Value = m_username;
                                        dbcmd.ExecuteNonQuery();

                                }
                                // The changed flag and the notification happen only after the
                                // UPDATE has succeeded. A DbException skips both.
                                m_haschanged = true;
                                OnDataChanged();
                        }
                        catch (DbException ex)
                        {
                                throw new DataSourceException("Could not update the content", ex);
                        }
                }

                /// <summary>
                /// Loads a stream from the database
                /// </summary>
                /// <param name="id">id of the context information</param>
                /// <returns>the stream</returns>
                private Stream LoadStream(int id)
                {
                        // The integer id is formatted straight into the SQL text.
                        string cmd = "SELECT content FROM tbl_contextinformation WHERE id = {0}";

                        try
                        {
                                using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                {

                                        DbCommand dbcmd = m_dbfactory.CreateCommand(dbconn, string.Format(cmd, id));
                                        // SequentialAccess lets GetBytes pull the binary column in
                                        // chunks instead of loading the whole row at once.
                                        using (DbDataReader reader = dbcmd.ExecuteReader(CommandBehavior.SequentialAccess))
                                        {
                                                if (reader.Read())
                                                {
                                                        // Only the first row is read. Ids are expected to
                                                        // identify a single record.
                                                        return ReadAndDecode(reader);
                                                }
                                                // An unknown id yields Stream.Null rather than null.
                                                return Stream.Null;
                                        }
                                }
                        }
                        catch (DbException e)
                        {
                                throw new DataSourceException("Could not retrieve the content", e);
                        }
                }

                /// <summary>
                /// Reads the current stream and returns a memory stream with the result
                /// </summary>
                /// <param name="reader">the open data reader to read from</param>
                /// <returns>the read (and decoded) stream</returns>
                private Stream ReadAndDecode(DbDataReader reader)
                {
                        // The column is copied in 1024-byte chunks. The bytes are copied
                        // unchanged.
                        int bufferSize = 1024;
                        byte[] buffer = new byte[bufferSize];
                        MemoryStream content = new MemoryStream(bufferSize);
                        int offset = 0;
                        int bytesRead = 0;
                        int ordinal = reader.GetOrdinal("content");

                        // The first GetBytes call also tells empty content apart. Zero bytes
                        // returns Stream.Null instead of an empty MemoryStream.
                        bytesRead = (int)reader.GetBytes(ordinal, offset, buffer, 0, bufferSize);
                        if (bytesRead == 0)
                        {
                                return Stream.Null;
                        }
                        // A full chunk means more data may follow. Example: 2500 bytes read as
                        // 1024 at offset 0, 1024 at offset 1024, then 452 at offset 2048. The loop
                        // writes the two full chunks and the line below writes the 452. For
                        // exactly 2048 bytes, the third read returns 0 and the final write adds
                        // nothing.
                        while (bytesRead == bufferSize)
                        {
                                content.Write(buffer, 0, bufferSize);
                                offset += bufferSize;
                                bytesRead = (int)reader.GetBytes(ordinal, offset, buffer, 0, bufferSize);
                        }
                        // The returned MemoryStream is positioned at the end of the data. Encode
                        // seeks to the beginning itself.
                        content.Write(buffer, 0, bytesRead);
                        return content;
                }

                /// <summary>
                /// Retrieves the content
                /// </summary>
                /// <param name="id">The id of the existing context information</param>
                /// <returns>the context information</returns>
                public override ContentStream GetContent(int id)
                {
                        // All columns are selected, but only datatype, title and description are
                        // used. The content column is left for LoadStream.
                        string Cmd = "SELECT * FROM tbl_contextinformation WHERE id = {0}";
                        try
                        {
                                using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                {


                                        DbCommand dbcmd = m_dbfactory.CreateCommand(dbconn, string.Format(Cmd, id));
                                        using (DbDataReader Reader = dbcmd.ExecuteReader())
                                        {
                                                if (Reader.Read())
                                                {
                                                        // A NULL column reads as DBNull, and
                                                        // DBNull.ToString() is an empty string, so missing
                                                        // text becomes "".
                                                        string datatype = Reader["datatype"].ToString();
                                                        string title = Reader["title"].ToString();
                                                        string description = Reader["description"].ToString();
                                                        // The values are copied out before the reader is
                                                        // closed and the ContentStream is built.
                                                        Reader.Close();

                                                        // The stream starts as Stream.Null. LoadStream is
                                                        // passed as the loader, so the bytes are fetched
                                                        // later by id on a new connection.
                                                        return new ContentStream(datatype, Stream.Null, id, title, description, LoadStream);
                                                }
                                                Reader.Close();
                                                // An unknown id gives null. Callers such as
                                                // GetReferencedContent pass that null on unchanged.
                                                return null;
                                        }

                                }
                        }
                        catch (DbException e)
                        {
                                throw new DataSourceException("Could not retrieve the content", e);
                        }
                }

                /// <summary>
                /// Retrieves a new context information that has not yet been saved
                /// </summary>
                /// <returns>the context information</returns>
                public override ContentStream CreateContent()
                {
                        // The id is reserved only in memory. Example: with m_lastcid at 7, two
                        // calls return ids 8 and 9 even if neither item is stored, so stored ids
                        // can have gaps.
                        m_lastcid++;
                        // The new item has empty metadata and no loader. StoreContent inserts it,
                        // because its id is not found in the table.
                        return new ContentStream("", Stream.Null, m_lastcid, "", "");
                }

                /// <summary>
                /// Retrieves the content referenced by a translation string
                /// </summary>
                /// <param name="stringid">id of the translation string</param>
                /// <returns>the context information</returns>
                public override List<ContentStream> GetReferencedContent(int stringid)
                {
                        // Reads the content ids linked to one translation string. The string id is
                        // formatted into the SQL.
                        string Cmd = "SELECT cid FROM tbl_translation_contextinfo WHERE tid = {0}";
                        List<ContentStream> content = new List<ContentStream>();
                        List<int> ids = new List<int>();
                        DbCommand dbcmd;

                        try
                        {

                                using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                {
                                        dbcmd = m_dbfactory.CreateCommand(dbconn, string.Format(Cmd, stringid));
                                        using (DbDataReader Reader = dbcmd.ExecuteReader())
                                        {
                                                while (Reader.Read())
                                                {
                                                        ids.Add((int)Reader["cid"]);
                                                }
                                                // All ids are collected and the reader closed before
                                                // the loop, and each GetContent call opens its own
                                                // connection.
                                                Reader.Close();
                                        }
                                        foreach (int i in ids)
                                        {
                                                // A link whose cid has no row in
                                                // tbl_contextinformation adds a null entry to the
                                                // list.
                                                content.Add(GetContent(i));
                                        }
                                        return content;
                                }
                        }
                        catch (DbException e)
                        {
                                throw new DataSourceException("Could not retrieve the referenced content", e);
                        }
                }

                /// <summary>
                /// Stores the content using the connection
                /// </summary>
                /// <param name="content">the context information to store</param>
                public override void StoreContent(ContentStream content)
                {
                        // Records whether an INSERT happened, so the cache update can add a row
                        // instead of changing one.
                        bool newcontent = false;
                        DbCommand dbcmd;

                        // The existence check and the write share one connection and one
                        // transaction, so they commit or roll back together.
                        using (DbConnection dbconnrw = m_dbfactory.OpenConnection(false))
                        {

                                // using connection since only accesses a special table
                                DbTransaction dbtrans = dbconnrw.BeginTransaction();

                                try
                                {
                                        // The whole stream is read into memory before any SQL
                                        // runs. Encode seeks, so content.Stream must support
                                        // seeking.
                                        byte[] data = (byte[])Encode(content.Stream);

                                        // An id already in the table is updated; any other id,
                                        // such as one from CreateContent, is inserted.
                                        dbcmd = m_dbfactory.CreateCommand(dbtrans, string.Format("SELECT count (id) FROM tbl_contextinformation WHERE id = {0}", content.Id));
                                        if (Convert.ToInt32(dbcmd.ExecuteScalar()) > 0)
                                        {
                                                // Only the id is formatted into the SQL. All other
                                                // values, including the binary content, are passed
                                                // as parameters.
                                                dbcmd = m_dbfactory.CreateCommand(dbtrans,
                                                        string.Format("UPDATE tbl_contextinformation SET content = :content, datatype = :datatype, title = :title, description = :description, changedate = :changedate, changeusr = :changeusr WHERE id = {0}", content.Id));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("title", DbType.String, content.Title));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("description", DbType.String, content.Description));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String, m_username));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("datatype", DbType.String, content.DataType));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("content", DbType.Binary, data));
                                                dbcmd.ExecuteNonQuery();
                                        }
                                        else
                                        {
                                                // The id is inserted as the caller supplied it, so
                                                // m_lastcid is not advanced here.
                                                dbcmd = m_dbfactory.CreateCommand(dbtrans,
                                                        "INSERT into tbl_contextinformation (id, createusr, createdate, changeusr, changedate, datatype, title, description, content) VALUES (:id, :createusr, :createdate, :changeusr, :changedate, :datatype, :title, :description, :content)");
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("title", DbType.String, content.Title));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("description", DbType.String, content.Description));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int64, content.Id));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("createusr", DbType.String, m_username));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String, m_username));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("datatype", DbType.String, content.DataType));
                                                dbcmd.Parameters.Add(m_dbfactory.CreateParameter("content", DbType.Binary, data));
                                                dbcmd.ExecuteNonQuery();
                                                newcontent = true;
                                        }
                                        // The cache and notifications are touched only after the
                                        // commit has succeeded.
                                        dbtrans.Commit();

                                        m_haschanged = true;

                                        // update table
                                        if (m_tblCache != null)
                                        {
                                                // The cache exists only after GetAllContent has been
                                                // called. Without it, only the database is changed.
                                                DataRow newrow;
                                                if (newcontent)
                                                {
                                                        // A NewRow row stays Detached until Rows.Add, so the
                                                        // assignments below do not trigger
                                                        // HandleColumnChanged.
                                                        newrow = m_tblCache.NewRow();
                                                }
                                                else
                                                {
                                                        newrow = null;
                                                        // A linear search by id. The cache has no primary
                                                        // key to look rows up with.
                                                        foreach (DataRow row in m_tblCache.Rows)
                                                        {
                                                                if ((int)row["id"] == content.Id)
                                                                {
                                                                        newrow = row;
                                                                        break;
                                                                }
                                                        }

                                                        if (newrow == null)
                                                        {
                                                                // The database change is already committed when this
                                                                // is thrown. It is not a DbException, so the
                                                                // rollback handler below does not run.
                                                                throw new DataSourceException("inconsistent table");
                                                        }

                                                        // Without this flag, each assignment to the attached
                                                        // row would fire HandleColumnChanged and issue a
                                                        // second UPDATE for a value just written.
                                                        _suspendcolumnchanged = true;
                                                }
                                                newrow["id"] = content.Id;
                                                newrow["datatype"] = content.DataType;
                                                newrow["title"] = content.Title;
                                                newrow["description"] = content.Description;
                                                // The flag comes from the encoded byte count. For
                                                // example, an empty stream gives 0 bytes and stores
                                                // false.
                                                newrow["_hascontent"] = !(((byte[])data).Length == 0);
                                                if (newcontent)
                                                {
                                                        // The row is added only after every field is set, so
                                                        // it appears in the cache complete.
                                                        m_tblCache.Rows.Add(newrow);
                                                }
                                                else
                                                {
                                                        _suspendcolumnchanged = false;
                                                }
                                        }
                                        // Listeners are notified only after a successful commit.
                                        OnDataChanged();
                                }
                                catch (DbException e)
                                {
                                        // Also catches a failing Commit, so a partial write is
                                        // rolled back before the wrapped exception is thrown.
                                        dbtrans.Rollback();
                                        throw new DataSourceException("Could not write the context information", e);
                                }
                        }
                }

                /// <summary>
                /// Stores file content
                /// </summary>
                /// <param name="files">paths of the files to store</param>
                public override void StoreFiles(ICollection<string> files)
                {
                        // An empty collection returns without opening a connection, setting the
                        // changed flag or raising OnDataChanged.
                        if (files.Count == 0)
                        {
                                return;
                        }
                        DbCommand dbcmd;
                        List<DataRow> newrows = new List<DataRow>();
                        // Saved so that a cancel or a database error can undo the ids handed out
                        // in the loop.
                        int oldcid = m_lastcid;
                        int total = 0;
                        int progress = 0;

                        // Files get no description column. The matching cache rows set an empty
                        // description.
                        string cmd = "INSERT into tbl_contextinformation (id, createusr, createdate, changeusr, changedate, datatype, title, content) VALUES (:id, :createusr, :createdate, :changeusr, :changedate, :datatype, :title, :content)";
                        using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                        {
                                DbTransaction dbtrans = dbconn.BeginTransaction();
                                try
                                {
                                        // One command is prepared once and reused for every file;
                                        // only the parameter values change per row.
                                        dbcmd = m_dbfactory.CreateCommand(dbtrans, cmd);
                                        total = files.Count;
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int64));
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("createusr", DbType.String));
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime));
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime));
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String));
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("datatype", DbType.String));
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("content", DbType.Binary));
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("title", DbType.String));
                                        dbcmd.Prepare();

                                        object data;
                                        bool cancelled = false;
                                        FileStream sr;
                                        foreach (string file in files)
                                        {
                                                // Checked before each file. A cancel rolls back
                                                // every insert made so far, restores the id counter,
                                                // and drops the pending cache rows.
                                                if (CancellationPending)
                                                {
                                                        dbtrans.Rollback();
                                                        m_lastcid = oldcid;
                                                        newrows.Clear();
                                                        cancelled = true;
                                                        break;
                                                }
                                                try
                                                {
                                                        // Each file is read whole into memory by Encode.
                                                        using (sr = new FileStream(file, FileMode.Open, FileAccess.Read))
                                                        {
                                                                data = (byte[])Encode(sr);
                                                                sr.Close();
                                                        }
                                                }
                                                catch (Exception)
                                                {
                                                        // A file that cannot be opened or read is skipped
                                                        // without using an id. It also does not advance
                                                        // progress: with four files and the second
                                                        // unreadable, the reports are 25, 50 and 75.
                                                        continue;
                                                }
                                                // Ids are taken only for files that were read
                                                // successfully, so stored ids stay consecutive
                                                // within one call.
                                                m_lastcid++;
                                                // Integer percentage. For example, three files
                                                // report 33, 66 and 100. Progress is reported before
                                                // the row is inserted.
                                                ReportProgress((++progress) * 100 / total);
                                                dbcmd.Parameters["id"].Value = m_lastcid;
                                                dbcmd.Parameters["createusr"].Value = m_username;
                                                dbcmd.Parameters["createdate"].Value = DateTime.Now;
                                                dbcmd.Parameters["changedate"].Value = DateTime.Now;
                                                dbcmd.Parameters["changeusr"].Value = m_username;
                                                // The datatype is the extension without its dot:
                                                // "report.pdf" gives "pdf", and a name without an
                                                // extension gives "".
                                                dbcmd.Parameters["datatype"].Value = Path.GetExtension(file).TrimStart(new char[] { '.' });
                                                dbcmd.Parameters["content"].Value = data;
                                                // The title is the file name with its extension,
                                                // without the directory part.
                                                dbcmd.Parameters["title"].Value = Path.GetFileName(file);
                                                dbcmd.ExecuteNonQuery();

                                                // update table
                                                if (m_tblCache != null)
                                                {
                                                        // Rows are only collected here. They reach the cache
                                                        // after the commit, so a rollback leaves the cache
                                                        // unchanged.
                                                        DataRow newrow = m_tblCache.NewRow();
                                                        newrow["id"] = m_lastcid;
                                                        newrow["datatype"] = Path.GetExtension(file).TrimStart(new char[] { '.' });
                                                        newrow["title"] = Path.GetFileName(file);
                                                        newrow["description"] = "";
                                                        newrow["_hascontent"] = !(((byte[])data).Length == 0);
                                                        newrows.Add(newrow);
                                                }
                                        }
                                        // After a cancel the transaction is already rolled back,
                                        // so it must not be committed.
                                        if (!cancelled)
                                        {
                                                dbtrans.Commit();
                                        }
                                }

                                catch (DbException e)
                                {
                                        // On a database error, the inserts are rolled back, the id
                                        // counter is restored, and the collected rows are dropped
                                        // when the exception leaves the method.
                                        dbtrans.Rollback();
                                        m_lastcid = oldcid;
                                        throw new DataSourceException("Could not write the context information", e);
                                }
                                if (m_tblCache != null)
                                {
                                        // The rows are added only now. NewRow rows were Detached
                                        // while filled, so no write-back UPDATE was issued for
                                        // them.
                                        foreach (DataRow newrow in newrows)
                                        {
                                                m_tblCache.Rows.Add(newrow);
                                        }
                                }
                                // Runs after a cancel too, so listeners are notified even when
                                // nothing was stored.
                                m_haschanged = true;
                                OnDataChanged();
                        }
                }

                /// <summary>
                /// Sets a reference between a translation string and context information
                /// </summary>
                /// <param name="stringid">id of the translation string</param>
                /// <param name="contentid">id of the context information</param>
                public override void SetContentReference(int stringid, int contentid)
                {
                        // Adds one link row between a translation string and a content item.
                        // Whether duplicates are refused depends on the table's constraints.
                        string Cmd = "INSERT into tbl_translation_contextinfo (tid, cid) VALUES (:tid, :cid)";
                        try
                        {

                                using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                {
                                        DbCommand dbcmd = m_dbfactory.CreateCommand(dbconn, Cmd);
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("tid", DbType.Int32, stringid));
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("cid", DbType.Int32, contentid));
                                        // Runs outside any transaction on its own connection, and
                                        // the cache is not involved.
                                        dbcmd.ExecuteNonQuery();
                                }
                                m_haschanged = true;
                                OnDataChanged();
                        }
                        catch (DbException e)
                        {
                                throw new DataSourceException("Could not set the content reference", e);
                        }
                }

                /// <summary>
                /// Removes a reference between a translation string and context information
                /// </summary>
                /// <param name="stringid">id of the translation string</param>
                /// <param name="contentid">id of the context information</param>
                public override void RemoveContentReference(int stringid, int contentid)
                {
                        // Removes the given pair. No error is raised if no such link exists.
                        string Cmd = "DELETE from tbl_translation_contextinfo WHERE tid=:tid AND cid=:cid";
                        try
                        {

                                using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                {

                                        DbCommand dbcmd = m_dbfactory.CreateCommand(dbconn, Cmd);
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("tid", DbType.Int32, stringid));
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("cid", DbType.Int32, contentid));
                                        dbcmd.ExecuteNonQuery();
                                }
                                m_haschanged = true;
                                OnDataChanged();
                        }
                        catch (DbException e)
                        {
                                throw new DataSourceException("Could not remove the content reference", e);
                        }
                }

                /// <summary>
                /// Returns all content
                /// </summary>
                /// <returns>a data table with all entries, the actual content is not loaded.</returns>
                public override System.Data.DataTable GetAllContent()
                {
                        // Later calls return the same cached instance, so every caller shares it,
                        // and edits by any caller are written to the database.
                        if (m_tblCache != null)
                        {
                                return m_tblCache;
                        }
                        // The columns mirror the table's metadata. _hascontent is a derived flag,
                        // not a database column.
                        m_tblCache = new DataTable();
                        m_tblCache.Columns.Add("id", typeof(int));
                        m_tblCache.Columns.Add("datatype", typeof(string));
                        m_tblCache.Columns.Add("title", typeof(string));
                        m_tblCache.Columns.Add("description", typeof(string));
                        m_tblCache.Columns.Add("_hascontent", typeof(bool));

                        DataRow newrow;
                        string Cmd = "SELECT * from tbl_contextinformation";
                        try
                        {
                                using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                {
                                        // The 100-byte buffer only probes whether content exists;
                                        // the content itself is never loaded here.
                                        int bufferSize = 100;
                                        byte[] data = new byte[bufferSize];
                                        DbCommand dbcmd = m_dbfactory.CreateCommand(dbconn, Cmd);
                                        // SequentialAccess keeps the reader from buffering whole
                                        // rows with their binary content.
                                        using (DbDataReader Reader = dbcmd.ExecuteReader(CommandBehavior.SequentialAccess))
                                        {
                                                while (Reader.Read())
                                                {
                                                        newrow = m_tblCache.NewRow();
                                                        newrow["id"] = Reader["id"];
                                                        newrow["datatype"] = Reader["datatype"];
                                                        newrow["title"] = Reader["title"];
                                                        newrow["description"] = Reader["description"];
                                                        // Any byte returned means content is present. For
                                                        // example, zero bytes gives false.
                                                        if (Reader.GetBytes(Reader.GetOrdinal("content"), 0, data, 0, bufferSize) != 0)
                                                        {
                                                                newrow["_hascontent"] = true;
                                                        }
                                                        else
                                                        {
                                                                newrow["_hascontent"] = false;
                                                        }
                                                        m_tblCache.Rows.Add(newrow);
                                                }
                                        }
                                }
                        }
                        catch (DbException e)
                        {
                                // The cache is reset so that a later call builds the table again
                                // instead of returning a partly filled one.
                                m_tblCache = null;
                                throw new DataSourceException("Could not retrieve the content", e);
                        }
                        // AcceptChanges marks the filled rows as Unchanged, so they do not count
                        // as pending edits.
                        m_tblCache.AcceptChanges();
                        // The handler is attached only after filling, so loading the table does
                        // not write anything back. From here on, each cell edit issues an UPDATE.
                        m_tblCache.ColumnChanged += new DataColumnChangeEventHandler(HandleColumnChanged);
                        return m_tblCache;
                }


                /// <summary>
                /// Returns all content as a list
                /// </summary>
                /// <returns>a list with all entries, the actual content is not loaded.</returns>
                public override List<ContentStream> GetAllContentAsList()
                {
                        // Builds a new list on every call and does not use or fill the cached
                        // table.
                        string Cmd = "SELECT * from tbl_contextinformation";
                        List<ContentStream> ctis = new List<ContentStream>();
                        try
                        {
                                using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                {

                                        DbCommand dbcmd = m_dbfactory.CreateCommand(dbconn, Cmd);
                                        using (DbDataReader Reader = dbcmd.ExecuteReader())
                                        {
                                                while (Reader.Read())
                                                {
                                                        // Each item carries LoadStream as its loader, so its
                                                        // content is read only when requested.
                                                        ContentStream cti = new ContentStream(Reader["datatype"].ToString(), Stream.Null, (int)Reader["id"], Reader["title"].ToString(), Reader["description"].ToString(), LoadStream);
                                                        ctis.Add(cti);
                                                }

                                        }
                                }
                        }
                        catch (DbException e)
                        {
                                throw new DataSourceException("Could not retrieve the content", e);
                        }
                        return ctis;
                }


                /// <summary>
                /// Returns the references between context info and translation strings
                /// </summary>
                /// <returns>the table of references</returns>
                public override Dictionary<int, List<int>> GetContentReferences()
                {
                        // Groups the link rows by translation string id.
                        string Cmd = "SELECT * FROM tbl_translation_contextinfo";
                        Dictionary<int, List<int>> map = new Dictionary<int, List<int>>();

                        try
                        {
                                using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                {

                                        DbCommand dbcmd = m_dbfactory.CreateCommand(dbconn, Cmd);
                                        using (DbDataReader Reader = dbcmd.ExecuteReader())
                                        {
                                                while (Reader.Read())
                                                {
                                                        // Example: the rows (tid 1, cid 5), (1, 7) and (2,
                                                        // 5) give {1: [5, 7], 2: [5]}. Strings with no links
                                                        // do not appear as keys.
                                                        if (map.ContainsKey((int)Reader["tid"]))
                                                        {
                                                                map[(int)Reader["tid"]].Add((int)Reader["cid"]);
                                                        }
                                                        else
                                                        {
                                                                map.Add((int)Reader["tid"], new List<int>());
                                                                map[(int)Reader["tid"]].Add((int)Reader["cid"]);
                                                        }
                                                }
                                        }
                                }
                                return map;
                        }
                        catch (DbException e)
                        {
                                throw new DataSourceException("Could not retrieve the referenced content", e);
                        }
                }

                /// <summary>
                /// Deletes content
                /// </summary>
                /// <param name="cid">id of the context information</param>
                public override void RemoveContent(int cid)
                {
                        // Deletes only the content row. Links in tbl_translation_contextinfo that
                        // name this id are not removed here.
                        string Cmd = "DELETE from tbl_contextinformation WHERE id=:id";
                        try
                        {
                                using (DbConnection dbconn = m_dbfactory.OpenConnection(false))
                                {

                                        DbCommand dbcmd = m_dbfactory.CreateCommand(dbconn, Cmd);
                                        dbcmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int32, cid));
                                        dbcmd.ExecuteNonQuery();
                                }
                                // The cache is updated only after the DELETE has succeeded.
                                if (m_tblCache != null)
                                {
                                        foreach (DataRow row in m_tblCache.Rows)
                                        {
                                                if ((int)row["id"] == cid)
                                                {
                                                        // Leaving the loop right after Remove is needed
                                                        // because the Rows collection changed during
                                                        // enumeration.
                                                        m_tblCache.Rows.Remove(row);
                                                        break;
                                                }
                                        }
                                }
                                m_haschanged = true;
                                // Also runs when no row matched the id.
                                OnDataChanged();
                        }
                        catch (DbException e)
                        {
                                throw new DataSourceException("Could not remove the content", e);
                        }
                }

                /// <summary>
                /// Encodes a stream
                /// </summary>
                /// <param name="data">the stream</param>
                /// <returns>the encoded data</returns>
                public override object Encode(Stream data)
                {
                        // prepare for reading
                        data.Seek(0, SeekOrigin.Begin);
                        // After the seek, Position is 0, so this is the full stream length. The
                        // stream must support Seek and Length.
                        long length = data.Length - data.Position;
                        // A byte array is limited to int-sized lengths, so larger streams are
                        // refused before allocating.
                        if (length > int.MaxValue)
                        {
                                throw new DataSourceException("stream size exceeds limits");
                        }
                        byte[] buffer = new byte[length];

                        int offset = 0;
                        int read;
                        // Read may return fewer bytes than asked, so it is called until the buffer
                        // is full or the stream ends. If the stream ends early, the rest of the
                        // buffer stays zero.
                        while (offset < (int)length && (read = data.Read(buffer, offset, (int)length - offset)) > 0)
                        {
                                offset += read;
                        }

                        // The byte array is returned as object. StoreContent and StoreFiles cast
                        // it back to byte[].
                        return buffer;
                }

                /// <summary>
                /// Decodes the data
                /// </summary>
                /// <param name="data">the data</param>
                /// <returns>stream with the decoded data</returns>
                public override Stream Decode(object data)
                {
                        byte[] rawStream;

                        // Only an exact byte[] is accepted. Any other type is refused with
                        // DataSourceException.
                        if (data.GetType() == typeof(byte[]))
                        {
                                rawStream = (byte[])data;
                        }
                        else
                        {
                                throw new DataSourceException("cannot decode non-character data");
                        }

                        long size = rawStream.LongLength;

                        // The same int-sized limit as Encode applies.
                        if (size > int.MaxValue)
                        {
                                throw new DataSourceException("data size exceeds limits");
                        }
                        // The returned MemoryStream is built on the given array and starts at
                        // position 0.
                        return new MemoryStream(rawStream);
                }

                /// <summary>
                /// Set once in the constructor.
                /// </summary>
                private TelviniaDbFactory m_dbfactory;

                private string m_username;
                /// <summary>
                /// Null until GetAllContent builds it. StoreContent, StoreFiles and RemoveContent
                /// update it only when it exists.
                /// </summary>
                private System.Data.DataTable m_tblCache;
                /// <summary>
                /// The constructor replaces the initial -1 through CalcLastCID, and StoreFiles
                /// restores the saved value on cancel or error.
                /// </summary>
                private int m_lastcid = -1; /**< last id assigned to content*/
                /// <summary>
                /// Set by StoreContent while it copies committed values into an existing cached
                /// row, so HandleColumnChanged skips those edits.
                /// </summary>
                private bool _suspendcolumnchanged;
        }
}
