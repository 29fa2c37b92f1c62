namespace TranslationEditor3.Properties
{
	/// <summary>
	/// The project's resources under the name some dialogs import; the images themselves are
	/// served by Resources.Properties.Resources.
	/// </summary>
	internal static class Resources
	{
		public static System.Resources.ResourceManager ResourceManager
		{
			get { return global::Resources.Properties.Resources.ResourceManager; }
		}
	}
}
