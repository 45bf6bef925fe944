/*
 * Runs a background queue that edits the CBCT data file packed inside an item's inbox archive.
 * Callers hand jobs to AddJobAsync, which writes them into an unbounded channel, and ExecuteAsync
 * reads them one at a time. ProcessJob then picks the edit or reset action by job type.
 * ModifyCbctData extracts the archive into the item's update folder, reads the JSON, applies the
 * action, writes it back, zips the folder and swaps the new archive in for the inbox file. A
 * failed job is re-enqueued after five seconds, and each job's EnqueueCounter caps it at five
 * enqueues.
 */
using System.Text.Json;
using System.Threading.Channels;
using privoLio.AIIntegration.Service.Models.DTO;
using privoLio.AIIntegration.Service.Models.FileData;
using privoLio.AIIntegration.Service.Services;
using privoLio.AIIntegration.Shared.Job;

namespace privoLio.AIIntegration.Service.HostedServices;

public abstract class EditResultFileJob
{
    /// <summary>
    /// Number of times the job moved into queue. Should the edit result job need to be enqueued again,
    /// we don't enqueue if it was already enqueued too often (5 times)
    /// </summary>
    public int EnqueueCounter { get; set; } = 0;

    /// <summary>
    /// Must be non-null before AddJobAsync, which reads its Id for logging; it also picks the inbox
    /// archive and update folder that get edited.
    /// </summary>
    public JobBase Item { get; set; }
}

public class EditCbctRegionsJob : EditResultFileJob
{
    /// <summary>
    /// A null Data makes ApplyEdits throw inside its try, so it reports failure and the job is
    /// retried.
    /// </summary>
    public EditCbctRegions? Data { get; set; }
}

public class ResetCbctRegionsJob : EditResultFileJob
{
    // No specific parameter needed, just the original EditResultFileJob properties
}

public class EditResultFileService : BackgroundService
{
    private readonly ILogger<EditResultFileService> _logger;
    private readonly IOService _ioService;

    /// <summary>
    /// Captured from ExecuteAsync's stopping token so retry delays started in ProcessJob end on
    /// shutdown; until ExecuteAsync runs it is the default token, which never cancels.
    /// </summary>
    private CancellationToken _cancelationToken;

    /// <summary>
    /// Queue of pending edit jobs.
    /// </summary>
    private readonly Channel<EditResultFileJob> _queue;

