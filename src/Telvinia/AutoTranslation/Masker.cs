/*
 * Two string helpers for the translation services. One percent-encodes text for a URL query; the
 * other turns escaped JSON string content back into plain text. A null input gives null from both.
 */
using System;
using System.Globalization;
using System.Text;

namespace Telvinia.AutoTranslation
{
    /// <summary>Makes a text safe to stand as a value in a URL query.</summary>
    public class MaskerHTTP
    {
        public string enmask(string s)
        {
            return s == null ? null : Uri.EscapeDataString(s);
        }
    }

    /// <summary>Undoes the escapes of a JSON string value (JReader keeps them as they came).</summary>
    public class MaskerJSON
    {
        public string unmask(string s)
        {
            if (s == null || s.IndexOf('\\') < 0) return s;
            StringBuilder b = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // A lone backslash at the very end is copied as is.
                if (c != '\\' || i + 1 >= s.Length) { b.Append(c); continue; }
                c = s[++i];
                switch (c)
                {
                    case 'n': b.Append('\n'); break;
                    case 'r': b.Append('\r'); break;
                    case 't': b.Append('\t'); break;
                    case 'b': b.Append('\b'); break;
                    case 'f': b.Append('\f'); break;
                    case 'u':
                        if (i + 4 < s.Length)
                        {
                            b.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            i += 4;
                        }
                        break;
                    default: b.Append(c); break; // \" \\ \/
                }
            }
            return b.ToString();
        }
    }
}
