/*
 * Kinds of document edit: insert, remove and replace, plus Unknown.
 */
namespace Telvinia.Data.RalroRix
{
	public enum DocumentEventType
	{
		Unknown,
		Insert,
		Remove,
		Replace
	}
}
