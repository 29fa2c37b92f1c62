/*
 * Keeps a filtered, optionally sorted list of a DataTable's rows, an index from row key to list
 * position, and a display height per row, and can run a background loop that computes extra data
 * for each row. Row additions and deletions in the table rebuild the list through UpdateCache.
 * That drops untranslatable rows unless they are shown, runs each filter on the previous filter's
 * output, applies the stored sorter, rebuilds the index and raises CacheChanged. AddNewRow must be
 * followed by CommitNewRow or CancelNewRow. _RunBW starts a BackgroundWorker that drains a row
 * queue; discardBW stops it, and Dispose unhooks the events and calls discardBW.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Telvinia.Data;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// TKey must be the exact runtime type stored in the _id column, or in the rowkey column when
    /// there is no _id, because RebuildRowIndex and AddNewRow cast those values straight to TKey.
    /// </summary>
    public class DataRowCache<TKey> : IWorker, IDisposable, IRowCache<TKey>
    {
        #region events
        public delegate void CalcDoneEventHandler(object sender, CalcDoneEventargs e);
        /// <summary>
        /// The worker loop calls this with the integer value of a row's id column, and whatever it
        /// returns becomes that row's result.
        /// </summary>
        public delegate object calcAddInfo(int key);
        #endregion

        #region classdefs
        /// <summary>
        /// rowID is the value of the row's id column, dgvRow is the row's position in Rows when the
        /// worker looked it up, and data is the value returned by AddInfoCallback, which may be
        /// null.
        /// </summary>
        public class CalcDoneEventargs : EventArgs 
        {
            public int rowID { get; private set; }
            public int dgvRow { get; private set; }
            public object data { get; private set; }
            public CalcDoneEventargs(int id, int line, object data)
            {
                this.rowID = id;
                this.dgvRow = line;
                this.data = data;
            }
        }
        #endregion

        /// <summary>
        /// Orders rows by a long key. Front insertions take ever-decreasing keys and end insertions
        /// ever-increasing ones, so the smallest key is the front. Example: EnqueueEnd(a),
        /// EnqueueEnd(b) and EnQueueFront(c) store keys 0, 1 and -1, so DequeueFront returns c,
        /// then a, then b.
        /// </summary>
        private class QueueEx
        {
            protected long queueFrontPosition = 0;
            protected long queueLastPosition = 0;
            protected SortedDictionary<long, DataRow> internallist = new SortedDictionary<long, DataRow>();
            public bool isEmpty
            {
                get
                {
                    return internallist.Count == 0;
                }
            }

            public virtual void EnQueueFront(DataRow item)
            {
                // No earlier entry for the same row is removed here, so a row can be stored twice.
                // Keys never collide, because the front counter only ever decreases.
                internallist.Add(--queueFrontPosition, item);
            }

            public virtual void EnqueueEnd(DataRow item)
            {
                // The row's old entry is removed first, so queuing a row again moves it to the end
                // instead of storing it twice.
                Remove(item);
                internallist.Add(queueLastPosition++, item);
            }

            public virtual void Remove(DataRow item)
            {
                // Scans every entry and removes all of those that match, so the cost grows with
                // the length of the queue.
                var providers = from p in internallist
                                where p.Value.Equals(item)
                                select p;

                // ToArray materializes the matches before anything is removed, because removing
                // from the dictionary while the query still enumerates it would invalidate the
                // enumeration.
                var toRemove = providers.ToArray();

                foreach (var v in toRemove)
                    internallist.Remove(v.Key);
            }

            public virtual DataRow DequeueFront()
            {
                if (internallist.Count < 1)
                    return null;

                // Aggregate keeps the smaller key of each pair, which yields the lowest key, that
                // is the front entry; it walks every entry to do so.
                var toRemove = internallist.Aggregate((p1, p2) => p1.Key < p2.Key ? p1 : p2);
                internallist.Remove(toRemove.Key);
                return toRemove.Value;
            }

            public virtual DataRow Peek()
            {
                if (internallist.Count < 1)
                    return null;
                return internallist.Aggregate((p1, p2) => p1.Key < p2.Key ? p1 : p2).Value;
            }

            public virtual void Clear()
            {
                // Only the dictionary is replaced. Both position counters keep their values, so
                // later keys continue from where they stopped.
                internallist = new SortedDictionary<long, DataRow>();
            }

            public int Count
            {
                get
                {
                    return internallist.Count;
                }
            }
        }

        #region Fields
        private DataTable table;
        private List<DataRow> rows;
        /// <summary>
        /// Maps each shown row's key to its position in rows. It must be rebuilt whenever rows is
        /// refiltered, re-sorted or shortened.
        /// </summary>
        private Dictionary<TKey, int> dictrowindex = new Dictionary<TKey, int>();
        private bool inaddition;
        /// <summary>
        /// The pending row's position in rows, set by AddNewRow and reset to -1 by CommitNewRow or
        /// CancelNewRow.
        /// </summary>
        private int newrowindex;
        private DataRowSorter sorter;
        /// <summary>
        /// When false, rows whose translatable column is false are left out of rows.
        /// </summary>
        private bool showuntranslatable;
        private List<IFilter> filters = new List<IFilter>();

        /// <summary>
        /// Heights are added at minimumheight when a row first appears in rows and cannot be set
        /// below minimumheight. They are removed when the table deletes the row or when the pending
        /// row is cancelled.
        /// </summary>
        private Dictionary<DataRow, int> rowheights = new Dictionary<DataRow, int>();
        private int minimumheight = 26; //24+2

        private string rowkey;

        /// <summary>
        /// Captured by the worker loop so that discardBW can abort it.
        /// </summary>
        private Thread workerThread;
        private QueueEx _workerQ;
        private BackgroundWorker _worker;
        public calcAddInfo AddInfoCallback;
        /// <summary>
        /// Computed values keyed by row id. The worker loop and outside callers share them, so
        /// every access locks this dictionary.
        /// </summary>
        private Dictionary<int, object> results = new Dictionary<int, object>(0);
        #endregion

        #region events

        public event EventHandler CacheChanged;

        #endregion events

        /// <summary>
        /// Passes false, so untranslatable rows start out hidden.
        /// </summary>
        public DataRowCache(DataTable table, string rowkey)
            : this(table, rowkey, false)
        {
        }

        /// <summary>
        /// Holds Sorted Cache for a DataTable
        /// </summary>
        /// <param name="table"></param>
        /// <param name="rowkey"></param>
        /// <param name="showuntranslatable"></param>
        public DataRowCache(DataTable table, string rowkey, bool showuntranslatable)
        {
            this.showuntranslatable = showuntranslatable;
            this.table = table;
            this.rowkey = rowkey;

            // With a null table no events are hooked and UpdateCache returns early, which leaves
            // rows null.
            if (table != null)
            {
                this.table.Columns.CollectionChanged += new CollectionChangeEventHandler(CollectionChanged);
                this.table.RowDeleted += new DataRowChangeEventHandler(RowDeleted);
                this.table.RowChanged += new DataRowChangeEventHandler(RowChanged);
            }
            
            // Builds rows and the index right away, so the cache can be used as soon as it is
            // constructed.
            UpdateCache();
        }

        #region members
        /// <summary>
        /// Counts rows after filtering. For a null table rows was never built, so the property
        /// reports 0 instead of reading it.
        /// </summary>
        public int Length
        {
            get
            {
                if (table == null)
                    return 0;
                return rows.Count;
            }
        }

        public string RowKey
        {
            get { return rowkey; }
        }


        /// <summary>
        /// Ignores filters. It counts every table row when untranslatable rows are shown or no
        /// translatable column exists, and otherwise only the rows whose translatable value is
        /// true.
        /// </summary>
        public int TotalLength
        {
            get
            {
                if (table == null)
                    return 0;
                if (showuntranslatable)
                    return table.Rows.Count;
                if (table.Columns.Contains("translatable"))
                {
                    int c = 0;
                    foreach (DataRow row in table.Rows)
                    {
                        if ((bool)row["translatable"])
                            c++;
                    }
                    return c;
                }
                return table.Rows.Count;
            }
        }

        public List<DataRow> Rows
        {
            get { return rows; }
        }

        public Dictionary<TKey, int> RowIndex
        {
            get { return dictrowindex; }
        }

        public bool HasFilters
        {
            get { return (filters.Count != 0); }
        }

        public bool InAddition
        {
            get
            {
                return inaddition;
            }
        }

        public int MinimumHeight
        {
            get
            {
                return minimumheight;
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentException("minimum height cannot be smaller than 1");
                minimumheight = value;
                // Keys are copied with ToList because writing through the indexer while
                // enumerating Keys would invalidate the enumeration. Example: raising the minimum
                // from 26 to 40 turns a stored 30 into 40 and leaves a stored 50 unchanged;
                // lowering the minimum changes no stored height.
                foreach (DataRow row in rowheights.Keys.ToList())
                    rowheights[row] = Math.Max(rowheights[row], value);
            }
        }

        public bool IsSorted
        {
            get
            {
                return (sorter != null);
            }
        }

        public bool ShowUntranslatable
        {
            get
            {
                return showuntranslatable;
            }
            set
            {
                // Rebuilds only when the value actually changes, because UpdateCache runs every
                // filter again and raises CacheChanged.
                bool updatecache = (value != showuntranslatable);
                showuntranslatable = value;
                if (updatecache)
                    UpdateCache();
            }
        }

        public int FilterCount
        {
            get
            {
                return filters.Count;
            }
        }

        public List<IFilter> Filters
        {
            get
            {
                // Returns a copy, so adding to or removing from the returned list leaves the
                // cache's own filters unchanged.
                return new List<IFilter>(filters);
            }
        }

        public DataTable Table
        {
            get { return table; }
        }
        #endregion

        #region methods

        private void CollectionChanged(Object sender, CollectionChangeEventArgs e)
        {
            // Only column removals matter. A column filter on the removed column is dropped, and
            // RemoveFilter then rebuilds the cache.
            if (e.Action != CollectionChangeAction.Remove)
                return;
            string colName = ((DataColumn)e.Element).ColumnName;
            if (GetColumnFilter(colName) != null)
            {
                RemoveFilter(colName);
            }
        }

        private void RowDeleted(Object o, DataRowChangeEventArgs e)
        {
            // The deleted row's stored height is dropped before the rows are rebuilt from the
            // table.
            if (e.Action != DataRowAction.Delete)
                return;
            if (rowheights.ContainsKey(e.Row))
                rowheights.Remove(e.Row);
            UpdateCache();
        }

        private void RowChanged(Object o, DataRowChangeEventArgs e)
        {
            // Only additions trigger a rebuild. Edits to existing rows keep their current filter
            // result and position until the next rebuild.
            if (e.Action != DataRowAction.Add)
                return;
            UpdateCache();
        }

        private static bool Untranslatable(DataRow row)
        {
            // A row counts as untranslatable only when its table has a translatable column and
            // that value is false.
            return (row.Table.Columns.Contains("translatable") && !(bool)row["translatable"]);
        }

        /// <summary>
        /// The rebuild pipeline. RemoveAll changes datarows in place; each filter then receives the
        /// previous filter's output in the order the filters were added. The result becomes rows,
        /// is sorted with the stored sorter, is indexed, and CacheChanged is raised.
        /// </summary>
        private void UpdateCache(List<DataRow> datarows)
        {
            if (dictrowindex == null)
                dictrowindex = new Dictionary<TKey, int>();
            dictrowindex.Clear();
            if (!showuntranslatable)
            {
                datarows.RemoveAll(Untranslatable);
            }
            List<DataRow> rws = datarows;
            foreach (IFilter filter in filters)
            {
                filter.Worker = Worker;
                rws = filter.ApplyFilter(rws);
            }
            rows = rws;
            // The sorter from the last Sort call is kept, so a rebuild keeps the chosen order
            // until ResetSort clears it.
            if (sorter != null)
                lock (rows)
                    rows.Sort(sorter);

            RebuildRowIndex();
            OnCacheChanged();
        }

        private void UpdateCache()
        {
            if (table == null)
                return;

            // Select() with no arguments returns the table's current rows and excludes deleted
            // ones, so each rebuild starts from the full, unfiltered set.
            List<DataRow> datarows = new List<DataRow>(table.Select());
            UpdateCache(datarows);
        }

        protected virtual void OnCacheChanged()
        {
            if (CacheChanged != null)
                CacheChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Filters the rows that are already shown with just the new filter instead of rebuilding.
        /// A null result leaves both rows and the filter list unchanged. CacheChanged is not raised
        /// here.
        /// </summary>
        public void AddFilter(IFilter filter)
        {
            if (dictrowindex == null)
                dictrowindex = new Dictionary<TKey, int>();

            filter.Worker = Worker;
            List<DataRow> retv = filter.ApplyFilter(rows);
            if (retv == null)
                return;
            rows = retv;
            filters.Add(filter);

            RebuildRowIndex();
        }

        public void ReapplyFilters()
        {
            UpdateCache();
        }

        /// <summary>
        /// Returns the first FilterColumn set on that column name, or null when there is none.
        /// </summary>
        public FilterColumn GetColumnFilter(string column)
        {
            foreach (IFilter filter in filters)
            {
                if (filter is FilterColumn)
                {
                    if (((FilterColumn)filter).Column == column)
                        return (FilterColumn)filter;
                }
            }
            return null;
        }

        public string[] GetFilterColumns()
        {
            List<string> columns = new List<string>();
            foreach (IFilter filter in filters)
            {
                if (filter is FilterColumn)
                {
                    columns.Add(((FilterColumn)filter).Column);
                }
            }
            return columns.ToArray();
        }

        /// <summary>
        /// Removes every column filter on that column, then rebuilds from the table so that rows
        /// the filter had hidden come back.
        /// </summary>
        public void RemoveFilter(string column)
        {
            Predicate<IFilter> removepredicate = delegate(IFilter f)
            {
                return ((f is FilterColumn) && (((FilterColumn)f).Column == column));
            };
            filters.RemoveAll(removepredicate);
            UpdateCache();
        }

        public void ClearFilters()
        {
            filters.Clear();
            UpdateCache();
        }

        /// <summary>
        /// index is a position in table.Columns. The sorter is stored for later rebuilds; this call
        /// sorts the current rows and re-indexes them, but does not raise CacheChanged.
        /// </summary>
        public void Sort(int index, SortOrder order, bool specialcontenttype)
        {
            string propertyname = table.Columns[index].ColumnName;
            sorter = new DataRowSorter(propertyname, order, specialcontenttype);
            lock (rows)
                rows.Sort(sorter);
            RebuildRowIndex();
        }

        /// <summary>
        /// Indexes the shown rows by their key (or _id) and gives each new row the minimum height.
        /// </summary>
        private void RebuildRowIndex()
        {
            dictrowindex.Clear();
            // An _id column takes priority over rowkey as the index key. Two shown rows with the
            // same key make Dictionary.Add throw.
            bool hasID = table.Columns.Contains("_id");
            for (int i = 0; i < rows.Count; i++)
            {
                // Only rows that are new to the cache get minimumheight; heights already stored
                // stay as they are.
                if (!rowheights.ContainsKey(rows[i]))
                    rowheights.Add(rows[i], minimumheight);
                if (hasID) dictrowindex.Add((TKey)rows[i]["_id"], i);
                else dictrowindex.Add((TKey)rows[i][rowkey], i);
            }
        }

        public void ResetSort()
        {
            sorter = null;
            UpdateCache();
        }

        /// <summary>
        /// Only one addition may be pending. Adding the row to the table raises RowChanged with
        /// Add, which rebuilds rows. The row is then appended only if that rebuild left it out, and
        /// its position is recorded for CommitNewRow or CancelNewRow.
        /// </summary>
        public void AddNewRow(DataRow row)
        {
            if (inaddition)
                throw new InvalidOperationException("An addition is already in progress");
            inaddition = true;
            if (table.Rows.IndexOf(row) == -1)
                table.Rows.Add(row);
            if (!rows.Contains(row))
                lock (rows)
                    rows.Add(row);
            newrowindex = rows.IndexOf(row);
            if (!rowheights.ContainsKey(row))
                rowheights.Add(row, minimumheight);
            // Checked first because Dictionary.Add throws on a key that is already present, for
            // example when the rebuild above already indexed this row under rowkey.
            if (!dictrowindex.ContainsKey((TKey)row[rowkey]))
                dictrowindex.Add((TKey)row[rowkey], newrowindex);
        }

        /// <summary>
        /// Removes the row from the cached list only; the table keeps it. Every position after idx
        /// shifts down by one, which is why the whole index is rebuilt.
        /// </summary>
        public void RemoveRow(int idx)
        {
            lock (rows)
                rows.RemoveAt(idx);
            RebuildRowIndex();
        }

        /// <summary>
        /// Leaves the row where it is and ends the addition. newrowindex must still point at the
        /// pending row, so rows must not be rebuilt or re-sorted between AddNewRow and this call.
        /// </summary>
        public DataRow CommitNewRow()
        {
            DataRow retv = rows[newrowindex];
            newrowindex = -1;
            inaddition = false;
            return retv;
        }

        /// <summary>
        /// Undoes the cache side of AddNewRow by removing the key, the height and the list entry at
        /// newrowindex. The row stays in the table.
        /// </summary>
        public void CancelNewRow()
        {
            dictrowindex.Remove((TKey)rows[newrowindex][rowkey]);
            rowheights.Remove(rows[newrowindex]);
            lock (rows)
                rows.RemoveAt(newrowindex);
            newrowindex = -1;
            inaddition = false;
        }

        public int GetRowIndex(DataRow row)
        {
            return rows.IndexOf(row);
        }

        /// <summary>
        /// Looks the id up in the whole table with a Select expression on rowkey. Single quotes are
        /// doubled so the value stays a valid string literal. Returns -1 when no table row matches,
        /// and also when the matching row is filtered out of rows.
        /// </summary>
        public int GetRowIndex(object id)
        {
            DataRow[] foundrows = table.Select(String.Format(" [{0}] = '{1}'", rowkey, id.ToString().Replace("'", "''")));
            if (foundrows.Length == 0)
                return -1;
            return rows.IndexOf(foundrows[0]);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a row that has no stored height.
        /// </summary>
        public int GetRowHeight(DataRow row)
        {
            return rowheights[row];
        }

        public void SetRowHeight(DataRow row, int height)
        {
            // Example: with minimumheight 26, a requested height of 10 stores 26 and a requested
            // height of 40 stores 40.
            rowheights[row] = Math.Max(height, minimumheight);
        }

        /// <summary>
        /// Unhooks the three table events the constructor subscribed and stops the background
        /// worker.
        /// </summary>
        public void Dispose()
        {
            if (table != null)
            {
                table.Columns.CollectionChanged -= CollectionChanged;
                table.RowDeleted -= RowDeleted;
                table.RowChanged -= RowChanged;
            }
            discardBW();
        }
        #endregion

        #region BackgroundWork

        /// <summary>
        /// if true new Rows of the Table are adding to the Workerqueue automatically
        /// </summary>
        public bool queueNewRowsToWorker { get; set; }

        /// <summary>
        /// starts Backgroundworker EXPERIMENTAL
        /// </summary>
        public void startBW(calcAddInfo generateAdditionalInformation = null, CalcDoneEventHandler cdh = null, resultMode mode = resultMode.deliver | resultMode.save)
        {
            // cdh is added to infoDoneHandler, so each call with the same handler subscribes it
            // once more; a null handler adds nothing. The default mode both saves and delivers
            // results.
            AddInfoCallback = generateAdditionalInformation;
            infoDoneHandler += cdh;
            _workerMode = mode;
            _RunBW();
        }

        /// <summary>
        /// Flags: deliver raises infoDoneHandler for each computed row, save stores the value in
        /// results, and the two can be combined.
        /// </summary>
        [FlagsAttribute]
        public enum resultMode
        {
            deliver = 1, save = 2
        }

        private resultMode _workerMode { get; set; }

        /// <summary>
        /// Returns null both for an id that has no entry and for an id whose stored value is null.
        /// </summary>
        public object getResult(int id)
        {
            lock (results)
            {
                return results.ContainsKey(id) ? results[id] : null;
            }
        }

        /// <summary>
        /// Replaces any earlier value stored for the same id.
        /// </summary>
        public void setResult(int id, object o)
        {
            lock (results)
            {
                if (results.ContainsKey(id))
                    results.Remove(id);
                results.Add(id, o);
            }
        }

        public void ClearResults()
        {
            lock (results)
            {
                results.Clear();
            }
        }
        
        /// <summary>
        /// Runs on the BackgroundWorker thread until cancellation is requested or _worker is set to
        /// null. Each pass dequeues one row under the queue lock, computes its value, looks up the
        /// row's position in Rows, then saves or delivers the value according to _workerMode.
        /// </summary>
        private void _workerMainLoop(object sender, EventArgs ea)
        {
            workerThread = Thread.CurrentThread;
            while (_worker != null && !_worker.CancellationPending)
            {
                try
                {
                    // Waits 250 ms when the queue is empty and only 1 ms when rows are waiting.
                    Thread.Sleep(_workerQ.isEmpty ? 250 : 1);

                    //take a row from the queue and fetch calc from main
                    DataRow r = null;
                    object o = null;
                    int rowid = -1;
                    int i = 0;
                    // Both flags stay false only when a row was dequeued. The empty-queue and
                    // failure paths set both to true, so the save-and-deliver loop below is
                    // skipped.
                    bool queueempty = false;
                    bool ROWresult_saved = false;
                    lock (_workerQ)
                    {
                        try
                        {
                            if (!_workerQ.isEmpty)
                            {
                                r = _workerQ.DequeueFront();
                                // Requires an int id column and a bool translatable column; any
                                // cast failure falls into the catch below, and the already
                                // dequeued row is skipped. An untranslatable row still gets a null
                                // value that is saved and delivered.
                                rowid = ((int)r["id"]);
                                if (((bool)r["translatable"]) && AddInfoCallback != null)
                                {
                                    o = AddInfoCallback(rowid);
                                }
                            }
                            else
                            {
                                queueempty = true;
                                ROWresult_saved = true;
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            queueempty = true;
                            ROWresult_saved = true;
                            // Leaves the main loop when the thread is being aborted.
                            break;
                        }
                        catch (Exception)
                        {
                            queueempty = true;
                            ROWresult_saved = true;
                        }
                    }

                    //find row number, in the list the UI thread has now and does not change meanwhile
                    List<DataRow> rws = Rows;
                    // After this loop, i is the row's position, or rws.Count when the row is not
                    // in the list. The rowid of -1 from the empty path matches nothing.
                    lock (rws)
                        for (i = 0; i < rws.Count; i++)
                            if (Equals(rws[i]["id"], rowid))
                                break;

                    //trigger event or write to dict
                    while (!queueempty || !ROWresult_saved)
                    {
                        if (_worker.CancellationPending)
                            break;
                        // Even a null value is saved, and it replaces any earlier value for this
                        // id.
                        if (!ROWresult_saved && ((_workerMode & resultMode.save) == resultMode.save))
                        {
                            lock (results)
                            {
                                if (results.ContainsKey(rowid))
                                    results.Remove(rowid);
                                results.Add(rowid, o);
                            }
                        }
                        ROWresult_saved = true;

                        // When the row was not found, i equals the list length at lookup time, so
                        // the event fires only if the current Rows has grown past it. The single &
                        // evaluates both sides.
                        if (!queueempty & ((_workerMode & resultMode.deliver) == resultMode.deliver && Rows.Count > i))
                        {
                            onCalcDone(rowid, i, o);
                        }
                        queueempty = true;
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// empties Workerqueue and adds all Rows to Queue +++ slow for big tables!
        /// </summary>
        public void QAll()
        {
            lock (_workerQ)
            {
                // Iterates Table.Rows, so filtered-out and untranslatable rows are queued too.
                // Each EnqueueEnd scans the whole queue, so the total cost grows with the square
                // of the row count.
                foreach (DataRow r in Table.Rows.Cast<DataRow>())
                    _workerQ.EnqueueEnd(r);
            }
        }

        /// <summary>
        /// queues DataRow specified by row
        /// </summary>
        /// <param name="row">DataRow to queue</param>
        private void QRow(DataRow row)
        {
            lock (_workerQ)
            {
                _workerQ.EnqueueEnd(row);
            }
        }

        /// <summary>
        /// queues DataRow specified by index 
        /// </summary>
        /// <param name="index">Row to queue</param>
        public void QRow(int index)
        {
            lock (_workerQ)
            {
                // index is a position in the shown Rows, not in the table.
                _workerQ.EnqueueEnd(this.Rows[index]);
            }
        }

        /// <summary>
        /// makes sure that DataRow item is not in workerqueue
        /// </summary>
        /// <param name="row"></param>
        private void removeItemFromQ(DataRow row)
        {
            lock (_workerQ)
            {
                _workerQ.Remove(row);
            }
        }

        /// <summary>
        /// Empties the Workerqueue - does NOT clear the result-Dictionary
        /// </summary>
        public void ClearQ()
        {
            // Does nothing when the worker was never started, because _RunBW is what creates the
            // queue.
            if (_workerQ != null)
                lock (_workerQ)
                {
                    _workerQ.Clear();
                }
        }

        /// <summary>
        /// Creates the queue and the worker on first use and subscribes the table events only then,
        /// so repeated calls add no handlers. After discardBW sets _worker to null, the next call
        /// subscribes again. The loop is started only if it is not already running. Requires a
        /// non-null table.
        /// </summary>
        public void _RunBW()
        {
            if (_workerQ == null)
                _workerQ = new QueueEx();

            if (_worker == null)
            {
                _worker = new BackgroundWorker();
                _worker.WorkerReportsProgress = false;
                _worker.DoWork += _workerMainLoop;
                _worker.WorkerSupportsCancellation = true;
                table.RowChanged += table_RowChangedHandler;
                table.RowDeleting += table_RowDeletingHandler;
            }
            if (!_worker.IsBusy)
                _worker.RunWorkerAsync();
        }

        /// <summary>
        /// stops the work of the Backgroundworker. You MUST call this method before exiting Programm!
        /// </summary>
        public void discardBW()
        {
            // Requests cancellation, which the loop checks on each pass; setting _worker to null
            // also ends the loop. On .NET Core and later, Thread.Abort throws
            // PlatformNotSupportedException, and only those checks stop the loop. The queue and
            // results are kept for a later _RunBW.
            if (_worker != null)
            {
                _worker.CancelAsync();
                table.RowChanged -= table_RowChangedHandler;
                table.RowDeleting -= table_RowDeletingHandler;
                if (workerThread != null)
                {
                    try
                    {
                        workerThread.Abort();
                    }
                    catch (PlatformNotSupportedException)
                    {
                    }
                }
            }
            _worker = null;
            workerThread = null;
        }
        #endregion

        #region events
        /// <summary>
        /// triggers whenever an item gets calculated by the backgroundworker
        /// </summary>
        public event CalcDoneEventHandler infoDoneHandler;

        /// <summary>
        /// Called from the worker thread, so handlers that touch controls must marshal back to the
        /// UI thread.
        /// </summary>
        protected void onCalcDone(int row, int dgvline, object data)
        {
            if (infoDoneHandler != null)
                infoDoneHandler(this, new CalcDoneEventargs(row, dgvline, data));
        }

        /// <summary>
        /// Queues the row at the end for any RowChanged action, not only additions, while
        /// queueNewRowsToWorker is set. Locks are re-entrant, so QRow taking the same lock again
        /// does not block.
        /// </summary>
        private void table_RowChangedHandler(object o, DataRowChangeEventArgs e)
        {
            if (queueNewRowsToWorker)
                lock (_workerQ)
                    QRow(e.Row);
        }

        /// <summary>
        /// RowDeleting fires before the row is deleted, so a row that is still waiting is dropped
        /// from the queue at that point.
        /// </summary>
        private void table_RowDeletingHandler(object o, DataRowChangeEventArgs e)
        {
            lock (_workerQ)
                removeItemFromQ(e.Row);
        }
        #endregion
        
    }
}
