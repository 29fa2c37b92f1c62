/*
 * The images, icons and the statistics template of the editor (Resources.Properties.Resources).
 * The original art is not part of the sources: every image is a blank placeholder of the size its
 * name gives (24x24 where none), every icon is the system's application icon, and ExportVorlage
 * is an empty workbook with one sheet. ResourceManager serves the same objects by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;

namespace Resources.Properties
{
	/// <summary>
	/// Serves every named image, icon and the template workbook through static properties and
	/// through a ResourceManager; both paths end in Get, which creates each object once and then
	/// hands out the same instance for that name.
	/// </summary>
	public class Resources
	{
		/// <summary>
		/// Name-to-object cache shared by the properties and the ResourceManager, guarded by
		/// locking the dictionary itself. Objects stay in it for the life of the process, so
		/// callers must not dispose or change what they receive, or every later caller gets the
		/// damaged object.
		/// </summary>
		private static readonly Dictionary<string, object> s_cache = new Dictionary<string, object>();
		/// <summary>
		/// Created on first access to ResourceManager and reused afterwards.
		/// </summary>
		private static ResourceManager s_resourcemanager;

		/// <summary>Names served besides the properties (flag images looked up by name).</summary>
		private static readonly string[] s_extranames = { "ImageFlag_de", "ImageFlag_gb", "ImageFlag_us", "ImageFlag_fr", "ImageFlag_es", "ImageFlag_it", "ImageFlag_cn", "ImageFlag_ru" };

		/// <summary>
		/// Lets code that looks resources up by name, such as designer-generated forms, get the
		/// same cached objects as the properties.
		/// </summary>
		public static ResourceManager ResourceManager
		{
			get
			{
				// The check and assignment are not locked; the manager keeps no objects of its
				// own, since everything lives in s_cache.
				if (s_resourcemanager == null)
					s_resourcemanager = new PlaceholderResourceManager();
				return s_resourcemanager;
			}
		}

		/// <summary>
		/// Returns the cached object for the name and creates it on first request; any name gets an
		/// object here, because name filtering happens only in IsKnown.
		/// </summary>
		internal static object Get(string name)
		{
			// Creation runs inside the lock, so two threads asking for the same name at once share
			// one instance.
			lock (s_cache)
			{
				object o;
				if (!s_cache.TryGetValue(name, out o))
				{
					// Create picks the kind of object from the name alone.
					o = Create(name);
					s_cache[name] = o;
				}
				return o;
			}
		}

		/// <summary>
		/// Chooses the object from the name: ExportVorlage gives workbook bytes, names starting
		/// with Icon give an icon, ImageTELogo a 384x64 bitmap, and every other name a square
		/// bitmap sized from a size marker in the name.
		/// </summary>
		private static object Create(string name)
		{
			if (name == "ExportVorlage")
			{
				// OfficeOpenXml builds the package in memory; nothing is written to disk.
				using (OfficeOpenXml.ExcelPackage package = new OfficeOpenXml.ExcelPackage())
				{
					package.Workbook.Worksheets.Add("Statistik");
					// The returned byte array is shared through the cache, so a caller that wants
					// to change the workbook should copy the bytes first.
					return package.GetAsByteArray();
				}
			}
			// Example: IconApplication and IconWindowExpanded both match; each name gets its own
			// clone of the system icon, made once and cached.
			if (name.StartsWith("Icon"))
				return (Icon)SystemIcons.Application.Clone();
			// Exact match only: ImageTELogo32x32 does not match and falls through to the size
			// rules, giving 32x32.
			if (name == "ImageTELogo")
				return new Bitmap(384, 64);
			// Default for names without a known marker, e.g. ImageDelete24x24 and filter_uppercase
			// both give 24x24.
			int size = 24;
			// Markers are tested in the order 16x16, 32x32, 12x12, so a name with two markers gets
			// the first that matches in that order. Example: ImageCopy16x16 gives 16x16.
			if (name.Contains("16x16"))
				size = 16;
			else if (name.Contains("32x32"))
				size = 32;
			else if (name.Contains("12x12"))
				size = 12;
			// A new bitmap of the chosen size in the default 32-bit ARGB format, with every pixel
			// transparent.
			return new Bitmap(size, size);
		}

		/// <summary>
		/// Decides which names the ResourceManager answers: the flag names in s_extranames, any
		/// name starting with CustomFlagIcon or Icon, and the name of any public property of this
		/// class.
		/// </summary>
		private static bool IsKnown(string name)
		{
			// Prefix matches accept names without a property, e.g. CustomFlagIcon_007__full_24x24
			// is served although no such property exists.
			if (Array.IndexOf(s_extranames, name) >= 0 || name.StartsWith("CustomFlagIcon") || name.StartsWith("Icon"))
				return true;
			// Type.GetProperty without binding flags finds public instance and static properties
			// and matches case-sensitively, so imageflag_de is unknown while ImageFlag_de is
			// known.
			return typeof(Resources).GetProperty(name) != null;
		}

		/// <summary>
		/// ResourceManager subclass that reads no resource files and answers from IsKnown and Get;
		/// culture arguments are ignored throughout.
		/// </summary>
		private class PlaceholderResourceManager : ResourceManager
		{
			/// <summary>
			/// Unknown names give null, the same result a ResourceManager gives for a missing
			/// object.
			/// </summary>
			public override object GetObject(string name, CultureInfo culture)
			{
				return IsKnown(name) ? Get(name) : null;
			}

			/// <summary>
			/// Forwards with a null culture, which the override ignores.
			/// </summary>
			public override object GetObject(string name)
			{
				return GetObject(name, null);
			}

			/// <summary>
			/// No strings are served; every string lookup gives null.
			/// </summary>
			public override string GetString(string name, CultureInfo culture)
			{
				return null;
			}

			/// <summary>
			/// Builds a fresh ResourceSet on every call from every public property name except
			/// ResourceManager plus the extra flag names; the values are the cached instances, and
			/// createIfNotExists and tryParents have no effect.
			/// </summary>
			public override ResourceSet GetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
			{
				Hashtable table = new Hashtable();
				// Calling Get for each property means the first call creates every image, icon and
				// the workbook at once.
				foreach (System.Reflection.PropertyInfo p in typeof(Resources).GetProperties())
				{
					// Skipped because its value is the manager, not a resource.
					if (p.Name != "ResourceManager")
						table[p.Name] = Get(p.Name);
				}
				// Adds the flag names that have no property; ImageFlag_de is both, and the second
				// assignment overwrites the same key with the same object.
				foreach (string name in s_extranames)
					table[name] = Get(name);
				// ResourceSet reads all entries from the reader while it is constructed.
				return new ResourceSet(new TableReader(table));
			}
		}

		/// <summary>
		/// Minimal reader over a prepared Hashtable, so a ResourceSet can be built without a
		/// resource stream; Close and Dispose have nothing to release.
		/// </summary>
		private class TableReader : IResourceReader
		{
			private Hashtable m_table;
			public TableReader(Hashtable table) { m_table = table; }
			public void Close() { }
			public void Dispose() { }
			public IDictionaryEnumerator GetEnumerator() { return m_table.GetEnumerator(); }
			IEnumerator IEnumerable.GetEnumerator() { return m_table.GetEnumerator(); }
		}

		/// <summary>
		/// Each property casts the cached object; the cast succeeds because Create returns byte[],
		/// Icon or Bitmap according to the name.
		/// </summary>
		public static byte[] ExportVorlage { get { return (byte[])Get("ExportVorlage"); } }
		public static Icon IconApplication { get { return (Icon)Get("IconApplication"); } }
		public static Icon IconWindowExpanded { get { return (Icon)Get("IconWindowExpanded"); } }
		public static Icon IconWindowTerminology { get { return (Icon)Get("IconWindowTerminology"); } }
		public static Bitmap CustomFlagIcon_000__full_24x24 { get { return (Bitmap)Get("CustomFlagIcon_000__full_24x24"); } }
		public static Bitmap CustomFlagIcon_000__strk_24x24 { get { return (Bitmap)Get("CustomFlagIcon_000__strk_24x24"); } }
		public static Bitmap CustomFlagIcon_001__full_24x24 { get { return (Bitmap)Get("CustomFlagIcon_001__full_24x24"); } }
		public static Bitmap CustomFlagIcon_001__strk_24x24 { get { return (Bitmap)Get("CustomFlagIcon_001__strk_24x24"); } }
		public static Bitmap CustomFlagIcon_002__full_24x24 { get { return (Bitmap)Get("CustomFlagIcon_002__full_24x24"); } }
		public static Bitmap CustomFlagIcon_002__strk_24x24 { get { return (Bitmap)Get("CustomFlagIcon_002__strk_24x24"); } }
		public static Bitmap CustomFlagIcon_003__full_24x24 { get { return (Bitmap)Get("CustomFlagIcon_003__full_24x24"); } }
		public static Bitmap CustomFlagIcon_003__strk_24x24 { get { return (Bitmap)Get("CustomFlagIcon_003__strk_24x24"); } }
		public static Bitmap CustomFlagIcon_004__full_24x24 { get { return (Bitmap)Get("CustomFlagIcon_004__full_24x24"); } }
		public static Bitmap CustomFlagIcon_004__strk_24x24 { get { return (Bitmap)Get("CustomFlagIcon_004__strk_24x24"); } }
		public static Bitmap CustomFlagIcon_005__full_24x24 { get { return (Bitmap)Get("CustomFlagIcon_005__full_24x24"); } }
		public static Bitmap CustomFlagIcon_005__strk_24x24 { get { return (Bitmap)Get("CustomFlagIcon_005__strk_24x24"); } }
		public static Bitmap CustomFlagIcon_full_24x24 { get { return (Bitmap)Get("CustomFlagIcon_full_24x24"); } }
		public static Bitmap EditState_Approved { get { return (Bitmap)Get("EditState_Approved"); } }
		public static Bitmap EditState_Edited { get { return (Bitmap)Get("EditState_Edited"); } }
		public static Bitmap EditState_NeedsCorrection { get { return (Bitmap)Get("EditState_NeedsCorrection"); } }
		public static Bitmap EditState_NotEdited { get { return (Bitmap)Get("EditState_NotEdited"); } }
		public static Bitmap EditState_Question { get { return (Bitmap)Get("EditState_Question"); } }
		public static Bitmap EditState_Translated { get { return (Bitmap)Get("EditState_Translated"); } }
		public static Bitmap ImageCopy16x16 { get { return (Bitmap)Get("ImageCopy16x16"); } }
		public static Bitmap ImageCopy24x24 { get { return (Bitmap)Get("ImageCopy24x24"); } }
		public static Bitmap ImageCut16x16 { get { return (Bitmap)Get("ImageCut16x16"); } }
		public static Bitmap ImageCut24x24 { get { return (Bitmap)Get("ImageCut24x24"); } }
		public static Bitmap ImageDBNew24x24 { get { return (Bitmap)Get("ImageDBNew24x24"); } }
		public static Bitmap ImageDBOpen24x24 { get { return (Bitmap)Get("ImageDBOpen24x24"); } }
		public static Bitmap ImageDelete24x24 { get { return (Bitmap)Get("ImageDelete24x24"); } }
		public static Bitmap ImageDeleteFilter24x24 { get { return (Bitmap)Get("ImageDeleteFilter24x24"); } }
		public static Bitmap ImageDocOpen24x24 { get { return (Bitmap)Get("ImageDocOpen24x24"); } }
		public static Bitmap ImageFlag_de { get { return (Bitmap)Get("ImageFlag_de"); } }
		public static Bitmap ImageHelp24x24 { get { return (Bitmap)Get("ImageHelp24x24"); } }
		public static Bitmap ImagePaste16x16 { get { return (Bitmap)Get("ImagePaste16x16"); } }
		public static Bitmap ImagePaste24x24 { get { return (Bitmap)Get("ImagePaste24x24"); } }
		public static Bitmap ImagePreview24x24 { get { return (Bitmap)Get("ImagePreview24x24"); } }
		public static Bitmap ImagePrint24x24 { get { return (Bitmap)Get("ImagePrint24x24"); } }
		public static Bitmap ImageRedo24x24 { get { return (Bitmap)Get("ImageRedo24x24"); } }
		public static Bitmap ImageSave24x24 { get { return (Bitmap)Get("ImageSave24x24"); } }
		public static Bitmap ImageSearch24x24 { get { return (Bitmap)Get("ImageSearch24x24"); } }
		public static Bitmap ImageTELogo { get { return (Bitmap)Get("ImageTELogo"); } }
		public static Bitmap ImageTELogo32x32 { get { return (Bitmap)Get("ImageTELogo32x32"); } }
		public static Bitmap ImageUndo24x24 { get { return (Bitmap)Get("ImageUndo24x24"); } }
		public static Bitmap ImageWindowExpand24x24 { get { return (Bitmap)Get("ImageWindowExpand24x24"); } }
		public static Bitmap edit_text_autotranslation_24 { get { return (Bitmap)Get("edit_text_autotranslation_24"); } }
		public static Bitmap edit_text_copysourcetotarget_24 { get { return (Bitmap)Get("edit_text_copysourcetotarget_24"); } }
		public static Bitmap edit_text_deletetarget_24 { get { return (Bitmap)Get("edit_text_deletetarget_24"); } }
		public static Bitmap filter_text_24 { get { return (Bitmap)Get("filter_text_24"); } }
		public static Bitmap filter_uppercase { get { return (Bitmap)Get("filter_uppercase"); } }
		public static Bitmap fmt_asian_ascii { get { return (Bitmap)Get("fmt_asian_ascii"); } }
		public static Bitmap fmt_change_case { get { return (Bitmap)Get("fmt_change_case"); } }
		public static Bitmap fmt_change_lowercase { get { return (Bitmap)Get("fmt_change_lowercase"); } }
		public static Bitmap fmt_change_uppercase { get { return (Bitmap)Get("fmt_change_uppercase"); } }
		public static Bitmap fmt_change_wordupper { get { return (Bitmap)Get("fmt_change_wordupper"); } }
		public static Bitmap fmt_katakana_fullwidth { get { return (Bitmap)Get("fmt_katakana_fullwidth"); } }
		public static Bitmap fmt_katakana_halfwidth { get { return (Bitmap)Get("fmt_katakana_halfwidth"); } }
		public static Bitmap menu_only_space { get { return (Bitmap)Get("menu_only_space"); } }
		public static Bitmap qs_filter_different_line_number { get { return (Bitmap)Get("qs_filter_different_line_number"); } }
		public static Bitmap qs_filter_digit { get { return (Bitmap)Get("qs_filter_digit"); } }
		public static Bitmap qs_filter_identität { get { return (Bitmap)Get("qs_filter_identität"); } }
		public static Bitmap qs_filter_sign { get { return (Bitmap)Get("qs_filter_sign"); } }
		public static Bitmap qs_filter_similarity { get { return (Bitmap)Get("qs_filter_similarity"); } }
		public static Bitmap qs_filter_term_benutzt { get { return (Bitmap)Get("qs_filter_term_benutzt"); } }
		public static Bitmap qs_filter_term_nicht_benutzt { get { return (Bitmap)Get("qs_filter_term_nicht_benutzt"); } }
		public static Bitmap qs_filter_term_ohne { get { return (Bitmap)Get("qs_filter_term_ohne"); } }
		public static Bitmap qs_filter_textlänge { get { return (Bitmap)Get("qs_filter_textlänge"); } }
		public static Bitmap qs_filter_tm_benutzt { get { return (Bitmap)Get("qs_filter_tm_benutzt"); } }
		public static Bitmap qs_filter_tm_multiple_übersetzungen { get { return (Bitmap)Get("qs_filter_tm_multiple_übersetzungen"); } }
		public static Bitmap qs_filter_tm_nicht_benutzt { get { return (Bitmap)Get("qs_filter_tm_nicht_benutzt"); } }
		public static Bitmap qs_filter_xml_format { get { return (Bitmap)Get("qs_filter_xml_format"); } }
		public static Bitmap term_unwort { get { return (Bitmap)Get("term_unwort"); } }
		public static Bitmap win_detail_translation_context_tm { get { return (Bitmap)Get("win_detail_translation_context_tm"); } }
		public static Bitmap win_translation_context { get { return (Bitmap)Get("win_translation_context"); } }
		public static Bitmap win_translation_context_tm { get { return (Bitmap)Get("win_translation_context_tm"); } }
		public static Bitmap win_translation_tm { get { return (Bitmap)Get("win_translation_tm"); } }
		public static Bitmap window_auto_translation_24 { get { return (Bitmap)Get("window_auto_translation_24"); } }
		public static Bitmap window_compressioninfo_24 { get { return (Bitmap)Get("window_compressioninfo_24"); } }
		public static Bitmap window_contextinformation_24 { get { return (Bitmap)Get("window_contextinformation_24"); } }
		public static Bitmap window_contextlinks_24 { get { return (Bitmap)Get("window_contextlinks_24"); } }
		public static Bitmap window_messages_24 { get { return (Bitmap)Get("window_messages_24"); } }
		public static Bitmap window_term_24 { get { return (Bitmap)Get("window_term_24"); } }
		public static Bitmap window_tm_24 { get { return (Bitmap)Get("window_tm_24"); } }
		public static Bitmap window_versionhistory_24 { get { return (Bitmap)Get("window_versionhistory_24"); } }
	}
}
