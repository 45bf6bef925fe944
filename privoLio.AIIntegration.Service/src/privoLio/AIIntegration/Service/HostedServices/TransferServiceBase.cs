/*
 * Serves as the base for background services that take jobs one at a time from an in-memory
 * unbounded channel and transfer them. Subclasses put jobs on the queue in AddJob and do the work
 * in TransferJob. The base supplies helpers to choose the edge or production client, get an auth
 * token, read API version info with up to three tries, and turn Velmetor response codes into
 * exceptions. ExecuteAsync stores the stopping token so these helpers can pass it to API calls.
 */
using privoLio.AIIntegration.Service.Models.Velmetor.ServiceMetadata;
using privoLio.AIIntegration.Service.Options;
using privoLio.AIIntegration.Service.Services;
using privoLio.AIIntegration.Shared.Job;
using Microsoft.Extensions.Options;
using System.Threading.Channels;

namespace privoLio.AIIntegration.Service.HostedServices;

public abstract class TransferServiceBase : BackgroundService
{
    /// <summary>
    /// Holds the default token until ExecuteAsync assigns the host's stopping token.
    /// </summary>
    protected CancellationToken _cancellationToken;
    protected readonly ILogger<TransferServiceBase> _logger;
    protected readonly IAuth _authService;
    protected readonly EndpointOptions _endpointOptions;
    protected readonly ISingletonJobHelperService _jobService;
    protected readonly ServiceClients.IVelmetorProductionClient _velmetorProduction;
    protected readonly ServiceClients.IVelmetorEdgeClient _velmetorEdge;
    protected readonly IOService _io;
    protected readonly Dictionary<int, int> _authAndConnectionFailCount = new();
    /// <summary>
    /// Unbounded, so writes from AddJob never wait. Queued jobs are held in memory only.
    /// </summary>
    protected readonly Channel<JobBase> _queue = Channel.CreateUnbounded<JobBase>();

    public TransferServiceBase(
        ILogger<TransferServiceBase> logger,
        IOptions<EndpointOptions> epOptions,
        IAuth authService,
        ISingletonJobHelperService jobHelperService,
        ServiceClients.IVelmetorProductionClient velmetorApi,
        ServiceClients.IVelmetorEdgeClient velmetorEdgeApi,
        IOService io)
    {
        _logger = logger;
        _endpointOptions = epOptions.Value;
        _authService = authService;
        _jobService = jobHelperService;
        _velmetorProduction = velmetorApi;
        _velmetorEdge = velmetorEdgeApi;
        _io = io;
    }

    /// <summary>
    /// Reads and transfers one job at a time, in queue order. An exception from a transfer is
    /// logged, and the loop moves on to the next job. On cancellation ReadAsync throws
    /// OperationCanceledException, which is logged, and the loop condition then ends the loop.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _cancellationToken = stoppingToken;

        // Runs as long as the service is active.
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var jobItem = await _queue.Reader.ReadAsync(stoppingToken);
                await TransferJob(jobItem);
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation(GetType().Name + " queue canceled.");
            }
            catch (Exception e)
            {
                _logger.LogError("Error while trying to transfer a job: " + e.Message);
            }
        }
    }

    protected abstract Task TransferJob(JobBase jobItem);

    public abstract Task AddJob(JobBase job);

    /// <summary>
    /// Tries at most three times. A success with content logs the versions and stops. A success
    /// with null content waits one second before the next try. A non-success response retries at
    /// once, with no delay. Example: three non-success responses return null after three calls.
    /// </summary>
    protected async Task<VersionInfo?> LogAndGetVersionInfo(JobBase jobItem)
    {
        VersionInfo? info = null;
        var apiClient = GetVelmetorApiClient(jobItem);
        int connectionTries = 0;
        while (info == null && connectionTries < 3)
        {
            connectionTries++;
            var versionResult = await apiClient.GetApiVersionInfo(_cancellationToken);
            if (versionResult.ResponseCode == ServiceClients.VelmetorResponseCode.Success)
            {
                info = versionResult.Content;
                if (info is not null)
                {
                    _logger.LogInformation($"API versions: {nameof(info.ApiBuildId)}: {info.ApiBuildId}, " +
                                           $"{nameof(info.ApiCalVer)}: {info.ApiCalVer}, " +
                                           $"{nameof(info.Cbct)}: {info.Cbct}, " +
                                           $"{nameof(info.Oss)}: {info.Oss}");
                }
                else
                {
                    await Task.Delay(1000);
                }
            }
        }
        return info;
    }

    /// <summary>
    /// Uses the same GetEdgeUse rule as GetAuthTokenAsync, so the client and the token target the
    /// same endpoint.
    /// </summary>
    protected ServiceClients.IVelmetorApiClient GetVelmetorApiClient(JobBase jobItem)
    {
        bool edge = _endpointOptions.GetEdgeUse(jobItem);
        return edge ? _velmetorEdge : _velmetorProduction;
    }

    /// <summary>
    /// Uses the injected IAuth directly. Returns null, after logging, when the result carries no
    /// token.
    /// </summary>
    protected async Task<string?> GetAuthTokenAsync(JobBase jobItem)
    {
        string? token = null;
        var edge = _endpointOptions.GetEdgeUse(jobItem);
        var tokenResult = await _authService.GetAuthTokenAsync(jobItem.License, edge);
        if (tokenResult.Value is null)
        {
            _logger.LogError(GetType().Name + ": No auth token received");
        }
        else
        {
            token = tokenResult.Value.Value;
        }
        return token;
    }

    /// <summary>
    /// Returns a completed task for Success and throws for every other code, so callers can pass
    /// any response code through it. A subclass may override it to treat some codes differently.
    /// </summary>
    protected virtual Task HandleVelmetorError(ServiceClients.VelmetorResponseCode responseCode, JobBase job)
    {
        switch (responseCode)
        {
            case ServiceClients.VelmetorResponseCode.Success:
                return Task.CompletedTask;
            case ServiceClients.VelmetorResponseCode.Unauthorized:
                throw new Exception("Unauthorized. May indicate that the API token is missing in request header");
            case ServiceClients.VelmetorResponseCode.Forbidden:
                throw new Exception("The authenticated user is not authorized to access the required resource");
            // Get task could not find the specified resource
            case ServiceClients.VelmetorResponseCode.NotFound:
                throw new Exception("Task is not found");
            // Get task resource specified is no longer available (Velmetor specific).
            case ServiceClients.VelmetorResponseCode.Gone:
                throw new Exception("Task is gone (deleted)");
            case ServiceClients.VelmetorResponseCode.Undefined:
            default:
                throw new Exception("Unhandled VelmetorResponseCode");
        }
    }
}
