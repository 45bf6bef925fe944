using privoLio.AIIntegration.Service.Models.FileData.Nerve;
using privoLio.AIIntegration.Service.Models.Velmetor;

namespace privoLio.AIIntegration.Service.Models.FileData;

/// <summary>
/// The metadata file of a CBCT result zip.
/// </summary>
public class CbctData
{
    public const string FileName = "CbctData.json";

    public int ItemId { get; set; }
    public string DatasetId { get; set; }
    public string VelmetorTaskId { get; set; }
    public List<TaskWarning> Warnings { get; set; } = new();
    public NerveContainer? Nerve { get; set; }
    public ApiVersions? ApiVersions { get; set; }
    public List<CbctStl> Stls { get; set; } = new();
}

/// <summary>
/// The metadata file of an OSS result zip.
/// </summary>
public class OssData
{
    public const string FileName = "OssData.json";

    public int ItemId { get; set; }
    public string DatasetId { get; set; }
    public string VelmetorTaskId { get; set; }
    public string ScanId { get; set; }
    public string JawType { get; set; }
    public List<TaskWarning> Warnings { get; set; } = new();
    public Dictionary<string, object>? Orientation { get; set; }
    public ApiVersions? ApiVersions { get; set; }
    public List<OssStl> Stls { get; set; } = new();
    public string? GingivaPath { get; set; }
    public Dictionary<string, object>? Polyline { get; set; }
}

public class CbctStl
{
    public string Label { get; set; }
    public string Region { get; set; }
    /// <summary>
    /// Set by a region edit: the new region, or "removed".
    /// </summary>
    public string? RegionCorrected { get; set; }
    public string Path { get; set; }
}

public class OssStl
{
    public string Region { get; set; }
    public string Path { get; set; }

    public OssStl()
    {
    }

    /// <summary>
    /// The structure's region names its file in the zip's "stl" folder.
    /// </summary>
    public OssStl(string region)
    {
        Region = region;
        Path = "stl/" + region;
    }
}

public class ApiVersions
{
    public string? BuildId { get; set; }
    public string? CalVer { get; set; }
    public string? Cbct { get; set; }
    public string? Oss { get; set; }
}
