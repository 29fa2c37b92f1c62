namespace TranslationEditor3
{
	/// <summary>
	/// How the translation window marks terminology: not at all, in the current row, or in all rows.
	/// </summary>
	public enum TerminologyCheckMode
	{
		NONE,
		ROW,
		ALL,
	}
}
