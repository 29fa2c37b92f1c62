/*
 * Deletes a revision from the revision tree stored in PostgreSQL within one transaction. Its
 * children are re-parented to its parent, its row is removed, and the in-memory Revisions
 * collection drops it; if that removal reports the current revision, tbl_info is pointed at the
 * parent's revision number. A root revision is left untouched, and on failure the transaction is
 * rolled back, the error logged and rethrown.
 */
using System;
using System.Data;
using System.Data.Common;
using Telvinia.TE.Components;
using Telvinia.Data.SpellCheck;
using Telvinia.Diagnostics;

namespace Telvinia.TE.DataSource
{
    public partial class PostgreSQLDataSource : IDbDataSource
    {       
        public override void DeleteRevision(TE.DataSource.Revision rev)
        {
            if (rev.Parent == null) return;
            bool deletecurrent;
            using (DbConnection con = m_dbfactory.OpenConnection())
            {
                DbTransaction trans = con.BeginTransaction();
                try
                {
                    ReportProgress(0);
                    DbCommand cmd;
                    // Children move up to the deleted revision's parent first, so no row keeps a
                    // parent_rev pointing at the removed id.
                    foreach (Revision child in rev.Children)
                    {
                        //relocating children
                        cmd = m_dbfactory.CreateCommand(trans, "update tbl_revisions set parent_rev=:parentid where id=:id");
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("parentid", DbType.Guid, rev.ParentID));
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, child.ID));
                        cmd.ExecuteNonQuery();
                    }
                    //deleting
                    cmd = m_dbfactory.CreateCommand(trans, "delete from tbl_revisions where id=:id");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, rev.ID));
                    cmd.ExecuteNonQuery();
                    ReportProgress(90);
                    deletecurrent = Revisions.DeleteRevision(rev);
                    if (deletecurrent)
                    {
                        cmd = m_dbfactory.CreateCommand(trans, string.Format("update tbl_info set currentrevision={0}", rev.Parent.RevisionNumber));
                        cmd.ExecuteNonQuery();
                    }
                    trans.Commit();
                }
                catch (Exception exx)
                {
                    trans.Rollback();
                    ErrorManager.Write("Error deleting revision", exx);
                    throw;
                }
                
                // Reached only after a successful commit, because every failure above rethrows.
                if (deletecurrent) ChangedFromCurrentRevision = true;

                
            }
        }  
    }
}
