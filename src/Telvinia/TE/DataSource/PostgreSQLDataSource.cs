/*
 * Brings a PostgreSQL translation project database up to schema version 14, using a factory built
 * from the master server's connection data. UpgradeDatabase reads the stored version from tbl_info
 * and picks the switch case for that version. That case calls every UpgradeToVersionN step from
 * the next version up to 14, in ascending order, on one shared DbTransaction. Each step either
 * issues DDL and data fixes directly or reads a whole SQL script from the SQLCreateDB or
 * SQLUpdateScripts directory and runs it as one command. tbl_info.version is rewritten and
 * committed only after the last step; any exception rolls the whole chain back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Telvinia.Data;
using Telvinia.DbFactory;
using Telvinia.Globalization;
using Telvinia.IO.Stream;

using Telvinia.TE.Components;
using Telvinia.TE.Forms;
using Telvinia.TE.XML;

using Telvinia.Spreadsheet;

namespace Telvinia.TE.DataSource
{
	/// <summary>
	/// the PostgreSQLDataSource class is <code>IDataSource</code> for PostgreSQL databases.
	/// </summary>
	public partial class PostgreSQLDataSource : IDbDataSource
	{
		public override event UpdateDataHandler UpdateData;

		/// <summary>
		/// Names two tables that take part in revision handling; this list is not read by the
		/// upgrade code here.
		/// </summary>
		List<string> RevisionTables = new List<string> { "tbl_column_definitions", Definitions.TABLE_CONTEXTINFORMATION };
		#region Constants

		/// <summary>
		/// The schema version this class writes to tbl_info after an upgrade and reports through
		/// LatestVersion. Raising it needs a new UpgradeToVersionN method, a new switch case, and a
		/// call to that method appended to every earlier case, or older databases will skip the new
		/// step.
		/// </summary>
		private const int CURRENT_DB_VERSION = 14;

		/// <summary>
		/// Format for the displayed file name: database name, then the server and port. The
		/// constructor builds the same shape by concatenation.
		/// </summary>
		public const string S_FILE_STRING = "{0}@{1}";

		/// <summary>
		/// Directory of the scripts that create a new project database. Upgrades 5, 6, 8 and 12
		/// reuse single scripts from it to recreate tables, functions and triggers in their current
		/// form.
		/// </summary>
		private const string S_SCRIPT_DIR = "SQLCreateDB";
		public const string S_SCRIPT_TERMINOLOGY_DIR = "SQLCreateDBTerm";
		public const string S_SCRIPT_TRANSLATIONMEMORY_DIR = "SQLCreateDBTranslationMemory";
		/// <summary>
		/// Directory of the one-off scripts named after the versions they move between, used by
		/// upgrades 2, 3, 4, 12 and 13.
		/// </summary>
		public const string S_SCRIPT_UPDATE_DIR = "SQLUpdateScripts";
		#endregion

		#region Private Members

        private int m_pid;
		private System.Threading.Thread m_threadpoll = null;
		private bool m_PollStop = false;

		private PostgresDBContextInformation m_contextinfo = null;

		private Dictionary<string, string> m_translationcoldefs = null;

		#endregion

        int _progresscount, _currentprogress;
        /// <summary>
        /// Runs the whole upgrade on one connection and one transaction, so either every step from
        /// the stored version to CURRENT_DB_VERSION is applied or none is. Because PostgreSQL runs
        /// schema changes inside transactions, a failure in a late step also undoes the tables and
        /// columns added by earlier steps in the same run.
        /// </summary>
        public override void UpgradeDatabase()
        {
            // Stays -1 when the version query returns no row or a value that is not a boxed int,
            // which selects the same full chain as version 0.
            int version = -1;
            using (DbConnection con = this.m_dbfactory.OpenConnection(false))
            {
                // Every step below receives this transaction, and each command must be created on
                // it to run inside the same unit of work.
                DbTransaction transaction = con.BeginTransaction();

                try
                {
                    DbCommand command = this.m_dbfactory.CreateCommand(transaction, "select version from tbl_info");
                    object objversion = command.ExecuteScalar();


                    // Only an int result is accepted; a null column or an empty table leaves
                    // version at -1.
                    if (objversion is int)
                    {
                        version = Convert.ToInt32(objversion);
                    }



                    // Each case runs every step above the stored version in ascending order,
                    // because each step assumes the schema left by the one before it. For example,
                    // a database at version 9 runs steps 10 through 14, then has its version set
                    // to 14. A database at 14 runs nothing, and any other value, such as 15 or -2,
                    // throws before anything changes.
                    switch (version)
                    {
                        // An unreadable version is treated like version 0, so the full chain runs
                        // starting with the step that adds the version column.
                        case -1:
                            // version  unclear
                            this.UpgradeToVersion1(transaction);
                            this.UpgradeToVersion2(transaction);
                            this.UpgradeToVersion3(transaction);
                            this.UpgradeToVersion4(transaction);
                            this.UpgradeToVersion5(transaction);
                            this.UpgradeToVersion6(transaction);
                            this.UpgradeToVersion7(transaction);
                            this.UpgradeToVersion8(transaction);
                            this.UpgradeToVersion9(transaction);
                            this.UpgradeToVersion10(transaction);
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 0:

                            // upgrade from version 0 to 1
                            this.UpgradeToVersion1(transaction);
                            this.UpgradeToVersion2(transaction);
                            this.UpgradeToVersion3(transaction);
                            this.UpgradeToVersion4(transaction);
                            this.UpgradeToVersion5(transaction);
                            this.UpgradeToVersion6(transaction);
                            this.UpgradeToVersion7(transaction);
                            this.UpgradeToVersion8(transaction);
                            this.UpgradeToVersion9(transaction);
                            this.UpgradeToVersion10(transaction);
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 1:
                            // upgrade from version 1 to 2
                            this.UpgradeToVersion2(transaction);
                            this.UpgradeToVersion3(transaction);
                            this.UpgradeToVersion4(transaction);
                            this.UpgradeToVersion5(transaction);
                            this.UpgradeToVersion6(transaction);
                            this.UpgradeToVersion7(transaction);
                            this.UpgradeToVersion8(transaction);
                            this.UpgradeToVersion9(transaction);
                            this.UpgradeToVersion10(transaction);
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 2:
                            // upgrade from version 2 to 3
                            this.UpgradeToVersion3(transaction);
                            this.UpgradeToVersion4(transaction);
                            this.UpgradeToVersion5(transaction);
                            this.UpgradeToVersion6(transaction);
                            this.UpgradeToVersion7(transaction);
                            this.UpgradeToVersion8(transaction);
                            this.UpgradeToVersion9(transaction);
                            this.UpgradeToVersion10(transaction);
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 3:
                            // upgrade from version 3 to 4
                            this.UpgradeToVersion4(transaction);
                            this.UpgradeToVersion5(transaction);
                            this.UpgradeToVersion6(transaction);
                            this.UpgradeToVersion7(transaction);
                            this.UpgradeToVersion8(transaction);
                            this.UpgradeToVersion9(transaction);
                            this.UpgradeToVersion10(transaction);
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 4:
                            // upgrade from version 4 to 5
                            this.UpgradeToVersion5(transaction);
                            this.UpgradeToVersion6(transaction);
                            this.UpgradeToVersion7(transaction);
                            this.UpgradeToVersion8(transaction);
                            this.UpgradeToVersion9(transaction);
                            this.UpgradeToVersion10(transaction);
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 5:
                            // upgrade from version 5 to 6
                            this.UpgradeToVersion6(transaction);
                            this.UpgradeToVersion7(transaction);
                            this.UpgradeToVersion8(transaction);
                            this.UpgradeToVersion9(transaction);
                            this.UpgradeToVersion10(transaction);
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 6:
                            this.UpgradeToVersion7(transaction);
                            this.UpgradeToVersion8(transaction);this.UpgradeToVersion9(transaction);
                            this.UpgradeToVersion10(transaction);
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 7:
                            this.UpgradeToVersion8(transaction);this.UpgradeToVersion9(transaction);
                            this.UpgradeToVersion10(transaction);
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 8:
                            this.UpgradeToVersion9(transaction);
                            this.UpgradeToVersion10(transaction);
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 9:
                            this.UpgradeToVersion10(transaction);
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 10:
                            this.UpgradeToVersion11(transaction);
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 11:
                            this.UpgradeToVersion12(transaction);
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 12:
                            this.UpgradeToVersion13(transaction);
                            this.UpgradeToVersion14(transaction);
                            break;
                        case 13:
                            this.UpgradeToVersion14(transaction);
                            break;
                        // Already current: no step runs, but the version row is still rewritten
                        // and the empty transaction committed below.
                        case 14:
                            //current version doesn't do anything
                            break;
                        // A database newer than this code, or one with a negative version other
                        // than -1, is refused instead of being guessed at; the catch below rolls
                        // back and wraps this exception.
                        default:
                            // Unknown database version
                            throw new DataSourceException("Database upgrade failed. Unknown database version or version newer.");
                    }
                    // Written only after every step has succeeded, so tbl_info never claims a
                    // version whose steps did not all run. Version 14 is written even when the
                    // database was already at 14.
                    command = this.m_dbfactory.CreateCommand(transaction, "update tbl_info set version=" + PostgreSQLDataSource.CURRENT_DB_VERSION);
                    command.ExecuteNonQuery();
                    // Commit is the last statement in the try block; any exception thrown before
                    // it reaches the rollback below.
                    transaction.Commit();


                }
                catch (Exception ex)
                {
                    // Undoes every step of this run, then rethrows with the original exception as
                    // the inner exception. A step's own DataSourceException, such as a missing
                    // script, therefore arrives wrapped in this more general one.
                    transaction.Rollback();
                    throw new DataSourceException("Database upgrade failed.", ex);
                }

            }
        }

        /// <summary>
        /// Adds the version column and, if tbl_info has no row at all, creates the default project
        /// properties through the transaction's connection so that the final update in
        /// UpgradeDatabase has a row to write.
        /// </summary>
        private void UpgradeToVersion1(DbTransaction action)
        {
            // Add version column
            DbCommand command = this.m_dbfactory.CreateCommand(action, "alter table tbl_info add version integer");
            command.ExecuteNonQuery();



            // set default data
            command = m_dbfactory.CreateCommand(action, "select count(*) from tbl_info");
            
            // PostgreSQL returns count(*) as bigint, which arrives as a long, hence the cast.
            long count = (long)command.ExecuteScalar();
            if (count == 0)
            {

                CreateDefaultDBProperties(action.Connection);
            }
        }

        /// <summary>
        /// Adds the editstate column to translations and registers it in tbl_column_definitions
        /// with the same 'NotEdited' default as the column itself. It then runs the change log
        /// trigger script and widens the dictionary primary key.
        /// </summary>
        private void UpgradeToVersion2(DbTransaction action)
        {
            // Add editstate column
            DbCommand command = this.m_dbfactory.CreateCommand(action, "alter table tbl_translation add editstate character varying(50) default 'NotEdited';");
            command.ExecuteNonQuery();

            // Add new column definition  
            command = this.m_dbfactory.CreateCommand(action, "insert into tbl_column_definitions (columnname, sourcetable , readonly, visible, columntype, displayname, xmlexportfield, defaultvalue, isunique) values('editstate','tbl_translation',false,true,'String','editstate','','NotEdited',false);");
            command.ExecuteNonQuery();
            
            //create trigger
            DirectoryInfo dirInfoSQLUpdates = Helpers.TryToFindScripts(S_SCRIPT_UPDATE_DIR);
            if (dirInfoSQLUpdates == null)
            {
                throw new DataSourceException("Database Update to Version 2 failed: Script directory SQLUpdateScripts not found.");
            }

            // The exact file name must match exactly one file; zero matches fails the step with a
            // message naming the script.
            FileInfo[] fi = dirInfoSQLUpdates.GetFiles("V1toV2ChangeLogTrigger.sql");
            if (fi.Length != 1)
            {
                throw new DataSourceException("Database Update to Version 2 failed: Script V1toV2ChangeLogTrigger.sql not found.");
            }
            string script;
            using (StreamReader reader = new StreamReader(fi[0].FullName))
            {
                script = reader.ReadToEnd();
            }

            // The whole file is sent as one command, so a script holding several statements runs
            // in a single ExecuteNonQuery inside the transaction.
            command = this.m_dbfactory.CreateCommand(action, script);
            command.ExecuteNonQuery();

            //alter dictionary primary key
            command = this.m_dbfactory.CreateCommand(action, "ALTER TABLE tbl_dictionaries DROP CONSTRAINT pk_tbl_dictionaries;");
            command.ExecuteNonQuery();
            command = this.m_dbfactory.CreateCommand(action, "ALTER TABLE tbl_dictionaries ADD CONSTRAINT pk_tbl_dictionaries PRIMARY KEY (dictionary, dictionarytype);");
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the V2toV3contains_term.sql update script as one command; it has no other work.
        /// </summary>
        private void UpgradeToVersion3(DbTransaction action)
        {
            DirectoryInfo dirInfoSQLUpdates = Helpers.TryToFindScripts(S_SCRIPT_UPDATE_DIR);
            if (dirInfoSQLUpdates == null)
            {
                throw new DataSourceException("Database Update to Version 3 failed: Script directory SQLUpdateScripts not found.");
            }

            FileInfo[] fi = dirInfoSQLUpdates.GetFiles("V2toV3contains_term.sql");
            if (fi.Length != 1)
            {
                throw new DataSourceException("Database Update to Version 3 failed: Script V2toV3contains_term.sql not found.");
            }
            string script;
            using (StreamReader reader = new StreamReader(fi[0].FullName))
            {
                script = reader.ReadToEnd();
            }

            DbCommand command = this.m_dbfactory.CreateCommand(action, script);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the V3toV4ContextInformation.sql update script as one command. It uses the same
        /// directory and file checks as the steps before it.
        /// </summary>
        private void UpgradeToVersion4(DbTransaction Transaction)
        {
            DirectoryInfo dirInfoSQLUpdates = Helpers.TryToFindScripts(S_SCRIPT_UPDATE_DIR);
            if (dirInfoSQLUpdates == null)
            {
                throw new DataSourceException("Database Update to Version 4 failed: Script directory SQLUpdateScripts not found.");
            }

            FileInfo[] fi = dirInfoSQLUpdates.GetFiles("V3toV4ContextInformation.sql");
            if (fi.Length != 1)
            {
                throw new DataSourceException("Database Update to Version 4 failed: Script V3toV4ContextInformation.sql not found.");
            }
            string script;
            using (StreamReader reader = new StreamReader(fi[0].FullName))
            {
                script = reader.ReadToEnd();
            }

            DbCommand cmd = this.m_dbfactory.CreateCommand(Transaction, script);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Rebuilds objects from the current create scripts rather than from update scripts. It
        /// drops and recreates tbl_connectedclients with its current columns, loads the change log
        /// trigger function, and reinstalls triggers on tbl_translation and tbl_translation_header.
        /// It then reloads the RemoveNotConnectedUsers and NewUserLogin scripts.
        /// </summary>
        private void UpgradeToVersion5(DbTransaction action)
        {
            
            string commandtemplate;
            DirectoryInfo dirInfoSQLCreateDB = Helpers.TryToFindScripts(S_SCRIPT_DIR);
            if (dirInfoSQLCreateDB == null)
            {
                throw new DataSourceException("Database Update to Version 5 failed: Script directory SQLCreateDB not found.");
            }

            // drop table connectedclients and recreete with correct column names 
            FileInfo[] fi = dirInfoSQLCreateDB.GetFiles("030 tbl_connectedclients.sql");
            if (fi.Length != 1)
            {
                throw new DataSourceException("Database Update to Version 5 failed: Script '030 tbl_connectedclients.sql' not found.");
            }
            using (StreamReader reader = new StreamReader(fi[0].FullName))
            {
                commandtemplate = reader.ReadToEnd();
            }


                // Dropping the table discards its rows; the script then recreates it empty.
                DbCommand cmd = this.m_dbfactory.CreateCommand(action, "drop table tbl_connectedclients;");
                cmd.ExecuteNonQuery();
                cmd = this.m_dbfactory.CreateCommand(action, commandtemplate);
                cmd.ExecuteNonQuery();

                

            // recreate changetrigger function
            //recreate changelog trigger
            // check script directory for createChangeLogTrigger.sql
            fi = dirInfoSQLCreateDB.GetFiles("130 createChangeLogTrigger.sql");
            if (fi.Length != 1)
            {
                throw new DataSourceException("Database Update to Version 5 failed: Script '130 createChangeLogTrigger.sql' not found.");
            }
            using (StreamReader reader = new StreamReader(fi[0].FullName))
            {
                commandtemplate = reader.ReadToEnd();
            }

            cmd = this.m_dbfactory.CreateCommand(action, commandtemplate);
            cmd.ExecuteNonQuery();

            // createtrigger is expected to be defined by the script just run, so this call must
            // come after it. It installs the trigger for each of the two named tables.
            cmd = this.m_dbfactory.CreateCommand(action, "select createtrigger('tbl_translation'); select createtrigger('tbl_translation_header');");
            cmd.ExecuteNonQuery();



                //recreate RemoveNotConnectedUsers function
                fi = dirInfoSQLCreateDB.GetFiles("139 RemoveNotConnectedUsers.sql");
                if (fi.Length != 1)
                {
                    throw new DataSourceException("Database Update to Version 5 failed: Script '139 RemoveNotConnectedUsers.sql' not found.");
                }
                using (StreamReader reader = new StreamReader(fi[0].FullName))
                {
                    commandtemplate = reader.ReadToEnd();
                }

                cmd = this.m_dbfactory.CreateCommand(action, commandtemplate);
                cmd.ExecuteNonQuery();


                //recreate tle_NewUserLogin function
                fi = dirInfoSQLCreateDB.GetFiles("140 NewUserLogin.sql");
                if (fi.Length != 1)
                {
                    throw new DataSourceException("Database Update to Version 5 failed: Script '140 NewUserLogin.sql' not found.");
                }
                using (StreamReader reader = new StreamReader(fi[0].FullName))
                {
                    commandtemplate = reader.ReadToEnd();
                }

                cmd = this.m_dbfactory.CreateCommand(action, commandtemplate);
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the two per-table trigger functions and reinstalls them from the current change
        /// log trigger script. This is the same sequence as in version 5, preceded by the drop.
        /// </summary>
        private void UpgradeToVersion6(DbTransaction action)
        {
            string commandtemplate;
            // check script directory for createChangeLogTrigger.sql
            DirectoryInfo dirInfoSQLCreateDB = Helpers.TryToFindScripts(S_SCRIPT_DIR);
            if (dirInfoSQLCreateDB == null)
            {
                throw new DataSourceException("Database Update to Version 6 failed: Script directory SQLCreateDB not found.");
            }

            //recreate changelog trigger
            FileInfo[] fi = dirInfoSQLCreateDB.GetFiles("130 createChangeLogTrigger.sql");
            if (fi.Length != 1)
            {
                throw new DataSourceException("Database Update to Version 6 failed: Script '130 createChangeLogTrigger.sql' not found.");
            }
            using (StreamReader reader = new StreamReader(fi[0].FullName))
            {
                commandtemplate = reader.ReadToEnd();
            }

                // cascade also removes the triggers that use these functions, which createtrigger
                // then adds back for both tables.
                DbCommand cmd = this.m_dbfactory.CreateCommand(action, "drop function tbl_translation_tup() cascade;drop function tbl_translation_header_tup() cascade;");
                cmd.ExecuteNonQuery();
                cmd = this.m_dbfactory.CreateCommand(action,commandtemplate);
                cmd.ExecuteNonQuery();
                cmd = this.m_dbfactory.CreateCommand(action,"select createtrigger('tbl_translation'); select createtrigger('tbl_translation_header');");
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves source file data out of tbl_datasource into the new tbl_datasource_files table,
        /// one row per data source. The copy runs before the source columns are dropped so no file
        /// content is lost.
        /// </summary>
        private void UpgradeToVersion7(DbTransaction action)
        {
            //get all datasources
            DataTable dt = new DataTable();
            // The existing data sources are read on a second connection from the factory, and the
            // rows are loaded into memory before the new table is created. The copy loop below
            // then works from this DataTable rather than from an open reader.
            using (DbConnection conn = this.m_dbfactory.OpenConnection(false))
            {

                DbDataAdapter adapter = this.m_dbfactory.CreateDataAdapter(conn, "select * from tbl_datasource");
                adapter.Fill(dt);

            }
            {
                // Creates tbl_datasource_files with a serial id, so each copied row gets a new id,
                // while datasource_id keeps the link back to tbl_datasource.id.
                DbCommand cmd = this.m_dbfactory.CreateCommand(action, "CREATE TABLE tbl_datasource_files ( id serial NOT NULL, datasource_id integer NOT NULL, sourcefiledata bytea, filename character varying(1000), sourcefilecrc bigint, CONSTRAINT pk_tbl_datasource_files PRIMARY KEY (id) ) WITH ( OIDS=FALSE ); ALTER TABLE tbl_datasource_files OWNER TO postgres;");
                cmd.ExecuteNonQuery();
                //insert all datasource data
                foreach (DataRow row in dt.Rows)
                {
                    // A new command with fresh parameters is built for every row. The :name
                    // placeholders are filled from the matching columns of the loaded row.
                    cmd = this.m_dbfactory.CreateCommand(action, "INSERT INTO tbl_datasource_files ( datasource_id, sourcefiledata, filename, sourcefilecrc) VALUES (:datasource_id, :sourcefiledata, :filename, :sourcefilecrc)");
                    cmd.Parameters.Add(this.m_dbfactory.CreateParameter("datasource_id", DbType.Int32, row["id"]));
                    cmd.Parameters.Add(this.m_dbfactory.CreateParameter("sourcefiledata", DbType.Binary, row["sourcefiledata"]));
                    cmd.Parameters.Add(this.m_dbfactory.CreateParameter("filename", DbType.String, row["sourcefilename"]));
                    cmd.Parameters.Add(this.m_dbfactory.CreateParameter("sourcefilecrc", DbType.Int64, row["sourcefilecrc"]));
                    cmd.ExecuteNonQuery();

                }

                // Runs only after every row has been copied; cascade also removes anything in the
                // database that depends on these two columns.
                cmd = this.m_dbfactory.CreateCommand(action, "ALTER TABLE ONLY tbl_datasource DROP COLUMN sourcefiledata CASCADE; ALTER TABLE ONLY tbl_datasource DROP COLUMN  sourcefilecrc CASCADE;");
                cmd.ExecuteNonQuery();

                
            }
        }

        /// <summary>
        /// Creates the font and length info tables from their create scripts, then adds the
        /// isambiguous flag to tbl_expand.
        /// </summary>
        private void UpgradeToVersion8(DbTransaction action)
        {

            string commandtemplate;
            DirectoryInfo dirInfoSQLCreateDB = Helpers.TryToFindScripts(S_SCRIPT_DIR);
            if (dirInfoSQLCreateDB == null)
            {
                throw new DataSourceException("Database Update to Version 8 failed: Script directory SQLCreateDB not found.");
            }

            //recreate FontInfo
            FileInfo[] fi = dirInfoSQLCreateDB.GetFiles("095 tbl_fontinfo.sql");
            if (fi.Length != 1)
            {
                throw new DataSourceException("Database Update to Version 8 failed: Script '095 tbl_fontinfo.sql' not found.");
            }

            using (StreamReader reader = new StreamReader(fi[0].FullName))
            {
                commandtemplate = reader.ReadToEnd();
            }

            DbCommand cmd = this.m_dbfactory.CreateCommand(action, commandtemplate);
            cmd.ExecuteNonQuery();

            //recreate lenthinfo
            fi = dirInfoSQLCreateDB.GetFiles("096 tbl_lengthinfo.sql");
            if (fi.Length != 1)
            {
                throw new DataSourceException("Database Update to Version 8 failed: Script '096 tbl_lengthinfo.sql' not found.");
            }
            using (StreamReader reader = new StreamReader(fi[0].FullName))
            {
                commandtemplate = reader.ReadToEnd();
            }
            
                cmd = this.m_dbfactory.CreateCommand(action, commandtemplate);
                cmd.ExecuteNonQuery();
            


            // not null default false gives every existing tbl_expand row the value false, so the
            // constraint holds at once.
            cmd = this.m_dbfactory.CreateCommand(action, "alter table tbl_expand add isambiguous boolean not null default false");
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Sets up revisions. tbl_revisions holds one row per revision, and each listed table gets
        /// a twin named with a _rev suffix that stores that table's rows per revision.
        /// </summary>
        private void UpgradeToVersion9(DbTransaction action)
        {

            List<string> tables = new List<string>() { "tbl_column_definitions", "tbl_contextinformation", "tbl_cultures",
		    "tbl_datasource", "tbl_datasource_files", "tbl_expand", "tbl_fontinfo", "tbl_lengthinfo",
		     "tbl_translation", "tbl_translation_contextinfo", "tbl_translation_header"};

            DbCommand cmd = this.m_dbfactory.CreateCommand(action, "CREATE TABLE tbl_revisions (\r\n\t                id uuid NOT NULL PRIMARY KEY,\r\n\t                revision integer NOT NULL,\r\n\t                parent_rev uuid,\r\n                    comment text,\r\n                    createusr text,\r\n                    createdate timestamp with time zone,\r\n                    changeusr text,\r\n                    changedate timestamp with time zone\r\n                  );");
            cmd.ExecuteNonQuery();

            // For each name, for example tbl_expand, this creates tbl_expand_rev with the same
            // columns. It then adds rev_id pointing at tbl_revisions, so deleting a revision also
            // deletes its copied rows through on delete cascade.
            foreach (string tname in tables)
            {
                cmd = this.m_dbfactory.CreateCommand(action, string.Format("create table {0}_rev (like {0}) with (oids=false);", tname));
                cmd.ExecuteNonQuery();
                cmd = this.m_dbfactory.CreateCommand(action, string.Format("alter table {0}_rev add rev_id uuid not null references tbl_revisions on delete cascade", tname));
                cmd.ExecuteNonQuery();
            }
            // currentrevision starts null for the existing info row, and
            // changed_from_currentrevision starts true.
            cmd = this.m_dbfactory.CreateCommand(action, "alter table tbl_info add currentrevision integer");
            cmd.ExecuteNonQuery();
            cmd = this.m_dbfactory.CreateCommand(action, "alter table tbl_info add changed_from_currentrevision boolean NOT NULL DEFAULT true");
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Grants all privileges to public on the new revision tables and on the main project
        /// tables, then drops tbl_users and tbl_groups.
        /// </summary>
        private void UpgradeToVersion10(DbTransaction action)
        {
            // The grant list covers every _rev table created in version 9 plus tbl_revisions. A
            // table added later is not covered by this step.
            DbCommand cmd = this.m_dbfactory.CreateCommand(action, "GRANT ALL PRIVILEGES ON tbl_contextinformation_rev TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_translation_contextinfo_rev TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_translation_rev TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_translation_header_rev TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_lengthinfo_rev TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_fontinfo_rev TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_expand_rev TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_datasource_files_rev TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_datasource_rev TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_cultures_rev TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_column_definitions_rev TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_revisions TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_contextinformation TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_translation_contextinfo TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_userconfig TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_dictionaries TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_translation TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_translation_header TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_lengthinfo TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_fontinfo TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_rowlock TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_history TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_expand TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_datasource_files TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_datasource TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_cultures TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_connectedclients TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_column_definitions TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_info TO public;\r\n                GRANT ALL PRIVILEGES ON tbl_changelog TO public;");
            cmd.ExecuteNonQuery();
            cmd = this.m_dbfactory.CreateCommand(action, "drop table tbl_users;\r\n                  drop table tbl_groups;");
            cmd.ExecuteNonQuery();
        }

		/// <summary>
		/// Adds a contenttype column to translation headers and their revision copies and fills it
		/// in. Each header is classified from its text in the compression culture and the
		/// application type of its data source. The step also registers the column in
		/// tbl_column_definitions, and in the revision copy once per existing revision.
		/// </summary>
		private void UpgradeToVersion11(DbTransaction action)
        {
            //search for culture
            DbCommand cmd = this.m_dbfactory.CreateCommand(action, "select * from tbl_cultures");
            // Culture selection across tbl_cultures: defaultCulture takes the first non-empty
            // replaceculture, or else culture, and then stays fixed. compessionCulture is
            // overwritten by every row with compression set, so the last such row wins. For
            // example, rows (en, no replace, not compressed) and (de, replace de-AT, compressed)
            // give default en and compression de-AT.
            string compessionCulture = "";
            string defaultCulture = "";

            using (DbDataReader rd = cmd.ExecuteReader())
            {
                while (rd.Read())
                {
                    if (defaultCulture == "")
                    {
                        defaultCulture = rd["replaceculture"].ToString();
                    }
                    if (defaultCulture == "")
                    {
                        defaultCulture = rd["culture"].ToString();
                    }

                    if ((bool)rd["compression"])
                    {
                        compessionCulture = rd["replaceculture"].ToString();
                        if (compessionCulture == "")
                        {
                            compessionCulture = rd["culture"].ToString();
                        }
                    }
                }
            }
            // With no compressed culture, headers are classified using the default culture's text
            // instead.
            if (compessionCulture == "")
            {
                compessionCulture = defaultCulture;
            }


            cmd = this.m_dbfactory.CreateCommand(action, "alter table tbl_translation_header add contenttype text");
            cmd.ExecuteNonQuery();

            List<object[]> data = new List<object[]>();

            // The where clause on tt.culture drops headers that have no text in the chosen
            // culture, so those headers keep a null contenttype.
            cmd = this.m_dbfactory.CreateCommand(action, @"select tth.id, tt.txt, td.applicationtype from tbl_translation_header tth
                    left join tbl_datasource td on td.id=tth.sourcefileid
                    left join tbl_translation tt on tt.tid=tth.id
                    where tt.culture=:culture");
            cmd.Parameters.Add(this.m_dbfactory.CreateParameter("culture", DbType.String, compessionCulture));

            // Results are collected into data first, and the updates run only after this reader is
            // closed, because the connection cannot run another command while a reader is open on
            // it.
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string txt = reader["txt"].ToString();
                    string apptypestr = reader["applicationtype"].ToString();


                    // A header is classified as tags only when its data source has one of these
                    // three application types and its whole text is wrapped in <text> and </text>.
                    // Every other header, including one whose data source is missing, becomes
                    // REGULARTEXT.
                    bool wincc = apptypestr == ApplicationType.WinCC7.ToString() ||
                        apptypestr == ApplicationType.WinCCFlex2004.ToString() ||
                        apptypestr == ApplicationType.WinCCFlex2005.ToString();

                    if (wincc && txt.StartsWith("<text>") && txt.EndsWith("</text>"))
                    {
                        data.Add(new object[] { Convert.ToInt32(reader["id"]), Telvinia.TE.Components.TEContentTypes.WINCCTAGS.ToString() });
                    }
                    else
                    {
                        data.Add(new object[] { Convert.ToInt32(reader["id"]), Telvinia.TE.Components.TEContentTypes.REGULARTEXT.ToString() });
                    }
                }
            }

            // One prepared command is reused for every collected row; only the two parameter
            // values change per execution.
            cmd = this.m_dbfactory.CreateCommand(action, "update tbl_translation_header set contenttype=:contenttype where id=:id");

            cmd.Parameters.Add(this.m_dbfactory.CreateParameter("id", DbType.Int32));
            cmd.Parameters.Add(this.m_dbfactory.CreateParameter("contenttype", DbType.String));
            cmd.Prepare();


            foreach (object[] dat in data)
            {
                cmd.Parameters["id"].Value = dat[0];
                cmd.Parameters["contenttype"].Value = dat[1];
                cmd.ExecuteNonQuery();

            }

            //Revisions
            //-----------------------------------------------------------------------------------------------
            cmd = this.m_dbfactory.CreateCommand(action, "alter table tbl_translation_header_rev add contenttype text");
            cmd.ExecuteNonQuery();

            data.Clear();

            // Here the culture comes from tbl_cultures_rev rows marked compression=true in the
            // same revision, not from the compessionCulture computed above. A header in a revision
            // with no compressed culture is not updated.
            cmd = this.m_dbfactory.CreateCommand(action, @"select tth.id, tt.txt, td.applicationtype,tth.rev_id from tbl_translation_header_rev tth
                    left join tbl_datasource_rev td on td.id=tth.sourcefileid and td.rev_id=tth.rev_id
                    left join tbl_translation_rev tt on tt.tid=tth.id and tt.rev_id=tth.rev_id
                    left join tbl_cultures_rev tc on tth.sourcefileid=tc.sourcefileid and tc.rev_id=tth.rev_id
                    where tc.compression=true and tc.culture=tt.culture");



            // The same classification as above, but each entry also carries rev_id because a
            // header id repeats once per revision.
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string txt = reader["txt"].ToString();
                    string apptypestr = reader["applicationtype"].ToString();


                    bool wincc = apptypestr == ApplicationType.WinCC7.ToString() ||
                        apptypestr == ApplicationType.WinCCFlex2004.ToString() ||
                        apptypestr == ApplicationType.WinCCFlex2005.ToString();

                    if (wincc && txt.StartsWith("<text>") && txt.EndsWith("</text>"))
                    {
                        data.Add(new object[] { reader["id"], reader["rev_id"], Telvinia.TE.Components.TEContentTypes.WINCCTAGS.ToString() });
                    }
                    else
                    {
                        data.Add(new object[] { reader["id"], reader["rev_id"], Telvinia.TE.Components.TEContentTypes.REGULARTEXT.ToString() });
                    }
                }
            }

            cmd = this.m_dbfactory.CreateCommand(action, "update tbl_translation_header_rev set contenttype=:contenttype where id=:id and rev_id=:revid");

            cmd.Parameters.Add(this.m_dbfactory.CreateParameter("id", DbType.Int32));
            cmd.Parameters.Add(this.m_dbfactory.CreateParameter("revid", DbType.Guid));
            cmd.Parameters.Add(this.m_dbfactory.CreateParameter("contenttype", DbType.String));
            cmd.Prepare();


            foreach (object[] dat in data)
            {
                cmd.Parameters["id"].Value = dat[0];
                cmd.Parameters["revid"].Value = dat[1];
                cmd.Parameters["contenttype"].Value = dat[2];
                cmd.ExecuteNonQuery();

            }

            //add column definition

            List<Guid> revisionIDs = new List<Guid>();
            // All revision ids are read and the reader is closed before the inserts below, so that
            // the column definition can be added once per revision.
            cmd = this.m_dbfactory.CreateCommand(action, "select id from tbl_revisions");

            using (DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    revisionIDs.Add((Guid)reader["id"]);
                }
            }

            // The values are formatted into the SQL text: the two bools become False, and
            // DbType.String becomes String, the same columntype text used for editstate in version
            // 2. The column is registered as read-write but hidden.
            cmd = this.m_dbfactory.CreateCommand(action, string.Format("insert into tbl_column_definitions (columnname, sourcetable , readonly, visible, columntype, displayname, xmlexportfield, defaultvalue, isunique) values ('{0}', '{1}', {2}, {3}, '{4}', '{5}', '{6}', '{7}', '{8}');",
                        "contenttype", "tbl_translation_header", false, false, DbType.String, "contenttype", "", "", false));
            cmd.ExecuteNonQuery();

            foreach (Guid revid in revisionIDs)
            {
                // Only rev_id is passed as a parameter; every revision gets an identical
                // definition row for contenttype.
                cmd = this.m_dbfactory.CreateCommand(action, string.Format("insert into tbl_column_definitions_rev (columnname, sourcetable , readonly, visible, columntype, displayname, xmlexportfield, defaultvalue, isunique, rev_id)values ('{0}', '{1}', {2}, {3}, '{4}', '{5}', '{6}', '{7}', '{8}', :revid);",
                        "contenttype", "tbl_translation_header", false, false, DbType.String, "contenttype", "", "", false));
                cmd.Parameters.Add(this.m_dbfactory.CreateParameter("revid", DbType.Guid,revid));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the V11toV12.sql update script, then reloads the change log trigger function from
        /// the create scripts and reinstalls the triggers on the two translation tables.
        /// </summary>
        private void UpgradeToVersion12(DbTransaction action)
        {

            string commandtemplate = "";
            DirectoryInfo dirInfoSQLCreateDB = Helpers.TryToFindScripts(S_SCRIPT_UPDATE_DIR);
            if (dirInfoSQLCreateDB == null)
            {
                throw new DataSourceException("Database Update to Version 12 failed: Script directory SQLUpdateScripts not found.");
            }

            // check script directory 
            FileInfo[] fi = dirInfoSQLCreateDB.GetFiles("V11toV12.sql");
            if (fi.Length != 1)
            {
                throw new DataSourceException("Database Update to Version 12 failed: Script V11toV12.sql not found.");
            }

            using (StreamReader reader = new StreamReader(fi[0].FullName))
            {
                commandtemplate = reader.ReadToEnd();
            }

                DbCommand cmd = this.m_dbfactory.CreateCommand(action, commandtemplate);
                cmd.ExecuteNonQuery();

                //update changetrigger functions

                dirInfoSQLCreateDB = Helpers.TryToFindScripts(S_SCRIPT_DIR);
                if (dirInfoSQLCreateDB == null)
                {
                    throw new DataSourceException("Database Update to Version 12 failed: Script directory SQLCreateDB not found.");
                }

                //recreate changelog trigger
                // check script directory 
                fi = dirInfoSQLCreateDB.GetFiles("130 createChangeLogTrigger.sql");
                if (fi.Length != 1)
                {
                    throw new DataSourceException("Database Update to Version 12 failed: Script 130 createChangeLogTrigger.sql not found.");
                }

                using (StreamReader reader = new StreamReader(fi[0].FullName))
                {
                    commandtemplate = reader.ReadToEnd();
                }

                cmd = this.m_dbfactory.CreateCommand(action, commandtemplate);
                cmd.ExecuteNonQuery();

                // Must follow the trigger script above, so that both tables get triggers built
                // from the function it defines.
                cmd = this.m_dbfactory.CreateCommand(action, "select createtrigger('tbl_translation'); select createtrigger('tbl_translation_header');");
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the V12toV13.sql update script as one command from the update script directory.
        /// </summary>
        private void UpgradeToVersion13(DbTransaction action)
        {

            string commandtemplate = "";
            // check script directory  
            DirectoryInfo dirInfoSQLUpdates = Helpers.TryToFindScripts(S_SCRIPT_UPDATE_DIR);
            if (dirInfoSQLUpdates == null)
            {
                throw new DataSourceException("Database Update to Version 13 failed: Script directory SQLUpdateScripts not found.");
            }

            // check script directory 
            FileInfo[] fi = dirInfoSQLUpdates.GetFiles("V12toV13.sql");
            if (fi.Length != 1)
            {
                throw new DataSourceException("Database Update to Version 13 failed: Script V12toV13.sql not found.");
            }

            using (StreamReader reader = new StreamReader(fi[0].FullName))
            {
                commandtemplate = reader.ReadToEnd();
            }

            DbCommand cmd = this.m_dbfactory.CreateCommand(action, commandtemplate);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds the dailyexportto column to tbl_info. Existing rows get null, since no default is
        /// given.
        /// </summary>
        private void UpgradeToVersion14(DbTransaction action)
        {

            //  tbl_info add dailyexportto           character varying(255)

            DbCommand cmd = this.m_dbfactory.CreateCommand(action, @"alter table tbl_info add dailyexportto character varying(255);");
            cmd.ExecuteNonQuery();

        }

        /// <summary>
        /// Derives names from dbname and builds the database factory that every other method here
        /// uses, so no upgrade can run before this. For example, dbname demo gives the internal
        /// database name trans_demo and a Filename of demo@ followed by temaster.ServerPort.
        /// </summary>
        public PostgreSQLDataSource(TEMaster.TEMasterDB temaster, string dbname)
        {

            m_temaster = temaster;
            this.DatabaseName = dbname;
            this.Filename = dbname + "@" + temaster.ServerPort;
            m_internaldatabasename = "trans_" + dbname;
           
             // Connects with the master's server, port and credentials, but to the project's own
             // internal database rather than the master database.
             m_dbfactory = TelviniaDbFactory.GetTelviniaDbFactory(temaster.Server, temaster.Port, m_internaldatabasename, temaster.Username, temaster.PasswordPlain);
        }

		#region Override Methods

		/// <summary>
		/// Returns the actual database version
		/// </summary>
		public override int LatestVersion
		{
			// Always returns CURRENT_DB_VERSION, the number UpgradeDatabase writes after a
			// successful upgrade, so the reported and stored versions agree.
			get
			{
				return PostgreSQLDataSource.CURRENT_DB_VERSION;
			}
		}

        public override bool SupportsWinCCTags
		{
			get
			{
                return true;
			}
		}

        public override ApplicationType ApplicationType
		{
            get { return ApplicationType.PostGreSQL; }
		}

		public override FileType FileType
		{
			get { return FileType.POSTGRESQL; }
		}

		public override bool CanChangeFonts
		{
			get { return false; }
		}

		#endregion

		
	}
}
