using System;
using System.Linq;
using Telvinia.Data;

namespace Telvinia.TE.Components.Search
{
	/// <summary>
	/// here are commonly used chars. use size for limited size simple character set
	/// </summary>
	public class SearchEngineCodePage : AbsSearchEngine
	{
		private char[] charset;
		public SearchEngineCodePage(char[] set) : base()
		{
			charset = set;
		}

	public SearchResult StringFindForward(string txt,int index,SearchEventArgs e)
	{
		char[] whitespace = new char[]{ '\r','\n',' ',};
		SearchResult result = new SearchResult();//create fail result | success result
		int first = -1;
		int i = index;//for loop declared early for updating the "now" var
		for (;i < txt.Length;i++)
		{
			while (i < txt.Length && whitespace.Contains(txt[i])) i++;//pass NLCR and other whitespace!
			if (i >= txt.Length) break;
			if (charset.Contains(txt[i]) ^ e.Invert)//enhancements: now possible to search inverted charset
			{
				first = i;
				break;
			}
		}
		if (first<0) 
		{
			result = SearchResultFactory.CreateNoneFound(txt,e.SearchDown);
			return result;
		}
		//find wordend
		for (i = first + 1;i< txt.Length;i++)
		{
			if (!(charset.Contains(txt[i]) ^ e.Invert))
			{
				result = SearchResultFactory.CreateStartStop(first,i);
				return result;
			}
		}
		result = SearchResultFactory.CreateStartStop(first,txt.Length);
		return result;
	}
		
		public SearchResult StringFindBackward(string original,int index,SearchEventArgs e)
		{

			var origChars = original.ToArray();
			//invert
			var invCHars = origChars.Reverse().ToArray();
			var inv = new string(invCHars);
			SearchResult res = new SearchResult();//create fail result | success result
			res = StringFindForward(inv, original.Length - index, e);
			return SearchResultFactory.CreateInverted(res,original); //invert
		}
		public override SearchResult StringFind(string txt, int index, SearchEventArgs e)
		{
			if (e.SearchDown)  return StringFindForward(txt,index,e);
			return StringFindBackward(txt,index,e);
		}
	}
	internal class SearchEngineFactory
	{
		public SearchEngineFactory()
		{
		}
	}
}
