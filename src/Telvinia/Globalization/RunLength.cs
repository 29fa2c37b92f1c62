/*
 * Estimates how long a translated text runs compared with its source language, and maps cultures
 * to lists of code page objects. RunLength keeps a table of measured length ratios for each
 * culture. It stretches ratios above 1 so that ru-RU comes out at 1.5, then divides the target
 * ratio by the source ratio to get a whole-number percentage. CultureMap looks up code page enum
 * values for a culture and resolves them through the shared CodePageCollection. That collection
 * builds its page list once from CodePages.pages2 and indexes it by each enum's integer value.
 */
using System;

using System.Collections.Generic;
using System.Linq;

namespace Telvinia.Globalization
{
    /// <summary>
    /// calculation based large amount of data collected from many systems.
    /// </summary>
    public class RunLength
    {
        /// <summary>
        /// It is attempt to calculate a correction to limit the runtime difference between leanguages, because the
        /// the auery complexit is dependend on the runlenth inverse proportional and we have to take into account LOC effort an another side
        /// of the house.
        /// </summary>
        private static double calcFaktor()
        {
            // The correction stretches each ratio's excess above 1 so that ru-RU's table value
            // becomes exactly 1.5 in getRunLength. With 1.1092878255887926 the factor is 0.5 /
            // 0.1092878… ≈ 4.575.
            double faktorLargest = 0.5;
            var russian = CulFac.FromIETF("ru-RU", false);
            // This uses the dictionary indexer, so ru-RU must stay in the table; without it the
            // lookup throws during static initialization.
            var russianRunLength = CultureToRunlength[russian];

            return faktorLargest / (russianRunLength - 1);
        }

        private const double FallBackRunLength = 1.15;
        private const double theoreticalRunlengthRussia = 1.5;


        private static Dictionary<Cul, double> CultureToRunlength = new Dictionary<Cul, double>()
        {
{ CulFac.FromIETF("fr-FR", false),1.1189174559030277},
{ CulFac.FromIETF("es-ES", false),1.0358453547246076},
{ CulFac.FromIETF("cs-CZ", false),1.0021003264201571},
{ CulFac.FromIETF("tr-TR", false),0.9944649560216717},
{ CulFac.FromIETF("ru", false),1.1440018854584022},
{ CulFac.FromIETF("es-CO", false),0.9672642868576917},
{ CulFac.FromIETF("pt-PT", false),1.111222697808306},
{ CulFac.FromIETF("el-GR", false),1.1903902096499146},
{ CulFac.FromIETF("zh-TW", false),0.5574068977198146},
{ CulFac.FromIETF("nl", false),1.0469381281511905},
{ CulFac.FromIETF("fr-CH", false),1.1866117216117216},
{ CulFac.FromIETF("nl-NL", false),1.0157101414343144},
{ CulFac.FromIETF("nl-BE", false),1.0143707657565182},
{ CulFac.FromIETF("sl-SI", false),1.0743316031730488},
{ CulFac.FromIETF("hi-IN", false),1.0073221757322175},
{ CulFac.FromIETF("el", false),1.1748010330469616},
{ CulFac.FromIETF("ja-JP", false),0.5673128499741827},
{ CulFac.FromIETF("pl-PL", false),1.0769848177978363},
{ CulFac.FromIETF("da-DK", false),0.9215701336610846},
{ CulFac.FromIETF("sv-SE", false),0.9429545828083055},
{ CulFac.FromIETF("it-IT", false),1.0945411227825843},
{ CulFac.FromIETF("kk-KZ", false),1.278772378516624},
{ CulFac.FromIETF("ko-KR", false),0.5396477629877693},
{ CulFac.FromIETF("sk-SK", false),1.0131963292629464},
{ CulFac.FromIETF("en-GB", false),0.9783400849078004},
{ CulFac.FromIETF("es-CL", false),1.0035804187057333},
{ CulFac.FromIETF("de-DE", false),0.9919019635946682},
{ CulFac.FromIETF("es-PE", false),1.0190501403081484},
{ CulFac.FromIETF("pt-BR", false),1.1437097182310914},
{ CulFac.FromIETF("tr", false),1.0853310312769773},
{ CulFac.FromIETF("bg-BG", false),1.1141308855649865},
{ CulFac.FromIETF("uk-UA", false),1.0071821658427385},
{ CulFac.FromIETF("nb-NO", false),0.9607390300230947},
{ CulFac.FromIETF("ru-RU", false),1.1092878255887926},
{ CulFac.FromIETF("hr-HR", false),1.0544385350456178},
{ CulFac.FromIETF("ro-RO", false),1.1324957715686925},
{ CulFac.FromIETF("be-BY", false),1.1897240546316084},
{ CulFac.FromIETF("ar-EG", false),0.9962894248608535},
{ CulFac.FromIETF("en-US", false),0.9769257851320697},
{ CulFac.FromIETF("hu-HU", false),1.017808090466426},
{ CulFac.FromIETF("es-MX", false),1.0957479203288718},
{ CulFac.FromIETF("zh-CN", false),0.43271373166895927},
{ CulFac.FromIETF("fa-IR", false),0.9328703703703703},
};



