/*
 * Checks whether a source text and its translation agree on numbers, on a chosen set of characters
 * and on a chosen set of substrings, each check returning false at the first mismatch. value1 is
 * always read with culture1 and value2 with culture2, so callers must pass source and target in
 * the same order as the constructor's cultures. When useascii is set, digits are rewritten to
 * ASCII before the number check, and punctuation before the character and string checks.
 * Characters and Strings must be filled in before their checks run; an empty list makes that check
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvinia.Globalization;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    public sealed class SimilarityFilter
    {
        private Cul culture1;
        private Cul culture2;
        /// <summary>
        /// Read by every check at call time, so changing UseASCII between calls changes how the
        /// next comparison normalises both texts.
        /// </summary>
        private bool useascii;

        public SimilarityFilter(Cul culture1, Cul culture2)
            : this(culture1, culture2, false)
        {
        }

        /// <summary>
        /// Each entry becomes a dictionary key in CheckCharacters, so a character listed twice
        /// makes Dictionary.Add throw ArgumentException there.
        /// </summary>
        private List<char> characters = new List<char>();
        private List<string> strings = new List<string>();

        public SimilarityFilter(Cul culture1, Cul culture2, bool useascii)
        {
            // The values returned by ConvertNeutralCulture are stored, not the arguments, so all
            // later culture tests see those values.
            this.culture1 = culture1.ConvertNeutralCulture;
            this.culture2 = culture2.ConvertNeutralCulture;
            this.useascii = useascii;
        }

        public List<char> Characters
        {
            get { return characters; }
            set { characters = value; }
        }

        public List<string> Strings
        {
            get { return strings; }
            set { strings = value; }
        }

        // If true, both original and translation will be converted to ASCII before comparison
        public bool UseASCII
        {
            get { return useascii; }
            set { useascii = value; }
        }

        #region Digits

        // ********************************
        // Digits Check
        // ********************************

        private string ConvertDigitsToASCII(Cul culture, string value)
        {
            // Each of the ten entries in NativeDigits, indexed 0 to 9, is replaced by the ASCII
            // digit with the same index. Where a culture's native digits are already ASCII, each
            // Replace leaves the text unchanged.
            for (int i = 0; i < 10; i++)
            {
                value = value.Replace(culture.NumberFormat.NativeDigits[i], i.ToString());
            }
            
            return value;
        }

        // Decimal part of a floating point number will be lost when using double.TryParse
        private List<double> GetNumbers(string value)
        {
            List<double> list = new List<double>();
            string number = "";
            foreach (char c in value)
            {
                if (char.IsDigit(c))
                {
                    number += c;
                }
                else
                {
                    if (number.Length > 0)
                    {
                        double d;
                        if (double.TryParse(number, out d))
                        {
                            list.Add(d);
                        }

                        number = "";
                    }
                }
            }

            if (number.Length > 0)
            {
                double d;
                if (double.TryParse(number, out d))
                {
                    list.Add(d);
                }

                number = "";
            }

            return list;
        }

        // Verifies that numeric tags in source and target are equivalent
        public bool CheckDigits(string value1, string value2)
        {
            // A null on either side counts as a mismatch rather than throwing; CheckCharacters and
            // CheckStrings do the same.
            if (value1 == null || value2 == null)
            {
                return false;
            }

            if (useascii)
            {
                value1 = ConvertDigitsToASCII(culture1, value1);
                value2 = ConvertDigitsToASCII(culture2, value2);
            }

            // Only the NumericPartsCount, DiffNumericPartsCount and NumericParts members are used,
            // so the comparison depends entirely on how NumericSplitter splits each text.
            NumericSplitter ns1 = new NumericSplitter(value1);
            NumericSplitter ns2 = new NumericSplitter(value2);
            // Both counts must match before any values are compared, and the loop below indexes
            // np2 by np1's length on the strength of this check.
            if (ns1.NumericPartsCount != ns2.NumericPartsCount || ns1.DiffNumericPartsCount != ns2.DiffNumericPartsCount)
            {
                return false;
            }

            List<string> np1 = ns1.NumericParts;
            List<string> np2 = ns2.NumericParts;
            // Sorting both lists makes the result independent of word order: "3 of 10" and "10 von
            // 3" give the same sorted parts and pass.
            np1.Sort();
            np2.Sort();
            for (int i = 0; i < np1.Count; i++)
            {
                if (!np1[i].Equals(np2[i]))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Digits

        #region Characters

        // ********************************
        // Characters Check
        // ********************************

        private string ConvertCharsToASCII(Cul culture, string value, string refvalue)
        {
            // Arabic cultures are returned unchanged, and a culture that is not CJK, Spanish or
            // Greek is also returned as given.
            if (!culture.IsArabicCulture)
            {
                if (culture.IsCJK)
                {
                    value = value.Replace('\u3000', ' ');	// IDEOGRAPHIC SPACE
                    value = value.Replace('、', ',');		// IDEOGRAPHIC COMMA
                    value = value.Replace('。', '.');		// IDEOGRAPHIC FULL STOP
                    // The double angle brackets become apostrophes and the single angle brackets
                    // become double quotes, so a character check on quotes counts these as the
                    // ASCII forms.
                    value = value.Replace('《', '\'');		// LEFT DOUBLE ANGLE BRACKET
                    value = value.Replace('》', '\'');		// RIGHT DOUBLE ANGLE BRACKET
                    value = value.Replace('〈', '"');		// LEFT ANGLE BRACKET
                    value = value.Replace('〉', '"');		// RIGHT ANGLE BRACKET
                    value = value.Replace('！', '!');		// FULLWIDTH EXCLAMATION MARK
                    value = value.Replace('＂', '"');		// FULLWIDTH QUOTATION MARK
                    value = value.Replace('＃', '#');		// FULLWIDTH NUMBER SIGN
                    value = value.Replace('＄', '$');		// FULLWIDTH DOLLAR SIGN
                    value = value.Replace('％', '%');		// FULLWIDTH PERCENT SIGN
                    value = value.Replace('＆', '&');		// FULLWIDTH AMPERSAND
                    value = value.Replace('＇', '\'');	// FULLWIDTH APOSTROPHE
                    value = value.Replace('（', '(');		// FULLWIDTH LEFT PARENTHESIS
                    value = value.Replace('）', ')');		// FULLWIDTH RIGHT PARENTHESIS
                    value = value.Replace('＊', '*');		// FULLWIDTH ASTERISK
                    value = value.Replace('＋', '+');		// FULLWIDTH PLUS SIGN
                    value = value.Replace('，', ',');		// FULLWIDTH COMMA
                    value = value.Replace('－', '-');		// FULLWIDTH HYPHEN-MINUS
                    value = value.Replace('．', '.');		// FULLWIDTH FULL STOP
                    value = value.Replace('／', '/');		// FULLWIDTH SOLIDUS
                    value = value.Replace('：', ':');		// FULLWIDTH COLON
                    value = value.Replace('；', ';');		// FULLWIDTH SEMICOLON
                    value = value.Replace('＜', '<');		// FULLWIDTH LESS-THAN SIGN
                    value = value.Replace('＝', '=');		// FULLWIDTH EQUALS SIGN
                    value = value.Replace('＞', '>');		// FULLWIDTH GREATER-THAN SIGN
                    value = value.Replace('？', '?');		// FULLWIDTH QUESTION MARK
                    value = value.Replace('＠', '@');		// FULLWIDTH COMMERCIAL AT
                    value = value.Replace('［', '[');		// FULLWIDTH LEFT SQUARE BRACKET
                    value = value.Replace('＼', '\\');	// FULLWIDTH REVERSE SOLIDUS
                    value = value.Replace('］', ']');		// FULLWIDTH RIGHT SQUARE BRACKET
                    value = value.Replace('＾', '^');		// FULLWIDTH CIRCUMFLEX ACCENT
                    value = value.Replace('＿', '_');		// FULLWIDTH LOW LINE
                    value = value.Replace('｀', '`');		// FULLWIDTH GRAVE ACCENT
                    value = value.Replace('｛', '{');		// FULLWIDTH LEFT CURLY BRACKET
                    value = value.Replace('｜', '|');		// FULLWIDTH VERTICAL LINE
                    value = value.Replace('｝', '}');		// FULLWIDTH RIGHT CURLY BRACKET
                    value = value.Replace('～', '~');		// FULLWIDTH TILDE
                    value = value.Replace('｡', '.');		// HALFWIDTH IDEOGRAPHIC FULL STOP
                    value = value.Replace('､', ',');		// HALFWIDTH IDEOGRAPHIC COMMA
                }
                else if (culture.Name.StartsWith("es-") || culture.Name == "es")
                {
                    // Spanish
                    value = value.Replace('¡', '!');
                    // Inverted marks become plain ones, so "¿Listo?" holds two '?' after
                    // conversion and is compared as such against the other text.
                    value = value.Replace('¿', '?');
                }
                else if (culture.TwoLetterISOLanguageName == "el")
                {
                    // Greek
                    if (refvalue.Contains("?"))
                    {
                        // In Greek a semicolon serves as a question mark, so ';' becomes '?' only
                        // when the other text has a '?'. For example, "Ready?" against "Έτοιμο;"
                        // then counts one '?' on each side. Otherwise real semicolons are kept.
                        value = value.Replace(';', '?');
                    }
                }
            }

            return value;
        }

        // Verifies that the specified characters in source and target are equivalent
        public bool CheckCharacters(string value1, string value2)
        {
            if (value1 == null || value2 == null)
            {
                return false;
            }

            // Create dictionaries
            Dictionary<char, int> dic1 = new Dictionary<char, int>();
            Dictionary<char, int> dic2 = new Dictionary<char, int>();
            // Both dictionaries get the same keys with zero counts, which lets the final loop look
            // up dic2[pair.Key] without checking for the key first.
            foreach (char c in characters)
            {
                dic1.Add(c, 0);
                dic2.Add(c, 0);
            }

            if (useascii)
            {
                value1 = ConvertCharsToASCII(culture1, value1, value2);
                // This call runs after value1 has been converted, so the Greek rule sees the
                // converted source, including a '?' produced from a full-width '？'.
                value2 = ConvertCharsToASCII(culture2, value2, value1);
            }

            // Find characters in the string and set status
            foreach (char c in value1)
            {
                // Characters not in the list are ignored. For example, with {'!', '.'}, "Hi!"
                // against "Salut !" gives '!' once and '.' zero times on both sides, so the check
                // passes despite the extra space.
                if (dic1.ContainsKey(c))
                {
                    dic1[c]++;
                }
            }

            foreach (char c in value2)
            {
                if (dic2.ContainsKey(c))
                {
                    dic2[c]++;
                }
            }

            // Verifies that all filtered characters occur an equal number of times
            foreach (KeyValuePair<char, int> pair in dic1)
            {
                // Iterating dic1 alone is enough because both dictionaries hold exactly the same
                // keys.
                if (dic2[pair.Key] != pair.Value)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Characters

        #region Strings

        // ********************************
        // Strings Check
        // ********************************

        // Verifies that strings in source and target are equivalent
        public bool CheckStrings(string value1, string value2)
        {
            if (value1 == null || value2 == null)
            {
                return false;
            }

            int index = 0;
            int count1 = 0;
            int count2 = 0;

            if (useascii)
            {
                // The strings check applies the same punctuation conversion as the characters
                // check but not the digit conversion.
                value1 = ConvertCharsToASCII(culture1, value1, value2);
                value2 = ConvertCharsToASCII(culture2, value2, value1);
            }

            foreach (string s in strings)
            {
                // Find strings in sources and targets, and compare their occurences
                index = 0;
                count1 = 0;
                count2 = 0;
                // Each search restarts one character after the last match rather than after its
                // end, so overlapping matches count: "aa" occurs twice in "aaa".
                while ((index = value1.IndexOf(s, index)) != -1)
                {
                    count1++;
                    index++;
                }

                index = 0;
                while ((index = value2.IndexOf(s, index)) != -1)
                {
                    count2++;
                    index++;
                }

                // Only counts are compared, not positions, so a substring moved elsewhere in the
                // translation still passes.
                if (count1 != count2)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Strings
    }
}
