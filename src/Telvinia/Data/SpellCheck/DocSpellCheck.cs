/*
 * Spell-checks text one chunk at a time: each chunk is split into word entries by
 * StringOps.SplitWordsForSpellcheck, and an entry is kept when the inherited Check rejects its
 * word. CheckDoc returns one result list per input chunk, and CheckLine does the same for a single
 * chunk.
 */
using Telvinia.TE.Components;
using System.Collections.Generic;

namespace Telvinia.Data.SpellCheck
{
	/// <summary>
	/// Use DocSpellCheck when you have chunked text, typically a multi-line
	/// document.
	/// </summary>
	public class DocSpellCheck : SpellCheck
	{
		/// <summary>
		/// Create a multi-line document spell check.
		/// </summary>
		/// <param name="dictfile">Dictionary file (.dic).</param>
		/// <param name="afffile">Affix file (.aff).</param>
		public DocSpellCheck(string dictfile, string afffile) : base(dictfile, afffile)
		{
		}

		/// <summary>
		/// Check the chunked text, returning words that are misspelled.
		/// </summary>
		/// <param name="lines">Chunked text.</param>
		/// <returns>List of misspelled words, chunked by paragraph.</returns>
		public List<List<WordEntry>> CheckDoc(IEnumerable<string> lines)
		{
			List<List<WordEntry>> misspelledWords = new List<List<WordEntry>>();
			List<WordEntry> misspelledParagraph;
			List<WordEntry> wordList;
			foreach (string text in lines)
			{
				misspelledParagraph = new List<WordEntry>();
				// The list is added before any word is checked, so a chunk with no misspellings
				// still gets an empty list and result positions match input order.
				misspelledWords.Add(misspelledParagraph);
				wordList = StringOps.SplitWordsForSpellcheck(text);
				foreach (WordEntry word in wordList)
				{
					if (!(Check(word.word)))
					{
						misspelledParagraph.Add(word);
					}
				}
			}
			return misspelledWords;
		}

		public List<WordEntry> CheckLine(int line, string text)
		{
			List<WordEntry> misspelledWords = new List<WordEntry>();
			List<WordEntry> wordList = StringOps.SplitWordsForSpellcheck(text);
			foreach (WordEntry word in wordList)
			{
				// The whole WordEntry is kept rather than only its word string; the list stays
				// empty when every word passes.
				if (!(Check(word.word)))
				{
					misspelledWords.Add(word);
				}
			}
			return misspelledWords;
		}
	}
}
