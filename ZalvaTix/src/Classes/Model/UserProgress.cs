/*
 * Keeps two lists of lesson GUIDs, begun and completed, in an XML file under the user's local
 * application data folder. The constructor reads the file once, and each change is written back at
 * once through Save. A missing, unreadable or malformed file gives empty progress instead of an
 * error. Save failures from I/O or access are logged as warnings, so the in-memory state stays
 * current even when it cannot be written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ZalvaTix.Classes
{
    /// <summary>
    /// Which lessons this user began and completed, kept in the user's local application data.
    /// </summary>
    public class UserProgress
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(ProgressData));
        private static readonly string _file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalvaTix", "UserProgress.xml");
        private readonly ProgressData data;

        public UserProgress()
        {
            data = Load();
        }

        public bool IsLessonCompleted(Guid lessonID) => data.Completed.Contains(lessonID);

        public void BeginLesson(Guid lessonID)
        {
            // Prevents duplicate entries and skips the write when the lesson is already recorded.
            if (!data.Begun.Contains(lessonID))
            {
                data.Begun.Add(lessonID);
                Save();
            }
        }

        public void CompleteLesson(Guid lessonID, bool completed)
        {
            // Removing first keeps at most one entry per lesson; with completed false the lesson
            // simply ends up absent. The file is saved even when nothing changed.
            data.Completed.Remove(lessonID);
            if (completed)
            {
                data.Completed.Add(lessonID);
            }
            Save();
        }

        private static ProgressData Load()
        {
            try
            {
                using (var stream = File.OpenRead(_file))
                {
                    return (ProgressData)_serializer.Deserialize(stream);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                return new ProgressData();
            }
        }

        private void Save()
        {
            try
            {
                // Creates the ZalvaTix folder on the first save; it does nothing when the folder
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                using (var stream = File.Create(_file))
                {
                    _serializer.Serialize(stream, data);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                RuntimeLogger.Instance.Log("UserProgress could not be saved: " + ex.Message, LogMsgType.TrainingController, LogMsgLevel.Warning);
            }
        }

        /// <summary>
        /// Public, as XmlSerializer requires for the types it reads and writes.
        /// </summary>
        public class ProgressData
        {
            public List<Guid> Begun { get; set; } = new List<Guid>();
            public List<Guid> Completed { get; set; } = new List<Guid>();
        }
    }
}
