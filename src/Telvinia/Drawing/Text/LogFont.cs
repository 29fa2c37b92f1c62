using System.Drawing;
using System.Runtime.InteropServices;

namespace Telvinia.Drawing.Text {
	/// <summary>
	/// LOGFONT layout, filled by Font.ToLogFont. CreateFont turns it back into a Font.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public class LogFont {
		public int lfHeight;
		public int lfWidth;
		public int lfEscapement;
		public int lfOrientation;
		public int lfWeight;
		public byte lfItalic;
		public byte lfUnderline;
		public byte lfStrikeOut;
		public byte lfCharSet;
		public byte lfOutPrecision;
		public byte lfClipPrecision;
		public byte lfQuality;
		public byte lfPitchAndFamily;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string lfFaceName = "";

		internal string Key {
			get { return lfFaceName + "|" + lfHeight + "|" + lfWeight + "|" + lfItalic + lfUnderline + lfStrikeOut; }
		}

		/// <summary>
		/// The font described here; the height is taken in pixels (negative: character height).
		/// </summary>
		internal Font CreateFont() {
			FontStyle style = FontStyle.Regular;
			if (lfWeight >= 600) style |= FontStyle.Bold;
			if (lfItalic != 0) style |= FontStyle.Italic;
			// no Underline style: libgdiplus leaves its line out where it is under a pixel thick (DejaVu Sans
			// below 16 px) and draws it elsewhere; the layout draws the line itself (Layout.DrawRun)
			if (lfStrikeOut != 0) style |= FontStyle.Strikeout;
			float size = lfHeight == 0 ? 12 : System.Math.Abs(lfHeight);
			string face = string.IsNullOrEmpty(lfFaceName) ? SystemFonts.DefaultFont.Name : lfFaceName;
			return new Font(face, size, style, GraphicsUnit.Pixel);
		}
	}
}
