/*
 * Declares the user32 and shell32 functions used on windows of this process, with wrappers that
 * allocate the buffers and callbacks the raw calls need. The wrappers test whether a window is top
 * level, read its text, list the process's top-level windows or a window's direct children, read a
 * button's check state, send WM_COPYDATA and look up the program registered for a file. Each
 * enumeration callback returns true, so enumeration always runs over all windows, collecting
 * handles into a list that is complete once the synchronous call returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using ZalvaTix.Structs;

namespace ZalvaTix.Classes
{
    /// <summary>
    /// The Win32 calls the library makes on the host program's windows.
    /// </summary>
    public static class WinApi
    {
        /// <summary>
        /// Standard Win32 message and state values, named after their SDK constants.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        private const int BM_GETCHECK = 0x00F0;
        private const int BST_CHECKED = 1;

        /// <summary>
        /// Matches the Win32 enumeration callback; returning false would stop the enumeration
        /// early.
        /// </summary>
        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowEnabled(IntPtr hWnd);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern IntPtr GetAncestor(IntPtr hwnd, GetAncestorFlag flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Passing the struct by ref makes the marshaller hand its address to the window as lParam,
        /// which WM_COPYDATA expects.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindExecutable(string lpFile, string lpDirectory, StringBuilder lpResult);

        /// <summary>
        /// A window is top level when it is its own root.
        /// </summary>
        public static bool IsTopLevelWindow(IntPtr hwnd)
        {
            // The zero check and IsWindow short-circuit, so GetAncestor is called only for an
            // existing window handle.
            return hwnd != IntPtr.Zero && IsWindow(hwnd) && GetAncestor(hwnd, GetAncestorFlag.GetRoot) == hwnd;
        }

        public static string GetWindowText(IntPtr hwnd)
        {
            // The capacity is passed as the maximum count, which includes the terminating null, so
            // titles longer than 255 characters are cut off.
            var text = new StringBuilder(256);
            GetWindowText(hwnd, text, text.Capacity);
            return text.ToString();
        }

        /// <summary>
        /// The top-level windows of this process.
        /// </summary>
        public static List<IntPtr> GetProcessWindows()
        {
            // Each window's owning process ID is compared with this one, so only windows of the
            // current process are kept.
            uint processId = (uint)Environment.ProcessId;
            var windows = new List<IntPtr>();
            EnumWindows((hwnd, _) =>
            {
                GetWindowThreadProcessId(hwnd, out uint windowProcess);
                if (windowProcess == processId)
                {
                    windows.Add(hwnd);
                }
                return true;
            }, IntPtr.Zero);
            return windows;
        }

        /// <summary>
        /// The direct child windows of the window.
        /// </summary>
        public static List<IntPtr> GetChildWindows(IntPtr parent)
        {
            var children = new List<IntPtr>();
            // EnumChildWindows visits all descendants, so the parent test below keeps only direct
            // children and drops grandchildren.
            EnumChildWindows(parent, (hwnd, _) =>
            {
                if (GetAncestor(hwnd, GetAncestorFlag.GetParent) == parent)
                {
                    children.Add(hwnd);
                }
                return true;
            }, IntPtr.Zero);
            return children;
        }

        public static bool IsButtonChecked(IntPtr hwnd)
        {
            // Only BST_CHECKED gives true; unchecked and indeterminate states both give false.
            return SendMessage(hwnd, BM_GETCHECK, IntPtr.Zero, IntPtr.Zero) == (IntPtr)BST_CHECKED;
        }

        public static void SendCopyData(IntPtr hwnd, COPYDATASTRUCT copyData)
        {
            // SendMessage blocks until the target window has handled the message; its return value
            // is not used.
            SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, ref copyData);
        }

        /// <summary>
        /// The program registered for the file's type; the result is above 32 on success, else
        /// an error code.
        /// </summary>
        public static int TryFindExecutable(string file, string directory, out string executable)
        {
            var result = new StringBuilder(1024);
            // The returned handle-sized value is cast to int to get the result code, and the
            // buffer is converted to a string whatever that code is.
            int code = (int)FindExecutable(file, directory, result);
            executable = result.ToString();
            return code;
        }
    }
}
