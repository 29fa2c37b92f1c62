/*
 * Holds the styling of one text span (font, foreground colour and background colour) together with
 * the span's start offset and length. Clone gives each copy its own font object, and CompareTo
 * orders spans by position.
 */
using System;
using System.Drawing;

namespace Telvinia.Data.RalroRix
{
	[Serializable]
	public class FormatInformation : ICloneable, IComparable
	{
		/// <summary>
		/// Shared default made from the system default font and no foreground colour. The
		/// two-argument constructor leaves the background as Color.Empty through the field
		/// initializer.
		/// </summary>
		public static FormatInformation Empty = new FormatInformation(SystemFonts.DefaultFont, Color.Empty);
		
		private Font _font;
		private int _start;
		private int _length;
		private Color _fgcolor = Color.Empty;
		private Color _bgcolor = Color.Empty;
		
		public FormatInformation(Font font, Color fgcolor, Color bgcolor) {
			this._font = font;
			this._fgcolor = fgcolor;
			this._bgcolor = bgcolor;
		}
		
		public FormatInformation(Font font, Color fgcolor)
		{
			this._font = font;
			this._fgcolor = fgcolor;
		}
		
		public Font Font{
			set{
				this._font = value;
			}
			get{
				return this._font;
			}
		}
		
		public Color FgColor{
			set{
				this._fgcolor = value;
			}
			get{
				return _fgcolor;
			}
		}

		public Color BgColor{
			set{
				this._bgcolor = value;
			}
			get{
				return _bgcolor;
			}
		}

		/// <summary>
		/// The font is copied through Font.Clone so the copy can be restyled on its own. Start and
		/// Length are set afterwards because no constructor takes them.
		/// </summary>
		public virtual object Clone()
		{
			FormatInformation fmt;
			if(Font != null)
				fmt = new FormatInformation((Font)Font.Clone(), FgColor, BgColor);
			else
				fmt = new FormatInformation(null, FgColor, BgColor);
			fmt.Start = this.Start;
			fmt.Length = this.Length;
			return fmt;
		}

		public int Start{
			get{
				return _start;
			}
			set{
				_start = value;
			}
		}

		public int Length{
			get{
				return _length;
			}
			set{
				_length = value;
			}
		}

		#region IComparable Members

		/// <summary>
		/// Orders by Start, then by Length. For example, spans (5,3) against (5,7) give -1, and
		/// equal start and length give 0.
		/// </summary>
		public int CompareTo(object obj)
		{
			FormatInformation fmt = obj as FormatInformation;
		
			if(Start < fmt.Start)
				return -1;
			if(Start == fmt.Start){
				if(Length < fmt.Length)
					return -1;
				if(Length > fmt.Length)
					return 1;				
			}else if(Start > fmt.Start){
				return 1;
			}
			return 0;
		}

		#endregion
	}
}
