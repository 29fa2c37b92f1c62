/*
 * Defines an abstract text position with a line, a column and an optional file offset, ordered by
 * line and then by column. Subclasses supply storage for the three values and the conversion to a
 * Point. The four ordering operators all go through CompareTo, while == and != go through Equals
 * instead.
 */
using System;
using System.Drawing;



namespace Telvinia.Data {
    /// <summary>
    /// Ordering uses only Line and Column; offset and toPoint play no part in any comparison.
    /// </summary>
    [Serializable]
    public abstract class IPositionRO : IComparable {
        
        /// Returns the Point representation of the position. X is the column; Y is the line.
        /// If the position was constructed relative to a numbering base of 1, 
        /// the point will be one as well.
        public abstract Point toPoint();
        /// Gets the Column for this Position.  This is set at construction.
        public abstract Int32 Column {
            get;
            set;
        }
        /// Gets the Line for this position.  This is set at construction.
        /// <remarks>The index base will be the same as the index base specified at construction.</remarks>
        public abstract Int32 Line {
            get;
            set;
        }
        /// The file offset of this position, if available;
        /// if not set, the value is -1.
        public abstract int offset {
            get;
            set;
        }

        #region Events
        /// <summary>
        /// Fired if property changed, it use to notify any listner that
        /// something important.
        /// </summary>
        private event EventHandler Changed;
        #endregion

        /// <summary>
        /// A null left side throws ArgumentNullException here, while a null right side reaches
        /// CompareTo and throws ArgumentException there.
        /// </summary>
        public static bool operator<(IPositionRO a, IPositionRO b) {
            if (Object.ReferenceEquals(a, null)) {
                throw new System.ArgumentNullException("a");
            }
            return a.CompareTo(b) < 0;
        }

        /// <summary>
        /// Swaps the operands and reuses &lt;, so a null b raises the ArgumentNullException that
        /// names "a".
        /// </summary>
        public static bool operator>(IPositionRO a, IPositionRO b) {
            return b < a;
        }

        /// <summary>
        /// Same null handling as &lt;: a null left side throws here and a null right side throws
        /// inside CompareTo.
        /// </summary>
        public static bool operator<=(IPositionRO a, IPositionRO b) {
            if (Object.ReferenceEquals(a, null)) {
                throw new System.ArgumentNullException("a");
            }
            return a.CompareTo(b) <= 0;
        }

        public static bool operator>=(IPositionRO a, IPositionRO b) {
            return b <= a;
        }

        /// <summary>
        /// Two nulls are equal and null never equals a position. Otherwise the result comes from
        /// Equals, not CompareTo, so a CompareTo result of 0 does not by itself make == true.
        /// </summary>
        public static bool operator==(IPositionRO a, IPositionRO b) {
            if (Object.ReferenceEquals(a, null)) {
                return Object.ReferenceEquals(b, null);
            } else {
                return a.Equals(b);
            }
        }

        public static bool operator!=(IPositionRO a, IPositionRO b) {
            return !(a == b);
        }

        /// <summary>
        /// Compares two IPositionRO objects.  It will compare
        /// the Line first and then the Column if on the same Line.
        /// </summary>
        public int CompareTo(object value) {
            // Null and non-position arguments throw ArgumentException instead of sorting first, so
            // a collection being sorted must not hold nulls.
            if (value == null) {
                throw new System.ArgumentException("must not be null", "value");
            }
            IPositionRO otherpos = value as IPositionRO;
            if (otherpos == null) {
                throw new System.ArgumentException("must be a position", "value");
            }

            // Line decides first: (3,10) against (4,1) gives -1 despite the larger column. Only on
            // equal lines does Column decide, so (4,2) against (4,7) gives -1.
            if (Line < otherpos.Line) {
                return -1;
            } else if (Line > otherpos.Line) {
                return 1;
            } else {
                if (Column < otherpos.Column) {
                    return -1;
                } else if (Column > otherpos.Column) {
                    return 1;
                } else {
                    return 0;
                }
            }

        } //CompareTo
    } //class IPositionRO
} //namespace Telvinia.Data
