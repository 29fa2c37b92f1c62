/*
 * Static helpers used by the data sources: CSV splitting, quoting and unquoting, CRC-32 checksums
 * over streams, byte arrays and strings, and parsing of UTF-8 buffers into typed values. They also
 * rotate numbered backups and build the translation DataTable and its rows. Two further IFilter
 * row tests live here, one comparing a column's line count with a fixed number through the rel
 * extension cmp and one testing per-culture custom flag bits. NewRow relies on each row being
 * added to the table before the next is made.
 */
namespace Telvinia.TE.DataSource
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;
    using Telvinia.Data.RalroRix;
    using System.Windows.Forms;
    using System.Xml;
    using Telvinia.Spreadsheet;
    using Telvinia.TE.Components;
    using System.Text.RegularExpressions;

    public sealed class Helpers
    {
        /// <summary>
        /// Placed in backup names either before or after the original extension, depending on
        /// BackupFileFormat.
        /// </summary>
        public const String BACKUP_SUFFIX = ".bak";
        /// <summary>
        /// The highest number BackupFile rotates to. Backups are numbered 0 up to this value, so up
        /// to eleven backup files can exist; GetBackups probes only 0 to one less than it.
        /// </summary>
        public const int MAXIMUM_BACKUPS = 10;    

        #region Generic, DB -> Cultures / Files

        /// <summary>
        /// True only when the file exists and can be opened and closed again as a spreadsheet; any
        /// exception while opening gives false instead of propagating.
        /// </summary>
        public static Boolean CheckCanOpenXLS(String filename)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    return false;
                }
                BaseSpreadsheet wb = BaseSpreadsheet.OpenOrCreate(filename, false, true);
                wb.Close();
                return true;
            }
            catch (Exception)
            {
                return false;

            }
        }

        /// <summary>
        /// Decodes the buffer as UTF-8 text and parses it with Convert into the requested type:
        /// "42" becomes an Int64 or Int32, "True" a Boolean. Numbers and dates are read in the
        /// current culture, malformed text throws, and any type not listed returns null.
        /// </summary>
        public static Object ConvertFromByteA(byte[] buffer, Type type)
        {
            // strings
            String st = Encoding.UTF8.GetString(buffer);
            if (type == typeof(String))
            {
                return st;
            }
            // numbers
            else if (type == typeof(Int64))
            {
                return Convert.ToInt64(st);
            }
            else if (type == typeof(Int32))
            {
                return Convert.ToInt32(st);
            }
            // boolean
            else if (type == typeof(Boolean))
            {
                return Convert.ToBoolean(st);
            }
            // decimals
            else if (type == typeof(Single))
            {
                return (Single)Convert.ToDouble(st);
            }
            else if (type == typeof(Double))
            {
                return Convert.ToDouble(st);
            }
            else if (type == typeof(Decimal))
            {
                return Convert.ToDecimal(st);
            }
            // time
            else if (type == typeof(DateTime))
            {
                return Convert.ToDateTime(st);
            }
            return null;
        }

        #endregion

        #region CRC support

        /// <summary>
        /// Initial register value and final XOR of the CRC-32 computation.
        /// </summary>
        private const ulong crcInitXor = 0xFFFFFFFFUL;

        /// <summary>
        /// Built once when the type is initialised: one entry for each of the 256 byte values.
        /// </summary>
        private static ulong[] crcLookup = BuildCrcLookup();

        /// <summary>
        /// Code page 1252, so CalculateCRC(String) hashes one byte per character.
        /// </summary>
        private static Encoding encoder = Encoding.GetEncoding(1252);

        /// <summary>
        /// Standard reflected CRC-32 table: each byte value is shifted right eight times, and the
        /// polynomial 0xEDB88320 is XORed in whenever the bit shifted out is set.
        /// </summary>
        private static ulong[] BuildCrcLookup()
        {
            ulong[] table = new ulong[256];
            for (uint n = 0; n < 256; n++)
            {
                uint value = n;
                for (int k = 0; k < 8; k++)
                {
                    if ((value & 1) != 0)
                    {
                        value = 0xEDB88320u ^ (value >> 1);
                    }
                    else
                    {
                        value = value >> 1;
                    }
                }
                table[n] = value;
            }
            return table;
        }

        public static long CalculateCRC(Stream st)
        {
            // Checksums the whole stream, starting from position 0.
            return CalculateCRC(st, 0L, st.Length);
        }

        /// <summary>
        /// Feeds the bytes from beginPosition up to beginPosition+length through the table one at a
        /// time. A range ending past the stream's length throws before anything is read. The
        /// stream's position is restored on success and on error, so callers keep their place.
        /// </summary>
        public static long CalculateCRC(Stream st, long beginPosition, long length)
        {
            ulong crc = crcInitXor;
            long oldPosition = st.Position;
            long endPosition = beginPosition + length;
            if (endPosition > st.Length)
            {
                throw new Exception("Out of bounds. beginposition + length is greater than the length of the Stream");
            }
            try
            {
                st.Position = beginPosition;
                BufferedStream bs = new BufferedStream(st);
                for (long i = beginPosition; i < endPosition; i++)
                {
                    byte b = Convert.ToByte(bs.ReadByte());
                    crc = (crc >> 8) ^ crcLookup[(crc & 0xFF) ^ b];
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                st.Position = oldPosition;
                throw;
            }
            st.Position = oldPosition;
            return Convert.ToInt64(crc ^ crcInitXor);
        }

        /// <summary>
        /// Hashes the string's code page 1252 bytes; "123456789" gives the standard CRC-32 check
        /// value 0xCBF43926.
        /// </summary>
        public static long CalculateCRC(String text)
        {
            byte[] bytes = encoder.GetBytes(text);
            return CalculateCRC(bytes);
        }

        /// <summary>
        /// Runs the same table-driven loop as the stream overload, so the same bytes give the same
        /// checksum whichever overload reads them.
        /// </summary>
        public static long CalculateCRC(byte[] by)
        {
            ulong crc = crcInitXor;
            for (int i = 0; i < by.Length; i++)
            {
                crc = (crc >> 8) ^ crcLookup[(crc & 0xFF) ^ by[i]];
            }
            return Convert.ToInt64(crc ^ crcInitXor);
        }

        #endregion

        #region Text / CSV helper

        /// <summary>
        /// Takes each char as one byte (its low 8 bits) and decodes the bytes as UTF-8. Text whose
        /// UTF-8 bytes were read as single-byte characters becomes proper characters again, e.g.
        /// "Ã¤" becomes "ä".
        /// </summary>
        public String ConvertUTF8ToUTF16(String text)
        {
            byte[] bytes = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                bytes[i] = (byte)text[i];
            }
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Maps application types to display names. Several types share a name: both flexible
        /// versions, the three WinCC kinds, and DORRAVEL_Xml with BSHXLS. Any other value gives
        /// "UNKNOWN".
        /// </summary>
        public static String GetApplicationName(ApplicationType type)
        {
            switch (type)
            {
                case ApplicationType.InTouch:
                    return "InTouch";
                case ApplicationType.ProTool:
                    return "ProTool";
                case ApplicationType.WinCCFlex2004:
                case ApplicationType.WinCCFlex2005:
                    return "WinCCFlexible";
                case ApplicationType.LText_Xml:
                    return "LanguageTexts";
                case ApplicationType.TELVINIA_Xml:
                    return "TelviniaTranslationXml";
                case ApplicationType.WinCCTL:
                case ApplicationType.WinCCVF:
                case ApplicationType.WinCC7:
                    return "WinCC";
                case ApplicationType.TIA:
                    return "TIA Portal";
                case ApplicationType.Access:
                    return "Access";
                case ApplicationType.Excel:
                    return "Excel";
                case ApplicationType.PostGreSQL:
                    return "PostGreSQL";
                case ApplicationType.DORRAVEL_Xml:
                case ApplicationType.BSHXLS:
                    return "DORRAVEL";
                case ApplicationType.SimpleXLS:
                    return "SimpleXLS";
                case ApplicationType.IxdalinXML:
                    return "IxdalinXML";
                default:
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// Counts non-overlapping occurrences from how much removing them shortens the string:
        /// "aXbXc" with "X" loses 2 characters, and 2/1 = 2. A null argument gives 0.
        /// </summary>
        public static int CountWord(String str, String word)
        {
            if (str == null || word == null)
            {
                return 0;
            }
            int originalLength = str.Length;
            str = str.Replace(word, "");
            return (originalLength - str.Length) / word.Length;
        }

        /// <summary>
        /// Splits on separators outside double quotes. Quotes only switch the quoted state and stay
        /// in the parts, for StripCharacters to remove later: a,"b,c",d gives a, "b,c" with its
        /// quotes, and d.
        /// </summary>
        public static String[] SplitCSVLine(String line, char separator)
        {
            bool inQuotes = false;
            int start = 0;
            List<String> parts = new List<String>();
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (line[i] == separator && !inQuotes)
                {
                    parts.Add(line.Substring(start, i - start));
                    start = i + 1;
                }
                // The last field is emitted at the final character, so a trailing separator yields
                // a final empty part ("a," gives "a" and ""). An empty line yields no parts at
                // all.
                if (i == line.Length - 1)
                {
                    parts.Add(line.Substring(start, i - start + 1));
                }
            }
            return parts.ToArray();
        }

        /// <summary>
        /// Joins columns with the separator, quoting a column when alwaysquote is set or when it
        /// contains a quote, CR, LF or the separator. Embedded quotes are doubled, so say "hi"
        /// becomes "say ""hi""". neverquote turns quoting off entirely and wins over alwaysquote.
        /// </summary>
        public static String BuildCSVLine(String[] columns, char separator, bool alwaysquote, bool neverquote)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < columns.Length; i++)
            {
                bool quote = false;
                if (!neverquote)
                {
                    quote = alwaysquote || columns[i].IndexOfAny(new char[] { '"', '\r', '\n', separator }) != -1;
                }
                if (quote)
                {
                    // The quoted text is written back into the caller's array, so the input array
                    // changes too.
                    columns[i] = "\"" + columns[i].Replace("\"", "\"\"") + "\"";
                }
                sb.Append(columns[i]);
                if (i < columns.Length - 1)
                {
                    sb.Append(separator);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Searches for a term ignoring case. A term containing any non-word character is found as
        /// a plain substring. Otherwise it must stand as its own word, with digits allowed directly
        /// around it, so "abc" is found in "abc12" and "3abc" but not in "abcd".
        /// </summary>
        public static bool ContainsTerm(String text, String term)
        {
            String lowerText = text.ToLower();
            String lowerTerm = term.ToLower().Trim();
            if (Regex.IsMatch(lowerTerm, "\\W"))
            {
                if (lowerText.Contains(lowerTerm))
                {
                    return true;
                }
            }
            else if (Regex.IsMatch(lowerText, String.Format("\\b\\d*{0}\\d*\\b", lowerTerm)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works in place on each column. With strip_quotes, a column wrapped in double quotes
        /// loses the outer pair; then each doubled quote becomes one and a lone quote is dropped.
        /// E.g. "say ""hi""" becomes say "hi".
        /// </summary>
        public static void StripCharacters(String[] columns, bool strip_quotes)
        {
            for (int i = 0; i < columns.Length; i++)
            {
                String column = columns[i];
                if (strip_quotes && column.StartsWith("\"") && column.EndsWith("\""))
                {
                    if (column.Length > 2)
                    {
                        column = column.Substring(1, column.Length - 2);
                    }
                    else
                    {
                        // A column made of one or two quote characters becomes empty.
                        column = "";
                    }
                }
                StringBuilder result = new StringBuilder();
                bool pendingQuote = false;
                foreach (char ch in column)
                {
                    if (ch != '"')
                    {
                        result.Append(ch);
                        pendingQuote = false;
                    }
                    else if (pendingQuote)
                    {
                        // doubled quote -> single quote
                        result.Append('"');
                        pendingQuote = false;
                    }
                    else
                    {
                        pendingQuote = true;
                    }
                }
                columns[i] = result.ToString();
            }
        }

        /// <summary>
        /// Builds an empty table with one non-nullable column per translation field definition,
        /// each with its defined default. Every column except the two internal row-state flags is
        /// read-only.
        /// </summary>
        public static DataTable CreateTranslationDataTable()
        {
            DataTable table = new DataTable();
            foreach (Constants.FieldDef field in Constants.FIELDS_TRANSLATION)
            {
                DataColumn column = new DataColumn(field.name, field.type);
                column.AllowDBNull = false;
                column.DefaultValue = field.defaultvalue;
                table.Columns.Add(column);
                if (field.name != "RowChanged_Internal" && field.name != "RowNew_Internal")
                {
                    table.Columns[field.name].ReadOnly = true;
                }
            }
            return table;
        }

        /// <summary>
        /// Numbers the row from the table's current row count: id is 0-based and lineno 1-based, so
        /// the fourth row gets id 3 and lineno 4. The row is not added here; the caller must add it
        /// before creating the next row, or both get the same numbers.
        /// </summary>
        public static DataRow NewRow(DataTable table)
        {
            DataRow row = table.NewRow();
            row["id"] = table.Rows.Count;
            row["RowChanged_Internal"] = false;
            row["lineno"] = table.Rows.Count + 1;
            return row;
        }

        /// <summary>
        /// Removes one trailing CRLF or LF; a lone trailing CR is kept.
        /// </summary>
        public static String CutLineEnd(String line)
        {
            if (line.EndsWith("\r\n"))
            {
                line = line.Substring(0, line.Length - 2);
            }
            else if (line.EndsWith("\n"))
            {
                line = line.Substring(0, line.Length - 1);
            }
            return line;
        }

        #endregion

        #region Backups

        /// <summary>
        /// Lists existing backups numbered 0 to MAXIMUM_BACKUPS - 1, stopping at the first missing
        /// number, so a gap hides later backups. For "dir/data.csv", BakCsv names them
        /// "dir/data.000.bak.csv" and CsvBak "dir/data.csv.000.bak".
        /// </summary>
        private static string[] GetBackups(string filename, BackupFileFormat backupformat)
        {
            List<string> existingBackups = new List<string>();

            for (int i = 0; i < MAXIMUM_BACKUPS; i++)
            {
                string format = "";

                if (backupformat == BackupFileFormat.BakCsv)
                {
                    format = "{0}.{1:D3}{2}{3}";
                }
                else if (backupformat == BackupFileFormat.CsvBak)
                {
                    format = "{0}{3}.{1:D3}{2}";
                }

                string testitem = String.Format(format, Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename)), i, BACKUP_SUFFIX, Path.GetExtension(filename));

                if (!File.Exists(testitem))
                {
                    break;
                }

                existingBackups.Add(testitem);
            }

            return existingBackups.ToArray();
        }

        /// <summary>
        /// The first backup ever made keeps number 0. Once 0 exists, number MAXIMUM_BACKUPS is
        /// deleted, the lower numbers down to 1 each move up by one, and the file is copied as the
        /// new number 1. So 1 is always the newest backup and 0 the oldest.
        /// </summary>
        public static void BackupFile(string filename, BackupFileFormat backupformat)
        {
            string[] existingBackups = Helpers.GetBackups(filename, backupformat);
            string format = "";
            if (backupformat == BackupFileFormat.BakCsv)
            {
                format = "{0}.{1:D3}{2}{3}";
            }
            else if (backupformat == BackupFileFormat.CsvBak)
            {
                format = "{0}{3}.{1:D3}{2}";
            }
            string testitem = String.Format(format, Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename)), existingBackups.Length == Helpers.MAXIMUM_BACKUPS ? Helpers.MAXIMUM_BACKUPS : existingBackups.Length, BACKUP_SUFFIX, Path.GetExtension(filename));

            if (File.Exists(makeBackupFileName(filename, 0, format)))
            {
                // first rotate everything
                // delete #MAX
                if (File.Exists(makeBackupFileName(filename, Helpers.MAXIMUM_BACKUPS, format)))
                    File.Delete(makeBackupFileName(filename, Helpers.MAXIMUM_BACKUPS, format));

                // everything except #0 from #MAX to 1
                for (int i = Helpers.MAXIMUM_BACKUPS - 1; i > 0; i--)
                {
                    // Moving from the highest number downwards means each target name has just
                    // been freed by the previous move or by the deletion.
                    if (File.Exists(makeBackupFileName(filename, i, format)))
                    {
                        // move: replace old ones
                        File.Move(makeBackupFileName(filename, i, format),
                            makeBackupFileName(filename, i + 1, format));
                    }
                }

                File.Copy(filename, makeBackupFileName(filename, 1, format), true);
            }
            else
            {
                File.Copy(filename, makeBackupFileName(filename, 0, format), true);
            }
        }

        /// <summary>
        /// Fills the same format as GetBackups: directory and base name, three-digit number, backup
        /// suffix and original extension.
        /// </summary>
        private static String makeBackupFileName(string filename, int backupnum, string format)
        {
            return String.Format(format, Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename)), backupnum, BACKUP_SUFFIX, Path.GetExtension(filename));
        }

        #endregion

        #region Check String

        /// <summary>
        /// Überprüft, ob die Handles eines Text-XML nur ASCII-Zeichen enthalten.
        /// </summary>
        /// <param name="p">Zeichenkette</param>
        /// <returns>Gibt nur bei einem Fehler die fehlerhafte Zeichenkette zurück
        /// ansonsten NULL
        /// </returns>
        public static string CheckForASCIITags(String p)
        {
            // Kein XML
            if (!p.StartsWith("<text>"))
            {
                return null;
            }
            XmlDocument doc1 = new XmlDocument();
            // With no resolver, external resources the text refers to are not fetched while
            // loading.
            doc1.XmlResolver = null;
            try
            {
                doc1.LoadXml(p);
            }
            catch (XmlException)
            {
                // Text that starts like this XML but fails to parse is treated as not XML, giving
                // null.
                return null;
            }

            // Returns the first handle under text/field that holds a character above 127; null
            // means all handles are ASCII or there are none.
            foreach (XmlNode node1 in doc1.SelectNodes("/text/field/handle"))
            {
                // check start of tag
                String tg = node1.InnerText;
                System.Diagnostics.Debug.Print("TAG: " + tg);
                for(int i = 0; i < tg.Length; i++)
                {
                    if (tg[i] > 127)
                    {
                        return node1.InnerText;
                    }
                }
            }

            return null;
        }

        #endregion

        #region /Scripts helper

        /// <summary>
        /// Helper Funktion, um irgendwie scripts zu finden
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static DirectoryInfo TryToFindScripts(String dir)
        {
            // Looks for the folder beside the executable, then one and then two directory levels
            // above it; returns null when none of these exists.
            String ownpath = Application.StartupPath;
            DirectoryInfo di = new DirectoryInfo(Path.Combine(ownpath, dir));
            if (!di.Exists)
            {
                di = new DirectoryInfo(Path.Combine(ownpath, @"../" + dir));
                if (!di.Exists)
                {
                    di = new DirectoryInfo(Path.Combine(ownpath, @"../../" + dir));
                    if (!di.Exists)
                    {
                        return null;
                    }
                }
            }
            return di;
        }

        #endregion

        /// <summary>
        /// True when every column from m_startcol on is empty or whitespace, and also when
        /// m_startcol is at or past the end.
        /// </summary>
        internal static bool IsColumnsEmpty(String[] columns, int m_startcol)
        {
            for (int i = m_startcol; i < columns.Length; i++)
            {
                if (!String.IsNullOrEmpty(columns[i].Trim()))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Keeps rows whose column text, parsed by the parser for the row's content type, has a line
    /// count that relates to the fixed count as rel says; rel.le with 2 keeps texts of at most two
    /// lines.
    /// </summary>
    public class FilterLineCountSingle : IFilter
    {
        int count;
        String col;
        rel rel;
        public FilterLineCountSingle(rel rel, String col, int i)
        {
            this.rel = rel;
            this.count = i;
            this.col = col;
        }
        public override bool lineDelegate(DataRow row)
        {
            string text = row[col].ToString();
            TEContentType ct = TEContentType.ParseContentType(row["contenttype"]);
            TextParserBase tp = TextParserFactory.GetParser(ct);
            Telvinia.Data.RalroRix.IDocument doc1 = tp.ParseData(text);

            return rel.cmp(doc1.LineCount, this.count);
        }
    }

    public static class ExtRel
    {
        /// <summary>
        /// Evaluates val1 rel val2; any value other than the five named relations throws.
        /// </summary>
        public static bool cmp(this rel rel, Int32 val1, Int32 val2)
        {
            switch (rel)
            {
                case TE.DataSource.rel.eq:
                    return (val1 == val2);
                case TE.DataSource.rel.lt:
                    return (val1 < val2);
                case TE.DataSource.rel.gt:
                    return (val1 > val2);
                case TE.DataSource.rel.le:
                    return (val1 <= val2);
                case TE.DataSource.rel.ge:
                    return (val1 >= val2);
                default:
                    throw new Exception();
            }
        }
    }

    /// <summary>
    /// Keeps rows whose custom flag value for the target culture has all active bits set and no
    /// invert bit set; the column name joins "customflags|" with the culture's string form.
    /// </summary>
    public class FilterFlags : IFilter
    {
        private long activeMaske;
        private long InvertMask;
        private Telvinia.Globalization.Cul tgtCul;

        public FilterFlags(long activeMask, long invertMask, Telvinia.Globalization.Cul tgtCul)
        {
            this.tgtCul = tgtCul;
            this.activeMaske = activeMask;
            this.InvertMask = invertMask;
        }
        public override bool lineDelegate(DataRow row)
        {
            long flag = (long)row["customflags|" + tgtCul];
            // E.g. with active 0b0101 and invert 0b0010: flags 0b1101 pass, 0b0111 fail on the
            // invert bit, and 0b0100 fail for the missing bit 0.
            return ((flag & this.InvertMask) < 1 &&
                    (flag & this.activeMaske) == this.activeMaske);
        }
    }
}
