using privoLio.AIIntegration.Shared.Job;
using Microsoft.EntityFrameworkCore;

namespace privoLio.AIIntegration.Service.Models;

/// <summary>
/// The job store: CBCT and OSS jobs share the Items table.
/// </summary>
public class ItemContext : DbContext
{
    public ItemContext(DbContextOptions<ItemContext> options)
        : base(options)
    {
    }

    protected ItemContext(DbContextOptions options)
        : base(options)
    {
    }

    public DbSet<JobBase> Items { get; set; }

    public DbSet<CbctJob> CbctItems { get; set; }

    public DbSet<OssJob> OssItems { get; set; }
}

/// <summary>
/// The preset database installed beside the service; same schema as the job store.
/// </summary>
public class PresetItemContext : ItemContext
{
    public PresetItemContext(DbContextOptions<PresetItemContext> options)
        : base(options)
    {
    }
}
