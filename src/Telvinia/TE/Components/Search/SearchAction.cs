using Telvinia.Data;

namespace Telvinia.TE.Components.Search
{
    /// <summary>
    /// Used to define the action in the SearchEventArgs
    /// </summary>
    public enum SearchAction
    {
        /// <summary>
        /// The search-controls should be closed
        /// </summary>
        Close,
        /// <summary>
        /// A 'Find'-search should be started
        /// </summary>
        Find,
        /// <summary>
        /// A 'REplace'-search should be started
        /// </summary>
        Replace,
        /// <summary>
        /// A 'ReplaceAll'-search should be started
        /// </summary>
        ReplaceAll
    }
}
