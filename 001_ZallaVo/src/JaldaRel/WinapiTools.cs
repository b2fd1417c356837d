using System;
using System.Runtime.InteropServices;

namespace JaldaRel
{
  /// <summary>
  /// Window helpers over the Win32 API.
  /// </summary>
  public static class WinapiTools
  {
    private const int GWL_STYLE = -16;
    private const int WS_MINIMIZEBOX = 0x20000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// Shows or hides the minimize button of the window.
    /// </summary>
    public static void SetMinimizeButton(IntPtr hWnd, bool bShow)
    {
      int nStyle = GetWindowLong(hWnd, GWL_STYLE);
      SetWindowLong(hWnd, GWL_STYLE, bShow ? (nStyle | WS_MINIMIZEBOX) : (nStyle & ~WS_MINIMIZEBOX));
    }
  }
}
