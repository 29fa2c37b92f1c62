/*
 * Computes word and text statistics for a translation project held in PostgreSQL, reads and writes
 * the single project-properties record in tbl_info, and manages revisions by copying live tables
 * to and from their "_rev" twin tables. getStats drives the statistics. It builds a tid-to-text
 * map for the source culture, derives gross ("bruto") and net counts from the cached rows in
 * m_tblCache plus direct counts from tbl_translation, groups the compression details into classes,
 * and appends per-file counts. Every text is passed through StringOps.SubstituteXMLText before
 * StringOps.SplitWordsForStatistics counts its words. CreateNewRevision and SwitchToRevision each
 * do all their copying inside one transaction and update tbl_info.currentrevision before
 * committing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Telvinia.Data;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;
using Telvinia.DbFactory;
using TEMaster;
using System.Data.Common;

namespace Telvinia.TE.DataSource {
	public partial class PostgreSQLDataSource : IDbDataSource {
		
		/// <summary>
		/// Counts the words and texts of one source file. The words come from the texts in
		/// htblTransFull, looked up by the header ids that belong to sourcefileid. Every header id
		/// must be a key of htblTransFull; a missing one throws KeyNotFoundException out of the
		/// method. nTexts is the number of header rows, whether or not their text yields any words.
		/// For example, two headers whose texts split into 2 and 1 words give nwords 3 and nTexts
		/// 2.
		/// </summary>
		private void getFileStats(DbConnection _conn, int sourcefileid, out int nwords, out int nTexts, Dictionary<int, string> htblTransFull) {
			nwords = 0;
			DbDataAdapter dbadapterfilestats;
			DataTable tblFileStats = new DataTable();
			dbadapterfilestats = m_dbfactory.CreateDataAdapter(_conn, "select id, contenttype from tbl_translation_header where sourcefileid = " + sourcefileid);
			dbadapterfilestats.Fill(tblFileStats);
			foreach (DataRow rowFileStats in tblFileStats.Rows) {
				try {
					String sourcetext = htblTransFull[(int)rowFileStats["id"]];
					TEContentType contenttype = TEContentType.ParseContentType(rowFileStats["contenttype"]);
					sourcetext = StringOps.SubstituteXMLText(sourcetext, true, true, contenttype);
					List<String> sourcewordsfiltered = StringOps.SplitWordsForStatistics(sourcetext);
					nwords += sourcewordsfiltered.Count;
				} catch (Exception) {
					throw;
				}
			}
			nTexts = tblFileStats.Rows.Count;
		}

		/// <summary>
		/// Builds one StatisticsFile per row of tbl_datasource, each from the word and text counts
		/// of getFileStats, sharing the caller's connection and text map.
		/// </summary>
		private List<StatisticsFile> getFilesStats(DbConnection _conn, Dictionary<int, string> htblTransFull) {
			List<StatisticsFile> lstFileStats = new List<StatisticsFile>();
			DataTable tblDataSource = new DataTable();
			DbDataAdapter dbadapterdatasource = m_dbfactory.CreateDataAdapter(_conn, "select * from tbl_datasource");
			dbadapterdatasource.Fill(tblDataSource);
			foreach (DataRow rowDataSource in tblDataSource.Rows) {
				String filename = (String)rowDataSource["sourcefilename"];
				int sourcefileid = (int)rowDataSource["id"];
				// Equals on the boxed column value skips only rows whose applicationtype is
				// exactly "internal"; a DBNull value is not equal, so such rows are counted.
				if (!rowDataSource["applicationtype"].Equals("internal")) {
					int nwords, nTexts;
					getFileStats(_conn, sourcefileid, out nwords, out nTexts, htblTransFull);
					lstFileStats.Add(new StatisticsFile(filename, nTexts, nwords));
				}
			}
			return lstFileStats;
		}
		
		/// <summary>
		/// Groups the cached rows by their "compressed" value, which acts as a repeat factor for
		/// the row. Each group splits into translatable ("shown") and non-translatable ("hiddn")
		/// counts. Text counts add the factor itself, and word counts add the row's word count
		/// times the factor. For example, a translatable row with compressed 3 and 4 words adds 12
		/// to word.shown and 3 to text.shown of group 3.
		/// </summary>
		private KompresscKollRaw getCompressionDetails(Cul culture) {
			KompresscKollRaw dictCompression = new KompresscKollRaw();
			foreach (DataRow row in m_tblCache.Rows) {
				int compression = (int)row["compressed"];
				string sourcetext = (string)row[culture.ColNameText];
				bool translatable = (bool)row["translatable"];
				
				TEContentType contenttype = TEContentType.ParseContentType(row["contenttype"] as string);
				sourcetext = StringOps.SubstituteXMLText(sourcetext, true, true, contenttype);
				int wordscount = StringOps.SplitWordsForStatistics(sourcetext).Count;
				
				// The first row with a given compression value creates that group's empty
				// counters.
				if (!dictCompression.ContainsKey(compression)) {
					dictCompression.Add(compression, new wordtext());
				}
				if (translatable)
					dictCompression[compression].word.shown += wordscount * compression;
				else
					dictCompression[compression].word.hiddn += wordscount * compression;
				
				if (translatable)
					dictCompression[compression].text.shown += compression;
				else
					dictCompression[compression].text.hiddn += compression;
			}
			return dictCompression;
		}
		
		/// <summary>
		/// Maps each tid of the given culture to its raw txt, as stored and before any XML
		/// substitution. This map is what getFileStats looks header ids up in. Dictionary.Add
		/// throws ArgumentException if the query returns the same tid twice. The method opens its
		/// own connection, separate from the one getStats holds.
		/// </summary>
		private Dictionary<int, string> gethtblTransFull(Cul culture) {
			Dictionary<int, string> htblTransFull = new Dictionary<int, string>();
			using (DbConnection _conn = m_dbfactory.OpenConnection(false)) {
				string sql = "select tid, txt, contenttype, tth.translatable from tbl_translation tt left join tbl_translation_header tth on tth.id=tt.tid where culture=:culture;";
				DbCommand dbc = m_dbfactory.CreateCommand(_conn, sql);
				dbc.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, culture.Name));
				using (DbDataReader dbdr = dbc.ExecuteReader()) {
					while (dbdr.Read()) {
						TEContentType contenttype = TEContentType.ParseContentType(dbdr["contenttype"]);
						// Column 1 is txt and column 0 is tid, by their position in the select
						// list.
						string sourcetext = dbdr.GetString(1);
						htblTransFull.Add(dbdr.GetInt32(0), sourcetext);
						sourcetext = StringOps.SubstituteXMLText(sourcetext, true, true, contenttype);

					}
				}
			}
			return htblTransFull;
		}
		
		/// <summary>
		/// Fills htblTransFull with the same raw tid-to-text map as gethtblTransFull. While
		/// reading, it counts every text of the culture that is non-empty after substitution into
		/// all.bruto as shown, one per text plus its word count.
		/// </summary>
		private void gettotalbrutto(Cul culture, allCount all, StatisticsNetto stats, out Dictionary<int, string> htblTransFull) {
			using (DbConnection _conn = m_dbfactory.OpenConnection(false)) {
				htblTransFull = new Dictionary<int, string>();
				string sql = "select tid, txt, contenttype, tth.translatable from tbl_translation tt left join tbl_translation_header tth on tth.id=tt.tid where culture=:culture;";
				DbCommand dbc = m_dbfactory.CreateCommand(_conn, sql);
				dbc.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, culture.Name));
				using (DbDataReader dbdr = dbc.ExecuteReader()) {
					while (dbdr.Read()) {
						TEContentType contenttype = TEContentType.ParseContentType(dbdr["contenttype"]);
						
						string sourcetext = dbdr.GetString(1);
						htblTransFull.Add(dbdr.GetInt32(0), sourcetext);
						sourcetext = StringOps.SubstituteXMLText(sourcetext, true, true, contenttype);
						
						if (!string.IsNullOrEmpty(sourcetext)) {
							List<String> sourcewordsfiltered = StringOps.SplitWordsForStatistics(sourcetext);
							all.bruto.text.shown ++;
							all.bruto.word.shown += sourcewordsfiltered.Count;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Reads the text of the given culture from a cached row, choosing the column by
		/// culture.ColNameText, and applies the same XML substitution used for every statistic.
		/// </summary>
		private string getText(Cul culture, DataRow row) {
			string sourcetext = (string)row[culture.ColNameText];
			TEContentType contenttype = TEContentType.ParseContentType(row["contenttype"]);
			sourcetext = StringOps.SubstituteXMLText(sourcetext, true, true, contenttype);
			return sourcetext;
		}
		
		/// <summary>
		/// Computes the gross and net counts for the culture. Net counts each cached row once.
		/// Gross multiplies each cached row by its compression factor and is then topped up from
		/// the database totals. When CulCol has a target culture, the source words of each cached
		/// row are also split into translated and untranslated, depending on whether that row's
		/// target text is empty.
		/// </summary>
		private allCount gettotalbruttoandnetto(Cul culture, DbConnection _conn, out int totaluntranslatedwords, out int totaltranslatedwords) {
			
			// Gesamtanzahl
			int totalcount = 0;
			int totalcountrto = 0;
			totaluntranslatedwords = totaltranslatedwords = 0;
			using (DbCommand dbccount = m_dbfactory.CreateCommand(_conn, "select count(tid) from tbl_translation tt left join tbl_translation_header tth on tth.id=tt.tid where culture=:culture")) {
				dbccount.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, culture.Name));
				// count() comes back as a 64-bit value, so it is unboxed as long before narrowing
				// to int.
				totalcount = (int)(long)dbccount.ExecuteScalar();
			}
			using (DbCommand dbc = m_dbfactory.CreateCommand(_conn, string.Format("select txt, contenttype) from tbl_translation tt left join tbl_translation_header tth on tth.id=tt.tid where culture='{0}'", culture.Name))) {
				// The adapter runs its own parameterized query; its rows give totalcountrto, the
				// word total over every translation row of the culture.
				DbDataAdapter dbadaptercount = m_dbfactory.CreateDataAdapter(_conn, "select txt, contenttype from tbl_translation tt left join tbl_translation_header tth on tth.id=tt.tid where culture=:culture");
				dbadaptercount.SelectCommand.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, culture.Name));
				DataTable tblcount = new DataTable();
				dbadaptercount.Fill(tblcount);
				foreach (DataRow row in tblcount.Rows) {
					String sourcetext = row[0] as string;
					TEContentType contenttype = TEContentType.ParseContentType(row[1] as string);
					sourcetext = StringOps.SubstituteXMLText(sourcetext, true, true, contenttype);
					List<string> sourcewordsrto = StringOps.SplitWordsForStatistics(sourcetext);
					totalcountrto += sourcewordsrto.Count;
				}
			}
			allCount all = new allCount();
			foreach (DataRow row in m_tblCache.Rows) {
				bool untranslatable = !((bool)row["translatable"]);
				int id = (int)row["id"];
				int compression = (int)row["compressed"];
				String sourcetext = getText(culture, row);
				List<String> sourcewordsfiltered = StringOps.SplitWordsForStatistics(sourcetext);
				// Translated and untranslated totals stay 0 when no target culture is set.
				if (CulCol != null && CulCol.hasTgtCul) {
					if (string.IsNullOrEmpty(getText(CulCol.Tgt.Eff, row)))
						totaluntranslatedwords += sourcewordsfiltered.Count;
					else
						totaltranslatedwords += sourcewordsfiltered.Count;
				}
				
				if (untranslatable) {
					all.bruto.text.hiddn += compression;
					all.bruto.word.hiddn += sourcewordsfiltered.Count * compression;
					all.netto.text.hiddn ++;
					all.netto.word.hiddn += sourcewordsfiltered.Count;
				} else {
					all.bruto.text.shown += compression;
					all.bruto.word.shown += sourcewordsfiltered.Count * compression;
					all.netto.text.shown ++;
					all.netto.word.shown += sourcewordsfiltered.Count;
				}
			}

			// Whatever the database holds beyond the gross totals from the cache is booked as
			// hidden. For example, a totalcount of 100 against a bruto text total of 90 adds 10 to
			// text.hiddn. If the cache total is larger, the difference is negative and lowers
			// hiddn.
			int hiddnCountz = totalcount - all.bruto.text.Total;
			all.bruto.text.hiddn += hiddnCountz;
			int hiddnCountw = totalcountrto - all.bruto.word.Total;
			all.bruto.word.hiddn += hiddnCountw;
			
			return all;
		}
		
		/// <summary>
		/// Assembles the full statistics for CulCol's source culture, so CulCol must be set and
		/// m_tblCache filled. The text map is built first because getFilesStats needs it. The
		/// compression groups are converted by KomprKlasseKollFac.CreatePower2 before being handed
		/// to StatisticsNetto.
		/// </summary>
		public virtual StatisticsNetto getStats(bool calctranslated) {
			using (DbConnection _conn = m_dbfactory.OpenConnection(false)) {
				int totaluntranslatedwords = 0;
				int totaltranslatedwords = 0;
				allCount all = null;
				Dictionary<int, string> htblTransFull = gethtblTransFull(CulCol.Src.Eff);
				all = gettotalbruttoandnetto(CulCol.Src.Eff, _conn, out totaluntranslatedwords, out totaltranslatedwords);
				KompresscKollRaw dictCompression = getCompressionDetails(CulCol.Src.Eff);
				KomprKlasseKollGrouped dictCompressionClass = KomprKlasseKollFac.CreatePower2(dictCompression);
				StatisticsNetto stats = new StatisticsNetto(Filename, LanguageTexts.DefaultTexts.CurrentCulture, dictCompressionClass, all, totaluntranslatedwords);
				List<StatisticsFile> filestats = getFilesStats(_conn, htblTransFull);
				stats.FileStats.AddRange(filestats);
				return stats;
			}
		}
		
		/// <summary>
		/// Formats the statistics of getStats, which always uses CulCol's source culture, as lines
		/// of text in the current UI culture.
		/// </summary>
		public override string[] GetStatistics(Cul culture) {
			StatisticsNetto stats = getStats(true);
			var formatter = new StatsNettoFormatter(LanguageTexts.DefaultTexts.CurrentCulture, stats);
			return formatter.format();
		}
		
		/// <summary>
		/// Inserts a tbl_info row with empty text fields, not finished, CURRENT_DB_VERSION, the
		/// current time as both creation and change date, and "Administrator" as both users.
		/// </summary>
		private void CreateDefaultDBProperties(DbConnection _conn) {
			DbCommand dbc=m_dbfactory.CreateCommand(_conn,"insert into tbl_info (art,kundennr,orgname,statefinished,projektnr,languages,projecttype,version,createdate,changedate,createusr,changeusr) values (:art,:kundennr,:orgname,:statefinished,:projektnr,:languages,:projecttype,:version,:createdate,:changedate,:createusr,:changeusr)");
			dbc.Parameters.Add(m_dbfactory.CreateParameter("art",DbType.String,""));
			dbc.Parameters.Add(m_dbfactory.CreateParameter("kundennr",DbType.String,""));
			dbc.Parameters.Add(m_dbfactory.CreateParameter("orgname",DbType.String,""));
			dbc.Parameters.Add(m_dbfactory.CreateParameter("statefinished",DbType.Boolean,false));
			dbc.Parameters.Add(m_dbfactory.CreateParameter("projektnr",DbType.String,""));
			dbc.Parameters.Add(m_dbfactory.CreateParameter("languages",DbType.String,""));
			dbc.Parameters.Add(m_dbfactory.CreateParameter("projecttype",DbType.String,""));
			dbc.Parameters.Add(m_dbfactory.CreateParameter("version",DbType.Int32,CURRENT_DB_VERSION));
			dbc.Parameters.Add(m_dbfactory.CreateParameter("createdate",DbType.DateTime,DateTime.Now));
			dbc.Parameters.Add(m_dbfactory.CreateParameter("changedate",DbType.DateTime,DateTime.Now));
			dbc.Parameters.Add(m_dbfactory.CreateParameter("createusr",DbType.String,"Administrator"));
			dbc.Parameters.Add(m_dbfactory.CreateParameter("changeusr",DbType.String,"Administrator"));
			dbc.ExecuteNonQuery();
		}

		/// <summary>
		/// Only the first tbl_info row is read. With no row, defaults built from the current
		/// username are returned without being written to the database. The database name is the
		/// text of Filename before its first '@'; Filename must contain '@', or Substring throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public override DBProperties GetDBProperties() {
			using (DbConnection _conn=m_dbfactory.OpenConnection(false)) {
				DbCommand dbc=m_dbfactory.CreateCommand(_conn,"select * from tbl_info");
				using (DbDataReader dbdr=dbc.ExecuteReader()) {
					if (dbdr.Read()) {
						DBProperties dbprop=new DBProperties((string)dbdr["art"],(string)dbdr["kundennr"],(string)dbdr["orgname"],
						                                     (string)dbdr["projektnr"],(string)dbdr["languages"],(string)dbdr["projecttype"],Filename.Substring(0,Filename.IndexOf('@')),
						                                     (int)dbdr["version"],(bool)dbdr["statefinished"],(DateTime)dbdr["createdate"],
						                                     (DateTime)dbdr["changedate"],(string)dbdr["createusr"],(string)dbdr["changeusr"]);
						return dbprop;
					} else {
						DBProperties dbprop=new DBProperties("","","","","","",Filename.Substring(0,Filename.IndexOf('@')),
						                                     CURRENT_DB_VERSION,false,DateTime.Now,DateTime.Now,m_temaster.Username,m_temaster.Username);
						return dbprop;
					}
				}
			}
		}

		/// <summary>
		/// Updates tbl_info when it has any rows, otherwise inserts one. The update has no where
		/// clause and so rewrites every row. It leaves version unchanged and keeps the given
		/// CreateDate.
		/// </summary>
		public override void SaveDBProperties(DBProperties dbproperties) {
			using (DbConnection _conn=m_dbfactory.OpenConnection(false)) {
				DbCommand dbc=m_dbfactory.CreateCommand(_conn,"select count(*) from tbl_info");
				long cnt=(long)dbc.ExecuteScalar();
				if (cnt>0) {
					dbc=m_dbfactory.CreateCommand(_conn,"update tbl_info set art=:art,kundennr=:kundennr,orgname=:orgname,statefinished=:statefinished,projektnr=:projektnr,languages=:languages,projecttype=:projecttype,createdate=:createdate,changedate=:changedate,createusr=:createusr,changeusr=:changeusr");
					dbc.Parameters.Add(m_dbfactory.CreateParameter("art",DbType.String,dbproperties.Art));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("kundennr",DbType.String,dbproperties.KundenNummer));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("orgname",DbType.String,dbproperties.OrgName));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("statefinished",DbType.Boolean,dbproperties.Fertig));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("projektnr",DbType.String,dbproperties.ProjektNummer));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("languages",DbType.String,dbproperties.Sprachen));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("projecttype",DbType.String,dbproperties.Projektierung));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("createdate",DbType.DateTime,dbproperties.CreateDate));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("changedate",DbType.DateTime,DateTime.Now));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("createusr",DbType.String,dbproperties.CreateUser));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("changeusr",DbType.String,dbproperties.ChangeUser));
				} else {
					// An insert takes its version from dbproperties but stamps createdate with the
					// current time instead of dbproperties.CreateDate.
					dbc=m_dbfactory.CreateCommand(_conn,"insert into tbl_info (art,kundennr,orgname,statefinished,projektnr,languages,projecttype,version,createdate,changedate,createusr,changeusr) values (:art,:kundennr,:orgname,:statefinished,:projektnr,:languages,:projecttype,:version,:createdate,:changedate,:createusr,:changeusr)");
					dbc.Parameters.Add(m_dbfactory.CreateParameter("art",DbType.String,dbproperties.Art));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("kundennr",DbType.String,dbproperties.KundenNummer));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("orgname",DbType.String,dbproperties.OrgName));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("statefinished",DbType.Boolean,dbproperties.Fertig));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("projektnr",DbType.String,dbproperties.ProjektNummer));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("languages",DbType.String,dbproperties.Sprachen));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("projecttype",DbType.String,dbproperties.Projektierung));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("version",DbType.Int32,dbproperties.Version));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("createdate",DbType.DateTime,DateTime.Now));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("changedate",DbType.DateTime,DateTime.Now));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("createusr",DbType.String,dbproperties.CreateUser));
					dbc.Parameters.Add(m_dbfactory.CreateParameter("changeusr",DbType.String,dbproperties.ChangeUser));
				}
				dbc.ExecuteNonQuery();
			}
		}
		
		/// <summary>
		/// Appends all current rows of table to table_rev, tagged with rev_id. table_rev must have
		/// every column that GetColumns returns for table, plus rev_id.
		/// </summary>
		private void CopyToRevTable(string table, Guid rev_id, DbTransaction action) {
			List<string> cols=m_dbfactory.GetColumns(action.Connection,table);
			DbCommand cm_insert=m_dbfactory.CreateCommand(action,string.Format("insert into {0}_rev({1},rev_id) select {1}, :id from {0}", table, string.Join(",", cols.ToArray())));
			cm_insert.Parameters.Add(m_dbfactory.CreateParameter("id",DbType.Guid,rev_id));
			cm_insert.ExecuteNonQuery();
		}

		/// <summary>
		/// Replaces the whole content of table with the rows stored for rev_id in table_rev. The
		/// insert names no target columns, so the selected columns fill the table's columns by
		/// position in the order GetColumns returns them. Because both steps share the transaction,
		/// a rollback restores the deleted rows.
		/// </summary>
		private void CopyFromRevTable(string table, Guid rev_id, DbTransaction action) {
			DbCommand cm_delete=m_dbfactory.CreateCommand(action,string.Format("delete from {0}",table));
			cm_delete.ExecuteNonQuery();
			List<string> cols=m_dbfactory.GetColumns(action.Connection,table);
			DbCommand cm_insert=m_dbfactory.CreateCommand(action,string.Format("insert into {0} select {1} from {0}_rev where rev_id=:id", table, string.Join(",", cols.ToArray())));
			cm_insert.Parameters.Add(m_dbfactory.CreateParameter("id",DbType.Guid,rev_id));
			cm_insert.ExecuteNonQuery();
		}

		/// <summary>
		/// Removes the rows of one revision from a single table_rev.
		/// </summary>
		private void DeleteFromRevTable(string table, Guid rev_id, DbTransaction action) {
			DbCommand cm_delete=m_dbfactory.CreateCommand(action,string.Format("delete from {0}_rev where rev_id='{1}'",table,rev_id.ToString()));
			cm_delete.ExecuteNonQuery();
		}
		
		/// <summary>
		/// Returns one more than the highest revision number, or 1 when tbl_revisions is empty and
		/// max() yields DBNull; for example, revisions 1 to 4 give 5. It uses its own connection,
		/// so it sees only committed revisions.
		/// </summary>
		private int getNewRevisionNumber() {
			using (DbConnection conn = m_dbfactory.OpenConnection(false)) {
				DbCommand cmdselect = conn.CreateCommand();
				cmdselect.CommandText = "select max(revision) from tbl_revisions";
				object er = cmdselect.ExecuteScalar();
				return er is DBNull ? 1 : (int)er + 1;
			}
		}
		
		/// <summary>
		/// Runs the server function removenotconnectedusers before counting tbl_connectedclients.
		/// It allows a change only with fewer than two connected clients. Any exception, including
		/// a failed connection, yields false.
		/// </summary>
		public override bool RevisionChangeAllowed() {
			try {
				using (DbConnection conn = m_dbfactory.OpenConnection(false)) {
					DbCommand cmdselect = m_dbfactory.CreateCommand(conn, "select removenotconnectedusers()");
					cmdselect.ExecuteNonQuery();
					cmdselect = m_dbfactory.CreateCommand(conn, "select count(clientid) from tbl_connectedclients");
					object er = cmdselect.ExecuteScalar();
					long cntclients = (long)er;
					return cntclients < 2;
				}
			} catch (Exception) {
				return false;
			}
		}
		/// <summary>
		/// Creates a revision object numbered by getNewRevisionNumber. In one transaction it
		/// inserts the tbl_revisions row, snapshots each listed table into its _rev twin, and
		/// records the number in tbl_info.currentrevision. tbl_contextinformation is copied only
		/// when withcontextinformation is set. On any failure the transaction is rolled back, the
		/// revision is removed from Revisions, and a DataSourceException wrapping the cause is
		/// thrown.
		/// </summary>
		public override void CreateNewRevision(string rev_text, bool withcontextinformation) {
			DateTime now = DateTime.Now;
			using (DbConnection conn = m_dbfactory.OpenConnection(false)) {
				Revision revision = null;
				DbTransaction trans = conn.BeginTransaction();
				try {
					int revisionnumber = getNewRevisionNumber();
					revision = Revisions.CreateNewRevision(revisionnumber);
					revision.RevisionText = rev_text;
					revision.Username = m_temaster.Username;
					revision.Date = now;
					
					DbCommand cm = m_dbfactory.CreateCommand(trans,"insert into tbl_revisions (id, revision, parent_rev, comment, createusr, createdate, changeusr, changedate) values(:id, :rev, :parent, :comment, :createusr, :createdate, :changeusr, :changedate)");
					cm.Parameters.Add(m_dbfactory.CreateParameter("id",DbType.Guid,revision.ID));
					cm.Parameters.Add(m_dbfactory.CreateParameter("rev",DbType.Int32,revision.RevisionNumber));
					// A revision without a parent passes null for parent_rev.
					if (revision.Parent!=null) {
						cm.Parameters.Add(m_dbfactory.CreateParameter("parent",DbType.Guid,revision.ParentID));
					} else {
						cm.Parameters.Add(m_dbfactory.CreateParameter("parent",DbType.Guid,null));
					}
					cm.Parameters.Add(m_dbfactory.CreateParameter("comment",DbType.String,rev_text));
					cm.Parameters.Add(m_dbfactory.CreateParameter("createusr",DbType.String,m_temaster.Username));
					cm.Parameters.Add(m_dbfactory.CreateParameter("createdate",DbType.DateTime,now));
					cm.Parameters.Add(m_dbfactory.CreateParameter("changeusr",DbType.String,m_temaster.Username));
					cm.Parameters.Add(m_dbfactory.CreateParameter("changedate",DbType.DateTime,now));
					cm.ExecuteNonQuery();

					base.ReportProgress(0);
					CopyToRevTable("tbl_column_definitions", revision.ID, trans);
					base.ReportProgress(10);
					CopyToRevTable("tbl_cultures", revision.ID, trans);
					base.ReportProgress(20);
					CopyToRevTable("tbl_datasource", revision.ID, trans);
					base.ReportProgress(30);
					CopyToRevTable("tbl_datasource_files", revision.ID, trans);
					base.ReportProgress(40);
					CopyToRevTable("tbl_expand", revision.ID, trans);
					base.ReportProgress(50);
					CopyToRevTable("tbl_fontinfo", revision.ID, trans);
					base.ReportProgress(60);
					CopyToRevTable("tbl_lengthinfo", revision.ID, trans);
					base.ReportProgress(70);
					CopyToRevTable("tbl_translation_header", revision.ID, trans);
					base.ReportProgress(80);
					CopyToRevTable("tbl_translation", revision.ID, trans);
					if (withcontextinformation) {
						CopyToRevTable("tbl_contextinformation", revision.ID, trans);
					}
					
					// Updates every row of tbl_info, since there is no where clause.
					cm=m_dbfactory.CreateCommand(trans, string.Format("update tbl_info set currentrevision={0}",revision.RevisionNumber));
					cm.ExecuteNonQuery();
					
					base.ReportProgress(90);
					trans.Commit();
					// Reset only after a successful commit.
					ChangedFromCurrentRevision=false;
				} catch (Exception e) {
					trans.Rollback();
					Revisions.DeleteRevision(revision);
					ErrorManager.Write("Error creating revision", e);
					throw new DataSourceException("Error creating revision", e);
				}
			}
		}
		
		/// <summary>
		/// Restores each listed table from the _rev rows of rev within one transaction.
		/// tbl_contextinformation is restored only when withcontextinformation is set; otherwise
		/// its current rows stay. The in-memory state changes only after the commit: the cache is
		/// cleared, the current revision is set, and the changed flag is reset. A failure therefore
		/// rolls back and leaves that state as it was, then throws DataSourceException.
		/// </summary>
		public override void SwitchToRevision(Revision rev, bool withcontextinformation) {
			if (rev == null) throw new ArgumentException("Revision must not be null");
			using (DbConnection conn=m_dbfactory.OpenConnection(false)) {
				DbTransaction trans=conn.BeginTransaction();
				try {
					base.ReportProgress(0);
					CopyFromRevTable("tbl_column_definitions", rev.ID, trans);
					base.ReportProgress(10);
					CopyFromRevTable("tbl_cultures", rev.ID, trans);
					base.ReportProgress(20);
					CopyFromRevTable("tbl_datasource", rev.ID, trans);
					base.ReportProgress(30);
					CopyFromRevTable("tbl_datasource_files", rev.ID, trans);
					base.ReportProgress(40);
					CopyFromRevTable("tbl_expand", rev.ID, trans);
					base.ReportProgress(50);
					CopyFromRevTable("tbl_fontinfo", rev.ID, trans);
					base.ReportProgress(60);
					CopyFromRevTable("tbl_lengthinfo", rev.ID, trans);
					base.ReportProgress(70);
					CopyFromRevTable("tbl_translation_header", rev.ID, trans);
					base.ReportProgress(80);
					CopyFromRevTable("tbl_translation", rev.ID, trans);
					if (withcontextinformation) {
						CopyFromRevTable("tbl_contextinformation", rev.ID, trans);
					}
					base.ReportProgress(90);
					
					DbCommand cm=m_dbfactory.CreateCommand(trans, string.Format("update tbl_info set currentrevision={0}",rev.RevisionNumber));
					cm.ExecuteNonQuery();
					
					trans.Commit();

					m_tblCache = null;
					Revisions.CurrentRevision = rev;
					ChangedFromCurrentRevision=false;
				} catch (Exception e) {
					trans.Rollback();
					throw new DataSourceException("Error switching to revision "+rev.RevisionNumber, e);
				}

			}
		}
		
		/// <summary>
		/// Lists the earlier texts of one translation along the ancestry of the current revision,
		/// newest first. Revisions outside the Parent chain of Revisions.CurrentRevision are
		/// skipped.
		/// </summary>
		public override List<TranslationRevision> GetRevisionHistory(int tid, Cul srccul, string srctxt, Cul tgtcul, string tgttxt) {
			Dictionary<int, Revision> revisionintree=new Dictionary<int,Revision>();
			// prepare revision tree
			for (Revision r = Revisions.CurrentRevision; r != null; r = r.Parent) {
				revisionintree.Add(r.RevisionNumber, r);
			}

			// go through all revisions and select the texts
			List<TranslationRevision> trlist=new List<TranslationRevision>();
			// current starts as the texts passed in and then becomes the row just read, so each
			// row is compared with the next newer state.
			TranslationRevision current = new TranslationRevision();
			current.SourceText = srctxt;
			current.TargetText = tgttxt;
			using (DbConnection conn=m_dbfactory.OpenConnection(false)) {
				// Joins the header snapshot with two snapshots of tbl_translation, one for the
				// source and one for the target culture. All three belong to the same rev_id, and
				// the rows are ordered by descending revision number.
				DbCommand cmd=m_dbfactory.CreateCommand(conn, string.Format(@"select ts.txt as src,tt.txt as tgt,tr.revision,tr.comment,tr.createusr,tr.createdate,th.contenttype from tbl_translation_header_rev th
	                    left join tbl_translation_rev ts on ts.tid=th.id
	                    left join tbl_translation_rev tt on tt.tid=th.id
	                    left join tbl_revisions tr on th.rev_id=tr.id
	                  where th.id={0} and ts.culture=:srccul and tt.culture=:tgtcul and 
	                        ts.rev_id=th.rev_id and tt.rev_id=th.rev_id order by tr.revision DESC", tid));
				cmd.Parameters.Add(m_dbfactory.CreateParameter("srccul",DbType.String,srccul.Name));
				cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtcul",DbType.String,tgtcul.Name));
				using (DbDataReader rdr=cmd.ExecuteReader()) {
					while (rdr.Read()) {
						int rev = (int)rdr["revision"];
						if (!revisionintree.ContainsKey(rev)) {
							continue;
						}
						var tr=new TranslationRevision();
						tr.SourceText=rdr["src"].ToString();
						tr.TargetText=rdr["tgt"].ToString();
						tr.Revision=rev;
						tr.RevisionText=rdr["comment"].ToString();
						tr.Username=rdr["createusr"].ToString();
						tr.Date=(DateTime)rdr["createdate"];
						tr.ContentType = TEContentType.ParseContentType(rdr["contenttype"]);
						
						// A row is kept only when its source or target text differs from the newer
						// state. For example, with current texts A/B and revisions 3, 2 and 1
						// holding A/B, A/C and A/C, only revision 2 is listed.
						if (current.SourceText != tr.SourceText || current.TargetText != tr.TargetText)
							trlist.Add(tr);
						
						current=tr;
					}
				}
			}
			return trlist;
		}
		
		/// <summary>
		/// Returns the source and target texts of one translation in the given revision number,
		/// taken from the first matching row. It returns null when that revision holds no texts for
		/// both cultures.
		/// </summary>
		public override TranslationRevision GetRevisionText(int tid, Cul srccul, Cul tgtcul, int revision) {
			using (DbConnection conn=m_dbfactory.OpenConnection(false)) {
				DbCommand cmd=m_dbfactory.CreateCommand(conn, string.Format(@"select ts.txt as src,tt.txt as tgt from tbl_translation_header_rev th
	                    left join tbl_translation_rev ts on ts.tid=th.id
	                    left join tbl_translation_rev tt on tt.tid=th.id
	                    left join tbl_revisions tr on th.rev_id=tr.id
	                  where th.id={0} and ts.culture=:srccul and tt.culture=:tgtcul and 
	                        ts.rev_id=th.rev_id and tt.rev_id=th.rev_id and tr.revision={1}", tid, revision));
				cmd.Parameters.Add(m_dbfactory.CreateParameter("srccul",DbType.String,srccul.Name));
				cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtcul",DbType.String,tgtcul.Name));
				using (DbDataReader rdr=cmd.ExecuteReader()) {
					if (rdr.Read()) {
						return new TranslationRevision(){SourceText=rdr["src"].ToString(),TargetText=rdr["tgt"].ToString()};
					}
				}
			}
			return null;
		}
	}
}
