namespace Telvinia.Drawing.Text {
	/// <summary>
	/// Attributes of one run of a line: character range, selection, whether an image splits
	/// the line before it, COLORREF colours (-1: none) and font.
	/// </summary>
	public class UniscribeAttr {
		public int start;
		public int length;
		public bool selected;
		public bool splitter;
		public int bgcolor = -1;
		public int fgcolor;
		public LogFont font = new LogFont();
	}

	public static class TextHelpers {
		/// <summary>
		/// A new attribute with the system default font, black text and no background.
		/// </summary>
		public static UniscribeAttr GetDefaultAttr() {
			UniscribeAttr attr = new UniscribeAttr();
			System.Drawing.SystemFonts.DefaultFont.ToLogFont(attr.font, Layout.MeasureGraphics);
			return attr;
		}
	}
}
