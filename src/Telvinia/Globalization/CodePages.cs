/*
 * Builds the string of control characters 1 to 31, stores it in the shared chars31 field and
 * returns it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Telvinia.Globalization
    {
    partial class CodePages
        {
        private static string setChars31()
            {
            string s = "";
            for (Int32 i = 1; i < 32; i++)
                s += (char)i;
            return chars31 = s;
            }
        }
    }
