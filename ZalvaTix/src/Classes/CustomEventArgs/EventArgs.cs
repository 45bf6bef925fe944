/*
 * Event argument types for the training program. Three types each carry one value: a log message,
 * a clicked control or a chosen lesson. A fourth carries a nullable highlight rectangle. The other
 * six types carry no data and only signal that something changed, so handlers must read the
 * current state elsewhere.
 */
using System;
using System.Windows;

namespace ZalvaTix.Classes.CustomEventArgs
{
    public class ReportLogEventArgs : EventArgs
    {
        public string Msg { get; }

        public ReportLogEventArgs(string msg)
        {
            Msg = msg;
        }
    }

    public class ControlClickedEventArgs : EventArgs
    {
        public TControl Control { get; }

        public ControlClickedEventArgs(TControl control)
        {
            Control = control;
        }
    }

    public class LessonSelectedEventArgs : EventArgs
    {
        public Lesson Lesson { get; }

        public LessonSelectedEventArgs(Lesson lesson)
        {
            Lesson = lesson;
        }
    }

    /// <summary>
    /// The screen area the highlighted controls of a marker window now cover; null when none.
    /// </summary>
    public class HighlightAreaChangedEventArgs : EventArgs
    {
        /// <summary>
        /// This stays null when the marker window highlights no control.
        /// </summary>
        public Rect? NewArea { get; }

        public HighlightAreaChangedEventArgs(Rect? newArea)
        {
            NewArea = newArea;
        }
    }

    public class WindowSizeAndPositionChangedEventArgs : EventArgs
    {
    }

    public class HighlightedControlsChangedEventArgs : EventArgs
    {
    }

    public class ContextSizeChangedEventArgs : EventArgs
    {
    }

    public class ContextPositionChangedEventArgs : EventArgs
    {
    }

    public class ConditionChangedEventArgs : EventArgs
    {
    }

    public class NewContextEventArgs : EventArgs
    {
    }
}
