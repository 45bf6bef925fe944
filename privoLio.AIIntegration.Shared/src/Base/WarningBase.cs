/*
 * Base for warnings whose Id stays out of System.Text.Json output.
 */
using System.Text.Json.Serialization;

namespace privoLio.AIIntegration.Shared.Base;

public abstract class WarningBase
{
    [JsonIgnore]
    public int Id { get; set; }
    public string Message { get; set; }
}
