using System.Drawing;

namespace Telvinia.Drawing.GDI {
	/// <summary>
	/// Colour conversions between System.Drawing colours and the COLORREF values (0x00BBGGRR)
	/// the text layer keeps in its run attributes. A fully transparent colour gives -1 (no fill).
	/// </summary>
	public static class GDIHelpers {
		public static int GetRBGFromColor(Color color) {
			if (color.IsEmpty || color.A == 0)
				return -1;
			return ColorTranslator.ToWin32(color);
		}

		public static Color GetColorFromRBG(int colorref) {
			if (colorref == -1)
				return Color.Empty;
			return ColorTranslator.FromWin32(colorref);
		}
	}
}
