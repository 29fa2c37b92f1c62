namespace TranslationEditor3
{
	/// <summary>
	/// Operation on one bit of a row's custom flags.
	/// </summary>
	public enum BitOp
	{
		Set,
		Clear,
		Toggle,
	}
}
