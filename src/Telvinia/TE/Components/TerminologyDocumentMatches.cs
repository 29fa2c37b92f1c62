/*
 * Collects per-word terminology match data in a dictionary sorted by each word's document index,
 * merging repeated matches on the same word. updateMultiple walks each multi-word match, marks its
 * first word leading and its last word trailing, and passes each word to the public
 * updateOrCreate. That method creates the entry from the word entry if needed, overwrites position
 * and text fields, and merges percentages. Percent fields start at -1 as an unset marker, and
 * calcNewPerc takes the first value as is.
 */
using System;
using System.Security.Permissions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Telvinia.Data;
using Telvinia.Data.RalroRix;

using Telvinia.Globalization;





namespace Telvinia.TE.Components
{
    /// <summary>
    /// this class is primarirly the face matches for thesaurus antilog
    /// </summary>
    public class TerminologyDocumentMatches : SortedDictionary<int, TerminologyWordMatches>
    {
        /// <summary>
        /// Passed as keepMin so repeated matches on a word keep the lowest percent; KeepMaxPercent
        /// keeps the highest instead.
        /// </summary>
        public const bool KeepMinPercent = true;//true returns min() value
        public const bool KeepMaxPercent = false;
        public TerminologyDocumentMatches() : base()
        {
        }

        /// <summary>
        /// While oldVal is the -1 marker this returns newVal; after that, old 70 and new 90 give 70
        /// with calcMin true and 90 with false.
        /// </summary>
        private static int calcNewPerc(int oldVal, int newVal, bool calcMin)
        {
            if (oldVal < 0) { return newVal; }
            if (!calcMin) { return Math.Max(newVal, oldVal); }
            else { return Math.Min(newVal, oldVal); }


        }
        private bool createKeyIfNotexist(int key)
        {
            if (ContainsKey(key)) { return true; }
            Add(key, new TerminologyWordMatches());
            return false;
        }
        private bool createKeyIfNotexist(int key, WordEntryEx we)
        {
            if (ContainsKey(key)) { return true; }
            Add(key, new TerminologyWordMatches(we));
            return false;
        }
        private void updatePercentAndType(int key,
            int newPercent,
            TermMatchTypev1 newType,
            bool invert)
        {
            // Only 0 to 100 is accepted, so the -1 unset marker is never written back.
            if (newPercent > 100 || newPercent < 0) { throw new ArgumentOutOfRangeException(); }
            this[key].linePercent = calcNewPerc(this[key].linePercent, newPercent, invert);
            // A leading word feeds leadingPercent; any other word feeds WSLeadPercent, which
            // records that the whitespace before it lies inside the match.
            if ((newType & TermMatchTypev1.leading) == TermMatchTypev1.leading)
            {
                this[key].leadingPercent = calcNewPerc(this[key].leadingPercent, newPercent, invert);
            }
            else
            {
                this[key].WSLeadPercent = calcNewPerc(this[key].WSLeadPercent, newPercent, invert);

            }
            if ((newType & TermMatchTypev1.trailing) == TermMatchTypev1.trailing)
            {
                this[key].trailingPercent = calcNewPerc(this[key].trailingPercent, newPercent, invert);
            }

        }

        /// <summary>
        /// The entry for key must already exist.
        /// </summary>
        public void updateTrailPercent(int key, int newPercent, bool invert)
        {
            if (!ContainsKey(key)) throw new ArgumentOutOfRangeException("terminologymatchin.updattrailpercen");
            this[key].WSTrailPercent = calcNewPerc(this[key].WSTrailPercent, newPercent, invert);
        }
        public void updateOrCreate(WordEntryEx we, int percent, TermMatchTypev1 matchType, bool keepMin)
        {
            // An existing entry is kept, and the call below overwrites its fields.
            createKeyIfNotexist(we.wordIndexDoc, we);
            updateOrCreate(we.wordIndexDoc,
                percent,
                matchType,
                we.offset,
                we.prefix,
                we.suffix,
                we.word,
                we.leadingWS,
                we.trailingWS,
                keepMin,
                we.LineNumber,
                we.LineOffset,
                we.WordIndexLine

                );

        }
        private void updateOrCreate(int key,
            int percent,
            TermMatchTypev1 newType,
            int offset,
            string prefix,
            string suffix,
            string newText,
            string LeadingWS,
            string trailingWS,
            bool keepMin,
            int newLineNumber,
            int newLineOffset,
            int newLineWordIndex
            )
        {
            createKeyIfNotexist(key);
            this[key].offset = offset;
            updatePercentAndType(key, percent, newType, keepMin);
            // Flags accumulate by OR, so a word that is leading in one match and trailing in
            // another carries both.
            this[key].matchType = this[key].matchType | newType;

            this[key].word = newText;
            this[key].leadingWS = LeadingWS;
            this[key].suffix = suffix;
            this[key].prefix = prefix;
            this[key].trailingWS = trailingWS;
            this[key].LineNumber = newLineNumber;
            this[key].WordIndexLine = newLineWordIndex;
            this[key].LineOffset = newLineOffset;


        }

        public void updateMultiple(List<WordEntryEx> wordList, IEnumerable<MultiwordStringOps.MultiWordMatch> filteredResults
            , bool keepMin = KeepMinPercent, int overWriteDefaultPercent = -1)
        {
            // With StartIndex 3, WordCount 2 and Percent 80, word 3 becomes mid|leading and word 4
            // becomes mid|trailing, and word 3 gets WSTrailPercent 80 if it was unset.
            foreach (var item in filteredResults)
            {
                for (int i = 0; i < item.WordCount; i++)
                {
                    TermMatchTypev1 matchType = TermMatchTypev1.mid;
                    if (i == 0) { matchType |= TermMatchTypev1.leading; }
                    if (i == item.WordCount - 1) { matchType |= TermMatchTypev1.trailing; }
                    updateOrCreate(wordList[i + item.StartIndex], (overWriteDefaultPercent >= 0 ? overWriteDefaultPercent : item.Percent), matchType, keepMin);
                    //now update the trailing wordspan information
                    if (i != 0)
                    {
                        // The key is the list position minus one, so this relies on wordList
                        // positions equalling wordIndexDoc.
                        updateTrailPercent(i + item.StartIndex - 1, (overWriteDefaultPercent >= 0 ? overWriteDefaultPercent : item.Percent), keepMin);
                    }
                }
            }

        }
    }
}
