/*
 * Keeps one WinControl per window handle in a static dictionary that every instance and static
 * helper shares. Register creates the object, reads its rectangle, visibility and enabled state,
 * and links it to its parent window, registering ancestors as needed up to a top-level window.
 * Controls reported by the host without a handle never enter the dictionary; they live only as
 * children of a registered window. GetInitialControlTree does the first fill. GetWinControl adds
 * live handles it has not seen yet, and UnregisterControl and GetMetaData drop closed windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTix.Classes.LessonStepEvents;
using ZalvaTix.Interfaces;
using ZalvaTix.Structs;

namespace ZalvaTix.Classes
{
    /// <summary>
    /// The host program's windows (read through WinApi) and the controls the host reports in them,
    /// by handle and by name. Contexts are the named top-level windows. One tree per process: every
    /// instance works on the same registry, which the static helpers use too.
    /// </summary>
    public class MappingTree : IMappingTree
    {
        /// <summary>
        /// The keys are window handles, and only window controls are stored here.
        /// </summary>
        private static readonly Dictionary<IntPtr, WinControl> windows = new Dictionary<IntPtr, WinControl>();

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Registers the top-level windows of this process with their child windows.
        /// </summary>
        public void GetInitialControlTree()
        {
            // Each top-level window is registered first, so GetMetaData finds it and can then add
            // its child windows.
            foreach (IntPtr hwnd in WinApi.GetProcessWindows())
            {
                Register(hwnd);
                GetMetaData(hwnd);
            }
            IsInitialized = true;
        }

        public WinControl RegisterWinControl(IntPtr hwnd) => Register(hwnd);

        public bool TryRegisterControl(GetChildControlStruct controlStruct)
        {
            TControl control;
            // A window control needs a live handle of its own. Any other control needs a parent
            // window that can be resolved by handle.
            if ((ControlType)controlStruct.ControlType == ControlType.WinControl)
            {
                if (!WinApi.IsWindow(controlStruct.Hwnd))
                {
                    return false;
                }
                control = Register(controlStruct.Hwnd);
            }
            else
            {
                WinControl parent = GetWinControl(controlStruct.ParentHwnd);
                if (parent == null)
                {
                    return false;
                }
                // The first non-window child with the same name is reused, so a repeated report
                // updates that control instead of adding another. A report without a name matches
                // the first nameless child. A new control gets the parent's current child count as
                // its second argument; a third child, for example, is created with 2.
                control = parent.Children.FirstOrDefault(c => !(c is WinControl) && c.Name == controlStruct.Name)
                    ?? new TControl(controlStruct.Name, parent.Children.Count) { Parent = parent };
            }
            // An empty name keeps the name the control already has, such as the window title read
            // at registration.
            if (!string.IsNullOrEmpty(controlStruct.Name))
            {
                control.Name = controlStruct.Name;
            }
            control.SetRect(controlStruct.Rect);
            control.Enabled = controlStruct.Enabled;
            control.Visible = controlStruct.Visible;
            return true;
        }

        public void UnregisterControl(IntPtr hwnd)
        {
            if (windows.Remove(hwnd, out WinControl control))
            {
                control.Parent = null;
                // The child list is copied first because children are cut from their parents while
                // the loop runs. Non-window children leave together with their window.
                foreach (WinControl child in control.Children.OfType<WinControl>().ToList())
                {
                    UnregisterControl(child.Handle);
                }
            }
        }

        public void UpdateControlRect(GetRectStruct dataStruct)
        {
            WinControl window = GetWinControl(dataStruct.Hwnd);
            if (window != null)
            {
                // An empty name, or the window's own name, selects the window itself. Any other
                // name is looked up only among direct children, and when nothing matches, nothing
                // changes.
                TControl target = string.IsNullOrEmpty(dataStruct.Name) || dataStruct.Name == window.Name
                    ? window
                    : window.Children.FirstOrDefault(c => c.Name == dataStruct.Name);
                target?.SetRect(dataStruct.Rect);
            }
        }

        public WinControl GetContext(string contextName)
        {
            // A context must have no parent, match the name exactly and still be a live window.
            return windows.Values.FirstOrDefault(w => w.Parent == null && w.Name == contextName && WinApi.IsWindow(w.Handle));
        }

        public WinControl GetWinControl(IntPtr hwnd)
        {
            if (windows.TryGetValue(hwnd, out WinControl control))
            {
                return control;
            }
            // A live handle that is not yet known is registered on demand, together with its
            // ancestor windows. A dead handle gives null.
            return WinApi.IsWindow(hwnd) ? Register(hwnd) : null;
        }

        public bool TryGetControlOfContext(string context, string name, out IntPtr contextHwnd, out TControl control)
        {
            contextHwnd = IntPtr.Zero;
            control = null;
            WinControl contextWindow = string.IsNullOrEmpty(context) ? null : GetContext(context);
            if (contextWindow != null)
            {
                contextHwnd = contextWindow.Handle;
                // All descendants are searched depth-first with wildcard matching, and the first
                // match wins. An empty or unknown context returns false with contextHwnd left at
                // IntPtr.Zero.
                control = Descendants(contextWindow).FirstOrDefault(c => WildcardMatch.EqualsWildcard(c.Name, name));
            }
            return control != null;
        }

        public bool TryGetWinControlByName(string name, out WinControl winControl)
        {
            // Any registered live window can match, not only top-level ones. Which match comes
            // first depends on the dictionary's enumeration order.
            winControl = windows.Values.FirstOrDefault(w => WildcardMatch.EqualsWildcard(w.Name, name) && WinApi.IsWindow(w.Handle));
            return winControl != null;
        }

        public bool TryGetTControlByName(string name, out TControl control)
        {
            // Only direct non-window children of registered windows are searched.
            control = windows.Values.SelectMany(w => w.Children).Where(c => !(c is WinControl))
                .FirstOrDefault(c => WildcardMatch.EqualsWildcard(c.Name, name));
            return control != null;
        }

        /// <summary>
        /// Reads the rectangles of the moved window and of its child windows again.
        /// </summary>
        public void WndMoved(IntPtr hwnd)
        {
            if (windows.TryGetValue(hwnd, out WinControl window))
            {
                // The window itself is read again, then every window below it. Virtual controls
                // keep the rectangles the host reported.
                GetProperties(window);
                foreach (WinControl child in Descendants(window).OfType<WinControl>())
                {
                    GetProperties(child);
                }
            }
        }

        /// <summary>
        /// Reads position, size, visibility and enabled state of a window control from the system;
        /// virtual controls keep what the host reported.
        /// </summary>
        public static void GetProperties(TControl control)
        {
            // If the handle is dead or the control is virtual, nothing is changed.
            if (control is WinControl window && WinApi.IsWindow(window.Handle))
            {
                if (WinApi.GetWindowRect(window.Handle, out RECT rect))
                {
                    window.SetRect(rect);
                }
                window.Visible = WinApi.IsWindowVisible(window.Handle);
                window.Enabled = WinApi.IsWindowEnabled(window.Handle);
            }
        }

        public static bool IsControlChecked(TControl control)
        {
            return control is WinControl window && WinApi.IsButtonChecked(window.Handle);
        }

        /// <summary>
        /// Compares the condition's Property (Text, Visible, Enabled or Checked) of the window, or
        /// of its control named controlName, with the condition's Value.
        /// </summary>
        public static bool CheckCustomCondition(WinControl window, LseCondition condition, string controlName)
        {
            // Here the control name is matched exactly against all descendants, without wildcards.
            TControl target = string.IsNullOrEmpty(controlName) ? window : Descendants(window).FirstOrDefault(c => c.Name == controlName);
            if (target == null)
            {
                return false;
            }
            GetProperties(target);
            // If Value does not parse as a bool, expected stays false, so "yes" is treated as
            // false. Property names are compared case-sensitively.
            bool.TryParse(condition.Value, out bool expected);
            switch (condition.Property)
            {
                case "Text":
                    // Text can only match a window control; a virtual control returns false.
                    return target is WinControl textWindow && WinApi.GetWindowText(textWindow.Handle) == condition.Value;
                case "Visible":
                    return target.Visible == expected;
                case "Enabled":
                    return target.Enabled == expected;
                case "Checked":
                    return IsControlChecked(target) == expected;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Brings the child windows of the window up to date: new ones are registered, closed ones
        /// removed.
        /// </summary>
        public static void GetMetaData(IntPtr hwnd)
        {
            if (windows.TryGetValue(hwnd, out WinControl window))
            {
                // The gone children are collected into a list first because the loop removes them
                // from the dictionary and from their parent. Only direct children are checked
                // here.
                foreach (WinControl gone in window.Children.OfType<WinControl>().Where(c => !WinApi.IsWindow(c.Handle)).ToList())
                {
                    windows.Remove(gone.Handle);
                    gone.Parent = null;
                }
                foreach (IntPtr child in WinApi.GetChildWindows(hwnd))
                {
                    // Handles that are already known return their existing object, so calling this
                    // again only adds new child windows.
                    Register(child);
                }
            }
        }

        private static WinControl Register(IntPtr hwnd)
        {
            if (windows.TryGetValue(hwnd, out WinControl control))
            {
                return control;
            }
            control = new WinControl(hwnd, WinApi.GetWindowText(hwnd));
            // The control is stored before its ancestors are registered, so any later lookup of
            // this handle returns this same instance.
            windows[hwnd] = control;
            GetProperties(control);
            // Top-level windows keep a null Parent, which is what GetContext relies on.
            if (!WinApi.IsTopLevelWindow(hwnd))
            {
                IntPtr parent = WinApi.GetAncestor(hwnd, GetAncestorFlag.GetParent);
                if (WinApi.IsWindow(parent))
                {
                    // This registers the whole ancestor chain. For example, a button inside a
                    // group box in a dialog also registers the group box and the dialog.
                    control.Parent = Register(parent);
                }
            }
            return control;
        }

        private static IEnumerable<TControl> Descendants(WinControl window)
        {
            // The child list is copied so that changes made while the caller iterates this lazy
            // sequence do not disturb it. Each child is yielded before its own subtree.
            foreach (TControl child in window.Children.ToList())
            {
                yield return child;
                if (child is WinControl childWindow)
                {
                    foreach (TControl descendant in Descendants(childWindow))
                    {
                        yield return descendant;
                    }
                }
            }
        }
    }
}
