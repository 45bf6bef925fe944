using privoLio.AIIntegration.Service.Services;
using privoLio.AIIntegration.Shared.Job;

namespace privoLio.AIIntegration.Service.HostedServices;

public class InitializationService : IHostedService
{
    private readonly ILogger<InitializationService> _logger;
    private readonly ISingletonJobHelperService _jobService;
    private readonly IOService _io;

    public InitializationService(ILogger<InitializationService> logger, ISingletonJobHelperService jobService, IOService io)
    {
        _logger = logger;
        _jobService = jobService;
        _io = io;
    }

    /// <summary>
    /// Clean up files in inbox and outbox folder and recover job states if the service crashed.
    /// 
    /// -> Job::State.ExtractingInbox:
    /// Job is deleted.
    /// 
    /// -> Job::State.Processing:
    /// Job is deleted.
    /// 
    /// -> Job::State.Analysed:
    /// If result file is missing, job is deleted.
    /// 
    /// -> Job::State.ResultWaiting:
    /// If result file still exist set job::state.analysed and reset the upload counter.
    /// If result file is missing, job is deleted.
    /// 
    /// -> Job::State.UploadingResult:
    /// Outbox files of the job are deleted.
    /// 
    /// -> Job::State.Uploading / Job::State.Uploaded:
    /// Outbox files of the job are deleted, set job::state.uploadingresult.
    /// 
    /// -> Job::State.UploadFailed:
    /// Outbox files of the job are deleted.
    /// If result package is missing, set job::state.uploadingresult.
    /// The update folder is deleted.
    /// 
    /// -> Job::State.CleanupInbox:
    /// Job files are removed, then the job is deleted.
    /// 
    /// -> Job::State.CleanupOutbox
    /// Job files are removed.
    /// 
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation($"{nameof(InitializationService)} started");

        // Known job ids are passed to the cleanups so files of unknown jobs can be removed.
        var jobs = await _jobService.GetAllJobsAsync();
        var ids = jobs.Select(j => j.Id).ToList();

        // Remove left junk files
        _io.CleanupInbox(ids);
        _io.CleanupOutbox(ids);

        // Recover
        await RecoverJobStates();

        _logger.LogInformation($"{nameof(InitializationService)} completed");
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    private async Task RecoverJobStates()
    {
        // Jobs are read again after the cleanups, which run in between.
        var allJobs = await _jobService.GetAllJobsAsync();

        foreach (var job in allJobs)
        {
            switch (job.State)
            {
                case JobState.ExtractingInbox:
                    // The file was removed from the inbox
                    // No need to restart the job since the file could be corrupt.
                    await DeleteJob(job);
                    // Job record is removed only if its files could be deleted; otherwise it stays
                    // for the next startup.
                    break;

                case JobState.Processing:
                    // No need to restart the job
                    await DeleteJob(job);
                    break;

                case JobState.Analysed:
                    // An analysed job without its upload package cannot continue, so it is
                    // dropped.
                    if (!_io.UploadPackageExists(job))
                    {
                        await DeleteJob(job);
                    }
                    break;

                case JobState.ResultWaiting:
                    if (_io.UploadPackageExists(job))
                    {
                        // Resume processing
                        await _jobService.UpdateJobAsync(job, () =>
                        {
                            // Upload counter reset gives the resumed job the full set of upload
                            // attempts.
                            job.UploadTryCount = 0;
                            job.State = JobState.Analysed;
                        });
                    }
                    else
                    {
                        await DeleteJob(job);
                    }
                    break;

                case JobState.UploadingResult:
                    // State stays the same, so the upload is started again with an empty outbox.
                    _io.DeleteFromOutbox(job);
                    break;

                case JobState.Uploading:
                case JobState.Uploaded:
                    // Server may already contain an updated group
                    // The task will be queued again
                    _io.DeleteFromOutbox(job);
                    await _jobService.UpdateJobAsync(job, () =>
                    {
                        // Moving back to UploadingResult repeats the upload from scratch.
                        job.State = JobState.UploadingResult;
                    });
                    break;

                case JobState.UploadFailed:
                    _io.DeleteFromOutbox(job);
                    // Without a result package the job goes back to UploadingResult so the result
                    // can be produced again.
                    if (!_io.ResultPackageExists(job))
                    {
                        await _jobService.UpdateJobAsync(job, () => {
                            job.State = JobState.UploadingResult;
                        });
                    }
                    _io.DeleteUpdateFolder(job);
                    break;

                case JobState.CleanupInbox:
                    // Record is deleted only when file removal succeeds, so a failure is retried
                    // at the next startup.
                    if(_io.Delete(job))
                    {
                        await _jobService.DeleteJobAsync(job);
                    }
                    break;

                case JobState.CleanupOutbox:
                    // Only files are removed; the job record is kept.
                    _io.Delete(job);
                    break;

                default:
                    // Unknown states are left untouched.
                    _logger.LogWarning($"{nameof(InitializationService)}: Unhandled JobState: {job.State}");
                    break;
            }
        }
    }

    private async Task DeleteJob(JobBase job)
    {
        if (_io.Delete(job))
        {
            await _jobService.DeleteJobAsync(job);
        }
    }
}
