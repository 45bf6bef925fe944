/*
 * Defines value types that are marshalled to and from native code: control properties, condition
 * queries, logging events, clicked-control reports, control requests and the Win32 WM_COPYDATA
 * payload. The attributed structs use sequential Unicode layout, so field order and sizes match
 * the native side.
 */
using System.Runtime.InteropServices;
using System;
using ZalvaTix.Classes;

namespace ZalvaTix.Structs
{
    public enum ControlType
    {
        Undefined, WinControl, TControl
    }

    public struct TPoint
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct GetPropertiesStruct
    {
        public int ControlType;
        public IntPtr Hwnd;
        /// <summary>
        /// ByValTStr with SizeConst 64 embeds a fixed 64-character buffer in the struct, and longer
        /// strings are cut to 63 characters plus the terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Name;
        public RECT Rect;
        /// <summary>
        /// UnmanagedType.Bool marshals as a four-byte Win32 BOOL rather than a single byte.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool Enabled;
        [MarshalAs(UnmanagedType.Bool)]
        public bool Visible;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct GetConditionStruct
    {
        public IntPtr Handle;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ObjectType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ControlName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string PropertyName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Value;
    }

    public enum LoggingEventType
    {
        letUndefined = 0,
        /// <summary>
        /// Values after 1005 are implicit, so letITLessonCanceled is 1006 and letITLessonCompleted
        /// is 1007.
        /// </summary>
        letITOpened = 1001,
        letITClosed = 1002,
        letITLessonStarted = 1005,
        letITLessonCanceled,
        letITLessonCompleted
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LoggingEventSctruct
    {
        /// <summary>
        /// Stored as a 16-bit number, which holds every LoggingEventType value.
        /// </summary>
        public UInt16 EventType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string LessonID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string StepID;
        public IntPtr StartupOrigin;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ReportClickedControlStruct
    {
        public int ControlType;
        public IntPtr ContextHandle;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ContextName;
        public IntPtr Handle;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Name;
    }

    /// <summary>
    /// Same field order as the Win32 COPYDATASTRUCT sent with WM_COPYDATA: dwData is a
    /// caller-defined value, and cbData gives the byte length of the block at lpData.
    /// </summary>
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct RequestControlStruct
    {
        public IntPtr MessageID;
        public IntPtr Hwnd;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Name;
        public IntPtr ContextHwnd;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ContextName;
        public RECT Rect;
        public int ControlType;
    }
}
