using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Telvinia.Globalization;

namespace Telvinia.AutoCompletion
{
    /// <summary>
    /// What the completion window needs from the wrapped text control.
    /// </summary>
    public interface IControlWrapper
    {
        Control Control { get; set; }
        CompletionWindowConfig Conf { get; set; }
        CompletionWindowStatus State { get; set; }
        bool ErrorFlag { get; }
        void HandleError();
        IIconProvider getIconProvider();
        ITextProvider getTextProvider();
        event EventHandler IconProviderChanged;
        event CompletionErrorEventHandler Error;
    }

    /// <summary>
    /// The candidate texts; all lists run in the same order.
    /// </summary>
    public interface ITextProvider
    {
        event EventHandler TextSourceChanged;
        IEnumerable<string> getSourceTexts();
        IEnumerable<string> getComparableTexts();
        IEnumerable<string> getDisplayedTexts();
        IEnumerable<object> getSourceObjects();
        Cul getCultureInfo();
    }

    public interface IIconProvider
    {
        Size Size { get; set; }
        Bitmap getIcon(object o);
    }

    /// <summary>
    /// A control whose window messages can be watched (WndProcEv) and swallowed (suppressProc).
    /// </summary>
    public interface IProcTap
    {
        bool suppressProc { get; set; }
        event WndProcHandler WndProcEv;
    }

    public delegate void WndProcHandler(object sender, WndProcEventArgs e);

    public class WndProcEventArgs : EventArgs
    {
        public Message m;

        public WndProcEventArgs(Message msg)
        {
            m = msg;
        }
    }

    /// <summary>
    /// Thrown by a wrapper after it has handled an error itself.
    /// </summary>
    public class CompletionException : Exception
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextChangedEventArgs : EventArgs
    {
    }

    public delegate void CompletionErrorEventHandler(object sender, CompletionErrorEventArgs e);

    public class CompletionErrorEventArgs : EventArgs
    {
        public readonly string Message;

        public CompletionErrorEventArgs(string message)
        {
            Message = message;
        }
    }

    public delegate void LBIndexChangedEventHandler(object sender, LBIndexChangedEventArgs e);

    public class LBIndexChangedEventArgs : EventArgs
    {
        public readonly int prevIndex;
        public readonly int newIndex;

        public LBIndexChangedEventArgs(int prev, int next)
        {
            prevIndex = prev;
            newIndex = next;
        }
    }

    /// <summary>
    /// Suppression flags: why the completion window is kept hidden. As keys of
    /// CompletionWindowConfig.Unsuppression they name events; the values are the flags they lift.
    /// </summary>
    [Flags]
    public enum SF
    {
        textAreaGeneric = 1,
        dataSource = 2,
        CaretClippedByForm = 4,
        CaretClippedByDesktop = 8,
        Focus = 16,
        Activate = 32,
        Iconif = 64,
        EmptyString = 128,
        EmptyListBox = 256,
        CharEnter = 512,
        WSEntered = 1024,
        CaretPosChanged = 2048,
        TextChanged = 4096,
        altRHit = 8192,
        /// flags lifted by typing
        weakSupp = textAreaGeneric | CaretPosChanged | CharEnter | WSEntered | TextChanged,
        All = 0x3FFF
    }

    public static class Constants
    {
        public const int WM_KEYDOWN = 0x100;
        public const int WM_SYSKEYDOWN = 0x104;
        public const int WM_MOUSEWHEEL = 0x20A;
    }
}

namespace Telvinia.AutoCompletion.DllWrapper
{
    /// <summary>
    /// The user32 scroll calls of the popup list, done through WinForms: a scrolled window is
    /// repainted, scroll bar arrows stay as WinForms keeps them.
    /// </summary>
    public static class User32
    {
        public const uint ESB_DISABLE_UP = 1;
        public const uint ESB_DISABLE_DOWN = 2;
        public const uint SB_CTL = 2;

        public static int ScrollWindowEx(IntPtr hWnd, int dx, int dy, IntPtr prcScroll, IntPtr prcClip, IntPtr hrgnUpdate, IntPtr prcUpdate, uint flags)
        {
            Control c = Control.FromHandle(hWnd);
            if (c != null) c.Invalidate();
            return 1;
        }

        public static bool EnableScrollBar(IntPtr hWnd, uint wSBflags, uint arrows)
        {
            return true;
        }
    }
}
