using System;
using System.Collections.Generic;
using System.Globalization;

namespace Telvinia.Globalization
{
	/// <summary>
	/// Culture helpers shared by all parts: language comparison, neutral cultures and the lookup of
	/// cultures by their (lower-case) display names.
	/// </summary>
	public static class Culture
	{
		/// <summary>
		/// Builds a Windows language id from its language and region parts (the inverse of
		/// Cul.LngID and Cul.RegID).
		/// </summary>
		public static int MakeLangID (int lng, int reg) {
			// The HMI files' headers ("1031(1031) Deutsch") give whole LCIDs: those carry their region already.
			if (lng > 0x3FF)
				return lng;
			return (reg << 10) | lng;
		}

		/// <summary>
		/// True when both cultures have the same language, whatever their regions, e.g. de-DE and de-AT.
		/// </summary>
		public static bool IsSameLanguage (this Cul c1, Cul c2) {
			if (object.ReferenceEquals (c1, null) || object.ReferenceEquals (c2, null))
				return object.ReferenceEquals (c1, c2);
			return c1.CompLng (c2) == 0;
		}

		/// <summary>
		/// The neutral (language only) culture of the given culture.
		/// </summary>
		public static Cul ConvertNeutralCulture (Cul culture) {
			return culture.getNeutral ();
		}

		private static IDictionary<string, string> displaycultures;

		/// <summary>
		/// Lower-case English, native and display names of all cultures (e.g. "german (switzerland)",
		/// "deutsch (schweiz)") mapped to the culture names.
		/// </summary>
		public static IDictionary<string, string> DisplayCultures {
			get {
				if (displaycultures == null) {
					var dic = new Dictionary<string, string> ();
					foreach (CultureInfo ci in CultureInfo.GetCultures (CultureTypes.AllCultures)) {
						if (ci.Name == "")
							continue;
						foreach (string name in new[] { ci.EnglishName, ci.NativeName, ci.DisplayName }) {
							string key = name.ToLowerInvariant ();
							if (!dic.ContainsKey (key))
								dic.Add (key, ci.Name);
						}
					}
					displaycultures = dic;
				}
				return displaycultures;
			}
		}
	}
}
