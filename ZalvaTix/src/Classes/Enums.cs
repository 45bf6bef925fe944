using System.Linq;

namespace ZalvaTix.Classes
{
    /// <summary>
    /// Log message level.
    /// </summary>
    public enum LogMsgLevel
    {
        /// <summary>
        /// Logging level not set.
        /// </summary>
        Default,
        /// <summary>
        /// Warrning
        /// </summary>
        Warning,
        /// <summary>
        /// The action from the log can't continue. 
        /// It will cause application to close.
        /// </summary>
        Critical,
        /// <summary>
        /// Level not known to the logger.
        /// </summary>
        Undefined
    }

    /// <summary>
    /// Log message type
    /// </summary>
    public enum LogMsgType { Undefined, WinEventHook, WndProc, WmCopyData, TrainingController }
}
