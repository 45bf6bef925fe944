using System;
using System.Linq;
using System.Runtime.InteropServices;
using ZalvaTix.Classes;
using ZalvaTix.Structs;
using ZalvaTix.Enums;

namespace ZalvaTix.Classes
{
    /// <summary>
    /// Tells the library whether a lesson should be active.
    /// </summary>
    public delegate void ToggleLessonActiveCallback(bool active);

    /// <summary>
    /// Callback called from IT to request a control at a specified position.
    /// </summary>
    /// <param name="x">X coordinate whithin screen coordinates.</param>
    /// <param name="y">Y coordinate whithin screen coordinates.</param>
    public delegate void GetControlAtPositionCallback(int x, int y);

    /// <summary>
    /// Callback called from IT to request a control of the specified context.
    /// </summary>
    /// <param name="contextHwnd">hwnd of the context.</param>
    /// <param name="contextName">Name of the context. For instance: MainWindow</param>
    /// <param name="controlName">Control name or first letter. For instance: tbxName (Name of a textbox) or T (first letter of text for TextBox).</param>
    public delegate void RequestControlCallback(IntPtr contextHwnd, [MarshalAs(UnmanagedType.BStr)]string contextName, [MarshalAs(UnmanagedType.BStr)]string controlName);

    /// <summary>
    /// Asks for a context by name; the name is marshalled as a BSTR, like the strings in
    /// RequestControlCallback.
    /// </summary>
    public delegate void RequestContextCallback([MarshalAs(UnmanagedType.BStr)]string contextName);
}
