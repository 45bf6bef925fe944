namespace privoLio.AIIntegration.Service.Models.Velmetor.Cbct;

public class CbctTask : TaskBase
{
    public CbctResult? Result { get; set; }
}

public class CbctResult
{
    public List<TaskWarning> Warnings { get; set; } = new();

    /// <summary>
    /// Labelled point lists, such as the left and right nerve canals.
    /// </summary>
    public List<CbctKeypoint> Keypoints { get; set; } = new();

    public List<CbctStructure> Structures { get; set; } = new();
}

public class CbctKeypoint
{
    public string Label { get; set; }

    public List<double[]> Points { get; set; } = new();
}

/// <summary>
/// One segmented structure; Path is the API path its STL is fetched from.
/// </summary>
public class CbctStructure
{
    public string Label { get; set; }

    public string Region { get; set; }

    public string? Path { get; set; }
}

public class CbctListTasks
{
    public List<CbctTask> Tasks { get; set; } = new();
}
