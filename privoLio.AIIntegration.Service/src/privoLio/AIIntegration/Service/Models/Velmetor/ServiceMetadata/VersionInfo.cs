namespace privoLio.AIIntegration.Service.Models.Velmetor.ServiceMetadata;

/// <summary>
/// Versions of the remote API and of its CBCT and OSS analyses.
/// </summary>
public class VersionInfo
{
    public string? ApiBuildId { get; set; }

    public string? ApiCalVer { get; set; }

    public string? Cbct { get; set; }

    public string? Oss { get; set; }
}

public class SubmittedFeedback
{
    public string? Title { get; set; }

    public string Message { get; set; }
}
