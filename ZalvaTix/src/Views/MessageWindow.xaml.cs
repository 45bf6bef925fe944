/*
 * Backs the window shown after a lesson ends. The constructor makes the window its own
 * DataContext, so the XAML can bind to Message and NextLesson. It also collapses the next-lesson
 * button when no next lesson is given. Both click handlers only raise ButtonNextLessonClicked or
 * ButtonReturnClicked, so the subscriber decides what happens next.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ZalvaTix.Classes;

namespace ZalvaTix.Views
{
    /// <summary>
    /// Shown when a lesson is completed: the closing message, the next lesson if there is one, and
    /// the way back to the lesson list.
    /// </summary>
    public partial class MessageWindow : Window, INotifyPropertyChanged
    {
        private string message = "Lesson completed.";

        public event EventHandler ButtonNextLessonClicked;
        public event EventHandler ButtonReturnClicked;
        public event PropertyChangedEventHandler PropertyChanged;

        public Lesson NextLesson { get; }

        public string Message
        {
            get => message;
            set
            {
                // Skipping equal values means that assigning the same text twice raises
                // PropertyChanged only once.
                if (message != value)
                {
                    message = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
                }
            }
        }

        public MessageWindow(Lesson nextLesson)
        {
            InitializeComponent();
            NextLesson = nextLesson;
            btNextLesson.Visibility = nextLesson != null ? Visibility.Visible : Visibility.Collapsed;
            DataContext = this;
        }

        private void ButtonNextLesson_Click(object sender, RoutedEventArgs e) => ButtonNextLessonClicked?.Invoke(this, EventArgs.Empty);

        private void ButtonReturn_Click(object sender, RoutedEventArgs e) => ButtonReturnClicked?.Invoke(this, EventArgs.Empty);
    }
}
