using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
//wildcards
using System.Linq;
using Telvinia.Data;

namespace Telvinia.TE.Components.Search
{
	/// <summary>
	/// Description of searchenginewildcard.
	/// </summary>
	public class SearchEngineWildCard : AbsSearchEngine
	{
	    SearchEngineRegex regexEngine = new SearchEngineRegex();
		public SearchEngineWildCard() : base()
		{
		}
		//notes from regex101.com
//		
//.	matches any character 	
//[]	One or more of these characters   	
//[^]	Exclude these characters   	
//^	matches at the start of the string   	
//$	matches at the end of the string   	
//( )	Capture everything enclosed
//(...)	Capture everything enclosed
//*	0 or more: {0,} Greedy
//+	1 or more: {1,} Greedy
//?	0 or 1
//*?	0 or more: {0,} as few as possible
//+?	1 or more: {1,} as few as possible
//
////		Character classes
//Meta sequence	Description
//.	(any character except line break	
//[\s\S]	match any character including line breaks	

public static string anyMultiChar = "(.)*?";//all, null legal, but shortest possible string
public static string anyDigit = @"";
public static string anySingleChar = "(.){{{0}}}";//single char, not null	



		private SearchResult manualStringFind(string txt,int index,SearchEventArgs e)
		{
			return null;
		}
		private SearchResult OBSOLETEfindFromIndex(string txt,int index,SearchEventArgs e,int textStart)
		{
			
			int c =0;
			int cTxt = textStart;
			int start = -1;
			Stack<char> extrastack = new Stack<char>();
			if (!e.SearchDown) return null;
			for (;c<e.SearchText.Length;c++)
			{
				char k = e.SearchText[c];
				switch (k)
				{
					case '*' :
						//can match everything, but wont take the first char after index
						if (start<0) start = cTxt;
						extrastack.Push(k);
						break;
					case '?' :
						//maches exactly 1 char
						if (start>=0) continue;
						start = cTxt;
						cTxt++;
						break;
					default : 
						//here: not '*', not '?' //'*' studd is put on twice,may override star, but not part of result
						while (extrastack.Count>0) {}
						if (k.Equals(txt[cTxt]) && start<0) {start = cTxt;cTxt++;}
						break;
				}
				
			}
			if (start>=0)
			{
				return new SearchResult(){StartIndex = start,EndIndex = cTxt};
			}
			return null;
		} 
		//---------------------------------------------------------------------------------
		//Escape character negation #negative-character-classes	
//To allow the backslash to escape itself, or another metacharacter. To negate a character in a character class, or to specify a character by its hex,octal, unicode or control code (Not all characters can be escaped, see Escape Sequences). 	
//			[^\d]	Anything that's NOT a digit 	
//			[11-14]	Numbers in the range 11 to 14 - (1[1-4])   ^1\d{1}[1-4]{1}
//			[^a-z]	Pretty self explanatory  - see also how ect but as AND instead of OR
//			([a-z]*[^0-9])	From http://stackoverflow.com/a/20860652/513
//		a) Match any number of alphabets        [a-z]*
//		b) Match anything except numbers        [^0-9]
		private string OBSOLETEdoubledCharToNull2(string text,char c)
		{//question mark wildcard
			string pattern = @"\" + c + @"\" + c;
			pattern = @"\" + c;//above does not realy double the "?"

			Regex r = new Regex(pattern,RegexOptions.Multiline|RegexOptions.Singleline);
			MatchCollection mc = r.Matches(text);
			IDictionary<int,int> indices = new SortedDictionary<int, int>(new InvertibleIntComparator(){Invert = true});
			for (int k=0;k<mc.Count;k++) 			{
				indices.Add(mc[k].Index,mc[k].Length);
			}
			string result = text;
			foreach(var item in indices)
			{
				result = result.Remove(item.Key,item.Value);
				result = result.Insert(item.Key,"\0");
			}
			return result;
			
		}
		

		private string OBSOLETEparseSearchExpression(string search)
		{
            Dictionary<int, int> positions = new Dictionary<int, int>();
			int c = 0;//prinary pointer in search
			int lastChar = -1;//index of last non-special character
			int repCount = -1;//index of special char run...
			while (c<search.Length)
			{
				if ((repCount < 0) && (search[c] == '?')) //find the first '?'
				{
				}
			}
			return "test";//does nothing, this is merely a note for myself
		}
		private string maskRegexChars(string s)
		{
			string result = s;
			var reg = new Regex(@"(\{1})([^?^*^#]?)",RegexOptions.Compiled);
			MatchCollection mc = reg.Matches(s);
			SortedDictionary<int,int> sortedPositions = new SortedDictionary<int, int>(new InvertibleIntComparator(){Invert = true});
			for (int k=0;k<mc.Count;k++)
			{
				sortedPositions.Add(mc[k].Index, mc[k].Length);
			}
			result = result.Replace("+",@"\+");
			result = result.Replace("[",@"\[");
			result = result.Replace("]",@"\]");
			result = result.Replace("(",@"\(");
			result = result.Replace(")",@"\)");
			result = result.Replace("{",@"\{");
			result = result.Replace("}",@"\}");
			result = result.Replace(".",@"\.");
			result = result.Replace("$",@"\$");
			result = result.Replace("^",@"\^");
			result = result.Replace("|",@"\|");//vertical bar OR!!!!
			return result;
		}

