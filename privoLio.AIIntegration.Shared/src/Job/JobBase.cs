/*
 * Holds a job's dataset, name, creation time, state, error details and task id. Clone and the
 * CbctJob and OssJob copy constructors all copy these through the JobBase copy constructor.
 */
using System.Text.Json.Serialization;

namespace privoLio.AIIntegration.Shared.Job;

public class JobBase : ICloneable
{
    public int Id { get; set; }

    public string DatasetId { get; set; }

    public string Name { get; set; }

    public DateTime Created { get; set; }

    public JobState State { get; set; } = JobState.Undefined;

    public string ErrorCode { get; set; }

    public string ErrorMessage { get; set; }

    /// <summary>
    /// License and the two counters below stay out of System.Text.Json output.
    /// </summary>
    [JsonIgnore] public string License { get; set; }

    [JsonPropertyName("VelmetorTaskId")]
    public string TaskId { get; set; }

    [JsonIgnore] public int UploadTryCount { get; set; } = 0;

    [JsonIgnore] public int ExceptionCount { get; set; } = 0;

    public JobBase()
    {
    }

    public JobBase(JobBase job)
    {
        DatasetId = job.DatasetId;
        Name = job.Name;
        Created = job.Created;
        State = job.State;
        ErrorCode = job.ErrorCode;
        ErrorMessage = job.ErrorMessage;
        License = job.License;
        TaskId = job.TaskId;
        UploadTryCount = job.UploadTryCount;
        ExceptionCount = job.ExceptionCount;
    }

    /// <summary>
    /// A field added to this class must also be copied in the copy constructor, or clones lose it.
    /// </summary>
    public virtual object Clone()
    {
        return new JobBase(this);
    }
}
