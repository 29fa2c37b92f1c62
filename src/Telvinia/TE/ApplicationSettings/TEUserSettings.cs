/*
 * Declares the typed per-user settings on top of ApplicationSettingsBase: each property reads and
 * writes the base indexer under its own name, and its attributes give the scope, the default text
 * and, for collections and the docking layout, provider-specific storage. Loading and saving go
 * through TEUserSettingsProvider, which keeps every value under a section named after the group
 * name plus the key passed to the constructor. Defaults are strings that the framework turns into
 * the property type with that type's converter. String settings without a default come back null
 * until they are first saved, and so do the collection and stream settings, which is why the
 * collection getters substitute empty instances.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Configuration;

using Telvinia.TE.DataSource;

namespace Telvinia.TE.ApplicationSettings
{
	/// <summary>
	/// The group name becomes the XML section name, and with a key it becomes
	/// 'TEUserSettings.&lt;key&gt;', so each key keeps its own set of values in the same file.
	/// </summary>
	[SettingsGroupName("TEUserSettings")]
	[SettingsProvider(typeof(TEUserSettingsProvider))]
	[SettingsManageability(SettingsManageability.Roaming)]
	public class TEUserSettings : ApplicationSettingsBase
	{
		/// <summary>
		/// The provider creates an XML element from the key, so the key must be a valid XML name: a
		/// key containing a space, for example, makes CreateElement throw on save. A null or empty
		/// key leaves the section as the bare group name.
		/// </summary>
		public TEUserSettings(string key)
			:base(key)
		{

		}

		/// <summary>
		/// Gibt an, welche Sprache per DefaultEinstellung für die Benutzeroberfläche verwendet wird
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("de-DE")]
		public System.Globalization.CultureInfo UILanguage
		{
			// The stored text is a culture name such as the default 'de-DE', which the CultureInfo
			// converter turns into the object this cast expects.
			get { return (System.Globalization.CultureInfo)this["UILanguage"]; }
			set { this["UILanguage"] = value; }
		}

		/// <summary>
		/// Gibt an, ob die RTL (right-to-left) UI Funktionalität aktiviert ist per DefaultEinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool EnableRTLInput
		{
			get { return (bool)this["EnableRTLInput"]; }
			set { this["EnableRTLInput"] = value; }
		}

		/// <summary>
		/// Gibt an, ob die Datagrid-Zeilenhöhe automatisch angepasst wird per DefaultEinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool AutoRowHeight
		{
			get { return (bool)this["AutoRowHeight"]; }
			set { this["AutoRowHeight"] = value; }
		}

		/// <summary>
		/// Gibt an, welche Farbe per DefaultEinstellung für das Highlighting verwendet wird.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("red")]
		public Color HighlightColor
		{
			// The default 'red' is a named color that the Color converter parses, and saved colors
			// are written in that converter's own string form.
			get { return (Color)this["HighlightColor"]; }
			set { this["HighlightColor"] = value; }
		}

		/// <summary>
		/// Gibt an, ob komprimierte Indexnummern angezeigt werden per DefaultEinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool ShowCompressedNumbers
		{
			get { return (bool)this["ShowCompressedNumbers"]; }
			set { this["ShowCompressedNumbers"] = value; }
		}

		/// <summary>
		/// Gibt an, ob bei Programmstart auf Updates geprüft werden soll per DefaultEinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool CheckForUpdates
		{
			get { return (bool)this["CheckForUpdates"]; }
			set { this["CheckForUpdates"] = value; }
		}

		/// <summary>
		/// Gibt an ob das Programmfenster maximiert ist per DefaultEinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool WindowMaximized
		{
			get { return (bool)this["WindowMaximized"]; }
			set { this["WindowMaximized"] = value; }
		}

		/// <summary>
		/// Gibt an, ob die IME (Input Method Editor) Funktionalität aktiviert ist per DefaultEinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool ActivateIME
		{
			get { return (bool)this["ActivateIME"]; }
			set { this["ActivateIME"] = value; }
		}

		/// <summary>
		/// Gibt an, ob die Rechtschreibhilfe aktiviert ist per Defaulteinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool ActivateSpellCheck
		{
			get { return (bool)this["ActivateSpellCheck"]; }
			set { this["ActivateSpellCheck"] = value; }
		}

		/// <summary>
		/// Gibt an, ob bei Anzeige einer Datei deren Sprachen im DataSource.xml hinzugefügt werden sollen.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool ValidateLanguages
		{
			get { return (bool)this["ValidateLanguages"]; }
			set { this["ValidateLanguages"] = value; }
		}

		/// <summary>
		/// Gibt wie viele Zeilen hoch die Datagridzeilen sein sollen per Defaulteinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("5")]
		public int RowHeightLines
		{
			get { return (int)this["RowHeightLines"]; }
			set { this["RowHeightLines"] = value; }
		}

		/// <summary>
		/// Gibt an, ob die spezielle Logik bei der Zieltext-Inkosistenz-Regelüberprüfung aktiviert ist per Defaulteinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool ActivateTargetHighlight
		{
			get { return (bool)this["ActivateTargetHighlight"]; }
			set { this["ActivateTargetHighlight"] = value; }
		}

		/// <summary>
		/// Gibt den Pfad an, wo der User Dictionary liegt per Defaulteinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string SpellCheckUserDictionaryPath
		{
			get { return (string)this["SpellCheckUserDictionaryPath"]; }
			set { this["SpellCheckUserDictionaryPath"] = value; }
		}

		
		[UserScopedSetting]
		[DefaultSettingValue("1")]
		/// <summary>
		/// Gibt an wie viele Minuten bis zum Autospeichern vergehen per Defaulteinstellung,
		/// Wert 0 von Property bedeutet Autospeichern Feature ist ausgeschalten.
		/// </summary>
		public int AutosaveInterval
		{
			get { return (int)this["AutosaveInterval"]; }
			set { this["AutosaveInterval"] = value; }
		}

		/// <summary>
		/// Gibt den Pfad im Dateisystem an wo das Dictionary liegt per Defaulteinstellung.
		/// </summary>
		[UserScopedSetting]
		public string SpellCheckDictionaryPath
		{
			// With no DefaultSettingValue, the provider sets this to null until a value has been
			// saved, so callers must handle null as well as an empty path. The same holds for the
			// other path settings below that have no default.
			get { return (string)this["SpellCheckDictionaryPath"]; }
			set { this["SpellCheckDictionaryPath"] = value; }
		}

		/// <summary>
		/// Gibt den Pfad im Dateisystem an, wo die WinCCFlex Datenbank liegt.
		/// </summary>
		[UserScopedSetting]
		public string tsWinCCFlexLocation
		{
			get { return (string)this["tsWinCCFlexLocation"]; }
			set { this["tsWinCCFlexLocation"] = value; }
		}

		/// <summary>
		/// Gibt den Pfad im Dateisystem an, wo die Layout Datenbank liegt.
		/// </summary>
		[UserScopedSetting]
		public string tsLayoutLocation
		{
			get { return (string)this["tsLayoutLocation"]; }
			set { this["tsLayoutLocation"] = value; }
		}

		/// <summary>
		/// Gibt den Pfad im Dateisystem an, wo die quickSTEP-Filter Datenbank liegt.
		/// </summary>
		[UserScopedSetting]
		public string tsQSFilterLocation
		{
			get { return (string)this["tsQSFilterLocation"]; }
			set { this["tsQSFilterLocation"] = value; }
		}

		/// <summary>
		/// Gibt den Pfad im Dateisystem an, wo die FileEdit-Datenbank liegt.
		/// </summary>
		[UserScopedSetting]
		public string tsFileEditLocation
		{
			get { return (string)this["tsFileEditLocation"]; }
			set { this["tsFileEditLocation"] = value; }
		}

		/// <summary>
		/// Stellt den zuletzt verwendeten Ordner aus bei einem Aufruf von den Datei-Öffnen bzw Speichern Dialogen
		/// </summary>
		[UserScopedSetting]
		public string LastDirectory
		{
			get { return (string)this["LastDirectory"]; }
			set { this["LastDirectory"] = value; }
		}

		/// <summary>
		/// Gibt die Position vom Programmfenster an, wo es sich Defaultmäßig befindet wenn es nicht maximiert ist
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("0, 0")]
		public Point WindowLocation
		{
			// The default '0, 0' is parsed by the Point converter as x, then y.
			get { return (Point)this["WindowLocation"]; }
			set { this["WindowLocation"] = value; }
		}

		/// <summary>
		/// Gibt die Größe vom Programmfenster an, wie groß es ist per Defaultwert wenn es nicht maximiert ist
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("1280, 1024")]
		public Size WindowSize
		{
			// '1280, 1024' is read by the Size converter as width 1280 and height 1024.
			get { return (Size)this["WindowSize"]; }
			set { this["WindowSize"] = value; }
		}

		/// <summary>
		/// Gibt den Pfad im Dateisystem an wo postgres pg_dump.exe liegt.
		/// </summary>
		[UserScopedSetting]
		public string PGDumpPath
		{
			get { return (string)this["PGDumpPath"]; }
			set { this["PGDumpPath"] = value; }
		}

		/// <summary>
		/// Gibt den zuletzt verwendeten Ordner für Backup von Projekten an.
		/// </summary>
		[UserScopedSetting]
		public string LastBackupDirectory
		{
			get { return (string)this["LastBackupDirectory"]; }
			set { this["LastBackupDirectory"] = value; }
		}

		/// <summary>
		/// Gibt Wert für die Empfindlichkeit der Highlighting-Regel an
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public int HighlightPercent
		{
			get { return (int)this["HighlightPercent"]; }
			set { this["HighlightPercent"] = value; }
		}

		/// <summary>
		/// Gibt an, ob Dateien für den Backup erstellt werden.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool BackupFiles
		{
			get { return (bool)this["BackupFiles"]; }
			set { this["BackupFiles"] = value; }
		}

		/// <summary>
		/// Gibt an, ob es beim Schließen von Dockingpanels einen Schließenbutton anzeigt per Defaulteinstelllung. 
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool CloseOnExitButton
		{
			get { return (bool)this["CloseOnExitButton"]; }
			set { this["CloseOnExitButton"] = value; }
		}

		/// <summary>
		/// Gibt die Art und weise des Backups an per Defaulteinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("CsvBak")]
		public BackupFileFormat BackupFilesFormat
		{
			// 'CsvBak' must stay a member name of BackupFileFormat, because the enum converter
			// parses the default by name.
			get { return (BackupFileFormat)this["BackupFilesFormat"]; }
			set { this["BackupFilesFormat"] = value; }
		}

		[UserScopedSetting]
		[SettingsSerializeAs(SettingsSerializeAs.ProviderSpecific)]
		public Dictionary<string, string> Servers
		{
			// With no default, the provider yields null until the setting is first saved. The
			// getter then hands out a new empty dictionary that is never stored, so entries added
			// to it are lost unless the dictionary is assigned back through the setter. Keys must
			// be unique, because the provider rebuilds the dictionary with Add.
			get { return (Dictionary<string, string>)this["Servers"] ?? new Dictionary<string, string>(); }
			set { this["Servers"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string LastSelectedServer
		{
			// LastSelectedServer and LastSelectedUsername default to empty strings, so before the
			// first save they read as an empty string, not null.
			get { return (string)this["LastSelectedServer"]; }
			set { this["LastSelectedServer"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string LastSelectedUsername
		{
			get { return (string)this["LastSelectedUsername"]; }
			set { this["LastSelectedUsername"] = value; }
		}

		/// <summary>
		/// Gibt den Google API key an.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string GoogleAPIkey
		{
			// Empty by default, so an empty string is the state to check for when no key has been
			// entered.
			get { return (string)this["GoogleAPIkey"]; }
			set { this["GoogleAPIkey"] = value; }
		}

		/// <summary>
		/// Gibt den DeepL API key an.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string DeeplAPIkey
		{
			get { return (string)this["DeeplAPIkey"]; }
			set { this["DeeplAPIkey"] = value; }
		}

		[UserScopedSetting]
		[SettingsSerializeAs(SettingsSerializeAs.ProviderSpecific)]
		public List<string> SearchHistory
		{
			// Works like Servers: the empty list returned for a missing setting is detached, so
			// callers must assign the list back after adding an entry for it to be saved. Order is
			// kept, because the provider writes and reads the items in list order.
			get { return (List<string>)this["SearchHistory"] ?? new List<string>(); }
			set { this["SearchHistory"] = value; }
		}

		[UserScopedSetting]
		[SettingsSerializeAs(SettingsSerializeAs.ProviderSpecific)]
		public List<string> ReplaceHistory
		{
			get { return (List<string>)this["ReplaceHistory"] ?? new List<string>(); }
			set { this["ReplaceHistory"] = value; }
		}

		[UserScopedSetting]
		[SettingsSerializeAs(SettingsSerializeAs.ProviderSpecific)]
		public MemoryStream DockingLayout
		{
			// Holds UTF-8 bytes of an XML fragment. It is null when nothing was saved or the saved
			// value was empty, so readers must check for null before loading a layout from it.
			// Saving reads the whole buffer with ToArray, so the stream position does not matter.
			get { return (MemoryStream)this["DockingLayout"]; }
			set { this["DockingLayout"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("1")]
		public string TermMatchOption
		{
			// Options that look numeric are stored as strings, so '1' here and '3' in AutoRevision
			// must be parsed by their callers.
			get { return (string)this["TermMatchOption"]; }
			set { this["TermMatchOption"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("3")]
		public string AutoRevision
		{
			get { return (string)this["AutoRevision"]; }
			set { this["AutoRevision"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("00000000000000")]
		public string SimilarityFilterSettings
		{
			get { return (string)this["SimilarityFilterSettings"]; }
			set { this["SimilarityFilterSettings"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("f")]
		public string SimilarityFilterCheckBoxLanguageDefaultValue
		{
			get
			{
				return (string)this["SimilarityFilterCheckBoxLanguageDefaultValue"];
			}
			set
			{
				this["SimilarityFilterCheckBoxLanguageDefaultValue"] = value;
			}
		}

		[UserScopedSetting]
		[DefaultSettingValue(" ")]
		public string SimilarityFilterDefaultStringValue
		{
			get
			{
				// The default is a single space, not an empty string, so an emptiness check does
				// not treat the untouched default as empty.
				return (string)this["SimilarityFilterDefaultStringValue"];
			}
			set
			{
				this["SimilarityFilterDefaultStringValue"] = value;
			}
		}

		[UserScopedSetting]
		[DefaultSettingValue("false")]
		public string SimilarityFilterStringValueOrCheckBoxDefault
		{
			get
			{
				// The value holds 'false' but its type is string, so callers must compare or parse
				// text. The lowercase default also differs from the 'True'/'False' defaults of the
				// bool settings.
				return (string)this["SimilarityFilterStringValueOrCheckBoxDefault"];
			}
			set
			{
				this["SimilarityFilterStringValueOrCheckBoxDefault"] = value;
			}
		}

		/// <summary>
		/// Gibt an, ob die Autovervollständigung verwendet wird per Defaulteinstellung.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("true")]
		public string AutoCompletionEnabled
		{
			// The same applies here: 'true' is a string, so a case-insensitive comparison or
			// bool.Parse is needed to use it as a flag.
			get { return (string)this["AutoCompletionEnabled"]; }
			set { this["AutoCompletionEnabled"] = value; }
		}
	}
}
