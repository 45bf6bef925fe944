using System.Text.Json.Serialization;

namespace privoLio.ServicesShared
{
    /// <summary>
    /// Represents a base class for section options.
    /// </summary>
    public abstract class SectionOptions
    {
        /// <summary>
        /// Gets the section key. Has to be overwritten in derived classes to represent the section key the derived class.
        /// This key is used to store the configuration section in the settings file.
        /// </summary>
        public abstract string SectionKey { get; }
    }
}
