/*
 * Lookup delegates and an internal contract for a tree that maps window handles to WinControl
 * objects. It loads the initial tree, registers and unregisters controls by handle, updates their
 * rectangles, and finds contexts by name or controls within a context.
 */
using System;
using ZalvaTix.Classes;

namespace ZalvaTix.Interfaces
{
    public delegate WinControl GetWinControl(IntPtr hwnd);
    public delegate WinControl GetContext(string contextName);

    interface IMappingTree
    {
        void GetInitialControlTree();
        WinControl RegisterWinControl(IntPtr hwnd);
        bool TryRegisterControl(ZalvaTix.Structs.GetChildControlStruct controlStruct);
        void UnregisterControl(IntPtr hwnd);
        void UpdateControlRect(ZalvaTix.Structs.GetRectStruct dataStruct);

        WinControl GetContext(string contextName);
        WinControl GetWinControl(IntPtr hwnd);
        bool TryGetControlOfContext(string context, string name,
            out IntPtr contextHwnd, out TControl control);
    }
}
