/*
 * Wraps a .NET CultureInfo in a Cul that also carries a reference flag, which adds a "*" suffix to
 * Name and DisplayName, so one culture can exist both as a real entry and as a fallback. The
 * constructors store the CultureInfo and flag, then init splits the LCID and name into language
 * and region parts. Comparisons use those parts, with the flag deciding last. Further Cul
 * instances are obtained through CulFac. Two static tables drive font choice per culture and flag
 * codes for languages.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Telvinia.Globalization;

namespace Telvinia.Globalization
{
	/// <summary>
	/// Implements culture support per instance, instead of using the threads current culture
	/// </summary>
	public sealed class Cul :
		IComparable<Cul>, IComparable, IEquatable<Cul>
	{
		/// <summary>
		/// Gets a font suitable for this culture (e.g. Chinese, Arabic, Thai),
		/// falling back to general Unicode fonts if none of the preferred fonts is installed.
		/// </summary>
		/// <value>The lookup font.</value>
		public Font LookupFont {
			// Tries each preferred font for this culture in order, then general Unicode fonts.
			// GDI+ silently substitutes a default family when a font is not installed, so
			// comparing Font.Name with the requested name shows whether the font really exists.
			get {
				if (FONTDIC.ContainsKey (this)) {
					foreach (string fname in FONTDIC[this]) {
						var f = new Font (fname, 11);
						if (f.Name == fname)
							return f;
					}
				}
				foreach (string fname in new string[3] { "Arial Unicode MS", "Arial", "Microsoft Sans Serif" }) {
                    var f = new Font(fname, 11);
                    if (f.Name == fname)
                        return f;
				}
				// Reached only when none of the three fallbacks matched by name.
				return new Font ("Microsoft Sans Serif", 11);
			}
		}

		/// <summary>
		/// Which flag has the region?
		/// </summary>
		/// <value>The flag string.</value>
		public string FlagStr {
			// Returns the region part in lower case, e.g. "de-AT" gives "at". A language-only name
			// uses FLAGDIC, so "en" gives "gb" and "fr" gives "fr".
			get {
				string[] parts = Name.Split (new[]{ '-' });
				string lng = parts[0].ToLowerInvariant ();
				if (parts.Length == 1) {
					if (FLAGDIC.ContainsKey (lng)) {
						return FLAGDIC[lng];
					}
					return lng;
				}
				return parts[1].ToLowerInvariant ();
			}
		}

		/// <summary>
		/// Indicates whether the culture is written right to left.
		/// </summary>
		/// <value><c>true</c> if uses a right-to-left script; otherwise, <c>false</c>.</value>
		public bool UsesRTLScript {
			get {
				return TextInfo.IsRightToLeft;
			}
		}

		/// <summary>
		/// The region code of the current language tag.
		/// Used to distinguish between US and GB English, etc.
		/// </summary>
		public int RegID { get; private set; }
		/// <summary>
		/// The language code only of the lanuage tag
		/// </summary>
		public int LngID { get; private set; }
		/// <summary>
		/// The region string only, W/O the language string(use Name for the whole string)
		/// </summary>
		public string RegStr { get; private set; }
		/// <summary>
		/// The language string only, W/O the region string(use Name for the whole string)
		/// </summary>
		public string LngStr { get; private set; }

		/// <summary>
		/// Convenience property returning the neutral culture of this culture.
		/// </summary>
		/// <value>The neutral culture.</value>
		public Cul ConvertNeutralCulture {
			get {
				return Culture.ConvertNeutralCulture (this);
			}
		}

		/// <summary>
		/// Try to map  this culture to a culture which is present in the current system.
		/// </summary>
		/// <returns>The safe culture.</returns>
		public Cul CreateSafeCulture {
			// Rebuilds the culture through CulFac from its IETF tag and keeps the reference flag.
			get {
				return CulFac.FromIETF (IetfLanguageTag, isRef);
			}
		}
        
		/// <summary>
		/// Check if the culture is CJK
		/// </summary>
		public bool IsCJK {
			// Builds three fresh comparison cultures on every call and matches by language only,
			// so e.g. zh-TW or ja also count.
			get {
				return Culture.IsSameLanguage (this, CulFac.FromIETF ("zh-CN", false)) ||
				Culture.IsSameLanguage (this, CulFac.FromIETF ("ko-KR", false)) ||
				Culture.IsSameLanguage (this, CulFac.FromIETF ("ja-JP", false));
			}
		}
        
		/// <summary>
		/// Gets a value indicating whether this instance is an Arabic culture (ar- or ar).
		/// </summary>
		/// <value><c>true</c> if this instance is an arabic culture; otherwise, <c>false</c>.</value>
		public bool IsArabicCulture {
			get {
				return Name.StartsWith ("ar-") || Name == "ar";
			}
		}
        
		/// <summary>
		/// A null culture yields a null name. Otherwise the column name and culture name are joined
		/// with "|", e.g. "Title" and de-DE give "Title|de-DE". Because Name carries the reference
		/// suffix, a reference culture gives "Title|de-DE*", a separate column.
		/// </summary>
		private static string GetCultureColumnName (string column, Cul culture) {
			return (culture == null
				? null
				: column + "|" + culture.Name);
		}

		/// <summary>
		/// Returns a DataColumn name for the string column, specific to this culture.
		/// </summary>
		/// <param name="col">origianl datacolumn name without all the culture stuff</param>
		public string GetColName (string col) {
			// Passes this, so the result is never null here.
			return GetCultureColumnName (col, this);
		}
        
		/// <summary>
		/// Returns the name of the text column specific to this culture.
		/// </summary>
		public string ColNameText {
			get {
				// Built the same way as GetColName with a fixed "txt" column, e.g. "txt|de-DE".
				return "txt|" + Name;
			}
		}

		/// <summary>
		/// Suffix marking a reference culture ("*"), empty otherwise.
		/// </summary>
		public string refTag {
			get {
				return (isRef
					? "*"
					: "");
			}
		}

		internal CultureInfo cul { get; private set; }

		/// <summary>
		/// new CultureInfo throws CultureNotFoundException for an unknown LCID or name, so no Cul
		/// is created for it.
		/// </summary>
		internal Cul (int lcid, bool isRef) : this(new CultureInfo (lcid), isRef) {
		}

		internal Cul (string s, bool isRef) : this(new CultureInfo (s), isRef) {
		}

		internal Cul (CultureInfo cul, bool isRef) {
			this.cul = cul;
			// isRef must be set before init, because init reads Name, which appends refTag.
			this.isRef = isRef;
			init ();
		}

		/// <summary>
		/// Return the same culture without the reference flag
		/// </summary>
		public Cul unRefered {
			// A non-reference culture returns itself. A reference culture gets a new non-reference
			// instance built from its IETF tag.
			get {
				return (isRef
					? CulFac.FromIETF (IetfLanguageTag.Trim (new[] { '*' }), false)
					: this);
			}
		}

		/// <summary>
		/// Reference Flag, to indicate the culture is part of the database tree or only a fallback 
		/// for users without the culture installed.
		/// </summary>
		public bool isRef { get; private set; }

		private void init () {
			// Splits the Windows LCID into its low 10 bits (language) and the rest (region). For
			// en-US, 0x0409 gives LngID 9 and RegID 1. For en-GB, 0x0809 gives LngID 9 and RegID
			// 2.
			LngID = LCID & 0x3FF;
			RegID = LCID >> 10;
			Culture.MakeLangID (LngID, RegID);
			LngStr = Name.Split (new[]{ '-' })[0];
			// A name without "-" has no region, so RegStr stays null.
			RegStr = (Name.Contains('-') ? Name.Split (new[]{ '-' })[1] : null);
		}

		/// <summary>
		/// ONLY the language specified is returned instead of the culture, used
		/// mostly to deal with Datenbank cultures, which often have sub-cultures
		/// </summary>
		/// <returns>The neutral.</returns>
		public Cul getNeutral () {
			// A specific culture is replaced by its parent through CulFac, keeping the reference
			// flag.
			return (cul.IsNeutralCulture
				? this
				: CulFac.FromSG ( cul.Parent, isRef) );
		}

		#region mapped method and properties
		public Cul Parent {
			get {
				return CulFac.FromSG ( cul.Parent, isRef);
			}
		}

		public int LCID {
			get {
				return cul.LCID;
			}
		}

		public string IetfLanguageTag {
			get {
				return cul.IetfLanguageTag;
			}
		}
            
		public string Name {
			get {
				// The suffix makes a reference culture's name differ from the plain culture, e.g.
				// "de-DE*".
				return cul.Name + refTag;
			}
		}

		public string DisplayName {
			get {
				return cul.DisplayName + refTag;
			}
		}

		public TextInfo TextInfo {
			get {
				return cul.TextInfo;
			}
		}

		public bool IsNeutralCulture {
			get {
				return cul.IsNeutralCulture;
			}
		}

		public string NativeName {
			get {
				return cul.NativeName;
			}
		}

		public string EnglishName {
			get {
				return cul.EnglishName;
			}
		}

		public string ThreeLetterISOLanguageName {
			get {
				return cul.ThreeLetterISOLanguageName;
			}
		}

		public string TwoLetterISOLanguageName {
			get {
				return cul.TwoLetterISOLanguageName;
			}
		}

		public string ThreeLetterWindowsLanguageName {
			get {
				return cul.ThreeLetterWindowsLanguageName;
			}
		}

		public static Cul CurrentCulture {
			get {
				// Wraps the thread's current culture at each call and is never a reference
				// culture.
				return CulFac.FromSG (System.Globalization.CultureInfo.CurrentCulture, false);
			}
		}
            
		public NumberFormatInfo NumberFormat {
			get {
				return cul.NumberFormat;
			}
		}

		public static Cul[] GetCultures (CultureTypes ct) {
			// Every system culture is wrapped as non-reference.
			return System.Globalization.CultureInfo.GetCultures (ct).Select (p => CulFac.FromSG (p, false)).ToArray ();
		}
		#endregion
            
		#region Overrides for safety
		public override string ToString () {
			return Name;
		}
        
		private void checkType (object obj) {
			// A raw CultureInfo gets its own message. Any other non-Cul argument also throws
			// rather than comparing unequal.
			if (obj is CultureInfo)
				throw new DeveloperException ("Invalid arument of type CultureInfo, expect Cul.");
			if (!(obj is Cul))
				throw new DeveloperException ("Invalid arument of type " + obj.GetType () + ", expect Cul.");
		}

		public override int GetHashCode () {
			// The hash uses only the wrapped CultureInfo, so reference and non-reference forms of
			// one culture share a hash code.
			return cul.GetHashCode ();
		}

		public override bool Equals (object obj) {
			// null and DBNull.Value give false before the type check, so data row values can be
			// compared without throwing.
			if (object.ReferenceEquals (obj, null) ||
				object.ReferenceEquals (obj, System.DBNull.Value))
				return false;
			checkType (obj);
			return Equals (obj as Cul);
		}

		public bool Equals (Cul other) {
			// Equality is defined as CompareTo giving zero, keeping Equals and ordering
			// consistent.
			return CompareTo (other) == 0;
		}

		public int CompareTo (object obj) {
			checkType (obj);
			return CompareTo (obj as Cul);
		}

		public int CompareTo (Cul other) {
			return CC.STRICT.Compare (this, other);
		}

		public static bool operator == (Cul c1, Cul c2) {
			// Goes through CC.STRICT directly rather than through Equals(object), so no type check
			// happens here.
			return CC.STRICT.Equals (c1, c2);
		}

		public static bool operator != (Cul c1, Cul c2) {
			return !(c1 == c2);
		}
		#endregion

		#region Custom compares
		public int CompLng (Cul c) {
			// Subtraction cannot overflow because LngID is at most 1023.
			return LngID - c.LngID;
		}

		public int CompLngReg (Cul c) {
			// Orders by language, then region. en-US against en-GB gives 0, then 1 − 2 = −1, so
			// en-US sorts first.
			int cmp = LngID - c.LngID;
			return (cmp != 0
				? cmp
				: RegID - c.RegID);
		}

		public int CompStrict (Cul c) {
			// Like CompLngReg, with the reference flag as a final tie-break where false sorts
			// before true. A plain culture therefore precedes its reference form.
			int px = LngID - c.LngID;
			if (px != 0)
				return px;
			px = RegID - c.RegID;
			if (px != 0)
				return px;
			return isRef.CompareTo(c.isRef);
		}
		#endregion
        
		#region internal data
		/// <summary>
		/// Preferred fonts per culture.
		/// </summary>
		private static System.Collections.Generic.SortedDictionary<Cul, System.Collections.Generic.List<string>> FONTDIC =
			new System.Collections.Generic.SortedDictionary<Cul,
			                                                System.Collections.Generic.List<string>>(CC.IETF) {
			{
				// Each key is built with CulFac during static initialization, and keys are looked
				// up with the CC.IETF comparer given to this dictionary.
				CulFac.FromIETF ("ar", false),
				new System.Collections.Generic.List<string> {
					"Simplified Arabic",
					"Arial Unicode MS"
				}
			},
			{
				CulFac.FromIETF ("kk-KZ", false),
				new System.Collections.Generic.List<string> {
					"Tahoma"
				}
			},
			{
				CulFac.FromIETF ("ko-KR", false),
				new System.Collections.Generic.List<string> {
					"Arial Unicode MS"
				}
			},
			{
				CulFac.FromIETF ("th-TH", false),
				new System.Collections.Generic.List<string> {
					"Verdana",
					"Arial Unicode MS"
				}
			},
			{
				CulFac.FromIETF ("zh-CHT", false),
				new System.Collections.Generic.List<string> {
					"MingLiU"
				}
			},
			{
				CulFac.FromIETF ("zh-CHS", false),
				new System.Collections.Generic.List<string> {
					"MS Song",
					"SimSun",
					"Arial Unicode MS"
				}
			},
			{
				CulFac.FromIETF ("zh-CN", false),
				new System.Collections.Generic.List<string> {
					"MS Song",
					"SimSun",
					"Arial Unicode MS"
				}
			},
			{
				CulFac.FromIETF ("zh-MO", false),
				new System.Collections.Generic.List<string> {
					"MingLiU"
				}
			},
			{
				CulFac.FromIETF ("zh-SG", false),
				new System.Collections.Generic.List<string> {
					"MS Song",
					"SimSun",
					"Arial Unicode MS"
				}
			},
			{
				CulFac.FromIETF ("zh-TW", false),
				new System.Collections.Generic.List<string> {
					"MingLiU"
				}
			},
			{
				CulFac.FromIETF ("zh-HK", false),
				new System.Collections.Generic.List<string> {
					"MingLiU"
				}
			}
		};

		/// <summary>
		/// Mapping language to flag if different, else language
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<string, string> FLAGDIC = new System.Collections.Generic.Dictionary<string, string> {
			{ "en", "gb" }
		};

		/// <summary>
		/// Static initializers run in textual order, so FONTDIC and FLAGDIC already exist when this
		/// wrapper is built.
		/// </summary>
		public static readonly Cul InvariantCulture = CulFac.FromSG (System.Globalization.CultureInfo.InvariantCulture, false);
		#endregion
	}
}
