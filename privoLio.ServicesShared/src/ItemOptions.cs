using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;

namespace privoLio.ServicesShared
{
    /// <summary>
    /// Represents the configuration options for an item.
    /// </summary>
    public class ItemOptions : SectionOptions
    {
        /// <summary>
        /// Gets the section key for the item configuration.
        /// </summary>
        [JsonIgnore]
        public override string SectionKey => "Item";

        /// <summary>
        /// Gets or sets the data directory.
        /// </summary>
        public string DataDirectory { get; set; }

        /// <summary>
        /// Gets or sets the size limit in bytes. Default is 2147483647 bytes.
        /// </summary>
        public long SizeLimitInByte { get; set; } = int.MaxValue;

        /// <summary>
        /// Gets or sets the number of days to keep the result. Default is 30 days.
        /// </summary>
        public int KeepResultForDays { get; set; } = 30;

        /// <summary>
        /// Gets or sets the list of protected dataset IDs.
        /// </summary>
        public List<string> ProtectedDatasetIds { get; set; } = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemOptions"/> class.
        /// </summary>
        public ItemOptions()
        {
            // Both this and the export section default to the same folder under common application
            // data.
            DataDirectory = GetDefaultPath();
        }

        /// <summary>
        /// Gets the default path for the item.
        /// </summary>
        /// <returns>The default path for the item.</returns>
        public string GetDefaultPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "privoLio");
        }
    }
}
