namespace privoLio.AIIntegration.Service.Models.Velmetor.Oss;

public class OssTask : TaskBase
{
    public OssResult? Result { get; set; }
}

public class OssResult
{
    public List<TaskWarning> Warnings { get; set; } = new();

    public Dictionary<string, object>? Orientation { get; set; }

    public OssStructures Structures { get; set; } = new();
}

/// <summary>
/// Segmented teeth by region, each with the API path of its STL.
/// </summary>
public class OssStructures
{
    public Dictionary<string, string?> Teeth { get; set; } = new();

    /// <summary>
    /// Region and path of every structure that has a path.
    /// </summary>
    public Dictionary<string, string> AllPath()
    {
        return Teeth.Where(t => !string.IsNullOrEmpty(t.Value)).ToDictionary(t => t.Key, t => t.Value!);
    }
}

public class OssListTasks
{
    public List<OssTask> Tasks { get; set; } = new();
}
