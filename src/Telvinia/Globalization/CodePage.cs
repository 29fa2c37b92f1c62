/*
 * Holds a named character set: chars keeps the data string in order with duplicates, while
 * searchme indexes each distinct character for constant-time membership tests.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telvinia.Globalization
{
    public class CodePage
    {
        public Dictionary<char, bool> searchme;
        public string Name { get; set; }
        public List<char> chars { get; set; }
        /// <summary>
        /// A null data string throws at ToList before any field is set.
        /// </summary>
        public CodePage(string name, string data)
        {
            chars = data.ToList();
            Name = name;

            // Adding only the first occurrence keeps repeated characters in data from making
            // Dictionary.Add throw.
            searchme = new Dictionary<char, bool>(data.Length);
            foreach (char c in data)
            {
                if (!searchme.ContainsKey(c))
                    searchme.Add(c, true);
            }

        }
        private bool Contains(char c)
        {
            if (searchme.ContainsKey(c))
                return true;
            else
                return false;
        }
        private bool ContainsAny(string s)
        {
            foreach (char c in s)
            {
                if (searchme.ContainsKey(c))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// An empty string gives true here and false from ContainsAny.
        /// </summary>
        private bool ContainsAll(string s)
        {
            foreach (char c in s)
            {
                if (!searchme.ContainsKey(c))
                    return false;
            }
            return true;
        }
    }
}
