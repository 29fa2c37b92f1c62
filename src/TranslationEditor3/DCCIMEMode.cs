/*
 * Two keyboard input modes; ASCII is zero, so it is the default value.
 */
namespace TranslationEditor3
{
	public enum DCCIMEMode
	{
		ASCII = 0,
		Asian,
	}
}
