/*
 * Maps culture tags and English display names to Cul objects, and orders cultures with one shared
 * comparer. During static initialization, allcis collects every culture that Cul.GetCultures
 * returns for AllCultures into a set sorted by CC.IETF. StringToCul accepts a tag only when the
 * Cul it builds is found in that set. engToCul is filled lazily instead, by the first EngDIspToCul
 * call that finds it empty. CC supplies IETF, display-name and strict orderings, and CulFac builds
 * Cul instances from tags, LCIDs, language/region pairs or CultureInfo.
 */
using System;
using Telvinia;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace Telvinia.Globalization
{
    public static class EXTCul
    {
        #region qqq
        public static string adsfljasdfasdfasd;
        public static string adsfljasdf;



        /// <summary>
        /// Despite the parameter name, the key is a display name, because engToCul is keyed by
        /// DisplayName. The map is built only while empty, so the first call pays for the scan. A
        /// name that is not found yields Cul.InvariantCulture, not null.
        /// </summary>
        public static Cul EngDIspToCul(this string tag)
        {
            if (engToCul.Count == 0)
                addCulsAll();
            if (!engToCul.ContainsKey(tag))
                return Cul.InvariantCulture;
            else
                return engToCul[tag];
        }



        #endregion 
        #region TAGS


        public static string zhCHT = "zh-CHT";
        public static string zhCHS = "zh-CHS";
        public static string zhTW = "zh-TW";
        public static string zhCN = "zh-CN";
        public static string af = "af";
        public static string sq = "sq";
        public static string ar = "ar";
        public static string bg = "bg";
        public static string zh = "zh";
        public static string da = "da";
        public static string de = "de";
        public static string en = "en";
        public static string et = "et";
        public static string fi = "fi";
        public static string fr = "fr";
        public static string gl = "gl";
        public static string el = "el";
        public static string he = "he";
        public static string hi = "hi";
        public static string id = "id";
        /// <summary>
        /// The underscore is there because is is a C# keyword; the value is still "is".
        /// </summary>
        public static string is_ = "is";
        public static string it = "it";
        public static string ja = "ja";
        public static string ca = "ca";
        public static string ko = "ko";
        public static string hr = "hr";
        public static string lv = "lv";
        public static string lt = "lt";
        public static string ms = "ms";
        public static string mk = "mk";
        public static string nl = "nl";
        public static string no = "no";
        public static string fa = "fa";
        public static string pl = "pl";
        public static string pt = "pt";
        public static string ro = "ro";
        public static string ru = "ru";
        public static string sv = "sv";
        public static string sr = "sr";
        public static string sk = "sk";
        public static string sl = "sl";
        public static string es = "es";
        public static string sw = "sw";
        public static string th = "th";
        public static string cs = "cs";
        public static string tr = "tr";
        public static string uk = "uk";
        public static string hu = "hu";
        public static string vi = "vi";
        public static string be = "be";

        #endregion

        #region CIs

        /// <summary>
        /// Builds a set of distinct cultures ordered by the IETF comparer, with every value null. A
        /// culture that compares equal to one already added makes Add throw, and the catch swallows
        /// that, so the first of each equal group is kept.
        /// </summary>
        static SortedDictionary<Cul,object> getallcis() {
            var p = Cul.GetCultures(System.Globalization.CultureTypes.AllCultures);
            var dic=new SortedDictionary<Cul,object>(CC.IETF);
            
            foreach (var item in p)
            {
                try
                {
                    dic.Add(item, null);
                }
                catch(Exception ) {
                
                }
            }
            return dic;
        }

        public static SortedDictionary<Cul, object> allcis = getallcis();

        #endregion
        #region LCIDS
        public static SortedDictionary<string, Cul> tagToCul = new SortedDictionary<string, Cul>();

        #endregion
        #region Disp->CI

           /// <summary>
           /// When two cultures share a display name, addCul overwrites the entry, so the one added
           /// last wins.
           /// </summary>
           public static SortedDictionary<string, Cul> engToCul = new SortedDictionary<string, Cul>();

        #endregion
        /// <summary>
        /// Returns null both when building the Cul throws and when it has no IETF-equal entry in
        /// allcis. Callers therefore get a known culture or null, never an exception.
        /// </summary>
        public static Cul StringToCul(string s)
        {
            try
            {
                var c = CulFac.FromIETF(s);
                if (!allcis.ContainsKey(c))
                    return null;
                else
                    return c;
            }
            catch(Exception ) {
                return null;
            }
        }

        public static List<Cul> StringToCul(List<string> list)
        {
            if (list == null) return null;
            // Unrecognized entries are dropped: three strings, one of them unknown, give a list of
            // two.
            return list.Select(p => StringToCul(p)).Where(p => p != null).ToList();
        }
        #region Helper methods Interior
        static void addCul(string tag)
        {
            addCul(CulFac.FromIETF(tag));
        }
        static void addCul(Cul ci) {
            engToCul[ci.DisplayName] = ci;
        }

        static void addCuls(IEnumerable<Cul> tags)
        {
            foreach (var s in tags)
                addCul(s);
        }
        static void addCuls(IEnumerable<string> tags)
        {
            foreach (var s in tags)
                addCul(s);
        }
        static void addCulsAll()
        {
            // Only NeutralCultures is requested here, unlike allcis, which asks for AllCultures.
            addCuls(Cul.GetCultures(System.Globalization.CultureTypes.NeutralCultures));
        }
        #endregion





    }

    /// <summary>
    /// Implements both IComparer and IEqualityComparer, so one instance can order a
    /// SortedDictionary and also test equality. The private constructor limits it to the three
    /// static instances.
    /// </summary>
    public class CC : IComparer<Cul>, IEqualityComparer<Cul> {
        public enum CulCompareModeEnum { IETF, DisplayName, Strict }

        public static readonly CC IETF = new CC(CulCompareModeEnum.IETF);
        public static readonly CC DISP = new CC(CulCompareModeEnum.DisplayName);
        public static readonly CC STRICT = new CC(CulCompareModeEnum.Strict);

        CulCompareModeEnum Mode { get; set; }

        private CC(CulCompareModeEnum mode = CulCompareModeEnum.IETF)
        {
            Mode = mode;
        }

        public int Compare(Cul c1, Cul c2)
        {
            // Nulls sort first. Two nulls are equal, a null left side returns int.MinValue and a
            // null right side returns int.MaxValue.
            if(ReferenceEquals(c1, null))
                if (ReferenceEquals(c2, null))
                    return 0;
                else
                    return int.MinValue;
            if (ReferenceEquals(c2, null))
                return int.MaxValue;
            switch (Mode)
            {
                case CulCompareModeEnum.IETF:
                    return c1.CompLngReg(c2);
                case CulCompareModeEnum.DisplayName:
                    return String.Compare(c1.DisplayName, c2.DisplayName);
                case CulCompareModeEnum.Strict:
                    return c1.CompStrict(c2);
                default:
                    return 0;
            }
        }

        public bool Equals(Cul x, Cul y)
        {
            var cmp = Compare(x, y);
            return cmp == 0;
        }

        /// <summary>
        /// A constant hash keeps any two cultures that Equals treats as equal in the same bucket,
        /// whatever the mode.
        /// </summary>
        public int GetHashCode(Cul obj)
        {
            return 0;
        }
    }

    public static class CulFac {
        /// <summary>
        /// The pattern is unanchored and can match inside longer text. It takes two or three
        /// lowercase letters, a hyphen, two or three uppercase letters and an optional asterisk,
        /// for example "de-DE*".
        /// </summary>
        public static readonly System.Text.RegularExpressions.Regex TIACul = new System.Text.RegularExpressions.Regex(@"[a-z]{2,3}-[A-Z]{2,3}[*]{0,1}");
        public static Cul FromLng_Reg(int lng, int reg, bool isRef = false)
        {
            return new Cul(Culture.MakeLangID(lng, reg), isRef);
        }

        public static Cul FromLCID(int lcid, bool isRef = false)
        {
            return new Cul(lcid,isRef);
        }

        public static Cul FromIETF(string ietf, bool isRef = false)
        {
            return new Cul(ietf,isRef);
        }

        public static Cul FromIETFRef(string ietfref)
        {
            // A trailing asterisk marks a reference: "de-DE*" gives isRef true and the tag
            // "de-DE". TrimEnd strips every trailing asterisk, so "de-DE**" gives the same tag.
            var isRef = ietfref.EndsWith("*");
            var ietf = ietfref.TrimEnd('*');
            return FromIETF(ietf,isRef);
        }
        public static Cul FromSG(System.Globalization.CultureInfo cul, bool isRef = false)
        {
            return new Cul(cul,isRef);
        }

    }

}
