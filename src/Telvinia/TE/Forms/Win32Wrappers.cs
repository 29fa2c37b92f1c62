/*
 * Declares the Win32 IME calls and constants used to reach a window's default IME window and send
 * it a composition font or a composition window position.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Telvinia.Drawing.Text;
using Telvinia.Drawing.GDI;

namespace Telvinia.TE.Forms
{
	internal sealed class Win32Wrappers
	{
		[DllImport("imm32.dll")]
		public static extern IntPtr ImmGetDefaultIMEWnd(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, LogFont lParam);

		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, COMPOSITIONFORM lParam);

		/// <summary>
		/// Sequential layout so it marshals as the Win32 COMPOSITIONFORM; as a class, it is passed
		/// to SendMessage by reference.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class COMPOSITIONFORM
		{
			public int dwStyle;
			public POINT ptCurrentPos = new POINT(0, 0);
			public RECT rcArea = new RECT();
		}
		public const int IMC_SETCOMPOSITIONFONT = 10;
		public const int WM_IME_CONTROL = 0x283;
		public const int WM_IME_NOTIFY = 0x282;
		public const int IMC_SETCOMPOSITIONWINDOW = 12;
		public const int IMN_SETCOMPOSITIONFONT = 10;
		public const int CFS_POINT = 2;
	}
}
