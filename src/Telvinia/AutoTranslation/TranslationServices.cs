/*
 * Translation backends a caller can choose between.
 */
namespace Telvinia.AutoTranslation
{
    public enum TranslationServices
    {
        DeepL,
        Google,
        Microsoft
    }
}
