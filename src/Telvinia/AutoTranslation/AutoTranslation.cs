/*
 * Holds a default source and target culture and a group of translators, and sends text to the
 * translator chosen by TranslationService. That translator's DoWork2 runs synchronously, and the
 * translated text is then read back from the request.
 */
using Telvinia.Diagnostics;
using Telvinia.Globalization;
namespace Telvinia.AutoTranslation
{
    public class AutoTranslation
    {
        public AutoTranslation(Cul src, Cul tgt)
        {
            srcCul = src;
            tgtCul = tgt;
            tg = new TranslaterGroup();
        }
        public Cul srcCul { get; set; }
        public Cul tgtCul { get; set; }
        public TranslaterGroup tg { get; protected set; }
        public TranslationServices TranslationService { get; set; }
        public string Translate(string t)
        {
            return Translate(new TranslationRequest() { text = t, srcCul = srcCul, tgtCul = tgtCul });
        }
        public string Translate(TranslationRequest tr)
        {
            if (tr.text.Length == 0) { return string.Empty; }
            // tg.init must already have registered the chosen service, or this dictionary lookup
            // throws KeyNotFoundException; DoWork2 is called directly, so the blank-text and
            // culture checks in DoWork are skipped.
            tg.trs[TranslationService].DoWork2(tr);
            return tr.Result.translatedText;
        }
    }
}
