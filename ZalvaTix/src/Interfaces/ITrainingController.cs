/*
 * Contract for the component that runs lessons. The host reports controls, clicks, and opened,
 * closed and moving windows to it, and it asks the host for missing controls or contexts through
 * the RequestControl and RequestContext events.
 */
using System;
using System.Collections.Generic;
using ZalvaTix.Classes;
using ZalvaTix.Classes.CustomEventArgs;

namespace ZalvaTix.Interfaces
{
    public delegate void RequestControlEventHandler(object sender, RequestControlEventArgs e);
    public delegate void RequestContextEventHandler(object sender, RequestContextEventArgs e);

    public interface ITrainingController
    {
        Dictionary<IntPtr, WinControl> ObservedWinControls { get; }

        /// <summary>
        /// These use the lookup delegate types from IMappingTree, so a mapping tree's GetContext
        /// and GetWinControl methods can be assigned directly.
        /// </summary>
        GetContext GetContextCallback { set; get; }
        GetWinControl GetWinControlCallback { set; get; }

        event RequestControlEventHandler RequestControl;
        event RequestContextEventHandler RequestContext;
        event EventHandler LessonClosed;

        void ShowWelcome(IntPtr ownerHwnd);
        void ShowLessons(IntPtr ownerHwnd, IntPtr startupOrigin);
        void StartLessonFromFile(string path);
        void ReportControl(IntPtr contextHwnd, TControl control);
        void HighlightControl(TControl control);
        void UnHighlightControl(IntPtr contextHwnd, TControl control);
        /// <summary>
        /// Both optional flags default to false.
        /// </summary>
        void ControlClicked(TControl control, bool isDoubleClick = false);
        void ContextOpened(WinControl winControl, bool nonLesson = false);
        void WindowClosed(IntPtr hwnd);
        void ContextHwndIsMoving(IntPtr contextHwnd);
        void ObjectShown(WinControl wControl);
        void SetLanguage(int localeID);
    }
}
