namespace privoLio.AIIntegration.Shared;

/// <summary>
/// Represents (software) version informations.
/// </summary>
public class VersionInfo
{
    /// <summary>
    /// Gets or sets the version string.
    /// </summary>
    public string Version { get; set; }
}
