/*
 * Builds SearchResult values for the start of a search, for a found match and for a search that
 * ran out of text. CreateFresh places the cursor at index 0 going down, or at the text length
 * going up. CreateNoneFound reports NothingFound at the text length going down, or at 0 going up.
 * The match builders mark the position Between and the state SuccessFind. InvertResult mirrors a
 * result's indexes across the text length and swaps its Start and End position states.
 */
using System;

namespace Telvinia.TE.Components.Search
{
    /// <summary>
    /// This Static Factory yields additional informations about  state of a 
    /// search result of a particular String.
    /// </summary>
    public static class SearchResultFactory
    {
        /// <summary>
        /// Fresh creates a SearchResult which reaches the bounds of a text  
        /// by moveing in corect direction,
        /// The other transltes to 'Begin'
        /// </summary>
        public static SearchResult CreateFresh(String txt, bool searchDown, int col, int row)
        {
            // Going up, the cursor sits after the last character. With that index, StringFind's
            // upward rule accepts every match, so it picks the last one in the text.
            if (!searchDown)
                return FromEnd(txt, col, row);
            return FromBegin(txt, col, row);
        }

        public static SearchResult CreateFresh(String txt, bool searchDown)
        {
            // Row and column default to 0.
            return CreateFresh(txt, searchDown, 0, 0);
        }

        /// <summary>
        /// Creates a notfound state, with it's corectly described state :-)
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="searchDown"></param>
        /// <returns></returns>
        public static SearchResult CreateNoneFound(String txt, bool searchDown)
        {
            if (!searchDown)
                return CreateBeginReached(txt);
            return CreateEndReached(txt);
        }

        public static SearchResult FromBegin(String txt)
        {
            return FromBegin(txt, 0, 0);
        }

        public static SearchResult FromBegin(String txt, int col, int row)
        {
            SearchResult sr = new SearchResult();
            sr.StartIndex = 0;
            sr.EndIndex = 0;
            sr.Col = col;
            sr.Row = row;
            sr.PosState = CellPosEnum.Start;
            sr.ReturnState = SearchResultEnum.None;
            return sr;
        }

        public static SearchResult FromEnd(String txt, int col, int row)
        {
            SearchResult sr = new SearchResult();
            sr.StartIndex = txt.Length;
            sr.EndIndex = txt.Length;
            sr.Col = col;
            sr.Row = row;
            // Both FromBegin and FromEnd mark the position Start; only the index differs.
            sr.PosState = CellPosEnum.Start;
            sr.ReturnState = SearchResultEnum.None;
            return sr;
        }

        public static SearchResult FromEnd(String txt)
        {
            return FromEnd(txt, 0, 0);
        }

        /// <summary>
        /// Row and Col stay 0 here and in CreateBeginReached, unlike the -1 of SearchResult.Empty.
        /// </summary>
        public static SearchResult CreateEndReached(String txt)
        {
            SearchResult sr = new SearchResult();
            sr.StartIndex = txt.Length;
            sr.EndIndex = txt.Length;
            sr.PosState = CellPosEnum.End;
            sr.ReturnState = SearchResultEnum.NothingFound;
            return sr;
        }

        public static SearchResult CreateBeginReached(String txt)
        {
            SearchResult sr = new SearchResult();
            sr.StartIndex = 0;
            sr.EndIndex = 0;
            // This is marked End like CreateEndReached, so only the indexes, 0..0 here, tell the
            // two apart.
            sr.PosState = CellPosEnum.End;
            sr.ReturnState = SearchResultEnum.NothingFound;
            return sr;
        }

        public static SearchResult CreateInverted(SearchResult s, String txt)
        {
            return InvertResult(s, txt);
        }


        /// <summary>
        /// CreateStartLength and CreateStartStop build the same result, and both store the second
        /// argument as EndIndex unchanged.
        /// </summary>
        public static SearchResult CreateStartLength(int begin, int end)
        {
            return new SearchResult() { StartIndex = begin, EndIndex = end, PosState = CellPosEnum.Between, ReturnState = SearchResultEnum.SuccessFind };
        }

        public static SearchResult CreateStartStop(int begin, int end)
        {
            return new SearchResult() { StartIndex = begin, EndIndex = end, PosState = CellPosEnum.Between, ReturnState = SearchResultEnum.SuccessFind };
        }

        public static SearchResult Create(int begin, String pattern)
        {
            SearchResult sr = new SearchResult();
            sr.StartIndex = begin;
            // Begin 4 with the pattern "abc" gives 4..7; a null pattern throws.
            sr.EndIndex = begin + pattern.Length;
            sr.PosState = CellPosEnum.Between;
            sr.ReturnState = SearchResultEnum.SuccessFind;
            return sr;
        }

        #region implemenation

        static CellPosEnum invertSearchState(CellPosEnum ep)
        {
            // Only Start and End are swapped; the listed other states map to themselves, and any
            // unlisted value becomes NOTSET.
            switch (ep)
            {
                case CellPosEnum.Between:
                    return CellPosEnum.Between;
                case CellPosEnum.None:
                    return CellPosEnum.None;
                case CellPosEnum.NOTSET:
                    return CellPosEnum.NOTSET;
                case CellPosEnum.End:
                    return CellPosEnum.Start;
                case CellPosEnum.Start:
                    return CellPosEnum.End;
                default:
                    return CellPosEnum.NOTSET;
            }
        }

        static int invertIndex(int index, String s)
        {
            // In a 10-character text, index 3 becomes 7.
            return s.Length - index;
        }

        static SearchResult InvertResult(SearchResult result, String txt)
        {
            SearchResult inverted = new SearchResult();
            inverted.PosState = invertSearchState(result.PosState);
            // Start and end swap while mirroring, so the span stays ordered: 2..5 in a
            // 10-character text becomes 5..8.
            inverted.EndIndex = invertIndex(result.StartIndex, txt);
            inverted.StartIndex = invertIndex(result.EndIndex, txt);
            inverted.Col = result.Col;
            inverted.Row = result.Row;
            // Groups and ResultMessage are not carried over, so they are null on the inverted
            // result.
            inverted.ReturnState = result.ReturnState;
            return inverted;
        }
        #endregion
    }
}
