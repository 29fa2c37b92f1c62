/*
 * Keeps a table of unique entries, using each entry's list position as its handle and counting how
 * many times an equal entry was registered.
 */
using System.Collections.Generic;
 
namespace Telvinia.Rtf {
    public class Manager<T> where T : BaseElement, IManageableEntry {
        internal IList<T> list = new List<T>();

        public int registerByHandle(T f) {
            T tm = default(T);
            for (int i = 0; i < list.Count; i++)
            {
                T e = list[i];
                if (e.CompareTo(f) == 0)
                {
                    tm = list[i];
                    break;
                }
            }
            // When no equal entry is found, int.MinValue fails the index test below and f is
            // appended. For example, registering a copy equal to the entry at 0 raises that
            // entry's Count from 1 to 2 and returns 0.
            int index = tm == null ? int.MinValue : list.IndexOf(tm);

            if(index > -1)  {
                if (f != null) {
                    list[index].Count++;
                }
                return index;
            }

            list.Add(f);
            if (f != null) {
                f.Count = 1;
                f.EntryID = list.Count - 1;
            }
            return list.Count - 1;
        }

        /// <summary>
        /// Returns the stored instance, which is the earlier equal entry rather than f when one
        /// exists.
        /// </summary>
        public T registerByRef(T f) {
            int index = registerByHandle(f);

            return list[index];
        }
    }
}
