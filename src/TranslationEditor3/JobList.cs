/*
 * Runs queued jobs one at a time on a single background thread, in the order the main thread
 * enqueued them. Each job is keyed by a Point. The queue and the key dictionary are both guarded
 * by locking on the instance itself, and Monitor.Wait/PulseAll wake the worker when work arrives.
 * Main-thread callers of SyncedEnqueueNoBlock block with a DoEvents loop, while the MDI parent is
 * disabled, until no queued job has the same key and the queue length is at most Max. A job stays
 * queued while its delegates run, so Count and ContainsKey include the running job. waitForClose
 * drains the queue and stops the worker, and a static counter rejects a second live worker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using System.Threading;
using System.Diagnostics;

namespace TranslationEditor3
{
    public class JobList
    {
        #region static field and bookmarks
        /// <summary>
        /// Shared by every JobList. incCount and decCount change it under threadLock, so at most
        /// one worker is allowed at a time.
        /// </summary>
        private static int ThreadCount = 0;
        private static object threadLock = new object();
        public static readonly string JOBLISTTHREADNAME = "jobListWorker";
        #endregion
        #region fields
        /// <summary>
        /// Assigned to this in the constructor. Every lock and Monitor call in the class uses this
        /// object.
        /// </summary>
        private JobList Lock = null;
        // mandatory job component
        private System.Windows.Forms.Control InvokeControl;
        // for thread sync
        private Form mdiParent;
        private Thread worker;
        /// <summary>
        /// Managed id of the constructing "TEMain" thread; TestEdt compares the calling thread
        /// against it.
        /// </summary>
        protected int edtID;
        /// <summary>
        /// Id of the worker thread, compared by TestWorker.
        /// </summary>
        protected int workerID;
        #endregion
        #region GC, testing & tracing
        private void incCount()
        {
            lock (threadLock)
            {
                // With the first worker the counter goes 0 to 1 and passes. A second initThread
                // without waitForClose takes it 1 to 2, logs an error and throws, and the counter
                // is left at 2.
                if (++ThreadCount > 1)
                {
                    string message = "duplicate Thread detected";
                    Telvinia.Diagnostics.ErrorManager.Write(message, Telvinia.Diagnostics.ErrorType.Error);
                    throw new Exception(message);
                }
            }
        }

        private void decCount()
        {
            lock (threadLock)
            {
                --ThreadCount;
            }
        }

        protected void checkForOtherThreads()
        {
            AppDomain dom = Thread.GetDomain();

            List<ProcessThread> pt = new List<ProcessThread>();
            foreach (ProcessThread th in Process.GetCurrentProcess().Threads)
            {
                pt.Add(th);
            }

            Thread t = null;
            if (t == null)
                return;

            Exception e = new Exception();
            throw e;
        }

        #region misc properties
        /// <summary>
        /// get / define Max for thread sync
        /// </summary>
        public int Max
        {
            // WaitForJob blocks while Count > Max. With Max = 1 it waits until Count is 0 or 1
            // before enqueuing, so at most two jobs are queued: the running one and one waiting.
            get;
            protected set;
        }

        /// <summary>
        /// Set by waitForClose. Once it is true, TestAlive refuses new jobs and stdLoop exits when
        /// the queue is empty.
        /// </summary>
        protected bool AppClosing
        {
            get;
            set;
        }
        #endregion
        #endregion
        #region Members/Fields/Properties

        /// <summary>
        /// queued items which are waiting for processing
        /// </summary>
        protected Queue<Job> Queued = new Queue<Job>();

        /// <summary>
        /// sorted  items which are waiting for processing
        /// </summary>
        protected Dictionary<Point, Job> Sorted = new Dictionary<Point, Job>();
        #endregion
        #region Constructor
        /// <summary>
        /// ./Constructor
        /// </summary>
        public JobList(Control c, Form mdiParent)
        {
            // Both an invoke control and the MDI parent are required; the parent is disabled
            // during waits.
            if (c == null || mdiParent == null)
                throw new ArgumentException();

            this.mdiParent = mdiParent;

            InvokeControl = c;

            // keep track of thread IDs
            if (!Thread.CurrentThread.Name.Equals("TEMain"))
                throw new Exception();

            // The constructor must run on the thread named "TEMain", otherwise the line above
            // throws. The id stored here defines the event thread for all later checks.
            edtID = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // synchronisation sanity check
            Lock = this;

            // Cleared before the worker starts, so stdLoop does not leave its loop at once.
            AppClosing = false;
            // start worker
            initThread();

            // thread synchorinsation
            Max = 1;
        }
        #endregion

        #region User handling, ... etc.
        /// <summary>
        /// testing the thread calling context again
        /// </summary>
        protected bool _checkedt
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId.Equals(edtID);
            }
        }

        protected bool _checkWorker
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId.Equals(workerID);
            }
        }

        protected bool TestEdt()
        {
            if (_checkedt)
                return true;
            // Returns true or throws; it never returns false.
            throw new Exception("JobList: TestEdt failed");
        }

        protected bool TestWorker()
        {
            if (_checkWorker)
                return true;
            throw new Exception("JobList: TestWorker failed");
        }
        #endregion
        #region thread synching methods

        /// <summary>
        /// Starts the work thread
        /// </summary>
        protected void initThread()
        {
            // Counted before the thread is created, so a duplicate is rejected before a second
            // worker ever starts.
            incCount();
            // start worker
            ThreadStart threadStart = new ThreadStart(stdLoop);
            worker = new Thread(threadStart);
            worker.Name = JOBLISTTHREADNAME;
            // ManagedThreadId is assigned when the Thread object is created. Reading it before
            // Start gives the id that stdLoop's TestWorker will see.
            workerID = worker.ManagedThreadId;
            worker.Start();
        }

        /// <summary>
        /// Worker body. It sleeps in Monitor.Wait while the queue is empty and the list is not
        /// closing, then drains the queue. It leaves only when AppClosing is set and no jobs
        /// remain.
        /// </summary>
        protected void stdLoop()
        {
            TestWorker();
            while (!AppClosing || Lock.Count >= 1)
            {
                Job j;

                #region synced lookup && waiting
                lock (Lock)
                {
                    // Wait releases Lock while sleeping and is woken by the PulseAll in
                    // SyncedEnqueueNoBlock.
                    while (Lock.Count < 1 && !AppClosing)
                        Monitor.Wait(Lock);
                }
                #endregion
                // Delegates run outside the lock, so the main thread can keep polling Count and
                // ContainsKey while a job works.
                while (Count > 0)
                {
                    j = Peek();
                    j.WorkDelegate.Invoke();
                    j.FinDelegate.Invoke();
                    // The job is dequeued only after both its work and finish delegates return.
                    // Until then its key still blocks WaitForJob and WaitForAll.
                    SyncedDequeue();
                    // pulse list
                    lock (Lock)
                    {
                        Monitor.PulseAll(Lock);
                    }
                }
            }
        }
        /// <summary>
        /// gets the front value in queue  - should only be called from worker thread
        /// </summary>
        /// <returns></returns>
        protected Job Peek()
        {
            // Queue.Peek throws on an empty queue. stdLoop only calls it after seeing Count > 0.
            TestWorker();
            lock (Lock)
            {
                return Queued.Peek();
            }
        }
        /// <summary>
        /// testing whether it's fine to enqueue another job or whether 
        /// it's the time to close the worker. 
        /// </summary>
        /// <returns></returns>
        private bool TestAlive()
        {
            // Throws instead of returning false once closing has started; the return value is
            // always true.
            if (AppClosing)
                throw new Exception();
            return true;
        }
        /// <summary>
        /// add job to queue - should only be called from event (main) thread
        /// </summary>
        /// <param name="j"></param>
        protected void Enqueue(Job j)
        {
            // Dictionary.Add throws on a duplicate key. WaitForJob runs first so the key is
            // absent. Callers hold Lock, because this method does not lock.
            Sorted.Add(j.Key, j);
            Queued.Enqueue(j);
        }
        /// <summary>
        /// remove first job from queue - should only be called from worker thread
        /// </summary>
        /// <returns></returns>
        protected Job Dequeue()
        {
            // Removing the key here is what releases a main thread waiting in WaitForJob on the
            // same key.
            Job j = Queued.Dequeue();
            Sorted.Remove(j.Key);
            return j;
        }
        #region more methods (synced & indexed & more)

        /// <summary>
        ///  Wait until job has appeared in input queue, then pulse worker
        /// </summary>
        /// <param name="j"></param>
        public void SyncedEnqueueNoBlock(Job j)
        {
            // Checks run in this order: reject if closing, trace, confirm the event thread, then
            // block.
            TestAlive(); reportEnqSch(j); TestEdt();
            // Runs outside the lock. Its polling takes the lock briefly through Count and
            // ContainsKey.
            WaitForJob(j);

            reportEnqING(j);
            // Enqueue and pulse happen under one lock, so a worker in Monitor.Wait cannot miss the
            // new job.
            lock (Lock)
            {
                // enqueue work
                Enqueue(j);
                // trigger processing
                Monitor.PulseAll(Lock);
            }
            reportEnqED(j);
        }

        protected Job SyncedDequeue()
        {
            // Peek takes the lock on its own, and TestWorker throws if called from any thread but
            // the worker.
            reportDeqSch(null); TestWorker(); reportDeqING(Peek());
            Job j; // dequeue value
            lock (Lock)
            {
                j = Dequeue();
                Monitor.PulseAll(Lock);
            }
            reportDeqED(j);
            return j;
        }

        public Job this[Point index]
        {
            get
            {
                // Throws KeyNotFoundException when no queued job has this key; use ContainsKey
                // first.
                return Sorted[index];
            }
        }
        #endregion

        #region basic verification methods & settings (e.g., Count)
        public bool ContainsKey(Point index)
        {
            lock (Lock)
            {
                return Sorted.ContainsKey(index);
            }
        }

        /// count elements
        public int Count
        { get { lock (Lock) { return Queued.Count; } } }

        #endregion

        #endregion
        public bool MayReorder
        {
            get
            {
                // True only while the queue is empty, including no running job.
                return Count < 1;
            }
        }
        #region wait methods

        /// <summary>
        /// Just waits for thread to work itsself out. 
        /// </summary>
        public void WaitForAll()
        {

            TestEdt();

            // Busy-waits by pumping messages until the worker has dequeued everything. The parent
            // is disabled and the wait cursor shown so the user cannot act meanwhile.
            if (Count > 0)
            {
                mdiParent.Enabled = false;
                Application.UseWaitCursor = true;
                while (Count > 0)
                    Application.DoEvents();
                mdiParent.Enabled = true;
                Application.UseWaitCursor = false;
            }
        }
        /// <summary>
        /// wait thread needs to become free
        /// </summary>
        /// <param name="j"> job of interest</param>
        protected void WaitForJob(Job j)
        {
            TestEdt();
            // Example: with Max = 1, running job A at (1,2) and waiting job B, Count is 2 > 1, so
            // this waits until A is dequeued. A new job keyed (1,2) also waits while A is still
            // queued.
            if (ContainsKey(j.Key) || Count > Max)
            {
                mdiParent.Enabled = false;
                (mdiParent as frmMain).Controls["m_toolstripMain"].Controls[0].Enabled = false;
                // The toolstrip's first control is disabled as well as the parent. The cast to
                // frmMain assumes the parent is that form.
                Application.UseWaitCursor = true;
                while (ContainsKey(j.Key) || Count > Max)
                    Application.DoEvents();
                mdiParent.Enabled = true;
                (mdiParent as frmMain).Controls["m_toolstripMain"].Controls[0].Enabled = true;
                Application.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Enforce worker thread to finish its work
        /// </summary>
        public void waitForClose()
        {
            // important: take ALL changes & do before Application.Exit() is called
            TestEdt();

            // Set first so any later enqueue is refused and stdLoop ends once the queue is empty.
            // WaitForAll then drains the remaining jobs before the thread is aborted.
            AppClosing = true;
            WaitForAll();
            worker.Abort();

            // Releases the static slot so a new JobList can start a worker.
            decCount();
        }
        #endregion
        #region job list history tracing

        /// <summary>
        /// no-op if set to false, trace actions otherwise)
        /// </summary>
        public bool TraceQueue
        {
            get;
            set;
        }


        private string getThreadInfo()
        {
            // Labels the caller as the event thread, the worker, or any other thread.
            string thName = _checkedt ? " Event" : (_checkWorker ? "Worker" : " Other");
            return string.Format(", {{Thread:{0}}}", thName);
        }

        private string reportState()
        {
            // Doubled braces print literal braces, and {0,2} right-aligns in width 2. Example: ",
            // State: {Queue: 1}, {Sort:  1}, {Thread: Event}".
            return string.Format("State: {{Queue:{0,2}}}, {{Sort: {1,2}}}{2}", Queued.Count, Sorted.Count, getThreadInfo());
        }

        /// <summary>
        /// The report methods all return at once unless TraceQueue is set. Otherwise they format
        /// the job and the current state into a local string.
        /// </summary>
        private void reportEnqSch(Job j)
        {
            if (!TraceQueue)
                return;
            string s = string.Format("EnqWait : {0} {1}", j.ToString(), reportState());
        }
        private void reportEnqING(Job j)
        {
            if (!TraceQueue)
                return;
            string s = string.Format("Enqueing: {0} {1}", j.ToString(), reportState());
        }
        private void reportEnqED(Job j)
        {
            if (!TraceQueue)
                return;
            string s = string.Format("Enqueed : {0} {1}", j.ToString(), reportState());
        }
        private void reportDeqSch(Job j)
        {
            if (!TraceQueue)
                return;
            if (j != null)
            {
                string s = string.Format("DeqWait : {0} {1}", j.ToString(), reportState());
            }
            else
            {
                // Width 20 right-aligns the state text; it is always longer than 20, so no padding
                // is added.
                string s = string.Format("DeqWait : {0} {1, 20}", "unknown", reportState());
            }
        }
        private void reportDeqING(Job j)
        {
            if (!TraceQueue)
                return;
            if (j != null)
            {
                string s = string.Format("Dequeing: {0} {1}", j.ToString(), reportState());
            }
            else
            {
                string s = string.Format("Dequeing: {0} {1}", "unknown", reportState());
            }
        }
        private void reportDeqED(Job j)
        {
            if (!TraceQueue)
                return;
            string s = string.Format("Dequeed : {0} {1}", j.ToString(), reportState());
        }
        #endregion
        #region simple storage classe job

        /// <summary>
        /// Holds a job's delegates, its key and a display value. Setters are protected, so the
        /// values are fixed after construction. Key drives duplicate detection in the queue.
        /// </summary>
        public class Job
        {
            #region constructors
            public Job(Action work, Action fin, Point key, Object value)
            {
                WorkDelegate = work;
                FinDelegate = fin;
                Key = key;
                Value = value;
            }
            #endregion
            #region properties
            public Point Key
            {
                get;
                protected set;
            }

            public Action WorkDelegate
            {
                get;
                protected set;
            }

            public Action FinDelegate
            {
                get;
                protected set;
            }

            public Object Value
            {
                get;
                protected set;
            }
            #endregion
            #region methods
            public override string ToString()
            {
                // Example: Key (3,12) with Value "Save" gives "Save" padded to 20 characters, then
                // ", @( 3, 12)". A null Value becomes 20 spaces.
                string keys = string.Format(", @({0,2},{1,3})", Key.X, Key.Y);
                return string.Format("{0,-20}{1}", Value, keys);
            }
            #endregion
        }
        #endregion
    }

}
