/*
 * Backs the lesson picker: the categories passed in become the tree's DataContext, and both the
 * Start button and a double-click in the tree try to report the selected lesson. OnClosed uses the
 * lessonSelected flag to raise ClosedManually only when no lesson was reported.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using ZalvaTix.Classes;
using ZalvaTix.Classes.CustomEventArgs;

namespace ZalvaTix.Views
{
    /// <summary>
    /// Lists the training categories with their lessons; a chosen lesson raises LessonSelected,
    /// closing the window without a choice raises ClosedManually.
    /// </summary>
    public partial class WindowLessons : Window
    {
        private bool lessonSelected;

        public event LessonSelectedEventHandler LessonSelected;
        public event EventHandler ClosedManually;

        public WindowLessons(Collection<TrainingCategory> trainings)
        {
            InitializeComponent();
            DataContext = trainings;
        }

        private void SelectLesson()
        {
            // A selected category is not a Lesson, so choosing one and pressing Start does
            // nothing.
            if (lessonTree.SelectedItem is Lesson lesson)
            {
                // The flag is set before the event is raised, so a subscriber that closes the
                // window from its handler does not also get ClosedManually.
                lessonSelected = true;
                LessonSelected?.Invoke(this, new LessonSelectedEventArgs(lesson));
            }
        }

        private void ButtonStart_Click(object sender, RoutedEventArgs e) => SelectLesson();

        private void LessonTree_MouseDoubleClick(object sender, MouseButtonEventArgs e) => SelectLesson();

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (!lessonSelected)
            {
                ClosedManually?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
