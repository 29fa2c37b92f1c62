/*
 * Declares the Win32 User32 caret functions so the editor can create, place, show, hide and
 * destroy the system caret and read or set its blink rate.
 */
using System;
using System.Runtime.InteropServices;
using Telvinia.Data;

namespace Telvinia.TE.Forms
{
    /// <summary>
    /// The bool results are the Win32 success flags, where false means the call failed.
    /// </summary>
    internal sealed class User32Wrappers
    {
        /// <summary>
        /// hBitmap is passed as an int here. Win32 treats 0 as a solid caret of the given width and
        /// height.
        /// </summary>
        [DllImport( "User32.dll" )]
        public static extern bool CreateCaret( IntPtr hWnd, int hBitmap, int nWidth, int nHeight );

        [DllImport( "User32.dll" )]
        public static extern bool SetCaretPos( int x, int y );

        /// <summary>
        /// Writes the caret position, in client coordinates, into p.
        /// </summary>
        [DllImport( "User32.dll" )]
        public static extern bool GetCaretPos( ref System.Drawing.Point p );

        [DllImport( "User32.dll" )]
        public static extern bool DestroyCaret();

        [DllImport( "User32.dll" )]
        public static extern bool ShowCaret( IntPtr hWnd );

        [DllImport( "User32.dll" )]
        public static extern bool HideCaret( IntPtr hWnd );

        /// <summary>
        /// The blink time is in milliseconds and applies to the whole system.
        /// </summary>
        [DllImport( "User32.dll" )]
        public static extern bool SetCaretBlinkTime( uint msecs );

        [DllImport( "User32.dll" )]
        public static extern uint GetCaretBlinkTime();
    }
}
