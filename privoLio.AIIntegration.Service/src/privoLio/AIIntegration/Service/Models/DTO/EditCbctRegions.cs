namespace privoLio.AIIntegration.Service.Models.DTO;

/// <summary>
/// Region corrections for the STL structures of a CBCT result.
/// </summary>
public class EditCbctRegions
{
    public string DatasetId { get; set; }

    public List<RegionModification> Modifications { get; set; } = new();

    public List<RegionRemoval> Removals { get; set; } = new();
}

public class RegionModification
{
    public string Original { get; set; }

    public string New { get; set; }
}

public class RegionRemoval
{
    public string Region { get; set; }
}
