namespace Telvinia.Data {
	using System;

	public class WordEntryEx:WordEntry {
		public string leadingWS;
		public string trailingWS;
		public string prefix;
		public string suffix;
		public int wordIndexDoc;


		public int LineOffset = -1;
		public int LineNumber = -1;
		public int WordIndexLine = -1;
		public WordEntryEx() {
			offset=-1;
			wordIndexDoc=-1;
			leadingWS="";
			LineOffset=-1;
			LineNumber=-1;
			WordIndexLine=-1;
		}

		/// <summary>
		/// Copies every field one by one from the given entry.
		/// </summary>
		public WordEntryEx(WordEntryEx we)
		{
			this.offset = we.offset;
			this.wordIndexDoc = we.wordIndexDoc;
			this.leadingWS = we.leadingWS;
			this.trailingWS = we.trailingWS;
			this.prefix = we.prefix;
			this.suffix = we.suffix;
			this.word = we.word;
			this.LineOffset = we.LineOffset;
			this.LineNumber = we.LineNumber;
			this.WordIndexLine = we.WordIndexLine;
		}
		/// <summary>
		/// Offset ordering is disabled here: CompareTo throws, so sorting these entries by their
		/// default comparison fails.
		/// </summary>
		public override int CompareTo(WordEntry other) {
			throw new NotSupportedException();
		}
		/// <summary>
		/// The text is leadingWS, prefix, word, suffix, trailingWS; the starting flag drops the
		/// leading pair, the terminating flag drops the trailing pair, and null fields add nothing.
		/// </summary>
		public string getAsString(bool isStartingExpression=false, bool isTerminatingExpression=false) {
			return (isStartingExpression ? "":leadingWS+prefix)+word+(isTerminatingExpression ? "":suffix+trailingWS);
		}

	}
}
