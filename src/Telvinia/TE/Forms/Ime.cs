/*
 * Wraps the default input method window of one window handle, looking that window up again on
 * every call. It passes a composition font and a composition position to it through WM_IME_CONTROL
 * messages. The constructor goes through the Font setter, so a font given at construction is
 * applied at once.
 */
using System;
using System.Drawing;
using Telvinia.Drawing.GDI;
using Telvinia.Drawing.Text;

namespace Telvinia.TE.Forms
{
    /// <summary>
    /// The input method window of a control: keeps its composition font and puts the
    /// composition window at the caret.
    /// </summary>
    public class Ime
    {
        private readonly IntPtr _hwnd;
        private Font _font;

        public Ime(IntPtr hwnd, Font font)
        {
            _hwnd = hwnd;
            Font = font;
        }

        public Font Font
        {
            get { return _font; }
            set
            {
                // The font is stored even when the handle has no input method window or the value
                // is null; in those cases only the message is skipped.
                _font = value;
                IntPtr ime = Win32Wrappers.ImmGetDefaultIMEWnd(_hwnd);
                if (ime == IntPtr.Zero || value == null) return;
                LogFont lf = new LogFont();
                value.ToLogFont(lf);
                Win32Wrappers.SendMessage(ime, Win32Wrappers.WM_IME_CONTROL, Win32Wrappers.IMC_SETCOMPOSITIONFONT, lf);
            }
        }

        public void SetIMEWindowLocation(int x, int y)
        {
            IntPtr ime = Win32Wrappers.ImmGetDefaultIMEWnd(_hwnd);
            if (ime == IntPtr.Zero) return;
            // CFS_POINT makes the input method place its composition window at ptCurrentPos.
            // Without an input method window the call does nothing.
            Win32Wrappers.COMPOSITIONFORM form = new Win32Wrappers.COMPOSITIONFORM();
            form.dwStyle = Win32Wrappers.CFS_POINT;
            form.ptCurrentPos = new POINT(x, y);
            Win32Wrappers.SendMessage(ime, Win32Wrappers.WM_IME_CONTROL, Win32Wrappers.IMC_SETCOMPOSITIONWINDOW, form);
        }
    }
}
