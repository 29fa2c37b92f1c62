// Stand-in for the Microsoft Jet 4.0 OLE DB provider (System.Data.OleDb with
// PROVIDER=MICROSOFT.JET.OLEDB.4.0), which exists on Windows only. It does not read the Jet (.mdb)
// file format: the "database" file holds the tables as a DataSet XML document with its schema
// (DataSet.WriteXml(path, XmlWriteMode.WriteSchema)). It understands the statements the project
// issues: SELECT * FROM t, SELECT COUNT(*) FROM t, UPDATE t SET [c]=?, ... WHERE [c]=? with
// positional parameters, GetSchema("Tables") and transactions (written to the file on Commit).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Stubs.JetOleDb
{
    public enum OleDbType
    {
        VarWChar,
        LongVarWChar,
        Integer
    }

    public class OleDbConnection : IDisposable
    {
        private readonly string file;
        internal DataSet Data;
        internal OleDbTransaction Transaction;

        public OleDbConnection(string connectionString)
        {
            Match m = Regex.Match(connectionString ?? "", @"DATA SOURCE=([^;]*)", RegexOptions.IgnoreCase);
            if (!m.Success) throw new ArgumentException("connection string names no data source");
            file = m.Groups[1].Value;
        }

        public ConnectionState State { get; private set; }

        public void Open()
        {
            if (State == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            Data = Load();
            State = ConnectionState.Open;
        }

        private DataSet Load()
        {
            var ds = new DataSet();
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try { ds.ReadXml(fs, XmlReadMode.ReadSchema); }
                catch (System.Xml.XmlException e) { throw new InvalidOperationException("Unrecognized database format '" + file + "'.", e); }
            }
            ds.AcceptChanges();
            return ds;
        }

        internal void Store()
        {
            using (var fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.Read))
                Data.WriteXml(fs, XmlWriteMode.WriteSchema);
            Data.AcceptChanges();
        }

        internal void CheckOpen()
        {
            if (State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
        }

        public OleDbTransaction BeginTransaction()
        {
            CheckOpen();
            if (Transaction != null) throw new InvalidOperationException("A transaction is already running.");
            Transaction = new OleDbTransaction(this);
            return Transaction;
        }

        public DataTable GetSchema(string collection)
        {
            CheckOpen();
            if (collection != "Tables") throw new ArgumentException("unknown schema collection " + collection);
            var t = new DataTable("Tables");
            t.Columns.Add("TABLE_NAME", typeof(string));
            t.Columns.Add("TABLE_TYPE", typeof(string));
            foreach (DataTable table in Data.Tables) t.Rows.Add(table.TableName, "TABLE");
            return t;
        }

        public void Close()
        {
            if (Transaction != null) Transaction.Rollback();
            Data = null;
            State = ConnectionState.Closed;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbTransaction : IDisposable
    {
        private readonly OleDbConnection con;
        private bool done;

        internal OleDbTransaction(OleDbConnection con) { this.con = con; }

        public void Commit()
        {
            if (done) throw new InvalidOperationException("The transaction has completed.");
            done = true;
            con.Transaction = null;
            if (con.Data.HasChanges()) con.Store();
        }

        public void Rollback()
        {
            if (done) throw new InvalidOperationException("The transaction has completed.");
            done = true;
            con.Transaction = null;
            con.Data.RejectChanges();
        }

        public void Dispose()
        {
            if (!done) Rollback();
        }
    }

    public class OleDbParameter
    {
        public string ParameterName { get; private set; }
        public OleDbType OleDbType { get; private set; }
        public object Value { get; set; }
        public OleDbParameter(string name, OleDbType type) { ParameterName = name; OleDbType = type; }
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter Add(string name, OleDbType type)
        {
            var p = new OleDbParameter(name, type);
            Add(p);
            return p;
        }
    }

    public class OleDbCommand
    {
        private static readonly Regex SelectAll = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+\[?(\w+)\]?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex SelectCount = new Regex(@"^\s*SELECT\s+COUNT\(\*\)\s+FROM\s+\[?(\w+)\]?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Update = new Regex(@"^\s*UPDATE\s+\[?(\w+)\]?\s+SET\s+(.+?)\s+WHERE\s+\[?(\w+)\]?\s*=\s*\?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Assignment = new Regex(@"^\s*\[?(\w+)\]?\s*=\s*\?\s*$");

        private readonly string sql;
        private readonly OleDbConnection con;

        public OleDbParameterCollection Parameters { get; private set; }

        public OleDbCommand(string sql, OleDbConnection con, OleDbTransaction ta)
        {
            this.sql = sql;
            this.con = con;
            Parameters = new OleDbParameterCollection();
        }

        private DataTable Table(string name)
        {
            con.CheckOpen();
            DataTable t = con.Data.Tables[name];
            if (t == null) throw new InvalidOperationException("The table '" + name + "' does not exist.");
            return t;
        }

        public OleDbDataReader ExecuteReader()
        {
            Match m = SelectAll.Match(sql);
            if (!m.Success) throw new NotSupportedException("statement not understood: " + sql);
            return new OleDbDataReader(Table(m.Groups[1].Value).Rows.Cast<DataRow>().ToList());
        }

        public object ExecuteScalar()
        {
            Match m = SelectCount.Match(sql);
            if (!m.Success) throw new NotSupportedException("statement not understood: " + sql);
            return Table(m.Groups[1].Value).Rows.Count;
        }

        public int ExecuteNonQuery()
        {
            Match m = Update.Match(sql);
            if (!m.Success) throw new NotSupportedException("statement not understood: " + sql);
            DataTable t = Table(m.Groups[1].Value);
            string[] sets = m.Groups[2].Value.Split(',');
            if (Parameters.Count != sets.Length + 1) throw new InvalidOperationException("No value given for one or more required parameters.");
            var columns = new List<string>();
            foreach (string set in sets)
            {
                Match a = Assignment.Match(set);
                if (!a.Success) throw new NotSupportedException("statement not understood: " + sql);
                columns.Add(a.Groups[1].Value);
            }
            string keycolumn = m.Groups[3].Value;
            object key = Parameters[sets.Length].Value;
            int count = 0;
            foreach (DataRow row in t.Rows)
            {
                if (!Equals(Convert.ToString(row[keycolumn]), Convert.ToString(key))) continue;
                for (int i = 0; i < columns.Count; i++) row[columns[i]] = Parameters[i].Value ?? DBNull.Value;
                count++;
            }
            if (con.Transaction == null) con.Store();
            return count;
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly List<DataRow> rows;
        private int pos = -1;

        internal OleDbDataReader(List<DataRow> rows) { this.rows = rows; }

        public bool Read()
        {
            return ++pos < rows.Count;
        }

        public object this[string column]
        {
            get { return rows[pos][column]; }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
