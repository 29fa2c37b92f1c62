namespace Telvinia.TE.Components.Search
{
    /// <summary>Specifies the result of a FindNextAndSelect operation</summary>
    public enum SearchResultEnum
    {
        NOTSET = 0,
        None = 1,
        UnknownError = 2, // no match, an error occurred
        IllegalExpression = 3, // no match, illegal search expression
        NothingFound = 4,// no match
        Warning = 5,// match found, but warning has been triggered
        BeginReached = 6,
        SuccessFind = 7, // match found and list with match strings has been returned
        SuccessReplace = 8 // match -> replace -> select new
    }
}
