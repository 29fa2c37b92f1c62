using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Telvinia.Drawing.Text {
	/// <summary>
	/// Line layout over System.Drawing in place of Uniscribe. A context caches fonts; an analysis
	/// lays out one line: it splits the text into runs by attribute and writing direction, orders
	/// the runs visually (right-to-left runs reversed), measures every character cluster and keeps
	/// caret stops and word breaks. Both are handed out as handles (IntPtr) like the native API.
	/// </summary>
	public static class Uniscribe {
		public static IntPtr CreateContext() {
			return Layout.Register(new LayoutContext());
		}

		public static void FreeContext(IntPtr context) {
			Layout.Release(context);
		}

		public static IntPtr Analyse(IntPtr context, Graphics g, string text, UniscribeAttr[] attrs, bool rtl) {
			LayoutContext ctx = Layout.Get(context) as LayoutContext;
			if (ctx == null) ctx = new LayoutContext();
			return Layout.Register(new Layout(ctx, g, text ?? "", attrs, rtl));
		}

		public static void FreeAnalysis(IntPtr analysis) {
			Layout.Release(analysis);
		}

		public static Size GetSize(Graphics g, IntPtr analysis) {
			Layout layout = Layout.Get(analysis) as Layout;
			return layout == null ? Size.Empty : new Size(layout.Width, layout.Height);
		}

		/// <summary>
		/// Draws the visual run at p and moves p.X behind it.
		/// </summary>
		public static void DrawRun(Graphics g, Rectangle clip, ref Point p, int height, IntPtr analysis, int run) {
			Layout layout = Layout.Get(analysis) as Layout;
			if (layout == null || run < 0 || run >= layout.Runs.Count) return;
			p.X += layout.DrawRun(g, clip, p, height, layout.Runs[run], Color.Empty);
		}

		/// <summary>
		/// Draws the whole line at p (runs in visual order) and moves p.X behind it.
		/// </summary>
		public static void Draw(Graphics g, Rectangle clip, ref Point p, int height, IntPtr analysis, Color back) {
			Layout layout = Layout.Get(analysis) as Layout;
			if (layout == null) return;
			foreach (Layout.Run run in layout.Runs)
				p.X += layout.DrawRun(g, clip, p, height, run, back);
		}
	}

	/// <summary>
	/// A layout context. Fonts and measured cluster widths are shared by all contexts (every grid
	/// cell has one), keyed by font and screen resolution.
	/// </summary>
	internal class LayoutContext {
		private static readonly Dictionary<string, Font> _fonts = new Dictionary<string, Font>();
		private static readonly Dictionary<string, Dictionary<string, int>> _widths = new Dictionary<string, Dictionary<string, int>>();

		public Font GetFont(LogFont lf) {
			if (lf == null) return SystemFonts.DefaultFont;
			string key = lf.Key;
			Font font;
			lock (_fonts) {
				if (!_fonts.TryGetValue(key, out font)) {
					font = lf.CreateFont();
					_fonts[key] = font;
				}
			}
			return font;
		}

		/// <summary>
		/// The measured cluster widths of a font at the resolution of g.
		/// </summary>
		public Dictionary<string, int> Widths(Graphics g, Font font) {
			string key = font.Name + "|" + font.Size + "|" + (int)font.Style + "|" + (g == null ? 96 : (int)g.DpiX);
			Dictionary<string, int> widths;
			lock (_widths) {
				if (!_widths.TryGetValue(key, out widths)) {
					widths = new Dictionary<string, int>();
					_widths[key] = widths;
				}
			}
			return widths;
		}

		public int Measure(Graphics g, Font font, Dictionary<string, int> widths, string cluster) {
			int width;
			lock (widths) {
				if (widths.TryGetValue(cluster, out width))
					return width;
			}
			if (cluster == "\t")
				width = 4 * Layout.MeasureString(g, font, " ");
			else
				width = Layout.MeasureString(g, font, cluster);
			lock (widths)
				widths[cluster] = width;
			return width;
		}
	}

	/// <summary>
	/// The layout of one line (see Uniscribe).
	/// </summary>
	internal class Layout {
		internal class Run {
			public int Start;
			public int Length;
			public bool Rtl;
			public int Level;
			public UniscribeAttr Attr;
			public Font Font;
			public int X;
			public int Width;
			public int Whole = -1;   // 1: drawn as one string (see DrawRun), 0: cluster by cluster
		}

		private static readonly Dictionary<long, object> _handles = new Dictionary<long, object>();
		private static long _next = 1;
		private static Graphics _measure;
		private static StringFormat _format;

		internal static IntPtr Register(object o) {
			lock (_handles) {
				long id = _next++;
				_handles[id] = o;
				return new IntPtr(id);
			}
		}

		internal static object Get(IntPtr handle) {
			lock (_handles) {
				object o;
				return _handles.TryGetValue(handle.ToInt64(), out o) ? o : null;
			}
		}

		internal static void Release(IntPtr handle) {
			lock (_handles)
				_handles.Remove(handle.ToInt64());
		}

		internal static Layout GetLayout(IntPtr handle) {
			return Get(handle) as Layout;
		}

		internal static Graphics MeasureGraphics {
			get {
				if (_measure == null)
					_measure = Graphics.FromImage(new Bitmap(1, 1));
				return _measure;
			}
		}

		internal static StringFormat Format {
			get {
				if (_format == null) {
					_format = (StringFormat)StringFormat.GenericTypographic.Clone();
					_format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
				}
				return _format;
			}
		}

		internal static int MeasureString(Graphics g, Font font, string text) {
			lock (Format)
				return (int)Math.Ceiling((g ?? MeasureGraphics).MeasureString(text, font, PointF.Empty, Format).Width);
		}

		public readonly string Text;
		public readonly List<Run> Runs = new List<Run>();
		public readonly int Width;
		public readonly int Height;
		private readonly bool _baseRtl;
		private readonly bool[] _rtl;
		private readonly int[] _left;      // visual left edge of the cluster of each character
		private readonly int[] _right;     // visual right edge
		private readonly bool[] _stop;     // a caret may stand before this character
		private readonly int[] _runOf;     // visual run index of each character

		public Layout(LayoutContext ctx, Graphics g, string text, UniscribeAttr[] attrs, bool rtl) {
			Text = text;
			_baseRtl = rtl;
			int len = text.Length;
			_rtl = new bool[len];
			_left = new int[len];
			_right = new int[len];
			_stop = new bool[len];
			_runOf = new int[len];

			// attribute of each character
			UniscribeAttr[] attrOf = new UniscribeAttr[len];
			bool[] split = new bool[len + 1];
			if (attrs != null) {
				foreach (UniscribeAttr a in attrs) {
					if (a == null) continue;
					int s = Math.Max(0, a.start), e = Math.Min(len, a.start + a.length);
					for (int i = s; i < e; i++) attrOf[i] = a;
					if (s < len) split[s] = true;
				}
			}
			UniscribeAttr last = null;
			for (int i = 0; i < len; i++) {
				if (attrOf[i] == null) attrOf[i] = last ?? (attrs != null && attrs.Length > 0 ? attrs[0] : TextHelpers.GetDefaultAttr());
				last = attrOf[i];
			}

			ResolveDirections(text, rtl, _rtl);

			// logical runs: same attribute and direction
			List<Run> logical = new List<Run>();
			for (int i = 0; i < len; i++) {
				if (i == 0 || split[i] || attrOf[i] != attrOf[i - 1] || _rtl[i] != _rtl[i - 1]) {
					Run r = new Run();
					r.Start = i;
					r.Rtl = _rtl[i];
					r.Level = rtl ? (r.Rtl ? 1 : 2) : (r.Rtl ? 1 : 0);
					r.Attr = attrOf[i];
					r.Font = ctx.GetFont(r.Attr.font);
					logical.Add(r);
				}
				logical[logical.Count - 1].Length++;
			}

			// visual order: reverse every sequence of runs at or above each level (rule L2)
			Runs.AddRange(logical);
			int maxLevel = 0;
			foreach (Run r in Runs) maxLevel = Math.Max(maxLevel, r.Level);
			for (int level = maxLevel; level >= 1; level--) {
				int i = 0;
				while (i < Runs.Count) {
					if (Runs[i].Level >= level) {
						int j = i;
						while (j < Runs.Count && Runs[j].Level >= level) j++;
						Runs.Reverse(i, j - i);
						i = j;
					} else i++;
				}
			}

			// measure clusters and place them
			int x = 0;
			int height = 0;
			for (int v = 0; v < Runs.Count; v++) {
				Run r = Runs[v];
				r.X = x;
				height = Math.Max(height, r.Font.Height);
				string part = text.Substring(r.Start, r.Length);
				int[] clusters = StringInfo.ParseCombiningCharacters(part);
				int n = clusters.Length;
				int[] widths = new int[n];
				Dictionary<string, int> known = ctx.Widths(g, r.Font);
				for (int c = 0; c < n; c++) {
					int cs = clusters[c], ce = c + 1 < n ? clusters[c + 1] : part.Length;
					widths[c] = ctx.Measure(g, r.Font, known, part.Substring(cs, ce - cs));
				}
				for (int k = 0; k < n; k++) {
					int c = r.Rtl ? n - 1 - k : k;
					int cs = clusters[c], ce = c + 1 < n ? clusters[c + 1] : part.Length;
					for (int i = cs; i < ce; i++) {
						_left[r.Start + i] = x;
						_right[r.Start + i] = x + widths[c];
						_runOf[r.Start + i] = v;
					}
					_stop[r.Start + cs] = true;
					x += widths[c];
				}
				r.Width = x - r.X;
			}
			Width = x;
			Height = height;
		}

		/// <summary>
		/// Strong right-to-left characters (Hebrew, Arabic, Syriac, Thaana, NKo, their presentation
		/// forms, RLM/RLE/RLO) and strong left-to-right letters keep their direction; digits follow
		/// left-to-right; neutrals take the direction of equal strong neighbours, else the base one.
		/// </summary>
		private static void ResolveDirections(string text, bool baseRtl, bool[] rtl) {
			int len = text.Length;
			int[] strong = new int[len]; // 1 = R, 2 = L, 0 = neutral
			for (int i = 0; i < len; i++) {
				char c = text[i];
				if ((c >= 0x0590 && c <= 0x08FF) || (c >= 0xFB1D && c <= 0xFDFF) || (c >= 0xFE70 && c <= 0xFEFF)
					|| c == 0x200F || c == 0x202B || c == 0x202E)
					strong[i] = 1;
				else if (char.IsLetterOrDigit(c) || c == 0x200E || c == 0x202A || c == 0x202D)
					strong[i] = 2;
				else if (char.IsLowSurrogate(c) && i > 0)
					strong[i] = strong[i - 1];
				else if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark && i > 0)
					strong[i] = strong[i - 1];
			}
			for (int i = 0; i < len; i++) {
				if (strong[i] != 0) {
					rtl[i] = strong[i] == 1;
					continue;
				}
				int before = 0, after = 0;
				for (int j = i - 1; j >= 0 && before == 0; j--) before = strong[j];
				for (int j = i + 1; j < len && after == 0; j++) after = strong[j];
				if (before != 0 && before == after)
					rtl[i] = before == 1;
				else
					rtl[i] = baseRtl;
			}
		}

		/// <summary>
		/// Paints one run at p: background (selection highlight, attribute colour or back) and text.
		/// Returns the run's width.
		/// </summary>
		public int DrawRun(Graphics g, Rectangle clip, Point p, int height, Run r, Color back) {
			Rectangle area = new Rectangle(p.X, p.Y, r.Width, Math.Max(height, Height));
			if (area.Right < clip.Left || area.Left > clip.Right)
				return r.Width;
			Color fg = global::Telvinia.Drawing.GDI.GDIHelpers.GetColorFromRBG(r.Attr.fgcolor);
			Color bg = global::Telvinia.Drawing.GDI.GDIHelpers.GetColorFromRBG(r.Attr.bgcolor);
			if (r.Attr.selected) {
				bg = SystemColors.Highlight;
				fg = SystemColors.HighlightText;
			}
			else if (bg.IsEmpty)
				bg = back;
			if (fg.IsEmpty) fg = Color.Black;
			if (!bg.IsEmpty) {
				using (SolidBrush brush = new SolidBrush(bg))
					g.FillRectangle(brush, area);
			}
			using (SolidBrush brush = new SolidBrush(fg)) {
				lock (Format) {
					// a left-to-right run whose glyphs sit where the clusters were measured (no kerning
					// or ligature in it) is drawn in one go; else cluster by cluster
					string part = Text.Substring(r.Start, r.Length);
					if (r.Whole == -1)
						r.Whole = !r.Rtl && part.IndexOf('\t') < 0
							&& (int)Math.Ceiling(g.MeasureString(part, r.Font, PointF.Empty, Format).Width) == r.Width ? 1 : 0;
					// an underlined run's line, on the pixel row below the baseline: the measured line height
					// split as the font's ascent and descent (see LogFont.CreateFont)
					if (r.Attr.font != null && r.Attr.font.lfUnderline != 0) {
						int a = r.Font.FontFamily.GetCellAscent(r.Font.Style), d = r.Font.FontFamily.GetCellDescent(r.Font.Style);
						g.FillRectangle(brush, p.X, p.Y + (int)Math.Ceiling(g.MeasureString(part, r.Font, PointF.Empty, Format).Height * a / (a + d)), r.Width, 1);
					}
					if (r.Whole == 1) {
						g.DrawString(part, r.Font, brush, p.X, p.Y, Format);
						return r.Width;
					}
					for (int i = r.Start; i < r.Start + r.Length; i++) {
						if (!_stop[i]) continue;
						int e = i + 1;
						while (e < r.Start + r.Length && !_stop[e]) e++;
						string cluster = Text.Substring(i, e - i);
						if (cluster == "\t") continue;
						g.DrawString(cluster, r.Font, brush, p.X + _left[i] - r.X, p.Y, Format);
					}
				}
			}
			return r.Width;
		}

		// ---- queries used by USPWrappers ----

		public int RunPosition(int run) {
			return run >= 0 && run < Runs.Count ? Runs[run].Start : -1;
		}

		public int RunLength(int run) {
			return run >= 0 && run < Runs.Count ? Runs[run].Length : -1;
		}

		public int RunForColumn(int col) {
			return col >= 0 && col < Text.Length ? _runOf[col] : -1;
		}

		public bool IsRtl(int col) {
			if (Text.Length == 0) return _baseRtl;
			if (col < 0) col = 0;
			if (col >= Text.Length) col = Text.Length - 1;
			return _rtl[col];
		}

		/// <summary>
		/// x of the leading (trailing) edge of the character at col; the leading edge of a
		/// right-to-left character is its right side. col at the end gives the trailing edge of
		/// the last character.
		/// </summary>
		public int Offset(int col, bool trailing) {
			if (Text.Length == 0) return 0;
			if (col < 0) col = 0;
			if (col >= Text.Length) {
				col = Text.Length - 1;
				trailing = true;
			}
			bool right = _rtl[col] ? !trailing : trailing;
			return right ? _right[col] : _left[col];
		}

		/// <summary>
		/// The caret position (column) nearest to x.
		/// </summary>
		public int Column(int x) {
			int len = Text.Length;
			if (len == 0) return 0;
			int best = -1;
			for (int i = 0; i < len; i++) {
				if (!_stop[i]) continue;
				if (x >= _left[i] && x < _right[i]) { best = i; break; }
			}
			if (best == -1) {
				// before the left or behind the right edge: the character shown at that side
				int edge = -1;
				for (int i = 0; i < len; i++) {
					if (!_stop[i]) continue;
					if (edge == -1 || (x < 0 ? _left[i] < _left[edge] : _right[i] > _right[edge])) edge = i;
				}
				best = edge;
				x = x < 0 ? _left[edge] : _right[edge];
			}
			int end = best + 1;
			while (end < len && !_stop[end]) end++;
			bool leftHalf = x < (_left[best] + _right[best] + 1) / 2;
			return leftHalf != _rtl[best] ? best : end;
		}

		public int NextStop(int col) {
			int len = Text.Length;
			if (col >= len) return -1;
			for (int i = Math.Max(col + 1, 0); i < len; i++)
				if (_stop[i]) return i;
			return len;
		}

		public int PrevStop(int col) {
			if (col <= 0) return -1;
			for (int i = Math.Min(col, Text.Length) - 1; i > 0; i--)
				if (_stop[i]) return i;
			return 0;
		}

		private static int CharClass(char c) {
			if (char.IsWhiteSpace(c) || c == '\u25E6' || c == '\u00B7' || c == '\u2192' || c == '\u2001') return 0;
			if (char.IsLetterOrDigit(c) || c == '_' || char.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) return 1;
			return 2;
		}

		private bool IsWordStart(int i) {
			if (i <= 0) return true;
			int c = CharClass(Text[i]);
			return c != 0 && c != CharClass(Text[i - 1]);
		}

		/// <summary>
		/// Start of the next word after col, or the end of the line.
		/// </summary>
		public int NextBreak(int col) {
			int len = Text.Length;
			for (int i = Math.Max(col + 1, 1); i < len; i++)
				if (IsWordStart(i)) return i;
			return len;
		}

		/// <summary>
		/// Start of the word before col (or of the word col stands in), or 0.
		/// </summary>
		public int PrevBreak(int col) {
			for (int i = Math.Min(col, Text.Length) - 1; i > 0; i--)
				if (IsWordStart(i)) return i;
			return 0;
		}
	}
}
