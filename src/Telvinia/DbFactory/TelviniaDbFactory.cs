/*
 * Builds one Npgsql connection string for a database and hands out open connections, commands,
 * parameters and data adapters that use it. The password always gets PasswordSalt appended before
 * it goes into the connection string. Two static tables map .NET types to DbType and PostgreSQL
 * type names to .NET types. GetNativeTypeName and GetTypeFromDBTypeString use them to translate
 * the type names stored for columns. GetServerAndPort turns user input into the server and port
 * the factory method takes. The factory holds no connection itself; Dispose only clears the Npgsql
 * pool that belongs to its connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;
using Telvinia.TE.Components;

namespace Telvinia.DbFactory
{
    /// <summary>
    /// Connections, commands and parameters for one PostgreSQL database (over Npgsql).
    /// The SQL of the callers names its parameters ":name"; parameters are created without prefix.
    /// Login roles are created with the password plus PasswordSalt (TEMasterDB), so the factory
    /// connects with the same salted password.
    /// </summary>
    public class TelviniaDbFactory : IDisposable
    {
        public const int DefaultPort = 5432;
        /// <summary>
        /// Every password gets this suffix, so changing it makes logins fail for roles whose
        /// passwords were set with the previous suffix.
        /// </summary>
        public const string PasswordSalt = "<password-salt>";

        /// <summary>
        /// All connections share this one string and therefore one Npgsql pool, which is the pool
        /// Dispose clears.
        /// </summary>
        private readonly string m_connectionstring;

        /// <summary>
        /// GetTypeFromDBTypeString also reads this table backwards; each DbType appears only once,
        /// so that reverse lookup has a single answer.
        /// </summary>
        private static readonly Dictionary<Type, DbType> s_dbtypemappings = new Dictionary<Type, DbType>
        {
            { typeof(string), DbType.String },
            { typeof(char), DbType.StringFixedLength },
            { typeof(bool), DbType.Boolean },
            { typeof(byte), DbType.Byte },
            { typeof(short), DbType.Int16 },
            { typeof(int), DbType.Int32 },
            { typeof(long), DbType.Int64 },
            { typeof(float), DbType.Single },
            { typeof(double), DbType.Double },
            { typeof(decimal), DbType.Decimal },
            { typeof(DateTime), DbType.DateTime },
            { typeof(TimeSpan), DbType.Time },
            { typeof(Guid), DbType.Guid },
            { typeof(byte[]), DbType.Binary },
        };

        // type names as PostgreSQL reports them (format_type / pg_typeof) and their short forms
        private static readonly Dictionary<string, Type> s_npgsqltypestringmappings = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "text", typeof(string) },
            { "character varying", typeof(string) },
            { "varchar", typeof(string) },
            { "character", typeof(string) },
            { "bpchar", typeof(string) },
            { "name", typeof(string) },
            { "boolean", typeof(bool) },
            { "bool", typeof(bool) },
            { "smallint", typeof(short) },
            { "int2", typeof(short) },
            { "integer", typeof(int) },
            { "int4", typeof(int) },
            { "bigint", typeof(long) },
            { "int8", typeof(long) },
            { "real", typeof(float) },
            { "float4", typeof(float) },
            { "double precision", typeof(double) },
            { "float8", typeof(double) },
            { "numeric", typeof(decimal) },
            { "timestamp without time zone", typeof(DateTime) },
            { "timestamp with time zone", typeof(DateTime) },
            { "timestamp", typeof(DateTime) },
            { "timestamptz", typeof(DateTime) },
            { "date", typeof(DateTime) },
            { "time without time zone", typeof(TimeSpan) },
            { "uuid", typeof(Guid) },
            { "bytea", typeof(byte[]) },
        };

        private TelviniaDbFactory(string server, int port, string database, string user, string password)
        {
            NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder();
            csb.Host = server;
            csb.Port = port;
            csb.Database = database;
            csb.Username = user;
            // A null password counts as empty. The builder quotes values, so a password containing
            // ';' or '=' does not break the string.
            csb.Password = (password ?? "") + PasswordSalt;
            m_connectionstring = csb.ConnectionString;
        }

        public static TelviniaDbFactory GetTelviniaDbFactory(string server, int port, string database, string user, string password)
        {
            return new TelviniaDbFactory(server, port, database, user, password);
        }

        /// <summary>
        /// Splits "host:port" (port 5432 when left out).
        /// </summary>
        /// <exception cref="DataSourceException">no host, or a port that is no number</exception>
        public static void GetServerAndPort(string serverport, out string server, out int port)
        {
            if (serverport == null || serverport.Trim() == "")
                throw new DataSourceException("No server given");
            string s = serverport.Trim();
            port = DefaultPort;
            // The last colon separates the port: "db.local:6543" gives port 6543, and "db.local"
            // keeps 5432.
            int colon = s.LastIndexOf(':');
            if (colon >= 0)
            {
                // NumberStyles.None accepts digits only. Signs, spaces, an empty port ("host:")
                // and values past int range all fail and throw.
                if (!int.TryParse(s.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out port))
                    throw new DataSourceException("Invalid port in " + serverport);
                s = s.Substring(0, colon);
            }
            // Input such as ":5432" leaves no host and is rejected.
            if (s == "")
                throw new DataSourceException("No server given in " + serverport);
            server = s;
        }

        public string ConnectionString
        {
            get { return m_connectionstring; }
        }

        public IDictionary<Type, DbType> DbTypeMappings
        {
            get { return s_dbtypemappings; }
        }

        public IDictionary<string, Type> NpgsqlDbTypeStringMappings
        {
            get { return s_npgsqltypestringmappings; }
        }

        /// <summary>
        /// An open connection; the caller disposes it. Writes and reads use the same kind of connection.
        /// </summary>
        public DbConnection OpenConnection(bool forWriting = false)
        {
            // The connection is already open when returned. Exceptions from Open reach the caller,
            // and the connection then never gets returned.
            NpgsqlConnection conn = new NpgsqlConnection(m_connectionstring);
            conn.Open();
            return conn;
        }

        public DbCommand CreateCommand(DbConnection connection, string sql)
        {
            DbCommand cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            return cmd;
        }

        public DbCommand CreateCommand(DbTransaction transaction, string sql)
        {
            // The command runs on the transaction's own connection and is enlisted in it, so its
            // work commits or rolls back with the transaction.
            DbCommand cmd = transaction.Connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = sql;
            return cmd;
        }

        public DbParameter CreateParameter(string name, DbType type)
        {
            // The name is stored without the ':' that the SQL text uses.
            NpgsqlParameter p = new NpgsqlParameter();
            p.ParameterName = name;
            p.DbType = type;
            return p;
        }

        public DbParameter CreateParameter(string name, DbType type, object value)
        {
            DbParameter p = CreateParameter(name, type);
            // A null value becomes DBNull.Value, the ADO.NET form of SQL NULL.
            p.Value = value ?? DBNull.Value;
            return p;
        }

        public DbDataAdapter CreateDataAdapter(DbConnection connection, string sql)
        {
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter();
            // The cast holds for connections from OpenConnection, whose commands are NpgsqlCommand
            // objects; any other connection type makes it throw InvalidCastException.
            adapter.SelectCommand = (NpgsqlCommand)CreateCommand(connection, sql);
            return adapter;
        }

        /// <summary>
        /// The PostgreSQL type name for a parameter's type (for ALTER TABLE ... ADD COLUMN).
        /// </summary>
        public string GetNativeTypeName(DbParameter parameter)
        {
            switch (parameter.DbType)
            {
                case DbType.AnsiString:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    return "text";
                case DbType.Boolean: return "boolean";
                case DbType.Byte:
                case DbType.SByte:
                // PostgreSQL has no one-byte integer type, so Byte and SByte widen to smallint.
                case DbType.Int16: return "smallint";
                case DbType.Int32: return "integer";
                case DbType.Int64: return "bigint";
                case DbType.Single: return "real";
                case DbType.Double: return "double precision";
                case DbType.Decimal:
                case DbType.Currency:
                case DbType.VarNumeric: return "numeric";
                case DbType.Date: return "date";
                case DbType.Time: return "time";
                case DbType.DateTime:
                case DbType.DateTime2: return "timestamp";
                case DbType.DateTimeOffset: return "timestamp with time zone";
                case DbType.Guid: return "uuid";
                case DbType.Binary: return "bytea";
                default:
                    // Kinds with no case here, such as DbType.Object, cannot become a column type.
                    throw new NotSupportedException("No PostgreSQL type for " + parameter.DbType);
            }
        }

        /// <summary>
        /// The .NET type for a type name stored in the column definitions (a DbType name such as
        /// "String" or "Int32"; PostgreSQL and .NET type names are understood as well).
        /// </summary>
        public Type GetTypeFromDBTypeString(string typename)
        {
            DbType dbtype;
            // The DbType parse is case-sensitive, so "String" matches here while "string" falls
            // through to the later lookups.
            if (Enum.TryParse(typename, false, out dbtype))
            {
                foreach (KeyValuePair<Type, DbType> kv in s_dbtypemappings)
                    if (kv.Value == dbtype)
                        return kv.Key;
                // These DbType kinds have no entry in the mapping table but still name a .NET
                // type; any other parsed kind goes on to the name lookups.
                switch (dbtype)
                {
                    case DbType.AnsiString:
                    case DbType.AnsiStringFixedLength:
                    case DbType.Xml: return typeof(string);
                    case DbType.Date:
                    case DbType.DateTime2: return typeof(DateTime);
                    case DbType.Currency:
                    case DbType.VarNumeric: return typeof(decimal);
                }
            }
            Type t;
            // This lookup ignores case, so "Integer" and "INT4" both give int.
            if (s_npgsqltypestringmappings.TryGetValue(typename, out t))
                return t;
            // The second try adds the System namespace and ignores case. For example,
            // "datetimeoffset" fails every lookup above but resolves to System.DateTimeOffset.
            t = Type.GetType(typename, false, true) ?? Type.GetType("System." + typename, false, true);
            if (t != null)
                return t;
            throw new ArgumentException("Unknown column type: " + typename, "typename");
        }

        /// <summary>
        /// The columns of a table in their order, as quoted identifiers.
        /// </summary>
        public List<string> GetColumns(DbConnection connection, string table)
        {
            List<string> columns = new List<string>();
            // Only tables in the current schema count. The name is compared exactly as PostgreSQL
            // stores it, and unquoted identifiers are stored in lower case.
            DbCommand cmd = CreateCommand(connection,
                "select column_name from information_schema.columns where table_schema = current_schema() and table_name = :table order by ordinal_position");
            cmd.Parameters.Add(CreateParameter("table", DbType.String, table));
            using (DbDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                    columns.Add("\"" + dr.GetString(0).Replace("\"", "\"\"") + "\"");
            }
            return columns;
        }

        /// <summary>
        /// Closes the pooled connections of this database.
        /// </summary>
        public void Dispose()
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(m_connectionstring))
            {
                // The connection is never opened; it only identifies the pool by its connection
                // string.
                NpgsqlConnection.ClearPool(conn);
            }
        }
    }
}
