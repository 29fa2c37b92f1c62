/*
 * Cloneable store that maps GeneralSelection segments to FormatInformation. Its queries work by
 * offset and length, and its edits insert, replace, remove, clear, split, move and merge segments.
 */
using System;
using System.Collections.Generic;

namespace Telvinia.Data.RalroRix.Formatting
{
	public interface IFormatCollection : ICloneable
	{
		Dictionary<GeneralSelection, FormatInformation> Segments { get; }

		FormatInformation[] GetFormats(int offset, int length);

		void Remove(GeneralSelection segment);

		void Insert(GeneralSelection segment, FormatInformation format);

		void Replace(GeneralSelection segment, FormatInformation format);

		void ClearFormats(int offset, int length);

		List<GeneralSelection[]> SplitFormats(int offset, int length);
	
		void MoveFormats(int offset, int length);

		void MergeFormats(GeneralSelection first, GeneralSelection second);
	}
}
