/*
 * Groups lessons and keeps completion statistics in step with them. The constructor subscribes to
 * the Lessons collection. Each lesson added is counted, linked back to this category as Owner and
 * watched for completion changes, and each lesson removed is unhooked. After every collection
 * change or lesson completion change, the completed count, percentage, all-done flag and summary
 * text are recomputed from the whole list. These statistics are excluded from XML serialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Serialization;

namespace ZalvaTix.Classes
{
    [Serializable]
    public class TrainingCategory : LessonBaseElement
    {
        private int availableLessonsCount;
        private string lessonsCompletedText;
        private double percentCompleted;
        private bool allCompleted;

        /// <summary>
        /// Get-only with an initializer, so the collection instance never changes and the handler
        /// attached in the constructor stays attached.
        /// </summary>
        public ObservableCollection<Lesson> Lessons { get; } = new ObservableCollection<Lesson>();

        [XmlIgnore]
        public override Enums.TrainingItemType ItemType { get; } = Enums.TrainingItemType.titTraining;

        [XmlIgnore]
        public int AvailableLessonsCount
        {
            get => availableLessonsCount;
            // The setter is private, so only the collection-change handler moves this count: it
            // goes up by one per Lesson added and down by one per Lesson removed.
            private set
            {
                if (availableLessonsCount != value)
                {
                    availableLessonsCount = value;
                    NotifyPropertyChanged(nameof(AvailableLessonsCount));
                }
            }
        }

        [XmlIgnore]
        public string LessonsCompletedText
        {
            get => lessonsCompletedText;
            set
            {
                if (lessonsCompletedText != value)
                {
                    lessonsCompletedText = value;
                    NotifyPropertyChanged(nameof(LessonsCompletedText));
                }
            }
        }

        [XmlIgnore]
        public double PercentCompleted
        {
            get => percentCompleted;
            set
            {
                if (percentCompleted != value)
                {
                    percentCompleted = value;
                    NotifyPropertyChanged(nameof(PercentCompleted));
                }
            }
        }

        [XmlIgnore]
        public bool AllCompleted
        {
            get => allCompleted;
            set
            {
                if (allCompleted != value)
                {
                    allCompleted = value;
                    NotifyPropertyChanged(nameof(AllCompleted));
                }
            }
        }

        public TrainingCategory()
        {
            Lessons.CollectionChanged += Lessons_CollectionChanged;
        }

        private void Lessons_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Old items are handled before new ones, so a Replace event decrements and then
            // increments the count, leaving it unchanged.
            if (e.OldItems != null)
            {
                foreach (object obj in e.OldItems)
                {
                    if (obj is Lesson oldLesson)
                    {
                        AvailableLessonsCount--;
                        // Unsubscribing stops a removed lesson from triggering recalculation of
                        // this category.
                        oldLesson.CompletionChanged -= Lesson_CompletionChanged;
                        oldLesson.Owner = null;
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (object obj in e.NewItems)
                {
                    if (obj is Lesson newLesson)
                    {
                        AvailableLessonsCount++;
                        newLesson.CompletionChanged += Lesson_CompletionChanged;
                        newLesson.Owner = this;
                    }
                }
            }

            // Runs once per collection change, after the counts and subscriptions have been
            // updated.
            UpdateCompletionText();
        }

        private void UpdateCompletionText()
        {
            int completedCount = 0;
            foreach (var lesson in Lessons)
            {
                if (lesson.Completed)
                {
                    ++completedCount;
                }
            }

            int allCount = Lessons.Count;
            // With an empty list, 0 equals 0, so AllCompleted is true.
            AllCompleted = completedCount == allCount;

            // With no lessons this is 0. Example: 3 of 4 completed gives 75.
            PercentCompleted = allCount > 0 ? (double)completedCount / allCount * 100 : 0;

            // Example: 3 completed out of 4 gives "3 of 4 lessons completed".
            LessonsCompletedText = string.Format(CultureInfo.InvariantCulture, "{0} of {1} lessons completed", completedCount, allCount);
        }

        private void Lesson_CompletionChanged(object sender, EventArgs e)
        {
            UpdateCompletionText();
        }

        public override bool Equals(object obj)
        {
            // ObservableCollection keeps reference equality, so two categories are equal only when
            // they share the same Lessons instance.
            return obj is TrainingCategory category &&
                   EqualityComparer<ObservableCollection<Lesson>>.Default.Equals(Lessons, category.Lessons);
        }

        public override int GetHashCode()
        {
            // Uses the collection's reference hash, which is consistent with Equals.
            return 2007667718 + EqualityComparer<ObservableCollection<Lesson>>.Default.GetHashCode(Lessons);
        }
    }
}
