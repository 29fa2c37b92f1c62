/*
 * Stores imported source files, their cultures and translation texts in PostgreSQL tables, and
 * reads back a summary of what has been imported. ImportDataSourceFile writes a tbl_datasource row
 * plus the raw file bytes and CRCs, and returns a tbl_datasource id. ImportedFiles,
 * ImportNewCultures and ImportNewTranslations link their rows through a sourcefileid that points
 * at that id. SynchronizeTableDefs adds new data source columns to tbl_translation_header and its
 * _rev table. CreateUncompressedTables turns the import rows into in-memory header and per-culture
 * translation tables, which ImportNewTranslations writes out. The private steps all take a
 * DbTransaction, and two of them advance the shared _currentprogress counter against
 * _progresscount.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telvinia.IO.Stream;
using Telvinia.Data;
using Telvinia.Globalization;
using Telvinia.DbFactory;
using Telvinia.TE.Components;

namespace  Telvinia.TE.DataSource
{
    public partial class PostgreSQLDataSource : IDbDataSource
    {
        /// <summary>
        /// Runs two queries on a fresh connection each time it is read and returns a new list.
        /// First it builds one CultureCollection per source file from every tbl_cultures row. Then
        /// it adds one ImportedFileInfo per non-internal source file that has translation header
        /// rows, carrying that file's collection.
        /// </summary>
        public override List<ImportedFileInfo> ImportedFiles
        {
            get
            {
                List<ImportedFileInfo> importedfiles = new List<ImportedFileInfo>();
                // Keyed by sourcefileid and filled completely before the second query, so each
                // file row found later can look up its cultures.
                Dictionary<int,CultureCollection> cultures = new Dictionary<int,CultureCollection>();
                using (DbConnection conn = m_dbfactory.OpenConnection(false))
                {
                    DbCommand command = m_dbfactory.CreateCommand(conn,"select * from tbl_cultures");
                    using(DbDataReader reader = command.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            int fileid = (int)reader["sourcefileid"];
                            // Several tbl_cultures rows share one file id; only the first one
                            // creates the collection.
                            if(cultures.ContainsKey(fileid)==false)
                            {
                                cultures.Add(fileid,new CultureCollection());
                            }
                            string internalculturestring = reader["culture"].ToString();
                            Cul internalculturedb;
                            // A culture string that CulFac.FromIETF rejects becomes
                            // InvariantCulture. The raw text still reaches AddInternalCulture
                            // below, so the entry keeps its original string.
                            try
                            {
                                internalculturedb = Telvinia.Globalization.CulFac.FromIETF(internalculturestring,false);
                            }
                            catch(ArgumentException)
                            {
                                internalculturedb = Cul.InvariantCulture;
                            }
                            Cul effectiveculturedb;
                            // An empty replaceculture means the effective Cul is the internal one.
                            // Otherwise it is parsed without a catch, so an ArgumentException here
                            // ends the whole getter.
                            if(string.IsNullOrEmpty((string)reader["replaceculture"]))
                            {
                                effectiveculturedb = internalculturedb;
                            }
                            else
                            {
                                effectiveculturedb = CulFac.FromIETF((string)reader["replaceculture"],false);
                            }
                            CultureEntry culentry = cultures[fileid].AddInternalCulture(internalculturedb,internalculturestring);
                            culentry.SetEff(effectiveculturedb);
                        }
                    }
                    // Counts tbl_translation_header rows per source file. The query starts from
                    // the header table, so a file with no header rows is not listed. The where
                    // clause on t1.applicationtype also drops header rows with no matching
                    // tbl_datasource row, as well as files marked 'internal'.
                    command = m_dbfactory.CreateCommand(conn,"select sourcefileid,t1.sourcefilename,t1.applicationtype,t1.sourcefiletype,count(t2.id) from tbl_translation_header t2 left join tbl_datasource t1 on sourcefileid=t1.id where t1.applicationtype<>'internal' group by sourcefileid,t1.sourcefilename,t1.applicationtype,t1.sourcefiletype");
                    using(DbDataReader reader = command.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            ImportedFileInfo data = new ImportedFileInfo();
                            data.FileName = (string)reader[1];
                            // Enum.Parse is case-sensitive and needs the stored text to equal an
                            // enum member name. ImportDataSourceFile writes these columns with
                            // ToString(), so values written there round-trip.
                            data.AppType = (ApplicationType)Enum.Parse(typeof(ApplicationType),(string)reader[2]);
                            data.FileType = (FileType)Enum.Parse(typeof(FileType),(string)reader[3]);
                            // PostgreSQL's count() returns bigint, which arrives boxed as a long.
                            // A direct (int) cast would throw, so Convert.ToInt32 is used instead.
                            data.TextCount = Convert.ToInt32(reader[4]);
                            // Each listed file needs at least one tbl_cultures row. Otherwise this
                            // dictionary lookup throws KeyNotFoundException.
                            data.Cultures = cultures[(int)reader[0]];
                            importedfiles.Add(data);
                        }
                    }
                    // Returning inside the using block disposes the connection only after both
                    // readers have been fully consumed.
                    return importedfiles;
                }
            }
        }
        
        public override int MaxCultures
        {
            get { return -1; }
        }

        public override bool CanSave
        {
            get { return false; }
        }

        public override bool CanAddNewRecords
        {
            get { return false; }
        }

        public override bool SupportsContextInformation
        {
            get { return true; }
        }
        
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal. For example,
        /// O'Brien becomes O''Brien. Convert.ToString turns null and DBNull into an empty string,
        /// so the literal becomes ''.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return Convert.ToString(value).Replace("'","''");
        }
        
        // Quotes a column name, folding ASCII letters to lower case as PostgreSQL does for unquoted names.
        private static string QuoteIdentifier(string name)
        {
            char[] chars = name.ToCharArray();
            for(int i=0;i<chars.Length;i++)
            {
                // Only ASCII A to Z are lowered, by adding 32, the distance from 'A' to 'a'. Other
                // letters keep their case, so "MyCol" becomes "mycol" while accented capitals stay
                // as they are.
                if(chars[i]>='A' && chars[i]<='Z')
                {
                    chars[i] = (char)(chars[i]+32);
                }
            }
            // Embedded double quotes are doubled before the name is wrapped. For example, a"b
            // becomes "a""b".
            return "\"" + new string(chars).Replace("\"","\"\"") + "\"";
        }
        
        private void InsertColumnDefinition(DbTransaction action,string columnname,string sourcetable,bool rdonly,bool visible,DbType columntype,string displayname,string xml,object defaultvalue,bool isunique)
        {
            // Values are formatted straight into the SQL text. Strings go through
            // EscapeSqlLiteral, the bools print as True or False, which PostgreSQL accepts as
            // boolean input, and columntype is stored as the DbType member name, such as 'String'.
            string query = string.Format("insert into tbl_column_definitions(columnname, sourcetable, readonly, visible, columntype, displayname, xmlexportfield, defaultvalue, isunique) values ('{0}', '{1}', {2}, {3}, '{4}', '{5}', '{6}', '{7}', '{8}')",
                                         EscapeSqlLiteral(columnname), EscapeSqlLiteral(sourcetable), rdonly, visible, columntype, EscapeSqlLiteral(displayname), EscapeSqlLiteral(xml), EscapeSqlLiteral(defaultvalue), isunique);
            DbCommand cmd = action.Connection.CreateCommand();
            cmd.CommandText = query;
            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Inserts the tbl_datasource row, reads back its id, and stores the file bytes with their
        /// CRC in tbl_datasource_files. JavaProperties sources store one row for the main stream
        /// plus one row per stream in FileStreamList. Every file row points at the same
        /// datasource_id.
        /// </summary>
        private int ImportDataSourceFile(FileDataSource datasource,DbTransaction action)
        {
            FileExists(datasource);
            int dataid;
            long crcvalue;
            Byte[] data;
            DbCommand cmd;
            cmd = m_dbfactory.CreateCommand(action,"insert into tbl_datasource(sourcefilename,sourcefiletype,applicationtype) " +
                                            "values(:sourcefilename,:sourcefiletype,:applicationtype)");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefilename",DbType.String,datasource.Filename));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefiletype",DbType.String,datasource.FileType.ToString()));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("applicationtype",DbType.String,datasource.ApplicationType.ToString()));
            cmd.ExecuteNonQuery();
            // Takes the highest id in tbl_datasource as the id of the row inserted just above.
            cmd = m_dbfactory.CreateCommand(action,"select max(id) from tbl_datasource");
            dataid = (int)cmd.ExecuteScalar();
            if(datasource.ApplicationType==ApplicationType.JavaProperties)
            {
                // The CRC is computed first. The seek that follows rewinds the stream so ReadBytes
                // reads it from the start, wherever CalculateCRC left the position.
                crcvalue = Helpers.CalculateCRC(datasource.FileStream);
                BinaryReader sourcefilebr = new BinaryReader(datasource.FileStream);
                sourcefilebr.BaseStream.Seek(0,SeekOrigin.Begin);
                // The stream length is cast to int for ReadBytes, so a stream is read in one call
                // of at most int.MaxValue bytes.
                data = sourcefilebr.ReadBytes((int)datasource.FileStream.Length);
                cmd = m_dbfactory.CreateCommand(action,"insert into tbl_datasource_files(" +
                                                     "sourcefiledata,filename,sourcefilecrc,datasource_id) " +
                                                     "values(:sourcefiledata,:filename,:sourcefilecrc,:datasource_id)");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("datasource_id",DbType.Int32,dataid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefiledata",DbType.Binary,data));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("filename",DbType.String,datasource.Filename));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefilecrc",DbType.Int64,crcvalue));
                cmd.ExecuteNonQuery();
                // The cast to JavaPropertiesDataSource relies on the ApplicationType check above.
                // Each extra stream is stored under its own Name rather than datasource.Filename.
                foreach(System.Collections.DictionaryEntry entry in ((JavaPropertiesDataSource)datasource).FileStreamList)
                {
                    crcvalue = Helpers.CalculateCRC((FileReaderWriter)entry.Value);
                    sourcefilebr = new BinaryReader((FileReaderWriter)entry.Value);
                    sourcefilebr.BaseStream.Seek(0,SeekOrigin.Begin);
                    data = sourcefilebr.ReadBytes((int)((FileReaderWriter)entry.Value).Length);
                    cmd = m_dbfactory.CreateCommand(action,"insert into tbl_datasource_files(" +
                                                     "sourcefiledata,filename,sourcefilecrc,datasource_id) " +
                                                     "values(:sourcefiledata,:filename,:sourcefilecrc,:datasource_id)");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("datasource_id",DbType.Int32,dataid));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefiledata",DbType.Binary,data));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("filename",DbType.String,((FileReaderWriter)entry.Value).Name));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefilecrc",DbType.Int64,crcvalue));
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                // Every other application type stores just its single main stream.
                crcvalue = Helpers.CalculateCRC(datasource.FileStream);
                BinaryReader sourcefilebr = new BinaryReader(datasource.FileStream);
                sourcefilebr.BaseStream.Seek(0,SeekOrigin.Begin);
                data = sourcefilebr.ReadBytes((int)datasource.FileStream.Length);
                cmd = m_dbfactory.CreateCommand(action,"insert into tbl_datasource_files(" +
                                                     "sourcefiledata,filename,sourcefilecrc,datasource_id) " +
                                                     "values(:sourcefiledata,:filename,:sourcefilecrc,:datasource_id)");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("datasource_id",DbType.Int32,dataid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefiledata",DbType.Binary,data));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("filename",DbType.String,datasource.Filename));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefilecrc",DbType.Int64,crcvalue));
                cmd.ExecuteNonQuery();
            }
            // Queries max(id) again and returns it. This is the same value as before as long as no
            // other tbl_datasource row was inserted in between.
            cmd = m_dbfactory.CreateCommand(action,"select max(id) from tbl_datasource");
            dataid = (int)cmd.ExecuteScalar();
            return(dataid);
        }

        /// <summary>
        /// Compares the data source's translation columns with the tbl_translation_header entries
        /// in tbl_column_definitions, and adds any missing column. Each missing column gets a
        /// definition row, a new column in tbl_translation_header and tbl_translation_header_rev, a
        /// default in both tables, and its default value written into every existing header row.
        /// Returns the rows of the columns it added, or an empty list if none were added.
        /// </summary>
        private List<DataRow> SynchronizeTableDefs(DataSourceBase datasource,DbTransaction action)
        {
            DataTable translation_table_definition = new DataTable();
            DataTable current_definition = new DataTable();
            List<DataRow> new_columns = new List<DataRow>();
            
            String columnname = null;
            DbParameter parameter;
            DbCommand cmd;
            String notdefaultstringupdatecall;
            String defaultstringupdatecall;
            
            // The stored definitions are loaded once, so columns added during this loop are not
            // seen again by the Select below.
            DbDataAdapter adapter = m_dbfactory.CreateDataAdapter(action.Connection,"select * from tbl_column_definitions");
            adapter.Fill(translation_table_definition);
            
            current_definition = datasource.GetTranslationColumns();
            foreach(DataRow row in current_definition.Rows)
            {
                columnname = (string)row["columnname"];
                // Internal columns are never synchronized.
                if((bool)row["isinternal"]==false)
                {
                    // DataTable.Select filter. Brackets guard the column names, and quotes in the
                    // value are doubled. Names containing "|" and names starting with "isinternal"
                    // are skipped even when undefined.
                    if(translation_table_definition.Select(String.Format("[{0}]='{1}' AND [{2}]='{3}'",
                                                                          "columnname",columnname.Replace("'","''"),
                                                                          "sourcetable","tbl_translation_header")).Length==0 &&
                       columnname.Contains("|")==false && 
                       columnname.StartsWith("isinternal")==false)
                    {
                        // The definition row is inserted before the ALTER statements, and all of
                        // it goes through the same transaction's connection.
                        InsertColumnDefinition(action,
                                               (string)row["columnname"],
                                               "tbl_translation_header",
                                               (bool)row["readonly"],
                                               (bool)row["visible"],
                                               m_dbfactory.DbTypeMappings[(Type)row["columntype"]],
                                               (string)row["displayname"],
                                               (string)row["xmlexportfield"],
                                               row["defaultvalue"],
                                               (bool)row["isunique"]);
                        new_columns.Add(row);
                        // A throwaway parameter exists only so GetNativeTypeName can turn the
                        // mapped DbType into a PostgreSQL type name for the ALTER statements.
                        parameter = m_dbfactory.CreateParameter("fake",m_dbfactory.DbTypeMappings[(Type)row["columntype"]]);
                        cmd = m_dbfactory.CreateCommand(action,String.Format("alter table {0} add column {1} {2};",
                                                                          "tbl_translation_header",
                                                                          QuoteIdentifier((string)row["columnname"]),
                                                                          m_dbfactory.GetNativeTypeName(parameter)));
                        cmd.ExecuteNonQuery();
                        // The _rev table receives the same column, so both tables keep matching
                        // shapes.
                        cmd = m_dbfactory.CreateCommand(action,String.Format("alter table {0}_rev add column {1} {2};",
                                                                          "tbl_translation_header",
                                                                          QuoteIdentifier((string)row["columnname"]),
                                                                          m_dbfactory.GetNativeTypeName(parameter)));
                        cmd.ExecuteNonQuery();
                        // String columns get their default quoted, and all other types use it
                        // bare. For example, a default of 0 on an integer column yields set
                        // default 0, while "n/a" on a string column yields set default 'n/a'.
                        if(m_dbfactory.DbTypeMappings[(Type)row["columntype"]]==DbType.String)
                        {
                            // notdefaultstringupdatecall targets tbl_translation_header and
                            // defaultstringupdatecall targets the _rev table. The latter variable
                            // is reused below for the row update.
                            notdefaultstringupdatecall = "alter table {0} alter {1} set default '{2}';";
                            defaultstringupdatecall = "alter table {0}_rev alter {1} set default '{2}';";
                        }
                        else
                        {
                            notdefaultstringupdatecall = "alter table {0} alter {1} set default {2};";
                            defaultstringupdatecall = "alter table {0}_rev alter {1} set default {2};";
                        }
                        cmd = m_dbfactory.CreateCommand(action,String.Format(notdefaultstringupdatecall,
                                                                             "tbl_translation_header",
                                                                             QuoteIdentifier((string)row["columnname"]),
                                                                             EscapeSqlLiteral(row["defaultvalue"])));
                        cmd.ExecuteNonQuery();
                        cmd = m_dbfactory.CreateCommand(action,String.Format(defaultstringupdatecall,
                                                                             "tbl_translation_header",
                                                                             QuoteIdentifier((string)row["columnname"]),
                                                                             EscapeSqlLiteral(row["defaultvalue"])));
                        cmd.ExecuteNonQuery();
                        // Setting a column default does not touch existing rows, so this update
                        // writes the default value into every current tbl_translation_header row.
                        // The _rev table is not updated here.
                        if(m_dbfactory.DbTypeMappings[(Type)row["columntype"]]==DbType.String)
                        {
                            defaultstringupdatecall = "update {0} set {1} = '{2}';";
                        }
                        else
                        {
                            defaultstringupdatecall = "update {0} set {1} = {2};";
                        }
                        cmd = m_dbfactory.CreateCommand(action,String.Format(defaultstringupdatecall,
                                                                             "tbl_translation_header",
                                                                             QuoteIdentifier((string)row["columnname"]),
                                                                             EscapeSqlLiteral(row["defaultvalue"])));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            return(new_columns);
        }
        
        /// <summary>
        /// Writes one tbl_cultures row per entry from getCulsForImport, all tied to sourcefileid,
        /// using a single prepared command whose parameter values are reassigned for each entry.
        /// </summary>
        private void ImportNewCultures(DataSourceBase datasource,Cul refculture,int sourcefileid,DbTransaction action)
        {
            DbCommand cmd;
            cmd = m_dbfactory.CreateCommand(action,"insert into tbl_cultures(culture," +
                                                            "replaceculture, " +
                                                            "sourcefileid,sourcefilelanguage," +
                                                            "sourcefilecolumnindex," +
                                                            "codepage,mappingcodepage,compression) " +
                                                            "values(:culture,:replaceculture, :sourcefileid," +
                                                            ":sourcefilelanguage,:sourcefilecolumnindex," +
                                                            ":codepage,:mappingcodepage," +
                                                            ":compression)");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("culture",DbType.String));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("replaceculture",DbType.String));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefileid",DbType.Int32));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefilelanguage",DbType.String));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefilecolumnindex",DbType.Int32));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("codepage",DbType.Int32));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("mappingcodepage",DbType.Int32));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("compression",DbType.Boolean));
            cmd.Prepare();
            foreach(CultureEntry entry in datasource.CulCol.getCulsForImport())
            {
                // For an entry whose Int is InvariantCulture, the raw IntCulStr is stored rather
                // than the culture name. The ImportedFiles getter then maps the same string back
                // to InvariantCulture and keeps the text.
                if(entry.Int==Cul.InvariantCulture)
                {
                    cmd.Parameters["culture"].Value = entry.IntCulStr;
                }
                else
                {
                    cmd.Parameters["culture"].Value = entry.Int.Name;
                }
                // Eff.Name is always written. The ImportedFiles getter therefore parses
                // replaceculture even when it equals culture, because it sees a non-empty value.
                cmd.Parameters["replaceculture"].Value = entry.Eff.Name;
                cmd.Parameters["sourcefileid"].Value = sourcefileid;
                cmd.Parameters["sourcefilelanguage"].Value = entry.EffDispName;
                // The column index is stored as -1 for every entry, and both codepage columns
                // receive Eff.LCID.
                cmd.Parameters["sourcefilecolumnindex"].Value = -1;
                cmd.Parameters["codepage"].Value = entry.Eff.LCID;
                cmd.Parameters["mappingcodepage"].Value = entry.Eff.LCID;
                // compression is true only for the entry whose effective Cul equals refculture.
                cmd.Parameters["compression"].Value = entry.Eff.Equals(refculture);
                cmd.ExecuteNonQuery();
            }
        }
        
        
        /// <summary>
        /// Builds the in-memory header and translation tables from the column definitions, then
        /// fills them from tblimporttrans. Each import row yields one header row, one translation
        /// row per imported culture, and one translation row with empty converted text per culture
        /// in import_missing_cultures. Numeric reference texts are copied into the import row's
        /// other culture columns, so this mutates tblimporttrans.
        /// </summary>
        private void CreateUncompressedTables(ref DataTable tbl_header, ref DataTable tbl_trans, DataTable tbl_column_defs, CultureCollection import_cultures, List<Cul> import_missing_cultures, DataTable tblimporttrans,Cul refculture,bool keepnumbers)
        {
            DataColumn newcol;
            DataRow row;
            
            foreach(DataRow col in tbl_column_defs.Rows)
            {
                // Each column takes its default from the definition, so columns the import data
                // does not fill keep that value.
                newcol = new DataColumn((string)col["columnname"],m_dbfactory.GetTypeFromDBTypeString((string)col["columntype"]));
                newcol.DefaultValue = col["defaultvalue"];
                // Definitions for any other sourcetable are ignored.
                if(col["sourcetable"].Equals("tbl_translation_header"))
                {
                    tbl_header.Columns.Add(newcol);
                }
                else if(col["sourcetable"].Equals("tbl_translation"))
                {
                    tbl_trans.Columns.Add(newcol);
                }
            }
            string culvalue;
            bool isnumber;
            foreach(DataRow entry in tblimporttrans.Rows)
            {
                // One progress step per import row. With integer division, step 3 of 8 reports 37.
                // _progresscount must be nonzero.
                _currentprogress++;
                ReportProgress((_currentprogress*100)/_progresscount);
                
                TEContentType cont = TEContentType.ParseContentType(entry["contenttype"]);
                
                // Only header columns that also exist in the import table are copied. The row is
                // added before translatable is set, and the later assignment still reaches the
                // same DataRow.
                row = tbl_header.NewRow();
                foreach(DataColumn col in tbl_header.Columns)
                {
                    if(tblimporttrans.Columns.Contains(col.ColumnName)==true)
                    {
                        row[col] = entry[col.ColumnName];
                    }
                }
                tbl_header.Rows.Add(row);
                
                // When the import has no culture whose effective Cul is refculture, translatable
                // keeps its column default.
                if(import_cultures.HasEffCul(refculture))
                {
                    culvalue = (string)entry[refculture.ColNameText];
                    if(cont.IsXMLContent==true)
                    {
                        // XML content is reduced through SubstituteXMLText before the blank and
                        // number checks.
                        culvalue = StringOps.SubstituteXMLText(culvalue,true,true,cont);
                    }
                    // A blank or whitespace-only reference text marks the row as not translatable.
                    if(culvalue.Trim()=="")
                    {
                        row["translatable"] = false;
                    }
                    else
                    {
                        //at this point, it is assumed that if the text value of the reference culture
                        //            is a number, then all all other portal cultures
                        //            have the same text values, i.e ignore the decimal-point rule
                        isnumber = StringOps.IsNumber(culvalue);
                        if(isnumber==true)
                        {
                            foreach(CultureEntry culentry in import_cultures.getCulsForImport())
                            {
                                if(culentry.Eff.Equals(refculture)==false)
                                {
                                    entry[culentry.Eff.ColNameText] = entry[refculture.ColNameText];
                                }
                            }
                        }
                        // Numbers follow keepnumbers, and any other non-blank text is
                        // translatable. For example, "42" with keepnumbers false gives false.
                        row["translatable"] = (isnumber?keepnumbers:true);
                    }
                }
                // Every translation row copies the shared import columns except txt. It then sets
                // culture to the effective name, txt from that Cul's ColNameText column, and tid
                // from the import row's id.
                foreach(CultureEntry culentry in import_cultures.getCulsForImport())
                {
                    row = tbl_trans.NewRow();
                    foreach(DataColumn col in tbl_trans.Columns)
                    {
                        if(col.ColumnName!="txt" && tblimporttrans.Columns.Contains(col.ColumnName)==true)
                        //either non-culture related or UOI
                        {
                            row[col] = entry[col.ColumnName];
                        }
                    }
                    row["culture"] = culentry.EffName;
                    row["txt"] = entry[culentry.Eff.ColNameText];
                    row["tid"] = entry["id"];
                    tbl_trans.Rows.Add(row);
                }
                //Create all other translations
                foreach(Cul culture in import_missing_cultures)
                {
                    // Rows for cultures absent from the import skip every txt| column and fill tid
                    // from id.
                    row = tbl_trans.NewRow();
                    foreach(DataColumn col in tbl_trans.Columns)
                    {
                        if(col.ColumnName.StartsWith("txt|")==false && tblimporttrans.Columns.Contains(col.ColumnName)==true) //either non-culture related or UOI
                        {
                            row[col] = entry[col.ColumnName];
                        }
                        else if(col.ColumnName=="tid")
                        {
                            row[col] = entry["id"];
                        }
                    }
                    row["culture"] = culture.Name;
                    // The missing culture's text is ConvertText applied to an empty string for
                    // this content type.
                    row["txt"] = StringOps.ConvertText("",cont);
                    row["tid"] = entry["id"];
                    tbl_trans.Rows.Add(row);
                }
            }
        }
        
        /// <summary>
        /// Writes the header rows, then the translation rows, shifting every id and tid by offset
        /// so the two tables stay linked. For example, header id 5 with offset 1000 is stored as
        /// 1005, and its translations use tid 1005. Then, for each tid that has a row in
        /// CulCol.Src.Eff's culture, it adds empty-text rows for missing_cultures.
        /// </summary>
        private void ImportNewTranslations(int offset, DataTable tbl_header, DataTable tbl_trans,int sourcefileid, List<Cul> missing_cultures,DbTransaction action)
        {
            DateTime importtime = DateTime.Now;
            // For header columns id and text the result is: insert into
            // tbl_translation_header("id","text",sourcefileid) values(:p0,:p1,:sourcefileid).
            string insert_statement = "insert into tbl_translation_header({0}sourcefileid) values({1}:sourcefileid);";
            string field_names = "";
            string field_values = "";
            for(int i=0;i<tbl_header.Columns.Count;i++)
            {
                field_names = field_names + QuoteIdentifier(tbl_header.Columns[i].ColumnName) + ",";
                field_values = field_values + ":p" + i + ",";
            }
            DbCommand cmd = m_dbfactory.CreateCommand(action,string.Format(insert_statement,field_names,field_values));
            // Parameter i is added in column order, so Parameters[i] matches Columns[i], and
            // sourcefileid comes last.
            for(int i=0;i<tbl_header.Columns.Count;i++)
            {
                cmd.Parameters.Add(m_dbfactory.CreateParameter("p" + i,m_dbfactory.DbTypeMappings[tbl_header.Columns[i].DataType]));
            }
            cmd.Parameters.Add(m_dbfactory.CreateParameter("sourcefileid",DbType.Int32));
            cmd.Prepare();
            foreach(DataRow row in tbl_header.Rows)
            {
                _currentprogress++;
                ReportProgress((_currentprogress*100)/_progresscount);
                
                for(int i=0;i<tbl_header.Columns.Count;i++)
                {
                    DataColumn col = tbl_header.Columns[i];
                    //we need to fix the id, afterall, it is a serial
                    if(col.ColumnName=="id")
                    {
                        // The id column has to be an int. Without the offset, the imported ids
                        // would be written unchanged.
                        cmd.Parameters[i].Value = offset + (int)row["id"];
                    }
                    else
                    {
                        cmd.Parameters[i].Value = row[col];
                    }
                }
                cmd.Parameters["sourcefileid"].Value = sourcefileid;
                // The four audit columns must exist in tbl_header. Otherwise IndexOf returns -1
                // and the indexer throws. These assignments overwrite any imported values with the
                // import time and the current user.
                cmd.Parameters[tbl_header.Columns.IndexOf("createdate")].Value = importtime;
                cmd.Parameters[tbl_header.Columns.IndexOf("createusr")].Value = m_temaster.Username;
                cmd.Parameters[tbl_header.Columns.IndexOf("changedate")].Value = importtime;
                cmd.Parameters[tbl_header.Columns.IndexOf("changeusr")].Value = m_temaster.Username;
                cmd.ExecuteNonQuery();
            }
            
            // The same offset as the header insert is applied to tid, so each translation points
            // at its shifted header row.
            cmd = m_dbfactory.CreateCommand(action,"insert into tbl_translation(tid,culture,txt,createdate,createusr,changedate,changeusr) " +
                                                     "values(:tid,:culture,:txt,:createdate,:createusr,:changedate,:changeusr)");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("tid",DbType.Int64));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("culture",DbType.String));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("txt",DbType.String));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate",DbType.DateTime));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("createusr",DbType.String));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate",DbType.DateTime));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr",DbType.String));
            cmd.Prepare();
            foreach(DataRow row in tbl_trans.Rows)
            {
                _currentprogress++;
                ReportProgress((_currentprogress*100)/_progresscount);
                
                cmd.Parameters["tid"].Value = offset + ((int)row["tid"]);
                cmd.Parameters["culture"].Value = row["culture"];
                cmd.Parameters["txt"].Value = row["txt"];
                cmd.Parameters["createdate"].Value = importtime;
                cmd.Parameters["createusr"].Value = m_temaster.Username;
                cmd.Parameters["changedate"].Value = importtime;
                cmd.Parameters["changeusr"].Value = m_temaster.Username;
                cmd.ExecuteNonQuery();
            }
            List<int> sourcetidlist = new List<int>();
            // The select is not limited to the tids just inserted. It returns every
            // tbl_translation tid whose culture equals the source culture's effective name.
            if(CulCol.Count>0)
            {
                cmd = m_dbfactory.CreateCommand(action,String.Format("select tid from {0} where {1} = :culture;","tbl_translation",
                                                                                                           "culture"));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("culture",DbType.String,CulCol.Src.Eff.Name));
                using(DbDataReader rdr = cmd.ExecuteReader())
                {
                    while(rdr.Read())
                    {
                        sourcetidlist.Add((int)rdr["tid"]);
                    }
                }
            }
            cmd = m_dbfactory.CreateCommand(action,"insert into tbl_translation(tid,culture,txt,createdate,createusr,changedate,changeusr) " +
                                                     "values(:tid,:culture,:txt,:createdate,:createusr,:changedate,:changeusr)");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("tid",DbType.Int64));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("culture",DbType.String));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("txt",DbType.String));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate",DbType.DateTime));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("createusr",DbType.String));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate",DbType.DateTime));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr",DbType.String));
            cmd.Prepare();
            // Progress advances once per tid, while one row is inserted per missing culture for
            // it. Each of those rows gets an empty txt and the same audit values.
            foreach(int entry in sourcetidlist)
            {
                _currentprogress++;
                ReportProgress((_currentprogress*100)/_progresscount);
                
                foreach(Cul notimportedculture in missing_cultures)
                {
                    cmd.Parameters["tid"].Value = entry;
                    cmd.Parameters["culture"].Value = notimportedculture.Name;
                    cmd.Parameters["txt"].Value = "";
                    cmd.Parameters["createdate"].Value = importtime;
                    cmd.Parameters["createusr"].Value = m_temaster.Username;
                    cmd.Parameters["changedate"].Value = importtime;
                    cmd.Parameters["changeusr"].Value = m_temaster.Username;
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
