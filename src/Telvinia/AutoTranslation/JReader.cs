/*
 * Recursive-descent JSON parser that does all its work in the constructor. i is the cursor into s.
 * Each parse method checks its opening character, consumes its token and then any whitespace after
 * it, leaving i on the next significant character. Any failure, whether an explicit e(), a bad
 * number or reading c past the end of s, surfaces as an exception that the constructor turns into
 * hasError. Text left after the root value is also an error.
 */
using System;
using System.Globalization;
namespace Telvinia.AutoTranslation
{
    public class JReader
    {
        public int i { get; protected set; }
        public string s { get; protected set; }
        public char c { get { return s[i]; } }
        public J o { get; protected set; }
        public bool hasMore { get { return i < s.Length; } }
        public bool hasError { get; protected set; }
        public JReader(string s)
        {
            hasError = false;
            try
            {
                this.s = s;
                ws();
                o = val();
                ws();
                if (hasMore) { e(); }
            }
            catch (Exception)
            {
                hasError = true;
            }
        }
        void e()
        {
            throw new Exception();
        }
        public void ws() { while (hasMore && char.IsWhiteSpace(c)) { i++; } }
        public void chr(char c) { if (this.c != c) { e(); } i++; ws(); }
        public void dpkt() { chr(':'); }
        public void komma() { chr(','); }
        public J val()
        {
            if (c == '{') { return obj(); }
            if (c == '[') { return arr(); }
            if (c == '"') { return str(); }
            if (testnum()) { return num(); }
            return (other());
        }
        public bool testnum()
        {
            return c == '-' || char.IsNumber(c);
        }
        public J other()
        {
            string res = s.Substring(i);
            if (res.StartsWith("true")) { i += 4; ws(); return new JBool(true); }
            if (res.StartsWith("false")) { i += 5; ws(); return new JBool(false); }
            if (res.StartsWith("null")) { i += 4; ws(); return new JNULL(); }
            e();return null;
        }
        /// <summary>
        /// Collects digits and dots after an optional minus sign. One dot makes a double, none
        /// makes a long, and a second dot is an error. Example: "-12.5" sets the sign, takes the
        /// four characters "12.5" and returns -12.5.
        /// </summary>
        public JNum num()
        {
            if (!testnum()) { e(); }
            bool islongdouble = false;
            bool isnegative = (c == '-');
            if (isnegative) { i++; }
            int k = 0;
            while (char.IsDigit(s[i + k]) || s[i + k] == '.')
            {
                if (s[i + k++] == '.')
                {
                    if (islongdouble) { e(); }
                    else
                    {
                        islongdouble = true;
                    }
                }
            }
            var ch = s.Substring(i, k);
            i += k;
            ws();
            if (islongdouble)
            {
                double d = double.Parse(ch, CultureInfo.InvariantCulture);
                return new JNum(isnegative ? -d : d);
            }
            long l = long.Parse(ch, CultureInfo.InvariantCulture);
            return new JNum(isnegative ? -l : l);
        }
        /// <summary>
        /// A backslash skips the character after it, so an escaped quote does not end the string.
        /// The text between the quotes is returned with its escapes still in place.
        /// </summary>
        public JStr str()
        {
            if (c != '"') { e(); }
            i++;
            int k = 0;
            while (s[i + k] != '"')
            {
                if (s[i + k] == '\\') { k += 2; }
                else { k++; }
            }
            string n = s.Substring(i, k);
            i += k+1;
            ws();
            return new JStr(n);
        }
        public JArr arr()
        {
            JArr res = new JArr();
            if (c != '[') { e(); }
            i++; ws();
            if (c == ']') { i++; }
            else
            {
                while (true)
                {
                    ws();
                    J o = val();
                    res.list.Add(o);
                    if (c == ']') { i++; ws(); return res; }
                    if (c == ',') { komma(); }
                    else { e(); }
                }
            }
            ws();
            return res;
        }
        public JObj obj()
        {
            JObj res = new JObj();
            if (c != '{') { e(); }
            i++;
            if (c == '}') { i++; }
            else while (true)
                {
                    ws();
                    string nm = str().s;
                    dpkt();
                    J o = val();
                    // Dictionary.Add throws on a repeated key, so a duplicate name makes the whole
                    // parse fail.
                    res.props.Add(nm, o);
                    if (c == '}') { i++; break; }
                    if (c == ',') { komma(); }
                    else { e(); }
                }
            ws();
            return res;
        }
    }
}
