namespace Telvinia.Data.RalroRix.Properties
{
	/// <summary>
	/// Strings of the document model's resources.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// Name of the clipboard and drag-and-drop format under which whole (serialized)
		/// documents are put.
		/// </summary>
		internal static string DATAFORMAT
		{
			get { return "Telvinia.Data.RalroRix.Document"; }
		}
	}
}
