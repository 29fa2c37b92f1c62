/*
 * Holds compile-time settings shared across the editor: file names for localization, licence,
 * layout, settings and backups, download locations for version and spell-check checks, registry
 * and application-data paths, and numeric limits. IMEConstants keeps what is needed to start and
 * talk to a separate input-method process: its executable and arguments, window identifiers,
 * private window-message numbers and input-method codes.
 */
using System;
using Telvinia.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace TranslationEditor3
{
    sealed class Constants
    {
        public const string LOCALIZATIONFILE = "TranslationEditor3.xml";

        public const string LICENSEFILE = "TELVINIA Translation Editor3.lic";
        public const string LICENSEKEY = "LICENSE_KEY_PLACEHOLDER";
        public const string LICENSEPROG = "te3";
        public const string LICENSEVERSION = "1.1";
        public const string VERSIONINFOFILE = "TELVINIA Translation Editor LicenseAndVersions.txt";
        public const string ACTUALVERSIONFILE = "actualversion.xml";
        public const string VERSIONURI_STANDARD = @"http://download.example/versioncheck/te3/standard/";
        public const string VERSIONURI_EXT = @"http://download.example/versioncheck/te3/freelancer/";
        public const string VERSIONURI_NETEXTINTERN = @"file://\\fileserver.example\Daten\Programme\TELVINIA\";
		public const string VERSIONURI_NETEXT = @"http://download.example/versioncheck/te3/netext/";
		public const string VERSIONURI_ENTERPRISE = @"http://download.example/versioncheck/te3/enterprise/";
        public const string SPELLCHECKVERSIONURI = @"http://download.example/versioncheck/te3dic/";
        public const string SPELLCHECKLIST = @"spellcheck.lst";
        public const string SPELLCHECKINSTALLFILE = @"te_spellcheckinstallpath.dccte";
        public const int LICENSENO = 13912;
        public const string REGISTRYKEY = @"Software\TELVINIA GmbH\TELVINIA TE";

        public const string TE_INIT_FILE = "TELVINIA Translation Editor.ini";
        public const string SERVER_CREDENTIALS_FILE = "server.ini";

        /// <summary>
        /// A static field rather than a const because it is built at run time from the current
        /// user's roaming application-data folder, with two nested folder names appended by
        /// Path.Combine.
        /// </summary>
        public static string APP_DATA_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine("TELVINIA GmbH","TELVINIA Translation Editor 3"));

		public const int MAX_SEARCH_ITEMS = 10;

        public const int EXCEL_MIN_WIDTH = 500;
        public const int EXCEL_MAX_WIDTH = 700;

        public const string LAYOUTFILE = "layout.xml";
        public const string LAYOUTFILEEXT = "layoutext.xml";

        /// <summary>
        /// Suffixes for the two files of each spell-check dictionary and for the per-user word
        /// list.
        /// </summary>
        public const string SPELLCHECK_DFILE_SUFFIX = ".dic";
        public const string SPELLCHECK_AFILE_SUFFIX = ".aff";
        public const string SPELLCHECK_USERDICT_SUFFIX = "_spellcheck.txt";

        public const string MAGIC_BACKUP = "DCCTEBACKUP";
    }

    public sealed class IMEConstants
    {
        public const string IME_DIRECTORY = "IME";
        public const string IME_EXECUTABLE = "DCCIME.exe";
        public const string IME_ARGUMENTS = " -keepalivecheck -apphook";

        public const string IME_LPSZCLASS = "#32770";
        public const string IME_LPSZWINDOW = "telvinia ime";

        /// <summary>
        /// Private message numbers at offsets 10, 11, 13 and 14 from WM_USER, the start of the
        /// range Windows leaves to applications.
        /// </summary>
        public const WindowsMessages IME_MSG_M91IM = WindowsMessages.WM_USER + 10;
        public const WindowsMessages IME_MSG_M91LICENSE = WindowsMessages.WM_USER + 11;
        public const WindowsMessages IME_MSG_M91GETIM = WindowsMessages.WM_USER + 13;
        public const WindowsMessages IME_MSG_M91KEEPALIVE = WindowsMessages.WM_USER + 14;

        /// <summary>
        /// The int values count up from M9ImNone = 0, so M9ImLatin is 1 and M9ImZhuyin is 9;
        /// inserting or reordering entries changes these numbers.
        /// </summary>
        public enum IME_INPUT_METHOD : int
        {
            M9ImNone = 0,
            M9ImLatin,
            M9ImPinyin,
            M9ImRomanji,
            M9ImRomanjiHalf,
            M9ImHangulHanja,
            M9ImCyrillic,
            M9ImThaiKedmanee,
            M9ImThaiPattachote,
            M9ImZhuyin,
        };
    }
}
