/*
 * Checks a value against a FilterExpression. Check is the public entry point and accepts only the
 * LIKE operator, running each filter text through Matches, which builds a case-insensitive regular
 * expression or does an exact comparison. CheckLength and the comparison helpers read an operator
 * such as "<=" together with an integer taken from the filter text. They compare Int32 values by
 * value and strings by their length. The class holds no state and all shown members are static.
 */
using System;

using System.Text.RegularExpressions;

namespace Telvinia.Data
{
    public sealed class Filter
    {

        /// <summary>
        /// An Int32 is compared by value and a string by its length; any other type gives false.
        /// For example, "abc" against 2 gives 3 &gt; 2, which is true. The value must not be null,
        /// because GetType is called on it first.
        /// </summary>
        private static bool GreaterThan(object value, int length)
        {

            if (value.GetType() == typeof(Int32))
                return ((int)value > length);
            {
                string val = value as string;

                if (val != null)
                    return (val.Length > length);
            }

            return false;
        }

        private static bool GreaterEqualTo(object value, int length)
        {

            if (value.GetType() == typeof(Int32))
                return ((int)value >= length);
            {
                string val = value as string;

                if (val != null)
                    return (val.Length >= length);
            }

            return false;
        }

        private static bool SmallerThan(object value, int length)
        {

            if (value.GetType() == typeof(Int32))
                return ((int)value < length);
            {
                string val = value as string;

                if (val != null)
                    return (val.Length < length);
            }

            return false;
        }

        private static bool SmallerEqualTo(object value, int length)
        {

            if (value.GetType() == typeof(Int32))
                return ((int)value <= length);
            {
                string val = value as string;

                if (val != null)
                    return (val.Length <= length);
            }

            return false;
        }


        private static bool EqualTo(object value, int length)
        {

            if (value.GetType() == typeof(Int32))
                return ((int)value == length);
            {
                string val = value as string;

                if (val != null)
                    return (val.Length == length);
            }

            return false;
        }

        /// <summary>
        /// Only Complete compares the raw pattern with value.ToString(), exactly and
        /// case-sensitively. The other modes escape the pattern so its characters count literally,
        /// then anchor it. An enum value not listed falls through to Complete via the default
        /// label.
        /// </summary>
        private static bool Matches(object value, string pattern, FilterMatchType type)
        {


            switch (type)
            {
                case FilterMatchType.Indifferent:
                    // The leading and trailing .* let the text occur anywhere, so "ab" matches
                    // "xaby".
                    pattern = ".*" + Regex.Escape(pattern) + ".*";
                    break;
                case FilterMatchType.FromEnd:
                    pattern = Regex.Escape(pattern) + "$";
                    break;
                case FilterMatchType.FromStart:
                    pattern = "^" + Regex.Escape(pattern);
                    break;
                default:
                case FilterMatchType.Complete:
                    return value.ToString().Equals(pattern);
            }

            Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
            return r.IsMatch(value.ToString());

        }

        /// <summary>
        /// The operator is one or two characters and FilterText is converted to Int32. "&lt;&gt;"
        /// means not equal. A '&lt;' followed by anything other than '=' or '&gt;' falls through to
        /// the final throw, while '&gt;' followed by anything other than '=' counts as plain
        /// '&gt;'.
        /// </summary>
        private static bool CheckLength(object value, FilterExpression expr)
        {

            int len = expr.Operator.Length;
            if (len > 2)
                throw new FilterException("invalid operator length");

            if (expr.Operator[0] == '<')
            {
                if (len == 2)
                {

                    if (expr.Operator[1] == '=')
                        return SmallerEqualTo(value, Convert.ToInt32(expr.FilterText));
                    else if (expr.Operator[1] == '>')
                        return !(EqualTo(value, Convert.ToInt32(expr.FilterText)));
                }
                else
                { return SmallerThan(value, Convert.ToInt32(expr.FilterText)); }
            }
            else if (expr.Operator[0] == '>')
            {
                if (len == 2 && expr.Operator[1] == '=')
                    return GreaterEqualTo(value, Convert.ToInt32(expr.FilterText));
                else
                    return GreaterThan(value, Convert.ToInt32(expr.FilterText));
            }
            else if (expr.Operator[0] == '=')
                return EqualTo(value, Convert.ToInt32(expr.FilterText));



            throw new FilterException("invalid operator type");
        }


        public static bool Check(object value, FilterExpression expr)
        {


            // Negated inverts the outcome. In the single-text branch XOR does this, so a match
            // with Negated set gives true ^ true = false.
            if (expr.Operator.Equals("LIKE"))
            {
                // In list mode the first matching entry returns !Negated. No match, including an
                // empty list, returns Negated.
                if(expr.useList)
                { 
                   
                        for(int i = 0; i< expr.FilterTextList.Count; i++)
                    {
                        if (Matches(value, expr.FilterTextList[i], expr.MatchType))
                            return !expr.Negated;
                    }

                    return expr.Negated;
                }
                else
                    return (Matches(value, expr.FilterText, expr.MatchType) ^ expr.Negated);
                
            }
            else
                throw new FilterException("unsupported filter");

        }
    }
}
