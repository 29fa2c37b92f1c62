using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Telvinia.Globalization
    {
    partial class CodePages
        {
        private static string chars31;
        private static Dictionary<string, string> WinCPNames;
        private static Dictionary<string, string> shortToLong;
        internal static Dictionary<string, string> pages2;
        internal static Dictionary<string, string> pages;

        private static string setChars31()
            {
            string s = "";
            for (Int32 i = 1; i < 32; i++)
                s += (char)i;
            return chars31 = s;
            }
        }
    }
