using System.Configuration;

namespace ZalvaTix.Properties
{
    /// <summary>
    /// The user's settings of the library.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Windows locale ID of the language lessons are shown in.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1033")]
        public int Language
        {
            get => (int)this[nameof(Language)];
            set => this[nameof(Language)] = value;
        }

        /// <summary>
        /// Marks completed lessons in the lesson list.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayUserProgress
        {
            get => (bool)this[nameof(DisplayUserProgress)];
            set => this[nameof(DisplayUserProgress)] = value;
        }
    }
}
