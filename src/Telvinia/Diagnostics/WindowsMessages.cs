namespace Telvinia.Diagnostics
{
  /// <summary>
  /// Window message numbers sent through Win32Helpers.
  /// </summary>
  public enum WindowsMessages : int
  {
    WM_CUT = 0x0300,
    WM_COPY = 0x0301,
    WM_PASTE = 0x0302,
    WM_CLEAR = 0x0303,
    WM_USER = 0x0400,
    // private message telling the DCCIME helper process to exit (the free slot between
    // IME_MSG_M91LICENSE = WM_USER + 11 and IME_MSG_M91GETIM = WM_USER + 13)
    CLOSEDCCIME = WM_USER + 12,
  }
}
