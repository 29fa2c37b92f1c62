using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telvinia.Drawing.Text {
	/// <summary>
	/// Plain text measuring and drawing helpers (GDI in the original) over System.Drawing.
	/// </summary>
	public static class GDI {
		/// <summary>
		/// The LOGFONT height (negative: character height in pixels) of a font of the given points.
		/// </summary>
		public static int GetLogFontHeight(Graphics g, int points) {
			return -(int)Math.Round(points * g.DpiY / 72f);
		}

		public static int GetAverageCharWidth(Graphics g, Font font) {
			const string sample = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
			return Math.Max(1, (Layout.MeasureString(g, font, sample) + sample.Length / 2) / sample.Length);
		}

		/// <summary>
		/// Width and height of a single-line text.
		/// </summary>
		public static Size GetTextSize(Graphics g, Font font, string text) {
			if (string.IsNullOrEmpty(text))
				return new Size(0, font.Height);
			return new Size(Layout.MeasureString(g, font, text), font.Height);
		}

		/// <summary>
		/// Size of a text with line breaks; flags are TextFormatFlags.
		/// </summary>
		public static Size GetMultilineTextSize(Graphics g, Font font, string text, int flags) {
			if (string.IsNullOrEmpty(text))
				return new Size(0, font.Height);
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			int width = 0;
			foreach (string line in lines)
				width = Math.Max(width, Layout.MeasureString(g, font, line));
			return new Size(width, lines.Length * font.Height);
		}

		/// <summary>
		/// Draws text on a filled background at (x, y), clipped to clip.
		/// </summary>
		public static void DrawString(string text, Graphics g, Font font, Color fore, Color back, int x, int y, Rectangle clip) {
			Size size = GetTextSize(g, font, text);
			Region old = g.Clip;
			g.SetClip(clip, System.Drawing.Drawing2D.CombineMode.Intersect);
			using (SolidBrush b = new SolidBrush(back))
				g.FillRectangle(b, x, y, size.Width, size.Height);
			using (SolidBrush f = new SolidBrush(fore))
				lock (Layout.Format)
					g.DrawString(text, font, f, x, y, Layout.Format);
			g.Clip = old;
			old.Dispose();
		}
	}
}
