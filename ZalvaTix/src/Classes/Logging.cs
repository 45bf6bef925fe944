/*
 * Sends training events as WM_COPYDATA messages to the main window of the current process, and
 * also records each one in RuntimeLogger. LogTrainingOpened stores the startup origin, and every
 * later event carries the last origin stored; before that first call it is IntPtr.Zero. Each
 * public method fills in only the IDs its event has and passes empty strings for the others.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ZalvaTix.Structs;

namespace ZalvaTix.Classes
{
    /// <summary>
    /// Reports training events to the host program: each is sent as a LoggingEventSctruct by
    /// WM_COPYDATA (dwData = the event type) to the main window of the host process.
    /// </summary>
    public static class Logging
    {
        private static IntPtr lastStartupOrigin;

        public static void LogTrainingOpened(IntPtr startupOrigin)
        {
            lastStartupOrigin = startupOrigin;
            Send(LoggingEventType.letITOpened, string.Empty, string.Empty);
        }

        public static void LogTrainingClosed() => Send(LoggingEventType.letITClosed, string.Empty, string.Empty);

        public static void LogLessonStarted(string lessonID) => Send(LoggingEventType.letITLessonStarted, lessonID, string.Empty);

        public static void LogLessonCanceled(string lessonID, string stepID) => Send(LoggingEventType.letITLessonCanceled, lessonID, stepID);

        public static void LogLessonCompleted(string lessonID) => Send(LoggingEventType.letITLessonCompleted, lessonID, string.Empty);

        private static void Send(LoggingEventType type, string lessonID, string stepID)
        {
            var loggingEvent = new LoggingEventSctruct
            {
                EventType = (ushort)type,
                LessonID = lessonID,
                StepID = stepID,
                StartupOrigin = lastStartupOrigin
            };
            RuntimeLogger.Instance.Log($"Logging: {type} lesson={lessonID} step={stepID}", LogMsgType.WmCopyData);

            // If the process has no main window, the event is only written to RuntimeLogger.
            IntPtr host = Process.GetCurrentProcess().MainWindowHandle;
            if (host == IntPtr.Zero)
            {
                return;
            }
            int size = Marshal.SizeOf<LoggingEventSctruct>();
            IntPtr data = Marshal.AllocHGlobal(size);
            try
            {
                // fDeleteOld is false because the block was just allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(loggingEvent, data, false);
                // dwData repeats the numeric event type that is also in the structure's EventType
                // field.
                var copyData = new COPYDATASTRUCT { dwData = (IntPtr)type, cbData = size, lpData = data };
                WinApi.SendCopyData(host, copyData);
            }
            finally
            {
                // The block is freed in the finally, even when sending throws.
                Marshal.FreeHGlobal(data);
            }
        }
    }
}
