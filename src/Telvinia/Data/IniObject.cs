/*
 * Keeps INI-style data in memory as section name → key → value dictionaries, with lookups that
 * fall back to a default and setters that raise EntryChanged when the content changes. Reads and
 * writes go through the same m_sections map, which Sections also hands out directly. Each subclass
 * decides in Save how the data is written out.
 */
using System;
using System.Collections.Generic;

namespace Telvinia.Data
{
	public abstract class IniObject
	{
		public event EventHandler EntryChanged;

		protected Dictionary<string, Dictionary<string, string>> m_sections = new Dictionary<string, Dictionary<string, string>>();
		/// <summary>
		/// Returns the live inner map, so edits made through it skip SetSectionValue and do not
		/// raise EntryChanged.
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> Sections
		{ get { return m_sections; } }

		public bool IsEmpty
		{ get { return m_sections.Count == 0; } }

		public string GetSectionValue(string section, string key, bool strip_quotes, string defaultvalue)
		{
			if (m_sections.ContainsKey(section) && m_sections[section].ContainsKey(key))
			{
				string val = m_sections[section][key];
				// Quotes are stripped only when both ends are quotes, so "\"abc\"" gives abc, and
				// a lone "\"" (length 1) is returned unchanged.
				if (strip_quotes && val != null && val.Length >= 2 && val.StartsWith("\"") && val.EndsWith("\""))
					val = val.Substring(1, val.Length - 2);
				return val;
			}
			else
				return defaultvalue;
		}

		public string GetSectionValue(string section, string key)
		{ return GetSectionValue(section, key, false, null); }

		public string GetSectionValue(string section, string key, string defaultvalue)
		{ return GetSectionValue(section, key, false, defaultvalue); }

		public Dictionary<string, string> GetSection(string section)
		{
			if (m_sections.ContainsKey(section))
				return m_sections[section];
			else
				return null;
		}

		public void RemoveSection(string section)
		{ m_sections.Remove(section); }

		public void RemoveKey(string section, string key)
		{
			if (m_sections.ContainsKey(section))
				m_sections[section].Remove(key);
		}

		/// <summary>
		/// Returns the value the key held before, or null if the key or section did not exist.
		/// </summary>
		public string SetSectionValue(string section, string key, string value)
		{
			string ret = null;
			if (m_sections.ContainsKey(section))
			{
				if (m_sections[section].ContainsKey(key))
					ret = m_sections[section][key];
				m_sections[section][key] = value;

				// The event fires only when the stored value actually differs; writing a new key
				// with a null value fires nothing, because ret is also null.
				if (ret != value)
					OnEntryChanged();
			}
			else
			{
				// A missing section is created holding just this key, and the event is always
				// raised.
				var tmp = new Dictionary<string, string>();
				tmp[key] = value;
				m_sections[section] = tmp;
				OnEntryChanged();
			}

			return ret;
		}

		protected virtual void OnEntryChanged()
		{
			if (EntryChanged != null)
				EntryChanged(this, EventArgs.Empty);
		}

		public abstract void Save(bool quoted);
	}
}
