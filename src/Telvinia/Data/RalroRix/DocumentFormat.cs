/*
 * Selects which attribute IDocument.ChangeFormats changes: font, foreground colour or background
 * colour.
 */
namespace Telvinia.Data.RalroRix
{
	public enum DocumentFormat
	{
		Font,
		FgColor,
		BgColor
	}
}
