using privoLio.AIIntegration.Shared.Job;

namespace privoLio.AIIntegration.Service.Options;

/// <summary>
/// The "Endpoint" settings: which remote API each job type uses, and the addresses of the remote
/// analysis API and of the licensing services.
/// </summary>
public class EndpointOptions
{
    public bool UseCbctEdge { get; set; }

    public bool UseOssEdge { get; set; }

    public string ProductionApiAddress { get; set; } = "https://api.velmetor.com/";

    public string EdgeApiAddress { get; set; } = "https://api.edge.velmetor.com/";

    /// <summary>
    /// Address of the licensing service; empty keeps the address the generated client holds.
    /// </summary>
    public string? AuthServiceAddress { get; set; }

    public string? AuthServiceEdgeAddress { get; set; }

    /// <summary>
    /// True when the job's type is set to use the edge API.
    /// </summary>
    public bool GetEdgeUse(JobBase job)
    {
        return job switch
        {
            CbctJob => UseCbctEdge,
            OssJob => UseOssEdge,
            _ => false
        };
    }
}
