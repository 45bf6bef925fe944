/*
 * Keeps one process-wide runtime log that shows each accepted message as a colored WPF TextBlock
 * in Messages and appends the same text to a file next to the executing assembly. The constructor
 * creates or empties that file, and Log writes only while Enabled is true and the message type is
 * in ObservedMsgTypes. Enable and Disable are the only ways to change Enabled, which raises
 * PropertyChanged. Disable also empties Messages, but the file keeps its lines. Instance creates a
 * logger on first use, and every constructor call also replaces instance, so the most recently
 * constructed logger is the shared one.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalvaTix.Classes
{
    public class RuntimeLogger : INotifyPropertyChanged
    {
        private static RuntimeLogger instance;

        public event PropertyChangedEventHandler PropertyChanged;

        private bool enabled;
        /// <summary>
        /// Log uses this collection as its filter. Because it is observable and exposed, callers
        /// can add or remove types at runtime, and a removed type is dropped silently.
        /// </summary>
        private ObservableCollection<LogMsgType> observedMsgTypes = new ObservableCollection<LogMsgType>() { LogMsgType.Undefined,
            LogMsgType.WinEventHook, LogMsgType.WndProc, LogMsgType.WmCopyData,LogMsgType.TrainingController};
        private string logFile;

        public static RuntimeLogger Instance { get { if (instance == null) instance = new RuntimeLogger(); return instance; } }        
        /// <summary>
        /// Setting the same value raises no notification.
        /// </summary>
        public bool Enabled { get => enabled; private set { if(enabled != value) { enabled = value; NotifyPropertyChanged("Enabled"); } } }
        public ObservableCollection<LogMsgType> ObservedMsgTypes { get => observedMsgTypes;}



        /// <summary>
        /// A message with a non-Default level adds two entries here: first the level prefix, then
        /// the message itself.
        /// </summary>
        public ObservableCollection<TextBlock> Messages { get; } = new ObservableCollection<TextBlock>();
        public RuntimeLogger()
        {
            instance = this;
            string exeFile = Assembly.GetExecutingAssembly().Location;
            logFile = Path.Combine(Path.GetDirectoryName(exeFile), "IntegratedTraining.log");
            // Opening with FileMode.Create and disposing at once empties any log from an earlier
            // run, so each new logger starts a fresh file.
            using (FileStream fileStream = new FileStream(logFile, FileMode.Create)) { }
        }
        public void Log(string msg, LogMsgType msgType = LogMsgType.Undefined, LogMsgLevel msgLevel = LogMsgLevel.Default)
        {
            // Both checks must pass. For example, a WndProc message sent while the logger is
            // enabled but after WndProc was removed from ObservedMsgTypes reaches neither the list
            // nor the file.
            if(Enabled && observedMsgTypes.Contains(msgType))
            {
                SolidColorBrush colorBrush = null;
                switch (msgType)
                {
                    case LogMsgType.WinEventHook:
                        colorBrush = Brushes.LightSkyBlue;
                        break;
                    case LogMsgType.WndProc:
                        colorBrush = Brushes.LightPink;
                        break;
                    case LogMsgType.WmCopyData:
                        colorBrush = Brushes.HotPink;
                        break;
                    case LogMsgType.TrainingController:
                        colorBrush = Brushes.LawnGreen;
                        break;
                    case LogMsgType.Undefined:
                    default:
                        colorBrush = Brushes.White;
                        break;
                }
                // The level becomes its own colored entry ahead of the message. For example,
                // Warning adds a yellow "WARNING:" block and then the message in its type color.
                if (msgLevel != LogMsgLevel.Default)
                {
                    TextBlock levelDescription = new TextBlock();
                    switch (msgLevel)
                    {
                        case LogMsgLevel.Warning:
                            levelDescription.Text = "WARNING:";
                            levelDescription.Foreground = Brushes.Yellow;
                            break;
                        case LogMsgLevel.Critical:
                            levelDescription.Text = "!!! CRITICAL:";
                            levelDescription.Foreground = Brushes.Red;
                            break;
                        case LogMsgLevel.Undefined:
                        default:
                            levelDescription.Text = "! (undefined LogMsgLevel):";
                            levelDescription.Foreground = Brushes.Red;
                            break;
                    }
                    Messages.Add(levelDescription);
                }

                TextBlock logMessage = new TextBlock()
                {
                    Text = msg,
                    Foreground = colorBrush
                };
                Messages.Add(logMessage);

                // The file is reopened in Append mode for every message. Only the raw text is
                // written, without the level prefix or the type.
                using (FileStream fs = new FileStream(logFile, FileMode.Append))
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    writer.WriteLine(msg);
                }

            }
        }
        public void Enable()
        {
            Enabled = true;
        }
        public void Disable()
        {
            Enabled = false;
            // Only the on-screen entries are cleared. The log file is left as it is.
            Messages.Clear();
        }
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
