/*
 * Reads, updates and deletes job rows using a new DI scope and ItemContext for each call, so no
 * context is held between calls. Update and delete first query the database to confirm that the
 * job exists. They then attach the caller's detached object so that its changes or removal can be
 * saved. Update logs a missing job, while delete skips it without logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using privoLio.AIIntegration.Shared.Job;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace privoLio.AIIntegration.Service.Services;

public class SingletonJobHelperService : ISingletonJobHelperService
{
    private readonly ILogger<SingletonJobHelperService> _logger;
    private readonly IServiceScopeFactory _scopeFactory;

    public SingletonJobHelperService(ILogger<SingletonJobHelperService> logger, IServiceScopeFactory scopeFactory)
    {
        _logger = logger;
        _scopeFactory = scopeFactory;
    }

    /// <summary>
    /// This method makes sure that the context is correctly tracked.
    /// </summary>
    public async Task UpdateJobAsync(JobBase jobItem, Action action)
    {
        // Disposing the scope at method end also disposes the scoped context, so tracked entities
        // never outlive the call.
        using var scope = _scopeFactory.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<Models.ItemContext>();
        if (context.Items.Any(j => j.Id == jobItem.Id))
        {
            if (!context.Items.Local.Any(j => j.Id == jobItem.Id))
            {
                // Attach records the current values as Unchanged, so the action must run
                // afterwards for its edits to be detected and saved.
                context.Items.Attach(jobItem);
                action.Invoke();
                await context.SaveChangesAsync();
            }
            else
            {
                _logger.LogWarning($"Job ({jobItem.Id}) already attached.");
            }
        }
        else
        {
            _logger.LogWarning($"Tried updating non-existent job. {jobItem.Id}");
        }
    }

    public async Task<List<JobBase>> GetAllJobsAsync()
    {
        using var scope = _scopeFactory.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<Models.ItemContext>();
        // The list is materialized before the scope and context are disposed.
        return await context.Items.ToListAsync();
    }

    public async Task DeleteJobAsync(JobBase job)
    {
        using var scope = _scopeFactory.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<Models.ItemContext>();
        if (context.Items.Any(j => j.Id == job.Id))
        {
            if (!context.Items.Local.Any(j => j.Id == job.Id))
            {
                context.Items.Attach(job);
            }
            // Remove only marks the entity Deleted; the row is removed at SaveChangesAsync.
            context.Items.Remove(job);
            try
            {
                await context.SaveChangesAsync();
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers cannot tell whether the delete
                // failed.
                _logger.LogError($"Job ({job.Id}) could not be removed from DB. Error: {e.Message}");
            }
        }
    }
}
