/*
 * Holds the last service version in its own "SystemInfo" section, starting as an empty string
 * rather than null.
 */
using System;
using System.Text.Json.Serialization;

namespace privoLio.ServicesShared
{
    public class SystemInfo : SectionOptions
    {
        [JsonIgnore]
        public override string SectionKey => "SystemInfo";

        public string? LastServiceVersion { get; set; }

        public SystemInfo()
        {
            LastServiceVersion = String.Empty;
        }
    }
}
