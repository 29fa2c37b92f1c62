/*
 * Keeps one translator per service, keyed by its Service value. init must run before any lookup,
 * and calling it a second time throws because Dictionary.Add rejects duplicate keys.
 */
using System.Collections.Generic;
using Telvinia.Globalization;
using Telvinia.Diagnostics;
namespace Telvinia.AutoTranslation
{
    public class TranslaterGroup
    {
        public Dictionary<TranslationServices, BaseTranslater> trs = new Dictionary<TranslationServices, BaseTranslater>();
        public TranslaterGroup()
        {
        }
        public void init(string deepl, string google)
        {
            var a = new BaseTranslater[] { new DeepLTranslater(deepl), new MicrosoftTranslater(), new GoogleTranslater(google) };
            foreach (var item in a)
            {
                trs.Add(item.Service, item);
            }
        }
    }
}
