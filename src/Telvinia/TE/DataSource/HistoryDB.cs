/*
 * Records edits to the "txt" columns of a DataTable as rows in tbl_history, filtered by a session
 * id (pid), and walks those rows to undo and redo. undoindex holds the idx of the newest applied
 * entry and redoindex the idx of the next undone one, with -1 meaning there is none. ColumnChanged
 * appends an entry in a transaction and drops the redo branch. Undo and Redo write the stored old
 * or new value back into the row while `locked` is set, so ColumnChanged does not record that
 * write as a fresh edit. Peek, Undo and Redo all return HistoryNode.Empty when another session has
 * changed the same cell after the entry.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;
using Telvinia.DbFactory;
using Telvinia.Data;

namespace Telvinia.TE.DataSource
{
	public class HistoryDB : History
	{
		TelviniaDbFactory m_dbfactory;
		int undoindex=0;
		int redoindex =0;
		/// <summary>
		/// Session id that scopes every delete and every max/min lookup to this user's own entries.
		/// </summary>
		int pid;
		string username;
		/// <summary>
		/// Callback that is asked before each edit is recorded. When it is null, or when it returns
		/// true, nothing is logged.
		/// </summary>
		lockGetter islocked;
		
		public HistoryDB(DataTable table, string idcolumn,TelviniaDbFactory factory, int pid, string username, lockGetter lg)
		{
			m_dbfactory = factory;
			this.idcolumn = idcolumn;
			this.table = table;
			this.pid = pid;
			this.username = username;
			undoindex = -1;
			redoindex = -1;
			islocked = lg;
			// The handler stays attached until Dispose removes it.
			this.table.ColumnChanged += new DataColumnChangeEventHandler(ColumnChanged);
		}//[constructor]

		public override bool CanUndo
		{
			get { return undoindex != -1; }
		}//[can undo]
		
		public override bool CanRedo
		{
			get { return redoindex != -1; }
		}//[can redo]
		
		/// <summary>
		/// The history is bounded only by the table, so Capacity reports int.MaxValue and
		/// assignments are ignored.
		/// </summary>
		public override int Capacity
		{
			get { return int.MaxValue; }
			set {}
		}//[int Capacity]

		void ColumnChanged (object sender, DataColumnChangeEventArgs e)
		{
			if ((islocked == null) || islocked())
			{
				return;
			}
			// `locked` is true while Undo or Redo writes a value back. Returning here keeps those
			// writes out of the history. Only columns whose names start with "txt" are tracked.
			if (locked || !e.Column.ColumnName.StartsWith("txt"))
				return;
			if(e.Row.RowState==DataRowState.Detached) {
				return;
			}
            string columnname = e.Column.ColumnName;
            string culture = "";
            // A name such as "txtA|de-DE" splits into a base column and a culture. A name with no
            // '|' or with more than one keeps the whole name and an empty culture, and the entry
            // is then filed under tbl_translation_header.
            string[] split = columnname.Split(new char[] { '|' });
            if (split.Length == 2)
            {
                columnname = split[0];
                culture = split[1];
            }
			using (DbConnection connection = m_dbfactory.OpenConnection(false))
			{
				DbTransaction transaction = connection.BeginTransaction();
				try
				{
                    // Deletes this session's entries newer than the current undo position, so a
                    // new edit made after some undos throws away the redo branch. When undoindex
                    // is -1 this removes every entry whose idx exceeds -1.
                    DbCommand fittingcommand = m_dbfactory.CreateCommand(transaction, String.Format("delete from tbl_history where idx>{0} AND usersessionid={1}", undoindex,pid));
					fittingcommand.ExecuteNonQuery();

					fittingcommand = m_dbfactory.CreateCommand(transaction, "insert into tbl_history(tid,culture,columnname,sourcetable,oldvalue,newvalue,usersessionid,createdate,createusr) values(:tid,:culture,:columnname,:sourcetable,:oldvalue,:newvalue,:usersessionid,:createdate,:createusr)");
					fittingcommand.Parameters.Add(m_dbfactory.CreateParameter("tid", DbType.Int32, e.Row["id"]));
					fittingcommand.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, culture));
					fittingcommand.Parameters.Add(m_dbfactory.CreateParameter("columnname", DbType.String, columnname));
                    if (culture != "")
                    {
                        fittingcommand.Parameters.Add(m_dbfactory.CreateParameter("sourcetable", DbType.String, "tbl_translation"));
                    }
                    else
                    {
                        fittingcommand.Parameters.Add(m_dbfactory.CreateParameter("sourcetable", DbType.String, "tbl_translation_header"));
                    }
					fittingcommand.Parameters.Add(m_dbfactory.CreateParameter("oldvalue", DbType.String, e.Row[e.Column.ColumnName, DataRowVersion.Current]));
					fittingcommand.Parameters.Add(m_dbfactory.CreateParameter("newvalue", DbType.String, e.Row[e.Column.ColumnName,DataRowVersion.Proposed]));
					fittingcommand.Parameters.Add(m_dbfactory.CreateParameter("usersessionid", DbType.Int32, pid));
					fittingcommand.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
					fittingcommand.Parameters.Add(m_dbfactory.CreateParameter("createusr", DbType.String, username));
					fittingcommand.ExecuteNonQuery();
					fittingcommand = m_dbfactory.CreateCommand(transaction, "select max(idx) from tbl_history where usersessionid=:usersessionid");
					fittingcommand.Parameters.Add(m_dbfactory.CreateParameter("usersessionid", DbType.Int32, pid));
					// The entry just inserted becomes the undo position, and redo is cleared
					// because a new edit ends the redo chain.
					undoindex = Convert.ToInt32(fittingcommand.ExecuteScalar());
					redoindex = -1;
					transaction.Commit();
				}
				catch (Exception)
				{
					// On any failure the edit is not logged, both positions fall back to -1, and
					// the row's change is left unaccepted. Earlier entries for this session then
					// stay out of reach until the next successful edit.
					transaction.Rollback();
					undoindex = -1;
					redoindex = -1;
					return;
				}
			}
			// Makes the new value the row's original, so the row no longer counts as modified.
			e.Row.AcceptChanges();
		}//[column changed handler]

		/// <summary>
		/// Counts entries for the same cell (tid, culture, column and source table) that other
		/// sessions wrote after idx `index`. Callers treat any count above zero as a conflict and
		/// refuse the step.
		/// </summary>
		DbCommand CreateForeignChangesCommand(DbConnection connection, int index, object tid, string culture, string columnname, string srctb)
		{
			DbCommand command = m_dbfactory.CreateCommand(connection, String.Format("select count(*) from tbl_history where idx > {0} AND tid=:tid AND culture=:culture AND columnname=:columnname AND sourcetable=:sourcetable AND usersessionid<>{1}", index, pid));
			command.Parameters.Add(m_dbfactory.CreateParameter("tid", DbType.Int32, tid));
			command.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String, culture));
			command.Parameters.Add(m_dbfactory.CreateParameter("columnname", DbType.String, columnname));
			command.Parameters.Add(m_dbfactory.CreateParameter("sourcetable", DbType.String, srctb));
			return command;
		}//[DbCommand CreateForeignChangesCommand]

		public override void Clear()
		{
			using (DbConnection connection = m_dbfactory.OpenConnection(false))
			{
				// Removes only this session's entries, then resets both positions.
				DbCommand fittingcommand = m_dbfactory.CreateCommand(connection, String.Format("delete from tbl_history where usersessionid={0}", pid));
				fittingcommand.ExecuteNonQuery();
			}
            undoindex = -1;
            redoindex = -1;
		}//[void clear]

		/// <summary>
		/// Reads the entry at undoindex without changing any state. It returns the row and the
		/// column name as the table spells it, which is "name|culture" for tbl_translation entries.
		/// </summary>
		public override HistoryNode PeekUndo()
		{
			if (!CanUndo)
				return HistoryNode.Empty;
			using (DbConnection connection = m_dbfactory.OpenConnection(false))
			{
				DbCommand fittingcommand = m_dbfactory.CreateCommand(connection, String.Format("select * from tbl_history where idx={0}", undoindex));
				DbDataReader reader = fittingcommand.ExecuteReader();
				reader.Read();
                object tid = reader["tid"];
                DataRow row = GetRow(reader["tid"]);
                string columnname=(string)reader["columnname"];
                string culture = (string)reader["culture"];
                string srctb = (string)reader["sourcetable"];
				reader.Close();
				fittingcommand = CreateForeignChangesCommand(connection, undoindex, tid, culture, columnname, srctb);
                // The count is unboxed as long, so the provider must return a 64-bit value for
                // count(*).
                long x = (long)fittingcommand.ExecuteScalar();
                if (x > 0)
                    return HistoryNode.Empty;
                if (srctb == "tbl_translation")
                {
                    return new HistoryNode(row, columnname + "|" + culture);
                }
                else
                {
                    return new HistoryNode(row, columnname);   
                }
			}
		}//[HistoryNode PeekUndo]
		
		public override HistoryNode Undo()
		{
			if (undoindex == -1)
				return HistoryNode.Empty;
			// Set before the value is written back at the row assignment below, and cleared in
			// finally even on early return or exception.
			locked = true;
			try
			{
				DataRow row;
                string columnname, culture, srctb;
                object tid, newval;
				using (DbConnection connection = m_dbfactory.OpenConnection(false))
				{
					DbCommand fittingcommand = m_dbfactory.CreateCommand(connection, String.Format("select * from tbl_history where idx={0}", undoindex.ToString()));
					DbDataReader reader = fittingcommand.ExecuteReader();
					reader.Read();
                    tid = reader["tid"];
                    newval = reader["oldvalue"];
                    row = GetRow(reader["tid"]);
                    columnname = (string)reader["columnname"];
                    culture = (string)reader["culture"];
                    srctb = (string)reader["sourcetable"];
					reader.Close();
                    fittingcommand = CreateForeignChangesCommand(connection, undoindex, tid, culture, columnname, srctb);
					long x = (long) fittingcommand.ExecuteScalar();
					// On a conflict the positions stay unchanged, so the same entry stays next for
					// undo.
					if (x > 0)
						return HistoryNode.Empty;

                    if (srctb == "tbl_translation")
                    {
                        row[columnname+"|"+culture] = newval;
                    }
                    else
                    {
                        row[columnname] = newval;
                    }
					
					// The step moves to the session's largest idx below the current one. Example:
					// with entries 4, 7 and 9 and undoindex 9, Undo gives redoindex 9 and
					// undoindex 7. The next Undo gives redoindex 7 and undoindex 4, and the one
					// after that sets undoindex to -1 because max() returns NULL.
					fittingcommand = m_dbfactory.CreateCommand(connection, String.Format("select max(idx) from tbl_history where idx<{0} AND usersessionid={1}", undoindex, pid));
					redoindex = undoindex;
					object newindex = fittingcommand.ExecuteScalar();
					if (newindex is DBNull)
					{
						undoindex = -1;
					}
					else
					{
						// The unboxing cast needs the provider to return Int32 for max(idx). Any
						// other type throws, and the catch below clears undoindex.
						undoindex = (int)newindex;
					}
				}
				row.AcceptChanges();
                if (srctb == "tbl_translation")
                {
                    return new HistoryNode(row, columnname + "|" + culture);
                }
                else
                {
                    return new HistoryNode(row, columnname);
                }
			}
			catch (Exception)
			{
				// Only undoindex is cleared here. redoindex may already point at the entry just
				// read.
				undoindex = -1;
				return HistoryNode.Empty;
			}
			finally
			{
				locked = false;
			}
		}//[HistoryNode Undo]

		public override HistoryNode PeekRedo()
		{
			if (!CanRedo)
				return HistoryNode.Empty;
			using (DbConnection connection = m_dbfactory.OpenConnection(false))
			{
				DbCommand fittingcommand = m_dbfactory.CreateCommand(connection, String.Format("select * from tbl_history where idx={0}", redoindex));
				DbDataReader reader = fittingcommand.ExecuteReader();
				reader.Read();
                DataRow row = GetRow(reader["tid"]);
                string columnname = (string)reader["columnname"];
                string culture = (string)reader["culture"];
                string srctb = (string)reader["sourcetable"];
                object tid = reader["tid"];
				reader.Close();
                fittingcommand = CreateForeignChangesCommand(connection, redoindex, tid, culture, columnname, srctb);
				long x = (long)fittingcommand.ExecuteScalar();
				if (x > 0)
					return HistoryNode.Empty;
                if (srctb == "tbl_translation")
                {
                    return new HistoryNode(row, columnname + "|" + culture);
                }
                else
                {
                    return new HistoryNode(row, columnname);
                }
			}
		}//[HistoryNode PeekRedo]
		
		/// <summary>
		/// Mirrors Undo. It applies the entry's newvalue and moves forward to the next larger idx
		/// of this session.
		/// </summary>
		public override HistoryNode Redo()
		{
			if (redoindex == -1)
				return HistoryNode.Empty;
			locked = true;
			try
			{
				using (DbConnection connection = m_dbfactory.OpenConnection(false))
				{
					DbCommand fittingcommand = m_dbfactory.CreateCommand(connection, String.Format("select * from tbl_history where idx={0}", redoindex));
					DbDataReader reader = fittingcommand.ExecuteReader();
					reader.Read();
                    DataRow row = GetRow(reader["tid"]);
                    string columnname = (string)reader["columnname"];
                    string culture = (string)reader["culture"];
                    string srctb = (string)reader["sourcetable"];
                    object tid = reader["tid"];
                    object newval = reader["newvalue"];
					reader.Close();
                    fittingcommand = CreateForeignChangesCommand(connection, redoindex, tid, culture, columnname, srctb);
					long x = (long)fittingcommand.ExecuteScalar(); 
					if (x > 0)
						return HistoryNode.Empty;
                    if (srctb == "tbl_translation")
                    {
                        row[columnname + "|" + culture] = newval;
                    }
                    else
                    {
                        row[columnname] = newval;
                    }

					// Example: with entries 4, 7 and 9 and redoindex 7, Redo sets undoindex to 7
					// and redoindex to 9. Redoing 9 then finds no larger idx and sets redoindex to
					// -1.
					fittingcommand = m_dbfactory.CreateCommand(connection, string.Format("select min(idx) from tbl_history where idx > {0} AND usersessionid={1}", redoindex, pid));
					undoindex = redoindex;
					object temp = fittingcommand.ExecuteScalar();
					if (temp is DBNull)
					{
						redoindex = -1;
					}
					else
					{
						redoindex = (int)temp;
					}
					row.AcceptChanges();
                    if (srctb == "tbl_translation")
    				{
	       				return new HistoryNode(row, columnname + "|" + culture);
                    }
                    else
                    {
                        return new HistoryNode(row, columnname);
                    }
				}
			}
			catch (Exception)
			{
				// Only redoindex is cleared. undoindex may already have been moved to the entry
				// being redone.
				redoindex = -1;
				return HistoryNode.Empty;
			}
			finally
			{
				locked = false;
			}
		}//[HistoryNode Redo]

        public override void Dispose()
        {
            // Removing a fresh delegate works because delegate removal matches on target and
            // method, not on instance.
            table.ColumnChanged -= new DataColumnChangeEventHandler(ColumnChanged);
        }


	}//[class HistoryDB]
}
