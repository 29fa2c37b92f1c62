using System.Text;

namespace Telvinia.Data
{
    /// <summary>
    /// Converts between the byte-per-char strings that FileReaderWriter reads and writes for files
    /// in an ANSI/OEM code page and Unicode text, and between full- and half-width katakana.
    /// </summary>
    public static class StringConvert
    {
        /// <summary>
        /// Decodes a string whose chars are the bytes of a text in the given code page. A string
        /// with chars above 255 is already Unicode (a UTF-16 file) and comes back unchanged.
        /// </summary>
        public static string ToUnicode(this string raw, int codepage)
        {
            if (string.IsNullOrEmpty(raw)) return raw;
            byte[] bytes = new byte[raw.Length];
            for (int i = 0; i < raw.Length; i++)
            {
                if (raw[i] > 255) return raw;
                bytes[i] = (byte)raw[i];
            }
            return Encoding.GetEncoding(codepage).GetString(bytes);
        }

        /// <summary>
        /// Encodes a text in the given code page and returns its bytes as a byte-per-char string.
        /// </summary>
        public static string FromUnicode(this string text, int codepage)
        {
            if (string.IsNullOrEmpty(text)) return text;
            byte[] bytes = Encoding.GetEncoding(codepage).GetBytes(text);
            StringBuilder b = new StringBuilder(bytes.Length);
            foreach (byte x in bytes) b.Append((char)x);
            return b.ToString();
        }

        // full-width forms of U+FF61 .. U+FF9F, in that order
        private const string FULLKANA = "。「」、・ヲァィゥェォャュョッーアイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワン゛゜";
        private const char HALF_FIRST = '\uFF61';

        public static string ConvertKatakanaToHalfwidthForm(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            StringBuilder b = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                int i = FULLKANA.IndexOf(c);
                if (i >= 0) { b.Append((char)(HALF_FIRST + i)); continue; }
                string d = c.ToString().Normalize(NormalizationForm.FormD);
                if (d.Length == 2 && (d[1] == '\u3099' || d[1] == '\u309A') && FULLKANA.IndexOf(d[0]) >= 0)
                {
                    b.Append((char)(HALF_FIRST + FULLKANA.IndexOf(d[0])));
                    b.Append(d[1] == '\u3099' ? '\uFF9E' : '\uFF9F');
                    continue;
                }
                b.Append(c);
            }
            return b.ToString();
        }

        public static string ConvertKatakanaToFullwidthForm(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            StringBuilder b = new StringBuilder(text.Length);
            for (int k = 0; k < text.Length; k++)
            {
                char c = text[k];
                if (c < HALF_FIRST || c > '\uFF9F') { b.Append(c); continue; }
                char full = FULLKANA[c - HALF_FIRST];
                if (k + 1 < text.Length && (text[k + 1] == '\uFF9E' || text[k + 1] == '\uFF9F'))
                {
                    string comb = (full.ToString() + (text[k + 1] == '\uFF9E' ? '\u3099' : '\u309A')).Normalize(NormalizationForm.FormC);
                    if (comb.Length == 1) { b.Append(comb); k++; continue; }
                }
                b.Append(full);
            }
            return b.ToString();
        }
    }
}
