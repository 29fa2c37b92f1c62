using System;
using System.Runtime.InteropServices;

namespace Telvinia.Diagnostics
{

  /// <summary>
  /// This class provides wrapper functions around some
  /// specific Win32 User API functions. 
  /// </summary>
  public sealed class Win32Helpers
  {
    /// <summary>
    /// Values for the wParam of SendMessage and PostMessage.
    /// </summary>
    public static class Params
    {
      public const int None = 0;
    }

    /// <summary>
    /// Sends the specified message to a window or windows.
    /// </summary>
    /// <param name="hwnd">Handle to the window whose window procedure is to receive the window. </param>
    /// <param name="msg">Specifies the message to be sent. </param>
    /// <param name="wParam">Specifies additional message-specific information. </param>
    /// <param name="lParam">Specifies additional message-specific information. </param>
    /// <returns>
    /// The return value specifies the result of the message processing; it depends on the message sent.
    /// </returns>
    /// <remarks>
    /// The message goes to the control's WndProc through WinForms, since user32's SendMessage does not
    /// reach WinForms controls under Mono; a handle that is no control of this program gets 0.
    /// </remarks>
    public static int SendMessage(IntPtr hwnd, WindowsMessages msg, int wParam, IntPtr lParam)
    {
      System.Windows.Forms.Control target = System.Windows.Forms.Control.FromHandle(hwnd);
      if (target == null) return 0;
      object[] args = { System.Windows.Forms.Message.Create(hwnd, (int)msg, (IntPtr)wParam, lParam) };
      typeof(System.Windows.Forms.Control).GetMethod("WndProc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(target, args);
      return (int)((System.Windows.Forms.Message)args[0]).Result;
    }


    /// <summary>
    /// Places (posts) a message in the message queue associated with the thread that 
    /// created the specified window and then returns without waiting for the thread to process the message.
    /// </summary>
    /// <param name="hWnd">
    /// Handle to the window whose window procedure is to receive the message
    /// </param>
    /// <param name="Msg">
    /// Specifies the message to be sent.
    /// </param>
    /// <param name="wParam">
    /// Specifies additional message-specific information
    /// </param>
    /// <param name="lParam">
    /// Specifies additional message-specific information
    /// </param>
    /// <returns>
    /// If the function succeeds, the return value is true. If the function fails, the return value is false. 
    /// </returns>
    [DllImport("user32.dll")]
    public static extern bool PostMessage(IntPtr hWnd, WindowsMessages Msg, int wParam, IntPtr lParam);

    /// <summary>
    /// This function obtains the keyboard status of a specified virtual key. 
    /// The status specifies whether the key is up, down, or toggled (on, off—alternating each time the key is pressed).
    /// </summary>
    /// <param name="vKey">The virtual key we want to examine. </param>
    /// <remarks>
    /// To be able to retrieve the status of keys, an application must call this function in response to keyboard input.
    /// The keyboard state table has an entry for every virtual key.
    /// An application can change the status of keys on its keyboard state table using the 
    /// SetKeyboardState function, but any such changes will operate only among the keys that are subsequently
    /// returned to the particular thread's input state. If the application changes the keyboard state table by using
    /// keybd_event, an event will be generated but the table will not be updated based on this event. 
    /// 
    /// Windows 95/98/Me: An application cannot change the state of the Insert (INS) key by using keybd_event. 
    /// The key will "pop back" up when the application returns control.
    /// 
    /// This function cannot retrieve the state of any virtual key not supported by the keyboard driver (OEMS-dependent). 
    /// Only English, French, and German keyboards default to support these virtual keys to run Windows. 
    /// Any other keyboard is supported only after you provide the right physical keyboard driver.
    /// </remarks>
    [DllImport("user32.dll")]
    public static extern short GetKeyState(int vKey);


    [DllImport("user32.dll")]
    public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

    [DllImport("kernel32.dll")]
    public static extern int GetCurrentThreadId();
  }
}
