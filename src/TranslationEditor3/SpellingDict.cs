/*
 * Holds one spelling dictionary's short name, its dictionary and affix names, and a map of
 * localized display names keyed by culture name. DisplayName picks the entry for the current
 * culture reported by DefaultTexts and otherwise falls back to the "en-GB" entry.
 */
#region using

using System;
using System.Collections.Generic;
using System.Windows.Forms;

using static Telvinia.Globalization.LanguageTexts;

#endregion

namespace TranslationEditor3
{
    public class SpellingDict
    {
        private String m_dictname;
        private String m_affixname;
        private String m_shortname;
        /// <summary>
        /// Only the instance is exposed, so callers fill it through Translations.
        /// </summary>
        private Dictionary<string, string> m_translations;

        public SpellingDict(String shortname, String dict, String affix)
        {
            m_translations = new Dictionary<string, string>();
            m_shortname = shortname;
            m_dictname = dict;
            m_affixname = affix;
        }
        public String DictName
        {
            get { return m_dictname; }
            set { m_dictname = value; }
        }
        public String AffixName
        {
            get { return m_affixname; }
            set { m_affixname = value; }
        }
        public String ShortName
        {
            get { return m_shortname; }
            set { m_shortname = value; }
        }
        public String DisplayName
        {
            get
            {
                // For a current culture of "de-DE" with no entry, the "en-GB" text is returned; if
                // that key is missing too, the indexer throws KeyNotFoundException.
                if (Translations.ContainsKey(DefaultTexts.CurrentCulture.Name))
                {
                    return Translations[DefaultTexts.CurrentCulture.Name];
                }
                else
                {
                    return Translations["en-GB"];
                }
            }           
        }
        public Dictionary<String, String> Translations
        {
            get { return m_translations; }
        }
    }
}
