/*
 * Builds and reads the tbl_expand mapping of the PostgreSQL project database. On import, texts of
 * the reference culture that differ only in their numbers are grouped, and each translation header
 * is mapped to the header that represents its group. On export, that mapping is read back and the
 * texts of mapped rows are rebuilt from their representative. GetExportTranslations finds the
 * stored source file by CRC or name and returns one row per header with one text column per
 * culture. PrepareDatabase creates the schema from numbered SQL scripts in a single transaction.
 * Progress moves through the shared _currentprogress and _progresscount counters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Telvinia.DbFactory;
using Telvinia.IO.Stream;
using Telvinia.TE.Components;
using Telvinia.Globalization;
using Telvinia.Diagnostics;

namespace Telvinia.TE.DataSource
{
    public partial class PostgreSQLDataSource : IDbDataSource
    {
        /// <summary>
        /// Rewrites tbl_expand inside the caller's transaction. The culture lists are not read by
        /// this method; the work depends only on offset, refculture and the three flags.
        /// </summary>
        private void CompressTables(int offset, ApplicationType apptype, List<Cul> current_cultures, List<Cul> import_missing_cultures, List<Cul> current_missing_cultures, Cul refculture, DbTransaction action, bool casesensitive, bool compressimport, bool compressambiguous)
        {
            DateTime now = System.DateTime.Now;

            // Without compression, each header whose id is at or above offset is mapped to itself
            // (fullid equals compressid, isambiguous false), so expansion leaves its texts as
            // stored. In this path existing tbl_expand rows are kept.
            if (!compressimport)
            {
                //Optimization for import-only
                DataTable tbl_translation_header;
                tbl_translation_header = new DataTable();
                // offset is formatted directly into the SQL text.
                DbDataAdapter adap = m_dbfactory.CreateDataAdapter(action.Connection, String.Format("select id from tbl_translation_header where id >= {0};", offset));
                adap.Fill(tbl_translation_header);
                DbCommand cmd_import_insert = m_dbfactory.CreateCommand(action, "insert into tbl_expand(fullid,compressid,isambiguous,createdate,createusr,changedate,changeusr) values(:fullid,:compressid,:isambiguous,:createdate,:createusr,:changedate,:changeusr)");
                cmd_import_insert.Parameters.Add(m_dbfactory.CreateParameter("fullid", DbType.Int64));
                cmd_import_insert.Parameters.Add(m_dbfactory.CreateParameter("compressid", DbType.Int64));
                cmd_import_insert.Parameters.Add(m_dbfactory.CreateParameter("isambiguous", DbType.Boolean));
                cmd_import_insert.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime));
                cmd_import_insert.Parameters.Add(m_dbfactory.CreateParameter("createusr", DbType.String));
                cmd_import_insert.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime));
                cmd_import_insert.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String));
                // The command is prepared once, and only the parameter values change for each
                // header.
                cmd_import_insert.Prepare();
                foreach (DataRow r in tbl_translation_header.Rows)
                {
                    cmd_import_insert.Parameters["fullid"].Value = r["id"];
                    cmd_import_insert.Parameters["compressid"].Value = r["id"];
                    cmd_import_insert.Parameters["isambiguous"].Value = false;
                    cmd_import_insert.Parameters["createdate"].Value = now;
                    cmd_import_insert.Parameters["createusr"].Value = m_temaster.Username;
                    cmd_import_insert.Parameters["changedate"].Value = now;
                    cmd_import_insert.Parameters["changeusr"].Value = m_temaster.Username;
                    cmd_import_insert.ExecuteNonQuery();
                    ReportProgress(++_currentprogress * 100 / _progresscount);
                }
                return;
            }

            DbCommand cmd;
            DataTable translation_all = new DataTable();
            translation_all.Columns.Add("id", typeof(Int32));
            translation_all.Columns.Add("tid", typeof(Int32));
            translation_all.Columns.Add("txt", typeof(String));
            translation_all.Columns.Add("contenttype", typeof(String));
            translation_all.Columns.Add("lengthref", typeof(String));

            int maxtid = 0;
            // Checks whether tbl_translation_header has a lengthref column. Without it, the query
            // returns the constant 2147483647 instead. That string does not start with "maxchars",
            // so CompressTranslations treats every text as having no length limit.
            cmd = m_dbfactory.CreateCommand(action, "SELECT Count (COLUMN_NAME) as anzahl FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'tbl_translation_header' and column_name='lengthref';");
            string command_select_all;
            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
            {
                 // The left join keeps translations whose header row is missing; their contenttype
                 // and lengthref then come back as null.
                 command_select_all= "select tt.id,tid,txt,contenttype, 2147483647 as lengthref from tbl_translation tt left join tbl_translation_header tth on tt.tid=tth.id where culture = :culture";
            }
            else
            {
                 command_select_all= "select tt.id,tid,txt,contenttype,tth.lengthref from tbl_translation tt left join tbl_translation_header tth on tt.tid=tth.id where culture = :culture";
            }

            cmd = m_dbfactory.CreateCommand(action, command_select_all);
            cmd.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String));
            // Only rows of the reference culture are read, so clustering is decided on source
            // texts alone.
            cmd.Parameters["culture"].Value = refculture.Name;
            using (DbDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    ReportProgress(++_currentprogress * 100 / _progresscount);
                    DataRow row = translation_all.NewRow();
                    int id = (int)r["id"];
                    int tid = (int)r["tid"];
                    if (tid > maxtid)
                    {
                        maxtid = tid;
                    }
                    row["id"] = id;
                    row["tid"] = tid;
                    row["txt"] = r["txt"];
                    row["contenttype"] = r["contenttype"];
                    row["lengthref"] = r["lengthref"];
                    translation_all.Rows.Add(row);
                }
            }
            ++maxtid;
            bool global_needssubstitution = false;
            Dictionary<int, List<SubstitutionEntry>> substitutions = new Dictionary<int, List<SubstitutionEntry>>();
            // The result holds one row per compressible text, with compressid set to the tid of
            // its cluster's representative. Texts made only of numbers are left out and get no
            // tbl_expand row.
            DataTable compressed_table = CompressTranslations("txt", translation_all, apptype, casesensitive, compressambiguous, refculture, ref global_needssubstitution, ref substitutions);

            // Clustering is computed over all reference-culture texts, so the whole table is
            // cleared and rewritten within the transaction rather than extended.
            cmd = m_dbfactory.CreateCommand(action, "delete from tbl_expand");
            cmd.ExecuteNonQuery();

            DbCommand cmd_expand_insert = m_dbfactory.CreateCommand(action, "insert into tbl_expand(fullid,compressid,isambiguous,createdate,createusr,changedate,changeusr) values(:fullid,:compressid,:isambiguous,:createdate,:createusr,:changedate,:changeusr)");
            cmd_expand_insert.Parameters.Add(m_dbfactory.CreateParameter("fullid", DbType.Int64));
            cmd_expand_insert.Parameters.Add(m_dbfactory.CreateParameter("isambiguous", DbType.Boolean));
            cmd_expand_insert.Parameters.Add(m_dbfactory.CreateParameter("compressid", DbType.Int64));
            cmd_expand_insert.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime));
            cmd_expand_insert.Parameters.Add(m_dbfactory.CreateParameter("createusr", DbType.String));
            cmd_expand_insert.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime));
            cmd_expand_insert.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String));
            cmd_expand_insert.Prepare();

            List<Cul> allCultures = new List<Cul>(current_cultures);
            allCultures.AddRange(current_missing_cultures);

            foreach (DataRow r in compressed_table.Rows)
            {
                ReportProgress(_currentprogress * 100 / _progresscount);
                // fullid is the text's own header tid and compressid is the representative's tid.
                // needssubstitution is true only on representative rows whose cluster held an
                // ambiguous substitution.
                cmd_expand_insert.Parameters["fullid"].Value = r["tid"];
                cmd_expand_insert.Parameters["compressid"].Value = r["compressid"];
                cmd_expand_insert.Parameters["isambiguous"].Value = r["needssubstitution"];
                cmd_expand_insert.Parameters["createdate"].Value = now;
                cmd_expand_insert.Parameters["createusr"].Value = m_temaster.Username;
                cmd_expand_insert.Parameters["changedate"].Value = now;
                cmd_expand_insert.Parameters["changeusr"].Value = m_temaster.Username;
                cmd_expand_insert.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Clusters the rows of table that differ only in their numeric parts, using two sorted
        /// passes. The first pass numbers clusters and the second picks a representative for each
        /// one. It returns copies of the input rows with compressid and needssubstitution added.
        /// substitutions receives the collected substitution entries, keyed by representative tid.
        /// </summary>
        private DataTable CompressTranslations(string refcolumn, DataTable table, ApplicationType apptype, bool casesensitive, bool compressambiguous, Cul refculture, ref bool global_needssubstitution, ref Dictionary<int, List<SubstitutionEntry>> substitutions)
        {
            // For an empty input, the returned clone lacks the compressid and needssubstitution
            // columns. Callers only iterate its rows, so this is harmless.
            if (table.Rows.Count == 0)
            {
                return table.Clone();
            }

            //first store pointers to original translations by id
            Dictionary<int, DataRow> id2RowData = new Dictionary<int, DataRow>();
            Dictionary<int, NumericSplitter> id2NumSplit = new Dictionary<int, NumericSplitter>();

            // after splitting and comparing numbers the clusters are numbered
            DataTable tbl_sorted = new DataTable();
            // Sorting must separate texts by case; case folding, when wanted, has already been
            // applied to the text itself.
            tbl_sorted.CaseSensitive = true;
            tbl_sorted.Columns.Add("id", typeof(int));
            tbl_sorted.Columns.Add("tid", typeof(int));
            //get real comparable string to compare XML tags and attributes independently from the values of the attributes
            tbl_sorted.Columns.Add("comparable", typeof(string));
            tbl_sorted.Columns.Add("numcount", typeof(int));
            tbl_sorted.Columns.Add("redundantnumbers", typeof(int));
            tbl_sorted.Columns.Add("cluster", typeof(int));
            tbl_sorted.Columns.Add("contenttype", typeof(string));	//group strings with different contents (like block texts with XML tags inline)
            tbl_sorted.Columns.Add("maxchars", typeof(int));


            DataTable compressed_table = table.Clone();
            compressed_table.Columns.Add("compressid", typeof(int));
            compressed_table.Columns.Add("needssubstitution", typeof(Boolean));

            // After each pass the progress counter is reset to its base value plus the input row
            // count. This way each pass advances progress by exactly that amount, even though rows
            // without non-numeric parts were skipped.
            int escaperows = table.Rows.Count;
            foreach (DataRow r in table.Rows)
            {
                ReportProgress(_currentprogress++ * 100 / _progresscount);
                DataRow row = tbl_sorted.NewRow();

                int id = (int)r["id"];
                TEContentType contenttype = TEContentType.ParseContentType(r["contenttype"]);
                string txt = (string)r[refcolumn];
                txt = StringOps.SubstituteXMLText(txt, false, false, contenttype);
                // Case-insensitive comparison lowercases with the reference culture's rules.
                if (!casesensitive) txt = txt.ToLower(refculture);

                //handle meta info
                int maxchars = Int32.MaxValue;

                // A LengthRef of the form "maxchars40" yields 40 from the text after the first
                // eight characters. Any other value leaves Int32.MaxValue. A non-numeric suffix
                // makes Convert.ToInt32 throw.
                if (!string.IsNullOrEmpty(r["LengthRef"].ToString()) && r["LengthRef"].ToString().StartsWith("maxchars"))
                    maxchars = Convert.ToInt32((r["LengthRef"].ToString().Substring(8)));

                // Texts whose NumericSplitter finds no non-numeric part are never added, so they
                // are never clustered.
                NumericSplitter ns = new NumericSplitter(txt);
                //only compress texts with non-numeric parts
                if (ns.NonNumericPartsCount != 0)
                {
                    id2RowData.Add(id, r);
                    id2NumSplit.Add(id, ns);
                    row["id"] = id;
                    row["tid"] = r["tid"];
                    row["comparable"] = ns.ExpressionForCompare + '\0';
                    row["numcount"] = ns.NumericPartsCount;
                    // The count of numeric parts minus DiffNumericPartsCount; the second pass uses
                    // it to order rows and to decide whether the ambiguity check runs.
                    row["redundantnumbers"] = ns.NumericPartsCount - ns.DiffNumericPartsCount;
                    row["contenttype"] = contenttype.ToString();
                    row["maxchars"] = maxchars;
                    tbl_sorted.Rows.Add(row);
                }
            }


            DataRow[] blocks;
            // The sort places rows with equal keys next to each other, so clusters can be numbered
            // by comparing each row only with the previous one.
            blocks = tbl_sorted.Select("", "comparable ASC, numcount DESC, redundantnumbers ASC, contenttype ASC, maxchars ASC");

            int newcluster, progressbase;

            newcluster = 0;
            progressbase = _currentprogress;
            for (int blocknr = 0; blocknr < blocks.Length; blocknr++)
            {
                ReportProgress(_currentprogress++ * 100 / _progresscount);
                DataRow row = blocks[blocknr];
                if (blocknr > 0)
                {
                    DataRow rowprev = blocks[blocknr - 1];
                    string comparable = (string)row["comparable"];
                    string comparable_prev = (string)rowprev["comparable"];
                    int numcount = (int)row["numcount"];
                    int numcount_prev = (int)rowprev["numcount"];
                    string contenttype = (string)row["contenttype"];
                    string contenttype_prev = (string)rowprev["contenttype"];
                    int maxchars = (int)row["maxchars"];
                    int maxchars_prev = (int)rowprev["maxchars"];
                    // A new cluster starts only when comparable, numcount or contenttype changes.
                    // maxchars and redundantnumbers affect the order but not membership, so texts
                    // with different length limits still share a cluster. For example, sorted keys
                    // A, A, B give clusters 0, 0, 1.
                    if (comparable != comparable_prev || numcount != numcount_prev || !contenttype.Equals(contenttype_prev))
                    {
                        newcluster++;
                    }
                }
                row["cluster"] = newcluster;
            }
            _currentprogress = progressbase + escaperows;
            progressbase = _currentprogress;

            //set cluster
            blocks = tbl_sorted.Select("", "cluster ASC, redundantnumbers ASC, contenttype ASC, maxchars ASC");
            newcluster = -1;
            int lastorigtid = -1;
            global_needssubstitution = false;
            for (int blocknr = 0; blocknr < blocks.Length; blocknr++)
            {
                ReportProgress(_currentprogress++ * 100 / _progresscount);
                DataRow row = blocks[blocknr];
                bool ambiguous = false;
                // Only the first row of a cluster enters this branch. It sets lastorigtid to its
                // own tid, which every later row of the same cluster receives as compressid.
                // ambiguous is reset on every row, so it can be true only on a representative.
                if (newcluster != (int)row["cluster"])
                {
                    newcluster = (int)row["cluster"];
                    // compress only when there are numbers in the translation 
                    if ((int)row["redundantnumbers"] > 0 && blocknr < blocks.Length - 1 && (int)blocks[blocknr + 1]["cluster"] == newcluster)
                    {
                        List<SubstitutionEntry> textsubstitutions = new List<SubstitutionEntry>();

                        for (int aheadnr = blocknr + 1; aheadnr < blocks.Length; aheadnr++)
                        {
                            if ((int)blocks[aheadnr]["cluster"] != newcluster)
                            {
                                break;
                            }

                            if (StringOps.HasAmbiguousSubstitution(id2NumSplit[(int)row["id"]], id2NumSplit[(int)blocks[aheadnr]["id"]], ref textsubstitutions))
                            {
                                ambiguous = true;
                                global_needssubstitution = true;
                            }
                        }

                        // store with substitution
                        if (ambiguous)
                        {
                            // Substitutions are recorded even when compressambiguous is false.
                            substitutions.Add((int)row["tid"], textsubstitutions);
                            if (!compressambiguous)
                                newcluster = -1; //set to original tid
                        }
                    }

                    lastorigtid = (int)row["tid"];
                }

                // point to the first tid in the cluster
                row = compressed_table.NewRow();
                // The row copy carries every input column. The added columns are then set to the
                // current representative's tid and the ambiguity flag.
                row.ItemArray = (object[])id2RowData[(int)blocks[blocknr]["id"]].ItemArray.Clone();
                row["compressid"] = lastorigtid;
                row["needssubstitution"] = ambiguous;

                compressed_table.Rows.Add(row);
            }
            _currentprogress = progressbase + escaperows;
            return compressed_table;
        }

        /// <summary>
        /// Returns the rows of all of tbl_translation, rebuilding in memory the texts of headers
        /// that tbl_expand maps to another header. It returns null when cancelled. Nothing is
        /// written back to the database.
        /// </summary>
        private DataTable ExpandTranslations(int sourcefileid, Cul refculture, Cul targetculture, bool expandallcultures)
        {
            Dictionary<int, int> fullid2compressid = new Dictionary<int, int>();
            //Read original data
            DataTable translation_all;
            Dictionary<int, Dictionary<string, DataRow>> TtoC2R = new Dictionary<int, Dictionary<string, DataRow>>();

            using (DbConnection action = m_dbfactory.OpenConnection(false))
            {
                // Reads every translation, not only those of one source file. Null here means
                // cancellation.
                translation_all = ReadFullTable(action, "tbl_translation");
                if (null == translation_all)
                {
                    return null;
                }

                // Without a reference culture, the rows are returned unexpanded.
                if (refculture == null) 
                    return translation_all; //Edge case for exportimport files where the sourcefile is not known

                // Maps header tid to culture name to row. A second row with the same culture for
                // one tid makes Dictionary.Add throw.
                foreach (DataRow r in translation_all.Rows)
                {
                    int tid = (int)r["tid"];
                    if (!TtoC2R.ContainsKey(tid))
                    {
                        TtoC2R.Add(tid, new Dictionary<string, DataRow>());
                    }
                    TtoC2R[tid].Add((string)r["culture"], r);
                }

                DbCommand cmd = m_dbfactory.CreateCommand(action, "select count(*) from tbl_expand");
                // The count serves only as the progress divisor. When it is zero the reader yields
                // no rows, so there is no division.
                int count = Convert.ToInt32(cmd.ExecuteScalar());

                //expansion table is sorted where rows of subsequently compressed texts point to unique texts.
                //this is used to reconstruct ambiguous texts (which were compressed)
                cmd = m_dbfactory.CreateCommand(action, "select fullid,compressid from tbl_expand");

                int cnt = 0;
                using (DbDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        if (CancellationPending) return null;
                        fullid2compressid.Add((int)r["fullid"], (int)r["compressid"]);

                        ReportProgress(++cnt * 100 / count);
                    }
                }

                cmd = m_dbfactory.CreateCommand(action, "select count(*) from tbl_translation_header");
                count = Convert.ToInt32(cmd.ExecuteScalar());

                cmd = m_dbfactory.CreateCommand(action, "select id, contenttype from tbl_translation_header;");
                cnt = 0;
                using (DbDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        if (CancellationPending) return null;

                        int id = (int)r["id"];
                        TEContentType contenttype = TEContentType.ParseContentType(r["contenttype"]);

                        // Headers with no tbl_expand row, or mapped to themselves, keep their
                        // stored texts.
                        if (fullid2compressid.ContainsKey(id))
                        {
                            int compressid = fullid2compressid[id];
                            if (compressid != id)
                            {
                                //copy representative translation into compressed (ambiguous) translations
                                DataRow rr = TtoC2R[compressid][refculture.Name];
                                DataRow rc = TtoC2R[id][refculture.Name];
                                // For every culture from CulCol.getAllCuls, including the
                                // reference culture, the row's text is derived by
                                // transitiveTranslation. It uses the row's own reference text, the
                                // representative's reference text and the representative's text in
                                // that culture. Both tids must have a row in each culture, or the
                                // indexer throws.
                                foreach (CultureEntry entry in CulCol.getAllCuls())
                                {
                                    DataRow target = TtoC2R[compressid][entry.Int.Name];
                                    DataRow compressed = TtoC2R[id][entry.Int.Name];

                                    String rc_src = (String)rc["txt"];
                                    String rr_src = (String)rr["txt"];
                                    String comp_target = (String)target["txt"];

                                    String result = StringOps.transitiveTranslation(rc_src, rr_src, comp_target, contenttype);

                                    compressed["txt"] = result;
                                }
                            }
                        }

                        ReportProgress(++cnt * 100 / count);
                    }
                }
            }

            return translation_all;
        }

        private DataTable ReadFullTable(System.Data.Common.DbConnection conn, string table)
        {
            return ReadFullTable(conn, table, null);
        }

        /// <summary>
        /// Loads the schema through FillSchema, then reads rows one at a time with a reader so
        /// progress and cancellation can be checked per row. It returns null when cancelled. table
        /// and where are inserted into the SQL text as given.
        /// </summary>
        private DataTable ReadFullTable(System.Data.Common.DbConnection conn, string table, string where)
        {
            DataTable result = new DataTable();
            string where_str = "";
            if (!string.IsNullOrEmpty(where))
                where_str = string.Format("where {0}", where);
            DbDataAdapter adap = m_dbfactory.CreateDataAdapter(conn, string.Format("select * from {0} {1} order by id;", table, where_str));
            adap.FillSchema(result, SchemaType.Source);

            DbCommand cmd = m_dbfactory.CreateCommand(conn, string.Format("select count(*) from {0} {1};", table, where_str));
            // The count is only the progress divisor; with no rows the loop never divides.
            int count = Convert.ToInt32(cmd.ExecuteScalar());

            cmd = m_dbfactory.CreateCommand(conn, string.Format("select * from {0} {1} order by id;", table, where_str));
            int cnt = 0;
            using (DbDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    if (CancellationPending) return null;
                    DataRow rr = result.NewRow();
                    object[] vals = new object[r.FieldCount];
                    r.GetValues(vals);
                    rr.ItemArray = vals;
                    result.Rows.Add(rr);

                    ReportProgress(++cnt * 100 / count);
                }
            }
            return result;
        }

        /// <summary>
        /// Raises UpdateData only when a handler is attached.
        /// </summary>
        private void OnUpdateData(int id, string column, object newval)
        {
            if (UpdateData != null)
                UpdateData(id, column, newval);
        }

        /// <summary>
        /// Looks up datasource_id in tbl_datasource_files in three steps, stopping at the first
        /// that finds a match. First, a CRC match, used only for a nonzero CRC and exactly one
        /// matching row. Second, an equal full file name. Third, when fuzzy_match is set, an equal
        /// file name without its folder. The name loops do not break, so the last matching row
        /// wins. It returns -1 when nothing matches.
        /// </summary>
        private int FindSourcefileID(long filecrc, string sourcefile, bool fuzzy_match)
        {
            int id = -1;
            DataTable tbl_sourcefiles = new DataTable();
            using (DbConnection action = m_dbfactory.OpenConnection(false))
            {
                DbDataAdapter adap = m_dbfactory.CreateDataAdapter(action, "select * from tbl_datasource_files");
                adap.Fill(tbl_sourcefiles);
            }
            if (filecrc != 0L)
            {
                DataRow[] rows;
                // If two stored files share the CRC, this step yields nothing and the search falls
                // through to the name checks.
                rows = tbl_sourcefiles.Select("sourcefilecrc = " + filecrc.ToString());
                if (rows.Length == 1)
                {
                    id = (int)rows[0]["datasource_id"];
                }
            }
            if (id != -1)
            {
                return id;
            }
            foreach (DataRow r in tbl_sourcefiles.Rows)
            {
                if (sourcefile == (string)r["filename"])
                {
                    id = (int)r["datasource_id"];
                }
            }

            if (id != -1)
            {
                return id;
            }
            if (fuzzy_match)
            {
                foreach (DataRow r in tbl_sourcefiles.Rows)
                {
                    if (Path.GetFileName(sourcefile) == Path.GetFileName((string)r["filename"]))
                    {
                        id = (int)r["datasource_id"];
                    }
                }
            }
            return id;
        }


        /// <summary>
        /// Creates the schema on first use. If tbl_info already exists in the public schema, it
        /// returns without changes. Otherwise all scripts, triggers, column definitions and default
        /// properties run in one transaction, and any database error rolls the whole transaction
        /// back.
        /// </summary>
        public void PrepareDatabase()
        {
            DbCommand cmd;

            using (DbConnection action = m_dbfactory.OpenConnection(false))
            {
                try
                {
                    // check whether tbl_info table exists
                    cmd = m_dbfactory.CreateCommand(action, "select count(*) from pg_tables where schemaname='public' and tablename='tbl_info'");
                    // PostgreSQL returns count(*) as bigint, which is why the result is cast to
                    // long.
                    if ((long)cmd.ExecuteScalar() == 1)
                    {
                        return;
                    }
                }
                catch (DbException ex)
                {
                    ErrorManager.Write("Error during empty check.", ex);
                    throw new DataSourceException("Could not create database", ex);
                }

                cmd = m_dbfactory.CreateCommand(action, "select count (*) from pg_language where lanname='plpgsql';");
                // The plpgsql language is created only when pg_language lacks it, and this happens
                // outside the script transaction.
                if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                {
                    cmd = m_dbfactory.CreateCommand(action, "CREATE LANGUAGE plpgsql;");
                    cmd.ExecuteNonQuery();
                }

                DirectoryInfo d = Helpers.TryToFindScripts(S_SCRIPT_DIR);
                if (null == d)
                {
                    throw new DataSourceException("Could not find SQL scripts.");
                }

                FileInfo[] allfiles = d.GetFiles();
                List<string> script_filenames = new List<string>();

                foreach (FileInfo fi in allfiles)
                {
                    // Only files whose name starts with a digit and ends in .sql are run.
                    if (fi.Name[0] >= '0' && fi.Name[0] <= '9' && fi.Extension == ".sql")
                    {
                        script_filenames.Add(fi.FullName);
                    }
                }
                // Scripts run in the string order of their full paths, so 10_a.sql runs before
                // 2_a.sql.
                script_filenames.Sort();

                DbTransaction action2 = action.BeginTransaction();

                string script;

                foreach (string filename in script_filenames)
                {
                    StreamReader sr = null;
                    try
                    {
                        sr = new StreamReader(filename);
                        script = sr.ReadToEnd();
                    }
                    catch (Exception e)
                    {
                        // A script that cannot be read also rolls back everything run so far.
                        action2.Rollback();
                        throw new DataSourceException(String.Format("Could not read SQL script {0}.", filename), e);
                    }
                    finally
                    {
                        if (sr != null) sr.Close();
                    }

                    try
                    {
                        cmd = m_dbfactory.CreateCommand(action2, script);
                        cmd.ExecuteNonQuery();
                    }
                    catch (DbException ex)
                    {
                        action2.Rollback();
                        ErrorManager.Write("Error during execution of SQL scripts.", ex);
                        throw new DataSourceException("Could not create database", ex);
                    }
                }

                try
                {
                    // Calls the database function createtrigger for both translation tables after
                    // all scripts have run.
                    cmd = m_dbfactory.CreateCommand(action2, "select createtrigger('tbl_translation'); select createtrigger('tbl_translation_header');");
                    cmd.ExecuteNonQuery();


                    // Translation_header
                    InsertColumnDefinition(action2, "id",            "tbl_translation_header", false, false, DbType.Int32,     "id",          "", 0, true);
                    InsertColumnDefinition(action2, "lineno",        "tbl_translation_header", true,  false, DbType.Int32,     "lineno",      "", 0, true);
                    InsertColumnDefinition(action2, "translatable",  "tbl_translation_header", false, false, DbType.Boolean,   "translatable", "", true, false);
                    InsertColumnDefinition(action2, "contenttype",   "tbl_translation_header", false, false, DbType.String,    "contenttype", "", "", false);
                    InsertColumnDefinition(action2, "createdate",    "tbl_translation_header", false, false, DbType.DateTime,  "Create Date", "", DateTime.Now, false);
                    InsertColumnDefinition(action2, "changedate",    "tbl_translation_header", false, false, DbType.DateTime,  "Change Date", "", DateTime.Now, false);
                    InsertColumnDefinition(action2, "createusr",     "tbl_translation_header", false, false, DbType.String,    "Create User", "", "", false);
                    InsertColumnDefinition(action2, "changeusr",     "tbl_translation_header", false, false, DbType.String,    "Change User", "", "", false);

                    // Translation
                    InsertColumnDefinition(action2, "tid",           "tbl_translation", false, false, DbType.Int32,     "id",          "", 0, false);
                    InsertColumnDefinition(action2, "culture",       "tbl_translation", false, false, DbType.String,    "Culture",     "", "de-DE", false);
                    InsertColumnDefinition(action2, "txt",           "tbl_translation", false, false, DbType.String,    "Text",        "", "", false);
                    InsertColumnDefinition(action2, "createdate",    "tbl_translation", false, false, DbType.DateTime,  "Create Date", "", DateTime.Now, false);
                    InsertColumnDefinition(action2, "changedate",    "tbl_translation", false, false, DbType.DateTime,  "Change Date", "", DateTime.Now, false);
                    InsertColumnDefinition(action2, "createusr",     "tbl_translation", false, false, DbType.String,    "Create User", "", "", false);
                    InsertColumnDefinition(action2, "changeusr",     "tbl_translation", false, false, DbType.String,    "Change User", "", "", false);
                    InsertColumnDefinition(action2, "editstate",     "tbl_translation", false, true,  DbType.String,    "Edit State",  "editstate", "NotEdited", false);
                    InsertColumnDefinition(action2, "customflags",   "tbl_translation", false, false, DbType.Int64,     "Custom Flags", "customflags", 0, false);


                    // Clears any client registrations within the same transaction.
                    cmd = m_dbfactory.CreateCommand(action2, "delete from tbl_connectedclients");
                    cmd.ExecuteNonQuery();

                    CreateDefaultDBProperties(action2.Connection);

                    action2.Commit();
                }
                catch (DbException ex)
                {
                    action2.Rollback();
                    ErrorManager.Write("Error during column definition.", ex);
                    throw new DataSourceException("Could not create database", ex);
                }
            }
        }

        public override IContextInformation GetContextInformation()
        {
            // Created on first request with the master user name, then the same instance is
            // reused.
            if (null == m_contextinfo) m_contextinfo = new PostgresDBContextInformation(m_dbfactory, m_temaster.Username);
            return m_contextinfo;
        }

        /// <summary>
        /// Uses only the CRC and exact full-path steps of FindSourcefileID. The file must exist, or
        /// FileStream throws.
        /// </summary>
        public bool HasExactSourcefileMatch(string sourcefile)
        {
            long filecrc;
            using (FileStream fss = new FileStream(sourcefile, FileMode.Open, FileAccess.Read))
            {
                filecrc = Helpers.CalculateCRC(fss);
                return FindSourcefileID(filecrc, sourcefile, false) != -1;
            }
        }

        /// <summary>
        /// Builds the export table for one stored source file. It finds the file's id, reads its
        /// cultures and headers, expands all translations, and fills one row per header with a
        /// "txt|&lt;culture&gt;" column for each culture. It returns null when cancelled and throws
        /// when no source file matches.
        /// </summary>
        public DataTable GetExportTranslations(string sourcefile, bool fuzzy_match, Cul expandculture, bool expandallcultures)
        {
            // retrieve sourcefile and compute CRC checksum
            long filecrc;
            FileStream fs = new FileStream(sourcefile, FileMode.Open, FileAccess.Read);
            filecrc = Helpers.CalculateCRC(fs);
            fs.Close();

            int sourcefileid = FindSourcefileID(filecrc, sourcefile, fuzzy_match);

            if (sourcefileid == -1)
            {
                throw new Telvinia.TE.Components.DataSourceException("No matching sourcefile found for " + sourcefile);
            }

            DataTable cultables = new DataTable();
            DataTable translationheader;
            using (DbConnection action = m_dbfactory.OpenConnection(false))
            {
                // The cultures registered for this source file decide which text columns the
                // result gets.
                DbDataAdapter adap = m_dbfactory.CreateDataAdapter(action, "select * from tbl_cultures where sourcefileid = " + sourcefileid.ToString());
                adap.Fill(cultables);
                // Headers are limited to this source file, while translations come from the whole
                // table through ExpandTranslations.
                translationheader = ReadFullTable(action, "tbl_translation_header", string.Format("sourcefileid={0}", sourcefileid));
                if (translationheader == null)
                    return null;
            }
            DataTable translation_all = ExpandTranslations(sourcefileid, CulCol.Src.Eff, expandculture, expandallcultures);
            if (null == translation_all)
            {
                return null;
            }

            DataTable result = Helpers.CreateTranslationDataTable();

            // key and screen are added only when the cache table has a key column, and TextID
            // likewise. The header table must then hold those columns too.
            if (m_tblCache.Columns.Contains("key"))
            {
                result.Columns.Add(new DataColumn("key", typeof(string)));
                result.Columns.Add(new DataColumn("screen", typeof(string)));
            }

            if (m_tblCache.Columns.Contains("TextID"))
            {
                result.Columns.Add(new DataColumn("TextID", typeof(string)));
            }

            Dictionary<string, Dictionary<int, DataRow>> translations = new Dictionary<string, Dictionary<int, DataRow>>();

            foreach (DataRow r in cultables.Rows)
            {
                // An empty replaceculture falls back to culture, so the column name and the
                // translation lookup both use the replacement. For example, a row with culture
                // de-DE and no replacement gives "txt|de-DE".
                if (r["replaceculture"].ToString() == "")
                    r["replaceculture"] = r["culture"];
                string culture = (string)r["replaceculture"];
                DataColumn col = new DataColumn("txt|" + culture, typeof(string));
                col.AllowDBNull = false;
                col.DefaultValue = "";
                result.Columns.Add(col); 
                Dictionary<int, DataRow> tbl = new Dictionary<int, DataRow>();
                DataRow[] rr = translation_all.Select("culture = '" + culture + "'");
                foreach (DataRow r2 in rr)
                {
                    // Indexes the culture's expanded rows by header tid. A duplicate tid for one
                    // culture makes Add throw.
                    tbl.Add((int)r2["tid"], r2);
                }
                translations.Add(culture, tbl);
            }

            int totalcount = translationheader.Rows.Count;
            int counter = 0;
            foreach (DataRow r in translationheader.Rows)
            {
                if (CancellationPending) return null;

                DataRow QLFRow = result.NewRow();

                QLFRow["id"] = r["id"];
                QLFRow["lineno"] = r["lineno"];
                QLFRow["RowChanged_Internal"] = true;

                if (m_tblCache.Columns.Contains("key"))
                {
                    QLFRow["key"] = r["key"];
                    QLFRow["screen"] = r["screen"];
                }

                if (m_tblCache.Columns.Contains("TextID"))
                {
                    QLFRow["TextID"] = r["TextID"];
                }

                foreach (DataRow r2 in cultables.Rows)
                {
                    string culture = (string)r2["replaceculture"];
                    // Every header must have a row in every listed culture, or the lookup throws
                    // KeyNotFoundException.
                    QLFRow["txt|" + culture] = (string)translations[culture][(int)r["id"]]["txt"];
                }
                result.Rows.Add(QLFRow);

                // When there are no headers the loop does not run, so totalcount is never a zero
                // divisor.
                ReportProgress(++counter * 100 / totalcount);
            }
            // AcceptChanges clears the DataRow states, while the RowChanged_Internal column set
            // above stays true.
            result.AcceptChanges();
            return result;
        }
    }
}
