/*
 * Loads font metrics and text-length limits, registers and removes this client's session row,
 * applies other sessions' change-log entries to the in-memory cache table m_tblCache, and builds
 * the column schema that the cache and the compressed-text queries depend on. Login stores the
 * session id in m_pid. SynchronizeData reads only change-log rows addressed to that id, and Poll
 * calls it on a background loop. GetTranslationColumns expands tbl_column_definitions into one
 * column per culture. GetCompressedItems, UncompressItem and UncompressItems turn that schema into
 * a select over tbl_expand, with one tbl_translation join per culture. A compressed group is the
 * set of tbl_expand rows that share a compressid, and its original is the row whose fullid equals
 * that compressid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Text;
using Telvinia.Data;
using Telvinia.DbFactory;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;
using TEMaster;

namespace Telvinia.TE.DataSource
{
    public partial class PostgreSQLDataSource : IDbDataSource
    {
        /// <summary>
        /// Fonts must be read before lengths, because a length row names its font only by row id,
        /// and that id is resolved through the local id map. An unknown fontid throws
        /// KeyNotFoundException. A repeated fontref or lengthref throws on Add.
        /// </summary>
        private void ReadLengthInfo(DbConnection _conn)
        {
            // Maps each font row's Guid id to its font object. It lives only during this call and
            // exists so that tbl_lengthinfo.fontid can be resolved.
            Dictionary<Guid, FontCalc> _fontuidinfo = new Dictionary<Guid, FontCalc>();
            // Rebuilt on every call, so fonts from an earlier call are dropped.
            m_fontinfo = new Dictionary<string, FontCalc>();
            DbCommand _cmd = m_dbfactory.CreateCommand(_conn, "select * from tbl_fontinfo");
            using (DbDataReader _dr = _cmd.ExecuteReader())
            {
                while (_dr.Read())
                {
                    // Direct casts: a NULL fonttype or fontref throws InvalidCastException.
                    string _fonttype = (string) _dr["fonttype"];
                    string _fontref = (string) _dr["fontref"];
                    // Rows with a fonttype other than csv or ttf are skipped. A length row that
                    // points at one of them then fails the fontid lookup below.
                    if (_fonttype == "csv")
                    {
                        // The CSV data is ASCII text with one "code,width,height" entry per line.
                        // For example, "65,7,12" maps (char)65 to Size(7,12).
                        string _info = System.Text.Encoding.ASCII.GetString((byte[]) _dr["fontdata"]);
                        string[] _lines = _info.Split('\n');
                        Dictionary<char, Size> _dict = new Dictionary<char, Size>();
                        foreach (string _line in _lines)
                        {
                            string[] _arr = _line.Split(',');
                            // A line with any other field count is ignored, such as the empty
                            // piece after a final newline. A non-numeric field throws
                            // FormatException, and a repeated character code throws on Add.
                            if (_arr.Length == 3)
                                _dict.Add((char) int.Parse(_arr[0]), new Size(int.Parse(_arr[1]), int.Parse(_arr[2])));
                        }
                        FontCalcCSV _fc = new FontCalcCSV(_fontref, _dict);
                        m_fontinfo.Add(_fontref, _fc);
                        _fontuidinfo.Add((Guid) _dr["id"], _fc);
                    }
                    else if (_fonttype == "ttf")
                    {
                        // The TTF data is "fontname,size". The size is parsed with the invariant
                        // culture, so "10.5" reads the same on every machine locale. Data without
                        // a comma throws IndexOutOfRangeException.
                        String strln = System.Text.Encoding.ASCII.GetString((byte[]) _dr["fontdata"]);
                        string[] tstr = strln.Split(',');
                        FontCalcTTF _fc = new FontCalcTTF(_fontref, tstr[0], float.Parse(tstr[1], System.Globalization.CultureInfo.InvariantCulture));
                        m_fontinfo.Add(_fontref, _fc);
                        _fontuidinfo.Add((Guid) _dr["id"], _fc);
                    }
                }
            }
            // Rebuilt on every call and keyed by lengthref.
            m_lengthinfo = new Dictionary<string, LengthInfo>();
            _cmd = m_dbfactory.CreateCommand(_conn, "select * from tbl_lengthinfo");
            using (DbDataReader _dr = _cmd.ExecuteReader())
            {
                while (_dr.Read())
                {
                    LengthInfo _li = new LengthInfo();
                    _li.ID = (string) _dr["lengthref"];
                    // These unboxing casts require integer columns without NULLs, otherwise
                    // InvalidCastException.
                    _li.MaxWidth = (int) _dr["maxwidth"];
                    _li.MaxHeight = (int) _dr["maxheight"];
                    _li.MaxChars = (int) _dr["maxchars"];
                    _li.MaxLines = (int) _dr["maxlines"];
                    // A NULL fontid leaves Font at whatever LengthInfo sets by default.
                    if (!(_dr["fontid"] is DBNull))
                        _li.Font = _fontuidinfo[(Guid) _dr["fontid"]];
                    m_lengthinfo.Add(_li.ID, _li);
                }
            }
        }

        /// <summary>
        /// Holds the connection from Login until Logout. While it is non-null the session counts as
        /// logged in, and Logout uses it as its guard.
        /// </summary>
        private DbConnection m_sessionconnection;

        /// <summary>
        /// Registers this session in tbl_connectedclients. The connection stays open until Close, so that
        /// removenotconnectedusers() keeps the session; its server process id is the session id (m_pid)
        /// of the cell locks, the history and the change log.
        /// </summary>
        private void Login()
        {
            // This is a dedicated connection, separate from the short-lived ones that the other
            // methods open and dispose.
            m_sessionconnection = m_dbfactory.OpenConnection(false);
            DbCommand _cmd = m_dbfactory.CreateCommand(m_sessionconnection, "select newuserlogin(:username, :hostname)");
            _cmd.Parameters.Add(m_dbfactory.CreateParameter("username", DbType.String, m_temaster.Username));
            _cmd.Parameters.Add(m_dbfactory.CreateParameter("hostname", DbType.String, Environment.MachineName));
            // newuserlogin returns the server-side session id. Convert.ToInt32 accepts whatever
            // numeric type the driver returns for it.
            m_pid = Convert.ToInt32(_cmd.ExecuteScalar());
        }

        /// <summary>
        /// Removes this session with its cell locks and change log and closes its connection.
        /// </summary>
        private void Logout()
        {
            // A Logout without a Login, or a second Logout, does nothing.
            if (m_sessionconnection == null)
                return;
            try
            {
                // One batch of three deletes, all keyed by the same m_pid: cell locks, then
                // pending change-log entries, then the session row itself.
                DbCommand _cmd = m_dbfactory.CreateCommand(m_sessionconnection, "delete from tbl_rowlock where usersessionid=:pid; delete from tbl_changelog where clientid=:pid; delete from tbl_connectedclients where clientconnectionid=:pid;");
                _cmd.Parameters.Add(m_dbfactory.CreateParameter("pid", DbType.Int32, m_pid));
                _cmd.ExecuteNonQuery();
            }
            catch (DbException ex)
            {
                // A database error is only logged here, so execution still reaches the dispose and
                // reset below.
                ErrorManager.Write(ex);
            }
            m_sessionconnection.Dispose();
            // Clearing the field makes a repeated Logout hit the early return.
            m_sessionconnection = null;
        }

        /// <summary>
        /// Applies the changes of the other sessions (tbl_changelog) to the cache about once a second,
        /// except while an import suspends polling, until Close sets m_PollStop.
        /// </summary>
        private void Poll()
        {
            while (!m_PollStop)
            {
                // Sleeps in ten 100 ms slices instead of one second, so a stop request is noticed
                // within about 100 ms.
                for (int i = 0; i < 10 && !m_PollStop; i++)
                    System.Threading.Thread.Sleep(100);
                // A null m_tblCache means no cache has been loaded, so there is nothing to apply
                // changes to yet.
                if (m_PollStop || suspendpolling || m_tblCache == null)
                    continue;
                try
                {
                    // Opens a fresh connection for each round and disposes it after, independent
                    // of the session connection.
                    using (DbConnection _conn = m_dbfactory.OpenConnection(false))
                    {
                        SynchronizeData(_conn);
                    }
                }
                catch (Exception ex)
                {
                    // Every exception is logged and the loop continues, so one failed round does
                    // not end polling.
                    ErrorManager.Write(ex);
                }
            }
        }

        /// <summary>
        /// Reads all change-log rows for this session. For each row it decodes the new value from
        /// bytea, deletes the log row, and then raises OnUpdateData. tbl_translation_header changes
        /// address the cache row by refid directly. tbl_translation changes first look up the
        /// translation row to get its header id (tid) and culture, then address that culture's
        /// column.
        /// </summary>
        private void SynchronizeData(DbConnection _conn)
        {
            try
            {
                DbCommand _cmd;

                // The whole log is buffered into a DataTable first. The deletes and lookups inside
                // the loop can then run on the same connection without an open reader in the way.
                DataTable _dtchlg = new DataTable();
                DbDataAdapter _dadap =
                    m_dbfactory.CreateDataAdapter(
                        _conn, string.Format("select * from tbl_changelog where clientid = {0}", m_pid));
                _dadap.Fill(_dtchlg);
                foreach (DataRow _row in _dtchlg.Rows)
                {
                    // Rows for any other table are neither applied nor deleted.
                    if (_row["tablename"].Equals("tbl_translation_header"))
                    {
                        // Exactly one cache row must match. Otherwise the exception stops the
                        // loop, while the rows handled before it stay deleted and applied.
                        DataRow[] _res = m_tblCache.Select(string.Format("{0} = {1}", "id", (int) _row["refid"]));
                        if (_res.Length != 1)
                            throw new DataSourceException("Could not find the changed record or its ID is not unique");

                        // dtype names the database type of the stored value. The mapping gives the
                        // .NET type that ConvertFromByteA decodes the bytes into. An unknown dtype
                        // throws KeyNotFoundException.
                        Type _type = m_dbfactory.NpgsqlDbTypeStringMappings[(string) _row["dtype"]];
                        object _value = Helpers.ConvertFromByteA((byte[]) _row["newvalue"], _type);

                        _cmd = m_dbfactory.CreateCommand(_conn,
                                                         "delete from tbl_changelog where changelogid = " +
                                                         _row["changelogid"]);
                        // The log row is deleted before OnUpdateData runs. If the handler throws,
                        // the change is not seen again.
                        _cmd.ExecuteNonQuery();

                        OnUpdateData((int) _row["refid"], (string) _row["columnname"], _value);
                    }
                    else if (_row["tablename"].Equals("tbl_translation"))
                    {
                        // Here refid is the tbl_translation row id, not the header id. The header
                        // id and the culture come from the row itself.
                        int _refid = (int) _row["refid"];
                        _cmd = m_dbfactory.CreateCommand(_conn,
                                                         string.Format("select * from tbl_translation where id = {0}",
                                                                       _refid));
                        int tid;
                        string culture;
                        using (DbDataReader _r = _cmd.ExecuteReader())
                        {
                            // If the translation row no longer exists, the log row is kept and the
                            // loop moves on, so it is read again on the next poll.
                            if (!_r.Read())
                                continue;
                            tid = (int) _r["tid"];
                            culture = (string) _r["culture"];
                        }
                        Cul cul = CulFac.FromIETF(culture, false);
                        DataRow[] _res = m_tblCache.Select(string.Format("{0} = {1}", "id", tid));
                        if (_res.Length != 1)
                            throw new DataSourceException("Could not find the changed record or its ID is not unique");

                        Type _type = m_dbfactory.NpgsqlDbTypeStringMappings[(string) _row["dtype"]];
                        object _value = Helpers.ConvertFromByteA((byte[]) _row["newvalue"], _type);

                        _cmd = m_dbfactory.CreateCommand(_conn,
                                                         "delete from tbl_changelog where changelogid = " +
                                                         _row["changelogid"]);
                        _cmd.ExecuteNonQuery();

                        // Turns the base column name into the name of this culture's cache column,
                        // then updates the header row found by tid.
                        OnUpdateData(tid, cul.GetColName((string) _row["columnname"]), _value);
                    }
                }

                // Counts every row that was read, including rows for other tables and rows skipped
                // above.
                if (_dtchlg.Rows.Count > 0)
                    ChangedFromCurrentRevision = true;
            }
            catch (DbException ex)
            {
                // Database errors are logged and then wrapped. Other exceptions, such as the
                // DataSourceException above, pass through unwrapped to Poll, which logs them.
                ErrorManager.Write(ex);
                throw new DataSourceException("Error during synchronizing data from server.", ex);
            }
        }

        /// <summary>
        /// Returns tbl_info.version, or 0 when the result is not a boxed int: no row, NULL, or
        /// another numeric type such as bigint.
        /// </summary>
        public override int GetDatabaseVersion()
        {
            using (DbConnection _conn = m_dbfactory.OpenConnection(false))
            {
                try
                {
                    DbCommand _cmd = m_dbfactory.CreateCommand(_conn, "select version from tbl_info");
                    object _res = _cmd.ExecuteScalar();
                    return _res is int ? Convert.ToInt32(_res) : 0;
                }
                catch (DbException ex)
                {
                    // SQLSTATE 42501 is PostgreSQL's insufficient_privilege. It is reported as
                    // AccessDeniedException, and every other database error is rethrown with its
                    // stack intact.
                    if ((ex as Npgsql.PostgresException)?.SqlState == "42501")
                        throw new AccessDeniedException(ex);
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Builds the cache schema. Header columns come first in the order of
        /// tbl_column_definitions. Then come one row per culture for txt, editstate, customflags,
        /// changeusr and changedate. Five fixed internal columns go last. Other tbl_translation
        /// columns, and definitions for any other sourcetable, are left out.
        /// </summary>
        public override DataTable GetTranslationColumns()
        {
            DataTable _dtTransCols;
            using (DbConnection _conn = m_dbfactory.OpenConnection(false))
            {
                DbDataAdapter _dadap = m_dbfactory.CreateDataAdapter(_conn, "select * from tbl_column_definitions");
                _dtTransCols = new DataTable();
                _dadap.Fill(_dtTransCols);
            }
            // Clone copies only the schema. columntype is retyped to System.Type while the clone
            // is still empty, so it can hold Type objects instead of database type strings.
            DataTable _dt = _dtTransCols.Clone();
            _dt.Columns["columntype"].DataType = typeof (Type);

            // Culture columns are collected here and appended after the loop. That keeps every
            // header column ahead of them, whatever order the definitions come in.
            List<DataRow> moved = new List<DataRow>();
            foreach (DataRow _row in _dtTransCols.Rows)
            {
                if (_row["sourcetable"].Equals("tbl_translation"))
                {
                    if (_row["columnname"].Equals("txt") || 
                        _row["columnname"].Equals("editstate") || 
                        _row["columnname"].Equals("customflags") ||
                        _row["columnname"].Equals("changeusr") ||
                        _row["columnname"].Equals("changedate"))
                    {
                        // Produces one output row per culture. For example, three cultures times
                        // the five base columns give fifteen rows.
                        foreach (var _ce in CulCol.getAllCuls())
                        {
                            DataRow _dr = _dt.NewRow();
                            _dr["columnname"] = _ce.Int.GetColName((string) _row["columnname"]);
                            _dr["sourcetable"] = _row["sourcetable"];
                            _dr["readonly"] = _row["readonly"];
                            _dr["visible"] = _row["visible"];
                            Type _tcol = m_dbfactory.GetTypeFromDBTypeString((string) _row["columntype"]);
                            _dr["columntype"] = _tcol;
                            // editstate and customflags get an empty display name. txt, changeusr
                            // and changedate show the culture's display name.
                            if (_row["columnname"].Equals("editstate") || _row["columnname"].Equals("customflags"))
                                _dr["displayname"] = "";
                            else
                                _dr["displayname"] = _ce.EffDispName;
                            _dr["xmlexportfield"] = _row["xmlexportfield"];
                            try
                            {
                                // The default is converted to the column's .NET type. A value that
                                // cannot be converted leaves defaultvalue unset in this row.
                                _dr["defaultvalue"] = Convert.ChangeType(_row["defaultvalue"], _tcol);
                            }
                            catch (Exception)
                            {
                                //Not important
                            }
                            _dr["isunique"] = _row["isunique"];

                            moved.Add(_dr);
                        }
                    }
                }
                else if (_row["sourcetable"].Equals("tbl_translation_header"))
                {
                    DataRow _dr = _dt.NewRow();
                    _dr["columnname"] = _row["columnname"];
                    _dr["sourcetable"] = _row["sourcetable"];
                    _dr["readonly"] = _row["readonly"];
                    _dr["visible"] = _row["visible"];
                    Type _tcol = m_dbfactory.GetTypeFromDBTypeString((string) _row["columntype"]);
                    _dr["columntype"] = _tcol;
                    _dr["displayname"] = _row["displayname"];
                    _dr["xmlexportfield"] = _row["xmlexportfield"];
                    try
                    {
                        _dr["defaultvalue"] = Convert.ChangeType(_row["defaultvalue"], _tcol);
                    }
                    catch (Exception)
                    {
                        //Not important
                    }
                    _dr["isunique"] = _row["isunique"];

                    _dt.Rows.Add(_dr);
                }
            }

            foreach (DataRow mov in moved)
                _dt.Rows.Add(mov);

            // The internal columns below are not read from the database: the reader loops skip
            // RowChanged_Internal, RowNew_Internal, compressid and compressed. Note that a new row
            // defaults to RowNew_Internal true and compressed 0.
            DataRow _dri = _dt.NewRow();
            _dri["columnname"] = "RowChanged_Internal";
            _dri["sourcetable"] = "internal";
            _dri["readonly"] = true;
            _dri["visible"] = false;
            _dri["columntype"] = typeof (bool);
            _dri["displayname"] = "RowChanged_Internal";
            _dri["xmlexportfield"] = "";
            _dri["defaultvalue"] = false;
            _dri["isunique"] = false;
            _dt.Rows.Add(_dri);

            _dri = _dt.NewRow();
            _dri["columnname"] = "RowNew_Internal";
            _dri["sourcetable"] = "internal";
            _dri["readonly"] = true;
            _dri["visible"] = false;
            _dri["columntype"] = typeof (bool);
            _dri["displayname"] = "RowNew_Internal";
            _dri["xmlexportfield"] = "";
            _dri["defaultvalue"] = true;
            _dri["isunique"] = false;
            _dt.Rows.Add(_dri);

            _dri = _dt.NewRow();
            _dri["columnname"] = "compressid";
            _dri["sourcetable"] = "internal";
            _dri["readonly"] = true;
            _dri["visible"] = false;
            _dri["columntype"] = typeof (int);
            _dri["displayname"] = "compressid";
            _dri["xmlexportfield"] = "";
            _dri["defaultvalue"] = 1;
            _dri["isunique"] = false;
            _dt.Rows.Add(_dri);

            _dri = _dt.NewRow();
            _dri["columnname"] = "compressed";
            _dri["sourcetable"] = "internal";
            _dri["readonly"] = true;
            _dri["visible"] = true;
            _dri["columntype"] = typeof (int);
            _dri["displayname"] = "compressed";
            _dri["xmlexportfield"] = "";
            _dri["defaultvalue"] = 0;
            _dri["isunique"] = false;
            _dt.Rows.Add(_dri);

            // isambiguous is tagged tbl_expand. Its value comes from the tex.isambiguous column
            // that the queries below select, by matching name.
            _dri = _dt.NewRow();
            _dri["columnname"] = "isambiguous";
            _dri["sourcetable"] = "tbl_expand";
            _dri["readonly"] = true;
            _dri["visible"] = false;
            _dri["columntype"] = typeof (bool);
            _dri["displayname"] = "isambiguous";
            _dri["xmlexportfield"] = "";
            _dri["defaultvalue"] = false;
            _dri["isunique"] = false;
            _dt.Rows.Add(_dri);

            return _dt;
        }


        public override int GetTextCount()
        {
            using (DbConnection _conn = m_dbfactory.OpenConnection(false))
            {
                // Counts groups, not rows. For example, fullids 1,2,3 with compressids 1,1,3 give
                // 2.
                DbCommand _cmd = m_dbfactory.CreateCommand(_conn, "select count(distinct compressid) from tbl_expand");
                return Convert.ToInt32(_cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Returns every text of group id, or null before a cache exists. The group's original
        /// comes first. Each other member whose target text is empty gets a target derived from the
        /// original's source/target pair.
        /// </summary>
        public override DataTable GetCompressedItems(int id)
        {
            if (m_tblCache == null)
                return null;

            DataTable _table = new DataTable();

            using (DbConnection _conn = m_dbfactory.OpenConnection(false))
            {
                try
                {
                    // Maps each culture name to the alias index of its join. For example, the
                    // first culture joins as t0 and its columns are read as t0.<column>.
                    Dictionary<string, int> _cultures = new Dictionary<string, int>();
                    int n = 0;
                    foreach (var _ce in CulCol.getAllCuls())
                        _cultures.Add(_ce.EffName, n++);

                    StringBuilder _sb = new StringBuilder();
                    List<string> _selcols = new List<string>();

                    DataTable _dtTransCols = GetTranslationColumns();
                    foreach (DataRow _row in _dtTransCols.Rows)
                    {
                        string columame = _row["columnname"].ToString();

                        // Builds the result table from the schema, though only header columns, the
                        // retained culture columns and sourcefilename are added to it.
                        DataColumn column = new DataColumn(columame, (Type) _row["columntype"]);
                        column.DefaultValue = _row["defaultvalue"];
                        column.AllowDBNull = false;

                        if (_row["sourcetable"].Equals("tbl_translation_header"))
                        {
                            _selcols.Add(string.Format("th.{0} as \"{0}\"", columame));
                            _table.Columns.Add(column);
                        }
                        else if (_row["sourcetable"].Equals("tbl_translation"))
                        {
                            // Culture column names are read as "<base>|<culture>". The culture
                            // part must be a key of _cultures, otherwise KeyNotFoundException.
                            string[] _parts = columame.Split(new char[] {'|'});
                            if (_parts[0] == "changedate" ||
                                _parts[0] == "changeusr" ||
                                _parts[0] == "createdate" ||
                                _parts[0] == "createusr")
                            {
                                // Change and create metadata is neither selected nor added to the
                                // result table.
                                continue;
                            }
                            // The alias equals the full schema column name. The reader loop below
                            // copies values by that name, so the two must match exactly.
                            _selcols.Add(string.Format("t{0}.{1} as \"{2}\"", _cultures[_parts[1]], _parts[0], columame));
                            _table.Columns.Add(column);
                        }
                    }

                    _table.Columns.Add(new DataColumn("sourcefilename", typeof(string)));

                    // fullid and compressid are selected so the original row can be recognised.
                    // sourcefilename comes from the data source that the header row points to.
                    _sb.Append(string.Format("select {0},tex.fullid,tex.compressid,tex.isambiguous,tds.sourcefilename from tbl_expand tex\n", string.Join(",", _selcols.ToArray())));
                    _sb.Append("left join tbl_translation_header th on th.id=tex.fullid\nleft join tbl_datasource tds on tds.id=th.sourcefileid\n");
                    foreach (var _ce in _cultures)
                        _sb.Append(string.Format("left join tbl_translation t{0} on t{0}.tid=tex.fullid and t{0}.culture='{1}'\n", _ce.Value, _ce.Key));
                    // The group id is bound as a parameter, while culture names are written into
                    // the join conditions as literals.
                    _sb.Append("where compressid=:id");

                    List<DataRow> _rows = new List<DataRow>();
                    DataRow _orginal = null;
                    DbCommand _cmd = m_dbfactory.CreateCommand(_conn, _sb.ToString());
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int32, id));
                    using (DbDataReader _dr = _cmd.ExecuteReader())
                    {
                        while (_dr.Read())
                        {
                            DataRow _row = _table.NewRow();
                            foreach (DataColumn column in _table.Columns)
                            {
                                string _columname = column.ColumnName;
                                if (_columname == "RowChanged_Internal" ||
                                    _columname == "RowNew_Internal" ||
                                    _columname == "compressid" ||
                                    _columname == "compressed")
                                    continue;
                                _row[_columname] = _dr[_columname];
                            }

                            _rows.Add(_row);
                            // The original is the row whose fullid equals its compressid.
                            if (_dr["fullid"].Equals(_dr["compressid"]))
                                _orginal = _row;
                        }
                    }

                    // The original's source and target text are the reference pair that the other
                    // members' targets are derived from.
                    string src = (string) _orginal[CulCol.Src.GetEffColName()];
                    string interm = (string) _orginal[CulCol.Tgt.GetEffColName()];

                    // Adding the original first makes it row 0. The other members follow in reader
                    // order.
                    _table.Rows.Add(_orginal);
                    foreach (DataRow row in _rows)
                    {
                        if (row == _orginal) continue;

                        var contentType = TEContentType.ParseContentType(row["contenttype"]);
                        var dbsrc = (string) row[CulCol.Src.GetEffColName()];
                        // Derives a candidate target for this member's source from the original's
                        // pair, taking the member's content type into account.
                        string transitiveTranslation = StringOps.transitiveTranslation(dbsrc, src, interm, contentType);

                        // Only an empty target is filled in. A member's own translation is kept.
                        if (string.IsNullOrEmpty((string) row[CulCol.Tgt.GetEffColName()]))
                            row[CulCol.Tgt.GetEffColName()] = transitiveTranslation;

                        _table.Rows.Add(row);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure is wrapped in the same DataSourceException, with the cause as
                    // its inner exception.
                    throw new DataSourceException(
                        "Error during creation of internal database cache table.", ex);
                }
            }
            return _table;
        }

        /// <summary>
        /// Detaches one text from its group in a single transaction. It points the text's
        /// compressid at itself, loads it as a new cache row, and rechecks the group's ambiguity
        /// flag. It then lowers the original's compressed count and, after commit, inserts the new
        /// row directly below the original in m_tblCache.
        /// </summary>
        public override DataRow UncompressItem(int id)
        {
            using (DbConnection _conn = m_dbfactory.OpenConnection(false))
            {
                DbTransaction _trans = _conn.BeginTransaction();
                try
                {
                    DbCommand _cmd = m_dbfactory.CreateCommand(_trans,
                                                                  "select compressid from tbl_expand where fullid=:id");
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int32, id));
                    // The unboxing cast fails when id has no tbl_expand row. The catch then rolls
                    // back and wraps the error.
                    int _compressid = (int) _cmd.ExecuteScalar();

                    // Reads the source-culture text of the group's original, found through the
                    // subquery on this text's compressid.
                    _cmd = m_dbfactory.CreateCommand(_trans,
                                                         @"select txt from tbl_translation
                            where tid=(select compressid from tbl_expand where fullid=:id) and culture=:srccul");
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int32, id));
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("srccul", DbType.String, CulCol.Src.Eff.Name));
                    string _valsrc = (string) _cmd.ExecuteScalar();

                    _cmd = m_dbfactory.CreateCommand(_trans,
                                                        @"select txt from tbl_translation
                            where tid=(select compressid from tbl_expand where fullid=:id) and culture=:tgtcul");
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int32, id));
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("srccul", DbType.String, CulCol.Src.Eff.Name));
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtcul", DbType.String, CulCol.Tgt.Eff.Name));
                    string _valtgt = (string) _cmd.ExecuteScalar();

                    // Setting compressid to the text's own id makes it its own original. From here
                    // on, queries on the old group no longer include it.
                    _cmd =
                        m_dbfactory.CreateCommand(_trans,
                                                  "update tbl_expand set compressid=:id, changedate=:changedate, changeusr=:changeusr where fullid=:id");
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int32, id));
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String, m_temaster.Username));
                    _cmd.ExecuteNonQuery();

                    Dictionary<string, int> _cultures = new Dictionary<string, int>();
                    int n = 0;
                    // Keys are the culture names used after the '|' in the schema's culture column
                    // names.
                    foreach (var _ce in CulCol.getAllCuls())
                        _cultures.Add(_ce.Eff.Name, n++);

                    StringBuilder _sb = new StringBuilder();
                    List<string> _selcols = new List<string>();

                    DataTable _dtTransCols = GetTranslationColumns();
                    foreach (DataRow _colrow in _dtTransCols.Rows)
                    {
                        string _columname = _colrow["columnname"].ToString();
                        if (_colrow["sourcetable"].Equals("tbl_translation_header"))
                        {
                            _selcols.Add(string.Format("th.{0} as \"{0}\"", _columname));
                        }
                        else if (_colrow["sourcetable"].Equals("tbl_translation"))
                        {
                            string[] _parts = _columname.Split(new char[] {'|'});
                            _selcols.Add(string.Format("t{0}.{1} as \"{2}\"", _cultures[_parts[1]], _parts[0],
                                                       _columname));
                        }
                    }

                    _sb.Append(string.Format("select {0},tex.fullid,tex.compressid,tex.isambiguous from tbl_expand tex\n",
                                             string.Join(",", _selcols.ToArray())));
                    _sb.Append("left join tbl_translation_header th on th.id=tex.fullid\n");
                    foreach (var _ce in _cultures)
                        _sb.Append(string.Format("left join tbl_translation t{0} on t{0}.tid=tex.fullid and t{0}.culture='{1}'\n", _ce.Value, _ce.Key));
                    _sb.Append("where fullid=:id");

                    // A detached row from the cache schema. If the reader returns no row, it keeps
                    // the column defaults.
                    DataRow _row = m_tblCache.NewRow();
                    _cmd = m_dbfactory.CreateCommand(_trans, _sb.ToString());
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int32, id));
                    using (DbDataReader _dr = _cmd.ExecuteReader())
                    {
                        if (_dr.Read())
                        {
                            foreach (DataColumn column in m_tblCache.Columns)
                            {
                                string _columname = column.ColumnName;
                                if (_columname == "RowChanged_Internal" ||
                                    _columname == "RowNew_Internal" ||
                                    _columname == "compressid" ||
                                    _columname == "compressed")
                                    continue;
                                _row[_columname] = _dr[_columname];
                            }
                        }
                    }

                    var ctype =  TEContentType.ParseContentType(_row["contenttype"]);
                    var _valsrcdb = (string) _row[CulCol.Src.GetEffColName()];
                    string _valassume = StringOps.transitiveTranslation(_valsrcdb, _valsrc, _valtgt, ctype);

                    int k = -1;
                    for (int i = 0; i < m_tblCache.Rows.Count; i++)
                    {
                        DataRow row = m_tblCache.Rows[i];

                        // Finds the group's original in the cache by comparing its id with the old
                        // group id.
                        if (row["id"].Equals(_compressid))
                        {
                            // compressed drops by one for each detached text and is set to 1 for a
                            // text alone, so it behaves as the group size. For example, 3 means
                            // the original plus two members.
                            int compressstate = (int) row["compressed"];
                            var ctype2 = TEContentType.ParseContentType(row["contenttype"]);
                            var ansubst = false;
                            // With a size of 2 or less, at most the original remains after this
                            // removal, so the group cannot be ambiguous.
                            if (compressstate > 2)
                            {
                                var tcomp = new NumericSplitter(StringOps.SubstituteXMLText((string) row[CulCol.Src.GetEffColName()], true, true, ctype2));
                                var substlist = new List<SubstitutionEntry>();
                                _cmd =
                                    m_dbfactory.CreateCommand(_trans,
                                                              "select txt from tbl_expand left join tbl_translation on tid=fullid where compressid=:compressid and culture=:cul and fullid<>compressid");
                                _cmd.Parameters.Add(m_dbfactory.CreateParameter("compressid", DbType.Int32, _compressid));
                                _cmd.Parameters.Add(m_dbfactory.CreateParameter("cul", DbType.String, CulCol.Src.Eff.Name));
                                using (DbDataReader _r = _cmd.ExecuteReader())
                                {
                                    while (_r.Read())
                                    {
                                        var other = new NumericSplitter(StringOps.SubstituteXMLText((string) _r["txt"], true, true, ctype2));
                                        // The check stops at the first member whose numeric
                                        // substitution conflicts with the original's.
                                        if (StringOps.HasAmbiguousSubstitution(tcomp, other, ref substlist))
                                        {
                                            ansubst = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // tbl_expand is cleared only when no conflict was found. Otherwise the
                            // stored flags are left as they are, while the cache row below becomes
                            // true.
                            if (!ansubst)
                            {
                                _cmd = m_dbfactory.CreateCommand(_trans,
                                                                  "update tbl_expand set isambiguous=false where compressid=:id");
                                _cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int32, _compressid));
                                _cmd.ExecuteNonQuery();
                            }

                            m_tblCache.Rows[i]["isambiguous"] = ansubst;

                            m_tblCache.Rows[i]["compressed"] = compressstate - 1;
                            // The new row goes directly below the original. k stays -1 if the
                            // original is not in the cache.
                            k = i + 1;
                            break;
                        }
                    }

                    _trans.Commit();
                    // The new row is inserted only after commit, at position k.
                    m_tblCache.Rows.InsertAt(_row, k);
                    // Set after insertion: the detached text forms a group of one and cannot be
                    // ambiguous.
                    _row["compressed"] = 1;
                    _row["isambiguous"] = false;
                    ChangedFromCurrentRevision = true;

                    return _row;
                }
                catch (Exception ex)
                {
                    _trans.Rollback();
                    throw new DataSourceException(
                        "Error during creation of internal database cache table.", ex);
                }
            }
        }

        /// <summary>
        /// Dissolves the whole group that contains id. Every member except the original is loaded
        /// into a new cache row. Then every tbl_expand row of the group, the original included, is
        /// pointed at itself and marked not ambiguous. After commit, the original's cache row is
        /// set to a group of one, the members are inserted below it, and the new rows are returned.
        /// </summary>
        public override List<DataRow> UncompressItems(int id)
        {
            using (DbConnection _conn = m_dbfactory.OpenConnection(false))
            {
                List<DataRow> _rows = new List<DataRow>();
                DbTransaction _trans = _conn.BeginTransaction();
                try
                {
                    DbCommand _cmd =
                        m_dbfactory.CreateCommand(_trans,
                                                  string.Format("select compressid from tbl_expand where fullid={0}", id));
                    // Convert.ToInt32 turns a NULL scalar into 0, so an id with no tbl_expand row
                    // yields group 0.
                    int _compressid = Convert.ToInt32(_cmd.ExecuteScalar());

                    Dictionary<string, int> _cultures = new Dictionary<string, int>();
                    int n = 0;
                    foreach (var _ce in CulCol.getAllCuls())
                        _cultures.Add(_ce.EffName, n++);

                    StringBuilder _sb = new StringBuilder();
                    List<string> _selcols = new List<string>();

                    DataTable _dtTransCols = GetTranslationColumns();
                    foreach (DataRow _row in _dtTransCols.Rows)
                    {
                        string _columname = _row["columnname"].ToString();
                        if (_row["sourcetable"].Equals("tbl_translation_header"))
                        {
                            _selcols.Add(string.Format("th.{0} as \"{0}\"", _columname));
                        }
                        else if (_row["sourcetable"].Equals("tbl_translation"))
                        {
                            string[] _parts = _columname.Split(new char[] {'|'});
                            _selcols.Add(string.Format("t{0}.{1} as \"{2}\"", _cultures[_parts[1]], _parts[0],
                                                       _columname));
                        }
                    }

                    _sb.Append(string.Format("select {0},tex.fullid,tex.compressid,tex.isambiguous from tbl_expand tex\n",
                                             string.Join(",", _selcols.ToArray())));
                    _sb.Append("left join tbl_translation_header th on th.id=tex.fullid\n");
                    foreach (var _ce in _cultures)
                        _sb.Append(string.Format("left join tbl_translation t{0} on t{0}.tid=tex.fullid and t{0}.culture='{1}'\n", _ce.Value, _ce.Key));
                    _sb.Append("where compressid=:compressid");

                    _cmd = m_dbfactory.CreateCommand(_trans, _sb.ToString());
                    _cmd.Parameters.Add(m_dbfactory.CreateParameter("compressid", DbType.Int32, _compressid));

                    using (DbDataReader _dr = _cmd.ExecuteReader())
                    {
                        while (_dr.Read())
                        {
                            // The original is skipped because it is already in the cache.
                            if (!_dr["fullid"].Equals(_dr["compressid"]))
                            {
                                DataRow _row = m_tblCache.NewRow();
                                foreach (DataColumn column in m_tblCache.Columns)
                                {
                                    string _columname = column.ColumnName;
                                    if (_columname == "RowChanged_Internal" ||
                                        _columname == "RowNew_Internal" ||
                                        _columname == "compressid" ||
                                        _columname == "compressed")
                                        continue;
                                    _row[_columname] = _dr[_columname];
                                }
                                _row["compressed"] = 1;
                                _row["isambiguous"] = false;
                                _rows.Add(_row);
                            }
                        }
                    }

                    // One update resets every member, the original included, so each becomes its
                    // own group.
                    _cmd =
                        m_dbfactory.CreateCommand(_trans,
                                                  string.Format("update tbl_expand set compressid=fullid, isambiguous=false where compressid = {0}",
                                                                _compressid));
                    _cmd.ExecuteNonQuery();

                    // The cache is changed only after the commit succeeds.
                    _trans.Commit();

                    int k = -1;
                    for (int i = 0; i < m_tblCache.Rows.Count; i++)
                    {
                        if (m_tblCache.Rows[i]["id"].Equals(_compressid))
                        {
                            m_tblCache.Rows[i]["compressed"] = 1;
                            m_tblCache.Rows[i]["isambiguous"] = false;
                            k = i + 1;
                            break;
                        }
                    }

                    foreach (DataRow row in _rows)
                        m_tblCache.Rows.InsertAt(row, k);

                    ChangedFromCurrentRevision = true;

                    return _rows;
                }
                catch (Exception ex)
                {
                    _trans.Rollback();
                    // Logged here as well as wrapped, after the transaction is rolled back.
                    ErrorManager.Write("Error UncompressItems()", ex);
                    throw new DataSourceException(
                        "Error during creation of internal database cache table.", ex);
                }
            }
        }

    }
}
