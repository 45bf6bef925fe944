using System;
using System.Runtime.InteropServices;

namespace ZalvaTix.Structs
{
    /// <summary>
    /// Win32 RECT: edges in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int Width => Right - Left;
        public int Height => Bottom - Top;
    }

    /// <summary>
    /// A control the host reports inside a window: a native child window (ControlType WinControl,
    /// Hwnd set) or a virtual control drawn by the window (ControlType TControl).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct GetChildControlStruct
    {
        public int ControlType;
        public IntPtr ParentHwnd;
        public IntPtr Hwnd;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Name;
        public RECT Rect;
        [MarshalAs(UnmanagedType.Bool)]
        public bool Enabled;
        [MarshalAs(UnmanagedType.Bool)]
        public bool Visible;
    }

    /// <summary>
    /// New rectangle of a reported control: the window itself, or the named virtual control in it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct GetRectStruct
    {
        public IntPtr Hwnd;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Name;
        public RECT Rect;
    }
}
