/*
 * Exposes a Jet OLE DB database as a translation data source. Open reads the source and target
 * culture from the first and last rows of tblCul and counts the rows in toTE. GetTranslations
 * loads toTE into a cached DataTable with one text column per culture plus TextID, and
 * SaveTranslations writes the target column back into toTE's DES field by teID. All database work
 * goes through the one connection in con and the transaction in ta, started by openTA and ended by
 * closeTA. Open must run first, since it fills the cultures and the row count the other methods
 * rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs.JetOleDb; // stand-in for System.Data.OleDb with the Windows-only Jet provider
using System.Data;
using Telvinia.IO.Stream;
using System.IO;
using Telvinia.TE.Components;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using Telvinia.Data.SpellCheck;
using Telvinia.Spreadsheet;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Plain pair of a row id and a column name.
    /// </summary>
    public class CellSelection
    {
        public int id;
        public string column;
        public CellSelection(int id,string column){
            this.id=id;
            this.column=column;
        }
    }

    public class AccessDataSource : FileDataSource
    {
        /// <summary>
        /// Number of rows in toTE, read by Open through readRowCount; stays -1 until then and
        /// drives both the GetTranslations row loop and the save progress percentage.
        /// </summary>
        private int m_rowCount = -1;
        private int m_idcolumn;
        private Dictionary<Cul, int> m_culturecolumns = new Dictionary<Cul, int>();
        /// <summary>
        /// Shared connection and current transaction; the commands here pass both, so queries are
        /// meant to run between openTA and closeTA.
        /// </summary>
        private OleDbConnection con;
        private OleDbTransaction ta;

        /// <summary>
        /// The table names are static because the static SupportsFormat checks for them as well.
        /// </summary>
        private static String toTE = "toTE";
        private static String tblCul = "tblCul";
        
        /// <summary>
        /// Column names: teID, SOR and DES in toTE, with DES the one SaveTranslations writes, and
        /// sCul holding the culture tag in tblCul.
        /// </summary>
        private String teID = "teID";
        private String SOR = "SOR";
        private String DES = "DES";
        private String sCul = "sCul";


        public AccessDataSource(string fn)
        {
            Filename = fn;
         }
        
        /// <summary>
        /// Builds the Jet 4.0 OLE DB connection string for a database file path.
        /// </summary>
        private static String getconstr(string fn) { return "PROVIDER=MICROSOFT.JET.OLEDB.4.0;DATA SOURCE="+fn+";"; }
        /// <summary>
        /// The instance connection targets the work file, whereas the public constr property is
        /// built from Filename.
        /// </summary>
        private OleDbConnection createCon() { return createCon(m_workfilename); }
        private static OleDbConnection createCon(string fn)
        {            

            return new OleDbConnection(getconstr(fn));
        }

        public string constr
        {
            get {return getconstr(this.Filename);}
        }
               
        /// <summary>
        /// Registers the cultures from readCultures: the first tblCul row becomes the source
        /// culture and the last the target, each added as an internal culture before being set;
        /// with a single row both are the same culture. Must run inside an open transaction, since
        /// readCultures uses ta.
        /// </summary>
        private void GetCultures()
        {
            m_idcolumn = 0;            
            List<string> cultures= readCultures();            
            

            Cul sourceculture = CulFac.FromIETF(cultures.First(), false);
            CulCol.AddInternalCulture(sourceculture, sourceculture.Name);
            CulCol.SetSrc(CulFac.FromIETF(cultures.First(), false));

            Cul targetculture = CulFac.FromIETF(cultures.Last(), false);
            CulCol.AddInternalCulture(targetculture, targetculture.Name);
            CulCol.SetTgt(CulFac.FromIETF(cultures.Last(), false));
        }

        /// <summary>
        /// Reads every sCul value from tblCul and returns only the first and last, e.g. rows de-DE,
        /// fr-FR, en-US give [de-DE, en-US]; an empty table makes First throw, and a non-string
        /// value becomes null.
        /// </summary>
        List<string> readCultures(){
            List<string> returnvalue=new List<string>();
            
            OleDbCommand commandNonQuery = new OleDbCommand("SELECT * from " + tblCul, con, ta);
            using (OleDbDataReader reader = commandNonQuery.ExecuteReader())
            {
                while (reader.Read())
                {
                    string IETFCul = reader[sCul] as string;
                    returnvalue.Add(IETFCul);
                }
                reader.Close();
            }
            return new List<string>() { returnvalue.First(), returnvalue.Last() };
        }

        /// <summary>
        /// Loads every toTE row as [teID, SOR, DES] inside its own transaction, which also reopens
        /// con after Open closed it; DBNull values come out as null through the as-cast.
        /// </summary>
        List<List<string>> readTexts()
        {
            openTA();
            OleDbCommand commandNonQuery = new OleDbCommand("SELECT * from " + toTE, con, ta);

            List<List<string>> returnvalue = new List<List<string>>();
         
            using (OleDbDataReader reader = commandNonQuery.ExecuteReader())
            {
               
                while (reader.Read())
                {
                    List<string> translations = new List<string>() { 
                        reader[this.teID] as string, 
                        reader[this.SOR] as string ,
                        reader[this.DES] as string    
                    };
                    returnvalue.Add(translations);
                }
                reader.Close();
            }
            closeTA();
            return returnvalue;
        }

        public override bool SupportsWinCCTags { get { return false; } }
        public override ApplicationType ApplicationType { get { return ApplicationType.Access; } }
        public override FileType FileType { get { return FileType.ACCESS; } }
        public override bool CanChangeFonts { get { return false; } }
        public override int MaxCultures { get { return -1; } }
        public override bool CanAddNewRecords { get { return false; } }
        public override bool SupportsContextInformation { get { return false; } }

        /// <summary>
        /// Opens con when it is not already open and starts a transaction in ta; each call must be
        /// matched by closeTA, which commits or rolls back and then disposes it.
        /// </summary>
        void openTA()
        {
            if (con.State != System.Data.ConnectionState.Open) con.Open();
            ta = con.BeginTransaction();
        }
        void closeTA(Boolean success=true)
        {
            if (success)
                ta.Commit();
            else
                ta.Rollback();            
            ta.Dispose();
        }

        private void Dispose()
        {
            con.Close();
            con.Dispose();
        }

        /// <summary>
        /// Closes the file streams opened by base.Open so the Jet provider can open the work file,
        /// then reads cultures and row count in one transaction before reopening the work file
        /// stream and reacquiring the file. Failures are wrapped in DataSourceException, and
        /// finally closes con on both paths, so later reads reopen it through openTA.
        /// </summary>
        public override bool Open()
        {
            base.Open();
            // Errors while closing the streams are ignored so the database open still goes ahead.
            try { m_workfilestream.Close(); m_filestream.Close(); }
            catch (Exception ex) { }
            
            this.con = createCon();
            try
            {
                con.Open();
                openTA();
                
                GetCultures();
                
                readRowCount();
                
                closeTA();

                // The work file stream is reopened only after the database reads have succeeded.
                m_workfilestream = new FileReaderWriter(m_workfilename, IsReadOnly);
                AcquireFS(IsReadOnly);
                return true;
            }
            catch (Exception ex)
            {
                throw new DataSourceException("Error opening file", ex);
            }
            finally
            {
                con.Close();
            }
            
        }

        /// <summary>
        /// The connection is closed if open and disposed before base.Close runs.
        /// </summary>
        public override void Close()
        {
            if (con.State==System.Data.ConnectionState.Open) 
                con.Close();
            con.Dispose();
            base.Close();
        }

        /// <summary>
        /// Writes the target culture column of each row into DES of the toTE row whose teID equals
        /// the row's TextID, all in one transaction. An update touching other than exactly one row
        /// throws, and the catch rolls back the whole batch and rethrows. An empty cultures list
        /// returns before anything is written.
        /// </summary>
        protected override void SaveTranslations(object data, List<Cul> cultures)
        {
            if (!(data is DataTable))
            {
                throw new DataSourceException("AccessDataSource: SaveTranslations: Wrong data format.");
            }

            if (cultures.Count == 0)
                return;

            DataTable tbl = (DataTable)data;
            m_workfilestream.Close(); // the edits go into the work file, which the save then copies over the file
            openTA();
            int counter = 0;
            try
            {
                foreach (DataRow drow in tbl.Rows)
                {
                    // Percentage of rows done so far, e.g. the third row (counter 2) of 8 reports
                    // 200 / 8 = 25.
                    ReportProgress((counter++ * 100) / m_rowCount);

                    String rt = "";
                    CulCol.Src.GetEffColName();
                    String col2 = CulCol.Tgt.GetEffColName();
                    rt = "update " + toTE + 
                        " set [" + DES + "]=? where " + 
                        "[" + teID + "]=?"; 
                    // The ? placeholders bind by position, so the DES value parameter must be
                    // added before the id parameter.
                    OleDbCommand commandNonQuery = new OleDbCommand(rt, con, ta);
                    commandNonQuery.Parameters.Add("@des", OleDbType.LongVarWChar).Value = drow[col2];
                    commandNonQuery.Parameters.Add("@id", OleDbType.VarWChar).Value = drow["TextID"];
                    
                    int ret = commandNonQuery.ExecuteNonQuery();
                    if (ret != 1)
                        throw new DataSourceException();
                }
                closeTA();
            }
            catch (Exception ex)
            {
                closeTA(false);
                throw;
            }
            
        }

        public override int GetTextCount()
        {
            return m_rowCount;
        }

        /// <summary>
        /// The unboxing cast needs the scalar to be a boxed int; runs on the open connection inside
        /// ta.
        /// </summary>
        private void readRowCount(){
            OleDbCommand commandCount = new OleDbCommand("SELECT COUNT(*) FROM " + toTE, con, ta);
            object o = commandCount.ExecuteScalar();
            m_rowCount = (int)o;
        }

        /// <summary>
        /// Builds the translation table once and returns the cached instance on later calls. It
        /// adds one non-null string column per culture entry and a TextID column, then fills one
        /// row per counted text, turning null texts into empty strings.
        /// </summary>
        public override DataTable GetTranslations()
        {
            if (m_tblCache != null)
                return m_tblCache;

            List<List<string>> l = readTexts();
            m_tblCache = Helpers.CreateTranslationDataTable();
            m_tblCache.TableName = "SimpleAccessDataSource";
            
            
            DataRow row;

            DataColumn col;
            foreach (CultureEntry culentry in CulCol.getAllCuls())
            {
                col = new DataColumn(culentry.Eff.ColNameText, typeof(string));
                col.AllowDBNull = false; col.DefaultValue = "";
                m_tblCache.Columns.Add(col);
            }
            
            col = new DataColumn("TextID", typeof(string));
            col.DefaultValue = "";
            m_tblCache.Columns.Add(col);


            // Iterates the count taken at Open, not l.Count, so toTE must still hold at least that
            // many rows.
            for ( int k = 0; k < m_rowCount; k++)
            {
                row = Helpers.NewRow(m_tblCache);
                
                int i = 0;
                foreach (CultureEntry culentry in CulCol.getAllCuls())
                {
                    // The i-th culture entry in getAllCuls order reads column i of the text row (1
                    // = SOR, 2 = DES); index 0 is teID, stored in TextID below.
                    string st = l[k][++i];
                    if (st != null)
                        row[culentry.Eff.ColNameText] = st;
                    else
                        row[culentry.Eff.ColNameText] = "";
                }
                row["TextID"] = l[k][0];

                //add the row
                try { 
                    m_tblCache.Rows.Add(row); 
                }
                catch (Exception ex) { 
                    throw; 
                }
            }
            
            // AcceptChanges marks the loaded rows unchanged, and the handler is attached only
            // afterwards, so loading never flags rows or sets HasChanged.
            m_tblCache.AcceptChanges();
            m_tblCache.ColumnChanged += new DataColumnChangeEventHandler(HandleColumnChanged);

            return m_tblCache;
        }

        /// <summary>
        /// Marks the edited row through RowChanged_Internal and flags the source as changed; edits
        /// to the two internal flag columns return early, which also keeps the RowChanged_Internal
        /// write here from counting as a further edit when it re-enters this handler.
        /// </summary>
        void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Column.ColumnName == "RowChanged_Internal" || e.Column.ColumnName=="RowNew_Internal") return;
            e.Row["RowChanged_Internal"] = true;
            HasChanged = true;
            OnDataSourceChanged();
        }

        /// <summary>
        /// Describes the columns GetTranslations exposes, as rows of a metadata table whose schema
        /// comes from FIELDS_COLDEF: internal translation fields are hidden and read-only except
        /// RowChanged_Internal, each culture column is hidden and editable, and TextID is read-only
        /// and the only visible entry.
        /// </summary>
        public override DataTable GetTranslationColumns()
        {
            DataRow row;

            DataTable columns = new DataTable();
            //so kann die Struktur von Internal_TranslationFields verwendet werden
            foreach (Constants.FieldDef field in Constants.FIELDS_COLDEF)
                columns.Columns.Add(field.name, field.type);



            foreach (Constants.FieldDef field in Constants.FIELDS_TRANSLATION)
            {
                row = columns.NewRow();

                row["columnname"] = field.name;
                row["sourcetable"] = "SimpleAccessDataSource";
                row["columntype"] = field.type;

                row["defaultvalue"] = field.defaultvalue;

                if (field.name != "RowChanged_Internal")
                    row["readonly"] = true;
                else
                    row["readonly"] = false;

                row["displayname"] = field.name;

                row["visible"] = false;
                
                row["xmlexportfield"] = field.name;
                row["isinternal"] = field.isinternal;
                row["isunique"] = field.isunique;


                columns.Rows.Add(row);
            }

            foreach (CultureEntry culentry in CulCol.getAllCuls())
            {
                row = columns.NewRow();
                row["columnname"] = culentry.Eff.ColNameText;
                row["sourcetable"] = "SimpleAccessDataSource";
                row["columntype"] = typeof(string);
                row["readonly"] = false;
                row["displayname"] = culentry.EffDispName;
                row["visible"] = false;
                row["defaultvalue"] = "";
                row["xmlexportfield"] = "";
                row["isinternal"] = false;
                row["isunique"] = false;
                columns.Rows.Add(row);
            }
            row = columns.NewRow();
            row["columnname"] = "TextID";
            row["sourcetable"] = "SimpleAccessDataSource";
            row["columntype"] = typeof(string);
            row["readonly"] = true;
            row["displayname"] = "TextID";
            row["visible"] = true;
            row["defaultvalue"] = "";
            row["xmlexportfield"] = "";
            row["isinternal"] = false;
            row["isunique"] = false;

            columns.Rows.Add(row);


            

            return columns;
        }

        /// <summary>
        /// Tries an exclusive read open first, and any failure there is reported as the file
        /// already being open. It then returns true once the schema list has shown both toTE and
        /// tblCul, in either order, and false otherwise.
        /// </summary>
        public static bool SupportsFormat(string filename)
        {
            FileStream fs;
            try
            {
                fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (Exception ex)
            {
                throw new DataSourceException("File cannot be read as it is already opened.");
            }
            fs.Close();


            using (OleDbConnection conn = createCon(filename))
            {

                try
                {
                    conn.Open();


                    bool hasculs = false;
                    bool hastexts = false;

                    DataTable schemaTable = conn.GetSchema("Tables");
                    foreach (DataRow row in schemaTable.Rows)
                    {
                        if (row["TABLE_NAME"].Equals(toTE))
                            hastexts = true;
                        if (row["TABLE_NAME"].Equals(tblCul))
                            hasculs = true;
                        if (hasculs && hastexts)
                        {
                            conn.Close();
                            return true;
                        }
                    }
                    conn.Close();
                    return false;
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Every value for every column is accepted.
        /// </summary>
        public override ValueValidationType IsValidValue(string column, object value)
        {
            return ValueValidationType.Valid;
        }
    }
}
