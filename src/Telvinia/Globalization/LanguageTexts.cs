/*
 * Loads a translation table from an XML file and serves localized strings and WinForms
 * localization from it. LoadTranslations turns each ltext entry into a map from its tag to a
 * per-language dictionary keyed by Cul, registers each newly seen language in the cultures list
 * and gives every entry a DEFAULT slot. CurrentCulture can be set only to a loaded culture and
 * picks the language GetText(key) returns, falling back to the DEFAULT text. LocalizeControls
 * walks a control tree and replaces texts whose "prefix.Name" key has a non-empty translation.
 * Repeated loads add to the same tables, and earlier entries win over later duplicates.
 */
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Xml.XPath;
using System.Windows.Forms;

namespace Telvinia.Globalization
{
    public class LanguageTexts
    {
        /// <summary>
        /// Every loaded entry gets a slot for this culture, empty when the file gives none, so the
        /// fallback in GetText(key) always finds one.
        /// </summary>
        public static Cul DEFAULT = CulFac.FromIETF("en-GB",false); // system default
        public static LanguageTexts DefaultTexts = null;
        
        /// <summary>
        /// Declares a languagetexts root holding one or more ltext elements, each with a required
        /// ID attribute tag and one or more translation elements carrying a required lang
        /// attribute.
        /// </summary>
        public const string DTD = "  <!ELEMENT languagetexts (ltext+)>\n  <!ELEMENT ltext (translation+)>\n  <!ATTLIST ltext tag ID #REQUIRED>\n  <!ELEMENT translation (#PCDATA)>\n  <!ATTLIST translation lang CDATA #REQUIRED>";

        /// <summary>
        /// Xml schema stuff for language translation files
        /// </summary>
        public const string ROOTNAME = "languagetexts";
        /// <summary>
        /// These names build the XPath queries in LoadTranslations, so they must match the element
        /// and attribute names used in the file.
        /// </summary>
        public const string TRANSLATIONENTRY = "ltext";
        public const string ATTR_TAG = "tag";
        public const string TRANSLATIONNODE = "translation";
        public const string ATTR_LANG = "lang";
        
        /// <summary>
        /// The language translation database, a dictionary with a sorted dictionary for languages/culture key
        /// </summary>
        private string filename = null;
        /// <summary>
        /// Inner dictionaries are built with the CC.IETF comparer, so Cul keys are matched and
        /// ordered by that comparer rather than by reference.
        /// </summary>
        private Dictionary<string, SortedDictionary<Cul,string>> textcollection = 
            new Dictionary<string,SortedDictionary<Cul,string>>();

        /// <summary>
        /// The current language within the translator
        /// </summary>
        private Cul current = Cul.CurrentCulture;
        /// <summary>
        /// Gets one Cul for each language code that GetCulture does not already recognize;
        /// List.Contains checks against it use the Cul type's own equality, not CC.IETF.
        /// </summary>
        private List<Cul> cultures = new List<Cul>();


        /// <summary>
        /// Reads the given file and loads all available language translations.
        /// </summary>
        public LanguageTexts(string filename)
        {
            LoadTranslations(filename);
        }

        /// <summary>
        /// Reads the given stream and loads all available language translations.
        /// </summary>
        public LanguageTexts(FileStream filestream)
        {
            LoadTranslations(filestream);
        }

        #region Properties

        /// <summary>
        /// Gets all cultures loaded.
        /// </summary>
        public Cul[] Cultures
        {
            get
            {
                // Returns a copy, so callers cannot change the loaded list.
                return cultures.ToArray();
            }
        }

        public string Filename
        {
            get
            {
                // Null until a load completes, then the Name of the last stream read.
                return filename;
            }
        }

        /// <summary>
        /// Gets the current language
        /// </summary>
        public Cul CurrentCulture
        {
            get
            {
                return current;
            }

            set
            {
                // CC.IETF equality decides whether value is already current; any other value must
                // be in the loaded list, or ArgumentException is thrown and current stays
                // unchanged.
                if (CC.IETF.Equals(value, current))
                    return; // we are already set
                if (!cultures.Contains(value))
                    throw new ArgumentException("Language does not exist");
                current = value;
            }
        }

        public string[] TranslationKeys
        {
            get
            {
                // Copies the keys into a new array; their order follows Dictionary enumeration,
                // not file order.
                string[] values = new string[textcollection.Count];
                textcollection.Keys.CopyTo(values, 0);
                return values;
            }
        }
        #endregion

       

