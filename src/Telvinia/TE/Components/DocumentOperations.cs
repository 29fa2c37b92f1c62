using System;
using System.Linq;

using Telvinia.Globalization;
using Telvinia.Data;
using Telvinia.Data.RalroRix;

namespace Telvinia.TE.Components
{
	public static class DocumentOperations
	{
		//--------------------------document operations---------
		/// <summary>
		/// while paste, capitalize at paste destination that are empty
		/// </summary>
		/// <param name="doc"></param>
		public static void  CapitalizeWords(IDocument doc,IPosition start,IPosition end, Cul culture)
		{
			
			int istart = doc.GetTextOffsetWONLCR(start);
			int iend = doc.GetTextOffsetWONLCR(end);
			
			int selectionLen = iend - istart;
			string bufferText = doc.GetText();
			string astr = doc.GetTextBufferText();
			var astring = doc.GetTextBufferText(istart,selectionLen);
			
			var newSplit = StringOps.SplitWordsExact(astring);//its a paste thing
			
			foreach (var item in newSplit) {
				
				if (!Char.IsLetter(item.word[0])) continue;//obv.
				//only capitalize the first letter - dont freak out by locale
				doc.TextBufferReplace(istart + item.offset, ExtChar.ToUpper(item.word[0],culture));
			}
		}
		public static void CapitalizeFirstWord(IDocument doc, Cul culture)
		{
			
			var astring = doc.GetTextBufferText(0,doc.GetTextBufferText().Length);
				var newSplit = StringOps.SplitWordsExact(astring);
				//only capitalize the first letter - dont freak out by locale
				if (newSplit.Count >0 && char.IsLetter(newSplit[0].word[0]))
				{
					doc.TextBufferReplace(newSplit[0].offset ,ExtChar.ToUpper(newSplit[0].word[0],culture));
				}
		}

		/// <summary>
		/// get the Selection of every word in the document
		/// </summary>
		/// <param name="doc">docuemnt to work with</param>
		/// <returns></returns>
		public static GeneralSelection[] getAllWordIndices(IDocument doc, int line, bool TrailingWS)
		{
            var result = doc.getLineIndices(line);
            var sel_to_split_text = doc.GetTextBufferText(result.Start,result.Length);
            var words = StringOps.SplitWordsIncludeTrailingWhitespace(sel_to_split_text, TrailingWS);
			return words.Select(p =>SelectionFactory.CreateFromStartAndStop(result.Start + p.offset, result.Start + p.offset + p.word.Length)).ToArray();

		}
	}
}
