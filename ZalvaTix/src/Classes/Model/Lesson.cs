using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using ZalvaTix.Enums;

namespace ZalvaTix.Classes
{
    [Serializable]
    public class Lesson : LessonBaseElement
    {
        private bool completed;

        [XmlIgnore]
        public override TrainingItemType ItemType { get; } = TrainingItemType.titLesson;

        [XmlAttribute]
        public LessonType Type { get; set; }

        /// <summary>
        /// Window the lesson runs in; empty for lessons that need no window open.
        /// </summary>
        [XmlAttribute]
        public string Context { get; set; }

        public ObservableCollection<LessonStep> Steps { get; } = new ObservableCollection<LessonStep>();

        public List<LessonEntryPoint> EntryPoints { get; } = new List<LessonEntryPoint>();

        /// <summary>
        /// Licences the lesson is offered to; empty offers it to every licence.
        /// </summary>
        public List<TargetLicense> TargetLicenses { get; } = new List<TargetLicense>();

        [XmlIgnore]
        public TrainingCategory Owner { get; set; }

        [XmlIgnore]
        public bool Completed
        {
            get => completed;
            set
            {
                if (completed != value)
                {
                    completed = value;
                    NotifyPropertyChanged(nameof(Completed));
                    CompletionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler CompletionChanged;

        public Lesson()
        {
            Steps.CollectionChanged += (sender, e) =>
            {
                foreach (LessonStep step in e.NewItems?.OfType<LessonStep>() ?? Enumerable.Empty<LessonStep>())
                {
                    step.Owner = this;
                }
            };
        }

        /// <summary>
        /// The steps shown as the lesson's progress: default steps on the primary path.
        /// </summary>
        public IEnumerable<LessonStep> GetVisiblePath()
        {
            return Steps.Where(step => step.PrimaryPath && step.Type == LessonStepType.lstDefault);
        }

        /// <summary>
        /// Links every step event to the step its NextLessonStepID names.
        /// </summary>
        public void ResolveSteps()
        {
            foreach (var stepEvent in Steps.SelectMany(step => step.StepEvents))
            {
                stepEvent.NextLessonStep = Steps.FirstOrDefault(step => step.ID == stepEvent.NextLessonStepID);
            }
        }
    }

    [Serializable]
    public class LessonStep : LessonBaseElement
    {
        private bool visible;
        private LessonStepState state;

        [XmlIgnore]
        public override TrainingItemType ItemType { get; } = TrainingItemType.titStep;

        [XmlAttribute]
        public LessonStepType Type { get; set; }

        /// <summary>
        /// Name of the window the step is shown in.
        /// </summary>
        [XmlAttribute]
        public string Context { get; set; }

        [XmlAttribute, DefaultValue(true)]
        public bool PrimaryPath { get; set; } = true;

        [XmlAttribute, DefaultValue(false)]
        public bool StepBackAllowed { get; set; }

        [XmlAttribute, DefaultValue(false)]
        public bool HideShadow { get; set; }

        [XmlAttribute, DefaultValue(false)]
        public bool CloseButtonLeft { get; set; }

        /// <summary>
        /// The step is passed over when none of its highlighted controls is in its window.
        /// </summary>
        [XmlAttribute, DefaultValue(false)]
        public bool Skippable { get; set; }

        [XmlArrayItem(typeof(LessonStepEvents.LseControl))]
        [XmlArrayItem(typeof(LessonStepEvents.LseHighlightedControl))]
        [XmlArrayItem(typeof(LessonStepEvents.LseCondition))]
        [XmlArrayItem(typeof(LessonStepEvents.LseNewContext))]
        [XmlArrayItem(typeof(LessonStepEvents.LseNavigateNext))]
        [XmlArrayItem(typeof(LessonStepEvents.LseNavigateBack))]
        [XmlArrayItem(typeof(LessonStepEvents.LseCancel))]
        [XmlArrayItem(typeof(LessonStepEvents.LseNextLesson))]
        public ObservableCollection<LessonStepEvent> StepEvents { get; } = new ObservableCollection<LessonStepEvent>();

        [XmlIgnore]
        public Lesson Owner { get; set; }

        [XmlIgnore]
        public bool Visible
        {
            get => visible;
            set
            {
                if (visible != value)
                {
                    visible = value;
                    NotifyPropertyChanged(nameof(Visible));
                }
            }
        }

        [XmlIgnore]
        public LessonStepState State => state;

        public event EventHandler StateChanged;

        public void SetActive(bool silent) => SetState(LessonStepState.Active, silent);

        public void SetCompleted(bool silent) => SetState(LessonStepState.Completed, silent);

        public void SetDefault(bool silent) => SetState(LessonStepState.Default, silent);

        /// <summary>
        /// A silent change raises no StateChanged, so windows that follow the steps are not told.
        /// </summary>
        private void SetState(LessonStepState newState, bool silent)
        {
            state = newState;
            NotifyPropertyChanged(nameof(State));
            if (!silent)
            {
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Where a lesson may start: at its step LessonStepID when the control is found in the context
    /// (Allowed), or not at all while that control is visible (not Allowed).
    /// </summary>
    [Serializable]
    public class LessonEntryPoint
    {
        [XmlAttribute]
        public bool Allowed { get; set; }

        [XmlAttribute]
        public string Context { get; set; }

        [XmlAttribute]
        public string Control { get; set; }

        [XmlAttribute]
        public Guid LessonStepID { get; set; }
    }

    [Serializable]
    public class TargetLicense
    {
        [XmlAttribute]
        public LicenseType Type { get; set; }
    }

    /// <summary>
    /// Something that moves a lesson step on to NextLessonStep.
    /// </summary>
    [Serializable]
    public abstract class LessonStepEvent : TrainingItemBase
    {
        [XmlIgnore]
        public override TrainingItemType ItemType { get; } = TrainingItemType.titEvent;

        [XmlIgnore]
        public abstract LessonStepEventType Type { get; }

        [XmlAttribute]
        public Guid NextLessonStepID { get; set; }

        [XmlIgnore]
        public LessonStep NextLessonStep { get; set; }
    }
}
