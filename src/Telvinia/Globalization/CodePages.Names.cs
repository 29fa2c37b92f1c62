/*
 * Builds code page name tables: one maps each installed encoding's name to its display name,
 * another keys each short name, or its long and display names, to its description. createPages2
 * reads shortToLong, WinCPNames and pages, so they must be filled first.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Telvinia.Globalization {
    internal partial class CodePages {
        static string chars31="";
        static Dictionary<string, string> WinCPNames;
        static Dictionary<string, string> shortToLong;

        internal static Dictionary<string, string> pages2;
        /// <summary>
        /// Add throws on a repeated name; the catch skips it, so the first one wins.
        /// </summary>
        static Dictionary<string, string> createWInCPNames() {
            Dictionary<string, string> ans = new Dictionary<string, string>();
            EncodingInfo[] cpList = Encoding.GetEncodings();
            foreach (EncodingInfo cp in  cpList) {
                try {
                    ans.Add(cp.Name, cp.DisplayName);
                } catch (Exception) { }
            }
            return ans;
        }

        private static Dictionary<string, string> createPages2() {
            Dictionary<string, string> ans = new Dictionary<string, string>();
            string tmpname;
            // Entries missing from WinCPNames or pages, or repeating a key, throw and are dropped.
            foreach (string tmp in shortToLong.Keys) {
                try {
                    if (shortToLong[tmp] != null) {//if it has a long name
                        tmpname = shortToLong[tmp];
                        ans.Add(tmpname + "  <=>  " + WinCPNames[tmpname], chars31 + pages[tmp]);
                        // codepage presents as desc<=>longDesc  :: desc
                    } else {//if it does not
                        ans.Add(tmp, chars31 + pages[tmp]);
                        //codepage presents as desc  :: desc
                    }
                } catch (Exception) { 
                }
            }
            // Also stored in pages2, so callers can use the field after this call.
            return pages2 = ans;
        }

        internal static Dictionary<string, string> pages;
    }
}