        private Cul GetCulture(string language)
        {
            // Searches only loaded cultures, comparing exactly and case-sensitively against
            // several name forms. The first culture matching any form wins, so "en-GB", its
            // English name or a three-letter code can all find the same Cul; null is returned when
            // nothing matches.
            foreach (Cul culture in cultures)
            {
                if (culture.Name == language
                    || culture.NativeName == language
                    || culture.DisplayName == language
                    || culture.EnglishName == language
                    || culture.ThreeLetterISOLanguageName == language
                    || culture.TwoLetterISOLanguageName == language
                    || culture.ThreeLetterWindowsLanguageName == language)
                    return culture;
            }
            return null;
        }
        /// <summary>
        /// Loads all language translations. 
        /// </summary>
        public void LoadTranslations(FileStream filestream)
        {
            XPathNavigator nav;
            // ProhibitDtd false lets the document carry a DOCTYPE and ValidationType.DTD validates
            // against it, while XmlResolver null means no external DTD or entity is fetched.
            // XmlReader.Create leaves the stream open, so closing it stays with the caller. The
            // reader is disposed once XPathDocument has read the whole tree into memory.
            using (XmlReader reader = XmlReader.Create(filestream, new XmlReaderSettings() { ProhibitDtd = false, ValidationType = ValidationType.DTD, XmlResolver = null }))
            {
                nav = new XPathDocument(reader).CreateNavigator();
            }

            // Relative to the document root, this selects the ltext children of the languagetexts
            // element.
            XPathNodeIterator iter = nav.Select(ROOTNAME + "/" + TRANSLATIONENTRY);
            string key = null;
            string langcode = null;
            string translation = null;
            Cul culture;

            SortedDictionary<Cul, string> translationtable = null;

            while (iter.MoveNext())
            {
                // XPath string() yields an empty string for a missing attribute, so an entry
                // without a tag is stored under the key "".
                key = iter.Current.Evaluate("string(@" + ATTR_TAG + ")") as string;

                // When a tag repeats, only its first entry is loaded; later ones are skipped
                // whole, as are entries with no child nodes.
                if (key != null &&
                    !textcollection.ContainsKey(key) &&
                    iter.Current.HasChildren)
                {
                    translationtable = new SortedDictionary<Cul, string>(CC.IETF);
                    textcollection.Add(key, translationtable);
                    XPathNodeIterator translationnodes = iter.Current.Select(TRANSLATIONNODE);
                    while (translationnodes.MoveNext())
                    {
                        // As with the tag, a missing lang attribute gives "" rather than null, and
                        // that code goes on to GetCulture.
                        langcode = translationnodes.Current.Evaluate("string(@" + ATTR_LANG + ")") as string;
                        if (langcode != null)
                        {
                            // Value is the concatenated text of the translation element.
                            translation = translationnodes.Current.Value;
                            // An existing culture is reused when langcode matches any of its name
                            // forms; otherwise a new Cul is built from the code and registered in
                            // cultures.
                            culture = GetCulture(langcode);
                            if (CC.IETF.Equals(culture, null))
                            {
                                culture = CulFac.FromIETF(langcode, false);
                                cultures.Add(culture);
                            }
                            // When a lang repeats inside one entry, the first translation is kept.
                            if (!translationtable.ContainsKey(culture))
                            {
                                translationtable.Add(culture, translation);
                            }
                        }
                    }
                    // Guarantees that the DEFAULT lookup in GetText(key) cannot miss; e.g. an
                    // entry with only a "de" translation, read while current is "fr", returns "".
                    if (!translationtable.ContainsKey(DEFAULT))
                    {
                        translationtable.Add(DEFAULT, "");
                    }
                }
            }

            // Set only after the whole stream has been parsed, so a load that throws leaves the
            // previous value.
            filename = filestream.Name;
        }

        /// <summary>
        /// Loads all language translations. 
        /// </summary>
        public void LoadTranslations(string filename)
        {
            // Opens the file read-only for the stream overload, which does not close the stream
            // itself.
            FileStream filestream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            LoadTranslations(filestream);
            filestream.Close();
        }

        #region Language methods

        /// <summary>
        /// Sets a language based on a language name
        /// </summary>
        public void SetLanguage(string language)
        {
            // A name matching no loaded culture makes GetCulture return null, which the
            // CurrentCulture setter then checks like any other value.
            CurrentCulture = GetCulture(language);
        }
        #endregion

