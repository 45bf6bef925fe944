/*
 * Groups CbctJob and OssJob records into two lists that start empty.
 */
using privoLio.AIIntegration.Shared.Job;

namespace privoLio.AIIntegration.Shared;

public class ItemsStatus
{
    public List<CbctJob> CbctItems { get; set; } = [];

    public List<OssJob> OssItems { get; set; } = [];
}
