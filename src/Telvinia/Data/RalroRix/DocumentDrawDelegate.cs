/*
 * Callback signature taking a document, a Graphics and a clip rectangle; IDocument stores one as
 * DrawDelegate.
 */
using Telvinia.Data.RalroRix.Formatting;
using Telvinia.TE;

namespace Telvinia.Data.RalroRix
{
	public delegate void DocumentDrawDelegate(IDocument d, System.Drawing.Graphics g, System.Drawing.Rectangle clip);
}
