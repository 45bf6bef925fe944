using System.Text.Json.Serialization;

namespace privoLio.ServicesShared
{
    /// <summary>
    /// Defines the port config section to store in the application settings.
    /// </summary>
    public class PortConfiguration : SectionOptions
    {
        /// <summary>
        /// Gets the section key for the configuration section.
        /// </summary>
        [JsonIgnore]
        public override string SectionKey => "Port";

        /// <summary>
        /// Gets or sets the modes to choose a port. Can be 'dynamic' or 'hybrid'.
        /// </summary>
        public string Modus { get; set; }

        /// <summary>
        /// Gets or sets the chosen port. If the <see cref="Modus"/> is 'dynamic', this value is ignored.
        /// </summary>
        public int ChosenPort { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortConfiguration"/> class.
        /// </summary>
        public PortConfiguration()
        {
            Modus = "dynamic";
            // Zero means no fixed port, so PortFinder picks one.
            ChosenPort = 0;
        }
    }
}
