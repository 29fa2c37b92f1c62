/*
 * Describes a search hit or search state: a grid position extended with a result state, a position
 * state, a message and sub-results in Groups. Results are ordered by row, then column, then start
 * index, then end index. Equals uses that order, so two results at the same place are equal
 * whatever their states or messages. Empty is a shared template with all positions at -1, which
 * StringFind clones before changing.
 */
using System;
using System.Collections.Generic;

namespace Telvinia.TE.Components.Search
{
    public class SearchResult : GridPosition, IComparable, ICloneable
    {

        /// <summary>
        /// This single static instance has setters reachable within the assembly, so changing it
        /// would change every later clone of it.
        /// </summary>
        public static readonly SearchResult Empty = new SearchResult() 
        {
            StartIndex = -1,
            EndIndex = -1,
            Col = -1,
            Row = -1,
            PosState = CellPosEnum.None,
            ResultMessage = "<None set>",
            ReturnState = SearchResultEnum.None,
            Groups = new List<SearchResult>()
        };

        public List<SearchResult> Groups
        { get; protected internal set; }

        public SearchResultEnum ReturnState
        { get; protected internal set; }

        public CellPosEnum PosState
        { get; protected internal set; }

        public String ResultMessage
        { get; protected internal set; }

        public static SearchResult CreateAsEnd(String s, SearchResultEnum retState)
        {
            // A null string throws here when its Length is read.
            return new SearchResult() { StartIndex = s.Length, EndIndex = s.Length, PosState = CellPosEnum.End, ReturnState = retState };
        }

        public static SearchResult CreateAsEnd(int pos, SearchResultEnum retState)
        {
            return new SearchResult() { StartIndex = pos, EndIndex = pos, PosState = CellPosEnum.End, ReturnState = retState };
        }


        /// <summary>
        /// Shifts both indexes by the same amount and keeps Length; 3..5 translated by 10 becomes
        /// 13..15.
        /// </summary>
        public void Translate(int vector)
        {
            StartIndex = StartIndex + vector;
            EndIndex = EndIndex + vector;
        }

        public override string ToString()
        {
            var str = String.Format("{0, 10} @({1,3}, {2,2}) ({3,2} - {4,2}) is {5} :\"{6}\""
                                   , ReturnState, Row, Col, StartIndex, EndIndex, PosState, ResultMessage);
            return str;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SearchResult))
                return false;
            return this.CompareTo(obj) == 0;
        }



        public int CompareTo(object obj)
        {
            var res = obj as SearchResult;
            // Null or a non-SearchResult throws a plain Exception here. Equals checks the type
            // first, so it never reaches this.
            if (res == null) throw new Exception();
            // The subtraction carries the sign; row 2 against row 5 returns -3.
            if (res.Row != Row)
                return Row - res.Row;
            if (res.Col != Col)
                return Col - res.Col;
            if (res.StartIndex != StartIndex)
                return StartIndex - res.StartIndex;
            if (res.EndIndex != EndIndex)
                return EndIndex - res.EndIndex;
            return 0;
        }

        public object Clone()
        {
            var result = new SearchResult()
            {
                StartIndex = StartIndex,
                EndIndex = EndIndex,
                Row = Row,
                Col = Col,
                Groups = Groups,
                ResultMessage = ResultMessage,
                PosState = PosState,
                ReturnState = ReturnState
            };
            return result;
        }
    }
}
