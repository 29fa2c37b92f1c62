/*
 * Outcomes a translation request can report. __NIL__ comes first, so it is the default value of an
 * unset field of this type.
 */
namespace Telvinia.AutoTranslation
{
    public enum tranlateResultEnum
    {
        __NIL__,
        __OK__,
        __noText__,
        __cultureUnavailable__,
        __langListMissing__,
        __translationImpossible__,
        __APIkeyinvalid__,
        __forbidden__,
        __limitexceeded__,
        __NoAPIkey__,
        __Toomanyrequests__,
        __Toolarge__,
        __unknownError__
    }
}
