/*
 * Data access for the master database of a PostgreSQL server. A caller constructs one instance
 * with server credentials, and the constructor also brings an unversioned master database up to
 * version 1. The query methods each open their own connection through the stored
 * TelviniaDbFactory, run parameterised SQL and map rows into User, Role, Project, Task, Database,
 * template and language objects. Most multi-step writes run in one DbTransaction and report
 * failure as false or null, while most single-statement methods let exceptions propagate. Rights
 * are nullable booleans: role defaults are overridden by project or task rows, filled from base
 * roles and then combined across a user's roles; the class also creates, copies and renames server
 * databases and manages PostgreSQL login roles.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;
using Telvinia.DbFactory;
using Telvinia.Globalization;

namespace TEMaster
{
    // *****************************************************************************
    // disables warning for language element does not conform to the CLS in .net
    // because we've never met this annoying warning
#pragma warning disable 3001
    public class TEMasterDB
    {
        // *****************************************************************************
        // members
        // *****************************************************************************

        private string m_currentusername;            // stores the current username
        /// <summary>
        /// Kept in plain text because CreateDatabase needs it to build a factory for the new
        /// database and ChangePassword rebuilds the master factory from it; ChangePassword replaces
        /// it when the current login changes its own password.
        /// </summary>
        private string m_currentpasswordplain;       // stores the current password in plain text
        /// <summary>
        /// Built in the constructor and replaced by ChangePassword for the current login, so every
        /// method fetches connections through this field at call time instead of keeping an older
        /// factory.
        /// </summary>
        private TelviniaDbFactory m_dbfactory;            // factory for connections to the master db
        /// <summary>
        /// Assigned only at the very end of the constructor; CreateDatabase, GetDatabases,
        /// CreateDatabase(string, int, string) and ChangePassword read it afterwards, so the
        /// version upgrade in the constructor must not depend on it.
        /// </summary>
        private string m_server;                     // host address of the database server
        private int m_port;                          // port of the database server
        /// <summary>
        /// Written only by UpdateUser, CreateUser and DeleteUser when they catch an exception, and
        /// never cleared, so after a later success it may still describe an earlier failure.
        /// </summary>
        private Exception m_lasterror = null;        // stores the last exception, which maxy occur internal

        /// <summary>
        /// Database name the factory was built with; ChangePassword needs it to rebuild the factory
        /// for the same database with the new password.
        /// </summary>
        private string m_masterdb;                   // current master db name (master or master_testing)

        // *****************************************************************************
        // properties
        // *****************************************************************************

        public Exception LastError
        {
            // Holds the exception last caught by UpdateUser, CreateUser or DeleteUser; every other
            // method leaves it unchanged, and a duplicate name in CreateUser does not set it.
            get { return m_lasterror; }
        }

        public string Server
        {
            get { return m_server; }
        }

        public int Port
        {
            get { return m_port; }
        }

        public string ServerPort
        {
            get
            {
                // Example: server db1 and port 5432 give the text db1:5432.
                return String.Format("{0}:{1}", m_server, m_port);
            }
        }

        public string Username
        {
            // Login name of this connection; every insert and update here writes it into the
            // createuser and changeuser stamps.
            get { return m_currentusername; }
        }

        public string PasswordPlain
        {
            // Password of the current login as last set through the constructor or ChangePassword.
            get { return m_currentpasswordplain; }
        }


        // *****************************************************************************
        // revisions
        // *****************************************************************************

        private const int LATEST_DB_VERSION = 1;


        // *****************************************************************************
        // constructors
        // *****************************************************************************
        private TEMasterDB()
        {

        }

        // *****************************************************************************
        // methods
        // *****************************************************************************

        private void Log(string message)
        {
        }


        /// <summary>
        /// Builds the factory first because the version check needs a connection; the version read
        /// and the upgrade each open their own connection, and server and port are stored only
        /// after both have run.
        /// </summary>
        public TEMasterDB(string server, int port, string masterdb, string username, string password)
        {
            m_currentusername = username;
            m_currentpasswordplain = password;
            m_masterdb = masterdb;
            m_dbfactory = TelviniaDbFactory.GetTelviniaDbFactory(server, port, masterdb, username, password);

            // determine the version of the master db
            int version;
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                try
                {
                    // tbl_meta holds key/value text rows; the schema version is the metavalue of
                    // the row whose key is version.
                    DbCommand cmd = m_dbfactory.CreateCommand(conn,
                        "select metavalue from tbl_meta where metakey='version'");
                    // A missing version row makes ExecuteScalar return null, which Convert.ToInt32
                    // turns into 0, the same value a failed read produces.
                    version = Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch (Exception)
                {
                    // Any exception here, not only a missing tbl_meta, is read as an unversioned
                    // database and leads to the upgrade step below.
                    version = 0;
                }
            }

            // Only versions below 1 are handled; a database at version 1 or above is used as it
            // is.
            if (version < 1)
            {
                // here maybe something must be updated from version 0 to version 1
                switch (version)
                {
                    case 0:
                        // Creates tbl_meta and records version 1, so the next construction against
                        // the same database reads 1 and skips this step.
                        UpdateMasterDBToVersion1();
                        break;
                    case 1:
                        break;
                    default:
                        break;
                }
            }
            m_server = server;
            m_port = port;

        }

        // update from db version 0 to db version 1
        private void UpdateMasterDBToVersion1()
        {
            // Runs the two statements on one plain connection, one after the other; the table must
            // exist before the version row can be inserted.
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // create metatable
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "create table tbl_meta(id serial not null primary key, metakey text not null, metavalue text not null);");
                cmd.ExecuteNonQuery();
                // insert latest db version
                cmd = m_dbfactory.CreateCommand(conn,
                    "insert into tbl_meta(metakey, metavalue) values (:metakey, :metavalue)");
                // The version is stored as the text 1 in a text column and read back through
                // Convert.ToInt32 in the constructor.
                cmd.Parameters.Add(m_dbfactory.CreateParameter("metakey", DbType.String, "version"));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("metavalue", DbType.String, "1"));
                cmd.ExecuteNonQuery();
            }
        }


        // quotes characters which would end a quoted sql identifier
        private static string EscapeIdentifier(string name)
        {
            // Null passes through unchanged. Example: my"db becomes my""db, which keeps the name
            // inside the double-quoted identifier the callers build around it.
            if (name == null)
                return name;
            return name.Replace("\"", "\"\"");
        }

        // quotes characters which would end a sql string literal
        private static string EscapeLiteral(string value)
        {
            // Null passes through unchanged. Example: it's becomes it''s, so the value cannot
            // close the single-quoted password literal built by CreatePostgresRole and
            // ChangePassword.
            if (value == null)
                return value;
            return value.Replace("'", "''");
        }

        // allows only column lists with an optional sort direction
        private static bool IsValidSortExpression(string sortExpression)
        {
            // Accepts only letters, digits, underscore, dot, comma and whitespace, so t2.taskstep
            // desc, t1.startdate passes while text with a quote, semicolon or parenthesis fails.
            // The pattern needs at least one character, so an empty string is rejected too, and
            // null is rejected before the match; callers then fall back to their default order.
            return sortExpression != null && Regex.IsMatch(sortExpression, "^[A-Za-z0-9_.,\\s]+$");
        }


        /// <summary>
        /// Looks the name up in pg_database exactly as given, with no type prefix added. Any
        /// exception, including a failed connection, is reported as false, so false can also mean
        /// the server was unreachable.
        /// </summary>
        public bool DatabaseExists(string dbname)
        {
            try
            {
                using (DbConnection conn = m_dbfactory.OpenConnection())
                {
                    DbCommand cmd = m_dbfactory.CreateCommand(conn,
                        "select count(datname) from pg_database where datname=:datname");
                    // The name is passed as a parameter, so it needs no escaping here.
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("datname", DbType.String, dbname));
                    if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                        return false;
                    else
                        return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Prefixes the name for the type: books checks for trans_books here, and the two helpers
        /// below check term_books and tm_books.
        /// </summary>
        public bool TranslationDatabaseExists(string dbname)
        {
            return DatabaseExists("trans_" + dbname);
        }

        public bool TerminologyExists(string dbname)
        {
            return DatabaseExists("term_" + dbname);
        }

        public bool TranslationMemoryExists(string dbname)
        {
            return DatabaseExists("tm_" + dbname);
        }


        /// <summary>
        /// Builds the server database name from a type prefix and the given name: Translation with
        /// books creates trans_books, Terminology term_books, TranslationMemory tm_books. Any other
        /// type, such as All, uses the name without prefix.
        /// </summary>
        public void CreateDatabase(string dbname, TelviniaDBType type, bool removeplpgsql)
        {
            string prefix;
            switch (type)
            {
                case TelviniaDBType.Translation:
                    prefix = "trans_";
                    break;
                case TelviniaDBType.Terminology:
                    prefix = "term_";
                    break;
                case TelviniaDBType.TranslationMemory:
                    prefix = "tm_";
                    break;
                default:
                    prefix = "";
                    break;
            }

            // PostgreSQL does not allow CREATE DATABASE inside a transaction block, so it runs as
            // a single statement on a plain connection to the master database.
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                try
                {
                    // UNICODE is PostgreSQL's alias for UTF8; the full prefixed name is escaped
                    // and double-quoted, so case and special characters are kept.
                    DbCommand cmd = m_dbfactory.CreateCommand(conn,
                        String.Format("CREATE DATABASE \"{0}\" ENCODING = 'UNICODE'", EscapeIdentifier(prefix + dbname)));

                    cmd.ExecuteNonQuery();
                }
                catch (DbException ex)
                {
                    // Only DbException is wrapped; a failure in OpenConnection happens before the
                    // try and propagates unchanged.
                    throw new Exception("Could not create database", ex);
                }
            }

            // Dropping the plpgsql language has to happen inside the new database itself, so a
            // second factory is built from the stored server, port and current credentials;
            // CASCADE also removes objects that depend on the language.
            if (removeplpgsql)
            {
                // Uses the same prefixed name that was just created, e.g. trans_books.
                TelviniaDbFactory l_dbfactory = TelviniaDbFactory.GetTelviniaDbFactory(Server, Port, prefix + dbname, m_currentusername, m_currentpasswordplain);
                using (DbConnection conn = l_dbfactory.OpenConnection())
                {
                    DbCommand cmd = m_dbfactory.CreateCommand(conn,
                        String.Format("drop language if exists plpgsql CASCADE;"));
                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Uses CREATE DATABASE with TEMPLATE, so the target becomes a full copy of the source.
        /// PostgreSQL refuses this while other sessions are connected to the source. Both names are
        /// used as given, without adding a type prefix.
        /// </summary>
        public void CopyDatabase(string sourcedb, string targetdb)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    String.Format("create database \"{0}\" template \"{1}\";", EscapeIdentifier(targetdb), EscapeIdentifier(sourcedb)));

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Nothing is dropped: the database is renamed with a del_ prefix, e.g. trans_books becomes
        /// del_trans_books, which takes it out of the typed listings of GetDatabaseList and out of
        /// GetDatabases. Returns false on any database error, such as an existing target name or
        /// sessions still connected to the database.
        /// </summary>
        public bool DeleteDatabase(string dbname)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                try
                {
                    // Both names are escaped separately before quoting.
                    string dbname_new = "del_" + dbname;
                    DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    String.Format("ALTER DATABASE \"{0}\" RENAME TO \"{1}\"", EscapeIdentifier(dbname), EscapeIdentifier(dbname_new)));
                    cmd.ExecuteNonQuery();
                }
                catch (DbException)
                {
                    return false;
                }
                return true;
            }
        }


        /// <summary>
        /// Reads every database name on the server and skips postgres, template0 and template1. For
        /// a typed request it keeps only names with that type's prefix and strips it. Example:
        /// trans_books_V2 is returned as books_V2 for Translation and as trans_books_V2 for All.
        /// The list is sorted with the default string comparer, and the elapsed time goes to the
        /// console.
        /// </summary>
        public string[] GetDatabaseList(TelviniaDBType type)
        {
            System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();

            List<string> ret = new List<string>();
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                try
                {
                    DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select datname from pg_database");

                    using (DbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string dbname = dr.GetString(0);
                            // The three system databases are skipped in every mode.
                            if (dbname != "postgres" && dbname != "template0" && dbname != "template1")
                            {
                                // For All the full name is kept, so databases of every type, and
                                // renamed del_ databases, all appear.
                                if (type == TelviniaDBType.All)
                                {
                                    ret.Add(dbname);
                                }
                                if (type == TelviniaDBType.Translation)
                                {
                                    // Example: for Translation, trans_books gives books while
                                    // term_books is skipped.
                                    if (dbname.StartsWith("trans_"))
                                        ret.Add(dbname.Remove(0, "trans_".Length));
                                }
                                else if (type == TelviniaDBType.Terminology)
                                {
                                    if (dbname.StartsWith("term_"))
                                        ret.Add(dbname.Remove(0, "term_".Length));
                                }
                                else if (type == TelviniaDBType.TranslationMemory)
                                {
                                    if (dbname.StartsWith("tm_"))
                                        ret.Add(dbname.Remove(0, "tm_".Length));
                                }
                            }
                        }
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // Only InvalidOperationException is wrapped; other exceptions from the reader
                    // propagate as they are.
                    throw new Exception("Database information could not be retrieved", ex);
                }
                ret.Sort();

                stopwatch.Stop();
                // Timing output goes to the console only and does not affect the result.
                Console.WriteLine("GetDatabaseList: {0}ms", stopwatch.ElapsedMilliseconds);
                return ret.ToArray();
            }
        }


        /// <summary>
        /// Joins every user with their own role, the row named by userroleid, so the rights come
        /// from that role's default_ columns without project or task overrides. Rights stored as
        /// NULL stay null. Users come in id order.
        /// </summary>
        public List<User> GetUsers()
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<User> users = new List<User>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_users t1 left join tbl_roles t2 on t1.userroleid=t2.id order by t1.id;");
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // userroleid is cast directly to Guid, so a user row with a NULL
                        // userroleid throws here; CreateUser always writes one.
                        User u = new User((Guid)dr["id"], dr["username"].ToString(), dr["fullname"].ToString(), (Guid)dr["userroleid"]);
                        u.AdditionalInfo = dr["additionalinfo"].ToString();
                        // ConvertToBoolean maps a NULL right to null, which later means not set
                        // rather than denied.
                        u.IsAdmin = ConvertToBoolean(dr["isadmin"]);
                        u.CanSeeProjects = ConvertToBoolean(dr["canseeprojects"]);
                        u.CanCreateProjects = ConvertToBoolean(dr["cancreateprojects"]);
                        u.CanAdminRoles = ConvertToBoolean(dr["canadminroles"]);
                        u.CanAdminUsers = ConvertToBoolean(dr["canadminusers"]);
                        u.CanSeeOtherTasks = ConvertToBoolean(dr["canseeothertasks"]);
                        u.CanCreateTasks = ConvertToBoolean(dr["default_cancreatetasks"]);
                        u.CanAssignTasks = ConvertToBoolean(dr["default_canassigntasks"]);
                        u.CanSeeProject = ConvertToBoolean(dr["default_canseeproject"]);
                        u.CanEditProject = ConvertToBoolean(dr["default_caneditproject"]);
                        u.TransR = ConvertToBoolean(dr["default_translation_r"]);
                        u.TransW = ConvertToBoolean(dr["default_translation_w"]);
                        u.TermR = ConvertToBoolean(dr["default_term_r"]);
                        u.TermW = ConvertToBoolean(dr["default_term_w"]);
                        u.TmR = ConvertToBoolean(dr["default_tm_r"]);
                        u.TmW = ConvertToBoolean(dr["default_tm_w"]);
                        u.StateR = ConvertToBoolean(dr["default_state_r"]);
                        u.StateW = ConvertToBoolean(dr["default_state_w"]);
                        u.CreateUser = dr["createuser"].ToString();
                        // The stamp columns must be filled: Convert.ToDateTime of a DBNull value
                        // throws.
                        u.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        u.ChangeUser = dr["changeuser"].ToString();
                        u.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        users.Add(u);
                    }
                }
                return users;
            }
        }


        /// <summary>
        /// Same query as GetUsers, returned as an untyped DataTable with every column of both
        /// joined tables, for binding to grids.
        /// </summary>
        public DataTable GetUsersAsDataTable()
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DataTable users = new DataTable();
                DbDataAdapter da = m_dbfactory.CreateDataAdapter(conn, "select * from tbl_users t1 left join tbl_roles t2 on t1.userroleid=t2.id order by t1.id;");
                // The connection is already open, so Fill leaves it open and the using block
                // closes it.
                da.Fill(users);
                return users;
            }
        }


        /// <summary>
        /// Keeps the users who hold the exact source/target pair through their own role, through
        /// any assigned shared role, or through the base-role chain of such a role. Every lookup
        /// opens its own connection, so each user costs several queries. A user with no matching
        /// pair is left out, unlike GetRoles(Guid, Guid), which also keeps roles with no pairs at
        /// all.
        /// </summary>
        public List<User> GetUsers(Guid sourcelanguageid, Guid targetlanguageid)
        {
            // Starts from the full user list, so the filter applies to every user in the master
            // database.
            List<User> ret = GetUsers();
            List<User> retfiltered = new List<User>();
            foreach (User u in ret)
            {
                // now lets check this user languages
                // first from the user, second from the user's roles and eventual the user's base role
                // start with some user's eventual self allocated languages
                List<LanguagePair> languagepairs = GetUserLanguages(u.Id);
                // Checked first, so a user matching through their own role needs no role lookups.
                if (ContainsLanguage(languagepairs, sourcelanguageid, targetlanguageid))
                {
                    retfiltered.Add(u);
                    continue;
                }

                // then get languages of the roles of this user
                List<Role> roles = GetRolesForUser(u.Id);
                // Stops at the first assigned role whose chain matches, so a user is added at most
                // once.
                foreach (Role r in roles)
                {
                    List<LanguagePair> rolelanguages = GetRoleLanguages(r.Id);
                    // and the languages of all base roles of this user (hierachical)
                    // we add only eventual languages of this role if there were TEnter
                    // otherwise this role is no TEnter role, for example a TL role
                    foreach (Role br in GetBaseRoles(r.Id))
                    {
                        // Base-role pairs are appended to the role's own list, so the pair may sit
                        // anywhere in the chain.
                        rolelanguages.AddRange(GetRoleLanguages(br.Id));
                    }

                    // Now we check if this user has the language of the task
                    if (ContainsLanguage(rolelanguages, sourcelanguageid, targetlanguageid))
                    {
                        retfiltered.Add(u);
                        break;
                    }
                }
            }
            return retfiltered;
        }


        /// <summary>
        /// Language pairs are stored per role: the user's pairs are the rows in tbl_rolelanguages
        /// of the user's own role, found through tbl_users.userroleid. The source and target ids
        /// are taken from the joined tbl_languages rows.
        /// </summary>
        public List<LanguagePair> GetUserLanguages(Guid userid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<LanguagePair> languages = new List<LanguagePair>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select t1.*, src.id as srclangid, tgt.id as tgtlangid from tbl_rolelanguages t1 inner join tbl_users t2 on t2.userroleid=t1.roleid " +
                    "left join tbl_languages src on t1.sourcelanguageid=src.id left join tbl_languages tgt on t1.targetlanguageid=tgt.id where t2.id=:userid");
                // Passed as a parameter, so the id needs no quoting.
                cmd.Parameters.Add(m_dbfactory.CreateParameter("userid", DbType.Guid, userid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // The pair id is the tbl_rolelanguages row id, which UpdateUserLanguages
                        // and DeleteLanguagePair use to address the row.
                        LanguagePair lang = new LanguagePair((Guid)dr["id"], (Guid)dr["srclangid"], (Guid)dr["tgtlangid"]);
                        lang.CreateUser = dr["createuser"].ToString();
                        lang.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        lang.ChangeUser = dr["changeuser"].ToString();
                        lang.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        languages.Add(lang);
                    }
                }
                return languages;
            }
        }


        /// <summary>
        /// Stores the pair under the user's own role, so it appears in GetUserLanguages and in the
        /// language checks of that role. GetUser returns null for an unknown id and the result is
        /// used without a check, so userid must exist.
        /// </summary>
        public void AddUserLanguage(Guid userid, Guid srclangid, Guid tgtlangid)
        {
            User u = GetUser(userid);

            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "insert into tbl_rolelanguages(roleid, sourcelanguageid, targetlanguageid, createuser, createdate, changeuser, changedate) values(:roleid, :srcid, :tgtid, :createuser, :createdate, :changeuser, :changedate);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, u.UserRoleId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("srcid", DbType.Guid, srclangid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtid", DbType.Guid, tgtlangid));
                // Create and change stamps both record the current login and the local time at the
                // moment of the insert.
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Same insert as AddUserLanguage, with the role given directly; duplicates are not
        /// checked, so adding the same pair twice stores two rows.
        /// </summary>
        public void AddRoleLanguage(Guid roleid, Guid srclangid, Guid tgtlangid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "insert into tbl_rolelanguages(roleid, sourcelanguageid, targetlanguageid, createuser, createdate, changeuser, changedate) values(:roleid, :srcid, :tgtid, :createuser, :createdate, :changeuser, :changedate);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, roleid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("srcid", DbType.Guid, srclangid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtid", DbType.Guid, tgtlangid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Deletes one pair row by its own id, whether it belongs to a user's own role or to a
        /// shared role.
        /// </summary>
        public void DeleteLanguagePair(Guid langid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "delete from tbl_rolelanguages where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, langid));
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Synchronises the pairs of the user's own role with the given list in one transaction:
        /// pairs with an id are updated, pairs with an empty id are inserted, and stored pairs
        /// whose id is not in the list are deleted. Example: stored {A, B} and list {A changed, new
        /// pair} update A, insert the new pair and delete B. Returns false after a rollback on any
        /// error.
        /// </summary>
        public bool UpdateUserLanguages(List<LanguagePair> languages, Guid userid)
        {
            // The user and the old set are read before the transaction opens, each on its own
            // connection.
            User u = GetUser(userid);
            // first load old set of language pairs
            List<LanguagePair> oldlanguages = GetUserLanguages(userid);

            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // Every command below is bound to this transaction through CreateCommand(action,
                // ...), so all changes commit or roll back together.
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    foreach (LanguagePair l in languages)
                    {
                        // An empty id marks a pair that is not stored yet.
                        if (l.Id != Guid.Empty)
                        {
                            // Uses PostgreSQL's multi-column form SET (a, b) = (x, y), like the
                            // other updates in this class.
                            DbCommand cmd = m_dbfactory.CreateCommand(action,
                            "update tbl_rolelanguages set (sourcelanguageid, targetlanguageid, changeuser, changedate) =(:srclangid, :tgtlangid, :changeuser, :changedate) where id=:id;");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("srclangid", DbType.Guid, l.SourceLanguageId));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtlangid", DbType.Guid, l.TargetLanguageId));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, l.Id));
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            DbCommand cmd = m_dbfactory.CreateCommand(action,
                                "insert into tbl_rolelanguages(roleid, sourcelanguageid, targetlanguageid, createuser, createdate, changeuser, changedate) values(:roleid, :srcid, :tgtid, :createuser, :createdate, :changeuser, :changedate);");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, u.UserRoleId));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("srcid", DbType.Guid, l.SourceLanguageId));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtid", DbType.Guid, l.TargetLanguageId));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // look if some lang pairs has been deleted
                    foreach (LanguagePair ol in oldlanguages)
                    {
                        // New pairs carry an empty id in the list and their ids are not in the old
                        // set, so they never count as matches for an old pair.
                        bool lfound = false;
                        foreach (LanguagePair l in languages)
                        {
                            if (l.Id == ol.Id)
                            {
                                lfound = true;
                                break;
                            }
                        }
                        if (!lfound)
                        {
                            // delete language pair from rolelanguages
                            DbCommand cmd = m_dbfactory.CreateCommand(action,
                                "delete from tbl_rolelanguages where id=:id;");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, ol.Id));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Commit happens only after all updates, inserts and deletes succeeded.
                    action.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("UpdateUserLanguages() Exception:" + ex.ToString());
                    return false;
                }
            }
        }


        public Role GetRole(Guid roleid)
        {
            // An empty project and task id normally match no override row, so this gives the
            // role's default rights.
            return GetRole(roleid, Guid.Empty, Guid.Empty);
        }

        /// <summary>
        /// Left-joins the role with its tbl_projectroles row for the given project, its
        /// tbl_taskroles row for the given task, and its base role for the name. For each project-
        /// or task-level right a non-NULL override wins, otherwise the role's default_ column is
        /// used. Returns null when no role has the id.
        /// </summary>
        public Role GetRole(Guid roleid, Guid projectid, Guid taskid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                Role r = null;
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select t1.*,tbl_projectroles.*,tbl_taskroles.*,t2.rolename as baserolename from tbl_roles t1 left join tbl_projectroles on tbl_projectroles.projectid=:projectid and tbl_projectroles.roleid=t1.id " +
                    "left join tbl_taskroles on tbl_taskroles.taskid=:taskid and tbl_taskroles.roleid=t1.id left join tbl_roles t2 on t1.baseroleid=t2.id where t1.id=:id;");
                // The three ids are separate parameters; an empty project or task id simply finds
                // no override row.
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, roleid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, projectid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, taskid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // Per-user roles are stored as $ followed by the user name; the $ is
                        // removed so callers see the plain name, e.g. $translator1 becomes
                        // translator1.
                        string rolename = dr["rolename"].ToString();
                        // remove heading '$'
                        if (rolename.StartsWith("$"))
                            rolename = rolename.Remove(0, 1);
                        r = new Role((Guid)dr["id"], rolename, dr["description"].ToString());
                        r.IsAdmin = ConvertToBoolean(dr["isadmin"]);
                        r.CanSeeProjects = ConvertToBoolean(dr["canseeprojects"]);
                        r.CanCreateProjects = ConvertToBoolean(dr["cancreateprojects"]);
                        r.CanAdminRoles = ConvertToBoolean(dr["canadminroles"]);
                        r.CanAdminUsers = ConvertToBoolean(dr["canadminusers"]);
                        // Global rights such as IsAdmin have no project or task override and come
                        // from the role alone.
                        r.CanSeeOtherTasks = ConvertToBoolean(dr["canseeothertasks"]);
                        // if rights are not granted on base level we check for project or task special rights
                        r.CanCreateTasks = CombineInheritRights(ConvertToBoolean(dr["cancreatetasks"]), ConvertToBoolean(dr["default_cancreatetasks"]));
                        r.CanAssignTasks = CombineInheritRights(ConvertToBoolean(dr["canassigntasks"]), ConvertToBoolean(dr["default_canassigntasks"]));
                        r.CanSeeProject = CombineInheritRights(ConvertToBoolean(dr["canseeproject"]), ConvertToBoolean(dr["default_canseeproject"]));
                        r.CanEditProject = CombineInheritRights(ConvertToBoolean(dr["caneditproject"]), ConvertToBoolean(dr["default_caneditproject"]));
                        r.TransR = CombineInheritRights(ConvertToBoolean(dr["translation_r"]), ConvertToBoolean(dr["default_translation_r"]));
                        r.TransW = CombineInheritRights(ConvertToBoolean(dr["translation_w"]), ConvertToBoolean(dr["default_translation_w"]));
                        r.TermR = CombineInheritRights(ConvertToBoolean(dr["term_r"]), ConvertToBoolean(dr["default_term_r"]));
                        r.TermW = CombineInheritRights(ConvertToBoolean(dr["term_w"]), ConvertToBoolean(dr["default_term_w"]));
                        r.TmR = CombineInheritRights(ConvertToBoolean(dr["tm_r"]), ConvertToBoolean(dr["default_tm_r"]));
                        r.TmW = CombineInheritRights(ConvertToBoolean(dr["tm_w"]), ConvertToBoolean(dr["default_tm_w"]));
                        r.StateR = CombineInheritRights(ConvertToBoolean(dr["state_r"]), ConvertToBoolean(dr["default_state_r"]));
                        r.StateW = CombineInheritRights(ConvertToBoolean(dr["state_w"]), ConvertToBoolean(dr["default_state_w"]));
                        r.CreateUser = dr["createuser"].ToString();
                        r.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        r.ChangeUser = dr["changeuser"].ToString();
                        r.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        // A NULL baseroleid becomes an empty id, which ends the base-role walks in
                        // GetBaseRoles and GetRoleWithInheritedRights.
                        r.BaseRoleId = ToGuid(dr["baseroleid"]);
                        if (r.BaseRoleId == Guid.Empty)
                            r.BaseRoleName = "keine";
                        else
                            r.BaseRoleName = dr["baserolename"].ToString();
                    }
                }
                return r;
            }
        }


        /// <summary>
        /// Lists shared roles only: names starting with $ are per-user roles and are excluded.
        /// Rights are the role defaults, without project or task overrides and without base-role
        /// filling.
        /// </summary>
        public List<Role> GetRoles()
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Role> roles = new List<Role>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select t1.*, t2.rolename as baserolename from tbl_roles t1 left join tbl_roles t2 on t1.baseroleid=t2.id where not t1.rolename like '$%' order by t1.id;");
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // No $ stripping is needed, since per-user roles are filtered out by the
                        // query.
                        Role r = new Role((Guid)dr["id"], dr["rolename"].ToString(), dr["description"].ToString());
                        r.IsAdmin = ConvertToBoolean(dr["isadmin"]);
                        r.CanSeeProjects = ConvertToBoolean(dr["canseeprojects"]);
                        r.CanCreateProjects = ConvertToBoolean(dr["cancreateprojects"]);
                        r.CanAdminRoles = ConvertToBoolean(dr["canadminroles"]);
                        r.CanAdminUsers = ConvertToBoolean(dr["canadminusers"]);
                        r.CanSeeOtherTasks = ConvertToBoolean(dr["canseeothertasks"]);
                        r.CanCreateTasks = ConvertToBoolean(dr["default_cancreatetasks"]);
                        r.CanAssignTasks = ConvertToBoolean(dr["default_canassigntasks"]);
                        r.CanSeeProject = ConvertToBoolean(dr["default_canseeproject"]);
                        r.CanEditProject = ConvertToBoolean(dr["default_caneditproject"]);
                        r.TransR = ConvertToBoolean(dr["default_translation_r"]);
                        r.TransW = ConvertToBoolean(dr["default_translation_w"]);
                        r.TermR = ConvertToBoolean(dr["default_term_r"]);
                        r.TermW = ConvertToBoolean(dr["default_term_w"]);
                        r.TmR = ConvertToBoolean(dr["default_tm_r"]);
                        r.TmW = ConvertToBoolean(dr["default_tm_w"]);
                        r.StateR = ConvertToBoolean(dr["default_state_r"]);
                        r.StateW = ConvertToBoolean(dr["default_state_w"]);
                        // Read before the name, because the base name is only looked at when a
                        // base role exists.
                        r.BaseRoleId = ToGuid(dr["baseroleid"]);
                        if (r.BaseRoleId == Guid.Empty)
                            r.BaseRoleName = "keine";
                        else
                            r.BaseRoleName = dr["baserolename"].ToString();
                        r.CreateUser = dr["createuser"].ToString();
                        r.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        r.ChangeUser = dr["changeuser"].ToString();
                        r.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        roles.Add(r);
                    }
                }
                return roles;
            }
        }


        /// <summary>
        /// Reads the same shared roles as GetRoles, then keeps those whose own or inherited
        /// language pairs contain the exact source/target pair, and also those with no pairs at
        /// all. Each role costs further queries for its own languages and for every base role.
        /// </summary>
        public List<Role> GetRoles(Guid sourcelanguageid, Guid targetlanguageid)
        {
            List<Role> roles = new List<Role>();

            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    @"select t1.*, t2.rolename as baserolename from tbl_roles t1 left join tbl_roles t2 on t1.baseroleid=t2.id where not t1.rolename like '$%' order by t1.id;");
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Role r = new Role((Guid)dr["id"], dr["rolename"].ToString(), dr["description"].ToString());
                        r.IsAdmin = ConvertToBoolean(dr["isadmin"]);
                        r.CanSeeProjects = ConvertToBoolean(dr["canseeprojects"]);
                        r.CanCreateProjects = ConvertToBoolean(dr["cancreateprojects"]);
                        r.CanAdminRoles = ConvertToBoolean(dr["canadminroles"]);
                        r.CanAdminUsers = ConvertToBoolean(dr["canadminusers"]);
                        r.CanSeeOtherTasks = ConvertToBoolean(dr["canseeothertasks"]);
                        r.CanCreateTasks = ConvertToBoolean(dr["default_cancreatetasks"]);
                        r.CanAssignTasks = ConvertToBoolean(dr["default_canassigntasks"]);
                        r.CanSeeProject = ConvertToBoolean(dr["default_canseeproject"]);
                        r.CanEditProject = ConvertToBoolean(dr["default_caneditproject"]);
                        r.TransR = ConvertToBoolean(dr["default_translation_r"]);
                        r.TransW = ConvertToBoolean(dr["default_translation_w"]);
                        r.TermR = ConvertToBoolean(dr["default_term_r"]);
                        r.TermW = ConvertToBoolean(dr["default_term_w"]);
                        r.TmR = ConvertToBoolean(dr["default_tm_r"]);
                        r.TmW = ConvertToBoolean(dr["default_tm_w"]);
                        r.StateR = ConvertToBoolean(dr["default_state_r"]);
                        r.StateW = ConvertToBoolean(dr["default_state_w"]);
                        r.BaseRoleId = ToGuid(dr["baseroleid"]);
                        if (r.BaseRoleId == Guid.Empty)
                            r.BaseRoleName = "keine";
                        else
                            r.BaseRoleName = dr["baserolename"].ToString();
                        r.CreateUser = dr["createuser"].ToString();
                        r.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        r.ChangeUser = dr["changeuser"].ToString();
                        r.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        roles.Add(r);
                    }
                }
            }

            
            // The filter runs after the reader is closed, since it opens further connections per
            // role.
            List<Role> rolesfiltered = new List<Role>();
            foreach (Role r in roles)
            {
                // lets check this roles languages
                // first this role, second for base roles
                List<LanguagePair> rolelanguages = GetRoleLanguages(r.Id);
                // we add only eventual languages of this role if there were TEnter
                // otherwise this role is no TEnter role, for example a TL role
                foreach (Role br in GetBaseRoles(r.Id))
                {
                    // Base-role pairs are appended, so a pair defined only on a base role also
                    // qualifies the derived role.
                    rolelanguages.AddRange(GetRoleLanguages(br.Id));
                }

                // Now we check if this role has the language of the task
                if (rolelanguages.Count == 0 || ContainsLanguage(rolelanguages, sourcelanguageid, targetlanguageid))
                {
                    rolesfiltered.Add(r);
                }
            }
            return rolesfiltered;
        }


        /// <summary>
        /// Follows BaseRoleId upwards and returns the ancestors nearest first, without the role
        /// itself. Example: C based on B based on A gives [B, A]. The role and every base id must
        /// name existing roles, since GetRole's result is used without a null check, and the chain
        /// must end in a role without a base.
        /// </summary>
        private List<Role> GetBaseRoles(Guid roleid)
        {
            List<Role> baseroles = new List<Role>();
            // Loaded without project or task, since only the base id is needed.
            Role role = GetRole(roleid, Guid.Empty, Guid.Empty);
            Guid baseroleid = role.BaseRoleId;
            // The walk ends at the first role whose base id is empty.
            while (baseroleid != Guid.Empty)
            {
                Role br = GetRole(baseroleid, Guid.Empty, Guid.Empty);
                baseroles.Add(br);
                baseroleid = br.BaseRoleId;
            }
            return baseroles;
        }


        /// <summary>
        /// Both ids must match on the same pair; the reversed pair does not count. An empty list
        /// gives false.
        /// </summary>
        private bool ContainsLanguage(List<LanguagePair> list, Guid sourcelanguageid, Guid targetlanguageid)
        {
            foreach (LanguagePair l in list)
            {
                if (l.SourceLanguageId == sourcelanguageid && l.TargetLanguageId == targetlanguageid)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Same mapping as GetUserLanguages, selected by role id instead of by user; a role without
        /// pairs gives an empty list.
        /// </summary>
        public List<LanguagePair> GetRoleLanguages(Guid roleid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<LanguagePair> languages = new List<LanguagePair>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select tbl_rolelanguages.*, src.id as srclangid, tgt.id as tgtlangid from tbl_rolelanguages inner join tbl_roles on tbl_roles.id=tbl_rolelanguages.roleid " +
                    "left join tbl_languages src on tbl_rolelanguages.sourcelanguageid=src.id left join tbl_languages tgt on tbl_rolelanguages.targetlanguageid=tgt.id where tbl_roles.id=:roleid");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, roleid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        LanguagePair lang = new LanguagePair((Guid)dr["id"], (Guid)dr["srclangid"], (Guid)dr["tgtlangid"]);
                        lang.CreateUser = dr["createuser"].ToString();
                        lang.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        lang.ChangeUser = dr["changeuser"].ToString();
                        lang.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        languages.Add(lang);
                    }
                }
                return languages;
            }
        }


        /// <summary>
        /// Returns one per-user role for every user, built from the user's own role row: the id is
        /// userroleid and the name drops its first character, the leading $. Rights come from the
        /// default_ columns, in user id order.
        /// </summary>
        public List<Role> GetUserRoles()
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Role> roles = new List<Role>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_users t1 left join tbl_roles t2 on t1.userroleid=t2.id order by t1.id;");
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Remove(0, 1) relies on every per-user role name starting with $, as
                        // CreateUser and UpdateUser write it.
                        Role r = new Role((Guid)dr["userroleid"], dr["rolename"].ToString().Remove(0, 1), dr["description"].ToString());
                        r.IsAdmin = ConvertToBoolean(dr["isadmin"]);
                        r.CanSeeProjects = ConvertToBoolean(dr["canseeprojects"]);
                        r.CanCreateProjects = ConvertToBoolean(dr["cancreateprojects"]);
                        r.CanAdminRoles = ConvertToBoolean(dr["canadminroles"]);
                        r.CanAdminUsers = ConvertToBoolean(dr["canadminusers"]);
                        r.CanSeeOtherTasks = ConvertToBoolean(dr["canseeothertasks"]);
                        r.CanCreateTasks = ConvertToBoolean(dr["default_cancreatetasks"]);
                        r.CanAssignTasks = ConvertToBoolean(dr["default_canassigntasks"]);
                        r.CanSeeProject = ConvertToBoolean(dr["default_canseeproject"]);
                        r.CanEditProject = ConvertToBoolean(dr["default_caneditproject"]);
                        r.TransR = ConvertToBoolean(dr["default_translation_r"]);
                        r.TransW = ConvertToBoolean(dr["default_translation_w"]);
                        r.TermR = ConvertToBoolean(dr["default_term_r"]);
                        r.TermW = ConvertToBoolean(dr["default_term_w"]);
                        r.TmR = ConvertToBoolean(dr["default_tm_r"]);
                        r.TmW = ConvertToBoolean(dr["default_tm_w"]);
                        r.StateR = ConvertToBoolean(dr["default_state_r"]);
                        r.StateW = ConvertToBoolean(dr["default_state_w"]);
                        r.CreateUser = dr["createuser"].ToString();
                        r.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        r.ChangeUser = dr["changeuser"].ToString();
                        r.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        roles.Add(r);
                    }
                }
                return roles;
            }
        }


        /// <summary>
        /// Saves a user in one transaction: the tbl_users row, the user's own role renamed to $
        /// plus the user name and carrying all rights of the User object, and the PostgreSQL
        /// SUPERUSER flag matching IsAdmin. On success the object's change stamps are updated; on
        /// failure everything is rolled back, LastError is set and false is returned.
        /// </summary>
        public bool UpdateUser(User user)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    // The user row keeps its role link; only name, full name, info and stamps
                    // change.
                    DbCommand cmd = m_dbfactory.CreateCommand(action,
                        "update tbl_users set (username, fullname, additionalinfo, changeuser, changedate) = (:username, :fullname, :info, :changeuser, :changedate) where id=:id;");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("username", DbType.String, user.UserName));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("fullname", DbType.String, user.FullName));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("info", DbType.String, user.AdditionalInfo));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, user.Id));
                    cmd.ExecuteNonQuery();

                    // The per-user role is found through the user's userroleid inside the
                    // statement, so the caller does not need the role id; baseroleid is not in the
                    // column list and stays as stored.
                    cmd = m_dbfactory.CreateCommand(action,
                        "update tbl_roles set(rolename, description, isadmin, canseeprojects, cancreateprojects, canadminroles, canadminusers, canseeothertasks, default_canseeproject, default_cancreatetasks, default_canassigntasks, " +
                        "default_caneditproject,default_translation_r, default_translation_w, default_term_r, default_term_w, default_tm_r, default_tm_w, default_state_r, default_state_w, changeuser, changedate) =" +
                        "(:rolename, :desc, :isadmin, :csps, :ccp, :car, :cau, :csot, :csp, :cct, :cat, :cep, :tr, :tw, :ter, :tew, :tmr, :tmw, :sr, :sw, :changeuser, :changedate) " +
                        "where id=(select userroleid from tbl_users where id=:userid);");
                    // Keeps the per-user role name in step with the user name, e.g. user
                    // translator1 stores $translator1, so GetRoles and the other shared-role
                    // queries keep excluding it.
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("rolename", DbType.String, "$" + user.UserName));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("desc", DbType.String, user.FullName));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("isadmin", DbType.Boolean, user.IsAdmin));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("csps", DbType.Boolean, user.CanSeeProjects));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("ccp", DbType.Boolean, user.CanCreateProjects));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("car", DbType.Boolean, user.CanAdminRoles));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cau", DbType.Boolean, user.CanAdminUsers));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("csot", DbType.Boolean, user.CanSeeOtherTasks));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("csp", DbType.Boolean, user.CanSeeProject));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cct", DbType.Boolean, user.CanCreateTasks));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cat", DbType.Boolean, user.CanAssignTasks));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cep", DbType.Boolean, user.CanEditProject));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tr", DbType.Boolean, user.TransR));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tw", DbType.Boolean, user.TransW));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("ter", DbType.Boolean, user.TermR));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tew", DbType.Boolean, user.TermW));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tmr", DbType.Boolean, user.TmR));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tmw", DbType.Boolean, user.TmW));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("sr", DbType.Boolean, user.StateR));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("sw", DbType.Boolean, user.StateW));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("userid", DbType.Guid, user.Id));
                    cmd.ExecuteNonQuery();

                    // IsAdmin is nullable and .Value throws when it is null, which lands in the
                    // catch and rolls back the whole save.
                    UpdatePostgresMasterAccess(action, user.UserName, user.IsAdmin.Value);

                    action.Commit();
                    // The object's stamps are set only after the commit, so a failed save leaves
                    // the object as the caller passed it.
                    user.ChangeUser = m_currentusername;
                    user.ChangeDate = DateTime.Now;
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("UpdateUser() Exception:" + ex.ToString());
                    m_lasterror = ex;
                    return false;
                }
            }
        }


        /// <summary>
        /// Updates a role row in place, including its base role, as one statement without a
        /// transaction. Errors propagate as exceptions; otherwise the method always returns true.
        /// </summary>
        public bool UpdateRole(Role role)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "update tbl_roles set(rolename, description, baseroleid, isadmin, canseeprojects, cancreateprojects, canadminroles, canadminusers, canseeothertasks, default_canseeproject, default_cancreatetasks, default_canassigntasks, " +
                    "default_caneditproject,default_translation_r, default_translation_w, default_term_r, default_term_w, default_tm_r, default_tm_w, default_state_r, default_state_w, changeuser, changedate) =" +
                    "(:rolename, :desc, :baseroleid, :isadmin, :csps, :ccp, :car, :cau, :csot, :csp, :cct, :cat, :cep, :tr, :tw, :ter, :tew, :tmr, :tmw, :sr, :sw, :changeuser, :changedate) " +
                    "where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("rolename", DbType.String, role.RoleName));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("desc", DbType.String, role.Description));
                // Setting a base role here changes what GetRoleWithInheritedRights and the
                // language filters pick up for this role.
                cmd.Parameters.Add(m_dbfactory.CreateParameter("baseroleid", DbType.Guid, role.BaseRoleId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("isadmin", DbType.Boolean, role.IsAdmin));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("csps", DbType.Boolean, role.CanSeeProjects));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("ccp", DbType.Boolean, role.CanCreateProjects));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("car", DbType.Boolean, role.CanAdminRoles));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("cau", DbType.Boolean, role.CanAdminUsers));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("csot", DbType.Boolean, role.CanSeeOtherTasks));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("csp", DbType.Boolean, role.CanSeeProject));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("cct", DbType.Boolean, role.CanCreateTasks));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("cat", DbType.Boolean, role.CanAssignTasks));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("cep", DbType.Boolean, role.CanEditProject));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tr", DbType.Boolean, role.TransR));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tw", DbType.Boolean, role.TransW));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("ter", DbType.Boolean, role.TermR));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tew", DbType.Boolean, role.TermW));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tmr", DbType.Boolean, role.TmR));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tmw", DbType.Boolean, role.TmW));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("sr", DbType.Boolean, role.StateR));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("sw", DbType.Boolean, role.StateW));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, role.Id));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.ExecuteNonQuery();

                // The object's stamps are set with a fresh DateTime.Now, which can differ slightly
                // from the stored value.
                role.ChangeUser = m_currentusername;
                role.ChangeDate = DateTime.Now;
                return true;
            }
        }


        public List<Role> GetProjectRoles(Guid projectid)
        {
            // Shared roles only; per-user $ roles are left out.
            return GetProjectRoles(projectid, false);
        }


        /// <summary>
        /// Lists the roles attached to the project through tbl_projectroles. The four project
        /// rights come from the project row, the global rights from the role, and the eight content
        /// rights are not read and stay unset. With includeuserroles the per-user $ roles are
        /// included and keep their $ prefix.
        /// </summary>
        public List<Role> GetProjectRoles(Guid projectid, bool includeuserroles)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Role> roles = new List<Role>();
                DbCommand cmd;
                if (includeuserroles)
                    cmd = m_dbfactory.CreateCommand(conn,
                    "select t2.*, cancreatetasks, canassigntasks, canseeproject, caneditproject from tbl_projectroles t1 inner join tbl_roles t2 on t2.id=t1.roleid and t1.projectid=:projectid order by t2.id;");
                else
                    cmd = m_dbfactory.CreateCommand(conn,
                    "select t2.*, cancreatetasks, canassigntasks, canseeproject, caneditproject from tbl_projectroles t1 inner join tbl_roles t2 on t2.id=t1.roleid and t1.projectid=:projectid where not t2.rolename like '$%' order by t2.id;");
                // The project filter sits in the inner join's ON clause, which for an inner join
                // works the same as a WHERE condition.
                cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, projectid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Role r = new Role((Guid)dr["id"], dr["rolename"].ToString(), dr["description"].ToString());
                        r.IsAdmin = ConvertToBoolean(dr["isadmin"]);
                        r.CanSeeProjects = ConvertToBoolean(dr["canseeprojects"]);
                        r.CanCreateProjects = ConvertToBoolean(dr["cancreateprojects"]);
                        r.CanAdminRoles = ConvertToBoolean(dr["canadminroles"]);
                        r.CanAdminUsers = ConvertToBoolean(dr["canadminusers"]);
                        r.CanSeeOtherTasks = ConvertToBoolean(dr["canseeothertasks"]);
                        // Marks the role as read in the context of this project.
                        r.ProjectId = projectid;
                        r.CanCreateTasks = ConvertToBoolean(dr["cancreatetasks"]);
                        r.CanAssignTasks = ConvertToBoolean(dr["canassigntasks"]);
                        r.CanSeeProject = ConvertToBoolean(dr["canseeproject"]);
                        r.CanEditProject = ConvertToBoolean(dr["caneditproject"]);
                        r.CreateUser = dr["createuser"].ToString();
                        r.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        r.ChangeUser = dr["changeuser"].ToString();
                        r.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        roles.Add(r);
                    }
                }
                return roles;
            }
        }


        /// <summary>
        /// Per-user roles attached to the project, with the $ removed from the name. The project
        /// filter is in the left join's ON clause: rows of other projects get NULL role columns and
        /// are then dropped by the rolename LIKE test, so only this project's rows remain.
        /// </summary>
        public List<Role> GetProjectUsers(Guid projectid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Role> roles = new List<Role>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select t2.*, cancreatetasks, canassigntasks, canseeproject, caneditproject from tbl_projectroles t1 left join tbl_roles t2 on t2.id=t1.roleid and t1.projectid=:projectid where t2.rolename like '$%' order by t2.id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, projectid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Remove(0, 1) removes the leading $, which the LIKE '$%' filter
                        // guarantees.
                        Role r = new Role((Guid)dr["id"], dr["rolename"].ToString().Remove(0, 1), dr["description"].ToString());
                        r.IsAdmin = ConvertToBoolean(dr["isadmin"]);
                        r.CanSeeProjects = ConvertToBoolean(dr["canseeprojects"]);
                        r.CanCreateProjects = ConvertToBoolean(dr["cancreateprojects"]);
                        r.CanAdminRoles = ConvertToBoolean(dr["canadminroles"]);
                        r.CanAdminUsers = ConvertToBoolean(dr["canadminusers"]);
                        r.CanSeeOtherTasks = ConvertToBoolean(dr["canseeothertasks"]);
                        r.ProjectId = projectid;
                        r.CanCreateTasks = ConvertToBoolean(dr["cancreatetasks"]);
                        r.CanAssignTasks = ConvertToBoolean(dr["canassigntasks"]);
                        r.CanSeeProject = ConvertToBoolean(dr["canseeproject"]);
                        r.CanEditProject = ConvertToBoolean(dr["caneditproject"]);
                        r.CreateUser = dr["createuser"].ToString();
                        r.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        r.ChangeUser = dr["changeuser"].ToString();
                        r.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        roles.Add(r);
                    }
                }
                return roles;
            }
        }


        /// <summary>
        /// Shared roles assigned to the user through tbl_userroles, with default rights and
        /// base-role id and name; the user's own $ role is filtered out. Used by the language
        /// filter in GetUsers(Guid, Guid) and by GetUserWithEffectiveRights.
        /// </summary>
        public List<Role> GetRolesForUser(Guid userid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Role> roles = new List<Role>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    @"select t1.*,t3.rolename as baserolename from tbl_roles t1 join tbl_userroles t2 on t2.roleid=t1.id and t2.userid=:userid " +
                    "left join tbl_roles t3 on t3.id=t1.baseroleid where not t1.rolename like '$%' order by t1.id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("userid", DbType.Guid, userid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Role r = new Role((Guid)dr["id"], dr["rolename"].ToString(), dr["description"].ToString());
                        r.IsAdmin = ConvertToBoolean(dr["isadmin"]);
                        r.CanSeeProjects = ConvertToBoolean(dr["canseeprojects"]);
                        r.CanCreateProjects = ConvertToBoolean(dr["cancreateprojects"]);
                        r.CanAdminRoles = ConvertToBoolean(dr["canadminroles"]);
                        r.CanAdminUsers = ConvertToBoolean(dr["canadminusers"]);
                        r.CanSeeOtherTasks = ConvertToBoolean(dr["canseeothertasks"]);
                        r.CanCreateTasks = ConvertToBoolean(dr["default_cancreatetasks"]);
                        r.CanAssignTasks = ConvertToBoolean(dr["default_canassigntasks"]);
                        r.CanSeeProject = ConvertToBoolean(dr["default_canseeproject"]);
                        r.CanEditProject = ConvertToBoolean(dr["default_caneditproject"]);
                        r.TransR = ConvertToBoolean(dr["default_translation_r"]);
                        r.TransW = ConvertToBoolean(dr["default_translation_w"]);
                        r.TermR = ConvertToBoolean(dr["default_term_r"]);
                        r.TermW = ConvertToBoolean(dr["default_term_w"]);
                        r.TmR = ConvertToBoolean(dr["default_tm_r"]);
                        r.TmW = ConvertToBoolean(dr["default_tm_w"]);
                        r.StateR = ConvertToBoolean(dr["default_state_r"]);
                        r.StateW = ConvertToBoolean(dr["default_state_w"]);
                        // An empty base id stands for no base role and is what the base-role walks
                        // test for.
                        r.BaseRoleId = ToGuid(dr["baseroleid"]);
                        if (r.BaseRoleId == Guid.Empty)
                            r.BaseRoleName = "keine";
                        else
                            r.BaseRoleName = dr["baserolename"].ToString();
                        r.CreateUser = dr["createuser"].ToString();
                        r.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        r.ChangeUser = dr["changeuser"].ToString();
                        r.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        roles.Add(r);
                    }
                }
                return roles;
            }
        }


        /// <summary>
        /// Returns both the user's own role, found through tbl_users.userroleid, and every role
        /// assigned through tbl_userroles. Names are left as stored, including the $ of the own
        /// role, and the base-role name is not read. IsUserAssignedToTask uses this list as the
        /// starting points of its base-role walks.
        /// </summary>
        public List<Role> GetRolesForUserAll(Guid userid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Role> roles = new List<Role>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select tbl_roles.* from tbl_roles left join tbl_users on tbl_users.userroleid=tbl_roles.id left join tbl_userroles on tbl_userroles.roleid=tbl_roles.id " +
                    "where tbl_userroles.userid=:userid or tbl_users.id=:userid;");
                // The same parameter serves both sides of the OR condition.
                cmd.Parameters.Add(m_dbfactory.CreateParameter("userid", DbType.Guid, userid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Role r = new Role((Guid)dr["id"], dr["rolename"].ToString(), dr["description"].ToString());
                        r.IsAdmin = ConvertToBoolean(dr["isadmin"]);
                        r.CanSeeProjects = ConvertToBoolean(dr["canseeprojects"]);
                        r.CanCreateProjects = ConvertToBoolean(dr["cancreateprojects"]);
                        r.CanAdminRoles = ConvertToBoolean(dr["canadminroles"]);
                        r.CanAdminUsers = ConvertToBoolean(dr["canadminusers"]);
                        r.CanSeeOtherTasks = ConvertToBoolean(dr["canseeothertasks"]);
                        r.CanCreateTasks = ConvertToBoolean(dr["default_cancreatetasks"]);
                        r.CanAssignTasks = ConvertToBoolean(dr["default_canassigntasks"]);
                        r.CanSeeProject = ConvertToBoolean(dr["default_canseeproject"]);
                        r.CanEditProject = ConvertToBoolean(dr["default_caneditproject"]);
                        r.TransR = ConvertToBoolean(dr["default_translation_r"]);
                        r.TransW = ConvertToBoolean(dr["default_translation_w"]);
                        r.TermR = ConvertToBoolean(dr["default_term_r"]);
                        r.TermW = ConvertToBoolean(dr["default_term_w"]);
                        r.TmR = ConvertToBoolean(dr["default_tm_r"]);
                        r.TmW = ConvertToBoolean(dr["default_tm_w"]);
                        r.StateR = ConvertToBoolean(dr["default_state_r"]);
                        r.StateW = ConvertToBoolean(dr["default_state_w"]);
                        // Only the base id is read, which is enough for the walk in
                        // IsUserAssignedToTask.
                        r.BaseRoleId = ToGuid(dr["baseroleid"]);
                        r.CreateUser = dr["createuser"].ToString();
                        r.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        r.ChangeUser = dr["changeuser"].ToString();
                        r.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        roles.Add(r);
                    }
                }
                return roles;
            }
        }


        /// <summary>
        /// Returns null when no project has the id.
        /// </summary>
        public Project GetProject(Guid projectid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_projects where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, projectid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        DateTime? fdate = null;
                        // finishdate may be NULL and is mapped to a null DateTime?, meaning the
                        // project is not finished.
                        if (!(dr["finishdate"] is DBNull))
                            fdate = Convert.ToDateTime(dr["finishdate"]);

                        // duration is cast directly to double, so the reader must return that
                        // column as a System.Double.
                        Project prj = new Project((Guid)dr["id"], dr["projectname"].ToString(), (Guid)dr["sourcelanguageid"], Convert.ToDateTime(dr["startdate"]), (double)dr["duration"], fdate);
                        prj.CreateUser = dr["createuser"].ToString();
                        prj.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        prj.ChangeUser = dr["changeuser"].ToString();
                        prj.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        return prj;
                    }
                }
                return null;
            }
        }


        /// <summary>
        /// Creates a login in three layers: a per-user role named $ plus the user name that carries
        /// all rights, the tbl_users row pointing at that role, and a PostgreSQL login role with
        /// the password. Returns null if the name already exists or if any step fails; in the
        /// second case everything is rolled back and LastError holds the exception.
        /// </summary>
        public User CreateUser(string username, string password, string fullname, string info, bool isadmin, bool canseeprojects,
            bool cancreateprojects, bool canadminroles, bool canadminusers, bool canseeothertasks, bool canseeproject,
            bool cancreatetasks, bool canassigntasks, bool caneditprojects, bool transr, bool transw, bool termr,
            bool termw, bool tmr, bool tmw, bool stater, bool statew)
        {
            // The existence check and the transaction share this one connection.
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // Check if user with the providede name exists already
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select exists(select id from tbl_users where username=:username);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("username", DbType.String, username));
                // A duplicate name returns null before any change and without setting LastError.
                if (Convert.ToBoolean(cmd.ExecuteScalar()))
                    return null;

                // Create a transaction
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    // One timestamp is shared by the create and change stamps of both rows.
                    DateTime createdate = DateTime.Now;

                    // create a role for the user
                    Role rl = new Role();
                    User u = new User();
                    // Both ids are generated here rather than by the database, because the user
                    // row must point at the role's id.
                    rl.Id = Guid.NewGuid();
                    u.Id = Guid.NewGuid();
                    // The $ prefix marks the role as per-user, which keeps it out of the
                    // shared-role lists.
                    rl.RoleName = "$" + username;
                    rl.Description = username;
                    rl.IsAdmin = isadmin;
                    u.IsAdmin = isadmin;
                    rl.CanSeeProjects = canseeprojects;
                    u.CanSeeProjects = canseeprojects;
                    rl.CanCreateProjects = cancreateprojects;
                    u.CanCreateProjects = cancreateprojects;
                    rl.CanAdminRoles = canadminroles;
                    u.CanAdminRoles = canadminroles;
                    rl.CanAdminUsers = canadminusers;
                    u.CanAdminUsers = canadminusers;
                    rl.CanSeeOtherTasks = canseeothertasks;
                    u.CanSeeOtherTasks = canseeothertasks;
                    rl.CanSeeProject = canseeproject;
                    u.CanSeeProject = canseeproject;
                    rl.CanCreateTasks = cancreatetasks;
                    u.CanCreateTasks = cancreatetasks;
                    rl.CanAssignTasks = canassigntasks;
                    u.CanAssignTasks = canassigntasks;
                    rl.CanEditProject = caneditprojects;
                    u.CanEditProject = caneditprojects;
                    rl.TransR = transr;
                    rl.TransW = transw;
                    u.TransR = transr;
                    u.TransW = transw;
                    rl.TermR = termr;
                    rl.TermW = termw;
                    u.TermR = termr;
                    u.TermW = termw;
                    rl.TmR = tmr;
                    rl.TmW = tmw;
                    u.TmR = tmr;
                    u.TmW = tmw;
                    rl.StateR = stater;
                    rl.StateW = statew;
                    u.StateR = stater;
                    u.StateW = statew;
                    rl.CreateUser = m_currentusername;
                    rl.CreateDate = createdate;
                    u.CreateUser = m_currentusername;
                    u.CreateDate = createdate;
                    rl.ChangeUser = m_currentusername;
                    rl.ChangeDate = createdate;
                    u.ChangeUser = m_currentusername;
                    u.ChangeDate = createdate;
                    // Positional insert without a column list: the values must follow the column
                    // order of tbl_roles, with NULL in the fourth place for baseroleid, so a
                    // per-user role never gets a base role.
                    cmd = m_dbfactory.CreateCommand(action,
                        "insert into tbl_roles values (:id, :rolename, :desc, null, :isadmin, :csps, :ccp, :car, :cau, :csot, :csp, :cct, " +
                        ":cat, :cep,:tr, :tw, :ter, :tew, :tmr, :tmw, :sr, :sw, :createuser, :changeuser, :createdate, :changedate);");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, rl.Id));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("rolename", DbType.String, rl.RoleName));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("desc", DbType.String, rl.Description));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("isadmin", DbType.Boolean, rl.IsAdmin));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("csps", DbType.Boolean, rl.CanSeeProjects));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("ccp", DbType.Boolean, rl.CanCreateProjects));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("car", DbType.Boolean, rl.CanAdminRoles));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cau", DbType.Boolean, rl.CanAdminUsers));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("csot", DbType.Boolean, rl.CanSeeOtherTasks));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("csp", DbType.Boolean, rl.CanSeeProject));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cct", DbType.Boolean, rl.CanCreateTasks));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cat", DbType.Boolean, rl.CanAssignTasks));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cep", DbType.Boolean, rl.CanEditProject));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tr", DbType.Boolean, rl.TransR));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tw", DbType.Boolean, rl.TransW));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("ter", DbType.Boolean, rl.TermR));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tew", DbType.Boolean, rl.TermW));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tmr", DbType.Boolean, rl.TmR));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tmw", DbType.Boolean, rl.TmW));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("sr", DbType.Boolean, rl.StateR));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("sw", DbType.Boolean, rl.StateW));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, rl.CreateUser));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, rl.ChangeUser));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, rl.CreateDate));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, rl.ChangeDate));
                    // The role row is inserted before the user row, which refers to it through
                    // userroleid.
                    cmd.ExecuteNonQuery();

                    // create user
                    u.UserName = username;
                    u.FullName = fullname;
                    u.AdditionalInfo = info;
                    u.UserRoleId = rl.Id;
                    // Also positional: id, username, fullname, additionalinfo, userroleid and then
                    // the four stamps in table order.
                    cmd = m_dbfactory.CreateCommand(action,
                        "insert into tbl_users values(:id, :username, :fullname, :info, :roleid, :createuser, :changeuser, :createdate, :changedate);");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, u.Id));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("username", DbType.String, u.UserName));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("fullname", DbType.String, u.FullName));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("info", DbType.String, u.AdditionalInfo));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, rl.Id));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, u.CreateUser));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, u.ChangeUser));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, u.CreateDate));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, u.ChangeDate));
                    cmd.ExecuteNonQuery();

                    // CREATE ROLE runs in the same transaction, so a rollback also removes the
                    // login; PostgreSQL accepts role commands inside a transaction block.
                    CreatePostgresRole(action, u.UserName, password);
                    // IsAdmin was set from the isadmin parameter above, so .Value cannot fail
                    // here; a true value makes the login a superuser.
                    UpdatePostgresMasterAccess(action, u.UserName, u.IsAdmin.Value);

                    // commit transaction
                    action.Commit();
                    // The returned User already carries ids, rights and stamps, so the caller
                    // needs no reload.
                    return u;
                }
                catch (Exception ex)
                {
                    // Rolls back the role row, user row and login role together.
                    action.Rollback();
                    m_lasterror = ex;
                    Log("CreateUser() Exception:" + ex.ToString());
                    return null;
                }
            }
        }


        /// <summary>
        /// Drops the PostgreSQL login role on the caller's transaction; the name is escaped and
        /// double-quoted.
        /// </summary>
        private void DeletePostgresRole(DbTransaction action, string username)
        {
            // remove role from postgres
            DbCommand cmd = m_dbfactory.CreateCommand(action,
                String.Format("drop role \"{0}\";", EscapeIdentifier(username)));
            cmd.ExecuteNonQuery();
        }


        /// <summary>
        /// The login gets LOGIN and CREATEDB but not SUPERUSER. The stored password is the given
        /// one with a fixed suffix appended and quote-escaped; ChangePassword appends the same
        /// suffix, so both must stay in step.
        /// </summary>
        private void CreatePostgresRole(DbTransaction action, string username, string password)
        {
            // add new role to postgres
            DbCommand cmd = m_dbfactory.CreateCommand(action,
                String.Format("CREATE ROLE \"{0}\" PASSWORD '{1}' LOGIN NOSUPERUSER CREATEDB", EscapeIdentifier(username), EscapeLiteral(password + "<password-salt>")));
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Sets or clears SUPERUSER on the login role so that master-database admins are also
        /// server superusers; each branch runs a statement, so the flag always matches isadmin
        /// afterwards.
        /// </summary>
        private void UpdatePostgresMasterAccess(DbTransaction action, string username, bool isadmin)
        {
            // make user admin in postgres
            if (isadmin)
            {
                DbCommand cmd = m_dbfactory.CreateCommand(action,
                    String.Format("ALTER ROLE \"{0}\" WITH SUPERUSER;", EscapeIdentifier(username)));
                cmd.ExecuteNonQuery();
            }
            else
            {
                DbCommand cmd = m_dbfactory.CreateCommand(action,
                    String.Format("ALTER ROLE \"{0}\" WITH NOSUPERUSER;", EscapeIdentifier(username)));
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Inserts a shared role with the given rights and base role. No id column is listed, so
        /// the id is left to the database and is not written back to the object; callers reload the
        /// roles to learn it. Always returns true; errors propagate.
        /// </summary>
        public bool AddRole(Role role)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "insert into tbl_roles(rolename, description, baseroleid, isadmin, canseeprojects, cancreateprojects, canadminroles, " +
                    "canadminusers, canseeothertasks, default_canseeproject, default_cancreatetasks, default_canassigntasks, default_caneditproject,"+
                    "default_translation_r, default_translation_w, default_term_r, default_term_w, default_tm_r, default_tm_w,"+
                    "default_state_r, default_state_w, createuser, createdate, changeuser, changedate) values "+
                    "(:rolename, :desc, :baseroleid, :isadmin, :csps, :ccp, :car, :cau, :csot, :csp, :cct, :cat, :cep,:tr, :tw, :ter, :tew, :tmr, :tmw, :sr, :sw, :createuser, :createdate, :changeuser, :changedate);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("rolename", DbType.String, role.RoleName));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("desc", DbType.String, role.Description));
                // The base role set here is what GetRoleWithInheritedRights later walks.
                cmd.Parameters.Add(m_dbfactory.CreateParameter("baseroleid", DbType.Guid, role.BaseRoleId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("isadmin", DbType.Boolean, role.IsAdmin));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("csps", DbType.Boolean, role.CanSeeProjects));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("ccp", DbType.Boolean, role.CanCreateProjects));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("car", DbType.Boolean, role.CanAdminRoles));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("cau", DbType.Boolean, role.CanAdminUsers));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("csot", DbType.Boolean, role.CanSeeOtherTasks));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("csp", DbType.Boolean, role.CanSeeProject));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("cct", DbType.Boolean, role.CanCreateTasks));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("cat", DbType.Boolean, role.CanAssignTasks));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("cep", DbType.Boolean, role.CanEditProject));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tr", DbType.Boolean, role.TransR));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tw", DbType.Boolean, role.TransW));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("ter", DbType.Boolean, role.TermR));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tew", DbType.Boolean, role.TermW));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tmr", DbType.Boolean, role.TmR));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tmw", DbType.Boolean, role.TmW));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("sr", DbType.Boolean, role.StateR));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("sw", DbType.Boolean, role.StateW));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.ExecuteNonQuery();

                // The object's stamps are set with a fresh DateTime.Now, which can differ slightly
                // from the stored values.
                role.CreateUser = m_currentusername;
                role.CreateDate = DateTime.Now;
                role.ChangeUser = m_currentusername;
                role.ChangeDate = DateTime.Now;
                return true;
            }
        }


        public User GetUser(string username)
        {
            // An unknown name gives an empty id and therefore null.
            Guid userid = GetUserId(username);
            if (userid == Guid.Empty)
                return null;
            else
                return GetUser(userid);
        }


        /// <summary>
        /// Joins the user with their own role and reads the rights from its default_ columns;
        /// returns null when no user has the id.
        /// </summary>
        public User GetUser(Guid userid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_users left join tbl_roles on tbl_roles.id=tbl_users.userroleid where tbl_users.id=:id");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, userid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // username is cast to string, while the other text columns go through
                        // ToString.
                        User u = new User((Guid)dr["id"], (string)dr["username"], dr["fullname"].ToString(), (Guid)dr["userroleid"]);
                        u.AdditionalInfo = dr["additionalinfo"].ToString();
                        u.IsAdmin = ConvertToBoolean(dr["isadmin"]);
                        u.CanSeeProjects = ConvertToBoolean(dr["canseeprojects"]);
                        u.CanCreateProjects = ConvertToBoolean(dr["cancreateprojects"]);
                        u.CanAdminRoles = ConvertToBoolean(dr["canadminroles"]);
                        u.CanAdminUsers = ConvertToBoolean(dr["canadminusers"]);
                        u.CanSeeOtherTasks = ConvertToBoolean(dr["canseeothertasks"]);
                        u.CanSeeProject = ConvertToBoolean(dr["default_canseeproject"]);
                        u.CanCreateTasks = ConvertToBoolean(dr["default_cancreatetasks"]);
                        u.CanAssignTasks = ConvertToBoolean(dr["default_canassigntasks"]);
                        u.CanEditProject = ConvertToBoolean(dr["default_caneditproject"]);
                        u.TransR = ConvertToBoolean(dr["default_translation_r"]);
                        u.TransW = ConvertToBoolean(dr["default_translation_w"]);
                        u.TermR = ConvertToBoolean(dr["default_term_r"]);
                        u.TermW = ConvertToBoolean(dr["default_term_w"]);
                        u.TmR = ConvertToBoolean(dr["default_tm_r"]);
                        u.TmW = ConvertToBoolean(dr["default_tm_w"]);
                        u.StateR = ConvertToBoolean(dr["default_state_r"]);
                        u.StateW = ConvertToBoolean(dr["default_state_w"]);
                        u.CreateUser = dr["createuser"].ToString();
                        u.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        u.ChangeUser = dr["changeuser"].ToString();
                        u.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        return u;
                    }
                    else
                        return null;
                }
            }
        }


        public List<User> GetUsersWithEffectiveRights()
        {
            // Effective rights of every user without project or task context.
            return GetUsersWithEffectiveRights(Guid.Empty, Guid.Empty);
        }


        public List<User> GetUsersWithEffectiveRights(Guid projectid, Guid taskid)
        {
            // Starts from GetUsers and overwrites each user's rights with the computed ones, at
            // the cost of several queries per user.
            List<User> ret = GetUsers();
            foreach (User u in ret)
            {
                // Each user's rights are computed with the same project and task ids.
                User euser = GetUserWithEffectiveRights(u.Id, projectid, taskid);
                u.IsAdmin = euser.IsAdmin;
                u.CanSeeProjects = euser.CanSeeProjects;
                u.CanCreateProjects = euser.CanCreateProjects;
                u.CanAdminRoles = euser.CanAdminRoles;
                u.CanAdminUsers = euser.CanAdminUsers;
                u.CanSeeOtherTasks = euser.CanSeeOtherTasks;
                u.CanSeeProject = euser.CanSeeProject;
                u.CanCreateTasks = euser.CanCreateTasks;
                u.CanAssignTasks = euser.CanAssignTasks;
                u.CanEditProject = euser.CanEditProject;
                u.TransR = euser.TransR;
                u.TransW = euser.TransW;
                u.TermR = euser.TermR;
                u.TermW = euser.TermW;
                u.TmR = euser.TmR;
                u.TmW = euser.TmW;
                u.StateR = euser.StateR;
                u.StateW = euser.StateW;
            }
            return ret;
        }


        public User GetUserWithEffectiveRights(string username, Guid projectid, Guid taskid)
        {
            // An unknown name gives null.
            Guid userid = GetUserId(username);
            if (userid == Guid.Empty)
                return null;
            else
                return GetUserWithEffectiveRights(userid, projectid, taskid);
        }


        /// <summary>
        /// Computes a user's rights in a project or task. The account named admin gets every right.
        /// Otherwise the project- and content-level rights start from the user's own role with its
        /// overrides, and then every assigned shared role, with project/task overrides and base
        /// roles filled in, is combined in. GetUser must find the id, because its result is used
        /// without a null check.
        /// </summary>
        public User GetUserWithEffectiveRights(Guid userid, Guid projectid, Guid taskid)
        {
            User u = GetUser(userid);
            // Matched by exact user name; no role data is read for this account.
            if (u.UserName == "admin")
            {
                u.IsAdmin = true;
                u.CanSeeProjects = true;
                u.CanCreateProjects = true;
                u.CanAdminRoles = true;
                u.CanAdminUsers = true;
                u.CanSeeOtherTasks = true;
                u.CanSeeProject = true;
                u.CanCreateTasks = true;
                u.CanAssignTasks = true;
                u.CanEditProject = true;
                u.TransR = true;
                u.TransW = true;
                u.TermR = true;
                u.TermW = true;
                u.TmR = true;
                u.TmW = true;
                u.StateR = true;
                u.StateW = true;
            }
            else
            {
                // first take the user role
                Role role = GetRole(u.UserRoleId, projectid, taskid);
                // copy rights not indepently like all others, these are user specific settings only
                u.CanSeeProject = role.CanSeeProject;
                // The global rights such as IsAdmin are not copied: GetUser already took them from
                // the own role's defaults, and no project or task can override them.
                u.CanCreateTasks = role.CanCreateTasks;
                u.CanAssignTasks = role.CanAssignTasks;
                u.CanEditProject = role.CanEditProject;
                u.TransR = role.TransR;
                u.TransW = role.TransW;
                u.TermR = role.TermR;
                u.TermW = role.TermW;
                u.TmR = role.TmR;
                u.TmW = role.TmW;
                u.StateR = role.StateR;
                u.StateW = role.StateW;

                // now go throuch all allocated user roles from the user
                List<Role> roles = GetRolesForUser(userid);
                // Example for one right: own role TransW true with an assigned role TransW false
                // gives false; an assigned role with TransW null keeps true; own null with
                // assigned true gives true. Any role that sets a right to false therefore removes
                // it.
                foreach (Role r in roles)
                {
                    // Each assigned role is resolved with the same project and task ids, so its
                    // overrides apply before its base roles fill the remaining nulls.
                    Role hierachicalrole = GetRoleWithInheritedRights(r.Id, projectid, taskid);
                    // available rights are a composition of these rights
                    u.IsAdmin = CombineMutualRights(u.IsAdmin, hierachicalrole.IsAdmin);
                    u.CanSeeProjects = CombineMutualRights(u.CanSeeProjects, hierachicalrole.CanSeeProjects);
                    u.CanCreateProjects = CombineMutualRights(u.CanCreateProjects, hierachicalrole.CanCreateProjects);
                    u.CanAdminRoles = CombineMutualRights(u.CanAdminRoles, hierachicalrole.CanAdminRoles);
                    u.CanAdminUsers = CombineMutualRights(u.CanAdminUsers, hierachicalrole.CanAdminUsers);
                    u.CanSeeOtherTasks = CombineMutualRights(u.CanSeeOtherTasks, hierachicalrole.CanSeeOtherTasks);
                    u.CanSeeProject = CombineMutualRights(u.CanSeeProject, hierachicalrole.CanSeeProject);
                    u.CanCreateTasks = CombineMutualRights(u.CanCreateTasks, hierachicalrole.CanCreateTasks);
                    u.CanAssignTasks = CombineMutualRights(u.CanAssignTasks, hierachicalrole.CanAssignTasks);
                    u.CanEditProject = CombineMutualRights(u.CanEditProject, hierachicalrole.CanEditProject);
                    u.TransR = CombineMutualRights(u.TransR, hierachicalrole.TransR);
                    u.TransW = CombineMutualRights(u.TransW, hierachicalrole.TransW);
                    u.TermR = CombineMutualRights(u.TermR, hierachicalrole.TermR);
                    u.TermW = CombineMutualRights(u.TermW, hierachicalrole.TermW);
                    u.TmR = CombineMutualRights(u.TmR, hierachicalrole.TmR);
                    u.TmW = CombineMutualRights(u.TmW, hierachicalrole.TmW);
                    u.StateR = CombineMutualRights(u.StateR, hierachicalrole.StateR);
                    u.StateW = CombineMutualRights(u.StateW, hierachicalrole.StateW);
                }
            }
            return u;
        }


        /// <summary>
        /// Loads the role with its project and task overrides, then walks the base-role chain
        /// upwards with the same context; each right keeps the first non-null value found, so the
        /// nearest role wins. Example: role TermW null, its base true, the base's base false gives
        /// true. The chain must end in a role whose base id is empty.
        /// </summary>
        private Role GetRoleWithInheritedRights(Guid roleid, Guid projectid, Guid taskid)
        {
            Role role = GetRole(roleid, projectid, taskid);
            Guid roleidhierarchy = role.BaseRoleId;
            while (roleidhierarchy != Guid.Empty)
            {
                // Base roles are also read with the project and task ids, so their overrides take
                // part too.
                Role hierarchyrole = GetRole(roleidhierarchy, projectid, taskid);
                // combine (inherit) rights
                role.IsAdmin = CombineInheritRights(role.IsAdmin, hierarchyrole.IsAdmin);
                role.CanSeeProjects = CombineInheritRights(role.CanSeeProjects, hierarchyrole.CanSeeProjects);
                role.CanCreateProjects = CombineInheritRights(role.CanCreateProjects, hierarchyrole.CanCreateProjects);
                role.CanAdminRoles = CombineInheritRights(role.CanAdminRoles, hierarchyrole.CanAdminRoles);
                role.CanAdminUsers = CombineInheritRights(role.CanAdminUsers, hierarchyrole.CanAdminUsers);
                role.CanSeeOtherTasks = CombineInheritRights(role.CanSeeOtherTasks, hierarchyrole.CanSeeOtherTasks);
                role.CanSeeProject = CombineInheritRights(role.CanSeeProject, hierarchyrole.CanSeeProject);
                role.CanCreateTasks = CombineInheritRights(role.CanCreateTasks, hierarchyrole.CanCreateTasks);
                role.CanAssignTasks = CombineInheritRights(role.CanAssignTasks, hierarchyrole.CanAssignTasks);
                role.CanEditProject = CombineInheritRights(role.CanEditProject, hierarchyrole.CanEditProject);
                role.TransR = CombineInheritRights(role.TransR, hierarchyrole.TransR);
                role.TransW = CombineInheritRights(role.TransW, hierarchyrole.TransW);
                role.TermR = CombineInheritRights(role.TermR, hierarchyrole.TermR);
                role.TermW = CombineInheritRights(role.TermW, hierarchyrole.TermW);
                role.TmR = CombineInheritRights(role.TmR, hierarchyrole.TmR);
                role.TmW = CombineInheritRights(role.TmW, hierarchyrole.TmW);
                role.StateR = CombineInheritRights(role.StateR, hierarchyrole.StateR);
                role.StateW = CombineInheritRights(role.StateW, hierarchyrole.StateW);
                // Moves one level up; the loop ends when a role has no base.
                roleidhierarchy = hierarchyrole.BaseRoleId;
            }
            return role;
        }


        public List<Role> GetRolesWithInheritedRights()
        {
            List<Role> roles = this.GetRoles();
            // Replaces each shared role from GetRoles by its filled-in version without project or
            // task context, one query per role and base role.
            for (int i = 0; i < roles.Count; i++)
            {
                roles[i] = GetRoleWithInheritedRights(roles[i].Id, Guid.Empty, Guid.Empty);
            }
            return roles;
        }


        /// <summary>
        /// First non-null wins: (true, false) gives true, (null, false) gives false, (null, null)
        /// gives null. Used for overrides and base-role filling, where r1 is the more specific
        /// value.
        /// </summary>
        private bool? CombineInheritRights(bool? r1, bool? r2)
        {
            if (r1 == null && r2 == null) return null;
            else if (r1 == null) return r2;
            else return r1;
        }


        /// <summary>
        /// Null means not set and does not restrict: (true, null) gives true, (null, false) gives
        /// false. When both are set they are ANDed, so (true, false) gives false.
        /// </summary>
        private bool? CombineMutualRights(bool? r1, bool? r2)
        {
            if (r1 == null && r2 == null) return null;
            else if (r1 == null) return r2;
            else if (r2 == null) return r1;
            else return (bool)r1 && (bool)r2;
        }


        public bool DeleteUser(string username)
        {
            // An unknown name gives false without touching the database further.
            User user = GetUser(username);
            if (user == null)
                return false;
            else
                return DeleteUser(user);
        }


        /// <summary>
        /// Deletes the user's own role, found through tbl_users.userroleid, and the PostgreSQL
        /// login in one transaction. The admin account is always refused. On failure the deletion
        /// is rolled back, LastError is set and false is returned.
        /// </summary>
        public bool DeleteUser(User user)
        {
            // cannot delete admin and please, no admin self delete!
            if (user.UserName == "admin")
            {
                // Refused before any connection is opened, so this false does not set LastError.
                return false;
            }

            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    // delete role from database
                    DbCommand cmd = m_dbfactory.CreateCommand(action,
                        "delete from tbl_roles where id=(select userroleid from tbl_users where id=:userid);");
                    // The role is found from the user id inside the statement, so the User object
                    // only needs its id and name.
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("userid", DbType.Guid, user.Id));
                    cmd.ExecuteNonQuery();

                    // DROP ROLE runs in the same transaction, so if it fails, for example because
                    // the login still owns objects, the role-row delete is undone too.
                    DeletePostgresRole(action, user.UserName);
                    action.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("DeleteUser() Exception:" + ex.ToString());
                    m_lasterror = ex;
                    return false;
                }
            }
        }


        /// <summary>
        /// Sets the password of the PostgreSQL login role with the same fixed suffix that
        /// CreatePostgresRole appends. No transaction; errors propagate, otherwise true.
        /// </summary>
        public bool ChangePassword(string username, string password)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // change password
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    String.Format("alter role \"{0}\" with password '{1}'", EscapeIdentifier(username), EscapeLiteral(password + "<password-salt>")));
                cmd.ExecuteNonQuery();
            }
            // if we are the current user, change internal password as well
            if (m_currentusername == username)
            {
                // When the current login changes its own password its old credentials stop
                // working, so the stored password and the factory are replaced and later calls
                // connect with the new one.
                m_currentpasswordplain = password;
                m_dbfactory = TelviniaDbFactory.GetTelviniaDbFactory(Server, Port, m_masterdb, m_currentusername, m_currentpasswordplain);
            }
            return true;
        }


        /// <summary>
        /// True when an assignment in tbl_userroles links the named user to the named role; the
        /// role name must match exactly as stored.
        /// </summary>
        public bool IsUserInRole(string username, string rolename)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select exists(select 1 from tbl_userroles t1 left join tbl_users t2 on t2.id=t1.userid left join tbl_roles t3 on t3.id=t1.roleid where t2.username=:username and t3.rolename=:rolename);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("username", DbType.String, username));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("rolename", DbType.String, rolename));
                return Convert.ToBoolean(cmd.ExecuteScalar());
            }
        }


        public bool IsUserInRole(Guid userid, Guid roleid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select exists(select 1 from tbl_userroles where roleid=:roleid and userid=:userid);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("userid", DbType.Guid, userid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, roleid));
                // select exists always returns one boolean row, so the result is never null.
                return Convert.ToBoolean(cmd.ExecuteScalar());
            }
        }


        public bool AddUserToRole(string username, string rolename)
        {
            Guid userid = GetUserId(username);
            Guid roleid = GetRoleId(rolename);
            // Either unknown name gives false without further queries.
            if (userid == Guid.Empty || roleid == Guid.Empty) return false;

            return AddUserToRole(userid, roleid);
        }


        /// <summary>
        /// Inserts the assignment only if it does not exist yet: true when a row was added, false
        /// when it was already there. The check and the insert share one connection but no
        /// transaction.
        /// </summary>
        public bool AddUserToRole(Guid userid, Guid roleid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // first check if the user is not already in the role
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select exists(select 1 from tbl_userroles where roleid=:roleid and userid=:userid);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, roleid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("userid", DbType.Guid, userid));
                if (!Convert.ToBoolean(cmd.ExecuteScalar()))
                {
                    cmd = m_dbfactory.CreateCommand(conn,
                        "insert into tbl_userroles (roleid, userid, createuser, createdate, changeuser, changedate) values(:roleid, :userid, :createuser, :createdate, :changeuser, :changedate);");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, roleid));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("userid", DbType.Guid, userid));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                    cmd.ExecuteNonQuery();
                    return true;
                }
                // Reached only when the assignment already existed.
                return false;
            }
        }


        public bool RemoveUserFromRole(string username, string rolename)
        {
            Guid userid = GetUserId(username);
            Guid roleid = GetRoleId(rolename);
            if (userid == Guid.Empty || roleid == Guid.Empty) return false;

            return RemoveUserFromRole(userid, roleid);
        }


        /// <summary>
        /// Deletes the assignment if present and returns true even when no row matched.
        /// </summary>
        public bool RemoveUserFromRole(Guid userid, Guid roleid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "delete from tbl_userroles where userid=:userid and roleid=:roleid");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("userid", DbType.Guid, userid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, roleid));
                cmd.ExecuteNonQuery();
                return true;
            }
        }


        public List<User> GetUsersInRole(string rolename)
        {
            Guid roleid = GetRoleId(rolename);
            // An unknown role name gives null, not an empty list.
            if (roleid == Guid.Empty) return null;

            return GetUsersInRole(roleid);
        }


        /// <summary>
        /// Users assigned to the role through tbl_userroles, in user id order; only the user
        /// columns are read, so all rights stay unset.
        /// </summary>
        public List<User> GetUsersInRole(Guid roleid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<User> users = new List<User>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select tbl_users.* from tbl_userroles left join tbl_users on tbl_users.id=tbl_userroles.userid left join tbl_roles on tbl_roles.id=tbl_userroles.roleid where tbl_roles.id=:roleid order by tbl_users.id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, roleid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        User u = new User((Guid)dr["id"], dr["username"].ToString(), dr["fullname"].ToString(), (Guid)dr["userroleid"]);
                        u.AdditionalInfo = dr["additionalinfo"].ToString();
                        u.CreateUser = dr["createuser"].ToString();
                        u.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        u.ChangeUser = dr["changeuser"].ToString();
                        u.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        users.Add(u);
                    }
                }
                return users;
            }
        }


        public bool DeleteRole(string roleName)
        {
            Guid roleid = GetRoleId(roleName);
            if (roleid == Guid.Empty) return false;
            else return DeleteRole(roleid);
        }

        public bool DeleteRole(Role role)
        {
            // Deletes by the object's id only.
            return DeleteRole(role.Id);
        }


        /// <summary>
        /// Removes the role and everything that refers to it in one transaction: other roles' base
        /// links to it are set to NULL, and its user assignments, language pairs, task rows and
        /// project rows are deleted. The statements go out as one multi-statement command sharing
        /// :roleid. Returns false after a rollback on error.
        /// </summary>
        public bool DeleteRole(Guid roleid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    // delete role from database
                    DbCommand cmd = m_dbfactory.CreateCommand(action,
                        "delete from tbl_roles where id=:roleid;" +
                        "update tbl_roles set baseroleid=null where baseroleid=:roleid;" +
                        "delete from tbl_userroles where roleid=:roleid;" +
                        "delete from tbl_rolelanguages where roleid=:roleid;" +
                        "delete from tbl_taskroles where roleid=:roleid;" +
                        "delete from tbl_projectroles where roleid=:roleid;");
                    // One parameter serves all six statements.
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, roleid));
                    cmd.ExecuteNonQuery();

                    action.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("DeleteRole() Exception:" + ex.ToString());
                    return false;
                }
            }
        }


        /// <summary>
        /// All projects in id order, with a null finish date for unfinished ones.
        /// </summary>
        public List<Project> GetProjects()
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Project> projects = new List<Project>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_projects order by id;");
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        DateTime? fdate = null;
                        if (!(dr["finishdate"] is DBNull))
                            fdate = Convert.ToDateTime(dr["finishdate"]);

                        Project prj = new Project((Guid)dr["id"], dr["projectname"].ToString(), (Guid)dr["sourcelanguageid"], Convert.ToDateTime(dr["startdate"]), (double)dr["duration"], fdate);
                        prj.CreateUser = dr["createuser"].ToString();
                        prj.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        prj.ChangeUser = dr["changeuser"].ToString();
                        prj.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        projects.Add(prj);
                    }
                }
                return projects;
            }
        }


        public List<Project> GetProjects(string sortExpression)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Project> projects = new List<Project>();
                DbCommand cmd;
                // The expression is inserted as text into ORDER BY only after
                // IsValidSortExpression accepts it; an empty or rejected expression falls back to
                // order by id.
                if (sortExpression != "" && IsValidSortExpression(sortExpression))
                    cmd = m_dbfactory.CreateCommand(conn,
                        String.Format("select * from tbl_projects order by {0};", sortExpression));
                else
                    cmd = m_dbfactory.CreateCommand(conn,
                        "select * from tbl_projects order by id;");
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        DateTime? fdate = null;
                        if (!(dr["finishdate"] is DBNull))
                            fdate = Convert.ToDateTime(dr["finishdate"]);

                        Project prj = new Project((Guid)dr["id"], dr["projectname"].ToString(), (Guid)dr["sourcelanguageid"], Convert.ToDateTime(dr["startdate"]), (double)dr["duration"], fdate);
                        prj.CreateUser = dr["createuser"].ToString();
                        prj.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        prj.ChangeUser = dr["changeuser"].ToString();
                        prj.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        projects.Add(prj);
                    }
                }
                return projects;
            }
        }


        /// <summary>
        /// Writes every editable field, including a null FinishDate; always returns true, errors
        /// propagate.
        /// </summary>
        public bool UpdateProject(Project project)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "update tbl_projects set (projectname, sourcelanguageid, startdate, duration, finishdate, changeuser, changedate)=(:projectname, :prjlang, :startdate, :duration, :finishdate, :changeuser, :changedate) where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("projectname", DbType.String, project.Name));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("prjlang", DbType.Guid, project.SourceLanguageId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("startdate", DbType.DateTime, project.StartDate));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("duration", DbType.Double, project.Duration));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("finishdate", DbType.DateTime, project.FinishDate));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, project.Id));
                cmd.ExecuteNonQuery();
                return true;
            }
        }


        /// <summary>
        /// Creates a project with its databases, optional template tasks and project roles in one
        /// transaction on the master database. With newdatabaseversion the server-side copies are
        /// made first, outside that transaction, so a later rollback does not remove them. Every
        /// database gets a fresh row, and each template task then becomes one task per database for
        /// the given target language. Returns false after a rollback on any error.
        /// </summary>
        public bool AddProject(string projectname, Guid projectsourcelanguageid, string startdate, double duration,
            List<Role> roles, List<Database> databases, List<TemplateTask> template, Guid targetlanguageid, bool newdatabaseversion,
            string dbusername, string dbpassword)
        {
            // The new database version feature means, that a new version of the database are created.
            // Thus just before the project creation a new copy of the database is done, so that all
            // tasks of the project are done in the new version
            if (newdatabaseversion)
            {
                foreach (Database origdb in databases)
                {
                    // The clone, with its version lowered by one, is the copy source and the
                    // passed object the target; CopyDatabase copies from the clone's internal name
                    // to the passed database's internal name.
                    Database clonedb = (Database)origdb.Clone();
                    clonedb.Version = clonedb.Version - 1;
                    CopyDatabase(clonedb, origdb);          // clonedb ist the source db and origdb is the new created destination db
                }
            }

            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // create a transaction
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    // The project id is generated here so the database, task and role rows can
                    // refer to it before the commit.
                    Guid projectid = Guid.NewGuid();
                    DbCommand cmd = m_dbfactory.CreateCommand(action,
                        "insert into tbl_projects (id, projectname, sourcelanguageid, startdate, duration, createuser, createdate, changeuser, changedate) " +
                        "values(:prjid, :projectname, :prjlang, :startdate, :duration, :createuser, :createdate, :changeuser, :changedate);");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("prjid", DbType.Guid, projectid));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("projectname", DbType.String, projectname));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("prjlang", DbType.Guid, projectsourcelanguageid));
                    // startdate is text parsed with the current culture; an empty string stores a
                    // NULL start date.
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("startdate", DbType.DateTime, ConvertToInvariantDateTime(startdate)));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("duration", DbType.Double, duration));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                    cmd.ExecuteNonQuery();

                    // create database entries
                    foreach (Database database in databases)
                    {
                        // create database entry
                        Guid databaseid = Guid.NewGuid();
                        cmd = m_dbfactory.CreateCommand(action,
                            "insert into tbl_databases(id, projectid, databasename, server, port, version, versiontext, previousversionid, nextversionid, createuser, createdate, changeuser, changedate) " +
                            "values(:dbid, :prjid, :database, :server, :port, :version, :versiontext, :previd, :nextid, :createuser, :createdate, :changeuser, :changedate);");
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("dbid", DbType.Guid, databaseid));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("prjid", DbType.Guid, projectid));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("previd", DbType.Guid, database.PreviousVersionId));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("nextid", DbType.Guid, database.NextVersionId));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("database", DbType.String, database.DatabasenameInternal));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("server", DbType.String, database.Server));
                        // Port is stored as text; GetDatabase and GetProjectDatabases read it back
                        // through Convert.ToInt32.
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("port", DbType.String, database.Port.ToString()));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("version", DbType.Int32, database.Version));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("versiontext", DbType.String, database.VersionText));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                        cmd.ExecuteNonQuery();

                        // A null template skips task creation; the project then has databases and
                        // roles but no tasks.
                        if (template != null)
                        {
                            // With a template the start date is required: .Value throws for an
                            // empty startdate and the whole project is rolled back.
                            DateTime taskstart = ConvertToInvariantDateTime(startdate).Value;
                            // go through template and collect all tasks
                            foreach (TemplateTask tt in template)
                            {
                                // insert tasks
                                Guid newtaskid = Guid.NewGuid();
                                // text_n_done starts at 0 for every new task.
                                cmd = m_dbfactory.CreateCommand(action,
                                    "insert into tbl_tasks(id, projectid, databaseid, taskdefinitionid, targetlanguageid, text_n_total, text_n_done, taskstate, startdate, duration, createuser, createdate, changeuser, changedate) " +
                                    "values(:newtaskid, :prjid, :dbid, :taskid, :tgtlangid, :ntotal, 0, :taskstate, :startdate, :duration, :createuser, :createdate, :changeuser, :changedate);");
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("newtaskid", DbType.Guid, newtaskid));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("prjid", DbType.Guid, projectid));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("dbid", DbType.Guid, databaseid));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, tt.TaskDefinitionId));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtlangid", DbType.Guid, targetlanguageid));
                                // Counts the texts by connecting to the translation database with
                                // the given credentials; that connection is outside the
                                // transaction, a failed count stores 0, and the count is taken
                                // once per template task.
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("ntotal", DbType.Int32, GetNumberOfTexts(database.DatabasenameInternal, database.Server, database.Port, dbusername, dbpassword)));
                                // The state is stored as the enum name, which the task readers
                                // parse back.
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskstate", DbType.String, TaskState.NotFinished.ToString()));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("startdate", DbType.DateTime, taskstart));
                                // all tasks are started at the same time
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("duration", DbType.Double, duration));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                                cmd.ExecuteNonQuery();

                                // get the roles of this template task and add them as tasks roles
                                List<Role> roles2 = GetTemplateTaskRoles(tt.Id);
                                // Template task roles are read on their own connection, outside
                                // the transaction; their content rights come from each role's
                                // default_ columns and are stored as the task's rights.
                                foreach (Role uu in roles2)
                                {
                                    cmd = m_dbfactory.CreateCommand(action,
                                        "insert into tbl_taskroles(taskid, roleid, translation_r, translation_w, term_r, term_w, tm_r, tm_w, state_r, state_w, createuser, createdate, changeuser, changedate) " +
                                        "values(:newtaskid, :roleid, :trr, :trw, :ter, :tew, :tmr, :tmw, :str, :stw, :createuser, :createdate, :changeuser, :changedate);");
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("newtaskid", DbType.Guid, newtaskid));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, uu.Id));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("trr", DbType.Boolean, uu.TransR));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("trw", DbType.Boolean, uu.TransW));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("ter", DbType.Boolean, uu.TermR));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tew", DbType.Boolean, uu.TermW));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tmr", DbType.Boolean, uu.TmR));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("tmw", DbType.Boolean, uu.TmW));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("str", DbType.Boolean, uu.StateR));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("stw", DbType.Boolean, uu.StateW));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    // create project roles
                    foreach (Role role in roles)
                    {
                        // Project rows store only the four project-level rights of each role
                        // passed in.
                        cmd = m_dbfactory.CreateCommand(action,
                            "insert into tbl_projectroles (projectid, roleid, cancreatetasks, canassigntasks, canseeproject, caneditproject, createuser, createdate, changeuser, changedate) " +
                            "values(:prjid, :roleid, :cancreatetasks, :canassigntasks, :canseeproject, :caneditproject, :createuser, :createdate, :changeuser, :changedate);");
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("prjid", DbType.Guid, projectid));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, role.Id));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("cancreatetasks", DbType.Boolean, role.CanCreateTasks));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("canassigntasks", DbType.Boolean, role.CanAssignTasks));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("canseeproject", DbType.Boolean, role.CanSeeProject));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("caneditproject", DbType.Boolean, role.CanEditProject));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                        cmd.ExecuteNonQuery();
                    }

                    // commit transaction
                    action.Commit();
                    // Reached only after every project, database, task and role row was written.
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("AddProject() Exception:" + ex.ToString());
                    return false;
                }
            }
        }


        /// <summary>
        /// Inserts one task and one tbl_taskroles row per given role in one transaction. The task
        /// id is generated here and not written back to the Task object. Returns false after a
        /// rollback on error.
        /// </summary>
        public bool AddTask(Task task, List<Role> roles)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // create a transaction
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    // insert tasks
                    Guid newtaskid = Guid.NewGuid();
                    DbCommand cmd = m_dbfactory.CreateCommand(action,
                        "insert into tbl_tasks (id, projectid, databaseid, taskdefinitionid, targetlanguageid, text_n_total, text_n_done, taskstate, startdate, duration, finishdate, createuser, createdate, changeuser, changedate) " +
                        "values(:newtaskid, :projectid, :databaseid, :taskdefinitionid, :targetlanguageid, :ntotal, 0, :taskstate, :startdate, :duration, :finishdate, :createuser, :createdate, :changeuser, :changedate);");
                    // The generated id ties the role rows below to this task.
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("newtaskid", DbType.Guid, newtaskid));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, task.ProjectId));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("databaseid", DbType.Guid, task.DatabaseId));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("taskdefinitionid", DbType.Guid, task.TaskDefinitionId));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("targetlanguageid", DbType.Guid, task.TargetLanguageId));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("ntotal", DbType.Int32, task.TextNTotal));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("taskstate", DbType.String, task.TaskState.ToString()));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("startdate", DbType.DateTime, task.StartDate));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("duration", DbType.Double, task.Duration));
                    // Unlike AddProject, the finish date is written from the object and may be
                    // null.
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("finishdate", DbType.DateTime, task.FinishDate));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                    cmd.ExecuteNonQuery();

                    // insert roles
                    foreach (Role role in roles)
                    {
                        // Each role's eight content rights are stored as the task-level rights.
                        cmd = m_dbfactory.CreateCommand(action,
                            "insert into tbl_taskroles (taskid, roleid, translation_r, translation_w, term_r, term_w, tm_r, tm_w, state_r, state_w, createuser, createdate, changeuser, changedate) " +
                            "values(:newtaskid, :roleid, :transr, :transw, :termr, :termw, :tmr, :tmw, :stater, :statew, :createuser, :createdate, :changeuser, :changedate);");
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("newtaskid", DbType.Guid, newtaskid));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, role.Id));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("transr", DbType.Boolean, role.TransR));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("transw", DbType.Boolean, role.TransW));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("termr", DbType.Boolean, role.TermR));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("termw", DbType.Boolean, role.TermW));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("tmr", DbType.Boolean, role.TmR));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("tmw", DbType.Boolean, role.TmW));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("stater", DbType.Boolean, role.StateR));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("statew", DbType.Boolean, role.StateW));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                        cmd.ExecuteNonQuery();
                    }

                    action.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("AddTask() Exception:" + ex.ToString());
                    return false;
                }
            }
        }


        /// <summary>
        /// Adds one task per template task for an existing project and database, all starting now,
        /// each with its template task's duration and roles. Each task goes through AddTask and
        /// commits on its own, and its return value is not checked.
        /// </summary>
        public void AddTasksWithTemplate(Guid projectid, Guid templateid, Guid targetlangid, Guid databaseid,
            string dbusername, string dbpassword)
        {
            // now insert tasks to tbl_tasks
            List<TemplateTask> l_template = GetTemplateTasks(templateid);
            // Taken once, so all tasks of this call share the same start.
            DateTime taskstart = DateTime.Now;
            foreach (TemplateTask tt in l_template)
            {
                // get roles of task
                List<Role> roles = GetTemplateTaskRoles(tt.Id);
                // new task
                Database db = GetDatabase(databaseid);
                Task task = new Task();
                task.ProjectId = projectid;
                task.TaskDefinitionId = tt.TaskDefinitionId;
                task.DatabaseId = db.Id;
                task.TargetLanguageId = targetlangid;
                // Text count read from the translation database itself; 0 when that read fails.
                task.TextNTotal = GetNumberOfTexts(db.DatabasenameInternal, db.Server, db.Port, dbusername, dbpassword);
                task.TaskState = TaskState.NotFinished;
                // all tasks are started at the same time
                task.StartDate = taskstart;
                task.Duration = tt.TaskDuration;
                AddTask(task, roles);
            }
        }


        /// <summary>
        /// Synchronises the task's role rows with the list in one transaction: each role is
        /// updated, or inserted when the update matched no row, and stored roles whose id is
        /// missing from the list are deleted. The old set includes per-user $ roles, so leaving a
        /// user role out of the list removes it from the task.
        /// </summary>
        public bool UpdateTaskRoles(List<Role> roles, Guid taskid)
        {
            // first load old set of roles
            List<Role> oldroles = GetTaskRoles(taskid, true);

            // The old set was read before this connection opened, outside the transaction.
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    foreach (Role r in roles)
                    {
                        // Only the content rights and change stamps are updated; the link columns
                        // stay as they are.
                        DbCommand cmd = m_dbfactory.CreateCommand(action,
                            "update tbl_taskroles set (translation_r, translation_w, term_r, term_w, tm_r, tm_w, state_r, state_w, changeuser, changedate) = (:transr, :transw, :termr, :termw, :tmr, :tmw, :stater, :statew, :changeuser, :changedate) where taskid=:taskid and roleid=:roleid;");
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("transr", DbType.Boolean, r.TransR));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("transw", DbType.Boolean, r.TransW));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("termr", DbType.Boolean, r.TermR));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("termw", DbType.Boolean, r.TermW));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("tmr", DbType.Boolean, r.TmR));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("tmw", DbType.Boolean, r.TmW));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("stater", DbType.Boolean, r.StateR));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("statew", DbType.Boolean, r.StateW));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, taskid));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, r.Id));

                        // ExecuteNonQuery returns the number of changed rows; 0 means the role has
                        // no row for this task yet, which turns the update into an insert.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd = m_dbfactory.CreateCommand(action,
                                "insert into tbl_taskroles(taskid, roleid, translation_r, translation_w, term_r, term_w, tm_r, tm_w, state_r, state_w, createuser, createdate, changeuser, changedate) values(:taskid, :roleid, :transr, :transw, :termr, :termw, :tmr, :tmw, :stater, :statew, :createuser, :createdate, :changeuser, :changedate);");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, taskid));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, r.Id));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("transr", DbType.Boolean, r.TransR));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("transw", DbType.Boolean, r.TransW));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("termr", DbType.Boolean, r.TermR));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("termw", DbType.Boolean, r.TermW));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("tmr", DbType.Boolean, r.TmR));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("tmw", DbType.Boolean, r.TmW));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("stater", DbType.Boolean, r.StateR));
                            // The createuser parameter is added on the same line as statew; all
                            // fourteen parameters are present.
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("statew", DbType.Boolean, r.StateW)); cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // look if some roles has been deleted
                    foreach (Role or in oldroles)
                    {
                        // Roles are matched by id only, so a role kept in the list keeps its row
                        // even if its rights were unchanged.
                        bool rfound = false;
                        foreach (Role r in roles)
                        {
                            if (r.Id == or.Id)
                            {
                                rfound = true;
                                break;
                            }
                        }
                        if (!rfound)
                        {
                            // delete role from taskroles
                            DbCommand cmd = m_dbfactory.CreateCommand(action,
                                "delete from tbl_taskroles where taskid=:taskid and roleid=:roleid;");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, taskid));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, or.Id));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    action.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("UpdateTaskRoles() Exception:" + ex.ToString());
                    return false;
                }
            }
        }


        /// <summary>
        /// Same update-or-insert and delete pattern as UpdateTaskRoles, applied to the four
        /// project-level rights in tbl_projectroles; the old set includes per-user $ roles.
        /// </summary>
        public bool UpdateProjectRoles(List<Role> roles, Guid projectid)
        {
            // first load old set of roles
            List<Role> oldroles = GetProjectRoles(projectid, true);

            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    foreach (Role r in roles)
                    {
                        DbCommand cmd = m_dbfactory.CreateCommand(action,
                            "update tbl_projectroles set (cancreatetasks, canassigntasks, canseeproject, caneditproject, changeuser, changedate) = (:cancreatetasks, :canassigntasks, :canseeproject, :caneditproject, :changeuser, :changedate) where projectid=:projectid and roleid=:roleid;");
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("cancreatetasks", DbType.Boolean, r.CanCreateTasks));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("canassigntasks", DbType.Boolean, r.CanAssignTasks));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("canseeproject", DbType.Boolean, r.CanSeeProject));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("caneditproject", DbType.Boolean, r.CanEditProject));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, projectid));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, r.Id));

                        // 0 changed rows means the role is not attached to the project yet, so it
                        // is inserted.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd = m_dbfactory.CreateCommand(action,
                                "insert into tbl_projectroles(projectid, roleid, cancreatetasks, canassigntasks, canseeproject, caneditproject, createuser, createdate, changeuser, changedate) values(:projectid, :roleid, :cancreatetasks, :canassigntasks, :canseeproject, :caneditproject, :createuser, :createdate, :changeuser, :changedate);");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, projectid));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, r.Id));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("cancreatetasks", DbType.Boolean, r.CanCreateTasks));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("canassigntasks", DbType.Boolean, r.CanAssignTasks));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("canseeproject", DbType.Boolean, r.CanSeeProject));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("caneditproject", DbType.Boolean, r.CanEditProject));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // look if some roles has been deleted
                    foreach (Role or in oldroles)
                    {
                        bool rfound = false;
                        foreach (Role r in roles)
                        {
                            if (r.Id == or.Id)
                            {
                                rfound = true;
                                break;
                            }
                        }
                        if (!rfound)
                        {
                            // delete role from projectroles
                            DbCommand cmd = m_dbfactory.CreateCommand(action,
                                "delete from tbl_projectroles where projectid=:projectid and roleid=:roleid;");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, projectid));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, or.Id));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    action.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("UpdateProjectRoles() Exception:" + ex.ToString());
                    return false;
                }
            }
        }


        /// <summary>
        /// Reconciles tbl_databases for the project: stored rows not Equal to any listed database
        /// are deleted, listed databases with an empty id are inserted, and for listed ones with an
        /// id only a changed VersionText is written. Returns false after a rollback on error.
        /// </summary>
        public bool UpdateProjectDatabases(List<Database> databases, Guid projectid)
        {
            // first load old set of databases
            List<Database> olddbs = GetProjectDatabases(projectid);
            // Id lookup for the update branch; ids of stored rows are unique, so Add does not meet
            // a duplicate key.
            Dictionary<Guid, Database> oldDatabasesDict = new Dictionary<Guid, Database>();
            foreach (Database kdb in olddbs)
            {
                oldDatabasesDict.Add(kdb.Id, kdb);
            }
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    // now delete old dbs
                    foreach (Database odb in olddbs)
                    {
                        // assume to delete this database
                        bool member = false;
                        // is this database still a member of the databases list (in this case undo the foolish assumption)
                        foreach (Database db in databases)
                        {
                            // Membership uses Database.Equals, while the update branch below looks
                            // databases up by Id.
                            if (db.Equals(odb))
                            {
                                member = true;
                                break;
                            }
                        }
                        // if database is no longer a member of databases, remove it
                        if (!member)
                        {
                            // delete database from projectdatabases
                            DbCommand cmd = m_dbfactory.CreateCommand(action,
                                "delete from tbl_databases where id=:id;");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, odb.Id));
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // add new databases
                    foreach (Database db in databases)
                    {
                        // add a database without id, which does mean it is new
                        if (db.Id == Guid.Empty)
                        {
                            // The insert lists no id column, so the database chooses it and the
                            // new id is not written back to the object; the row's project comes
                            // from db.ProjectId, not from the projectid argument.
                            DbCommand cmd = m_dbfactory.CreateCommand(action,
                                "insert into tbl_databases(projectid, databasename, server, port, version, versiontext, previousversionid, nextversionid, createuser, createdate, changeuser, changedate) " +
                                "values(:prjid, :dbname, :server, :port, :version, :versiontext, :previd, :nextid, :createuser, :createdate, :changeuser, :changedate);");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("prjid", DbType.Guid, db.ProjectId));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("previd", DbType.Guid, db.PreviousVersionId));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("nextid", DbType.Guid, db.NextVersionId));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("dbname", DbType.String, db.DatabasenameInternal));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("server", DbType.String, db.Server));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("port", DbType.String, db.Port.ToString()));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("version", DbType.Int32, db.Version));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("versiontext", DbType.String, db.VersionText));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                            cmd.ExecuteNonQuery();
                        }
                        // OK, maybe only the versiontext was change, so let this function by also do the update
                        // for earlier or later use it could be better to implement this function in a way,
                        // that at least updates all main values of the database object, but we wont do that.
                        else if (oldDatabasesDict[db.Id].VersionText != db.VersionText)
                        {
                            DbCommand cmd = m_dbfactory.CreateCommand(action,
                            "update tbl_databases set (versiontext,changeuser,changedate) = (:versiontext,:changeuser,:changedate) where id=:id;");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("versiontext", DbType.String, db.VersionText));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, db.Id));
                            cmd.ExecuteNonQuery();
                        }
                    }

                    action.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("UpdateProjectDatabases() Exception:" + ex.ToString());
                    return false;
                }
            }
        }


        public List<Task> GetProjectTasks(Guid projectid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Task> tasks = new List<Task>();
                // Joins each task with its definition, for name and step, and with the full name
                // of the target language; tasks come in step order.
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select *, t4.language_full as targetlanguage from tbl_tasks t1 left join tbl_taskdefinitions t2 on t1.taskdefinitionid=t2.id left join tbl_languages t4 on t1.targetlanguageid=t4.id where projectid=:projectid order by t2.taskstep;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, projectid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        DateTime? sdate = null;
                        if (!(dr["startdate"] is DBNull))
                            sdate = Convert.ToDateTime(dr["startdate"]);
                        DateTime? fdate = null;
                        if (!(dr["finishdate"] is DBNull))
                            fdate = Convert.ToDateTime(dr["finishdate"]);
                        // startdate and finishdate may be NULL; taskstep becomes the TaskType, and
                        // the stored taskstate text is parsed back into TaskState ignoring case.
                        Task task = new Task((Guid)dr["id"], (Guid)dr["projectid"], (Guid)dr["databaseid"], (Guid)dr["taskdefinitionid"],
                            dr["taskname"].ToString(), (TaskType)Convert.ToInt32(dr["taskstep"]), (Guid)dr["targetlanguageid"],
                            dr["targetlanguage"].ToString(), Convert.ToInt32(dr["text_n_total"]), Convert.ToInt32(dr["text_n_done"]),
                            (TaskState)Enum.Parse(typeof(TaskState), dr["taskstate"].ToString(), true), sdate,
                            (double)dr["duration"], fdate);
                        task.CreateUser = dr["createuser"].ToString();
                        task.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        task.ChangeUser = dr["changeuser"].ToString();
                        task.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        tasks.Add(task);
                    }
                }
                return tasks;
            }
        }


        /// <summary>
        /// Same as GetProjectTasks(Guid), except that a non-empty expression passing
        /// IsValidSortExpression replaces the step order; it may name columns of t1, t2 or t4.
        /// </summary>
        public List<Task> GetProjectTasks(Guid projectid, string sortExpression)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Task> tasks = new List<Task>();
                DbCommand cmd;
                if (sortExpression == "" || !IsValidSortExpression(sortExpression))
                {
                    cmd = m_dbfactory.CreateCommand(conn,
                        "select *, t4.language_full as targetlanguage from tbl_tasks t1 left join tbl_taskdefinitions t2 on t1.taskdefinitionid=t2.id left join tbl_languages t4 on t1.targetlanguageid=t4.id where projectid=:projectid order by t2.taskstep;");
                }
                else
                {
                    // The expression is concatenated into the SQL only on this branch, after the
                    // validation above.
                    cmd = m_dbfactory.CreateCommand(conn,
                        "select *, t4.language_full as targetlanguage from tbl_tasks t1 left join tbl_taskdefinitions t2 on t1.taskdefinitionid=t2.id left join tbl_languages t4 on t1.targetlanguageid=t4.id where projectid=:projectid order by " + sortExpression);
                }
                cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, projectid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        DateTime? sdate = null;
                        if (!(dr["startdate"] is DBNull))
                            sdate = Convert.ToDateTime(dr["startdate"]);
                        DateTime? fdate = null;
                        if (!(dr["finishdate"] is DBNull))
                            fdate = Convert.ToDateTime(dr["finishdate"]);
                        Task task = new Task((Guid)dr["id"], (Guid)dr["projectid"], (Guid)dr["databaseid"], (Guid)dr["taskdefinitionid"],
                            dr["taskname"].ToString(), (TaskType)Convert.ToInt32(dr["taskstep"]), (Guid)dr["targetlanguageid"],
                            dr["targetlanguage"].ToString(), Convert.ToInt32(dr["text_n_total"]), Convert.ToInt32(dr["text_n_done"]),
                            (TaskState)Enum.Parse(typeof(TaskState), dr["taskstate"].ToString(), true), sdate,
                            (double)dr["duration"], fdate);
                        task.CreateUser = dr["createuser"].ToString();
                        task.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        task.ChangeUser = dr["changeuser"].ToString();
                        task.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        tasks.Add(task);
                    }
                }
                return tasks;
            }
        }


        /// <summary>
        /// Returns null when no row has the id. The version link columns are cast directly to Guid,
        /// so they must hold values; the insert methods here always write them.
        /// </summary>
        public Database GetDatabase(Guid databaseid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_databases where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, databaseid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        Database db = new Database((Guid)dr["id"], dr["databasename"].ToString(), dr["server"].ToString(), Convert.ToInt32(dr["port"]), (Guid)dr["projectid"],
                            Convert.ToInt32(dr["version"]), dr["versiontext"].ToString(), (Guid)dr["previousversionid"], (Guid)dr["nextversionid"]);
                        db.CreateUser = dr["createuser"].ToString();
                        db.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        db.ChangeUser = dr["changeuser"].ToString();
                        db.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        return db;
                    }
                }
                return null;
            }
        }


        /// <summary>
        /// Writes only VersionText, without updating the change stamps.
        /// </summary>
        public void UpdateDatabase(Database db)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "update tbl_databases set versiontext=:versiontext where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("versiontext", DbType.String, db.VersionText));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, db.Id));
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Lists every trans_ database on the server as an unassigned Database with a fresh random
        /// id on each call, so ids from two calls do not match. The version comes from an _V suffix
        /// in the name, otherwise 1.
        /// </summary>
        public List<Database> GetDatabases()
        {
            List<Database> ret = new List<Database>();
            // all translation databases
            string[] databases = GetDatabaseList(TelviniaDBType.All);
            Database db;
            // Names come unstripped because of TelviniaDBType.All, so the trans_ test below sees
            // the full name.
            foreach (string dbn in databases)
            {
                // from all translation databases choose only the real translation databaes, not the terminology databases etc.
                if (dbn.StartsWith("trans_"))
                {
                    // create database object with dbuserid==-1, and its internal id
                    db = GetNewDatabase(Guid.NewGuid(), dbn, m_server, m_port);
                    // loaded db not allocated to a project, as dbnew objects are not
                    ret.Add(db);
                }
            }
            return ret;
        }


        /// <summary>
        /// Derives the version from the internal name: trans_books has no _V suffix and gets
        /// version 1, trans_books_V3 gets version 3. The project id and version links are left
        /// empty.
        /// </summary>
        private Database GetNewDatabase(Guid id, string internaldbname, string server, int port)
        {
            // the database is not a possible version db
            // the guid ProjectId is only required, already allocated databases
            if (!Regex.Match(internaldbname, "_V\\d+$").Success && internaldbname.StartsWith("trans_"))
            {
                // Names without a version suffix count as version 1 with an empty version text.
                return new Database(id, internaldbname, server, port, Guid.Empty, 1, "", Guid.Empty, Guid.Empty);
            }

            // Group 1 is the base name and group 2 the digits after _V, e.g. trans_books_V3 gives
            // books and 3.
            Regex r = new Regex("trans_(.*)_V(\\d*)$");
            Match m = r.Match(internaldbname);
            if (m.Groups.Count != 3)
                throw new ArgumentException("Illegal internal database name " + internaldbname);

            // Only the version number is taken from the match; the full internal name is kept as
            // given.
            return new Database(id, internaldbname, server, port, Guid.Empty, Convert.ToInt32(m.Groups[2].Value), "", Guid.Empty, Guid.Empty);
        }

        /// <summary>
        /// Creates trans_&lt;dbname&gt;_V&lt;version&gt; on the server, e.g. books with version 2
        /// creates trans_books_V2, and returns an unsaved Database with an empty id for it. Returns
        /// null if the creation fails.
        /// </summary>
        public Database CreateDatabase(string dbname, int version, string versiontext)
        {
            // create database
            try
            {
                // The translation type adds the trans_ prefix, so only the versioned name is built
                // here.
                CreateDatabase(String.Format("{0}_V{1}", dbname, version), TelviniaDBType.Translation, false);
            }
            catch (Exception ex)
            {
                Log("CreateDatabase() Exception:" + ex.ToString());
                return null;
            }
            // The name is rebuilt with the prefix to match what CreateDatabase created on the
            // server.
            return new Database(Guid.Empty, String.Format("trans_{0}_V{1}", dbname, version), m_server, m_port, Guid.Empty, version, versiontext, Guid.Empty, Guid.Empty);
        }

        /// <summary>
        /// Copies on the server by internal names: olddb is the source and newdb the target.
        /// </summary>
        private void CopyDatabase(Database olddb, Database newdb)
        {
            // copy databaes
            CopyDatabase(olddb.DatabasenameInternal, newdb.DatabasenameInternal);
        }


        /// <summary>
        /// Copies a database to its next version: the clone's version is raised by one and
        /// CopyDatabase copies from the original's internal name to the clone's. The id is then
        /// cleared so UpdateProjectDatabases treats the result as a new row.
        /// </summary>
        public Database CreateNewDatabaseVersion(Database db)
        {
            Database newdb = (Database)db.Clone();
            newdb.Version = newdb.Version + 1;
            CopyDatabase(db, newdb);
            // Cleared after the copy; the copy itself uses only names.
            newdb.Id = Guid.Empty;
            return newdb;
        }


        /// <summary>
        /// Removes only the project's row in tbl_databases; the database on the server stays.
        /// </summary>
        public void DeleteDatabase(Database db)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "delete from tbl_databases where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, db.Id));
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Counts distinct compressid values in tbl_expand of the named translation database, on a
        /// connection built from the given server and credentials rather than the master login. Any
        /// error, such as a refused login or a missing table, gives 0.
        /// </summary>
        private int GetNumberOfTexts(string dbname, string server, int port, string dbusername, string dbpassword)
        {
            TelviniaDbFactory l_dbfactory = TelviniaDbFactory.GetTelviniaDbFactory(server, port, dbname, dbusername, dbpassword);
            try
            {
                using (DbConnection conn = l_dbfactory.OpenConnection())
                {
                    DbCommand cmd = l_dbfactory.CreateCommand(conn,
                        "select count(distinct compressid) from tbl_expand;");
                    // Each compressid is counted once, however many rows share it.
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                Log("GetNumerOfTexts() Exception:" + ex.ToString());
                return 0;
            }
        }


        public List<Database> GetProjectDatabases(Guid projectid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Database> dbs = new List<Database>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_databases where projectid=:projectid order by id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, projectid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // projectid is taken from the argument rather than read from the row; rows
                        // come in id order.
                        Database db = new Database((Guid)dr["id"], dr["databasename"].ToString(), dr["server"].ToString(), Convert.ToInt32(dr["port"]), projectid,
                            Convert.ToInt32(dr["version"]), dr["versiontext"].ToString(), (Guid)dr["previousversionid"], (Guid)dr["nextversionid"]);
                        db.CreateUser = dr["createuser"].ToString();
                        db.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        db.ChangeUser = dr["changeuser"].ToString();
                        db.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        dbs.Add(db);
                    }
                }
                return dbs;
            }
        }


        /// <summary>
        /// Adds the database to its ProjectId unless a row with the same name, server, port and
        /// version already exists for that project, in which case null is returned. On insert a new
        /// id is generated, stored in the passed object, and that same object is returned.
        /// </summary>
        public Database AddDatabaseToProject(Database db)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // first check if same database is not already inserted
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select count(id) from tbl_databases where projectid=:prjid and databasename=:dbname and server=:server and port=:port and version=:version;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("prjid", DbType.Guid, db.ProjectId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("dbname", DbType.String, db.DatabasenameInternal));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("server", DbType.String, db.Server));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("port", DbType.String, db.Port.ToString()));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("version", DbType.Int32, db.Version));
                // The duplicate check and the insert share one connection but no transaction.
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                {
                    // this database exists already allocated for this project
                    return null;
                }

                cmd = m_dbfactory.CreateCommand(conn,
                    "insert into tbl_databases(id, projectid, databasename, server, port, version, versiontext, previousversionid, nextversionid, createuser, createdate, changeuser, changedate)" +
                    "values (:id, :prjid, :dbname, :server, :port, :version, :versiontext, :previd, :nextid, :createuser, :createdate, :changeuser, :changedate);");
                Guid newid = Guid.NewGuid();
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, newid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("prjid", DbType.Guid, db.ProjectId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("dbname", DbType.String, db.DatabasenameInternal));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("server", DbType.String, db.Server));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("port", DbType.String, db.Port.ToString()));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("version", DbType.Int32, db.Version));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("versiontext", DbType.String, db.VersionText));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("previd", DbType.Guid, db.PreviousVersionId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("nextid", DbType.Guid, db.NextVersionId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.ExecuteNonQuery();

                // The caller's object is changed in place, so the returned object and the argument
                // are the same instance.
                db.Id = newid;
                return db;
            }
        }


        public Task GetTask(Guid taskid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // Same joins as GetProjectTasks, filtered by task id; returns null when no task
                // has it.
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select *, t4.language_full as targetlanguage from tbl_tasks t1 left join tbl_taskdefinitions t2 on t1.taskdefinitionid=t2.id left join tbl_languages t4 on t1.targetlanguageid=t4.id where t1.id=:taskid;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, taskid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        DateTime? sdate = null;
                        if (!(dr["startdate"] is DBNull))
                            sdate = Convert.ToDateTime(dr["startdate"]);
                        DateTime? fdate = null;
                        if (!(dr["finishdate"] is DBNull))
                            fdate = Convert.ToDateTime(dr["finishdate"]);
                        Task task = new Task((Guid)dr["id"], (Guid)dr["projectid"], (Guid)dr["databaseid"], (Guid)dr["taskdefinitionid"],
                            dr["taskname"].ToString(), (TaskType)Convert.ToInt32(dr["taskstep"]), (Guid)dr["targetlanguageid"],
                            dr["targetlanguage"].ToString(), Convert.ToInt32(dr["text_n_total"]), Convert.ToInt32(dr["text_n_done"]),
                            (TaskState)Enum.Parse(typeof(TaskState), dr["taskstate"].ToString(), true), sdate,
                            (double)dr["duration"], fdate);
                        task.CreateUser = dr["createuser"].ToString();
                        task.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        task.ChangeUser = dr["changeuser"].ToString();
                        task.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        return task;
                    }
                }
                return null;
            }
        }


        /// <summary>
        /// Finds the task one step earlier in the same chain: among tasks with the same database
        /// and target language as the given one, those at the largest step below its step. Only the
        /// first such row is returned, and null when there is none. The project is not part of the
        /// match.
        /// </summary>
        public Task GetPreviousTask(Guid taskid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select *, t4.language_full as targetlanguage from tbl_tasks t1 left join tbl_taskdefinitions t2 on t1.taskdefinitionid=t2.id left join tbl_languages t4 on t1.targetlanguageid=t4.id where t2.taskstep=" +
                    "(select max(taskstep) from tbl_tasks t5 left join tbl_taskdefinitions t6 on t6.id=t5.taskdefinitionid where taskstep<" +
                    "(select taskstep from tbl_tasks left join tbl_taskdefinitions on tbl_taskdefinitions.id=taskdefinitionid where tbl_tasks.id=:id)" +
                    " and t5.databaseid=(select databaseid from tbl_tasks where id=:id) and t5.targetlanguageid=(select targetlanguageid from tbl_tasks where id=:id)" +
                    ") and t1.databaseid=(select databaseid from tbl_tasks where id=:id) and t1.targetlanguageid=(select targetlanguageid from tbl_tasks where id=:id);");
                // One parameter feeds all the subqueries that look up the given task's step,
                // database and target language.
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, taskid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.HasRows)
                    {
                        return null;
                    }
                    else
                    {
                        // HasRows followed by a single Read gives the first row; several tasks at
                        // that step are not told apart.
                        dr.Read();
                        DateTime? sdate = null;
                        if (!(dr["startdate"] is DBNull))
                            sdate = Convert.ToDateTime(dr["startdate"]);
                        DateTime? fdate = null;
                        if (!(dr["finishdate"] is DBNull))
                            fdate = Convert.ToDateTime(dr["finishdate"]);
                        Task task = new Task((Guid)dr["id"], (Guid)dr["projectid"], (Guid)dr["databaseid"], (Guid)dr["taskdefinitionid"],
                            dr["taskname"].ToString(), (TaskType)Convert.ToInt32(dr["taskstep"]), (Guid)dr["targetlanguageid"],
                            dr["targetlanguage"].ToString(), Convert.ToInt32(dr["text_n_total"]), Convert.ToInt32(dr["text_n_done"]),
                            (TaskState)Enum.Parse(typeof(TaskState), dr["taskstate"].ToString(), true), sdate,
                            (double)dr["duration"], fdate);
                        task.CreateUser = dr["createuser"].ToString();
                        task.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        task.ChangeUser = dr["changeuser"].ToString();
                        task.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        return task;
                    }
                }
            }
        }


        /// <summary>
        /// Mirror of GetPreviousTask: the smallest step above the given task's step, with the same
        /// database and target language.
        /// </summary>
        public Task GetNextTask(Guid taskid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select *, t4.language_full as targetlanguage from tbl_tasks t1 left join tbl_taskdefinitions t2 on t1.taskdefinitionid=t2.id " +
                    "left join tbl_languages t4 on t1.targetlanguageid=t4.id where t2.taskstep=(select min(taskstep) from tbl_tasks t5 left join tbl_taskdefinitions t6 on t6.id=t5.taskdefinitionid where taskstep>" +
                    "(select taskstep from tbl_tasks left join tbl_taskdefinitions on tbl_taskdefinitions.id=taskdefinitionid where tbl_tasks.id=:id)" +
                    " and t5.databaseid=(select databaseid from tbl_tasks where id=:id) and t5.targetlanguageid=(select targetlanguageid from tbl_tasks where id=:id)" +
                    ") and t1.databaseid=(select databaseid from tbl_tasks where id=:id) and t1.targetlanguageid=(select targetlanguageid from tbl_tasks where id=:id);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, taskid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.HasRows)
                    {
                        return null;
                    }
                    else
                    {
                        dr.Read();
                        DateTime? sdate = null;
                        if (!(dr["startdate"] is DBNull))
                            sdate = Convert.ToDateTime(dr["startdate"]);
                        DateTime? fdate = null;
                        if (!(dr["finishdate"] is DBNull))
                            fdate = Convert.ToDateTime(dr["finishdate"]);
                        Task task = new Task((Guid)dr["id"], (Guid)dr["projectid"], (Guid)dr["databaseid"], (Guid)dr["taskdefinitionid"],
                            dr["taskname"].ToString(), (TaskType)Convert.ToInt32(dr["taskstep"]), (Guid)dr["targetlanguageid"],
                            dr["targetlanguage"].ToString(), Convert.ToInt32(dr["text_n_total"]), Convert.ToInt32(dr["text_n_done"]),
                            (TaskState)Enum.Parse(typeof(TaskState), dr["taskstate"].ToString(), true), sdate,
                            (double)dr["duration"], fdate);
                        task.CreateUser = dr["createuser"].ToString();
                        task.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        task.ChangeUser = dr["changeuser"].ToString();
                        task.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        return task;
                    }
                }
            }
        }


        /// <summary>
        /// Sets the task's state in a transaction; with openfollowingtasks it walks the later steps
        /// through GetNextTask and sets every Finished one back to NotFinished. The walk reads
        /// through separate connections, outside the transaction. Unlike most methods here, errors
        /// are rethrown after the rollback.
        /// </summary>
        public void UpdateTaskState(Guid taskid, TaskState newstate, bool openfollowingtasks)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    // The given task is always changed first, whatever its current state.
                    UpdateTaskStateInternal(taskid, newstate, action);
                    // if the task was taken back to open mode
                    // also the following finished tasks are taken back to open mode
                    if (openfollowingtasks)
                    {
                        // Loaded only to start the walk; GetTask opens its own connection.
                        Task t = GetTask(taskid);
                        // Each step moves to the next higher step of the same database and
                        // language until none is left; the loop ends when GetNextTask returns
                        // null.
                        while ((t = GetNextTask(t.Id)) != null)
                        {
                            // Tasks at later steps that are not Finished are passed over
                            // unchanged.
                            if (t.TaskState == TaskState.Finished)
                                UpdateTaskStateInternal(t.Id, TaskState.NotFinished, action);
                        }
                    }
                    action.Commit();
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("UpdateTaskState failed: " + ex.ToString());
                    // Rethrown after the rollback, so the caller sees the original exception.
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates the state and change stamps on the caller's transaction; only Finished also
        /// stamps finishdate with the current time.
        /// </summary>
        private void UpdateTaskStateInternal(Guid taskid, TaskState newstate, DbTransaction action)
        {
            DbCommand cmd;
            if (newstate == TaskState.Finished)
            {
                cmd = m_dbfactory.CreateCommand(action,
                "update tbl_tasks set (taskstate, finishdate, changeuser, changedate)=(:taskstate, :finishdate, :changeuser, :changedate) where id=:id;");
                // Any other state leaves the stored finishdate as it was, so reopening keeps the
                // old date.
                cmd.Parameters.Add(m_dbfactory.CreateParameter("finishdate", DbType.DateTime, DateTime.Now));
            }
            else
            {
                cmd = m_dbfactory.CreateCommand(action,
                "update tbl_tasks set (taskstate, changeuser, changedate)=(:taskstate, :changeuser, :changedate) where id=:id;");
            }
            // The state is stored as the enum name, e.g. NotFinished, which the readers parse back
            // and GetNumberOfTasks compares against.
            cmd.Parameters.Add(m_dbfactory.CreateParameter("taskstate", DbType.String, newstate.ToString()));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, taskid));
            cmd.ExecuteNonQuery();
        }


        /// <summary>
        /// All tasks across projects; the default order is project, database name and step. The
        /// custom-sort query also joins tbl_projects as t6, so project columns can be used in the
        /// expression.
        /// </summary>
        public List<Task> GetTasks(string sortExpression)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Task> tasks = new List<Task>();
                DbCommand cmd;
                if (sortExpression == "" || !IsValidSortExpression(sortExpression))
                {
                    cmd = m_dbfactory.CreateCommand(conn,
                        "select *, t4.language_full as targetlanguage from tbl_tasks t1 left join tbl_taskdefinitions t2 on t1.taskdefinitionid=t2.id left join tbl_languages t4 on t1.targetlanguageid=t4.id left join tbl_databases t5 on t1.databaseid=t5.id order by t1.projectid,t5.databasename,t2.taskstep;");
                }
                else
                {
                    cmd = m_dbfactory.CreateCommand(conn,
                        "select *, t4.language_full as targetlanguage from tbl_tasks t1 left join tbl_taskdefinitions t2 on t1.taskdefinitionid=t2.id left join tbl_languages t4 on t1.targetlanguageid=t4.id left join tbl_databases t5 on t1.databaseid=t5.id left join tbl_projects t6 on t1.projectid=t6.id order by " + sortExpression);
                }

                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        DateTime? sdate = null;
                        if (!(dr["startdate"] is DBNull))
                            sdate = Convert.ToDateTime(dr["startdate"]);
                        DateTime? fdate = null;
                        if (!(dr["finishdate"] is DBNull))
                            fdate = Convert.ToDateTime(dr["finishdate"]);
                        Task task = new Task((Guid)dr["id"], (Guid)dr["projectid"], (Guid)dr["databaseid"], (Guid)dr["taskdefinitionid"],
                            dr["taskname"].ToString(), (TaskType)Convert.ToInt32(dr["taskstep"]), (Guid)dr["targetlanguageid"],
                            dr["targetlanguage"].ToString(), Convert.ToInt32(dr["text_n_total"]), Convert.ToInt32(dr["text_n_done"]),
                            (TaskState)Enum.Parse(typeof(TaskState), dr["taskstate"].ToString(), true), sdate,
                            (double)dr["duration"], fdate);
                        task.CreateUser = dr["createuser"].ToString();
                        task.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        task.ChangeUser = dr["changeuser"].ToString();
                        task.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        tasks.Add(task);
                    }
                }
                return tasks;
            }
        }


        /// <summary>
        /// Counts the tasks of a project, optionally only those stored as Finished.
        /// </summary>
        public int GetNumberOfTasks(Guid projectid, bool onlyfinished)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd;

                if (onlyfinished)
                {
                    // The literal comes from the enum name, not from input, and matches the text
                    // UpdateTaskStateInternal writes.
                    cmd = m_dbfactory.CreateCommand(conn,
                        String.Format("select count(*) from tbl_tasks where projectid=:projectid and taskstate='{0}';", TaskState.Finished.ToString()));
                }
                else
                {
                    cmd = m_dbfactory.CreateCommand(conn,
                        "select count(*) from tbl_tasks where projectid=:projectid;");
                }
                cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, projectid));
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }


        /// <summary>
        /// All task definitions in id order; taskstep is the number that orders tasks within a
        /// chain.
        /// </summary>
        public List<TaskDefinition> GetTaskDefinitions()
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<TaskDefinition> taskdefs = new List<TaskDefinition>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_taskdefinitions order by id;");
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // taskstep is converted with Convert.ToInt32, so it must not be NULL.
                        TaskDefinition taskdef = new TaskDefinition((Guid)dr["id"], dr["taskname"].ToString(), dr["taskdescription"].ToString(), Convert.ToInt32(dr["taskstep"]));
                        taskdef.CreateUser = dr["createuser"].ToString();
                        taskdef.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        taskdef.ChangeUser = dr["changeuser"].ToString();
                        taskdef.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        taskdefs.Add(taskdef);
                    }
                }
                return taskdefs;
            }
        }


        public TaskDefinition GetTaskDefinition(Guid id)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_taskdefinitions where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, id));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // Returns null when no definition has the id.
                        TaskDefinition taskdef = new TaskDefinition((Guid)dr["id"], dr["taskname"].ToString(), dr["taskdescription"].ToString(), Convert.ToInt32(dr["taskstep"]));
                        taskdef.CreateUser = dr["createuser"].ToString();
                        taskdef.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        taskdef.ChangeUser = dr["changeuser"].ToString();
                        taskdef.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        return taskdef;
                    }
                    else return null;
                }
            }
        }


        /// <summary>
        /// All templates in id order.
        /// </summary>
        public List<Template> GetTemplates()
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Template> templates = new List<Template>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_templates order by id;");
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Template template = new Template((Guid)dr["id"], dr["templatename"].ToString(), dr["templatedescription"].ToString());
                        template.CreateUser = dr["createuser"].ToString();
                        template.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        template.ChangeUser = dr["changeuser"].ToString();
                        template.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        templates.Add(template);
                    }
                }
                return templates;
            }
        }


        public List<TemplateTask> GetTemplateTasks(Guid templateid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<TemplateTask> tasks = new List<TemplateTask>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select *,tbl_taskdefinitions.taskname from tbl_templatetasks left join tbl_taskdefinitions on tbl_templatetasks.taskdefinitionid=tbl_taskdefinitions.id where tbl_templatetasks.templateid=:id order by tbl_taskdefinitions.taskstep;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, templateid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        TemplateTask tt = new TemplateTask((Guid)dr["id"], (Guid)dr["taskdefinitionid"], dr["taskname"].ToString(), Convert.ToDouble(dr["taskduration"]));
                        tt.CreateUser = dr["createuser"].ToString();
                        tt.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        tt.ChangeUser = dr["changeuser"].ToString();
                        tt.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        tasks.Add(tt);
                    }
                }
                return tasks;
            }
        }


        /// <summary>
        /// Shared roles linked to the template task; per-user $ roles are excluded. Only the eight
        /// content rights are read, from the role's default_ columns; AddProject copies them into
        /// tbl_taskroles.
        /// </summary>
        public List<Role> GetTemplateTaskRoles(Guid templatetaskid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Role> roles = new List<Role>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select tbl_roles.*,tbl_templatetaskroles.* " +
                    "from tbl_templatetaskroles, tbl_roles " +
                    "where tbl_templatetaskroles.templatetaskid=:templatetaskid " +
                    "  and tbl_templatetaskroles.roleid=tbl_roles.id " +
                    "  and not tbl_roles.rolename like '$%';");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("templatetaskid", DbType.Guid, templatetaskid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Role role = new Role((Guid)dr["id"], dr["rolename"].ToString(), dr["description"].ToString());
                        role.TransR = ConvertToBoolean(dr["default_translation_r"]);
                        role.TransW = ConvertToBoolean(dr["default_translation_w"]);
                        role.TermR = ConvertToBoolean(dr["default_term_r"]);
                        role.TermW = ConvertToBoolean(dr["default_term_w"]);
                        role.TmR = ConvertToBoolean(dr["default_tm_r"]);
                        role.TmW = ConvertToBoolean(dr["default_tm_w"]);
                        role.StateR = ConvertToBoolean(dr["default_state_r"]);
                        role.StateW = ConvertToBoolean(dr["default_state_w"]);
                        role.CreateUser = dr["createuser"].ToString();
                        role.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        role.ChangeUser = dr["changeuser"].ToString();
                        role.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        roles.Add(role);
                    }
                }
                return roles;
            }
        }


        /// <summary>
        /// Returns false without any change when the link already exists; otherwise inserts it and
        /// returns true. The check and insert share one connection but no transaction.
        /// </summary>
        public bool AddTemplateTaskRole(Guid templatetaskid, Guid roleid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn, "select exists(select 1 from tbl_templatetaskroles where templatetaskid=:taskid and roleid=:roleid);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, templatetaskid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, roleid));
                if (Convert.ToBoolean(cmd.ExecuteScalar()))
                    return false;

                cmd = m_dbfactory.CreateCommand(conn,
                    "insert into tbl_templatetaskroles(templatetaskid, roleid, createuser, createdate, changeuser, changedate) values(:taskid, :roleid, :createuser, :createdate, :changeuser, :changedate);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, templatetaskid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, roleid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.ExecuteNonQuery();
                return true;
            }
        }


        public void DeleteTemplateTaskRole(Guid templatetaskid, Guid roleid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "delete from tbl_templatetaskroles where templatetaskid=:taskid and roleid=:roleid;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, templatetaskid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("roleid", DbType.Guid, roleid));
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Always true; the new id is left to the database and is not returned.
        /// </summary>
        public bool CreateTemplate(string name, string description)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "insert into tbl_templates(templatename, templatedescription, createuser, createdate, changeuser, changedate) " +
                    "values (:name, :desc, :createuser, :createdate, :changeuser, :changedate);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("name", DbType.String, name));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("desc", DbType.String, description));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.ExecuteNonQuery();
                return true;
            }
        }


        /// <summary>
        /// A template may hold each task definition only once: an existing pair returns false
        /// without inserting.
        /// </summary>
        public bool CreateTemplateTask(Guid templateid, Guid taskdefinitionid, double duration)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // check if that task already exists
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select count(*) from tbl_templatetasks where templateid=:templateid and taskdefinitionid=:taskid;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("templateid", DbType.Guid, templateid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, taskdefinitionid));
                // Any count above 0 means the pair exists.
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                {
                    return false;
                }

                cmd = m_dbfactory.CreateCommand(conn,
                    "insert into tbl_templatetasks(templateid, taskdefinitionid, taskduration, createuser, createdate, changeuser, changedate) " +
                    "values(:templateid, :taskid, :duration, :createuser, :createdate, :changeuser, :changedate);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("templateid", DbType.Guid, templateid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, taskdefinitionid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("duration", DbType.Double, duration));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.ExecuteNonQuery();
                return true;
            }
        }


        /// <summary>
        /// Writes name and description by id; always true, errors propagate.
        /// </summary>
        public bool UpdateTemplate(Template template)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "update tbl_templates set(templatename, templatedescription, changeuser, changedate) = (:name, :desc, :changeuser, :changedate) where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("name", DbType.String, template.Name));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("desc", DbType.String, template.Description));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, template.Id));
                cmd.ExecuteNonQuery();
                return true;
            }
        }


        /// <summary>
        /// The task definition may be changed too, which can move the task to another step order.
        /// </summary>
        public bool UpdateTemplateTask(TemplateTask task)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "update tbl_templatetasks set(taskdefinitionid, taskduration, changeuser, changedate) = (:taskid, :duration, :changeuser, :changedate) where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, task.TaskDefinitionId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("duration", DbType.Double, task.TaskDuration));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, task.Id));
                cmd.ExecuteNonQuery();
                return true;
            }
        }


        /// <summary>
        /// Deletes the template's task-role links through a DELETE ... USING join on
        /// tbl_templatetasks, then its tasks, then the template, in this order so no link refers to
        /// a removed task. One transaction; false after a rollback.
        /// </summary>
        public bool DeleteTemplate(Template template)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    DbCommand cmd = m_dbfactory.CreateCommand(action,
                        "delete from tbl_templatetaskroles using tbl_templatetasks " +
                        " where templatetaskid=tbl_templatetasks.id" +
                        " and tbl_templatetasks.templateid=:id;" +
                        "delete from tbl_templatetasks where templateid=:id;" +
                        "delete from tbl_templates where id=:id;");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, template.Id));
                    cmd.ExecuteNonQuery();
                    action.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("DeleteTemplate() Exception:" + ex.ToString());
                    return false;
                }
            }
        }


        /// <summary>
        /// Deletes the task's role links and then the task as one multi-statement command without a
        /// transaction; always true, errors propagate.
        /// </summary>
        public bool DeleteTemplateTask(TemplateTask task)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "delete from tbl_templatetaskroles where templatetaskid=:id;" +
                    "delete from tbl_templatetasks where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, task.Id));
                cmd.ExecuteNonQuery();
                return true;
            }
        }


        /// <summary>
        /// All languages in id order.
        /// </summary>
        public List<Language> GetLanguages()
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Language> lang = new List<Language>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_languages order by id;");
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Language l = new Language((Guid)dr["id"], dr["language_iso"].ToString(), dr["language_full"].ToString());
                        l.CreateUser = dr["createuser"].ToString();
                        l.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        l.ChangeUser = dr["changeuser"].ToString();
                        l.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        lang.Add(l);
                    }
                }
                return lang;
            }
        }


        /// <summary>
        /// Returns null when no language has the id.
        /// </summary>
        public Language GetLanguage(Guid langid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_languages where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, langid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        Language l = new Language((Guid)dr["id"], dr["language_iso"].ToString(), dr["language_full"].ToString());
                        l.CreateUser = dr["createuser"].ToString();
                        l.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        l.ChangeUser = dr["changeuser"].ToString();
                        l.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        return l;
                    }
                    else
                        return null;
                }
            }
        }


        /// <summary>
        /// Deletes by id only; pairs and tasks that refer to the language are not touched here.
        /// </summary>
        public void DeleteLanguage(Language lang)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "delete from tbl_languages where id=:id;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, lang.Id));
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// The id is left to the database and is not written back to the object.
        /// </summary>
        public void AddLanguage(Language language)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "insert into tbl_languages(language_iso, language_full, createuser, createdate, changeuser, changedate) values(:langiso, :langfull, :createuser, :createdate, :changeuser, :changedate);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("langiso", DbType.String, language.LanguageISO));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("langfull", DbType.String, language.LanguageFull));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Writes every stored field of the task, including state, text counts and dates; always
        /// true, errors propagate.
        /// </summary>
        public bool UpdateTask(Task task)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "update tbl_tasks set (taskdefinitionid, targetlanguageid, databaseid, taskstate, text_n_total, text_n_done, startdate, duration, finishdate, changeuser, changedate) = " +
                    "(:taskdefinitionid, :tgtlangid, :dbid, :taskstate, :text_n_total, :text_n_done, :startdate, :duration, :finishdate, :changeuser, :changedate) where id=:taskid;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskdefinitionid", DbType.Guid, task.TaskDefinitionId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtlangid", DbType.Guid, task.TargetLanguageId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("dbid", DbType.Guid, task.DatabaseId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskstate", DbType.String, task.TaskState.ToString()));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("text_n_total", DbType.Int32, task.TextNTotal));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("text_n_done", DbType.Int32, task.TextNDone));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("startdate", DbType.DateTime, task.StartDate));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("duration", DbType.Double, task.Duration));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("finishdate", DbType.DateTime, task.FinishDate));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, task.Id));
                cmd.ExecuteNonQuery();
                return true;
            }
        }


        /// <summary>
        /// Writes only the definition, target language, database and duration, leaving state, text
        /// counts and dates as stored.
        /// </summary>
        public bool UpdateTaskEditsOnly(Task task)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "update tbl_tasks set (taskdefinitionid, targetlanguageid, databaseid, duration, changeuser, changedate) = (:taskdefinitionid, :tgtlangid, :databaseid, :duration, :changeuser, :changedate) where id=:taskid;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskdefinitionid", DbType.Guid, task.TaskDefinitionId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtlangid", DbType.Guid, task.TargetLanguageId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("databaseid", DbType.Guid, task.DatabaseId));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("duration", DbType.Double, task.Duration));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changeuser", DbType.String, m_currentusername));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, task.Id));
                cmd.ExecuteNonQuery();
                return true;
            }
        }


        /// <summary>
        /// Deletes the project and its tasks, database rows and project-role rows in one
        /// transaction with one multi-statement command; false after a rollback.
        /// </summary>
        public bool DeleteProject(Project project)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    DbCommand cmd = m_dbfactory.CreateCommand(action,
                        "delete from tbl_projects where id=:id;" +
                        "delete from tbl_tasks where projectid=:id;" +
                        "delete from tbl_databases where projectid=:id;" +
                        "delete from tbl_projectroles where projectid=:id;");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, project.Id));
                    cmd.ExecuteNonQuery();
                    action.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("DeleteProject() Exception:" + ex.ToString());
                    return false;
                }
            }
        }


        /// <summary>
        /// Deletes the task and its role rows in one transaction; false after a rollback.
        /// </summary>
        public bool DeleteTask(Task task)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbTransaction action = conn.BeginTransaction();
                try
                {
                    DbCommand cmd = m_dbfactory.CreateCommand(action,
                        "delete from tbl_tasks where id=:id;" +
                        "delete from tbl_taskroles where taskid=:id;");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, task.Id));
                    cmd.ExecuteNonQuery();
                    action.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    action.Rollback();
                    Log("DeleteTask() Exception:" + ex.ToString());
                    return false;
                }
            }
        }


        public List<Role> GetTaskRoles(Guid taskid)
        {
            // Shared roles only; per-user $ roles are left out.
            return GetTaskRoles(taskid, false);
        }


        /// <summary>
        /// The content rights come from the tbl_taskroles row, while name and description come from
        /// the role; the id is read from the link column roleid. With includeuserroles the $ roles
        /// are kept with their prefix.
        /// </summary>
        public List<Role> GetTaskRoles(Guid taskid, bool includeuserroles)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Role> roles = new List<Role>();
                DbCommand cmd;
                if (includeuserroles)
                    cmd = m_dbfactory.CreateCommand(conn,
                        "select * from tbl_taskroles t1 left join tbl_roles t2 on t2.id=t1.roleid where t1.taskid=:taskid order by t1.roleid;");
                else
                    cmd = m_dbfactory.CreateCommand(conn,
                        "select * from tbl_taskroles t1 left join tbl_roles t2 on t2.id=t1.roleid where t1.taskid=:taskid and not t2.rolename like '$%' order by t1.roleid;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, taskid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Role r = new Role((Guid)dr["roleid"], dr["rolename"].ToString(), dr["description"].ToString());
                        // Marks the role as read in the context of this task.
                        r.TaskId = taskid;
                        r.TransR = ConvertToBoolean(dr["translation_r"]);
                        r.TransW = ConvertToBoolean(dr["translation_w"]);
                        r.TermR = ConvertToBoolean(dr["term_r"]);
                        r.TermW = ConvertToBoolean(dr["term_w"]);
                        r.TmR = ConvertToBoolean(dr["tm_r"]);
                        r.TmW = ConvertToBoolean(dr["tm_w"]);
                        r.StateR = ConvertToBoolean(dr["state_r"]);
                        r.StateW = ConvertToBoolean(dr["state_w"]);
                        r.CreateUser = dr["createuser"].ToString();
                        r.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        r.ChangeUser = dr["changeuser"].ToString();
                        r.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        roles.Add(r);
                    }
                }
                return roles;
            }
        }


        /// <summary>
        /// True for the admin account. Otherwise true when any of the user's roles, own or
        /// assigned, or any base role of them, is attached to the task; per-user $ roles count as
        /// well.
        /// </summary>
        public bool IsUserAssignedToTask(Guid userid, Guid taskid)
        {
            User u = GetUser(userid);
            if (u.UserName == "admin")
            {
                return true;
            }

            // first get all roles of user
            List<Role> roles = GetRolesForUserAll(userid);
            // and all roles for this task
            List<Role> taskroles = GetTaskRoles(taskid, true);
            // is one user role in one of these task or base roles
            foreach (Role r in roles)
            {
                // Starts the walk at the role itself before moving to its bases.
                Role t = r;
                while (t != null)
                {
                    if (IsInRoleList(t, taskroles))
                    {
                        return true;
                    }
                    // GetRole returns null when no role has the id, so the walk ends once the base
                    // id is empty.
                    t = GetRole(t.BaseRoleId, Guid.Empty, Guid.Empty);
                }
            }
            return false;
        }


        /// <summary>
        /// Compares ids only; an empty list gives false.
        /// </summary>
        private bool IsInRoleList(Role role, List<Role> roles)
        {
            foreach (Role r in roles)
            {
                if (role.Id == r.Id)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Per-user $ roles attached to the task, with the prefix removed; their content rights
        /// come from tbl_taskroles.
        /// </summary>
        public List<Role> GetTaskUsers(Guid taskid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                List<Role> roles = new List<Role>();
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select * from tbl_taskroles t1 left join tbl_roles t2 on t2.id=t1.roleid where t1.taskid=:taskid and t2.rolename like '$%' order by t1.roleid;");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("taskid", DbType.Guid, taskid));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Role r = new Role((Guid)dr["roleid"], dr["rolename"].ToString().Remove(0, 1),
                            dr["description"].ToString());
                        r.TaskId = taskid;
                        r.TransR = ConvertToBoolean(dr["translation_r"]);
                        r.TransW = ConvertToBoolean(dr["translation_w"]);
                        r.TermR = ConvertToBoolean(dr["term_r"]);
                        r.TermW = ConvertToBoolean(dr["term_w"]);
                        r.TmR = ConvertToBoolean(dr["tm_r"]);
                        r.TmW = ConvertToBoolean(dr["tm_w"]);
                        r.StateR = ConvertToBoolean(dr["state_r"]);
                        r.StateW = ConvertToBoolean(dr["state_w"]);
                        r.CreateUser = dr["createuser"].ToString();
                        r.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        r.ChangeUser = dr["changeuser"].ToString();
                        r.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        roles.Add(r);
                    }
                }
                return roles;
            }
        }


        /// <summary>
        /// True when the project has at least one task on that database.
        /// </summary>
        public bool HasProjectTasksDatabase(Guid projectid, Guid dbid)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select exists (select 1 from tbl_tasks where projectid=:projectid and databaseid=:dbid);");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("projectid", DbType.Guid, projectid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("dbid", DbType.Guid, dbid));
                return Convert.ToBoolean(cmd.ExecuteScalar());
            }
        }


        private DateTime AddWorkDays(DateTime taskstart, int days)
        {
            DateTime ret = taskstart;
            for (int i = 0; i < days; i++)
            {
                if (ret.DayOfWeek == DayOfWeek.Friday)
                {
                    ret = ret.AddDays(3);
                }
                else if (ret.DayOfWeek == DayOfWeek.Saturday)
                {
                    ret = ret.AddDays(3);
                }
                else if (ret.DayOfWeek == DayOfWeek.Sunday)
                {
                    ret = ret.AddDays(2);
                }
                else
                {
                    ret = ret.AddDays(1);
                }
            }
            return ret;
        }


        /// <summary>
        /// An empty string stays empty; otherwise the text is parsed with the current culture and
        /// formatted through ExtDateTime with the invariant culture.
        /// </summary>
        public static string ConvertToInvariantDateTimeString(string dt)
        {
            if (dt == "") return "";
            DateTime date = Convert.ToDateTime(dt);
            return ExtDateTime.ToString(date, Cul.InvariantCulture);
        }

        /// <summary>
        /// An empty string gives null, e.g. an unset start date; other text is parsed with the
        /// current culture, and a null string gives DateTime.MinValue through Convert.ToDateTime.
        /// </summary>
        public static DateTime? ConvertToInvariantDateTime(string dt)
        {
            if (dt == "") return null;
            return Convert.ToDateTime(dt);
        }


        /// <summary>
        /// DBNull becomes null, meaning the right is not set; this is what lets project, task and
        /// base-role values fall through in CombineInheritRights.
        /// </summary>
        private static bool? ConvertToBoolean(object value)
        {
            if (value is DBNull) return null;
            return Convert.ToBoolean(value);
        }


        private Guid GetUserId(string username)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select id from tbl_users where username=:username");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("username", DbType.String, username));
                // ExecuteScalar returns null when no row matches, which is not a Guid, so an
                // unknown name gives an empty id; the callers test for that value.
                object o = cmd.ExecuteScalar();
                if (o is Guid)
                    return (Guid)o;
                else
                    return Guid.Empty;
            }
        }


        private Guid GetRoleId(string rolename)
        {
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn,
                    "select id from tbl_roles where rolename=:rolename");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("rolename", DbType.String, rolename));
                // Role names are matched exactly, so a per-user role must be given with its $
                // prefix.
                object o = cmd.ExecuteScalar();
                if (o is Guid)
                    return (Guid)o;
                else
                    return Guid.Empty;
            }
        }


        /// <summary>
        /// NULL links, such as a role without a base role, become an empty id; any other value that
        /// is not a Guid throws.
        /// </summary>
        private static Guid ToGuid(object o)
        {
            if (o == null || o is DBNull)
            {
                return Guid.Empty;
            }
            else if (o is Guid)
                return (Guid)o;
            else
                throw new ArgumentException("Invalid conversion to Guid");
        }


        public static bool IsAllowed(bool? b)
        {
            // An unset right counts as denied: null gives false.
            if (b == null)
                return false;
            else
                return (bool)b;
        }


        /// <summary>
        /// German display texts for the four known states; any other value gives the fallback text.
        /// </summary>
        public string GetStatusText(TaskState taskstate)
        {
            switch (taskstate)
            {
                case TaskState.Finished:
                    return "Abgeschlossen";
                case TaskState.NotFinished:
                    return "Offen";
                case TaskState.Problem:
                    return "Frage";
                case TaskState.ProblemSolved:
                    return "Frage beantwortet";
            }
            return "unbekannt";
        }
    }
}
#pragma warning restore 3001
