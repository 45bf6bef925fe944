/*
 * Serves as a base window that binds to its own step-info properties: header, description, button
 * states and texts, and progress text. It also mirrors the steps of an assigned Lesson. Assigning
 * Lesson rebuilds Steps, resets each step, shows only primary-path steps of the default type, and
 * subscribes to each step's StateChanged. When any step turns Active, every step listed before it
 * is set to completed and every step after it is reset to default, so progress follows list order.
 * Derived windows raise the navigation events through the protected OnButton methods.
 */
using ZalvaTix.Enums;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZalvaTix.Classes
{
    public class StepInfoWindowBase : Window, INotifyPropertyChanged
    {
        private string stepHeader = "Header";
        private string stepDescription = "Description";
        private bool buttonBackward = false;
        private bool buttonForward = false;
        private bool buttonCancelVisible = true;
        private bool editMode = false;
        private string buttonForwardText = "Next Step";
        private Lesson lesson;
        private string progressText;

        /// <summary>
        /// This collection holds the same LessonStep objects as Lesson.Steps, so changing state
        /// here also changes the lesson's steps.
        /// </summary>
        public ObservableCollection<LessonStep> Steps { get; } = new ObservableCollection<LessonStep>(); 
        public string StepHeader { get => stepHeader; set { if (stepHeader != value) { stepHeader = value; NotifyPropertyChanged("StepHeader"); } } }
        public string StepDescription { get => stepDescription; set { if (stepDescription != value) { stepDescription = value; NotifyPropertyChanged("StepDescription"); } } }
        public bool ButtonBackward { get => buttonBackward; set { if (buttonBackward != value) { buttonBackward = value; NotifyPropertyChanged("ButtonBackward"); } } }
        public bool ButtonForward { get => buttonForward; set { if (buttonForward != value) { buttonForward = value; NotifyPropertyChanged("ButtonForward"); } } }
        public bool ButtonCancelVisible { get => buttonCancelVisible; set { if (buttonCancelVisible != value) { buttonCancelVisible = value; NotifyPropertyChanged("ButtonCancelVisible"); } } }
        public string ButtonForwardText { get => buttonForwardText; set { if (buttonForwardText != value) { buttonForwardText = value; NotifyPropertyChanged("ButtonForwardText"); } } }
        public bool EditMode { get => editMode; set { if (editMode != value) { editMode = value; NotifyPropertyChanged("EditMode"); } } }
        public Lesson Lesson
        {
            get => lesson;
            set
            {
                // Steps are rebuilt before the notification is raised, so listeners reacting to
                // "Lesson" already see the new Steps.
                if (lesson != value)
                {
                    lesson = value;
                    UpdateSteps();
                    NotifyPropertyChanged("Lesson");
                }
            }
        }
        public string ProgressText { get => progressText; set { if (progressText != value) { progressText = value; NotifyPropertyChanged("ProgressText"); } } }



        public event EventHandler ButtonNextClicked;
        public event EventHandler ButtonBackClicked;
        public event EventHandler ButtonCancelClicked;
        public event PropertyChangedEventHandler PropertyChanged;


        public StepInfoWindowBase()
        {
            // Lets XAML bindings resolve directly against these properties.
            DataContext = this;
        }

        private void UpdateSteps()
        {
            // Handlers are detached before Clear so that steps of a previously assigned lesson
            // stop driving this window.
            foreach (LessonStep ls in Steps)
            {
                ls.StateChanged -= LessonStep_StateChanged;
            }
            Steps.Clear();
            if (Lesson == null)
            {
                return;
            }
            foreach (LessonStep ls in Lesson.Steps)
            {
                // The reset happens before the handler is attached, so any StateChanged it raises
                // does not reach LessonStep_StateChanged.
                ls.SetDefault(true);
                // Steps off the primary path or of another type stay in Steps but are hidden.
                ls.Visible = ls.PrimaryPath && ls.Type == LessonStepType.lstDefault;
                ls.StateChanged += LessonStep_StateChanged;
                Steps.Add(ls);
            }
        }

        private void LessonStep_StateChanged(object sender, EventArgs e)
        {
            LessonStep ls = sender as LessonStep;
            if (ls != null)
            {
                // Only a change to Active has an effect here. Every other state change is ignored.
                if(ls.State == LessonStepState.Active)
                {
                    bool activeFound = false;
                    // The loop walks Steps in list order. For example, with steps A, B, C and D
                    // and C turning Active, A and B are set completed, D is reset to default, and
                    // C itself is left untouched.
                    foreach (LessonStep step in Steps)
                    {
                        if (step == ls)
                        {
                            activeFound = true;
                        }
                        else
                        {
                            if (!activeFound) step.SetCompleted(true); else step.SetDefault(true);
                        }
                    }
                }
            }
        }
        protected virtual void OnButtonNext(EventArgs e)
        {
            // Raises the event with this window as sender. Nothing happens when there are no
            // subscribers.
            ButtonNextClicked?.Invoke(this, e);
        }
        protected virtual void OnButtonBack(EventArgs e)
        {
            ButtonBackClicked?.Invoke(this, e);
        }
        protected virtual void OnButtonCancel(EventArgs e)
        {
            ButtonCancelClicked?.Invoke(this, e);
        }


        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Builds the rectangle from the Left, Top, Width and Height properties. In WPF, Width and
        /// Height are NaN unless they were set explicitly, and then the rectangle carries NaN as
        /// well.
        /// </summary>
        public Rect GetRect()
        {
            // Holen der aktuellen Fensterdimensionen
            Rect windowRect = new Rect(
                Left,
                Top,
                Width,
                Height);

            // Ausgabe oder weitere Verarbeitung der Fensterdimensionen
            return windowRect;
        }
    }
}
