/*
 * Carries the text, the source and target cultures and the result of one translation. The Guid
 * initializer runs in both constructors, so each copy gets a new Guid while its fields, including
 * a copied result, match the original.
 */
using System;
using Telvinia.Globalization;
namespace Telvinia.AutoTranslation {
    public class TranslationRequest {
        public Guid g = Guid.NewGuid();
        public TranslationRequest(TranslationRequest tr) {
            srcCul = tr.srcCul;
            tgtCul = tr.tgtCul;
            text = tr.text;
            Result = new TranslationResult(tr.Result);
        }
        public TranslationRequest() {
            Result = TranslationResult.NIL;
        }
        public string text { get; set; }
        public Cul srcCul { get; set; }
        public Cul tgtCul { get; set; }
        public TranslationResult Result { get; set; }
    }
}
