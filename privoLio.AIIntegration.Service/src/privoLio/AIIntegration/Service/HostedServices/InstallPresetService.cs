/*
 * Installs presets by giving the item-migration base class a Presets folder under the working path
 * as source and the inbox as target. After a migration it records each migrated item's dataset id
 * as protected in the saved item settings.
 */
using privoLio.AIIntegration.Service.Models;
using privoLio.AIIntegration.Service.Services;
using privoLio.AIIntegration.Shared.Job;
using privoLio.ServicesShared;

namespace privoLio.AIIntegration.Service.HostedServices;

/// <summary>
/// Search for new presets on startup and move new ones in the database.
/// </summary>
public class InstallPresetService : MigrateItemsService<PresetItemContext, ItemContext>
{
    protected override string SourcePath { get; set; }

    protected override string TargetPath { get; set; }

    protected override System.Collections.Generic.List<int>? MigrateIdList => null;

    public InstallPresetService(ILogger<InstallPresetService> logger, IServiceScopeFactory scopeFactory, IOService ioService) : base(logger, scopeFactory, ioService)
    {
        SourcePath = Path.Combine(Program.WorkingPath, "Presets");
        TargetPath = ioService.InboxPath;
    }

    protected override void OnMigrated(MigratedEventArgs e)
    {
        base.OnMigrated(e);

        // Override protected dataset ids
        if (Program.Settings.GetSection<ItemOptions>() is { } options && e.MigratedItems.Count > 0)
        {
            foreach (var item in e.MigratedItems)
            {
                if (!options.ProtectedDatasetIds.Contains(item.DatasetId))
                {
                    options.ProtectedDatasetIds.Add(item.DatasetId);
                }
            }
            Program.Settings.OverrideSectionAndSave(options);
        }
    }
}

public class MigratedEventArgs : System.EventArgs
{
    /// <summary>
    /// Carries the jobs a migration produced to OnMigrated.
    /// </summary>
    public List<JobBase> MigratedItems { get; set; }

    public MigratedEventArgs(List<JobBase> migratedItems)
    {
        MigratedItems = migratedItems;
    }
}
