/*
 * Names the sections and keys of the per-user settings ini file, together with its file suffix and
 * format version. The Version section stores INIVERSION under VersionNo. The other sections group
 * language settings, column fonts and display options, including target highlighting, line-wise
 * comparison and which control characters are made visible.
 */
using System;
using System.Collections.Generic;

namespace Telvinia.TE.DataSource
{
    public sealed class IniConstants
    {
        public const string SECTION_VERSION = "Version";
        public const string KEY_VERSION_NO = "VersionNo";
        /// <summary>
        /// The format version written under KEY_VERSION_NO. The code here does not show how a
        /// stored version that differs from it is handled.
        /// </summary>
        public const string INIVERSION = "1.3.0";
        public const string SECTION_LANG = "Languages";
        public const string SECTION_COLS = "Columns";
        public const string SECTION_DISPLAY = "Display";
        public const string KEY_DISP_HIGHLIGHT = "EnableTargetHighlight";
        public const string KEY_DISP_HIGHLIGHTPERCENT = "HighlightPercent";
        public const string KEY_DISP_HIGHLIGHTABSOLUTE = "HighlightAbsolute";
        public const string KEY_DISP_HIGHLIGHTMODE = "HighlightMode";
        public const string KEY_DISP_COMPAREBYLINES = "CompareByLines";
        public const string KEY_LANG_IME_AUTO = "ImeAutoStart";
        public const string KEY_LANG_IME_ASCII = "ImeStartAscii";
        public const string KEY_LANG_SPELLCHECK = "EnableSpellCheck";
        public const string KEY_LANG_TARGET = "TargetCulture";
        public const string KEY_LANG_SOURCE = "SourceCulture";
        public const string KEY_LANG_MAP = "Mapping";
        public const string KEY_LANG_STRINGMAP = "StringMapping";
        public const string KEY_LANG_DICT = "Dictionary";
        /// <summary>
        /// Column font keys combine the key text with the column name, so every column gets its own
        /// FontName, FontSize and FontStyle entries.
        /// </summary>
        public const string KEY_SINGLEFONT = "SingleFont";
        // Column keys (append column name to key)
        public const string KEY_COL_FONTNAME = "FontName";
        public const string KEY_COL_FONTSIZE = "FontSize";
        public const string KEY_COL_FONTSTYLE = "FontStyle";
    
        public const string KEY_DISP_EDITHIDDEN = "EditHidden";

        /// <summary>
        /// A full file name is formed by adding this suffix after a base name.
        /// </summary>
        public const string INISUFFIX = ".te3.ini";

        /// <summary>
        /// These four keys each switch on the display of one kind of control character: tabs, line
        /// feeds, directional marks and blanks.
        /// </summary>
        public const string KEY_CTRLCHAR_SHOWTABS = "ShowTab";
        public const string KEY_CTRLCHAR_SHOWLINEFEEDS = "ShowLineFeed";
        public const string KEY_CTRLCHAR_SHOWDIRECTIONALS = "ShowDirectional";
        public const string KEY_CTRLCHAR_SHOWBLANKS = "ShowBlanks";
    }
}
