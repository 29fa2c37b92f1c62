/*
 * Splits text into word entries that keep their surrounding whitespace, punctuation and positions,
 * and fuzzily finds runs of such entries that resemble a term. SplitWordsEx breaks text at CRLF,
 * matches words per line and peels whitespace and punctuation off each match into a WordEntryEx.
 * SearchMultiWordMatches rebuilds strings from the term's and the source's entries with
 * getAsString and scores each window of source words by edit distance.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Telvinia.Data;
using Telvinia.Globalization;

namespace Telvinia.TE.Components
{
    /// <summary>
    /// Distinct single-bit values so match kinds can be combined bitwise, with none as 0.
    /// </summary>
    [Flags]
    public enum TermMatchTypev1 {
        none = 0,
        trailing = 4, 
        mid = 1, 
        leading = 2 };

    public delegate string buildString(string s, WordEntryEx e);

    public static class MultiwordStringOps
    {
        /// <summary>
        /// A window of source words; StartIndex and LastIndex are inclusive, so words 3 to 5 give
        /// WordCount 3, and Percent is the similarity score.
        /// </summary>
        public class MultiWordMatch
        {
            public int StartIndex { get; private set; }
            public int LastIndex { get; private set; }
            public int WordCount { get { return LastIndex - StartIndex + 1;} }
            public int Percent { get; private set; }

            internal MultiWordMatch(int start, int stop, int percent)
            {
                Percent = percent;
                StartIndex = start;
                LastIndex = stop;
            }
        }

        /// <summary>
        /// Punctuation a word may keep at its end in the word pattern, so "end." forms one match
        /// instead of leaving the period to the next word.
        /// </summary>
        private static char[] wordSeparation = new char[]{
            '.', ':', ';', ',', '!', '?', '/' };

        #region regex
        //Limitation: Currently only word seperated langauges are supported (english, french, etc). It will not work with japanese or chinese

        private static string wordMatchPattern = @"([^\w]*?\w+?\b" + "[" + new string(wordSeparation).Replace("\\", "\\\\") + "]*)"; // regex rules to group words (including seperators like ".", "!", etc...)        
        private static Regex prefixRegex = new Regex(@"^[^\w]*", RegexOptions.Compiled);
        private static Regex suffixRegex = new Regex(@"[^\w]*$", RegexOptions.Compiled);
        private static Regex wordMatchRegex = new Regex(wordMatchPattern, RegexOptions.Compiled);
        private static Regex lineMatchRegex = new Regex(@"\r\n", RegexOptions.Compiled);
        private static Regex trailWSRegex = new Regex(@"[\s]*$", RegexOptions.Compiled);
        private static Regex leadWSRegex = new Regex(@"^[\s]*", RegexOptions.Compiled);
        private static Regex onlyWSRegex = new Regex(@"^[\s]*$", RegexOptions.Compiled);  //true if string has no real charcters
        private static Regex hasWordRegex = new Regex(@"[\w]", RegexOptions.Compiled);  //true if string contains textual words (e.g. not for '...')
        #endregion regex



        public static List<WordEntryEx> SplitWordsEx(string text)
        {
            // Null, empty or whitespace-only text yields an empty list without any matching.
            if (text == null || onlyWSRegex.IsMatch(text)) return new List<WordEntryEx>(0);

            List<WordEntryEx> ret = new List<WordEntryEx>();
            // Only \r\n splits lines. Each line is matched on its own, so every Match.Index is
            // relative to its line start, not to the whole text.
            var matches = (from line in lineMatchRegex.Split(text) select wordMatchRegex.Matches(line)).ToList();

            var lines = lineMatchRegex.Matches(text).Cast<Match>().Select(m => m.Index).ToList();

            // lineOffsets[k] is where line k starts: each CRLF index plus its two characters. For
            // "ab", CRLF, "cd" the CRLF is at 2, giving offsets 0 and 4.
            List<int> lineOffsets = new List<int>(lines.Count + 1);
            lineOffsets.Add(0);
            while (lineOffsets.Count < lines.Count + 1)
                lineOffsets.Add(lines[lineOffsets.Count -1] + 2);

            int WordIndexLine = 0;
            int WordIndexDoc = 0;
            int LineIndex = 0;
            WordEntryEx prevEntry = null;
            string matchvalue, leadingWS, suffix, prefix;
            string trailingWS = null;
            foreach (MatchCollection lineCollection in matches)
            {
                foreach (Match item in lineCollection)
                {
                    matchvalue = item.Value;
                    if (!matchvalue.Equals(""))
                    {
                        // Trace for the line "Hello, world!": the second match is " world!";
                        // leading whitespace " " and suffix "!" are cut off, leaving word "world"
                        // at offset 6 + 0 + 1 = 7 within the line.
                        leadingWS = leadWSRegex.Match(matchvalue).Value;
                        matchvalue = matchvalue.Substring(leadingWS.Length);

                        prefix = prefixRegex.Match(matchvalue).Value;
                        matchvalue = matchvalue.Substring(prefix.Length);

                        trailingWS = trailWSRegex.Match(matchvalue).Value;
                        matchvalue = matchvalue.Substring(0, matchvalue.Length - trailingWS.Length);


                        suffix = suffixRegex.Match(matchvalue).Value;
                        matchvalue = matchvalue.Substring(0, matchvalue.Length - suffix.Length);

                        // If only whitespace remains after the cuts, the punctuation is folded
                        // back into the word so the entry is not empty.
                        if (onlyWSRegex.IsMatch(matchvalue))
                        {
                            matchvalue = prefix + matchvalue + suffix;
                            prefix = suffix = "";
                        }

                        if (!onlyWSRegex.IsMatch(matchvalue))
                        {
                            // wordIndexDoc counts across all lines while WordIndexLine restarts
                            // per line; LineOffset plus offset gives the position in the full
                            // text.
                            prevEntry= new WordEntryEx()
                            {
                                word = matchvalue,
                                leadingWS = leadingWS,
                                trailingWS = trailingWS,
                                prefix = prefix,
                                suffix = suffix,
                                offset = item.Index + prefix.Length + leadingWS.Length,
                                LineNumber = LineIndex,
                                WordIndexLine = WordIndexLine,
                                LineOffset = lineOffsets[LineIndex],
                                wordIndexDoc = WordIndexDoc
                            };
                            ret.Add(prevEntry);
                            WordIndexDoc++;
                            WordIndexLine++;
                        }
                        else
                        {
                            // A piece that is still only whitespace becomes no entry; it is
                            // appended to the trailingWS of the entry created last.
                            ret[WordIndexDoc - 1].trailingWS = leadingWS + matchvalue + trailingWS;
                        }
                    }
                }

                // Advanced for every split line, including lines without words, so LineNumber
                // stays aligned with lineOffsets.
                LineIndex++;
                WordIndexLine = 0;
            }

            return ret;
        }



        //returns the startindexes in the sourcetext of matched words to the termtext
        public static List<MultiWordMatch> SearchMultiWordMatches(Cul cul, List<WordEntryEx> splittedTerm, List<WordEntryEx> sourcewords, int treshhold = 100, bool includeWhiteSpaceAndPunctation = true, bool compareLoweredTerm = true, string termtext = null)
        {
            int tempDist;
            int d;
            string sourceString;
            string rtext, stext;
            int counter = 0;
            if (termtext == null)
            {
                // Without termtext the term is rebuilt from its entries; counter == 0 marks the
                // first entry and the post-increment test marks the last, and both flags are
                // passed to getAsString.
                termtext = splittedTerm.Aggregate("", (sum, p) => sum + p.getAsString(counter == 0, counter++ == splittedTerm.Count - 1));
            }
            rtext = compareLoweredTerm ? termtext.ToLower(cul) : termtext;

            List<MultiWordMatch> ret = new List<MultiWordMatch>(0);

            for (int i = 0; i < sourcewords.Count; i++)
            {
                // Window j covers source words i to i+j, so for a 3-word term j runs from 1 to 3
                // and spans of 2, 3 and 4 words are tried; the bound i+j <= Count-1 keeps every
                // window inside the list.
                for (int j = Math.Max(0, splittedTerm.Count - 2); j < splittedTerm.Count + 1 && j + i <= sourcewords.Count - 1; j++)
                {
                    // Words are picked by wordIndexDoc, which relies on it equalling the list
                    // position, as SplitWordsEx assigns it.
                    sourceString = sourcewords.Where(p => (p.wordIndexDoc >= i) && (p.wordIndexDoc <= i + j)).Aggregate("", (sum, p) => sum + p.getAsString(p.wordIndexDoc == i, p.wordIndexDoc == Math.Min(i + j, sourcewords.Count-1)));

                    stext = compareLoweredTerm ? sourceString.ToLower(cul) : sourceString;
                    tempDist = StringOps.DamerauLevenshteinDistance(rtext, stext);
                    // Percent similarity from the edit distance relative to the longer string:
                    // "colour" against "color" has distance 1 and length 6, so 100 - 16.7 rounds
                    // to 83.
                    d = Convert.ToInt32(100f - 100f * tempDist / Math.Max(termtext.Length, sourceString.Length));
                    int lastIndex = Math.Min(j, sourcewords.Count - i);

                    // With the default threshold of 100, a window is kept only if its score rounds
                    // to 100.
                    if (d >= treshhold) ret.Add(new MultiWordMatch(i, i + lastIndex , d));
                }
            }


            return ret;
        }

    }
}
