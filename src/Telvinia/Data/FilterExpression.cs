/*
 * Builds one row-selection condition for in-memory tables from a column name, a value text, a
 * comparison operator and the column's value type. Negation, a function or aggregate around the
 * column, and a LIKE match mode are optional. The constructors validate the operator;
 * GetDataRowFilter then escapes the column name, escapes wildcard characters in string values and
 * assembles the expression string. Clone copies the settings into a new instance, and equality
 * compares those settings field by field.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Telvinia.Data {
    /// <summary>
    /// Exception class thrown in the case where constructing a valid Filter is impossible.
    /// Constructing a null filter is not impossible; this should, and does,
    /// throw an ArgumentNullException.
    /// </summary>
    public class FilterException : Exception {
        public FilterException(string msg) : base(msg) { }
        public FilterException(string msg, Exception e) : base(msg, e) { }
    }

    /// <summary>
    /// Class describing one column within a row-selection query.
    /// </summary>
    public class FilterExpression : ICloneable {
        private bool negated = false;
        private bool excludeempty = false;
        /// <summary>
        /// A value of 0 for aggregate or function means none is applied; GetDataRowFilter and Clone
        /// both test against 0.
        /// </summary>
        private FilterAggregate aggregate;
        private FilterFunction function;
        /// <summary>
        /// Defaults to Indifferent, so a LIKE filter matches the text anywhere unless the caller
        /// changes this.
        /// </summary>
        private FilterMatchType matchtype = FilterMatchType.Indifferent;

        /// <summary>
        /// Decides whether the value text gets wildcard escaping and whether a LIKE comparison
        /// wraps the column in a conversion to string.
        /// </summary>
        Type type;
        private string filtertext = "";
        private string field = "";
        private string op = "";

        /// <summary>
        /// The operator is checked against a fixed, case-sensitive list before it is stored; "like"
        /// in lower case or a null operator raises ArgumentException.
        /// </summary>
        public FilterExpression(string field, string filtertext, string op, Type type) {
            this.field = field;

            this.filtertext = filtertext;

            if (DataRowIsOperator(op)) {
                this.op = op;
            } else {
                throw new ArgumentException("op must be a valid SQL operator", "op");
            }
            this.type = type;
        }

        /// <summary>
        /// The list is stored as given while FilterText stays empty. GetDataRowFilter reads only
        /// FilterText, so an expression built from this instance ends with the operator and no
        /// value.
        /// </summary>
        public FilterExpression(string field, List<string> filtertext, string op, Type type) {
            this.field = field;
            this.useList = true;
            this.FilterTextList = filtertext;

            if (DataRowIsOperator(op)) {
                this.op = op;
            } else {
                throw new ArgumentException("op must be a valid SQL operator", "op");
            }
            this.type = type;
        }

        /// <summary>
        /// The chained constructor validates the operator first, so an invalid operator throws
        /// before the function is stored.
        /// </summary>
        public FilterExpression(string field, string filtertext, string op, FilterFunction function, Type type)
            : this(field, filtertext, op, type) {
            this.function = function;
        }

        public FilterExpression(string field, string filtertext, string op, FilterAggregate aggregate, Type type)
            : this(field, filtertext, op, type) {
            this.aggregate = aggregate;
        }

        public string Field {
            get { return field; }
        }

        public string FilterText {
            get { return filtertext; }
        }
        public bool useList {
            get;
            protected set;
        }
        public List<string> FilterTextList {
            get;
            protected set;
        }
        public string Operator {
            get { return op; }
        }

        public bool Negated {
            get {
                return negated;
            }
            set {
                negated = value;
            }
        }

        public FilterAggregate Aggregate {
            get {
                return aggregate;
            }
        }

        public FilterFunction Function {
            get {
                return function;
            }
        }

        public FilterMatchType MatchType {
            get {
                return matchtype;
            }
            set {
                matchtype = value;
            }
        }


        /// <summary>
        /// Accepts comparison, IN, LIKE and arithmetic operators only when written exactly as
        /// listed.
        /// </summary>
        static bool DataRowIsOperator(string op) {
            return op == "<" ||
                op == ">" ||
                op == "<=" ||
                op == ">=" ||
                op == "<>" ||
                op == "=" ||
                op == "IN" ||
                op == "LIKE" ||
                op == "+" ||
                op == "-" ||
                op == "*" ||
                op == "/" ||
                op == "%";
        }

        static bool DataRowNeedsEscape(char c) {
            return c == '\n' ||
                c == '\t' ||
                c == '\r' ||
                c == '~' ||
                c == '(' ||
                c == ')' ||
                c == '#' ||
                c == '\\' ||
                c == '+' ||
                c == '/' ||
                c == '=' ||
                c == '>' ||
                c == '<' ||
                c == '-' ||
                c == '*' ||
                c == '%' ||
                c == '&' ||
                c == '|' ||
                c == '^' ||
                c == '\'' ||
                c == '"' ||
                c == '[' ||
                c == ']';
        }

        /// <summary>
        /// Escapes square brackets with a backslash so the name can sit inside the [ ] delimiters:
        /// a column named a]b is written as [a\]b].
        /// </summary>
        private string ParseDataRowField(string field) {
            StringBuilder buf = new StringBuilder();
            foreach (char c in field)
            {
                if (c == '[' || c == ']') {
                    buf.AppendFormat("\\{0}", c);
                } else {
                    buf.Append(c);
                }
            }
            return buf.ToString();
        }

        /// <summary>
        /// Only string-typed values are rewritten, with *, %, [ and ] wrapped in brackets so they
        /// match literally; ab*c becomes ab[*]c. Values of other types are returned unchanged.
        /// </summary>
        private string ParseDataRowFilter(string text) {
            if (type == typeof(string)) {
                StringBuilder buf = new StringBuilder();
                foreach (char c in text)
                {
                    // again quoting '[' and ']' is only necessary for '*', '%' (see below), but it's not harmful, right?
                    // In fact, if we don't quote ']', we get an exception (still in System.Data version 2).
                    if (c == '*' || c == '%' || c == '[' || c == ']')//do NOT escape all for LIKE comparison!, see MSDN DataColumn.Expression property
                    {
                        buf = buf.AppendFormat("[{0}]", c);
                    } else {
                        buf = buf.Append(c);
                    }

                }
                return buf.ToString();
            } else {
                return text;
            }
        }

        /// <summary>
        /// Method to get an equivalent query expression which may be evaluated by DataColumn.Select()
        /// </summary>
        public string GetDataRowFilter() {
            // Worked example: field Name, text ab*c, operator LIKE, type string and the default
            // match type give [Name] LIKE '*ab[*]c*'.
            StringBuilder buffer = new StringBuilder();

            // Use NOT if we are negated
            if (this.Negated) {
                buffer = buffer.Append("NOT ");
            }
            // If we have a function, place the field in the function
            if (this.Function != 0) {
                buffer = buffer.AppendFormat("{0}([{1}]) ", Enum.GetName(typeof(FilterFunction), this.Function), ParseDataRowField(this.Field));
            }
            // Otherwise, use an aggregate on the field if possible
            else if (this.Aggregate != 0) {
                buffer = buffer.AppendFormat("{0}([{1}]) ", Enum.GetName(typeof(FilterAggregate), this.Aggregate), ParseDataRowField(this.Field));
            }
            // Otherwise, just use the field
            else {
                buffer = buffer.AppendFormat("[{0}] ", ParseDataRowField(this.Field));
            }
            // For the LIKE operator, cast to a string for starters, we'll assume all fields are strings, though it would be more prudent (and symetric with the filter text)
            if (type != typeof(String) && this.Operator == "LIKE") {
                // The conversion wraps the column reference built so far, leaving any NOT in front,
                // so the column reference becomes the first argument of Convert.
                int start = this.Negated ? "NOT ".Length : 0;
                buffer = new StringBuilder(string.Format("{0}Convert({1}, 'System.String') ", buffer.ToString(0, start), buffer.ToString(start, buffer.Length - start)));
            }
            // Build the expression
            buffer = buffer.AppendFormat("{0} ", this.Operator);

            // Add quotations around the filter if it's a LIKE operator
            if (this.Operator == "LIKE") {
                // FromStart appends a trailing *, FromEnd a leading * and Indifferent both. Any
                // other match type leaves the pattern as the escaped text alone, which gives an
                // exact match.
                switch (matchtype) {
                    case FilterMatchType.FromStart:
                        buffer = buffer.AppendFormat("'{0}*'", ParseDataRowFilter(this.FilterText).Replace("'", "''"));
                        break;
                    case FilterMatchType.FromEnd:
                        buffer = buffer.AppendFormat("'*{0}'", ParseDataRowFilter(this.FilterText).Replace("'", "''"));
                        break;
                    case FilterMatchType.Indifferent:
                        buffer = buffer.AppendFormat("'*{0}*'", ParseDataRowFilter(this.FilterText).Replace("'", "''"));
                        break;
                    default:
                        buffer = buffer.AppendFormat("'{0}'", ParseDataRowFilter(this.FilterText).Replace("'", "''"));
                        break;
                }
            }
            // w/out quotations
            else {
                // Values for all other operators are appended without quotes, so a string compared
                // with = must already carry its own quotes in FilterText.
                buffer = buffer.AppendFormat("{0}", this.FilterText);
            }
            return buffer.ToString();
        }

        public object Clone() {
            FilterExpression clone;

            // Aggregate is checked before Function, so the clone goes through the matching
            // constructor and keeps at most one of them. Negated and MatchType are copied
            // afterwards because no constructor takes them.
            if (this.Aggregate != 0) {
                clone = new FilterExpression(this.Field, this.FilterText, this.Operator, this.Aggregate, type);
            } else if (this.Function != 0) {
                clone = new FilterExpression(this.Field, this.FilterText, this.Operator, this.Function, type);
            } else if (this.useList) {
                clone = new FilterExpression(this.Field, this.FilterTextList, this.Operator, type);
            } else {
                clone = new FilterExpression(this.Field, this.FilterText, this.Operator, type);
            }

            clone.Negated = this.Negated;
            clone.MatchType = this.MatchType;

            return clone;
        }


        /// <summary>
        /// The as cast turns any object that is not a FilterExpression into null, so comparing with
        /// another type returns false through the operator.
        /// </summary>
        public override bool Equals(object obj) {
            return this == (obj as FilterExpression);
        }


        /// <summary>
        /// Combines the three hash codes with a bitwise AND. Expressions equal under == share
        /// Field, FilterText and Operator, so they produce the same hash.
        /// </summary>
        public override int GetHashCode() {
            return Field.GetHashCode() & FilterText.GetHashCode() & Operator.GetHashCode();
        }

        /// <summary>
        /// Reference equality is tested first, which also makes two nulls equal. After that, a
        /// single null gives false, and otherwise the settings below are compared.
        /// </summary>
        public static bool operator ==(FilterExpression a, FilterExpression b) {
            if (Object.ReferenceEquals(a, b)) {
                return true;
            }

            if ((Object)a == null || (Object)b == null) {
                return false;
            }

            return (a.Aggregate == b.Aggregate &&
                a.Field == b.Field &&
                a.FilterText == b.FilterText &&
                a.Function == b.Function &&
                a.Negated == b.Negated &&
                a.Operator == b.Operator &&
                a.MatchType == b.MatchType &&
                a.useList == b.useList &&
                ListsEqual(a.FilterTextList, b.FilterTextList));
        }

        private static bool ListsEqual(List<string> x, List<string> y) {
            if (Object.ReferenceEquals(x, y)) {
                return true;
            }
            if (x == null || y == null || x.Count != y.Count) {
                return false;
            }
            for (int i = 0; i < x.Count; i++) {
                if (x[i] != y[i]) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Defined through == so the two operators never disagree.
        /// </summary>
        public static bool operator !=(FilterExpression a, FilterExpression b) {
            return !(a == b);
        }

    } // class FilterExpression
} // namespace Telvinia.Data
