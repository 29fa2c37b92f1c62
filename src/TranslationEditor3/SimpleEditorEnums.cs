/*
 * Enums whose members alias: None equals Unseltec (2), and s12, s16 and s24 equal sMini, sSmall
 * and sMenu.
 */
namespace TranslationEditor3
{
	public enum StateEnum
	{
		Selected = 1,
		Unseltec = 2,
		Inverted = 0,
		None = 2,
	}

	public enum SizeEnum
	{
		sMini = 0,
		sSmall,
		sMenu,
		s12 = 0,
		s16,
		s24,
	}
}
