using Telvinia.Data;

namespace Telvinia.TE.Components.Search
{
    public interface ISearchEngine
    {
        SearchResult StringFind(string txt, int index, SearchEventArgs e);
        
        /// <summary>
        /// Searches forward starting from the first substring in the document.
        /// the position is not valid and it doesnt seem to rely on the position
        /// </summary>
        SearchResult DocFindFromPositionStart(GridTraverser gt, SearchEventArgs e);

        /// <summary>
        /// Searches backward from the last substring in the document.
        /// the position is not valid and it doesnt seem to rely on the position
        /// </summary>
        SearchResult DocFindFromPositionEnd(GridTraverser gt, SearchEventArgs e);

        /// <summary>
        /// Starts a syncronous find opertation in the document for the given string.
        /// </summary>
        SearchResult FindNextAndSelect(GridTraverser gt, SearchEventArgs e);

        SearchResult ReplaceAndSelectNext(GridTraverser gt, SearchEventArgs e);

        SearchResult ReplaceAllAndSelectLast(GridTraverser gt, IRowCache<int> cache, SearchEventArgs e);
    }
}
