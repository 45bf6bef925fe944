/*
 * Declares the Win32 SetForegroundWindow call from user32 and returns its BOOL result as a bool.
 */
using System.Runtime.InteropServices;

namespace privoLio.AIIntegration.StatusApp
{
    internal static class WinApi
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(nint hWnd);
    }
}
