#pragma warning disable CS1591
using ZalvaTix.Structs;
using ZalvaTix.Classes.CustomEventArgs;
using ZalvaTix.Enums;

namespace ZalvaTix.Classes
{
    /// <summary>
    /// Event handler signatures for the messages the library raises; each pairs a sender with its
    /// own event args type.
    /// </summary>
    public delegate void WindowSizeAndPositionChangedHandler(object sender, WindowSizeAndPositionChangedEventArgs e);

    public delegate void HighlightedControlsChangedHandler(object sender, HighlightedControlsChangedEventArgs e);

    public delegate void ContextSizeChangedHandler(object sender, ContextSizeChangedEventArgs e);

    public delegate void ContextPositionChangedHandler(object sender, ContextPositionChangedEventArgs e);

    public delegate void ConditionChangedEventHandler(object sender, ConditionChangedEventArgs e);

    public delegate void ReportLogEventHandler(object sender, ReportLogEventArgs e);

    public delegate void ControlClickedEventHandler(object sender, ControlClickedEventArgs e);

    public delegate void LessonSelectedEventHandler(object sender, LessonSelectedEventArgs e);

    public delegate void NewContextEventHandler(object sender, NewContextEventArgs e);

    /// <summary>
    /// Parameterless callback, with no sender or args.
    /// </summary>
    public delegate void PlainEventHandler();
}
#pragma warning restore CS1591
