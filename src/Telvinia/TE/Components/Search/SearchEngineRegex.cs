/*
 * Finds matches with regular expressions. The search text is wrapped in a group, word-boundary and
 * whole-cell anchors are added as the options ask, and the pattern is compiled with or without
 * IgnoreCase. StringFind then picks one non-empty match relative to a start index: searching down
 * takes the first one starting at or after it, and searching up takes the last one ending at or
 * before it. No match gives the factory's none-found result. Any exception while building or
 * running the regex gives a copy of SearchResult.Empty marked IllegalExpression.
 */
using System;
using System.Linq;

using System.Text.RegularExpressions;

namespace Telvinia.TE.Components.Search
{
	public class SearchEngineRegex : AbsSearchEngine
	{
		protected override bool CheckCellBounds (SearchResult res, SearchEventArgs e, Data.RalroRix.IDocument doc)
		{
			// Every result is accepted without a cell-bounds check.
			return true;
		}

		String invertPattern (String text)
		{
			return text;
		}

		private String preparePattern (SearchEventArgs e)
		{
			String ret = e.SearchText;

			if (!e.SearchDown)
				ret = invertPattern (ret);
			// Grouping first keeps an alternation such as a|b inside the \b and ^$ anchors added
			// below.
			ret = ("(" + ret + ")");

			if (e.MatchWord)
				ret = ("(\\b" + ret + "\\b)");

			if (e.MatchCell)
				ret = ("^" + ret + "$");

			return ret;
		}

		private String prepareText (String txt, SearchEventArgs e)
		{
			return txt;
		}

		private Regex prepareRegex (String pattern, SearchEventArgs e)
		{
			Regex ret;
			if (!e.MatchCase)
				ret = new Regex (pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			else
				ret = new Regex (pattern, RegexOptions.Singleline);
			return ret;
		}

		public override SearchResult StringFind (String txt, int index, SearchEventArgs e)
		{
			SearchResult ret = new SearchResult ();
			String pattern = preparePattern (e);
			String text = prepareText (txt, e);
			try {
				Regex expression = prepareRegex (pattern, e);
				MatchCollection matchmat = expression.Matches (text);
				if (!e.SearchDown) {
					int size = matchmat.Count;
				}
				int iSelect = -1;
				for (int i = 0; i < matchmat.Count; i++) {
					// down, the first match from index on; up, the last one that ends by index
					if (matchmat [i].Length > 0 && (e.SearchDown ? matchmat [i].Index >= index : matchmat [i].Index + matchmat [i].Length <= index)) {
						iSelect = i;
						if (e.SearchDown)
							break;
					}
				}
				if (iSelect < 0) {
					ret = SearchResultFactory.CreateNoneFound (txt, e.SearchDown);
					return ret;
				}
				// StartIndex and EndIndex are set again right after, so a match at 4 with length 3
				// ends as 4..7.
				ret = SearchResultFactory.CreateStartLength (matchmat [iSelect].Index, matchmat [iSelect].Length);
				ret.StartIndex = matchmat [iSelect].Index;
				ret.EndIndex = matchmat [iSelect].Index + matchmat [iSelect].Length;
				ret.ReturnState = SearchResultEnum.SuccessFind;

			} catch (Exception ex) {
				ret = (SearchResult)SearchResult.Empty.Clone ();
				ret.ReturnState = SearchResultEnum.IllegalExpression;
			}

			return ret;
		}

        public override bool isMatchedSelection(SearchEventArgs e, string selection)
        {
            var pattern = preparePattern(e);
            pattern = pattern.Trim(new[] { ' ', ' ' } );
            // The added anchors require the whole selection to match, not just a part of it.
            // Unlike StringFind, an invalid pattern here is not caught, so the Regex constructor's
            // exception reaches the caller.
            pattern = "^" + pattern + "$";
            Regex expression = prepareRegex(pattern, e);
            
            if(expression.IsMatch(selection))
                return true;
            return false;
        }
	}
}