        #region Translation Methods
        /// <summary>
        /// Gets the text for the current language. Returns "" if text does not exist.
        /// </summary>
        public string GetText(string key)
        {
            // Unknown keys give "" here, while the two overloads below give null. A known key
            // without a current-language translation falls back to the DEFAULT slot, which every
            // loaded entry has.
            if (!textcollection.ContainsKey(key))
                return "";
            if (textcollection[key].ContainsKey(current))
                return textcollection[key][current];
            return textcollection[key][DEFAULT];
        }

        /// <summary>
        /// Gets the text for a particular language.
        /// </summary>
        public string GetText(string key, string language)
        {
            // The language is validated before the key, so an unknown language throws even when
            // the key is unknown too.
            Cul culture = GetCulture(language);
            if (culture == null)
                throw new ArgumentException("Language does not exist");
            if (!textcollection.ContainsKey(key))
                return null;
            string text;
            // a text not translated into this language is empty
            return textcollection[key].TryGetValue(culture, out text) ? text : "";
        }

        public string GetText(string key, Cul culture)
        {
            // Membership here uses the Cul type's own equality, whereas the lookup below goes
            // through the CC.IETF comparer of the inner dictionary.
            if (!cultures.Contains(culture))
                throw new ArgumentException("Language does not exist");
            if (!textcollection.ContainsKey(key))
                return null;
            string text;
            // a text not translated into this language is empty
            return textcollection[key].TryGetValue(culture, out text) ? text : "";
        }
        #endregion

        //prefix - the containing tag of the tags will be modified
        public void LocalizeControls(object control, string prefix)
        {
            // Keys are formed as prefix + "." + Name, e.g. prefix "MainForm" and a button named
            // "okButton" give "MainForm.okButton", looked up in the current culture. Only
            // non-empty translations replace text, so controls with missing keys keep their
            // designer text.
            string text;
            // ToolStrip is tested before Control because it derives from Control. It returns
            // early, so its items are handled only through the ToolStripItem branch and its child
            // controls are not walked.
            if (control is ToolStrip)
            {
                ToolStrip t = control as ToolStrip;
                foreach (ToolStripItem item in t.Items)
                {
                    LocalizeControls(item, prefix);
                }
                text = GetText(string.Format("{0}.{1}", prefix, t.Name));
                if (!string.IsNullOrEmpty(text))
                {
                    t.Text = text;
                }
                return;
            }
            if (control is ToolStripItem)
            {
                ToolStripItem i = control as ToolStripItem;
                // Items without a Name are skipped, since their key would be just the prefix and a
                // dot.
                if (!string.IsNullOrEmpty(i.Name))
                {
                    text = GetText(string.Format("{0}.{1}", prefix, i.Name));
                    if (!string.IsNullOrEmpty(text))
                    {
                        i.Text = text;
                    }
                }
                // Drop-down items such as menu entries recurse into their sub-items, so nested
                // menus of any depth are localized.
                if (control is ToolStripDropDownItem)
                {
                    ToolStripDropDownItem d = (ToolStripDropDownItem)i;
                    foreach (ToolStripItem item in d.DropDownItems)
                    {
                        LocalizeControls(item, prefix);
                    }
                }
            }
            else if (control is Control)
            {
                Control c = control as Control;
                text = GetText(string.Format("{0}.{1}", prefix, c.Name));
                if (!string.IsNullOrEmpty(text))
                {
                    c.Text = text;
                }
                // Recursing into child controls reaches controls inside containers under the same
                // prefix.
                foreach (Control ci in c.Controls)
                {
                    LocalizeControls(ci, prefix);
                }
            }

            // A DataGridView also passes the Control branch above, so its own Text is handled
            // there and its column headers here, keyed by column Name.
            if (control is DataGridView)
            {
                foreach (DataGridViewColumn dc in ((DataGridView)control).Columns)
                {
                    text = GetText(string.Format("{0}.{1}", prefix, dc.Name));
                    if (!string.IsNullOrEmpty(text))
                    {
                        dc.HeaderText = text;
                        // Repaints the column so the new header text shows without waiting for
                        // another redraw.
                        dc.DataGridView.InvalidateColumn(dc.Index);
                    }
                }

            }
        }
    }
}
