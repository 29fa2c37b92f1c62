using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Telvinia.Data.RalroRix;
using Telvinia.Globalization;

using Telvinia.TE.Components.Search;//moved from Terminolgy classes

namespace Telvinia.TE.Components.Search
{
	/// <summary>
	/// even less versed. Despite its name, it will profit from wordlike wrapper function
	/// </summary>
	public class SearchEnginePlain : AbsSearchEngine
	{
		protected override bool CheckCellBounds(SearchResult res, SearchEventArgs e, IDocument doc)
		{
			return true;//plain engine has no whole cell matching
		}
		//-------------------------
		/// <summary>
		/// essentially very simple, string compare.
		/// </summary>
		/// <param name="txt"></param>
		/// <param name="index"></param>
		/// <param name="e"></param>
		/// <returns></returns>
		public override SearchResult StringFind(string txt,int index,SearchEventArgs e)
		{
			SearchResult result;
		    //first: Match whole words if neccessary
			if (e.MatchWord || e.MatchCell)
			{//this this switch from original to saerchRegex
				result = findviaRegex(txt,index,e);
				return result;
			}
			//else compare Strings plain
			string term = e.SearchText;
			if (!e.MatchCase) 
			{
				term = term.ToLower(CultureInfo.InvariantCulture);
				txt = txt.ToLower(CultureInfo.InvariantCulture);
			}
		    int found;
			if (e.SearchDown)
			{
				found = txt.IndexOf(term,index);
			}else
			{
				found = txt.LastIndexOf(term, index);
			}
			if (found < 0) {result = SearchResultFactory.CreateNoneFound(txt,e.SearchDown);}
			else {result = SearchResultFactory.Create(found,e.SearchText);}
			return result;

		}
		//--- std regex wrapper
		private SearchResult findviaRegex(string txt,int index,SearchEventArgs e)
		{
			var eng = new SearchEngineRegex();
			var plain = e.Clone() as SearchEventArgs;
			plain.SearchText = Regex.Escape(e.SearchText);
			return eng.StringFind(txt,index,plain);
		
		}
		//---------------------------------------------------------------------------------------
	} 
}
