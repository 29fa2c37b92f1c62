namespace Telvinia.Data {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;


	public struct HistoryNode {
		public HistoryNode(DataRow row, string column) {
			Row=row;
			Column=column;
		}

		public DataRow Row;
		public string Column;

		public static readonly HistoryNode Empty=new HistoryNode(null,null);
	}

	public class History : IDisposable {
		/// <summary>
		/// Internal List for undonodes
		/// </summary>
		List<HistoryChangeNode> undonodes=new List<HistoryChangeNode>();

		/// <summary>
		/// internal List for redonodes
		/// </summary>
		List<HistoryChangeNode> redonodes=new List<HistoryChangeNode>();

		/// <summary>
		/// the table to be observed for changes
		/// </summary>
		protected DataTable table;

		/// <summary>
		/// the column that will be used to identify the rows
		/// </summary>
		protected string idcolumn;

		/// <summary>
		/// the columns to be ignored
		/// </summary>
		protected List<string> ignores=new List<string>();

		/// <summary>
		/// internal flag for resuming and suspending the UndoRedo Stack
		/// </summary>
		protected bool locked;

		/// <summary>
		/// internal field so the UndoRedo Stack won't exceed the Capacity.
		/// </summary>
		private int capacity=int.MaxValue;

		/// <summary>
		/// Instantiate a new object of this class.
		/// </summary>
		public History() {

		}

		/// <summary>
		/// Instantiate a new object of this class.
		/// </summary>
		/// <param name="table">The Table to be observed</param>
		/// <param name="idcolumn">The column that identifies the rows</param>
		public History(DataTable table,string idcolumn) {
			this.idcolumn=idcolumn;
			this.table=table;

			this.table.ColumnChanged += new DataColumnChangeEventHandler(this.ColumnChanged);
		}

		#region Properties

		public virtual bool CanUndo {
			get {
				return undonodes.Count>0;
			}
		}

		public virtual bool CanRedo {
			get {
				return redonodes.Count>0;
			}
		}

		public virtual int Capacity {
			get {
				return this.capacity;
			}
			set {
				if(value<1) throw new ArgumentException("Capacity cannot be smaller than 1");

				this.capacity=value;

				while(this.undonodes.Count>this.capacity)
					this.undonodes.RemoveAt(this.undonodes.Count-1);

				while(this.redonodes.Count>this.capacity)
					this.redonodes.RemoveAt(this.redonodes.Count-1);
			}
		}

		public string[] IgnoredColumns {
			get {
				return this.ignores.ToArray();
			}
			set {
				List<string> al=new List<string>();

				foreach(string s in value) {
					if(!this.ignores.Contains(s)) {
						if(!this.table.Columns.Contains(s)) throw new ArgumentException(String.Format("Column {0} does not exist in the underlying DataTable",s));
						al.Add(s);
					}
				}

				this.ignores.AddRange(al);
			}
		}
		#endregion

		private void ColumnChanged(object sender,DataColumnChangeEventArgs e) {
			// dont care about changes while being in Suspend-Mode.
			if(this.locked) return;

			// dont care about ignored columns
			if(this.ignores.Contains(e.Column.ColumnName)) return;

			HistoryChangeNode newnode;
			newnode=new HistoryChangeNode();
			newnode.ID=e.Row[this.idcolumn];
			newnode.NewValue=e.ProposedValue;

			// the current value is just not accessible through the ProposedValue,
			// so we need to do it this way. There might be a better solution.
			if(e.Row.HasVersion(DataRowVersion.Current)) {
				newnode.OldValue=e.Row[e.Column,DataRowVersion.Current];
			} else {
				newnode.OldValue=e.ProposedValue;
			}
			newnode.Column=e.Column.ColumnName;

			if(this.undonodes.Count==this.capacity) this.undonodes.RemoveAt(this.undonodes.Count-1); //remove last
			this.undonodes.Insert(0,newnode);
			// a new change ends what could be redone
			this.redonodes.Clear();
		}

		protected DataRow GetRow(object id) {
			var rows = table.Select(idcolumn+" = '"+id.ToString().Replace("'", "''")+"'");
			if(rows!=null && rows.Length!=0) return rows[0];
			return null;
		}

		public void Suspend() {
			this.locked=true;
		}

		public void Resume() {
			this.locked=false;
		}

		public virtual void Clear() {
			this.undonodes.Clear();
			this.redonodes.Clear();
		}

		public virtual HistoryNode PeekUndo() {
			if(!this.CanUndo) return HistoryNode.Empty;

			HistoryChangeNode from=this.undonodes[0];

			HistoryNode value;
			value=new HistoryNode();
			value.Row=GetRow(from.ID);

			if(value.Row==null) { this.undonodes.RemoveAt(0); return this.PeekUndo(); } // row gone: drop its node

			value.Column=from.Column;

			return value;
		}

		public virtual HistoryNode Undo() {
			if(!this.CanUndo) return HistoryNode.Empty;

			HistoryNode val=new HistoryNode();
			HistoryChangeNode from=this.undonodes[0];

			locked=true;
			// Remove Undo
			this.undonodes.RemoveAt(0);

			val.Row=this.GetRow(from.ID);

			if(val.Row==null) { locked=false; return this.Undo(); } // row gone: try the next node

			// push it to redo stack
			this.redonodes.Insert(0,from);

			val.Column=from.Column;
			val.Row[from.Column]=from.OldValue;
			locked=false;

			return val;
		}

		public virtual HistoryNode PeekRedo() {
			if(!this.CanRedo) return HistoryNode.Empty;

			HistoryChangeNode from=this.redonodes[0];

			HistoryNode value;
			value=new HistoryNode();
			value.Row=GetRow(from.ID);

			if(value.Row==null) { this.redonodes.RemoveAt(0); return this.PeekRedo(); } // row gone: drop its node

			value.Column=from.Column;

			return value;
		}

		public virtual HistoryNode Redo() {
			if(!this.CanRedo) return HistoryNode.Empty;

			HistoryNode val=new HistoryNode();
			HistoryChangeNode from=this.redonodes[0];

			locked=true;
			// Remove Redo
			this.redonodes.RemoveAt(0);

			val.Row=this.GetRow(from.ID);

			if(val.Row==null) { locked=false; return this.Redo(); } // row gone: try the next node

			// push it to Undo stack
			this.undonodes.Insert(0,from);

			val.Column=from.Column;
			val.Row[from.Column]=from.NewValue;

			locked=false;
			return val;
		}

		public virtual void Dispose() {
			this.table.ColumnChanged -= new DataColumnChangeEventHandler(this.ColumnChanged);
		}
	}
}
