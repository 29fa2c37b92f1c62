/*
 * Declares the abstract contract for a store of ContentStream items: subclasses load, create,
 * store, list and remove content and link content ids to string ids. The base adds column-name
 * constants, a DataChanged event and a read-only HasChanged flag. Subclasses set m_haschanged and
 * call OnDataChanged to tell subscribers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Telvinia.Data.RalroRix;
using Telvinia.Data;


namespace Telvinia.TE.Components
{
    public abstract class IContextInformation : IWorker
    {
        #region constants
        public const string F_ID = "id";
        public const string F_DATATYPE = "datatype";
        public const string F_TITLE = "title";
        public const string F_DESCRIPTION = "description";
        public const string F_CONTENT = "content";
        public const string _F_HAS_CONTENT = "_hascontent";
        #endregion constants

        #region Properties

        public abstract int Count { get; }


        #endregion

        #region Methods

        public abstract ContentStream GetContent(int id);

        public abstract List<ContentStream> GetReferencedContent(int stringid);

        public abstract ContentStream CreateContent();

        public abstract void StoreContent(ContentStream content);

        public abstract void StoreFiles(ICollection<string> files);

        public abstract void SetContentReference(int stringid, int contentid);

        public abstract void RemoveContentReference(int stringid, int contentid);

        public abstract DataTable GetAllContent();

        public abstract List<ContentStream> GetAllContentAsList();

        /// <summary>
        /// Get the content-references. The Dict maps stringid (cell) to recordid (rowid)
        /// </summary>
        public abstract Dictionary<int, List<int>> GetContentReferences();

        public abstract object Encode(System.IO.Stream data);

        public abstract System.IO.Stream Decode(object data);

        #endregion

        #region Events
        private EventHandler _EvDataChanged;
        public event EventHandler DataChanged
        {
            // The add accessor combines the handler into a snapshot of the delegate field and
            // publishes it with Interlocked.CompareExchange, retrying while another thread
            // replaced the field in between, so concurrent subscriptions are not lost and no lock
            // is taken.
            add { var orighandler = _EvDataChanged; EventHandler expected; do { expected = orighandler; EventHandler newhandler = (EventHandler)System.Delegate.Combine(expected, value); orighandler = System.Threading.Interlocked.CompareExchange(ref _EvDataChanged, newhandler, expected); } while (orighandler != expected); }
            // Mirror of add: removes the handler from a snapshot and retries the compare-exchange
            // until the field still held that snapshot.
            remove { var orighandler = _EvDataChanged; EventHandler expected; do { expected = orighandler; EventHandler newhandler = (EventHandler)System.Delegate.Remove(expected, value); orighandler = System.Threading.Interlocked.CompareExchange(ref _EvDataChanged, newhandler, expected); } while (orighandler != expected); }
        }
        #endregion
        #region Fields

        /// <summary>
        /// Is true after data has changed (DGV changed Cell Content => Can restrict me if no changes were made)
        /// </summary>
        protected bool m_haschanged;

        /// <summary>
        /// Returns true if anything changed and want to commit (maybe because the user modified the content of the Worksheet)
        /// </summary>
        public bool HasChanged
        {
            get { return m_haschanged; }
        }

        #endregion

        #region Methods

        public abstract void RemoveContent(int cid);

        public void RemoveContent(ContentStream content)
        {
            // Removal by object goes only through its Id, so a ContentStream built with a
            // constructor that takes no id carries 0 and removes content id 0.
            RemoveContent(content.Id);
        }

        protected virtual void OnDataChanged()
        {
            // The field is null while nobody is subscribed, and invoking it then would throw.
            if (_EvDataChanged != null)
                _EvDataChanged(this, EventArgs.Empty);
        }

        #endregion
    }

}
