/*
 * A gross/net count that adds nothing of its own to brutonetto.
 */
namespace Telvinia.Data
{
	public class allCount : brutonetto
	{
	}
}
