using System;
using System.Collections.Generic;
using System.Text;

namespace Telvinia.Globalization {
    /// <summary>
    /// The character sets of the Windows ANSI code pages, read from the system's encodings: every
    /// character a code page can encode, after the control characters 1-31 that all pages share.
    /// </summary>
    partial class CodePages {
        static readonly int[] WinCodePages = { 874, 932, 936, 949, 950, 1250, 1251, 1252, 1253, 1254, 1255, 1256, 1257, 1258 };

        static CodePages() {
            setChars31();
            WinCPNames = createWInCPNames();
            shortToLong = new Dictionary<string, string>();
            pages = new Dictionary<string, string>();
            foreach (int cp in WinCodePages) {
                Encoding enc;
                try {
                    enc = Encoding.GetEncoding(cp);
                } catch (Exception) {
                    continue; // not available on this system
                }
                string shortname = "cp" + cp;
                string longname = null;
                foreach (EncodingInfo ei in Encoding.GetEncodings())
                    if (ei.CodePage == cp && WinCPNames.ContainsKey(ei.Name))
                        longname = ei.Name;
                shortToLong.Add(shortname, longname);
                pages.Add(shortname, pageChars(enc));
            }
            createPages2();
        }

        /// <summary>
        /// All printable characters of a code page: single bytes 0x20-0xFF, and for the double-byte
        /// pages the pairs of a lead byte 0x81-0xFE and a trail byte 0x40-0xFE. A byte sequence
        /// counts when it decodes to one character that encodes back to the same bytes.
        /// </summary>
        static string pageChars(Encoding enc) {
            StringBuilder sb = new StringBuilder();
            for (int b1 = 0x20; b1 <= 0xFF; b1++) {
                if (tryDecode(enc, new byte[] { (byte)b1 }, sb))
                    continue;
                if (!enc.IsSingleByte && b1 >= 0x81 && b1 <= 0xFE)
                    for (int b2 = 0x40; b2 <= 0xFE; b2++)
                        tryDecode(enc, new byte[] { (byte)b1, (byte)b2 }, sb);
            }
            return sb.ToString();
        }

        static bool tryDecode(Encoding enc, byte[] bytes, StringBuilder sb) {
            try {
                string s = enc.GetString(bytes);
                if (s.Length != 1 || s[0] == 0x7F || (s[0] >= 0x80 && s[0] < 0xA0) || s[0] == '\uFFFD')
                    return false;
                byte[] back = enc.GetBytes(s);
                if (back.Length != bytes.Length)
                    return false;
                for (int i = 0; i < back.Length; i++)
                    if (back[i] != bytes[i])
                        return false;
                sb.Append(s);
                return true;
            } catch (Exception) {
                return false;
            }
        }
    }
}
