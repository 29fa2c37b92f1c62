/*
 * Casing choices passed to IDocument.ChangeCasing: upper, lower or none.
 */
namespace Telvinia.Data.RalroRix
{
	public enum CharCasing
	{
		Upper,
		Lower,
		None
	}
}
