/*
 * A job type that adds no fields; Clone copies it through JobBase's copy constructor.
 */
namespace privoLio.AIIntegration.Shared.Job;

public class CbctJob : JobBase
{
    public CbctJob()
    {
    }

    public CbctJob(CbctJob cbctJob)
        : base(cbctJob)
    {
    }

    public override object Clone()
    {
        return new CbctJob(this);
    }
}
