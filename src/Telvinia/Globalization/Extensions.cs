/*
 * Wraps culture-sensitive .NET conversion, casing, comparison and date formatting so each takes a
 * Cul and passes on the culture held in its cul field. ExtConvert.ToDateTime and ExtString.Compare
 * are plain static methods; the rest are extension methods on string, DateTime and char.
 */
using System;

namespace Telvinia.Globalization
{
    /// <summary>
    /// Converts a string to a datetime using specified culture
    /// </summary>
	public static class ExtConvert
	{
	    public static DateTime ToDateTime(string s, Cul c)
	    {
	        return Convert.ToDateTime(s, c.cul);
	    }
	}
    
    public static class ExtString
    {
        public static string ToLower(this string s, Cul c)
        {
            return s.ToLower(c.cul);
        }
        public static string ToUpper(this string s, Cul c)
        {
            return s.ToUpper(c.cul);
        }
        public static int Compare(string s1, string s2, bool ignoreCase, Cul c)
        {
            // Returns negative, zero or positive like string.Compare, ordering by the wrapped
            // culture's rules.
            return string.Compare(s1, s2, ignoreCase, c.cul);
        }
    }
    
    
    public static class ExtDateTime
	{
	    /// <summary>
	    /// Converts a datetime to a string using another culture
	    /// </summary>
		public static string ToString(this DateTime dt, string s, Cul c)
		{
    		return dt.ToString(s, c.cul);
		}
		
		/// <summary>
		/// Formats with the culture's default date pattern rather than a custom format string.
		/// </summary>
		public static string ToString(this DateTime dt, Cul c)
		{
		    return dt.ToString(c.cul);
		}    
	}
	
    public static class ExtChar
    {
        public static char ToUpper(this char s, Cul c)
        {
            return char.ToUpper(s, c.cul);
        }
        public static char ToLower(this char s, Cul c)
        {
            return char.ToLower(s, c.cul);
        }
    }
}
