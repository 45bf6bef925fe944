/*
 * An OSS job adds a scan id and a jaw type, which its copy constructor copies after the base
 * fields.
 */
namespace privoLio.AIIntegration.Shared.Job;

public class OssJob : JobBase
{
    public string ScanId { get; set; }
    public string JawType { get; set; }

    public OssJob()
    {
    }

    public OssJob(OssJob ossJob)
        : base(ossJob)
    {
        ScanId = ossJob.ScanId;
        JawType = ossJob.JawType;
    }

    public override object Clone()
    {
        return new OssJob(this);
    }
}
