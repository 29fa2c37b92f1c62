namespace Telvinia.Data.RalroRix
{
	/// <summary>
	/// DocumentEventHandler handles events triggered by a method / process that manipulates a document.
	/// </summary>
	public delegate void DocumentEventHandler(object sender, DocumentEventArgs e);
}
