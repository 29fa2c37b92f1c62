// Stand-in for Kajabity.Tools.Java.JavaProperties (the Kajabity.Tools.Java package, not served by the
// package registry here): a Hashtable of string keys and values that reads and writes Java
// ".properties" files (ISO-8859-1, \uXXXX and backslash escapes, '#'/'!' comments, '=', ':' or
// blank as separator, backslash line continuation). Only the members the project calls.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Kajabity.Tools.Java
{
    public class JavaProperties : Hashtable
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public string GetProperty(string key)
        {
            return this[key] as string;
        }

        /// <summary>Reads the properties of a stream into this table; the stream stays open.</summary>
        public void Load(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            var reader = new StreamReader(stream, Latin1, false, 1024, true);
            string line;
            StringBuilder logical = null;
            while ((line = reader.ReadLine()) != null)
            {
                string l = line.TrimStart(' ', '\t', '\f');
                if (logical == null && (l.Length == 0 || l[0] == '#' || l[0] == '!')) continue;
                if (logical == null) logical = new StringBuilder();
                if (EndsWithContinuation(l))
                {
                    logical.Append(l, 0, l.Length - 1);
                    continue;
                }
                logical.Append(l);
                AddLine(logical.ToString());
                logical = null;
            }
            if (logical != null) AddLine(logical.ToString());
        }

        private static bool EndsWithContinuation(string l)
        {
            int n = 0;
            for (int i = l.Length - 1; i >= 0 && l[i] == '\\'; i--) n++;
            return n % 2 == 1;
        }

        private void AddLine(string l)
        {
            int i = 0;
            var key = new StringBuilder();
            while (i < l.Length)
            {
                char c = l[i];
                if (c == '\\' && i + 1 < l.Length) { key.Append(l, i, 2); i += 2; continue; }
                if (c == '=' || c == ':' || c == ' ' || c == '\t' || c == '\f') break;
                key.Append(c); i++;
            }
            while (i < l.Length && (l[i] == ' ' || l[i] == '\t' || l[i] == '\f')) i++;
            if (i < l.Length && (l[i] == '=' || l[i] == ':')) i++;
            while (i < l.Length && (l[i] == ' ' || l[i] == '\t' || l[i] == '\f')) i++;
            this[Unescape(key.ToString())] = Unescape(l.Substring(i));
        }

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var b = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c != '\\' || i + 1 >= s.Length) { b.Append(c); continue; }
                c = s[++i];
                switch (c)
                {
                    case 't': b.Append('\t'); break;
                    case 'n': b.Append('\n'); break;
                    case 'r': b.Append('\r'); break;
                    case 'f': b.Append('\f'); break;
                    case 'u':
                        if (i + 4 < s.Length)
                        {
                            b.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16));
                            i += 4;
                        }
                        break;
                    default: b.Append(c); break;
                }
            }
            return b.ToString();
        }

        /// <summary>Writes the table as a properties file with a comment line; the stream stays open.</summary>
        public void Store(Stream stream, string comments)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            var writer = new StreamWriter(stream, Latin1, 1024, true);
            writer.NewLine = "\n";
            if (!string.IsNullOrEmpty(comments))
                writer.WriteLine("#" + comments);
            writer.WriteLine("#" + DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture));
            foreach (DictionaryEntry e in this)
            {
                writer.WriteLine(Escape(Convert.ToString(e.Key), true) + "=" + Escape(Convert.ToString(e.Value), false));
            }
            writer.Flush();
        }

        private static string Escape(string s, bool isKey)
        {
            var b = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                switch (c)
                {
                    case '\\': b.Append("\\\\"); break;
                    case '\t': b.Append("\\t"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\f': b.Append("\\f"); break;
                    case '=': case ':': case '#': case '!': b.Append('\\').Append(c); break;
                    case ' ':
                        if (isKey || i == 0) b.Append("\\ "); else b.Append(' ');
                        break;
                    default:
                        if (c < 0x20 || c > 0x7E) b.Append("\\u").Append(((int)c).ToString("X4"));
                        else b.Append(c);
                        break;
                }
            }
            return b.ToString();
        }
    }
}
