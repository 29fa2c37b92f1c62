using System;
using System.Reflection;
using System.ComponentModel;

using Telvinia;
using Telvinia.Drawing.Text;
using Telvinia.TE.Components;

namespace Telvinia.Data.RalroRix
{
    /// <summary>Information about the current state of an editor
    /// </summary>
    public class EditContext 
    {

        /// <summary> Any value of a field in this class that is no valid value, e.g. column number, line number, or size
        /// </summary>
        public const string NOT_AVAILABLE = "";
    
        /// <summary>Description of characters that may be passed as <c>charDesc</c> to 
        /// <c>getLimitString()</c>,
        /// <c>getCurrentString()</c> and 
        /// <c>getCompleteCursorString()</c> 
        /// </summary>
        public const string CHAR_DESC   = "Zchn";

        /// <summary>Description inserted by <c>getCurrentString()</c>
        /// before the <c>CurChars</c> field
        /// </summary>
        public const string AKTUELL = "Akt"; 

        /// <summary>Description inserted by 
        /// <c>getLimitString()</c> 
        /// before the <c>MaxChars</c> or <c>MaxCols</c> field
        /// </summary>
        public const string MAXIMUM = "Max"; 

        /// <summary>Description inserted by 
        /// <c>getCompleteCursorString()</c>
        /// before <c>CaretChars</c>, <c>Caret.Line</c> 
        /// and <c>Caret.Col</c>
        /// </summary>
        public const string CURSOR = "Cursor";

        /// <summary>Description inserted by 
        /// <c>getSelectString()</c> 
        /// before 
        /// <c>MarkLen</c>
        /// </summary>
        public const string SELECT = "Sel";

        public const string PER_LINE = "/line";

        public const string PER_TOTAL = "/tot.";

        public bool Narrowed;

        public IPosition Caret { get; set; }

        /// <summary>Currentposition without tabs/SchriftZspalten
        /// </summary>
        public int CurCols = -1;

        public int CurLins = -1; //and not yet used

        /// <summary>Maximum possibility position without tabs/SchriftZspalten
        /// </summary>
        public int MaxCols = -1; 

        public int MaxLins = -1;

        /// <summary>Maximum possibility position with tabs/SchriftZspalten
        /// </summary>
        public int MaxChars = -1; 

        /// <summary>Current position with tabs/SchriftZspalten
        /// </summary>
        public int CurChars = -1; 

        /// <summary>Current position with tabs/SchriftZspalten 
        /// </summary>
        public int CaretChars = -1;

        public int MarkLen = -1; /*wenn vorhanden*/
   
        public int MarkStart = -1; 

        public int MarkStop = -1; /*gestoppt bei*/

        public EditContext()
        {
            setDefaults();
        }

        public void setDefaults()
        {
            Caret = EmptyPosition.Instance; 

            // the counters are public int fields: all back to -1 (not available)
            foreach (FieldInfo fi in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (fi.FieldType == typeof(int))
                {
                    fi.SetValue(this, -1);
                }
            }

        }

        public void setDefaultsCaret()
        {
            Caret = EmptyPosition.Instance; 
            CurCols = -1;
            CaretChars = -1;
        }

        /// <summary>Gets string with Maximum Value length (if not reached) and amount of columns per line maximum
        /// </summary>
        public string getLimitString(string preceed = MAXIMUM, string charDesc = "", String succeedLine = PER_LINE, String succeedTotal = PER_TOTAL)
        {
            if (MaxChars < 0)
            {
                if (MaxCols < 0)
                    return NOT_AVAILABLE;
                else 
                    return preceed + MaxCols + charDesc + succeedLine;
            }
            else
                return String.Format("{0}{1}{2}{3}", preceed, MaxChars, charDesc, succeedTotal);
        }

        /// <summary>Gets string with <c>CurChars</c> and preceeding <c>header</c>
        /// </summary>
        public string getCurrentString(string preceed = AKTUELL, string charDesc = "")
        {
            if (CurChars < 0)
                return NOT_AVAILABLE;
            return String.Format("{0}{1}{2}", preceed, CurChars, charDesc);
        }

        /// <summary>Gets first string with <c>CaretChars</c> and preceeding header
        /// </summary>
        public string getCursorStringPart1(string charDesc)
        {
            if (Caret == EmptyPosition.Instance)
                return NOT_AVAILABLE;
            return String.Format(" {0}{1}[", CaretChars, charDesc);
        }

        /// <summary>Gets the second string with line and preceeding header
        /// </summary>
        public string getCursorStringPart2(string charDesc)
        {
            if (Caret == EmptyPosition.Instance)
                return NOT_AVAILABLE;
            return String.Format(" {0,2}{1}|", (Caret.Line + 1).ToString(), charDesc);
        }

        /// <summary>Gets the second string with column and preceeding header
        /// </summary>
        public string getCursorStringPart3(string charDesc)
        {
            if (Caret == EmptyPosition.Instance)
                return NOT_AVAILABLE;
            return String.Format(" {0}{1}]", Caret.Column.ToString(), charDesc);
        }

        /// <summary>Gets current cursor position with preceeding header
        /// </summary>
        public string getCompleteCursorString(string preceed = CURSOR, string charDesc = "")
        {
            if (Caret == EmptyPosition.Instance)
                return NOT_AVAILABLE;
            return String.Format("{0}{1} {2}[{3}|{4}]", preceed, charDesc, CaretChars, Caret.Line + 1, Caret.Column);
        }

        /// <summary>Gets the currently marked count of character and succeeding 
        /// description if <c>MarkLen</c> is valid
        /// </summary>
        public string getSelectString(string preceed = SELECT, string charDesc = "")
        {
            if (MarkLen > 0) 
                return String.Format("{0}{1}{2}", preceed, MarkLen, charDesc);
            else
                return NOT_AVAILABLE;
        }
    }
}
