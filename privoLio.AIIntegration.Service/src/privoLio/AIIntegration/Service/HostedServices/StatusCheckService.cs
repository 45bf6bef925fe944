/*
 * Runs a loop that reads every job from the singleton job helper about every ten seconds and moves
 * each one on by its state. PreProcessed jobs are handed to the upload queue, Processed jobs to
 * the download queue, and Processing jobs are polled on the edge or production Velmetor API. A
 * per-job exception counter marks a job as Error once polling has failed too often. On the tenth
 * cycle and every 360th after it, jobs past the configured retention are deleted unless their
 * dataset is protected. Item options are kept current by an options-monitor callback, which
 * Dispose unregisters.
 */
using privoLio.AIIntegration.Service.Models.Velmetor;
using privoLio.AIIntegration.Service.Options;
using privoLio.AIIntegration.Service.Services;
using privoLio.AIIntegration.Shared.Job;
using privoLio.ServicesShared;
using Microsoft.Extensions.Options;

namespace privoLio.AIIntegration.Service.HostedServices;

public class StatusCheckService : BackgroundService
{
    /// <summary>
    /// Cycle counter, read only through Interlocked.Increment and used with a modulo to schedule
    /// the job-age check.
    /// </summary>
    private int _executionCount;
    private readonly ILogger<StatusCheckService> _logger;
    private readonly EndpointOptions _endpointOptions;
    /// <summary>
    /// Registration handle returned by OnChange; disposing it stops further ItemOptionsChanged
    /// calls.
    /// </summary>
    private readonly IDisposable _itemOptionsChangeListener;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ISingletonJobHelperService _jobService;
    private readonly ServiceClients.IVelmetorProductionClient _velmetorProduction;
    private readonly ServiceClients.IVelmetorEdgeClient _velmetorEdge;
    private readonly IOService _io;
    private readonly UploadService _uploadService;
    private readonly DownloadService _downloadService;
    /// <summary>
    /// Not readonly because ItemOptionsChanged replaces it whenever the ItemOptions configuration
    /// reloads, so each age check uses the latest values.
    /// </summary>
    private ItemOptions _itemOptions;

    public StatusCheckService(
        ILogger<StatusCheckService> logger,
        IOptions<EndpointOptions> epOptions,
        IOptionsMonitor<ItemOptions> itemOptions,
        IServiceScopeFactory scopeFactory,
        ISingletonJobHelperService jobService,
        ServiceClients.IVelmetorProductionClient velmetorApi,
        ServiceClients.IVelmetorEdgeClient velmetorEdge,
        IOService io,
        UploadService uploadService,
        DownloadService downloadService)
    {
        _logger = logger;
        _endpointOptions = epOptions.Value;
        _itemOptionsChangeListener = itemOptions.OnChange(ItemOptionsChanged);
        _itemOptions = itemOptions.CurrentValue;
        _scopeFactory = scopeFactory;
        _jobService = jobService;
        _velmetorProduction = velmetorApi;
        _velmetorEdge = velmetorEdge;
        _io = io;
        _uploadService = uploadService;
        _downloadService = downloadService;
    }

    private void ItemOptionsChanged(ItemOptions newOptions, string? name)
    {
        _itemOptions = newOptions;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("StatusCheckService is running.");
        await StatusCheck(stoppingToken);
        _logger.LogInformation("StatusCheckService stopped.");
    }

