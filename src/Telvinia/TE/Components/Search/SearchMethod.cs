namespace Telvinia.TE.Components.Search
{
    /// <summary>Specifies the search method in a FindNextAndSelect operation</summary>
    public enum SearchMethod
    {
        Flat,		// No wildcards; e.G. exact search
        Wildcard,	// Search with wildcards (* and ?)
        Regex		// Regular expression search
    }
}
