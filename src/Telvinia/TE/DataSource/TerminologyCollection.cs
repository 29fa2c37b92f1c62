/*
 * Holds a list of terminologies and merges translation lookups across them. Each terminology is
 * asked in list order, and its term pairs are copied into one result dictionary. A settable index
 * picks the current terminology. Adding an entry the list already contains is rejected.
 */
using System;
using System.Collections.Generic;
using Telvinia.TE.Components;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource {
    /// <summary>
    /// collection of terminology objects.
    /// </summary>
    public class TerminologyCollection : ICollection<ITerminology> {

        private List<ITerminology> terms = new List<ITerminology>();

        /// <summary>
        /// Setting this is not checked against the list; other members do not update it when the
        /// list changes, so removing an earlier entry shifts which terminology is current.
        /// </summary>
        private int m_current;
        public int CurrentTerminologyIndex { set { m_current = value; } get { return m_current; } }

        /// <summary>
        /// Returns null when the index is at or past Count; for example, with two entries, index 2
        /// gives null.
        /// </summary>
        public ITerminology CurrentTerminology { 
            get {
                if (terms.Count > m_current) {
                    return terms[m_current];
                }
                return null;
            }
        }

        /// <summary>
        /// searches in all terminologies for a translation
        /// </summary>
        /// <param name="srctext"></param>
        /// <param name="srcculture"></param>
        /// <param name="tgttext"></param>
        /// <param name="tgtculture"></param>
        /// <returns></returns>
        public Dictionary<ITerm, TermRelation> GetTranslations(string srctext, Cul srcculture, string tgttext, Cul tgtculture) {
            Dictionary<ITerm, TermRelation> res = new Dictionary<ITerm, TermRelation>();
            
            // search in all terminologies.
            Dictionary<ITerm, TermRelation> dictterm;
            foreach (ITerminology iTerm in terms) {
                dictterm = iTerm.GetTranslation(srctext, srcculture, tgttext, tgtculture);
                // A terminology may return null when it has nothing to offer; that result is
                // skipped.
                if (dictterm != null) {
                    // add to the resultset
                    foreach(KeyValuePair<ITerm, TermRelation> pair in dictterm) {
                        // Dictionary.Add throws ArgumentException if an earlier terminology
                        // already returned the same term, so terms must be distinct across
                        // terminologies.
                        res.Add(pair.Key, pair.Value);
                    }
                } // if
            } // foreach

            return res;
        } // GetTranslations

        #region ICollection<ITerminology> Members

        public IEnumerator<ITerminology> GetEnumerator() {
            return terms.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return terms.GetEnumerator();
        }


        public void Add(ITerminology item) {
            // Duplicates are detected with List.Contains, which compares items with Equals.
            if (terms.Contains(item)) {
                throw new DataSourceException("Terminology already exists in the collection.");
            }
            terms.Add(item);
        }

        public void Clear() {
            terms.Clear();
        }

        public bool Contains(ITerminology item) {
            return terms.Contains(item);
        }

        public int Count {
            get { return terms.Count; }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        public void CopyTo(ITerminology[] array, int arrayIndex) {
            terms.CopyTo(array, arrayIndex);
        }

        public bool Remove(ITerminology item) {
            return terms.Remove(item);
        }

        #endregion
        
    }
}
