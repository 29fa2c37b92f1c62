/*
 * Creates new Document objects from a content type or from another IDocument.
 */
using Telvinia.TE.Components;

namespace Telvinia.Data.RalroRix
{
	public static class DocumentFactory 
    {
		public static IDocument Create(TEContentTypes t)
		{
            return new Document(t);
		}

		public static IDocument Create(IDocument doc)
		{
			// An IDocument that is not a Document reaches the constructor as null.
			return new Document(doc as Document);
		}
	}
}
