/*
 * Loads one user's configuration rows from tbl_userconfig into the inherited section/key store
 * when the object is constructed, and writes the whole store back on Save. The constructor runs a
 * select filtered by username and passes each row's section, key and value to SetSectionValue.
 * Save deletes that user's rows and inserts one row per key of Sections. The delete and the
 * inserts share one transaction, which is rolled back and rethrown on any exception.
 */
using Telvinia.Data;
using Telvinia.DbFactory;
using System;
using System.Data;
using System.Data.Common;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Extend IniObject to use User-Database
    /// </summary>
    public class IniObjectDB : IniObject
    {
        /// <summary>
        /// Provides the connections, commands and parameters for both loading and saving.
        /// </summary>
        private TelviniaDbFactory m_dbfactory;

        /// <summary>
        /// Scopes the select, the delete and the inserts, so Save writes back to the same user's
        /// rows that the constructor read.
        /// </summary>
        private string username;

        public IniObjectDB(TelviniaDbFactory factory, string username)
        {
            m_dbfactory = factory;
            this.username = username;

            // This connection is used only for the initial load and is disposed before the
            // constructor returns.
            using (DbConnection connection = m_dbfactory.OpenConnection())
            {
                var command = m_dbfactory.CreateCommand(connection, "select * from tbl_userconfig where username = :username");
                command.Parameters.Add(m_dbfactory.CreateParameter("username", DbType.String));
                command.Parameters["username"].Value = username;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var configsection = (string)reader["configsection"];
                        var configkey = (string)reader["configkey"];
                        var configvalue = (string)reader["configvalue"];

                        // Rows are applied in the order the reader returns them.
                        SetSectionValue(configsection, configkey, configvalue);
                    }
                }
            }
            
        }

        public override void Save(bool quoted)
        {
            using (DbConnection connection = m_dbfactory.OpenConnection())
            {
                // The delete and every insert run in this transaction, so they commit together or
                // not at all.
                var trans = connection.BeginTransaction();

                try
                {
                    // This is a full replace, so keys no longer in Sections also disappear from
                    // the table.
                    var command = m_dbfactory.CreateCommand(trans, "delete from tbl_userconfig where username = :username");
                    command.Parameters.Add(m_dbfactory.CreateParameter("username", DbType.String));
                    command.Parameters["username"].Value = username;
                    command.ExecuteNonQuery();

                    // The insert names no columns, so its four values go to the table's columns in
                    // declared order.
                    command = m_dbfactory.CreateCommand(trans, "insert into tbl_userconfig values(:username,:section,:key,:value)");

                    command.Parameters.Add(m_dbfactory.CreateParameter("username", DbType.String));
                    command.Parameters.Add(m_dbfactory.CreateParameter("section", DbType.String));
                    command.Parameters.Add(m_dbfactory.CreateParameter("key", DbType.String));
                    command.Parameters.Add(m_dbfactory.CreateParameter("value", DbType.String));

                    // The command is prepared once and reused for every key; username is set a
                    // single time because it is the same on every row.
                    command.Prepare();
                    command.Parameters["username"].Value = username;

                    foreach(var section in Sections)
                    {
                        foreach(var key in section.Value)
                        {
                            command.Parameters["section"].Value = section.Key;
                            command.Parameters["key"].Value = key.Key;
                            // With quoted set, the text is wrapped in single quotes, so abc is
                            // stored as 'abc'. Quotes inside the value are left as they are.
                            if (quoted)
                            {
                                command.Parameters["value"].Value = "'" + key.Value + "'";
                            }
                            else
                            {
                                command.Parameters["value"].Value = key.Value;
                            }
                            command.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                }
                catch (Exception)
                {
                    // The rollback also undoes the delete, so the user's earlier rows remain; the
                    // original exception then reaches the caller.
                    trans.Rollback();
                    throw;
                }
            }
        }
    }
}
