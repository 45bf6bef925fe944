using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace ZalvaTix.Classes
{
    /// <summary>
    /// A text in one language, identified by its Windows locale ID.
    /// </summary>
    [Serializable]
    public class LanguageString
    {
        [XmlAttribute]
        public int Language { get; set; }

        [XmlText]
        public string Text { get; set; }
    }

    [Serializable]
    public class LanguageStrings : ObservableCollection<LanguageString>
    {
        /// <summary>
        /// Replaces the texts with copies of the given ones.
        /// </summary>
        public void ClearAndRefillWith(IEnumerable<LanguageString> strings)
        {
            var copies = strings.Select(s => new LanguageString { Language = s.Language, Text = s.Text }).ToList();
            Clear();
            foreach (var copy in copies)
            {
                Add(copy);
            }
        }

        /// <summary>
        /// The text in the language, else the first text; empty when there is none.
        /// </summary>
        public string Get(int language)
        {
            return (this.FirstOrDefault(s => s.Language == language) ?? this.FirstOrDefault())?.Text ?? string.Empty;
        }
    }

    /// <summary>
    /// Base of the categories, lessons and steps: an ID and a header and description in several
    /// languages, shown in the language last loaded (LoadLanguage of the model).
    /// </summary>
    [Serializable]
    public abstract class LessonBaseElement : TrainingItemBase
    {
        /// <summary>
        /// Locale ID of the language the headers and descriptions are shown in.
        /// </summary>
        public static int Language { get; set; } = 1033;

        [XmlAttribute]
        public Guid ID { get; set; }

        public LanguageStrings HeaderStrings { get; } = new LanguageStrings();

        public LanguageStrings DescriptionStrings { get; } = new LanguageStrings();

        [XmlIgnore]
        public string Header => HeaderStrings.Get(Language);

        [XmlIgnore]
        public string Description => DescriptionStrings.Get(Language);

        /// <summary>
        /// Tells bindings that the language changed.
        /// </summary>
        public void RefreshTexts()
        {
            NotifyPropertyChanged(nameof(Header));
            NotifyPropertyChanged(nameof(Description));
        }
    }
}
