/*
 * Downloads finished AI task results from the Velmetor service for queued jobs and packs them into
 * an inbox zip per job. AddJob marks a job Downloading and writes it to the inherited queue, and
 * TransferJob forwards each job to DownloadJob. DownloadJob checks the token and server health,
 * then picks the CBCT or OSS path by job type. Each path fetches the task, writes AES-encrypted
 * STL files and an indented camelCase JSON data file into a temporary inbox folder, zips that
 * folder and deletes it. Job state changes only through _jobService.UpdateJobAsync, and three
 * counters decide between retry (DownloadNew) and Fail: in-memory attempts, in-memory
 * auth/connection failures and the job's own ExceptionCount.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using privoLio.AIIntegration.Service.Models.Converter;
using privoLio.AIIntegration.Service.Models.FileData;
using privoLio.AIIntegration.Service.Models.Velmetor.Enums;
using privoLio.AIIntegration.Service.Models.Velmetor.Oss;
using privoLio.AIIntegration.Service.Options;
using privoLio.AIIntegration.Service.ServiceClients;
using privoLio.AIIntegration.Service.Services;
using privoLio.AIIntegration.Shared.Job;
using privoLio.Cryptography;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace privoLio.AIIntegration.Service.HostedServices
{
    public class DownloadService : TransferServiceBase
    {
        /// <summary>
        /// Attempt counts per job Id, kept in memory only. Entries are never removed, so a job keeps
        /// its count for the lifetime of the service instance.
        /// </summary>
        private readonly Dictionary<int, int> _downloadTryCount = new();

        /// <summary>
        /// All dependencies go straight to TransferServiceBase, which provides the members used
        /// below such as _logger, _jobService, _queue, _io, _cancellationToken and
        /// _authAndConnectionFailCount.
        /// </summary>
        public DownloadService(ILogger<DownloadService> logger
            , IOptions<EndpointOptions> epOptions
            , IAuth authService
            , ISingletonJobHelperService jobHelperService
            , IVelmetorProductionClient velmetorApi
            , IVelmetorEdgeClient velmetorEdgeApi
            , IOService io) :
            base(logger, epOptions, authService, jobHelperService, velmetorApi, velmetorEdgeApi, io)
        {
        }

        /// <summary>
        /// Adds job to download queue
        /// </summary>
        /// <param name="job">JobItem to add</param>
        public override async Task AddJob(JobBase job)
        {
            // A null job is rejected before the job service or the queue sees it.
            if (job == null) throw new ArgumentNullException(nameof(job));

            // The Downloading state is persisted before the job is written to the queue, so the
            // stored state already shows the download once the job can be read from the queue.
            await _jobService.UpdateJobAsync(job, () =>
            {
                job.State = JobState.Downloading;
            });

            _logger.LogInformation($"Adding job (Id={job.Id}) to Download queue.");
            await _queue.Writer.WriteAsync(job);
        }

        /// <summary>
        /// Override of the base transfer step; all download logic is in DownloadJob.
        /// </summary>
        protected override Task TransferJob(JobBase jobItem)
        {
            return DownloadJob(jobItem);
        }

        /// <summary>
        /// Runs one download attempt and always ends by storing a state, except when token or
        /// connection checks fail. Those two failures return before the attempt counter is touched,
        /// so they count only toward the 360 limit in HandleNoTokenOrMissingConnection and never
        /// toward the 3-failure limit below.
        /// </summary>
        private async Task DownloadJob(JobBase jobItem)
        {
            // This token is used for the task request; the file helpers each fetch their own token
            // again.
            string token = await GetAuthTokenAsync(jobItem);

            if (string.IsNullOrEmpty(token))
            {
                _logger.LogWarning($"Could not get Auth token. Trying again later (Id={jobItem.Id}).");
                await HandleNoTokenOrMissingConnection(jobItem);
                return;
            }

            // is connected to velmetor server
            var client = GetVelmetorApiClient(jobItem);
            // The health check uses the client chosen for this job, so a job whose server is
            // unreachable is requeued without calling the task endpoints.
            var online = await client.IsHealthy(_cancellationToken);
            if (!online)
            {
                _logger.LogWarning($"Could not connect to Velmetor service. Trying again later (Id={jobItem.Id}).");
                await HandleNoTokenOrMissingConnection(jobItem);
                return;
            }

            // success counter
            if (!_downloadTryCount.ContainsKey(jobItem.Id))
            {
                _downloadTryCount.Add(jobItem.Id, 0);
            }
            // Example: the first counted attempt sets the value to 1, the second to 2.
            _downloadTryCount[jobItem.Id]++;

            bool success = false;

            // Unknown job types leave success false, so they are logged and then handled like a
            // failed attempt, ending in Fail on the fourth pass.
            switch (jobItem)
            {
                case CbctJob cbctJob:
                    success = await DownloadCbctResult(cbctJob, token);
                    break;

                case OssJob ossJob:
                    success = await DownloadOssResult(ossJob, token);
                    break;

                default:
                    _logger.LogCritical($"{nameof(DownloadService)}.{nameof(DownloadJob)}: Not implemented job type ({jobItem.GetType().Name})");
                    break;
            }

            // This update runs after the type-specific method returns, so it replaces any state
            // that method stored (DownloadFailed, Fail or DownloadNew from HandleException) with
            // the outcome decided here.
            await _jobService.UpdateJobAsync(jobItem, () =>
            {
                if (success)
                {
                    jobItem.State = JobState.DownloadCompleted;
                    _logger.LogInformation($"Job (Id={jobItem.Id}) download completed.");
                }
                else
                {
                    // Example: failed attempts 1 to 3 give counts 1 to 3 and set DownloadNew; the
                    // fourth failed attempt gives 4 > 3 and sets Fail with the local_service
                    // error.
                    if (_downloadTryCount[jobItem.Id] > 3)
                    {
                        jobItem.ErrorCode = "local_service";
                        jobItem.ErrorMessage = "The download of result files failed more than 3 times.";
                        jobItem.State = JobState.Fail;
                    }
                    else
                    {
                        jobItem.State = JobState.DownloadNew;
                    }
                }
            });
        }

        /// <summary>
        /// Server responses meaning the item or dataset is gone remove the job locally; every other
        /// code falls through to the base handling.
        /// </summary>
        protected override async Task HandleVelmetorError(VelmetorResponseCode responseCode, JobBase job)
        {
            switch (responseCode)
            {
                case VelmetorResponseCode.ItemNotFound:
                case VelmetorResponseCode.DatasetNotFound:
                    // delete it locally, dataset is deleted on server
                    if (_io.Delete(job))
                    {
                        // The job record is removed only when _io.Delete returned true, so when
                        // local deletion fails the job remains.
                        await _jobService.DeleteJobAsync(job);
                    }
                    break;

                default:
                    // Other response codes keep the behaviour of TransferServiceBase.
                    await base.HandleVelmetorError(responseCode, job);
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the task is completed, has a result, and the folder was zipped.
        /// Every other outcome returns false, and DownloadJob then counts it as a failed attempt.
        /// </summary>
        private async Task<bool> DownloadCbctResult(CbctJob cbctJob, string token)
        {
            bool result = false;
            IVelmetorApiClient client = GetVelmetorApiClient(cbctJob);

            try
            {
                // Version info is fetched first so it can be stored in the data file; it is null
                // when no version info is available.
                var versions = await LogAndGetApiVersions(cbctJob);
                VelmetorResult<Models.Velmetor.Cbct.CbctTask> response = await client.GetCbctTask(token, cbctJob.TaskId, _cancellationToken);
                // Only Success continues; any other code is passed to HandleVelmetorError and the
                // method returns false.
                if (response.ResponseCode == VelmetorResponseCode.Success)
                {
                    Models.Velmetor.Cbct.CbctTask task = response.Content;

                    // A task that is not yet completed stores DownloadFailed and returns false;
                    // DownloadJob then applies its own state update for the failed attempt.
                    if (task.State != TaskState.Completed)
                    {
                        _logger.LogError($"DownloadService.DownloadCbctResult: TaskResult is not Completed!");
                        await _jobService.UpdateJobAsync(cbctJob, () =>
                        {
                            cbctJob.State = JobState.DownloadFailed;
                        });
                        return false;
                    }

                    // A completed task without a result is stored as Fail here.
                    if (task.Result != null)
                    {
                        CbctData cbctData = new()
                        {
                            ItemId = cbctJob.Id,
                            DatasetId = cbctJob.DatasetId,
                            VelmetorTaskId = cbctJob.TaskId,
                            Warnings = task.Result.Warnings,
                            Nerve = task.Result.Keypoints.ToNerveContainer(),
                            ApiVersions = versions,
                        };

                        string itemInPath;
                        // itemInPath is the temporary folder that collects the STL files and the
                        // JSON file before they are zipped.
                        _io.TryGetTempInboxFolder(cbctJob, out itemInPath);

                        // With no structures nothing is fetched and Stls keeps its initial value,
                        // but the data file and zip are still written.
                        if (task.Result.Structures.Count > 0)
                        {
                            cbctData.Stls = await DownloadCbctFiles(cbctJob, task.Result, itemInPath);
                        }
                        else
                        {
                            _logger.LogWarning($"cbct task result does not contain any STL structures. (Id={cbctJob.Id}, TaskID={cbctJob.TaskId})");
                        }

                        // write CbctData file to folder
                        var options = new JsonSerializerOptions() { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
                        // Serialized with indentation and camelCase property names.
                        string jsonString = JsonSerializer.Serialize(cbctData, options);
                        // The JSON file is written inside the temporary folder so it becomes part
                        // of the zip next to the STL files.
                        File.WriteAllText(Path.Combine(itemInPath, CbctData.FileName), jsonString);

                        // The temporary folder is deleted only after a successful zip; on failure
                        // its files stay on disk and the job is stored as Fail.
                        bool writeOk = await _io.ZipFolderAsync(itemInPath, _io.GetInboxFileName(cbctJob), 3);
                        if (writeOk)
                        {
                            _io.DeleteFolder(itemInPath);
                            result = true;
                        }
                        else
                        {
                            await _jobService.UpdateJobAsync(cbctJob, () =>
                            {
                                cbctJob.State = JobState.Fail;
                            });
                            _logger.LogError($"Failed to create zip of cbct result data. (Id={cbctJob.Id})");
                        }
                    }
                    else
                    {
                        await _jobService.UpdateJobAsync(cbctJob, () =>
                        {
                            cbctJob.State = JobState.Fail;
                        });
                        _logger.LogError($"No cbct task result. (Id={cbctJob.Id}, taskID={cbctJob.TaskId})");
                    }
                }
                else
                {
                    // Non-success codes from the task request go through the override above, so
                    // ItemNotFound or DatasetNotFound removes the job.
                    await HandleVelmetorError(response.ResponseCode, cbctJob);
                }
            }
            catch (Exception ex)
            {
                // Exceptions rethrown by DownloadCbctFiles also end here, so one failed structure
                // makes the whole attempt fail.
                _logger.LogError($"{nameof(DownloadService)}: Exception while downloading CBCT data (Id={cbctJob.Id}, TaskId={cbctJob.TaskId}): {ex.Message}");

                // HandleException stores DownloadNew or Fail, and result stays false, so
                // DownloadJob also counts this as a failed attempt.
                await HandleException(cbctJob, ex); // stops after 100 exceptions
            }

            return result;
        }

        /// <summary>
        /// Same flow as DownloadCbctResult, but the data file also carries scan Id, jaw type and
        /// orientation, plus the gingiva path and polyline.
        /// </summary>
        private async Task<bool> DownloadOssResult(OssJob ossJob, string token)
        {
            bool result = false;
            IVelmetorApiClient client = GetVelmetorApiClient(ossJob);

            try
            {
                var versions = await LogAndGetApiVersions(ossJob);
                VelmetorResult<OssTask> response = await client.GetOssTask(token, ossJob.TaskId, _cancellationToken);
                if (response.ResponseCode == VelmetorResponseCode.Success)
                {
                    OssTask task = response.Content;

                    if (task.State != TaskState.Completed)
                    {
                        _logger.LogError($"DownloadService.DownloadOssResult: TaskResult is not Completed!");
                        await _jobService.UpdateJobAsync(ossJob, () =>
                        {
                            ossJob.State = JobState.DownloadFailed;
                        });
                        return false;
                    }

                    if (task.Result != null)
                    {
                        OssData ossData = new()
                        {
                            ItemId = ossJob.Id,
                            DatasetId = ossJob.DatasetId,
                            VelmetorTaskId = ossJob.TaskId,
                            ScanId = ossJob.ScanId,
                            JawType = ossJob.JawType,
                            Warnings = task.Result.Warnings,
                            Orientation = task.Result.Orientation,
                            ApiVersions = versions,
                        };

                        string itemInPath;
                        _io.TryGetTempInboxFolder(ossJob, out itemInPath);

                        // AllPath yields key/value pairs; DownloadOssFiles uses the key for the
                        // STL entry and the value as the path to fetch.
                        if (task.Result.Structures.AllPath().Count > 0)
                        {
                            ossData.Stls = await DownloadOssFiles(ossJob, task.Result, itemInPath);
                        }
                        else
                        {
                            _logger.LogWarning($"oss task result does not contain any STL structures. (Id={ossJob.Id}, TaskID={ossJob.TaskId})");
                        }

                        // Gingiva and polyline are requested even when there are no structures;
                        // their failures leave null values in the data file instead of failing the
                        // download.
                        ossData.GingivaPath = await DownloadOssGingiva(ossJob, itemInPath);
                        ossData.Polyline = await GetPolyline(ossJob);

                        // write OssData file to folder
                        var options = new JsonSerializerOptions() { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
                        string jsonString = JsonSerializer.Serialize(ossData, options);
                        File.WriteAllText(Path.Combine(itemInPath, OssData.FileName), jsonString);

                        bool writeOk = await _io.ZipFolderAsync(itemInPath, _io.GetInboxFileName(ossJob), 3);
                        if (writeOk)
                        {
                            _io.DeleteFolder(itemInPath);
                            result = true;
                        }
                        else
                        {
                            await _jobService.UpdateJobAsync(ossJob, () =>
                            {
                                ossJob.State = JobState.Fail;
                            });
                            _logger.LogError($"Failed to create zip of oss result data. (Id={ossJob.Id})");
                        }
                    }
                    else
                    {
                        await _jobService.UpdateJobAsync(ossJob, () =>
                        {
                            ossJob.State = JobState.Fail;
                        });
                        _logger.LogError($"No oss task result. (Id={ossJob.Id}, TaskID={ossJob.TaskId})");
                    }
                }
                else
                {
                    await HandleVelmetorError(response.ResponseCode, ossJob);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"{nameof(DownloadService)}: Error while downloading OSS data (Id={ossJob.Id}, TaskId={ossJob.TaskId}): {ex.Message}");

                await HandleException(ossJob, ex); // stops after 100 exceptions
            }

            return result;
        }

        /// <summary>
        /// Returns the polyline content, or null when no token is available, the response code is
        /// not Success, or an exception occurs. Exceptions are logged and not rethrown, so the
        /// download goes on without a polyline.
        /// </summary>
        private async Task<Dictionary<string, object>?> GetPolyline(OssJob ossJob)
        {
            Dictionary<string, object>? result = null;
            string? token = await GetAuthTokenAsync(ossJob);
            if (!string.IsNullOrEmpty(token))
            {
                try
                {
                    IVelmetorApiClient client = GetVelmetorApiClient(ossJob);
                    VelmetorResult<Dictionary<string, object>> response = await client.GetPolyline(token, ossJob.TaskId, _cancellationToken);
                    if (response.ResponseCode == VelmetorResponseCode.Success)
                    {
                        result = response.Content;
                    } 
                }
                catch (Exception ex)
                {
                    _logger.LogError($"{nameof(DownloadService)}: Error while requesting OSS polyline (Id={ossJob.Id}, TaskId={ossJob.TaskId}): {ex.Message}");
                }
            }
            return result;
        }

        private async Task<List<CbctStl>> DownloadCbctFiles(CbctJob cbctJob, Models.Velmetor.Cbct.CbctResult result, string targetPath)
        {
            List<CbctStl> cbctStls = new();
            // With an empty token the method returns an empty list without logging, and the caller
            // still zips the result.
            string? token = await GetAuthTokenAsync(cbctJob);
            if (!string.IsNullOrEmpty(token))
            {
                foreach (var cbctStruct in result.Structures)
                {
                    // Structures without a path are skipped and get no entry.
                    if (!string.IsNullOrEmpty(cbctStruct.Path))
                    {
                        try
                        {
                            IVelmetorApiClient client = GetVelmetorApiClient(cbctJob);
                            // A non-success code for one structure goes to HandleVelmetorError and
                            // the loop goes on with the next structure.
                            VelmetorResult<MemoryStream> response = await client.FetchCbctStructure(token, cbctStruct, _cancellationToken);
                            if (response.ResponseCode == VelmetorResponseCode.Success)
                            {
                                string label = cbctStruct.Label.ToString().ToLower();
                                string folderPath = Path.Combine(targetPath, "stl", label);
                                Directory.CreateDirectory(folderPath);
                                string fileName = cbctStruct.Region;
                                // The region is compared case-insensitively. For unassigned
                                // regions the source file name is appended, e.g. Region Unassigned
                                // with path a/b/c.stl gives Unassigned_c.stl.
                                if (cbctStruct.Region.ToLower() == "unassigned")
                                {
                                    string orgFileName = Path.GetFileName(cbctStruct.Path);
                                    fileName = fileName + "_" + orgFileName;
                                }
                                string fullFileName = Path.Combine(folderPath, fileName);

                                // If the name is still taken, a numbered name is used and the
                                // relative path below is built from the new name.
                                if (File.Exists(fullFileName))
                                {
                                    _logger.LogWarning($"{nameof(DownloadService)}.{nameof(DownloadCbctFiles)}: Unexpected STL structure path constellation: {cbctStruct.Path}");
                                    fileName = GetUnusedFileName(fullFileName);
                                    fullFileName = Path.Combine(folderPath, fileName);
                                }

                                // add to file list
                                CbctStl stl = new()
                                {
                                    Label = label,
                                    Region = cbctStruct.Region,
                                    Path = "stl/" + label + "/" + fileName,
                                };

                                // write to file
                                using (var encrypted = EncryptStream(response.Content))
                                using (FileStream fs = new(fullFileName, FileMode.CreateNew)) // don't overwrite, will throw IOException otherwise
                                {
                                    // The encrypted copy is what lands on disk. The relative path
                                    // stored in the entry always uses forward slashes, while the
                                    // disk path is built with Path.Combine.
                                    await encrypted.CopyToAsync(fs);

                                    // The entry is added only when the file is present after
                                    // writing.
                                    if (File.Exists(fullFileName))
                                    {
                                        cbctStls.Add(stl);
                                    }
                                    else
                                    {
                                        _logger.LogError("DownloadService: Could not write CBCT STL structure to file (" + fullFileName + ")");
                                    }
                                }
                            }
                            else
                            {
                                await HandleVelmetorError(response.ResponseCode, cbctJob);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError($"{nameof(DownloadService)}: Error while downloading STL structure ({cbctStruct.Path}): {ex.Message}");
                            throw; // a result without this structure is incomplete, so the download is tried again
                        }
                    }
                }
            }
            return cbctStls;
        }

        /// <summary>
        /// Downloads each OSS structure into one flat stl folder under targetPath and returns the
        /// entries for written files. Any exception is rethrown after logging, which fails the
        /// whole download attempt.
        /// </summary>
        private async Task<List<OssStl>> DownloadOssFiles(OssJob ossJob, OssResult result, string targetPath)
        {
            List<OssStl> ossStls = new();
            string? token = await GetAuthTokenAsync(ossJob);
            if (!string.IsNullOrEmpty(token))
            {
                foreach (var ossStruct in result.Structures.AllPath())
                {
                    try
                    {
                        IVelmetorApiClient client = GetVelmetorApiClient(ossJob);
                        VelmetorResult<MemoryStream> response = await client.FetchOssStructure(token, ossStruct.Value, _cancellationToken);
                        if (response.ResponseCode == VelmetorResponseCode.Success)
                        {
                            // The entry is built from the structure's key, and its Region gives
                            // the file name on disk; its Path is changed below only when a
                            // numbered name is needed.
                            OssStl stl = new(ossStruct.Key);
                            string folderPath = Path.Combine(targetPath, "stl");
                            Directory.CreateDirectory(folderPath);
                            string fullFileName = Path.Combine(folderPath, stl.Region);

                            if (File.Exists(fullFileName))
                            {
                                _logger.LogWarning($"{nameof(DownloadService)}.{nameof(DownloadOssFiles)}: Unexpected STL structure path constellation: {ossStruct.Value}");
                                string fileName = GetUnusedFileName(fullFileName);
                                fullFileName = Path.Combine(folderPath, fileName);

                                // The stored relative path follows the numbered file name so the
                                // data file matches the zip contents.
                                stl.Path = "stl/" + fileName;
                            }

                            // write to file
                            using (var encrypted = EncryptStream(response.Content))
                            using (FileStream fs = new(fullFileName, FileMode.CreateNew)) // don't overwrite, will throw IOException otherwise
                            {
                                await encrypted.CopyToAsync(fs);

                                // The entry is added only when the file is present after writing.
                                if (File.Exists(fullFileName))
                                {
                                    ossStls.Add(stl);
                                }
                                else
                                {
                                    _logger.LogError("DownloadService: Could not write OSS STL structure to file (" + fullFileName + ")");
                                }
                            }
                        }
                        else
                        {
                            // As in DownloadCbctFiles, a non-success code for one structure is
                            // handed to HandleVelmetorError and the loop continues.
                            await HandleVelmetorError(response.ResponseCode, ossJob);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"{nameof(DownloadService)}: Error while downloading STL structure ({ossStruct.Value}): {ex.Message}");
                        throw; // a result without this structure is incomplete, so the download is tried again
                    }
                }
            }
            return ossStls;
        }

        /// <summary>
        /// Writes the gingiva mesh, encrypted, as stl/gingiva under targetPath and returns that
        /// relative path, or null when no token is available, the code is not Success, or an
        /// exception occurs. Exceptions are logged and not rethrown.
        /// </summary>
        private async Task<string?> DownloadOssGingiva(OssJob ossJob, string targetPath)
        {
            string? result = null;
            string? token = await GetAuthTokenAsync(ossJob);
            if (!string.IsNullOrEmpty(token))
            {
                try
                {
                    IVelmetorApiClient client = GetVelmetorApiClient(ossJob);
                    VelmetorResult<MemoryStream> response = await client.FetchOssGingiva(token, ossJob.TaskId, _cancellationToken);
                    if (response.ResponseCode == VelmetorResponseCode.Success)
                    {
                        string folderPath = Path.Combine(targetPath, "stl");
                        Directory.CreateDirectory(folderPath);
                        string fileName = "gingiva";
                        string fullFileName = Path.Combine(folderPath, fileName);

                        if (File.Exists(fullFileName))
                        {
                            _logger.LogWarning("DownloadService.DownloadOssGingiva: Gingiva already exists");
                            // A numbered name is used if gingiva already exists, and the returned
                            // path uses it.
                            fileName = GetUnusedFileName(fullFileName);
                            fullFileName = Path.Combine(folderPath, fileName);
                        }

                        // write to file
                        using (var encrypted = EncryptStream(response.Content))
                        using (FileStream fs = new(fullFileName, FileMode.CreateNew)) // don't overwrite, will throw IOException otherwise
                        {
                            await encrypted.CopyToAsync(fs);

                            if (File.Exists(fullFileName))
                            {
                                result = "stl/" + fileName;
                            }
                            else
                            {
                                _logger.LogError("DownloadService: Could not write OSS gingiva to file (" + fullFileName + ")");
                            }
                        }
                    }
                    else
                    {
                        // Unlike structure downloads, this code is only logged and not passed to
                        // HandleVelmetorError, so a missing gingiva never removes the job.
                        _logger.LogWarning($"{nameof(DownloadService)}: Could not retrieve OSS gingiva from API (ResponseCode: {response.ResponseCode})");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"{nameof(DownloadService)}: Error while downloading gingiva of OSS job (Id={ossJob.Id}): {ex.Message}");
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the build Id, calendar version and the CBCT and OSS versions from the base
        /// class's version info into the ApiVersions stored in the data file; returns null when no
        /// version info is available.
        /// </summary>
        private async Task<ApiVersions?> LogAndGetApiVersions(JobBase jobItem)
        {
            ApiVersions? apiVersion = null;
            var versionInfo = await LogAndGetVersionInfo(jobItem);
            if (versionInfo != null)
            {
                apiVersion = new ApiVersions()
                {
                    BuildId = versionInfo.ApiBuildId,
                    CalVer = versionInfo.ApiCalVer,
                    Cbct = versionInfo.Cbct,
                    Oss = versionInfo.Oss,
                };
            }
            return apiVersion;
        }

        /// <summary>
        /// Returns only a file name, not a full path. When the file exists, _0, _1 and so on are
        /// appended after any extension until an unused name is found. Example: if left.stl and
        /// left.stl_0 exist, the result is left.stl_1.
        /// </summary>
        private string GetUnusedFileName(string fullFileName)
        {
            string fileName = Path.GetFileName(fullFileName);
            string unusedFileName = fileName;
            if (File.Exists(fullFileName))
            {
                // The folder of the given path is kept so each candidate is checked in the same
                // folder.
                string folderPath = Path.GetDirectoryName(fullFileName)!;
                int i = 0;
                do
                {
                    unusedFileName = $"{fileName}_{i}";
                    fullFileName = Path.Combine(folderPath, unusedFileName);
                    i++;
                } while (File.Exists(fullFileName));
            }
            return unusedFileName;
        }

        /// <summary>
        /// ExceptionCount lives on the job and is saved with it through UpdateJobAsync, unlike the
        /// in-memory counters of this class.
        /// </summary>
        private async Task HandleException(JobBase jobItem, Exception e)
        {
            await _jobService.UpdateJobAsync(jobItem, () =>
            {
                jobItem.ExceptionCount++;

                // Example: exceptions 1 to 100 set DownloadNew; the 101st sets Fail, with the
                // exception message added to the error text.
                if (jobItem.ExceptionCount > 100)
                {
                    jobItem.ErrorCode = "local_service";
                    jobItem.ErrorMessage = "The task's result data could not be downloaded." + Environment.NewLine + e.Message;
                    jobItem.State = JobState.Fail;
                }
                else
                {
                    jobItem.State = JobState.DownloadNew;
                }
            });
        }

        /// <summary>
        /// Counts token or connection failures per job Id in the base class dictionary and requeues
        /// the job as DownloadNew until the limit is passed.
        /// </summary>
        private async Task HandleNoTokenOrMissingConnection(JobBase jobItem)
        {
            // A null job or Id 0 is only logged; no counter is changed and no state is stored.
            if (jobItem == null || jobItem.Id == 0)
            {
                _logger.LogError($"DownloadService.HandleNoTokenOrMissingConnection: jobItem was null or Id=0");
                return;
            }
            if (!_authAndConnectionFailCount.ContainsKey(jobItem.Id))
            {
                _authAndConnectionFailCount.Add(jobItem.Id, 0);
            }
            _authAndConnectionFailCount[jobItem.Id]++;

            await _jobService.UpdateJobAsync(jobItem, () =>
            {
                // Example: failures 1 to 360 set DownloadNew; the 361st sets Fail with the
                // offline/no-token error.
                if (_authAndConnectionFailCount[jobItem.Id] > 360)
                {
                    jobItem.ErrorCode = "local_service";
                    jobItem.ErrorMessage = "The remote service was offline or no authentication token could be received for a while." + Environment.NewLine + "Could not download the result data.";
                    jobItem.State = JobState.Fail;
                }
                else
                {
                    jobItem.State = JobState.DownloadNew;
                }
            });
        }

        /// <summary>
        /// Encrypts a provided input as seekable MemoryStream
        /// </summary>
        /// <param name="ms">Input result data from API</param>
        /// <returns>Encrypted result data from API</returns>
        private MemoryStream EncryptStream(MemoryStream ms)
        {
            // Encrypts with the AES helper from privoLio.Cryptography in CBC mode using a fixed
            // key string. Each caller disposes the returned stream in a using block after copying
            // it to the file.
            return AES.Encrypt(ms, "ENCRYPTION_KEY_PLACEHOLDER", CipherMode.CBC);
        }
    }
}
