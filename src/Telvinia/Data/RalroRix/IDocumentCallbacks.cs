/*
 * Boolean switches supplied to a document through IDocument.SessionDocumentFormat.
 */
namespace Telvinia.Data.RalroRix
{
	public interface IDocumentCallbacks
	{
		bool maskBlanks();

		bool maskLineFeeds();

		bool maksTabs();

		bool maskDirectional();

		bool showLineExceeded();
	}
}
