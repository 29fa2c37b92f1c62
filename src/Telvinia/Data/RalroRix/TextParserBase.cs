using System;
using System.Drawing;

using Telvinia.TE.Components;

namespace Telvinia.Data.RalroRix
{
    /// <summary> Base for parsing a String to a IDocument and vice versa
    /// </summary>
    public abstract class TextParserBase
    {
        /// <summary> parse the data string 
        /// </summary>
        public abstract IDocument ParseData(String data);
        public abstract String GetData(IDocument content);
        
        protected Color _def_fg_color = Color.Black; 
        protected Color _def_bg_color = Color.White;
        protected Font _def_font = SystemFonts.DefaultFont;

        /// <summary> Default Font for the data
        /// </summary>
        public Font DefaultFont
        {
            set { _def_font = value; }
            get { return _def_font; }
        }
            
        /// <summary> Default Forecolor for the data
        /// </summary>
        public Color DefaultForeColor
        {
            set { _def_fg_color = value; }
            get { return _def_fg_color; }

        }
            
        /// <summary> Default BackColor for the data
        /// </summary>
        public Color DefaultBackColor
        {
            set {_def_bg_color = value;}
            get { return _def_bg_color; }
        }     
    }

}
