/*
 * Builds a parent/child tree from a flat list of revisions linked by their IDs, with exactly one
 * root, whose ParentID is empty. It then tracks a current revision that new revisions attach to.
 * Adding or deleting a revision updates both the links and the list passed in, so callers holding
 * that list see the changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    public class RevisionTree
    {
        private List<Revision> _revisions;
        public Revision RootRevision { get; private set; }

        private Revision _currentRevision = null;
        public Revision CurrentRevision
        {
            get { return _currentRevision; }
            set
            {
                if (!_revisions.Contains(value))
                {
                    throw new ArgumentException("Revision not valid");
                }
                _currentRevision = value;
            }
        }

        public RevisionTree(List<Revision> revs)
        {
            // The caller's list is kept rather than copied, and CreateNewRevision and
            // DeleteRevision change it in place.
            _revisions = revs;
            Dictionary<Guid, Revision> temp_dict = new Dictionary<Guid, Revision>();
            Dictionary<Guid, Guid> parents = new Dictionary<Guid, Guid>();

            //Add revisions
            foreach (Revision rev in revs)
            {
                // Children is reset on every revision so that building a tree twice from the same
                // objects does not duplicate links.
                rev.Children = new List<Revision>();
                // A repeated ID throws from Dictionary.Add.
                temp_dict.Add(rev.ID, rev);
                if (rev.ParentID != Guid.Empty)
                {
                    parents.Add(rev.ID, rev.ParentID);
                }
                else
                {
                    if (RootRevision != null)
                    {
                        throw new System.ArgumentException("Only one root revision allowed");
                    }
                    RootRevision = rev;
                }
            }

            // Links are made in a second pass because a parent may appear later in the list than
            // its child. A ParentID not found in the list throws KeyNotFoundException.
            foreach (KeyValuePair<Guid, Revision> pair in temp_dict)
            {
                if (parents.ContainsKey(pair.Key))
                {
                    pair.Value.Parent = temp_dict[parents[pair.Key]];
                    pair.Value.Parent.Children.Add(pair.Value);
                }
            }

        }

        /// <summary>
        /// Looks up by RevisionNumber, not by position, returns the first match, and returns null
        /// if none matches.
        /// </summary>
        public Revision this[int i]
        {
            get
            {
                foreach (Revision rev in this._revisions)
                {
                    if (rev.RevisionNumber == i)
                    {
                        return rev;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The new revision becomes a child of the current one and then the current revision
        /// itself. With no current revision it has no parent, and it becomes the root only if there
        /// is none yet.
        /// </summary>
        public Revision CreateNewRevision(int newRevNo)
        {
            Revision new_rev = new Revision();
            new_rev.Children = new List<Revision>();
            new_rev.ID = Guid.NewGuid();
            new_rev.RevisionNumber = newRevNo;
            
            if (CurrentRevision != null)
            {
                CurrentRevision.Children.Add(new_rev);
                new_rev.Parent = CurrentRevision;
                new_rev.ParentID = CurrentRevision.ID;
            }

            _revisions.Add(new_rev);
            CurrentRevision = new_rev;

            if (RootRevision == null)
            {
                RootRevision = new_rev;
            }

            return new_rev;
        }

        public bool DeleteRevision(Revision rev)
        {
            // A revision without a parent is treated as the root and is never deleted.
            if (rev.Parent == null)
            {
                //attempt to delete root revision 
                return false;
            }


            if (_revisions.Contains(rev))
            {
                // Children move up to the deleted revision's parent, so no subtree is lost.
                foreach (Revision child in rev.Children)
                {
                    child.Parent = rev.Parent;
                    child.ParentID = rev.ParentID;
                }

                rev.Parent.Children.Remove(rev);
                // Promoted children are appended after the parent's existing children.
                rev.Parent.Children.AddRange(rev.Children);
                _revisions.Remove(rev);
                // If the deleted revision was current, its parent becomes current.
                if (rev == CurrentRevision)
                {
                    CurrentRevision = rev.Parent;
                    return true;
                }
            }
            return false;
        }
    }
}
