/*
 * Thin wrappers that look up a line layout from its handle and forward each query to it. A handle
 * that is freed or is not a layout yields a fixed fallback instead: -1 for positions and indices,
 * false for direction, 0 for offsets and previous breaks, and the column itself (at least 0) for
 * the next break.
 */
using System;

namespace Telvinia.Drawing.Text {
	/// <summary>
	/// Queries on a line analysis made by Uniscribe.Analyse. Runs are numbered in visual order
	/// (left to right); columns are character offsets in the analysed text. -1 means no such
	/// run, column or stop.
	/// </summary>
	public static class USPWrappers {
		public static int UniscribeGetRunPosition(IntPtr analysis, int run) {
			Layout l = Layout.GetLayout(analysis);
			return l == null ? -1 : l.RunPosition(run);
		}

		/// <summary>
		/// nextRun is not used; the length comes from run alone.
		/// </summary>
		public static int UniscribeGetRunLength(IntPtr analysis, int run, int nextRun) {
			Layout l = Layout.GetLayout(analysis);
			return l == null ? -1 : l.RunLength(run);
		}

		/// <summary>
		/// A column outside the text is clamped by the layout; an empty line reports the base
		/// direction.
		/// </summary>
		public static bool UniscribeIsRTLScriptAt(IntPtr analysis, int column) {
			Layout l = Layout.GetLayout(analysis);
			return l != null && l.IsRtl(column);
		}

		public static int UniscribeGetRunForColumn(IntPtr analysis, int column) {
			Layout l = Layout.GetLayout(analysis);
			return l == null ? -1 : l.RunForColumn(column);
		}

		public static int UniscribeGetOffset(IntPtr analysis, int column, bool trailing) {
			Layout l = Layout.GetLayout(analysis);
			return l == null ? 0 : l.Offset(column, trailing);
		}

		public static int UniscribeGetColumn(IntPtr analysis, int x) {
			Layout l = Layout.GetLayout(analysis);
			return l == null ? -1 : l.Column(x);
		}

		public static int UniscribeGetNextStop(IntPtr analysis, int column) {
			Layout l = Layout.GetLayout(analysis);
			return l == null ? -1 : l.NextStop(column);
		}

		public static int UniscribeGetPrevStop(IntPtr analysis, int column) {
			Layout l = Layout.GetLayout(analysis);
			return l == null ? -1 : l.PrevStop(column);
		}

		public static int UniscribeGetNextBreak(IntPtr analysis, int column) {
			Layout l = Layout.GetLayout(analysis);
			// Example: with no layout, column -3 gives 0 and column 5 gives 5.
			return l == null ? Math.Max(column, 0) : l.NextBreak(column);
		}

		public static int UniscribeGetPrevBreak(IntPtr analysis, int column) {
			Layout l = Layout.GetLayout(analysis);
			return l == null ? 0 : l.PrevBreak(column);
		}
	}
}
