/*
 * Loads and saves the training categories as one XML document whose root element is
 * "IntegratedTraining", kept in a Lessons folder beside the assembly; single lesson files are read
 * with a second serializer. After any load, each lesson's ResolveSteps links step events to their
 * target steps, because only the target IDs are stored in the XML. I/O, access and XML format
 * failures are caught and passed to ReportLog as messages instead of being thrown. LoadLanguage
 * switches the shared static language and asks every category, lesson and step to refresh its
 * bound texts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using ZalvaTix.Classes.CustomEventArgs;

namespace ZalvaTix.Classes
{
    /// <summary>
    /// The training content: categories of lessons, read from and written to
    /// Lessons/IntegratedTraining.xml beside the library with XmlSerializer.
    /// </summary>
    public class IntegratedTrainingModel
    {
        /// <summary>
        /// Built once and shared by every instance; the root attribute makes the serializer read
        /// and write the category list under the "IntegratedTraining" element.
        /// </summary>
        private static readonly XmlSerializer _trainingSerializer = new XmlSerializer(typeof(List<TrainingCategory>), new XmlRootAttribute("IntegratedTraining"));
        private static readonly XmlSerializer _lessonSerializer = new XmlSerializer(typeof(Lesson));

        public event ReportLogEventHandler ReportLog;

        public bool Loaded { get; private set; }

        public ObservableCollection<TrainingCategory> TrainingCategories { get; } = new ObservableCollection<TrainingCategory>();

        /// <summary>
        /// Computed once, when the type initializes, from the location of the assembly that
        /// contains this code.
        /// </summary>
        public static string TrainingFile { get; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Lessons", "IntegratedTraining.xml");

        /// <summary>
        /// Reads the training file; on failure the model stays unloaded and the reason is reported.
        /// </summary>
        public void LoadFromXML2()
        {
            try
            {
                List<TrainingCategory> categories;
                // A missing file throws FileNotFoundException, an IOException, so it ends in the
                // catch below.
                using (var stream = File.OpenRead(TrainingFile))
                {
                    // XmlSerializer wraps malformed XML in InvalidOperationException, which is why
                    // the catch filters include that type.
                    categories = (List<TrainingCategory>)_trainingSerializer.Deserialize(stream);
                }
                // Clearing only after deserialization succeeds means a failed load keeps the
                // previous categories in the collection, even though Loaded becomes false.
                TrainingCategories.Clear();
                foreach (var category in categories)
                {
                    foreach (var lesson in category.Lessons)
                    {
                        // NextLessonStep is XmlIgnore, so links must be rebuilt here before any
                        // step event can move a lesson on.
                        lesson.ResolveSteps();
                    }
                    // TrainingCategories is get-only, so it is refilled item by item and bindings
                    // see each addition.
                    TrainingCategories.Add(category);
                }
                Loaded = true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                // Exceptions of other types are not caught and reach the caller.
                Loaded = false;
                OnReportLog($"Could not load {TrainingFile}: {ex.Message}");
            }
        }

        public void SaveToXML2()
        {
            try
            {
                using (var stream = File.Create(TrainingFile))
                {
                    // ToList gives the List<TrainingCategory> type the serializer was built for,
                    // so the file has the same shape LoadFromXML2 reads.
                    _trainingSerializer.Serialize(stream, TrainingCategories.ToList());
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                OnReportLog($"Could not save {TrainingFile}: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads a single lesson file; null when it cannot be read.
        /// </summary>
        public Lesson LoadLessonFile(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    var lesson = (Lesson)_lessonSerializer.Deserialize(stream);
                    // A lesson read alone still needs its step events linked, just as in
                    // LoadFromXML2.
                    lesson.ResolveSteps();
                    return lesson;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                OnReportLog($"Could not load lesson {path}: {ex.Message}");
                // Callers receive null for the caught failures and must check for it.
                return null;
            }
        }

        /// <summary>
        /// Shows every header and description in the language of the locale ID.
        /// </summary>
        public void LoadLanguage(int localeID)
        {
            // Language is static, so this changes the text of every LessonBaseElement in the
            // process, not only those held by this model.
            LessonBaseElement.Language = localeID;
            foreach (var category in TrainingCategories)
            {
                category.RefreshTexts();
                foreach (var lesson in category.Lessons)
                {
                    lesson.RefreshTexts();
                    foreach (var step in lesson.Steps)
                    {
                        step.RefreshTexts();
                    }
                }
            }
        }

        private void OnReportLog(string msg)
        {
            // Nothing happens when no one has subscribed.
            ReportLog?.Invoke(this, new ReportLogEventArgs(msg));
        }
    }
}
