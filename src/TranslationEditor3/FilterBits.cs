/*
 * Filter criteria as a flags enum: every member other than None is a distinct power of two from 1
 * to 32768, so criteria combine with bitwise OR and are tested by masking.
 */
using System;

namespace TranslationEditor3
{
	[Flags()]
	public enum FilterBits
	{
		None = 0,
		Digits = 1,
		Punctuation = 2,
		SimTranslation = 4,
		EqualTranslation = 8,
		TextLength = 16,
		PixelLength = 32,
		NoTerminology = 64,
		UsedTerminology = 128,
		UnusedTerminology = 256,
		NoTMMatch = 512,
		TMMatch = 1024,
		Uppercase = 2048,
		Spelling = 4096,
		AmbiguousCompression = 8192,
		ChangesToRevision = 16384,
		FormatMatch = 32768,
	}
}
