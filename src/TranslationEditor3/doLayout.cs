namespace TranslationEditor3
{
	/// <summary>
	/// Marks a control that Style.S1 sizes and styles itself (diaExtensions.cs).
	/// </summary>
	public interface doLayout
	{
	}
}
