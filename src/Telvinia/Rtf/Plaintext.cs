/*
 * Writes a run of text into the RTF body. When doParsing is set, the text is first escaped into
 * RTF syntax character by character; otherwise it is written raw.
 */
using System;
using System.IO;
using System.ComponentModel;

namespace Telvinia.Rtf
{
    internal class PlainText : BodyElement
    {
        private static readonly char[] escape1 = { '\u0001', '\u0002', '\u0003', '\u0004', '\u0005' };

        internal PlainText(string s)
        {
            this.text = s;
        }

        internal string text { get; set; }
        [DefaultValue(true)]
        internal bool doParsing { get; set; }
        protected void parseText(StreamWriter w)
        {
            string _text = text;
            // The backslash is escaped first so the backslashes of the brace escapes added next
            // are not doubled. CRLF is replaced before LF, so each pair becomes one \line.
            _text = _text.Replace(@"\", @"\'5C").Replace(@"{", @"\'7B").Replace(@"}", @"\'7D").Replace("\r\n", "\\line ").Replace("\n", "\\line ");
            // Codes 0 to 19 become two-digit upper-case hex escapes. For example, tab (9) gives
            // \'09 and a lone CR (13) gives \'0D.
            for (int i = 0; i < 20; i++)
            {
                _text = _text.Replace(new String(new Char[] { (char)i }), @"\'" + Convert.ToString(i, 16).ToUpper().PadLeft(2, '0')); 
            }
            // Codes 0x80 to 0xFF become hex escapes too; for example, 0xE9 gives \'E9.
            for (int i = 0x80; i < 0x100; i++)
            {
                _text = _text.Replace(new String(new Char[] { (char)i }), @"\'" + Convert.ToString(i, 16).ToUpper());
            }
            Char c;
            foreach (Char str in _text)
            {
                c = str;
                if (c > 0xFF)
                {
                    w.Write(String.Format(@"\u{0}?", Convert.ToString((int)c, 10)));
                }
                else
                {
                    w.Write(c);
                }
            }
        }
        protected internal override void createHeaderData(ManageSet mgs)
        {
           
        }

        protected internal override void linkHeaderData(ManageSet mgs)
        {
            
        }

        protected internal override void emit(StreamWriter w)
        {
            // Without doParsing the text is written unchanged, so it must already be valid RTF.
            if (doParsing)
            {
                parseText(w);
                return;
            }
            w.Write(text);
        }
    }
}
