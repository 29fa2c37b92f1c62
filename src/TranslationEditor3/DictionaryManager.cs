using System;
using System.Collections.Generic;
using System.IO;

using Telvinia.Globalization;

namespace TranslationEditor3
{
	/// <summary>
	/// The spell-check dictionaries installed in the dictionary folder: each "name.dic" with its
	/// "name.aff" beside it, named after the culture it serves (e.g. de_DE, en_US).
	/// </summary>
	public class DictionaryManager
	{
		private List<SpellingDict> m_dictionaries = new List<SpellingDict>();

		public readonly string Folder;

		public DictionaryManager(string dictpath)
		{
			Folder = dictpath;
			if (string.IsNullOrEmpty(dictpath) || !Directory.Exists(dictpath))
				return;

			List<string> files = new List<string>(Directory.GetFiles(dictpath, "*" + Constants.SPELLCHECK_DFILE_SUFFIX));
			files.Sort(StringComparer.OrdinalIgnoreCase);
			foreach (string dic in files)
			{
				string name = Path.GetFileNameWithoutExtension(dic);
				if (!File.Exists(Path.Combine(dictpath, name + Constants.SPELLCHECK_AFILE_SUFFIX)))
					continue;
				SpellingDict dict = new SpellingDict(name, name + Constants.SPELLCHECK_DFILE_SUFFIX, name + Constants.SPELLCHECK_AFILE_SUFFIX);
				dict.Translations["en-GB"] = name;
				m_dictionaries.Add(dict);
			}
		}

		public List<SpellingDict> Dictionaries
		{
			get { return m_dictionaries; }
		}

		/// <summary>
		/// The dictionary for the culture itself, else the first one of the same language, else null.
		/// </summary>
		public SpellingDict FindMatchingDict(Cul culture)
		{
			if (culture == null)
				return null;
			string full = culture.Name.Replace('-', '_');
			string lang = culture.TwoLetterISOLanguageName;
			foreach (SpellingDict dict in m_dictionaries)
			{
				if (string.Equals(dict.ShortName, full, StringComparison.OrdinalIgnoreCase))
					return dict;
			}
			foreach (SpellingDict dict in m_dictionaries)
			{
				if (dict.ShortName.Split('_')[0].Equals(lang, StringComparison.OrdinalIgnoreCase))
					return dict;
			}
			return null;
		}
	}
}
