// Stand-in for the WpfScreenHelper package (not served), compiled into ZalvaTix: the screen a window
// is on and the primary screen, with their working areas in WPF units, from the Win32 monitor API.
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace WpfScreenHelper
{
    public class Screen
    {
        private const uint MONITOR_DEFAULTTONEAREST = 2;
        private const uint MONITOR_DEFAULTTOPRIMARY = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeRect
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MonitorInfo
        {
            public int Size;
            public NativeRect Monitor;
            public NativeRect Work;
            public uint Flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativePoint
        {
            public int X, Y;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(NativePoint pt, uint flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MonitorInfo info);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();

        /// <summary>
        /// Working area (screen without the task bar) in device-independent units.
        /// </summary>
        public Rect WorkingArea { get; }

        private Screen(IntPtr monitor)
        {
            var info = new MonitorInfo { Size = Marshal.SizeOf<MonitorInfo>() };
            GetMonitorInfo(monitor, ref info);
            double scale = 96d / Math.Max(96u, GetDpiForSystem());
            WorkingArea = new Rect(info.Work.Left * scale, info.Work.Top * scale,
                (info.Work.Right - info.Work.Left) * scale, (info.Work.Bottom - info.Work.Top) * scale);
        }

        public static Screen PrimaryScreen => new Screen(MonitorFromPoint(new NativePoint(), MONITOR_DEFAULTTOPRIMARY));

        public static Screen FromHandle(IntPtr hwnd) => new Screen(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST));
    }
}
