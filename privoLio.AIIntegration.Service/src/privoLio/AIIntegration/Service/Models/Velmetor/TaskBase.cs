using privoLio.AIIntegration.Service.Models.Velmetor.Enums;
using privoLio.AIIntegration.Shared.Base;

namespace privoLio.AIIntegration.Service.Models.Velmetor;

/// <summary>
/// What the remote API reports of every task.
/// </summary>
public class TaskBase
{
    public string Id { get; set; }

    public TaskState State { get; set; }

    public TaskError? Error { get; set; }
}

public class TaskError
{
    public int Code { get; set; }

    public string Message { get; set; }
}

public class TaskWarning : WarningBase
{
}