        /// <summary>
        /// Static initializers run in textual order, so this field must stay below
        /// CultureToRunlength, which calcFaktor reads.
        /// </summary>
        private static double adjustFactor = calcFaktor();

        private static double getRunLength(Cul ci)
        {
            // Any tag starting with "de" returns exactly 1 before the table is looked up, and no
            // scaling is applied.
            if (ci.IetfLanguageTag.StartsWith("de")) return 1;
            // Cultures not found in the table, matched by Cul's equality, get 1.15, which scaling
            // turns into about 1.686.
            var result = FallBackRunLength;
            if (CultureToRunlength.ContainsKey(ci))
                result = CultureToRunlength[ci];

            // Only ratios above 1 are stretched; shorter-running languages such as zh-CN (0.4327)
            // pass through unchanged.
            if (result > 1.0)
            {
                result = ((result - 1) * adjustFactor) + 1;
            }

            return result;
        }


        /// <summary>
        /// calculate the scaling factor from crudly measured distributed databases compared to the theoretical value
        /// </summary>
        /// <param name="cisource">original textlength</param>
        /// <param name="citarget">theretical target lengnth</param>
        /// <returns>value in percent, 100 means the same length</returns>
        /// <remarks>
        /// this is sentence based.
        /// </remarks>
        public static double getRunLengthPercent(Cul cisource, Cul citarget)
        {
            // The quotient is truncated to an int and then returned as a double. For example,
            // en-US to ru-RU gives 1.5 / 0.97693 × 100 ≈ 153.5, which is returned as 153.
            return (int)(getRunLength(citarget) / getRunLength(cisource) * 100);
        }

    }

    public class CultureMap
    {
        /// <summary>
        /// The single entry maps the culture built from LCID 10 to the iso code page.
        /// </summary>
        readonly static Dictionary<System.Globalization.CultureInfo, List<CodePageEnum>> mapEnum = new Dictionary<System.Globalization.CultureInfo, List<CodePageEnum>>()
       {
           {new System.Globalization.CultureInfo(10), new List<CodePageEnum>()  {CodePageEnum.iso}},
       };


        List<CodePage> CulToPages(System.Globalization.CultureInfo ci)
       {
           // A culture missing from mapEnum makes the indexer throw KeyNotFoundException.
           return CodePageCollection.Singleton.EnumToPage(mapEnum[ci]);
       }

    }

    /// <summary>
    /// Each value is used as a position in CodePageCollection's page list, so the values must match
    /// the order in which the pages are created.
    /// </summary>
    public enum CodePageEnum:int
    {
        iso = 0,
    }

    public class CodePageCollection
    {
        static CodePageCollection enstance;

        /// <summary>
        /// The instance is created on first access and reused on every later access.
        /// </summary>
        public static CodePageCollection Singleton { get { return enstance ?? (enstance = new CodePageCollection()); } }


        static List<CodePage> createPages()
        {
            var result = new List<CodePage>();

            foreach (var key in CodePages.pages2.Keys)
            {
                // Each page's position in the list follows the enumeration order of pages2's keys,
                // and EnumToPage depends on that order.
                result.Add(new CodePage(key, CodePages.pages2[key]));
            }
            return result;
        }
        List<CodePage> pages = createPages();


        /// <summary>
        /// Because the constructor is protected, outside code gets an instance only through
        /// Singleton or a derived class.
        /// </summary>
        protected CodePageCollection() { }

        public CodePage EnumToPage(CodePageEnum cp)
        {
            // An enum value at or beyond the list count throws ArgumentOutOfRangeException.
            return this.pages[(int)cp];
        }

        public List<CodePage> EnumToPage(List<CodePageEnum> cp)
        {
            return cp.Select(p => this.pages[(int)p]).ToList();
        }


        public List<CodePage> GetAllKnownPages()
        {
            // A new list is returned, so callers can add or remove entries without changing the
            // shared list, but the CodePage objects themselves are shared.
            return new List<CodePage>(pages);
        }

    }
}
