/*
 * At host start, copies job items from one item database and folder into another and skips items
 * that already exist in the target. After checking the source folder and creating the target
 * folder, it resolves both contexts from a new DI scope and loads either every source item or only
 * the listed ids. It then clones each unmatched item, saves the clone, and copies its inbox file
 * under the clone's new id. Subclasses receive the added copies through OnMigrated, and disposal
 * releases whichever contexts were stored in the properties.
 */
using privoLio.AIIntegration.Service.Models;
using privoLio.AIIntegration.Service.Services;
using privoLio.AIIntegration.Shared.Job;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace privoLio.AIIntegration.Service.HostedServices;

public abstract class MigrateItemsService<SourceContext, TargetContext> : IHostedService, IDisposable
    where SourceContext : ItemContext
    where TargetContext : ItemContext
{
    protected abstract string SourcePath { get; set; }
    protected abstract string TargetPath { get; set; }

    /// <summary>
    /// When this is null, every source item is loaded; otherwise only the items whose Id appears in
    /// the list are loaded.
    /// </summary>
    protected abstract List<int> MigrateIdList { get; }

    protected SourceContext SourceDbContext { get; set; }
    protected TargetContext TargetDbContext { get; set; }

    private readonly ILogger<MigrateItemsService<SourceContext, TargetContext>> _logger;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IOService _ioService;
    private bool _disposed;

    public MigrateItemsService(ILogger<MigrateItemsService<SourceContext, TargetContext>> logger, IServiceScopeFactory scopeFactory,
        IOService ioService)
    {
        _logger = logger;
        _scopeFactory = scopeFactory;
        _ioService = ioService;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // The whole migration runs inside StartAsync, so the host does not finish starting until
        // every item and file has been processed.
        await MigrateItems();
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    protected virtual async Task MigrateItems()
    {
        if (!Directory.Exists(SourcePath))
        {
            _logger.LogError($"{nameof(MigrateItems)}: {nameof(SourcePath)} does not exist ({SourcePath}).");
            return;
        }

        // A failure here is only logged; the Exists check below is what decides whether the
        // migration continues.
        TryCreateTargetPathIfNotExist();
        if (!Directory.Exists(TargetPath))
        {
            _logger.LogError($"{nameof(MigrateItems)}: {nameof(TargetPath)} does not exist ({TargetPath}).");
            return;
        }

        using var scope = _scopeFactory.CreateScope();

        SourceDbContext = scope.ServiceProvider.GetRequiredService<SourceContext>();
        TargetDbContext = scope.ServiceProvider.GetRequiredService<TargetContext>();

        var sourceTasks = MigrateIdList == null
            ? await SourceDbContext.Items.ToListAsync()
            : await SourceDbContext.Items.Where(item => MigrateIdList.Contains(item.Id)).ToListAsync();

        var migratedItems = new List<JobBase>();
        foreach (var sourceItem in sourceTasks)
        {
            // Matching uses the DatasetId and TaskId pair rather than Id because a copy gets a new
            // Id, which also lets a rerun skip items it has already migrated.
            var targetItem = await TargetDbContext.Items?.FirstOrDefaultAsync(item =>
                item.DatasetId == sourceItem.DatasetId && item.TaskId == sourceItem.TaskId);
            if (targetItem == null)
            {
                var copy = sourceItem.Clone() as JobBase;
                migratedItems.Add(copy);
                TargetDbContext.Items.Add(copy);
                // Each copy is saved before its file is copied, so copy.Id already holds the
                // target key; for example, source item 7 saved as 12 has its inbox file copied
                // under the name for 12.
                await TargetDbContext.SaveChangesAsync();
                MigrateResultFile(sourceItem.Id, copy.Id);
            }
        }

        // Only items added in this run are reported; source items that already had a match in the
        // target are left out.
        OnMigrated(new MigratedEventArgs(migratedItems));
    }

    protected virtual void OnMigrated(MigratedEventArgs e)
    {
    }

    private void TryCreateTargetPathIfNotExist()
    {
        try
        {
            Directory.CreateDirectory(TargetPath);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                $"{nameof(TryCreateTargetPathIfNotExist)}: {nameof(TargetPath)} could not be created ({nameof(TargetPath)}={TargetPath}, Error={ex.Message}).");
        }
    }

    /// <summary>
    /// The file copy never overwrites an existing target, and any failure is only logged, so the
    /// database row added just before it stays in place.
    /// </summary>
    private void MigrateResultFile(int sourceId, int targetId)
    {
        var sourceFile = Path.Combine(SourcePath, _ioService.GetInboxFileName(sourceId));
        var targetFile = Path.Combine(TargetPath, _ioService.GetInboxFileName(targetId));
        if (!File.Exists(sourceFile))
        {
            _logger.LogError($"{nameof(MigrateResultFile)}: Preset file does not exist ({nameof(sourceFile)}={sourceFile}");
            return;
        }

        if (File.Exists(targetFile))
        {
            _logger.LogError($"{nameof(MigrateResultFile)}: Target file does already exist ({nameof(targetFile)}={targetFile}");
            return;
        }

        try
        {
            File.Copy(sourceFile, targetFile);
        }
        catch (Exception ex)
        {
            _logger.LogError($"{nameof(MigrateResultFile)}: Could not install preset file (Error: {ex.Message})");
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The _disposed flag makes repeated calls do nothing, and the contexts are released only on
    /// the explicit path where disposing is true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                SourceDbContext?.Dispose();
                TargetDbContext?.Dispose();
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// The finalizer passes false, so the contexts are not touched during finalization.
    /// </summary>
    ~MigrateItemsService()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: false);
    }
}
