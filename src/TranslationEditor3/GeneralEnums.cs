/*
 * Three small enums, each starting at zero, so Unknown or Comparative is what an uninitialised
 * field holds.
 */
namespace TranslationEditor3
{
	public enum GridType
	{
		Unknown = 0,
		Translations,
		Terminology,
	}

	public enum HighlightMode
	{
		Comparative = 0,
		Absolute,
		LengthInfo,
	}

	internal enum HostState
	{
		Unknown = 0,
		Valid,
		Unreachable,
		InvalidURI,
		InvalidPort,
		SocketError,
		SecurityError,
		PostGresError,
		InvalidFQHN,
	}
}
