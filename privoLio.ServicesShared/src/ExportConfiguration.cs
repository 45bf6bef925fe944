using System;
using System.Text.Json.Serialization;

namespace privoLio.ServicesShared
{
    /// <summary>
    /// Defines the export config section to store in the application settings.
    /// </summary>
    public class ExportConfiguration : SectionOptions
    {
        /// <summary>
        /// Gets the section key for the configuration section.
        /// </summary>
        [JsonIgnore]
        public override string SectionKey => "Export";

        /// <summary>
        /// Gets or sets the export path.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportConfiguration"/> class.
        /// </summary>
        public ExportConfiguration()
        {
            // Defaults to a "privoLio" folder under the machine-wide application data folder.
            Path = GetDefaultPath();
        }

        /// <summary>
        /// Retrieves the default export path.
        /// </summary>
        /// <returns>The default export path.</returns>
        public string GetDefaultPath()
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "privoLio");
        }
    }
}
