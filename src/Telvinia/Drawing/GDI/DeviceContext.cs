using System.Drawing;

namespace Telvinia.Drawing.GDI {
	/// <summary>
	/// Device context operations of the text layer, done over System.Drawing.
	/// </summary>
	public static class DeviceContext {
		/// <summary>
		/// Marks the rectangle as inverted (selected): System.Drawing has no XOR raster
		/// operation, so the area is covered with the translucent highlight colour.
		/// </summary>
		public static void InvertRect(Graphics g, Rectangle rect) {
			using (SolidBrush brush = new SolidBrush(Color.FromArgb(128, SystemColors.Highlight)))
				g.FillRectangle(brush, rect);
		}
	}
}
