/*
 * Abstract base for project data sources kept in a database. It holds the connection factory and
 * master connection that subclasses share, takes the user name and password from that master
 * connection, and writes the changed-from-revision flag straight to tbl_info. It also declares the
 * operations a database project must provide for import, compression, connected clients,
 * properties, revisions and schema upgrades.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Telvinia.DbFactory;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Base of the data sources kept in a database on the master server (the project databases):
    /// connection factory, master login, revisions, compression and multi user members.
    /// </summary>
    public abstract class IDbDataSource : DataSourceBase
    {
        /// <summary>
        /// Factory used to open connections, create commands and create parameters for this project
        /// database.
        /// </summary>
        protected TelviniaDbFactory m_dbfactory;
        /// <summary>
        /// Master connection object that supplies the credentials reported by Username and
        /// PasswordPlain.
        /// </summary>
        protected TEMaster.TEMasterDB m_temaster;
        protected string m_internaldatabasename;
        protected bool m_changedfromcurrentrevision;
        protected bool suspendpolling;

        public abstract event UpdateDataHandler UpdateData;

        public string DatabaseName { get; protected set; }

        public RevisionTree Revisions { get; protected set; }

        /// <summary>
        /// The culture the texts were compressed by (source culture of the project)
        /// </summary>
        public Cul ReferenceCulture { get; protected set; }

        /// <summary>
        /// True when the working copy differs from the current revision; kept in tbl_info, which Open reads.
        /// </summary>
        public bool ChangedFromCurrentRevision
        {
            // The getter returns only the cached field and does not read tbl_info again.
            get { return m_changedfromcurrentrevision; }
            set
            {
                // An unchanged value returns early, so repeated sets with the same value cause no
                // database round trip.
                if (m_changedfromcurrentrevision == value) return;
                m_changedfromcurrentrevision = value;
                // Each write opens its own connection, so the update does not take part in any
                // transaction the caller has open.
                using (DbConnection conn = m_dbfactory.OpenConnection(false))
                {
                    // The statement has no where clause, so it sets the flag on every row of
                    // tbl_info.
                    DbCommand cmd = m_dbfactory.CreateCommand(conn, "update tbl_info set changed_from_currentrevision=:changed");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("changed", DbType.Boolean, value));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public override string Username
        {
            get { return m_temaster.Username; }
        }

        public override string PasswordPlain
        {
            get { return m_temaster.PasswordPlain; }
        }

        public override bool CanExport
        {
            get { return true; }
        }

        public override bool CanImport
        {
            get { return true; }
        }

        public override bool RequiresAuthentication
        {
            get { return true; }
        }

        /// <summary>
        /// The DataTable overload always throws; database projects import through the
        /// FileDataSource overload declared below.
        /// </summary>
        public override void ImportData(DataTable tbl, Cul src, Cul tgt)
        {
            throw new NotSupportedException("Database projects import source files only.");
        }

        public abstract int LatestVersion { get; }
        public abstract int GetDatabaseVersion();
        public abstract void UpgradeDatabase();

        /// <summary>
        /// keepnumbers, casesensitive, compressimport and compressambiguous are passed on to the
        /// implementation; in the PostgreSQL part the last three control how texts are clustered
        /// into tbl_expand.
        /// </summary>
        public abstract void ImportData(FileDataSource ds, Cul refculture, Cul targetculture, bool keepnumbers, bool casesensitive, bool compressimport, bool compressambiguous);
        public abstract SourceExistState FileExists(FileDataSource fileds);
        public abstract bool RestoreImportedFiles(string folder, string file);
        public abstract CultureCollection GetCultureMappings(string filename);

        public abstract DataTable GetCompressedItems(int id);
        public abstract DataRow UncompressItem(int id);
        public abstract List<DataRow> UncompressItems(int id);

        public abstract DataTable GetConnectedClients();
        public abstract bool ClearHistory();

        public abstract DBProperties GetDBProperties();
        public abstract void SaveDBProperties(DBProperties dbproperties);

        public abstract bool RevisionChangeAllowed();
        public abstract void CreateNewRevision(string rev_text, bool withcontextinformation);
        public abstract void SwitchToRevision(Revision rev, bool withcontextinformation);
        public abstract void DeleteRevision(Revision rev);
        public abstract List<TranslationRevision> GetRevisionHistory(int tid, Cul srccul, string srctxt, Cul tgtcul, string tgttxt);
        public abstract TranslationRevision GetRevisionText(int tid, Cul srccul, Cul tgtcul, int revision);
    }
}