    /// <summary>
    /// Milliseconds between the starts of two status cycles.
    /// </summary>
    private const int _checkInterval = 10000;
    /// <summary>
    /// 3600 s / 10 s = 360 cycles. Also reused as the exception limit in
    /// CheckVelmetorTaskStatusAsync, so it caps retries at about one hour of failed checks.
    /// </summary>
    private const int _oneHourDivisor = 360; // 1 hour / 10 seconds (checkInterval)
    /// <summary>
    /// Loops until cancellation, handling every job once per cycle.
    /// </summary>
    private async Task StatusCheck(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            // Returns the incremented value, so the first cycle sees count 1.
            var count = Interlocked.Increment(ref _executionCount);
            // The delay starts before the jobs are handled, so the work counts toward the ten
            // seconds. If a cycle takes longer than that, the next one starts at once. Cancelling
            // the token makes the awaited delay throw, which leaves the loop by exception.
            var interval = Task.Delay(_checkInterval, cancellationToken);
            var jobs = await _jobService.GetAllJobsAsync();
            foreach (var jobItem in jobs)
            {
                // Check job age (once per hour)
                if (count % _oneHourDivisor == 10)
                {
                    await CheckJobAge(jobItem);
                }

                switch (jobItem.State)
                {
                    // If PreProcessed add item to upload queue
                    case JobState.PreProcessed:
                        await _uploadService.AddJob(jobItem);
                        break;
                    // If Processing check task status
                    case JobState.Processing:
                        await CheckVelmetorTaskStatusAsync(jobItem, cancellationToken);
                        break;
                    // If processed add item to download queue
                    case JobState.Processed:
                        await _downloadService.AddJob(jobItem);
                        break;
                    case JobState.Registered: // ignore
                    case JobState.Converting: // ignore
                    case JobState.Uploading: // ignore
                    case JobState.Downloading: // ignore
                    case JobState.PostProcessed: // ignore
                    case JobState.Deleted: // ignore
                    case JobState.Error: // ignore
                        break;
                    default:
                        _logger.LogWarning($"{nameof(StatusCheckService)}.StatusCheck: Unhandled JobState: {jobItem.State}");
                        break;
                }
            }
            await interval;
        }
    }

    /// <summary>
    /// Deletes the job once Created plus KeepResultForDays has passed in local time, unless its
    /// DatasetId is in ProtectedDatasetIds. Example: created 12:00 on day 1 with KeepResultForDays
    /// 30, the first hourly check after 12:00 on day 31 deletes it.
    /// </summary>
    private async Task CheckJobAge(JobBase job)
    {
        bool protect = _itemOptions.ProtectedDatasetIds.Contains(job.DatasetId);
        if (!protect)
        {
            var age = TimeSpan.FromDays(_itemOptions.KeepResultForDays);
            var dead = job.Created + age;
            if (DateTime.Now > dead)
            {
                await DeleteJob(job);
            }
        }
    }

    /// <summary>
    /// Gets a token for the job's license and endpoint, then fetches the Cbct or Oss task and maps
    /// its remote state onto the job. Any exception raised in the try block adds one to the job's
    /// ExceptionCount, including a NullReferenceException and those thrown by HandleVelmetorError.
    /// The count resets only on Completed.
    /// </summary>
    private async Task CheckVelmetorTaskStatusAsync(JobBase job, CancellationToken cancellationToken)
    {
        var edge = _endpointOptions.GetEdgeUse(job);
        var token = await GetAuthTokenAsync(job.License, edge);
        // Returns without touching ExceptionCount, so a missing token never moves a job toward
        // Error; the job is tried again on the next cycle.
        if (string.IsNullOrEmpty(token))
        {
            return;
        }

        try
        {
            // GetEdgeUse picks the same endpoint that GetAuthTokenAsync was asked for, so the
            // token matches the client.
            ServiceClients.IVelmetorApiClient client = edge ? _velmetorEdge : _velmetorProduction;
            var responseCode = ServiceClients.VelmetorResponseCode.Undefined;
            Models.Velmetor.TaskBase? velmetorTask = null;
            // Any other job type leaves responseCode at Undefined, which HandleVelmetorError turns
            // into an exception counted like any other failure.
            switch (job)
            {
                case Shared.Job.CbctJob:
                    var cbctResult = await client.GetCbctTask(token, job.TaskId, cancellationToken);
                    responseCode = cbctResult.ResponseCode;
                    velmetorTask = cbctResult.Content;
                    break;
                case Shared.Job.OssJob:
                    var ossResult = await client.GetOssTask(token, job.TaskId, cancellationToken);
                    responseCode = ossResult.ResponseCode;
                    velmetorTask = ossResult.Content;
                    break;
                default:
                    _logger.LogCritical($"{nameof(StatusCheckService)}: Not implemented job type ({job.GetType().Name}).");
                    break;
            }

            if (responseCode == ServiceClients.VelmetorResponseCode.Success)
            {
                // The null-forgiving operator assumes a successful response has content. If it is
                // null, the NullReferenceException is caught below and counted.
                switch (velmetorTask!.State)
                {
                    // Conversion or execution of post-processing is in progress
                    case Models.Velmetor.Enums.TaskState.PreProcessing:
                    // Leaves the job in Processing, so it is polled again next cycle.
                    case Models.Velmetor.Enums.TaskState.Processing:
                        break;
                    case Models.Velmetor.Enums.TaskState.Undefined:
                        _logger.LogWarning("velmetorTask.State is Undefined (null)");
                        break;
                    case Models.Velmetor.Enums.TaskState.Unknown:
                        _logger.LogWarning("velmetorTask.State is Unknown (check API docs)");
                        break;
                    case Models.Velmetor.Enums.TaskState.Errored:
                        _logger.LogWarning($"{nameof(velmetorTask)}.State is Errored (code={velmetorTask.Error?.Code}, message={velmetorTask.Error?.Message})");
                        // The job becomes Error with the remote code and message, and StatusCheck
                        // ignores it from then on.
                        await _jobService.UpdateJobAsync(job, () =>
                        {
                            job.ErrorCode = velmetorTask.Error?.Code.ToString();
                            job.ErrorMessage = velmetorTask.Error?.Message;
                            job.State = JobState.Error;
                        });
                        break;
                    case Models.Velmetor.Enums.TaskState.Completed:
                        // Resets the failure count; the next cycle sees Processed and queues the
                        // job for download.
                        await _jobService.UpdateJobAsync(job, () =>
                        {
                            job.ExceptionCount = 0;
                            job.State = JobState.Processed;
                        });
                        break;
                    case Models.Velmetor.Enums.TaskState.Deleted:
                        _logger.LogInformation($"{nameof(velmetorTask)}.State is {velmetorTask.State} (TaskId: {velmetorTask.Id}, type: {job.GetType().Name})");
                        await DeleteJob(job);
                        break;
                    default:
                        _logger.LogWarning("Unhandled TaskState");
                        break;
                }
            }
            else
            {
                await HandleVelmetorError(responseCode, job);
            }
        }
        catch (Exception e)
        {
            await _jobService.UpdateJobAsync(job, () =>
            {
                job.ExceptionCount++;
                // With the limit at 360, the 361st exception since the last reset turns the job to
                // Error.
                if (job.ExceptionCount > _oneHourDivisor)
                {
                    job.ErrorCode = "local_service";
                    job.ErrorMessage = "The task state could not be checked.";
                    job.State = JobState.Error;
                }
            });
            _logger.LogError($"{nameof(StatusCheckService)}: Exception in getting task (ItemId: {job.Id}, TaskId: {job.TaskId}): {e.Message}");
        }
    }

    /// <summary>
    /// Resolves IAuth from a new scope on each call, and the scope is disposed when the method
    /// returns. Returns null, after logging, when the result carries no token.
    /// </summary>
    private async Task<string?> GetAuthTokenAsync(string license, bool edge)
    {
        string? token = null;

        using var scope = _scopeFactory.CreateScope();
        var auth = scope.ServiceProvider.GetRequiredService<IAuth>();

        var tokenResult = await auth.GetAuthTokenAsync(license, edge);
        if (tokenResult.Value is null)
        {
            _logger.LogError($"{nameof(StatusCheckService)}: No auth token received");
        }
        else
        {
            token = tokenResult.Value.Value;
        }

        return token;
    }

    /// <summary>
    /// Only NotFound and Gone return normally, after deleting the job. Every other code throws, and
    /// the caller's catch counts it as a failed check, Undefined included.
    /// </summary>
    private async Task HandleVelmetorError(ServiceClients.VelmetorResponseCode responseCode, JobBase job)
    {
        switch (responseCode)
        {
            case ServiceClients.VelmetorResponseCode.Unauthorized:
                throw new Exception("Unauthorized. May indicate that the API token is missing in request header");
            case ServiceClients.VelmetorResponseCode.Forbidden:
                throw new Exception("The authenticated user is not authorized to access the required resource");
            // Get task could not find the specified resource
            case ServiceClients.VelmetorResponseCode.NotFound: // Usually because the task has been deleted
            // Get task resource specified is no longer available (Velmetor specific).
            case ServiceClients.VelmetorResponseCode.Gone: // Usually because the task has been deleted
                _logger.LogInformation($"The Velmetor task could not be found or is gone. (TaskId: {job.TaskId}, type: {job.GetType().Name})");
                await DeleteJob(job);
                break;
            case ServiceClients.VelmetorResponseCode.Undefined:
            default:
                throw new Exception("Unhandled VelmetorResponseCode");
        }
    }

    /// <summary>
    /// Removes the job's data through IOService first. The job record is deleted only when that
    /// returns true; otherwise the job stays and comes up again on a later cycle.
    /// </summary>
    private async Task DeleteJob(JobBase job)
    {
        if (_io.Delete(job))
        {
            await _jobService.DeleteJobAsync(job);
            _logger.LogInformation($"Deleted job (Id: {job.Id}, DatasetId: {job.DatasetId})");
        }
    }

    /// <summary>
    /// Unregisters the options change callback.
    /// </summary>
    public override void Dispose()
    {
        _itemOptionsChangeListener.Dispose();
    }
}
