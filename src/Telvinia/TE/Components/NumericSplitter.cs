/*
 * Splits a string, in order, into runs of digits and runs of other characters. It also counts how
 * many distinct integer values the digit runs hold, so callers can ask whether all numbers match
 * or none repeat. ExpressionForCompare turns every digit 1 to 9 into 0, so strings that differ
 * only in their digits give the same text.
 */
namespace Telvinia.TE.Components
{
	using System;
	using System.Collections.Generic;
	
	public class NumericSplitter
	{
		private List<string> _NumericParts;
		private List<string> _NonNumericParts;
		private int _diffNumericCount;
		
		
		public string Expression { get; private set; }
		public string ExpressionForCompare { get; private set; }
		
		public NumericSplitter(string expToSplit)
		{
			this.Expression = expToSplit;
			this.ExpressionForCompare =
				expToSplit
				.Replace('1', '0')
				.Replace('2', '0')
				.Replace('3', '0')
				.Replace('4', '0')
				.Replace('5', '0')
				.Replace('6', '0')
				.Replace('7', '0')
				.Replace('8', '0')
				.Replace('9', '0');
			_NumericParts = new List<string>();
			_NonNumericParts = new List<string>();
			

			int pos = 0;
			int len = this.Expression.Length;
			char c;
			while (pos < len){
				c = Expression[pos];
				// Spaces are skipped only where a new part would begin, and ReadNonDigits keeps a
				// trailing space inside its run. For example, "a 12 b" gives the non-numeric parts
				// "a " and "b" and the numeric part "12".
				if(c == ' '){
					++pos;
				}else if(Char.IsDigit(c)){
					pos = ReadDigits(pos);
				}else{
					pos = ReadNonDigits(pos);
				}
			}
            var dict = new Dictionary<int, object>(_NumericParts.Count);

		    foreach (var s in _NumericParts)
		    {
                int i;
                // A run too long for int fails TryParse and is left out of the distinct count.
                // "007" and "7" both parse to 7, so "7-007" has two numeric parts but one distinct
                // value.
                if (int.TryParse(s, out i) && !dict.ContainsKey(i))
                    dict.Add(i, null);
		    }
            _diffNumericCount = dict.Count;
		}
		
		private int ReadDigits(int pos)
		{
			int start = pos;
			for(;pos < this.Expression.Length && Char.IsDigit(Expression[pos]); pos++){}
			_NumericParts.Add(Expression.Substring(start,pos-start));
			return pos;
		}

		private int ReadNonDigits(int pos)
		{
			int start = pos;
			for(;pos < this.Expression.Length && !Char.IsDigit(Expression[pos]); pos++){}
			_NonNumericParts.Add(Expression.Substring(start,pos-start));
			return pos;	
		}
		
		
		public int NumericPartsCount
		{
            get { return _NumericParts.Count; }
		}
        public int DiffNumericPartsCount
        {
            get { return _diffNumericCount; }
        }
		public int NonNumericPartsCount
		{
           get { return _NonNumericParts.Count; }
		}
		public List<string> NumericParts
		{
           get	{	return _NumericParts; }
		}
		public List<string> NonNumericParts
		{
            get { return _NonNumericParts; }
		}

        public bool AllNumbersAreEqual
        {
            // This is false for a string with no digits, since the distinct count is then 0.
            get { return _diffNumericCount == 1; }
        }

        public bool NoNumberIsEqual
        {
            // This is also true for a string without digits (0 == 0). A run that fails to parse
            // lowers the distinct count below the part count, which makes this false.
            get { return _NumericParts.Count == _diffNumericCount; }
        }
	}
}
