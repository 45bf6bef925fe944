/*
 * An ASP.NET Core controller that manages job items of two kinds: CBCT jobs built from an uploaded
 * DICOM file and OSS jobs built from an uploaded STL file. The creation endpoints follow one path:
 * check the form values, reject duplicates, and check the license against the edge or production
 * remote. They then save the job in state Created, write the upload into a temporary outbox
 * folder, validate it, and finally mark the job FileReceived. Once the row is saved, any failure
 * goes through RemoveItem, which deletes the outbox files and the database row. Other endpoints
 * list items, queue region edits, stream the result file, and delete jobs both remotely and
 * locally.
 */
using privoLio.AIIntegration.Service.HostedServices;
using privoLio.AIIntegration.Service.Models;
using privoLio.AIIntegration.Service.Models.DTO;
using privoLio.AIIntegration.Service.Options;
using privoLio.AIIntegration.Service.ServiceClients;
using privoLio.AIIntegration.Service.Services;
using privoLio.AIIntegration.Service.Utilities;
using privoLio.AIIntegration.Shared;
using privoLio.AIIntegration.Shared.Job;
using privoLio.ServicesShared;
using FellowOakDicom;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace privoLio.AIIntegration.Service.Controllers
{
    [Route("[controller]")]
    [ApiController]
    public class ItemsController : ControllerBase
    {
        /// <summary>
        /// Used as the attempt count for anonymizing and as the retry count passed to the zip step.
        /// </summary>
        const int _IORetries = 3;
        /// <summary>
        /// Wait in milliseconds after each failed anonymize attempt.
        /// </summary>
        private readonly int _delayOnRetry = 1000;

        private readonly ItemContext _context;
        private readonly ILogger<ItemsController> _logger;
        private readonly long _fileSizeLimit;
        private readonly EndpointOptions _endpointOptions;
        private readonly IAuth _auth;
        private readonly IVelmetorProductionClient _velmetorProduction;
        private readonly IVelmetorEdgeClient _velmetorEdge;
        private readonly IOService _io;
        private readonly EditResultFileService _editService;

        public ItemsController(ItemContext context, ILogger<ItemsController> logger, IOptions<EndpointOptions> epOptions,
            IOptionsMonitor<ItemOptions> itemOptions, IAuth auth, IVelmetorProductionClient velmetorProduction, IVelmetorEdgeClient velmetorEdge,
            IOService io, EditResultFileService editService)
        {
            _context = context;
            _logger = logger;
            _endpointOptions = epOptions.Value;
            _auth = auth;
            _velmetorProduction = velmetorProduction;
            _velmetorEdge = velmetorEdge;
            _io = io;
            _editService = editService;

            long fsLimit = itemOptions.CurrentValue.SizeLimitInByte;
            // A non-positive configured limit falls back to int.MaxValue. For example, 0 becomes
            // 2,147,483,647 bytes, which matches the request size attributes on the upload
            // actions.
            _fileSizeLimit = fsLimit > 0 ? fsLimit : int.MaxValue;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<JobBase>>> GetItems()
        {
            // Both tables are loaded in full with no filter, and the two lists are returned
            // together in an ItemsStatus wrapper.
            var cbctItems = await _context.CbctItems.ToListAsync();
            List<OssJob> ossItems = await _context.OssItems.ToListAsync();

            var itemsStatus = new ItemsStatus
            {
                CbctItems = cbctItems,
                OssItems = ossItems
            };
            return ApiResponse.Success(itemsStatus);
        }

        [HttpGet("status")]
        public async Task<ActionResult<ItemsStatus>> GetItemsStatus()
        {
            // Returns every row of the Items set, which covers both job kinds.
            var items = await _context.Items.ToListAsync();
            return ApiResponse.Success(items);
        }

        // GET: Items/5
        [HttpGet("{itemId}")]
        public async Task<ActionResult<JobBase>> GetItem(int itemId)
        {
            var item = await GetContextItem(itemId);

            if (item != null)
            {
                // The pattern match gives the call a concrete static type (CbctJob or OssJob)
                // instead of JobBase. Any other subtype falls through to the JobBase call below.
                if (item is CbctJob cbctItem)
                {
                    return ApiResponse.Success(cbctItem);
                }
                if (item is OssJob ossItem)
                {
                    return ApiResponse.Success(ossItem);
                }
                return ApiResponse.Success(item);
            }
            return ApiResponse.NotFound();
        }

        [HttpPost("cbct")]
        [RequestFormLimits(MultipartBodyLengthLimit = Int32.MaxValue)]
        [RequestSizeLimit(Int32.MaxValue)]
        public async Task<IActionResult> PostCbct([FromForm(Name = "license")] string license,
            [FromForm(Name = "dataset-id")] string datasetId, [FromForm(Name = "name")] string name)
        {
            _logger.LogInformation($"{nameof(ItemsController)}.{nameof(PostCbct)}: Params ({nameof(datasetId)}: {datasetId}, {nameof(name)}: {name})");

            // Only null or empty values are rejected; whitespace-only strings pass.
            var datasetIdInvalid = string.IsNullOrEmpty(datasetId);
            var nameInvalid = string.IsNullOrEmpty(name);
            var licenseInvalid = string.IsNullOrEmpty(license);
            if (datasetIdInvalid || nameInvalid || licenseInvalid)
            {
                _logger.LogWarning($"The request couldn't be processed. Some form values are invalid ({nameof(datasetIdInvalid)}: {datasetIdInvalid}, {nameof(nameInvalid)}: {nameInvalid}, {nameof(licenseInvalid)}: {licenseInvalid}).");
                return ApiResponse.BadParams();
            }

            // Duplicates are keyed on DatasetId. This check runs before authentication, so an
            // existing item is reported even when the license would fail.
            var existingItem = await _context.CbctItems.FirstOrDefaultAsync(c => c.DatasetId == datasetId);
            if (existingItem != null)
            {
                _logger.LogWarning($"Item already exists ({nameof(datasetId)}: {datasetId})");
                return ApiResponse.AlreadyExists(existingItem);
            }

            // UseCbctEdge picks the edge or production remote for the license check. A non-null
            // result is the error response to return as is.
            var result = await NotAuthenticatedResult(license, _endpointOptions.UseCbctEdge);
            if (result != null)
            {
                _logger.LogError($"Could not authenticate ({result})");
                return result;
            }
            
            // Only the first uploaded file is used. An empty first file is handled the same as no
            // file.
            if (HttpContext.Request.Form.Files.Count > 0 && HttpContext.Request.Form.Files[0].Length > 0)
            {
                var file = HttpContext.Request.Form.Files[0];

                // The extension is lowercased, so "scan.DCM" is accepted. A name with no extension
                // gives "" and is rejected. No row exists yet, so nothing needs cleaning up.
                string extension = System.IO.Path.GetExtension(file.FileName).ToLowerInvariant();
                if (!string.Equals(extension, ".dcm"))
                {
                    _logger.LogWarning("Wrong file format (" + extension + ")");
                    return ApiResponse.Error();
                }

                var newCbctJob = new CbctJob
                {
                    DatasetId = datasetId,
                    Name = name,
                    License = license,
                    State = JobState.Created,
                    Created = DateTime.Now
                };
                // The row is saved before any file work so the job has its Id, which the Created
                // response route uses. From here on, every failure path must call RemoveItem to
                // delete the row again.
                _context.CbctItems.Add(newCbctJob);
                await _context.SaveChangesAsync();

                if (!_io.TryGetTempOutboxFolder(newCbctJob, out string tempPath))
                {
                    _logger.LogError("Could not get output folder.");
                    await RemoveItem(newCbctJob);
                    return ApiResponse.Error();
                }
                // The upload is written under the fixed name "cbct", with no extension, inside the
                // temporary folder.
                string tempFileName = Path.Combine(tempPath, "cbct");
                // The using block disposes the stream on every return path, including the error
                // returns.
                using (var fs = await SaveToTempFileStream(file, tempFileName))
                {
                    if (fs == null)
                    {
                        _logger.LogError("Could not create temp file stream.");
                        await RemoveItem(newCbctJob, ModelState);
                        return ApiResponse.ModelError();
                    }

                    // Validation receives the client's original file name and the size limit, and
                    // reports problems through ModelState rather than by throwing.
                    FileHelpers.ValidateStreamedFile(fs, file.FileName, ModelState, ".dcm", _fileSizeLimit);

                    if (!ModelState.IsValid)
                    {
                        _logger.LogError("Stream validation failed.");
                        await RemoveItem(newCbctJob, ModelState);
                        return ApiResponse.ModelError();
                    }

                    // The anonymized copy is written beside the source. For example,
                    // "<folder>/cbct" produces "<folder>/cbct_anonym.dcm".
                    string sourceFile = tempFileName;
                    string targetFile = sourceFile + "_anonym.dcm";
                    bool success = await TryAnonymize(sourceFile, targetFile);
                    if (!success)
                    {
                        _logger.LogError("Could not anonymize file.");
                        await RemoveItem(newCbctJob);
                        return ApiResponse.Error();
                    }

                    fs.Close(); // the original is released before it is deleted and the folder zipped
                    // After this delete, only the anonymized file is left in the folder, so the
                    // zip does not contain the original upload.
                    _io.DeleteFile(sourceFile);

                    // The zip is written next to the folder: a folder path "X" produces "X.zip".
                    success = await _io.ZipFolderAsync(tempPath, tempPath + ".zip", _IORetries);
                    if (!success)
                    {
                        _logger.LogError("Could not create zip.");
                        await RemoveItem(newCbctJob);
                        return ApiResponse.Error();
                    }

                    // The folder is removed only after the zip succeeds, leaving the zip as the
                    // job's payload.
                    _io.DeleteFolder(tempPath);

                    // FileReceived is saved only once the zip exists; the early returns above
                    // remove the row instead.
                    newCbctJob.State = JobState.FileReceived;
                    await _context.SaveChangesAsync();

                    _logger.LogInformation("Received file saved to temporary path: " + tempPath + ".zip");
                    // Returns 201 with a location that points at GetItem for the new Id.
                    return CreatedAtAction(nameof(GetItem), new { itemId = newCbctJob.Id },
                        new ApiResultData<CbctJob>(ResponseStatus.Success, newCbctJob));
                }
            }
            else
            {
                _logger.LogWarning("No file found in request.");
                return ApiResponse.ModelError();
            }
        }

        [HttpPost("oss")]
        [RequestFormLimits(MultipartBodyLengthLimit = Int32.MaxValue)]
        [RequestSizeLimit(Int32.MaxValue)]
        public async Task<IActionResult> PostOss([FromForm(Name = "license")] string license, [FromForm(Name = "dataset-id")] string datasetId,
            [FromForm(Name = "scan-id")] string scanId, [FromForm(Name = "name")] string name, [FromForm(Name = "jaw-type")] string jawType)
        {
            _logger.LogInformation($"{nameof(ItemsController)}.{nameof(PostOss)}: Params ({nameof(datasetId)}: {datasetId}, {nameof(scanId)}: {scanId}, {nameof(name)}: {name}, {nameof(jawType)}: {jawType})");

            var datasetIdInvalid = string.IsNullOrEmpty(datasetId);
            var scanIdInvalid = string.IsNullOrEmpty(scanId);
            var nameInvalid = string.IsNullOrEmpty(name);
            var licenseInvalid = string.IsNullOrEmpty(license);
            if (datasetIdInvalid || scanIdInvalid || nameInvalid || licenseInvalid)
            {
                _logger.LogWarning($"The request couldn't be processed. Some form values are invalid ({nameof(datasetIdInvalid)}: {datasetIdInvalid}, {nameof(scanIdInvalid)}: {scanIdInvalid}, {nameof(nameInvalid)}: {nameInvalid}, {nameof(licenseInvalid)}: {licenseInvalid}).");
                return ApiResponse.BadParams();
            }

            // The comparison is case-sensitive, so only "upper" or "lower" pass. "Upper" is
            // rejected, and so is a missing value, because Compare(null, "upper") is non-zero.
            if (string.Compare(jawType, "upper") != 0 && string.Compare(jawType, "lower") != 0)
            {
                _logger.LogWarning($"The request couldn't be processed (invalid value for {nameof(jawType)}: {jawType}, valid values are ['lower', 'upper']).");
                return ApiResponse.BadParams();
            }

            // OSS duplicates are keyed on ScanId, not DatasetId, so several scans may share one
            // dataset.
            var existingItem = await _context.OssItems.FirstOrDefaultAsync(c => c.ScanId == scanId);
            if (existingItem != null)
            {
                _logger.LogWarning($"Item already exists ({nameof(datasetId)}: {datasetId})");
                return ApiResponse.AlreadyExists(existingItem);
            }

            var result = await NotAuthenticatedResult(license, _endpointOptions.UseOssEdge);
            if (result != null)
            {
                _logger.LogError($"Could not authenticate ({result})");
                return result;
            }

            if (HttpContext.Request.Form.Files.Count > 0 && HttpContext.Request.Form.Files[0].Length > 0)
            {
                var file = HttpContext.Request.Form.Files[0];

                string extension = System.IO.Path.GetExtension(file.FileName).ToLowerInvariant();
                if (!string.Equals(extension, ".stl"))
                {
                    _logger.LogWarning("Wrong file format (" + extension + ")");
                    return ApiResponse.Error();
                }

                var newOssJob = new OssJob
                {
                    DatasetId = datasetId,
                    ScanId = scanId,
                    Name = name,
                    JawType = jawType,
                    License = license,
                    State = JobState.Created,
                    Created = DateTime.Now
                };
                _context.OssItems.Add(newOssJob);
                await _context.SaveChangesAsync();

                if (!_io.TryGetTempOutboxFolder(newOssJob, out var newPath))
                {
                    _logger.LogError("Could not get output folder.");
                    await RemoveItem(newOssJob);
                    return ApiResponse.Error();
                }

                // The file is named after the new job Id, for example Id 17 gives "17.stl".
                string tempFileName = Path.Combine(newPath, Convert.ToString(newOssJob.Id) + ".stl");
                using (var fs = await SaveToTempFileStream(file, tempFileName))
                {
                    if (fs == null)
                    {
                        _logger.LogError("Could not create temp file stream.");
                        await RemoveItem(newOssJob, ModelState);
                        return ApiResponse.ModelError();
                    }

                    // Here validation receives the temporary path, whose extension is always
                    // ".stl", so the check does not depend on the client's file name.
                    FileHelpers.ValidateStreamedFile(fs, tempFileName, ModelState, ".stl", _fileSizeLimit);

                    if (!ModelState.IsValid)
                    {
                        _logger.LogError("Stream validation failed.");
                        await RemoveItem(newOssJob, ModelState);
                        return ApiResponse.ModelError();
                    }

                    // OSS uploads are not anonymized or zipped; the STL stays in the temporary
                    // folder as saved.
                    newOssJob.State = JobState.FileReceived;
                    await _context.SaveChangesAsync();

                    _logger.LogInformation("Received file saved to temporary path: " + tempFileName);
                    return CreatedAtAction(nameof(GetItem), new { itemId = newOssJob.Id },
                        new ApiResultData<OssJob>(ResponseStatus.Success, newOssJob));
                }
            }
            else
            {
                _logger.LogWarning("No file found in request.");
                return ApiResponse.ModelError();
            }
        }

        [HttpPatch("editCbctRegions")]
        public async Task<IActionResult> EditCbctRegions(EditCbctRegions edit)
        {
            // The job is found by DatasetId. The edit is only queued with the edit service, so
            // Success means accepted, not applied.
            var existingItem = await _context.CbctItems.FirstOrDefaultAsync(item => item.DatasetId == edit.DatasetId);
            
            if (existingItem != null)
            {
                await _editService.AddJobAsync(new EditCbctRegionsJob { Data = edit, Item = existingItem });
                return ApiResponse.Success();
            }
            return ApiResponse.NotFound();
        }

        [HttpPatch("resetCbctRegions/{datasetId}")]
        public async Task<IActionResult> ResetCbctRegions(string datasetId)
        {
            var existingItem = await _context.CbctItems.FirstOrDefaultAsync(item => item.DatasetId == datasetId);
            

            if (existingItem != null)
            {
                // As with edits, the reset is queued, and the response does not wait for it to
                // run.
                await _editService.AddJobAsync(new ResetCbctRegionsJob {Item = existingItem });
                return ApiResponse.Success();
            }
            return ApiResponse.NotFound();
        }

        [HttpGet("fetch/{itemId}")]
        public async Task<IActionResult> DownloadItemFile(int itemId)
        {
            var item = await GetContextItem(itemId);
            if (item == null)
            {
                return NotFound();
            }

            // A job whose inbox file is missing is treated as stale and answered with 404.
            string filePath = _io.GetInboxFileName(item);
            if (!System.IO.File.Exists(filePath))
            {
                // The row is removed only if the item's files were deleted. If that fails, the row
                // stays and a later call can retry the cleanup.
                if (_io.Delete(item))
                {
                    _context.Items.Remove(item);
                    await _context.SaveChangesAsync();
                }
                return NotFound();
            }

            try
            {
                // The stream is handed to the file result, which disposes it after writing. The
                // download is named after the item Id, for example "5.zip".
                var fileStream = System.IO.File.OpenRead(filePath);
                return File(fileStream, "application/zip", $"{itemId}.zip");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex.Message);
                // An open failure is logged and answered with a 500 problem response.
                return Problem();
            }
        }

        [HttpDelete("{itemId}")]
        public async Task<IActionResult> DeleteItem(int itemId)
        {
            var jobItem = await GetContextItem(itemId);
            if (jobItem == null)
            {
                return ApiResponse.NotFound();
            }

            // Each job uses the same remote (edge or production) that its kind was configured for.
            bool useEdge = _endpointOptions.GetEdgeUse(jobItem);

            // A failed or rejected token stops the delete before anything local is removed.
            RemoteApiResult<ApiToken> token = await _auth.GetAuthTokenAsync(jobItem.License, useEdge);
            if (!token.Success)
            {
                return ApiResponse.RemoteOffline();
            }
            if (token.Value == null)
            {
                return ApiResponse.Unauthorized();
            }
            // The cast gives both branches of the conditional a common interface type.
            var endpoint = !useEdge ? (IVelmetorApiClient)_velmetorProduction : _velmetorEdge;

            VelmetorResult? deleteTaskResult = null;
            // The remote task is deleted only when the job has a TaskId, meaning it was submitted.
            if (!string.IsNullOrEmpty(jobItem.TaskId))
            {
                if (jobItem is CbctJob cbctJob) 
                {
                    deleteTaskResult = await endpoint.DeleteCbctTask(token.Value.Value, jobItem.TaskId);
                }
                else if (jobItem is OssJob ossJob)
                {
                    deleteTaskResult = await endpoint.DeleteOssTask(token.Value.Value, jobItem.TaskId);
                }
                else
                {
                    _logger.LogCritical("jobItem type (" + jobItem.GetType().Name + ") not implemented.");
                }

                if (deleteTaskResult != null)
                {
                    // Success, NotFound and Gone all count as "no task remains remotely". Any
                    // other code is only logged, and local deletion still goes ahead.
                    if (!(deleteTaskResult.ResponseCode == VelmetorResponseCode.Success || deleteTaskResult.ResponseCode == VelmetorResponseCode.NotFound || deleteTaskResult.ResponseCode == VelmetorResponseCode.Gone))
                    {
                        _logger.LogError($"{nameof(ItemsController)}.Delete: Could not delete task on remote side (TaskId={jobItem.TaskId}, ResponseCode={deleteTaskResult.ResponseCode}");
                    }
                }
            }

            // Unlike the stale-file path in DownloadItemFile, the row is removed whether or not
            // the file deletion reports success.
            _io.Delete(jobItem);
            _context.Items.Remove(jobItem);
            await _context.SaveChangesAsync();
            return ApiResponse.Success(true);
        }

        /// <summary>
        /// Searches the combined Items set, so an Id matches either job kind; returns null when no
        /// Id matches.
        /// </summary>
        private Task<JobBase?> GetContextItem(int itemId)
        {
            return _context.Items.FirstOrDefaultAsync(item => item.Id == itemId);
        }

        /// <returns>Null if successful</returns>
        private async Task<IActionResult?> NotAuthenticatedResult(string license, bool useEdge)
        {
            // Success false means the remote could not be reached (RemoteOffline). A successful
            // call with no token value means the license was refused (Unauthorized).
            RemoteApiResult<ApiToken> token = await _auth.GetAuthTokenAsync(license, useEdge);
            if (!token.Success)
            {
                return ApiResponse.RemoteOffline();
            }
            if (token.Value == null)
            {
                return ApiResponse.Unauthorized();
            }
            return null;
        }

        /// <summary>
        /// Undoes a job created in an upload action: deletes its outbox files, logs each ModelState
        /// error when one is passed, and deletes the row. It must run only after the row was saved.
        /// </summary>
        private async Task RemoveItem(JobBase item, ModelStateDictionary? modelState = null)
        {
            _io.DeleteFromOutbox(item);
            if (modelState != null)
            {
                foreach (var entry in modelState.Values)
                {
                    foreach (var error in entry.Errors)
                    {
                        _logger.LogWarning("Model state error: " + error.ErrorMessage);
                    }
                }
            }
            _logger.LogInformation($"Item ({item.Id}) removed from context due to a model state error.");
            _context.Items.Remove(item);
            await _context.SaveChangesAsync();
        }
        
        private async Task<FileStream?> SaveToTempFileStream(IFormFile file, string fileName)
        {
            // FileMode.Create overwrites an existing file. The constructor is outside the try, so
            // a failure to open the file reaches the caller as an exception instead of a null
            // result.
            var fs = new FileStream(fileName, FileMode.Create);
            try
            {
                await file.CopyToAsync(fs);
                fs.Position = 0; // reset stream for subsequent read
            }
            catch (Exception ex)
            {
                // On a copy failure the stream is disposed and null is returned, which the callers
                // map to a model error and RemoveItem.
                fs.Dispose();
                fs = null;
                _logger.LogError(ex.Message);
            }
            return fs;
        }

        private async Task<bool> TryAnonymize(string filePathIn, string filePathOut)
        {
            // Makes up to three attempts. Each failure, including the last, waits 1000 ms, so
            // three failures take about 3 seconds before false is returned.
            for (int i = 0; i < _IORetries; i++) 
            {
                try
                {
                    // The file is reopened from its path on each attempt, so a retry starts from
                    // the unmodified source.
                    var dataset = await DicomFile.OpenAsync(filePathIn);
                    // Each listed tag is removed only if the dataset contains it, so absent tags
                    // are skipped.
                    foreach (var anonTag in DicomAnonymizeFields.Tags)
                    {
                        if (dataset.Dataset.Contains(anonTag))
                        {
                            dataset.Dataset.Remove(anonTag);
                        }
                    }
                    // The result is saved under the new path, and the source file is not changed.
                    dataset.Save(filePathOut);
                    return true;
                }
                catch (Exception ex) 
                {
                    _logger.LogError(ex.Message);
                    await Task.Delay(_delayOnRetry);
                }
            }

            return false;
        }
    }
}
