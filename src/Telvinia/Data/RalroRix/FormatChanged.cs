/*
 * Handler signature for IDocument.FormatChanged, carrying a sender and FormatEventArgs.
 */
namespace Telvinia.Data.RalroRix
{
	public delegate void FormatEventHandler(object sender, FormatEventArgs e);
}
