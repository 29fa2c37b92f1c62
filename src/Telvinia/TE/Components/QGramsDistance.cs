/*
 * Compares two strings by padding each with "##" on both sides and cutting it into overlapping
 * three-character grams, counted per gram. getUnNormalisedSimilarity sums the absolute count
 * differences over the grams of the first input and then over those of the second, so a gram
 * present in both is added twice. getSimilarity turns that sum into a value between 0 and 1
 * against the total gram count.
 */
using System;
using System.Collections.Generic;


namespace Telvinia.TE.Components
{
	public class QGramsDistance
	{
		public Dictionary<string, int> tokenizeToArrayList (String input, out int count) {
			count = 0;
			Dictionary<string, int> tokens = new Dictionary<string, int>();
			string workString = String.Format("##{0}##", input);
			int i = 0;
			// A string of n characters becomes n+4 long and yields n+2 grams. An empty input
			// yields "###" twice.
			int limit = workString.Length - 2;
			while (i < limit) {
				string tok = workString.Substring(i, 3);
				if (tokens.ContainsKey(tok)) {
					tokens[tok] =  tokens[tok] + 1;
				} else {
					tokens.Add(tok, 1);
				}
				i++;
				count += 1;
			}
			return tokens;
		}
		
		public float getSimilarity (String string1, String string2) {
			int string1SizeTmp = 0;
			int string2SizeTmp = 0;
			Dictionary<string,int> str1Tokens = tokenizeToArrayList(string1, out string1SizeTmp);
			Dictionary<string,int> str2Tokens = tokenizeToArrayList(string2, out string2SizeTmp);
			int string1Size = string1SizeTmp;
			int string2Size = string2SizeTmp;
			int unnormalisedDistance = string1Size + string2Size;
			if (unnormalisedDistance == 0) {
				return 0;
			}
			// Worked example: "a" and "b" give 3 grams each with none shared, so the total is 6,
			// the distance is 6 and the result is 0. Two equal strings give a distance of 0 and a
			// result of 1.
			return (unnormalisedDistance - getUnNormalisedSimilarity(str1Tokens, str2Tokens)) / unnormalisedDistance;
		}
		
		public float getUnNormalisedSimilarity (Dictionary<string, int> str1Tokens, Dictionary<string, int> str2Tokens) {
			int distance = 0;
			foreach(KeyValuePair<string, int> token in str1Tokens) {
				int addDistance = token.Value;
				int accDistance = 0;

				if(str2Tokens.ContainsKey(token.Key))
					accDistance = str2Tokens[token.Key];
				   
				if(addDistance > accDistance)
					distance += addDistance - accDistance;
				else
					distance += accDistance - addDistance;
			}
			
			foreach(KeyValuePair<string, int> token in str2Tokens) {
				int accDistance = 0;
				    
				if(str1Tokens.ContainsKey(token.Key))
					accDistance = str1Tokens[token.Key];

				int addDistance = token.Value;

				if(accDistance > addDistance)
					distance += accDistance - addDistance;
				else
					distance += addDistance - accDistance;
			}
			return distance;
		}
		
	}
}
