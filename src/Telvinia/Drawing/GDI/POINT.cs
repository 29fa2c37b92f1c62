/*
 * Sequential-layout point and rectangle structs whose fields keep declaration order, matching the
 * Win32 POINT and RECT layouts.
 */
using System.Runtime.InteropServices;

namespace Telvinia.Drawing.GDI {
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT {
		public int x;
		public int y;

		public POINT(int x, int y) {
			this.x = x;
			this.y = y;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT {
		public int left;
		public int top;
		public int right;
		public int bottom;
	}
}
