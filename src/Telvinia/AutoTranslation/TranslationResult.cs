/*
 * Holds either a translated text or a status code, and turns the code into a user-facing message
 * through the default language texts. Implicit conversions let translators assign a string (code
 * OK) or an enum value (null text) directly to a request's Result. ErrorTxt looks up the text key
 * for the code and falls back to the unknown-error key for codes without an entry, such as OK.
 */
using System.Collections.Generic;
using Telvinia.Globalization;
namespace Telvinia.AutoTranslation {
    public class TranslationResult {
        public TranslationResult() {
        }
        public TranslationResult(TranslationResult tr) {
            translatedText = tr.translatedText;
            Code = tr.Code;
        }
        public string ErrorTxt {
            get {
                if (ErrorCodeToKey.ContainsKey(Code)) {
                    return LanguageTexts.DefaultTexts.GetText(ErrorCodeToKey[Code]);
                }
                else {
                    return LanguageTexts.DefaultTexts.GetText(defaultErrorkey);
                }
            }
        }
        /// <summary>
        /// Maps each error code to a language-text key; __NIL__ shares the unknown-error key.
        /// </summary>
        static SortedDictionary<tranlateResultEnum, string> ErrorCodeToKey = new SortedDictionary<tranlateResultEnum, string>() {
            {tranlateResultEnum.__NIL__,"WindowAutoTranslationContext.UnknownError" }
            ,{tranlateResultEnum.__noText__,"WindowAutoTranslationContext.TextEmpty" }
            ,{tranlateResultEnum.__cultureUnavailable__,"WindowAutoTranslationContext.CultureUnavailable" }
            ,{tranlateResultEnum.__langListMissing__,"WindowAutoTranslationContext.langListMissing" }
            ,{tranlateResultEnum.__translationImpossible__,"WindowAutoTranslationContext.TranslationImpossible" }
            ,{tranlateResultEnum.__APIkeyinvalid__,"WindowAutoTranslationContext.InvalidAPIkey" }
            ,{tranlateResultEnum.__forbidden__,"WindowAutoTranslationContext.Forbidden" }
            ,{tranlateResultEnum.__limitexceeded__,"WindowAutoTranslationContext.LimitExceeded" }
            ,{tranlateResultEnum.__NoAPIkey__,"WindowAutoTranslationContext.NoAPIkey" }
            ,{tranlateResultEnum.__Toomanyrequests__,"WindowAutoTranslationContext.TooManyRequests" }
            ,{tranlateResultEnum.__Toolarge__,"WindowAutoTranslationContext.TooLarge" }
        };
        static string defaultErrorkey = "WindowAutoTranslationContext.UnknownError";
        /// <summary>
        /// This single instance is the starting result of every request made with the parameterless
        /// constructor, until a new result is assigned.
        /// </summary>
        public static TranslationResult NIL = new TranslationResult() { Code = tranlateResultEnum.__NIL__, translatedText = string.Empty };
        public static implicit operator TranslationResult(string txt) {
            return new TranslationResult() { translatedText = txt, Code = tranlateResultEnum.__OK__ };
        }
        public static implicit operator TranslationResult(tranlateResultEnum code) {
            return new TranslationResult() { translatedText = null, Code = code };
        }
        public string translatedText { get; set; }
        /// <summary>
        /// The setter is private, so a code is set only through the conversions, the copy
        /// constructor or the NIL initializer.
        /// </summary>
        public tranlateResultEnum Code { get; private set; }
    }
}
