/*
 * Holds a word with its offset; entries order by offset alone, so different words at one offset
 * compare equal.
 */
namespace Telvinia.Data {
	using System;

	public class WordEntry : IComparable<WordEntry> {
		public string word;
		/// <summary>
		/// <see cref="word"/>
		/// </summary>
		public int offset=-1;
		public WordEntry() { }
		public WordEntry(int offset, string word) {
			this.offset=offset;
			this.word=word;
		}
		public virtual int CompareTo(WordEntry other) {
			return offset.CompareTo(other.offset);
		}
	}
}
