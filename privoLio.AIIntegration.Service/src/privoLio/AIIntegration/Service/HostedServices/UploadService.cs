/*
 * Uploads outbox datasets for CBCT and OSS jobs to a Velmetor API and records the outcome on each
 * job. Jobs enter through AddJob, which marks them Sending and writes them to the inherited queue,
 * and TransferJob routes each transfer to UploadJob. UploadJob needs a non-empty token and a
 * healthy client before it counts an attempt, then dispatches by job type and applies the result
 * in one job update. A successful upload moves the job to Processing and deletes its outbox file,
 * while failures return it to Waiting until a retry limit turns it into Error. Token and
 * connection failures are counted separately, per job id, in a shared dictionary.
 */
#nullable enable
using System.Threading.Channels;
using privoLio.AIIntegration.Service.Models.Velmetor.Cbct;
using privoLio.AIIntegration.Service.Models.Velmetor.Oss;
using privoLio.AIIntegration.Service.Models.Velmetor.ServiceMetadata;
using privoLio.AIIntegration.Service.Options;
using privoLio.AIIntegration.Service.ServiceClients;
using privoLio.AIIntegration.Service.Services;
using privoLio.AIIntegration.Shared.Job;
using Microsoft.Extensions.Options;

namespace privoLio.AIIntegration.Service.HostedServices
{
    public class UploadService : TransferServiceBase
    {
        public UploadService(ILogger<UploadService> logger,
            IOptions<EndpointOptions> epOptions,
            IAuth authService,
            ISingletonJobHelperService jobHelperService,
            IVelmetorProductionClient velmetorApi,
            IVelmetorEdgeClient velmetorEdgeApi,
            IOService io) : base(logger, epOptions, authService, jobHelperService, velmetorApi, velmetorEdgeApi, io)
        {
        }

        /// <summary>
        /// A null job throws before any state change. The Sending state is saved through the job
        /// service before the job is written to the queue, so a queued job is never still in its
        /// earlier state.
        /// </summary>
        public override async Task AddJob(JobBase job)
        {
            if (job == null)
                throw new ArgumentNullException(nameof(job));
            await _jobService.UpdateJobAsync(job, () =>
            {
                job.State = JobState.Sending;
            });
            _logger.LogInformation($"Adding job (Id={job.Id}) to Upload queue.");
            await _queue.Writer.WriteAsync(job);
        }

        /// <summary>
        /// This override sends every transfer down the upload path.
        /// </summary>
        protected override Task TransferJob(JobBase jobItem)
        {
            return UploadJob(jobItem);
        }

        private async Task UploadJob(JobBase jobItem)
        {
            // Authenticate
            var apiToken = await GetAuthTokenAsync(jobItem);

            // A missing token and an unhealthy client both take this route, and neither increments
            // UploadTryCount. Such outages count only against the separate limit in
            // HandleNoTokenOrMissingConnection.
            if (string.IsNullOrEmpty(apiToken))
            {
                await HandleNoTokenOrMissingConnection(jobItem);
                return;
            }

            // The client is chosen per job, and the upload methods fetch it again with the same
            // call.
            var client = GetVelmetorApiClient(jobItem);

            var isClientHealthy = await client.IsHealthy(_cancellationToken);

            if (!isClientHealthy)
            {
                await HandleNoTokenOrMissingConnection(jobItem);
                return;
            }

            // The try count rises before the upload, so the current attempt is already included
            // when the limit is checked at the end.
            await _jobService.UpdateJobAsync(jobItem, () =>
            {
                jobItem.State = JobState.Sending;
                jobItem.UploadTryCount++;
            });

            var uploadSuccess = false;

            // CBCT Job (Segmentation)
            if (jobItem is CbctJob cbctJob)
            {
                uploadSuccess = await UploadCbct(cbctJob, apiToken);
            }
            // OSS Job (Classification)
            else if (jobItem is OssJob ossJob)
            {
                uploadSuccess = await UploadOss(ossJob, apiToken);
            }
            else {
                // should never get here 
                _logger.LogCritical($"{nameof(UploadService)}.{nameof(UploadJob)}: Not implemented job type ({jobItem.GetType().Name})");
            }

            // Always log version info
            var versionInfo = await LogAndGetVersionInfo(jobItem);

            // All final state changes happen in this single update, after the version info has
            // been logged, whether or not the upload succeeded.
            await _jobService.UpdateJobAsync(jobItem, () =>
            {
                if (uploadSuccess)
                {
                    jobItem.State = JobState.Processing;
                    // The outbox file is deleted only on success, so a failed job keeps its
                    // dataset for a later try.
                    _io.DeleteFromOutbox(jobItem);
                }
                else
                {
                    // For example, when UploadTryCount is 1, 2 or 3, a failed job goes back to
                    // Waiting. The fourth failed attempt raises the count to 4 and sets Error.
                    if (jobItem.UploadTryCount > 3)
                    {
                        jobItem.ErrorCode = "local_service";
                        jobItem.ErrorMessage = "The upload of the dataset failed more than 3 times.";
                        jobItem.State = JobState.Error;
                    }
                    else
                    {
                        jobItem.State = JobState.Waiting;
                    }
                }
            });
        }


