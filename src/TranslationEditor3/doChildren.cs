namespace TranslationEditor3
{
	/// <summary>
	/// Marks a container whose children Style.S1 styles (diaExtensions.cs).
	/// </summary>
	public interface doChildren
	{
	}
}