        //we need to save all '?' becuase we loose them while replacing escapes
		private string doubledCharToNull(string text, char c)
		{
		string esc = @"\" + c;
			
			string result = text;
				result = result.Replace(esc,"\0");
			return result;
			
		}
		//------------------------------regex code |snippets ----------

		private string replaceQs(string text)//correct to regex, might replace perl later
		{
			string exuncovered_qs = doubledCharToNull(text,'?');//perform count until '\?'
			string regex_qs = "(.{{{0}}})";
			var reg = new Regex(@"(\?*)");
			
			var match_obj = reg.Matches(exuncovered_qs);
			for (int k=match_obj.Count-1;k>=0;k--)
			{//sorting here is "just to be shure". 
				if (!string.IsNullOrEmpty(match_obj[k].Value))
	{
					//replace single item in matchObj //${function} ~ {expression_block}
					exuncovered_qs =  exuncovered_qs.Substring(0,match_obj[k].Index) + 
						 string.Format(regex_qs,match_obj[k].Length) + 
						 exuncovered_qs.Substring(match_obj[k].Index + match_obj[k].Length);
				}
			}
			exuncovered_qs = exuncovered_qs.Replace("\0",@"\?");
			return exuncovered_qs;
		}
		private string replaceAs(string text)//correct to regex, might replace perl later
		{
			string exuncovered_qs = doubledCharToNull(text,'*');//perform count until '\*'
			string regex_as = "(.)*?";
			var reg = new Regex(@"(\**)");
			
			var match_obj = reg.Matches(exuncovered_qs);
			for (int k=match_obj.Count-1;k>=0;k--)
			{//sorting here is "just to be shure". 
				if (!string.IsNullOrEmpty(match_obj[k].Value))
				{
					//replace single item in matchObj //${function} ~ {expression_block}
					exuncovered_qs =  exuncovered_qs.Substring(0,match_obj[k].Index) + 
						regex_as + 
						exuncovered_qs.Substring(match_obj[k].Index + match_obj[k].Length);
				}
			}
			exuncovered_qs = exuncovered_qs.Replace("\0",@"\*");
			return exuncovered_qs;
		}
		private string replaceSharps(string text)//correct to regex, might replace perl later
		{
			string exuncovered_qs = doubledCharToNull(text,'#');//perform count until '\#'
			string regex_sharp = "([0-9]{{{0}}})";
			var reg = new Regex(@"(#*)");
			
			var match_obj = reg.Matches(exuncovered_qs);
			for (int k=match_obj.Count-1;k>=0;k--)
			{//sorting here is "just to be shure". 
				if (!string.IsNullOrEmpty(match_obj[k].Value))
				{
					//replace single item in matchObj //${function} ~ {expression_block}
					exuncovered_qs =  exuncovered_qs.Substring(0,match_obj[k].Index) + 
						 string.Format(regex_sharp,match_obj[k].Length) + 
						 exuncovered_qs.Substring(match_obj[k].Index + match_obj[k].Length);
				}
			}
			exuncovered_qs = exuncovered_qs.Replace("\0",@"#");
			return exuncovered_qs;
		}

		private string prepareText(string text)
		{
			//we use null char to mask search, so we cannot allow it in arg strings.
			if (text.Contains('\0')) throw new Exception();
			string result = text;
			result = maskRegexChars(result);
			result = replaceQs(result);
			result  = replaceAs(result );
			result = replaceSharps(result);
			return result;
		}
		
 public string invert1(string instr)
{
	return new string((instr.Reverse()).ToArray());
}
public override SearchResult StringFind(string txt, int index, SearchEventArgs e)
		{
			string searchText = e.SearchText;
			SearchEventArgs eclone = e.Clone() as SearchEventArgs;
			eclone.Engine = regexEngine;
			eclone.SearchText = prepareText(searchText);

			return regexEngine.StringFind(txt, index, eclone);
		}
		
		public override bool isMatchedSelection(SearchEventArgs e,string selection)//assumed correctness from search backends
		{
			SearchEventArgs eclone = e.Clone() as SearchEventArgs;
			eclone.Engine = regexEngine;
			eclone.SearchText = prepareText(e.SearchText);
			return regexEngine.isMatchedSelection(eclone, selection);
		}
		
		/// <summary>
		/// integer comparer that may sort in descending order
		/// </summary>
		public class InvertibleIntComparator : IComparer<int>
		{
			public bool Invert {get;set;}
			public int Compare(int x, int y)
			{
				if (Invert) return y - x;
				return x - y;
			}
		}
	}

}
