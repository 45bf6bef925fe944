using System.Net;
using System.Reflection;
using System.Text.Json.Serialization;

namespace privoLio.ServicesShared
{
    /// <summary>
    /// Represents the configuration for MDNS (Multicast DNS).
    /// </summary>
    public class MDNSConfiguration : SectionOptions
    {
        /// <summary>
        /// Gets the section key for the MDNS configuration.
        /// </summary>
        [JsonIgnore]
        public override string SectionKey => "MDNS";

        /// <summary>
        /// Gets or sets a value indicating whether MDNS is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the name of the MDNS configuration.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the MDNS configuration.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MDNSConfiguration"/> class.
        /// </summary>
        public MDNSConfiguration()
        {
            // Defaults to enabled, advertising under the host name with a type built from the
            // entry assembly name, for example "privoLio_MyService".
            Enabled = true;
            Name = Dns.GetHostName();
            // Throws when there is no entry assembly, for instance under some hosts.
            Type = $"privoLio_{Assembly.GetEntryAssembly()!.GetName().Name}";
        }
    }
}