    public EditResultFileService(ILogger<EditResultFileService> logger, IOService ioService)
    {
        _logger = logger;
        _ioService = ioService;

        // Unbounded, so WriteAsync in AddJobAsync never waits for space, and the single reader in
        // ExecuteAsync handles jobs in the order they were written.
        _queue = Channel.CreateUnbounded<EditResultFileJob>();

        _logger.LogInformation("EditResultFileService started.");
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _cancelationToken = stoppingToken;

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Waits for the next job; on shutdown it throws OperationCanceledException, which
                // is logged below, and the loop condition then ends the loop.
                var editJob = await _queue.Reader.ReadAsync(stoppingToken);
                await ProcessJob(editJob);
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation("EditResultFileService queue canceled.");
            }
            catch (Exception ex)
            {
                // Other failures are only logged, so one bad job does not stop the reader loop.
                _logger.LogError(ex, "EditResultFileService: Error occurred executing a task");
            }
        }
    }

    public async ValueTask AddJobAsync(EditResultFileJob editJob)
    {
        // The counter starts at 0 and rises on each enqueue, so a job runs at most five times:
        // values 0 to 4 pass and become 1 to 5, and a sixth attempt finds 5 and is discarded.
        if (editJob.EnqueueCounter < 5)
        {
            editJob.EnqueueCounter++;

            _logger.LogInformation($"Adding {editJob.GetType().Name} (ItemId={editJob.Item.Id}) to queue.");
            await _queue.Writer.WriteAsync(editJob);
        }
        else
        {
            _logger.LogWarning($"{editJob.GetType().Name} (ItemId={editJob.Item.Id}) was re-enqueued too often. Discarded it.");
        }
    }

    private async Task ProcessJob(EditResultFileJob editJob)
    {
        _logger.LogInformation($"Started processing {editJob.GetType().Name} (Item.Id={editJob.Item.Id}).");

        bool success = false;

        // Apply action on cbctData
        if (editJob is EditCbctRegionsJob editCbctRegionsJob)
        {
            // The lambda adapts ApplyEdits to the single-argument action that ModifyCbctData
            // expects.
            success = await ModifyCbctData(editJob.Item, cbctData => ApplyEdits(cbctData, editCbctRegionsJob));
        }
        else if (editJob is ResetCbctRegionsJob resetCbctRegionsJob)
        {
            success = await ModifyCbctData(resetCbctRegionsJob.Item, cbctData => ApplyReset(cbctData));
        }
        else
        {
            // Unknown job types leave success false, so they are also re-enqueued until the
            // counter limit is reached.
            _logger.LogCritical("Not implemented type of editJob: " + editJob.GetType().Name);
        }

        if (success)
        {
            _logger.LogInformation($"{editJob.GetType().Name} successfully executed (ItemId={editJob.Item.Id}).");
        }
        else
        {
            _logger.LogError($"Execution of {editJob.GetType().Name} failed (ItemId={editJob.Item.Id}).");
            // Fire-and-forget, so the reader loop is not held up during the wait; if the stopping
            // token is cancelled during the delay, Delay throws and the job is not added again.
            _ = Task.Run(async () => 
            { 
                _logger.LogInformation("Re-enqueueing " + editJob.GetType().Name + " in 5 seconds.");
                await Task.Delay(5000, _cancelationToken); 
                await AddJobAsync(editJob);
            });
        }
    }

    /// <summary>
    /// Returns true only if every step, from extraction to replacing the inbox file, succeeded; the
    /// &amp;&amp; chain skips the remaining steps after the first failure, yet once extraction has
    /// succeeded the update folder is deleted in every case.
    /// </summary>
    private async Task<bool> ModifyCbctData(JobBase item, Func<CbctData, bool> action)
    {
        /// Read file
        string sourceFile = _ioService.GetInboxFileName(item);
        string destinationFolder = _ioService.GetUpdateFolderName(item);
        bool success = await _ioService.ExtractToFolderAsync(sourceFile, destinationFolder, 3);

        if (!success)
        {
            _logger.LogError($"{nameof(ModifyCbctData)} failed (cbctJob.Id={item.Id}).");
            return false;
        }

        string cbctDataFile = Path.Combine(destinationFolder, CbctData.FileName);
        CbctData? cbctData = await ReadCbctDataFileAsync(cbctDataFile);

        /// Modify
        success = cbctData != null;
        // Short-circuiting keeps the action from being called with a null object.
        success = success && action(cbctData);
        success = success && await SaveCbctDataFileAsync(cbctDataFile, cbctData);
        success = success && await _ioService.ZipFolderAsync(destinationFolder, destinationFolder + ".zip", 3);

        /// Store
        _ioService.DeleteFolder(destinationFolder);
        // The zip sits next to the folder, not inside it, so deleting the folder first leaves the
        // new archive in place for the swap.
        success = success && ReplaceFile(sourceFile, destinationFolder + ".zip");

        return success;
    }

    private bool ReplaceFile(string oldFile, string newFile)
    {
        if (string.IsNullOrEmpty(oldFile))
        {
            _logger.LogWarning($"{nameof(ReplaceFile)}: oldFile is null or empty");
            return false;
        }
        if (string.IsNullOrEmpty(newFile))
        {
            _logger.LogWarning($"{nameof(ReplaceFile)}: newFile is null or empty");
            return false;
        }
        // A fresh GUID in the backup name avoids clashing with any file already next to the
        // original.
        string cacheFile = $"{oldFile}.{Guid.NewGuid()}.old";

        try
        {
            File.Move(oldFile, cacheFile);
            // If this move fails, the old archive is moved back, so the inbox keeps the item's
            // file.
            File.Move(newFile, oldFile);
            File.Delete(cacheFile);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(EditResultFileService)}: Could not replace old result file");
            // Restores the backup only when the original path is empty again, meaning the second
            // move failed; if the first move failed there is no backup and nothing is done.
            if (File.Exists(cacheFile) && !File.Exists(oldFile))
            {
                File.Move(cacheFile, oldFile);
            }
            return false;
        }
    }

    private async Task<bool> SaveCbctDataFileAsync(string cbctDataFile, CbctData cbctData)
    {
        if (cbctDataFile == null)
        {
            _logger.LogWarning($"{nameof(SaveCbctDataFileAsync)}: {nameof(cbctDataFile)} is null");
            return false;
        }
        if (cbctData == null)
        {
            _logger.LogWarning($"{nameof(SaveCbctDataFileAsync)}: {nameof(cbctData)} is null");
            return false;
        }

        try
        {
            // Writes indented camelCase; ReadCbctDataFileAsync reads case-insensitively, so it
            // accepts this naming on the next edit.
            var options = new JsonSerializerOptions { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            var json = System.Text.Json.JsonSerializer.Serialize(cbctData, options);
            await File.WriteAllTextAsync(cbctDataFile, json);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(EditResultFileService)}: Could not write {nameof(CbctData)} file ({cbctDataFile}).");
            return false;
        }      
    }

    private delegate bool WorkWithCbctData(CbctData cbctData);

    private bool ApplyEdits(CbctData cbctData, EditCbctRegionsJob editJob)
    {
        #region Check args

        if (cbctData == null)
        {
            _logger.LogWarning($"{nameof(ApplyEdits)}: {nameof(cbctData)} is null");
            return false;
        }
        if (editJob == null)
        {
            _logger.LogWarning($"{nameof(ApplyEdits)}: {nameof(editJob)} is null");
            return false;
        }

        #endregion

        try
        {
            // Handle modified regions
            foreach (var modification in editJob.Data.Modifications)
            {
                if (modification == null)
                {
                    _logger.LogWarning($"{nameof(ApplyEdits)}: {nameof(modification)} was null");
                    continue;
                }

                // Find returns only the first STL whose Region equals Original, so later entries
                // with the same region stay unchanged; Region itself is kept and the edit goes to
                // RegionCorrected.
                var cbctStl = cbctData.Stls.Find(stl => stl.Region == modification.Original);
                if (cbctStl != null)
                {
                    cbctStl.RegionCorrected = modification.New;
                }
            }

            // Handle removed regions
            foreach (var removal in editJob.Data.Removals)
            {
                if (removal == null)
                {
                    _logger.LogWarning($"{nameof(ApplyEdits)}: {nameof(removal)} was null");
                    continue;
                }

                var cbctStl = cbctData.Stls.Find(stl => stl.Region == removal.Region);
                if (cbctStl != null)
                {
                    // A removal is a marker value in RegionCorrected, not a deletion from Stls, so
                    // ApplyReset can undo it.
                    cbctStl.RegionCorrected = "removed";
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"{nameof(ApplyEdits)}: " + ex.Message);
            return false;
        }

        return true;
    }

    private bool ApplyReset(CbctData cbctData)
    {
        if (cbctData == null)
        {
            _logger.LogWarning($"{nameof(ApplyReset)}: {nameof(cbctData)} is null");
            return false;
        }

        foreach (var stl in cbctData.Stls)
        {
            // Clearing RegionCorrected drops every edit and removal marker, which leaves only the
            // original Region values.
            if (stl != null) { stl.RegionCorrected = null; }         
        }

        return true;
    }

    private async Task<CbctData?> ReadCbctDataFileAsync(string cbctDataFile)
    {
        if (cbctDataFile == null)
        {
            _logger.LogWarning($"{nameof(ReadCbctDataFileAsync)}: {nameof(cbctDataFile)} is null");
            return null;
        }

        CbctData? cbctData = null;
        try
        {
            var json = await File.ReadAllTextAsync(cbctDataFile);
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // The method returns null if reading or parsing throws, and also when the file holds
            // JSON null; ModifyCbctData treats null as failure.
            cbctData = System.Text.Json.JsonSerializer.Deserialize<CbctData>(json, options);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(EditResultFileService)}: Could not read {nameof(CbctData)} file ({cbctDataFile}).");
        }
        return cbctData;
    }
}