        /// <summary>
        /// Sends the job's outbox file through the client chosen for this job. It returns true only
        /// when the result is non-null and reports Success. Exceptions are logged and not rethrown,
        /// so they also yield false and the caller counts a failed attempt.
        /// </summary>
        private async Task<bool> UploadCbct(CbctJob cbctJob, string apiToken)
        {
            // Create a CBCT Task
            VelmetorResult<CbctTask>? taskCreateResult = null;

            bool uploadSuccess = false;

            _logger.LogInformation($"Uploading CBCT job (Id={cbctJob.Id}, UseEdgeAPI={_endpointOptions.UseCbctEdge}) ...");
            try
            {
                var dataset = _io.GetOutboxFileName(cbctJob);
                var velmetorApiClient = GetVelmetorApiClient(cbctJob);

                taskCreateResult = await velmetorApiClient
                    .CreateCbctTask(_cancellationToken, apiToken, dataset, null, null, 4320);

                if (taskCreateResult != null
                    && taskCreateResult.ResponseCode == VelmetorResponseCode.Success)
                {
                    await _jobService.UpdateJobAsync(cbctJob, () =>
                    {
                        // TaskId comes from the response content. It stays null when the content
                        // is missing, yet the upload still counts as successful.
                        cbctJob.TaskId = taskCreateResult.Content?.Id;
                    });

                    _logger.LogInformation($"Upload to CBCT API was successful (Id={cbctJob.Id}, TaskId={cbctJob.TaskId}).");
                    uploadSuccess = true;
                }
                else
                {
                    _logger.LogWarning($"Upload to CBCT API was not successful (ResponseCode={taskCreateResult?.ResponseCode}, Id={cbctJob.Id}).");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Upload failed. " + ex.Message);
                if (ex.InnerException != null)
                    _logger.LogError(ex.InnerException.Message);
                // Do nothing another try can only be done if outbox still has file
            }
            return uploadSuccess;
        }


        /// <summary>
        /// Follows the same flow as UploadCbct, but passes the job's JawType to CreateOssTask. Any
        /// exception is likewise logged and turned into false.
        /// </summary>
        private async Task<bool> UploadOss(OssJob ossJob, string apiToken)
        {
            // Create a OSS Task
            VelmetorResult<OssTask>? taskCreateResult = null;

            bool uploadSuccess = false;
            _logger.LogInformation($"Uploading OSS job (Id={ossJob.Id}, UseEdgeAPI={_endpointOptions.UseOssEdge}) ...");
            try
            {
                var dataset = _io.GetOutboxFileName(ossJob);
                var client = GetVelmetorApiClient(ossJob);

                taskCreateResult = await client
                    .CreateOssTask(_cancellationToken, apiToken, dataset, ossJob.JawType, 4320);

                if (taskCreateResult != null
                    && taskCreateResult.ResponseCode == VelmetorResponseCode.Success)
                {
                    await _jobService.UpdateJobAsync(ossJob, () =>
                    {
                        ossJob.TaskId = taskCreateResult.Content?.Id;
                    });

                    _logger.LogInformation($"Upload to OSS API was successful (Id={ossJob.Id}, TaskId={ossJob.TaskId}).");
                    uploadSuccess = true;
                }
                else
                {
                    _logger.LogWarning($"Upload to OSS API was not successful (ResponseCode={taskCreateResult?.ResponseCode}, Id={ossJob.Id}).");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                if (ex.InnerException != null)
                    _logger.LogError(ex.InnerException.Message);
                // Do nothing another try can only be done if outbox still has file
            }
            return uploadSuccess;
        }


        /// <summary>
        /// Counts a missing token or an unreachable service against the job and decides between
        /// Waiting and Error. A null job or an Id of 0 is only logged, and its state is left
        /// unchanged.
        /// </summary>
        private async Task HandleNoTokenOrMissingConnection(JobBase jobItem)
        {
            if (jobItem == null || jobItem.Id == 0)
            {
                _logger.LogError($"UploadService.HandleNoTokenOrMissingConnection: jobItem was null or Id=0");
                return;
            }

            // The first failure for an id seeds the counter at 0, so the increment below makes it
            // 1.
            if (!_authAndConnectionFailCount.ContainsKey(jobItem.Id))
            {
                _authAndConnectionFailCount.Add(jobItem.Id, 0);
            }

            _authAndConnectionFailCount[jobItem.Id]++;

            await _jobService.UpdateJobAsync(jobItem, () =>
            {
                // For example, failures 1 through 360 set the job to Waiting, and the 361st
                // failure sets Error.
                if (_authAndConnectionFailCount[jobItem.Id] > 360)
                {
                    jobItem.ErrorCode = "local_service";
                    jobItem.ErrorMessage = "The remote service was offline or no authentication token could be received for a while."
                        + Environment.NewLine + "Could not upload the dataset.";
                    jobItem.State = JobState.Error;
                }
                else
                {
                    jobItem.State = JobState.Waiting;
                }
            });
        }
    }
}
