/*
 * Collects the keys of the per-user settings as string constants, each spelled exactly like the
 * matching TEUserSettings property, so callers can name a setting without writing a literal.
 */
namespace Telvinia.TE.ApplicationSettings
{
	/// <summary>
	/// The settings framework keys each value by property name, and the provider writes that name
	/// as the setting element's name attribute, so a constant matches a stored value only while its
	/// text equals the property name; renaming one side alone silently breaks the match.
	/// </summary>
	public class SettingNames
	{
		public const string UILanguage = "UILanguage";

		public const string EnableRTLInput = "EnableRTLInput";

		public const string AutoRowHeight = "AutoRowHeight";

		public const string HighlightColor = "HighlightColor";

		public const string ShowCompressedNumbers = "ShowCompressedNumbers";

		public const string CheckForUpdates = "CheckForUpdates";

		public const string WindowMaximized = "WindowMaximized";

		public const string ActivateIME = "ActivateIME";

		public const string ActivateSpellCheck = "ActivateSpellCheck";

		public const string ValidateLanguages = "ValidateLanguages";

		public const string RowHeightLines = "RowHeightLines";

		public const string ActivateTargetHighlight = "ActivateTargetHighlight";

		public const string SpellCheckUserDictionaryPath = "SpellCheckUserDictionaryPath";

		public const string AutosaveInterval = "AutosaveInterval";

		public const string SpellCheckDictionaryPath = "SpellCheckDictionaryPath";

		/// <summary>
		/// The ts-prefixed keys keep their lowercase prefix because the provider's XPath lookup
		/// compares the name attribute case-sensitively.
		/// </summary>
		public const string tsWinCCFlexLocation = "tsWinCCFlexLocation";

		public const string tsLayoutLocation = "tsLayoutLocation";

		public const string tsQSFilterLocation = "tsQSFilterLocation";

		public const string tsFileEditLocation = "tsFileEditLocation";

		public const string LastDirectory = "LastDirectory";

		public const string WindowLocation = "WindowLocation";

		public const string WindowSize = "WindowSize";

		public const string PGDumpPath = "PGDumpPath";

		public const string LastBackupDirectory = "LastBackupDirectory";

		public const string HighlightPercent = "HighlightPercent";

		public const string BackupFiles = "BackupFiles";

		public const string BackupFilesFormat = "BackupFilesFormat";

		/// <summary>
		/// Servers, SearchHistory, ReplaceHistory and DockingLayout name the settings that the
		/// provider stores as nested XML items or raw markup rather than as one escaped string.
		/// </summary>
		public const string Servers = "Servers";

		public const string LastSelectedServer = "LastSelectedServer";

		public const string LastSelectedUsername = "LastSelectedUsername";

		public const string SearchHistory = "SearchHistory";

		public const string ReplaceHistory = "ReplaceHistory";

		public const string DockingLayout = "DockingLayout";

		public const string CloseOnExitButton = "CloseOnExitButton";

		public const string GoogleAPIkey = "GoogleAPIkey";

		public const string DeeplAPIkey = "DeeplAPIkey";

		public const string TermMatchOption = "TermMatchOption";

		public const string AutoRevision = "AutoRevision";

		public const string SimilarityFilterSettings = "SimilarityFilterSettings";

		public const string SimilarityFilterDefaultStringValue = "SimilarityFilterDefaultStringValue";

		public const string SimilarityFilterCheckBoxLanguageDefaultValue = "SimilarityFilterCheckBoxLanguageDefaultValue";

		public const string SimilarityFilterStringValueOrCheckBoxDefault = "SimilarityFilterStringValueOrCheckBoxDefault";

		public const string AutoCompletionEnabled = "AutoCompletionEnabled";
	}
}
