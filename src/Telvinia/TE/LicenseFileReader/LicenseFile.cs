/*
 * Reads a license text file made of bracketed section headers followed by value lines, and exposes
 * what it found through read-only properties. The constructor does all the work in one pass: a
 * section state set by each header decides how the following lines are stored. Lines in the name
 * and server sections are kept whole; language, format and program-style lines are split at '='
 * into key/value pairs. Exists tells callers whether the file was found and read to the end.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Telvinia.TE.LicenseFileReader
{
    public class LicenseFile
    {
        /// <summary>
        /// Stays the default pair, with null key and value, if no program-style line is read; each
        /// later line in that section replaces the earlier one.
        /// </summary>
        private KeyValuePair<string, string> m_prgstyle;
        /// <summary>
        /// Null when the file has no [LicName] section with a value line.
        /// </summary>
        private string m_licname;
        private bool m_exists;
        private string m_licserver;
        /// <summary>
        /// Pairs are kept in file order, and duplicate keys are kept too.
        /// </summary>
        private List<KeyValuePair<string, string>> m_languages = new List<KeyValuePair<string, string>>();
        private List<KeyValuePair<string, string>> m_formats = new List<KeyValuePair<string, string>>();

        public LicenseFile(string filename)
        {
            // A missing file returns before parsing, so the name and server stay null and both
            // lists stay empty.
            if (!File.Exists(filename))
            {
                m_exists = false;
                return;
            }

            try
            {
                // Lines that come before the first recognised header fall under None and are
                // dropped.
                LicState lstate = LicState.None;

                using (StreamReader sr = new StreamReader(filename))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // A ';' marks a comment only in the first column, because StartsWith is
                        // checked on the untrimmed line.
                        if (line.Trim() == "" || line.StartsWith(";"))
                            continue;

                        // A header must start with '[' in the first column, but trailing spaces
                        // after ']' are allowed. Matching uses StartsWith, so "[LicName] x]"
                        // counts as [LicName]. Any other header sets None, and its lines are
                        // ignored until the next known header.
                        if (line.StartsWith("[") &&
                            line.Trim().EndsWith("]"))
                        {
                            if (line.StartsWith("[LicName]"))
                                lstate = LicState.LicName;
                            else if (line.StartsWith("[LicKey_Language]"))
                                lstate = LicState.LicLanguage;
                            else if (line.StartsWith("[LicKey_ImExport]"))
                                lstate = LicState.LicFormat;
                            else if (line.StartsWith("[LicKey_PrgStyle]"))
                                lstate = LicState.LicPrgStyle;
                            else if (line.StartsWith("[LicFileDate]"))
                                lstate = LicState.LicFileDate;
                            else if (line.StartsWith("[LicServer]"))
                                lstate = LicState.LicServer;
                            else
                                lstate = LicState.None;
                            continue;
                        }

                        switch (lstate)
                        {
                            case LicState.LicName:
                                {
                                    // Each value line overwrites the one before, so the last line
                                    // wins; the line is stored untrimmed.
                                    m_licname = line;
                                    break;
                                }
                            case LicState.LicLanguage:
                                {
                                    string[] parts = line.Split('=');
                                    // Only lines with exactly one '=' are kept: "de = German"
                                    // becomes ("de", "German"), while "a=b=c" gives three parts
                                    // and is skipped.
                                    if (parts.Length == 2)
                                    {
                                        m_languages.Add(new KeyValuePair<string, string>(parts[0].Trim(), parts[1].Trim()));
                                    }
                                    break;
                                }
                            case LicState.LicFormat:
                                {
                                    string[] parts = line.Split('=');
                                    if (parts.Length == 2)
                                    {
                                        m_formats.Add(new KeyValuePair<string, string>(parts[0].Trim(), parts[1].Trim()));
                                    }
                                    break;
                                }
                            case LicState.LicPrgStyle:
                                {
                                    string[] parts = line.Split('=');
                                    m_prgstyle = new KeyValuePair<string, string>(parts[0].Trim(), parts[1].Trim());
                                    break;
                                }
                            case LicState.LicServer:
                                {
                                    m_licserver = line;
                                    break;
                                }
                        }
                    }
                }

                // Reached only after every line has been read without an exception.
                m_exists = true;
            }
            catch (Exception)
            {
                // Values stored before the exception keep their contents, even though Exists
                // reports false.
                m_exists = false;
            }
        }

        public bool Exists
        {
            // Check this before reading the other properties; when it is false, their contents may
            // be empty or incomplete.
            get { return m_exists; }
        }
        public string LicenseName
        {
            get { return m_licname; }
        }
        public string LicenseServer
        {
            get { return m_licserver; }
        }
        public KeyValuePair<string, string> PrgStyle
        {
            get { return m_prgstyle; }
        }
        /// <summary> Language key value pairs
        ///     Key = language code
        ///     Value = language name
        /// </summary>
        public List<KeyValuePair<string, string>> Languages
        {
            get { return m_languages; }
        }
        /// <summary> Format key value pairs
        ///     Key = format code
        ///     Value = format name
        /// </summary>
        public List<KeyValuePair<string, string>> Formats
        {
            get { return m_formats; }
        }
        /// <summary>
        /// One state for each recognised section header, plus None for text that is outside any of
        /// them.
        /// </summary>
        private enum LicState
        {
            None,
            LicName,
            LicLanguage,
            LicFormat,
            LicPrgStyle,
            LicFileDate,
            LicServer
        }

    }
}
