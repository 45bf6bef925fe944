/*
 * Reads the older layout, where the port, MDNS, export and system info sections sat nested under
 * one "Settings" key.
 */
using System.Text.Json.Serialization;

namespace privoLio.ServicesShared
{
    public class OldSettings : SectionOptions
    {
        [JsonIgnore]
        public override string SectionKey => "Settings";

        public PortConfiguration Port { get; set; }
        public MDNSConfiguration MDNS { get; set; }
        public ExportConfiguration Export { get; set; }
        public SystemInfo SystemInfo { get; set; }
    }
}
