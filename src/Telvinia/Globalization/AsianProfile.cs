/*
 * Builds a profile from strings passed to Add to decide between Big5 and GBK double-byte text. Add
 * tallies each character code up to 255, counts non-empty strings and calls CheckAsianSubtype.
 * CheckAsianSubtype strips ASCII-range characters pairwise and scores one Big5 hit per string
 * whose kept trail character lies in 64–126. IsBIG5 compares hits to strings, and IsGBK is its
 * negation.
 */
using System;
using System.Collections.Generic;

namespace Telvinia.Globalization
{
    public class AsianProfile
    {
        private int big5tests = 0;
        private int stringcount = 0;
        private int[] profilearray = new int[256];

        public AsianProfile()
        {

            for (int x = 0; x < profilearray.Length; x++)
            {
                profilearray[x] = 0;
            }
        }

        

        public bool IsBIG5
        {
            get
            {
                if (stringcount < 5)
                    return false; // not enough data for reliable success

                // The 1D factor forces floating-point division: 2 hits in 20 strings gives 0.1 and
                // counts as Big5, while 1 in 20 does not.
                return ((big5tests / ((stringcount)*1D)) >= 0.1);
            }
        }

        public bool IsGBK
        {
            get
            {
                // With fewer than five strings this is true, since IsBIG5 is then false.
                return !IsBIG5; 
            }
        }

        void CheckAsianSubtype(string s)
        {
            if (s == null || s.Length < 2)
            {
                return;
            }
            string subtype = RemoveASCII(s);
            if (subtype == null || subtype.Length < 2) return;

            
            int subval;
            for (int x = 0; x < subtype.Length-1; x++)
            {
                // The return below means a string adds at most one hit, however many characters
                // qualify.
                subval = Convert.ToInt32(subtype[x + 1]);
                if (subval >= 64 && subval <= 126)
                {
                    big5tests++;
                    return;
                }
            }
        }

        string RemoveASCII(string s)
        {
            int x = 0;
            while (x < s.Length)
            {
                int charval = Convert.ToInt32(s[x]);
                // Characters up to 128 are removed without advancing x; a higher one is kept
                // together with its following character, which is not tested.
                if (charval <= 128)
                {
                    s = s.Remove(x, 1);
                }
                else
                {
                    x += 2;
                }
            }
            return s;
        }

        public void Add(string s) // add a string to build profile
        {
            if (s == null)
                return;
            foreach (char c in s) 
            {
                int i = Convert.ToInt32(c);
                if (i <= 255)
                    profilearray[i] += 1;
            }

            CheckAsianSubtype(s);
            if (s.Length == 0)
                return;
            stringcount++;
        }
    }
}
