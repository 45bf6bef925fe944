/*
 * Keeps per-job working files under a data directory split into Inbox and Outbox subfolders, whose
 * paths are rebuilt and created whenever the item options change. Every job path comes from the
 * job's Id: a folder named by the Id, a sibling ".zip", an "_updating" folder in the Inbox, and
 * for an OssJob an ".stl" file inside its Outbox folder. Deletion and cleanup go through
 * DeleteFolder and DeleteFile, which log failures instead of throwing, so callers judge success by
 * checking existence afterwards. Zipping and extracting retry with a one second pause and remove
 * partial output between attempts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using privoLio.AIIntegration.Shared.Job;
using privoLio.ServicesShared;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace privoLio.AIIntegration.Service.Services;

public class IOService : IDisposable
{
    private readonly ILogger<IOService> _logger;
    /// <summary>
    /// Registration returned by OnChange; disposing it stops further ItemOptionsChanged calls.
    /// </summary>
    private readonly IDisposable _itemOptionsChangeListener;

    /// <summary>
    /// Set only by SetWorkingDir, so it can change at runtime after an options reload, and paths
    /// derived earlier may then point at the previous directory.
    /// </summary>
    public string OutboxPath { get; private set; }
    public string InboxPath { get; private set; }

    public IOService(ILogger<IOService> logger,
        IOptionsMonitor<ItemOptions> itemOptions)
    {
        _logger = logger;

        _itemOptionsChangeListener = itemOptions.OnChange(ItemOptionsChanged);

        // Throws if Inbox or Outbox cannot be created, so the service is never constructed without
        // both folders.
        SetWorkingDir(itemOptions.CurrentValue.DataDirectory);
    }

    public bool Delete(JobBase job)
    {
        if (job == null)
        {
            _logger.LogWarning($"IOService.Delete: job was null");
            return false;
        }

        // Both results are stored before combining so the Outbox is still cleaned when the Inbox
        // deletion fails; writing the calls directly around && would skip the second one.
        bool resultInbox = DeleteFromInbox(job);
        bool resultOutbox = DeleteFromOutbox(job);

        return resultInbox && resultOutbox;
    }

    /// <summary>
    /// As a side effect, the folder name in the Inbox will be removed.
    /// </summary>
    public bool DeleteFromInbox(JobBase job)
    {
        if (job == null)
        {
            _logger.LogWarning($"IOService.DeleteFromInbox: job was null");
            return false;
        }

        string folder = Path.Combine(InboxPath, job.Id.ToString());
        string zip = folder + ".zip";

        DeleteFolder(folder);
        DeleteFile(zip);

        // Success is judged by absence, since the delete helpers swallow errors; it is also true
        // when nothing existed.
        return !Directory.Exists(folder) && !File.Exists(zip);
    }

    public bool DeleteFromOutbox(JobBase job)
    {
        if (job == null)
        {
            _logger.LogWarning($"IOService.DeleteFromOutbox: job was null");
            return false;
        }

        string zip = String.Empty;
        string folder = String.Empty;

        // A CbctJob owns an Outbox folder and a ".zip"; an OssJob only a folder, so zip stays
        // empty and counts as absent in the check below.
        if (job is CbctJob)
        {
            folder = Path.Combine(OutboxPath, job.Id.ToString());
            zip = Path.Combine(OutboxPath, $"{job.Id}.zip");

            DeleteFolder(folder);
            DeleteFile(zip);
        }
        else if (job is OssJob)
        {
            folder = Path.Combine(OutboxPath, job.Id.ToString());

            DeleteFolder(folder);
        }
        else
        {
            _logger.LogCritical($"job type ({job.GetType().Name}) not implemented.");
            return false;
        }

        bool noFolder = String.IsNullOrEmpty(folder) || !Directory.Exists(folder);
        bool noZip = String.IsNullOrEmpty(zip) || !File.Exists(zip);

        return noFolder && noZip;
    }

    public void CleanupOutbox(IList<int> itemIdsToKeep)
    {
        // Ids are compared as strings: with 42 kept, "42.zip" stays and "17.zip" is deleted; only
        // the last extension is stripped, so "42.tar.gz" becomes "42.tar" and is deleted.
        List<string> itemIds = itemIdsToKeep.Select(x => x.ToString()).ToList();

        // files
        IEnumerable<string> filesInOutbox = Directory.EnumerateFiles(OutboxPath);

        foreach (string file in filesInOutbox)
        {
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(file);

            if (!itemIds.Contains(fileNameWithoutExt))
            {
                DeleteFile(file);
            }
        }
    }

    public void CleanupInbox(IList<int> itemIdsToKeep)
    {
        List<string> itemIds = itemIdsToKeep.Select(x => x.ToString()).ToList();

        // folders
        IEnumerable<string> foldersInInbox = Directory.EnumerateDirectories(InboxPath);

        // Only directories are enumerated, and each removed folder takes its sibling zip along:
        // with 42 kept, folders "17" and "42_updating" are deleted, the latter because its name is
        // not exactly "42".
        foreach (string folder in foldersInInbox)
        {
            string folderName = Path.GetFileName(folder);

            if (!itemIds.Contains(folderName))
            {
                DeleteFolder(folder);

                // delete also zip file
                string zip = folder + ".zip";
                DeleteFile(zip);
            }
        }
    }

    public void DeleteUpdateFolder(JobBase job)
    {
        string folder = GetUpdateFolderName(job);

        if (Directory.Exists(folder))
        {
            DeleteFolder(folder);
        }
    }

    public bool UploadPackageExists(JobBase job)
    {
        if (job == null) throw new ArgumentNullException(nameof(job));

        // The cast picks the JobBase overload, which checks "{Outbox}/{Id}.zip"; the OssJob branch
        // below picks the overload that checks "{Outbox}/{Id}/{Id}.stl".
        if (job is CbctJob cbctJob)
        {
            return File.Exists(GetOutboxFileName((JobBase)cbctJob));
        }

        if (job is OssJob ossJob)
        {
            return File.Exists(GetOutboxFileName(ossJob));
        }

        _logger.LogCritical($"job type ({job.GetType().Name}) not implemented.");
        return false;
    }

    public bool ResultPackageExists(JobBase job)
    {
        if (job == null) throw new ArgumentNullException(nameof(job));

        // There is no distinction of the result package for Cbct and Oss. They both have the job ID as name and are a .zip
        var targetPath = Path.Combine(InboxPath, $"{job.Id}.zip");
        return File.Exists(targetPath);
    }

    /// <summary>
    /// Deletes recursively; a missing folder is a silent no-op and an empty path only logs a
    /// warning.
    /// </summary>
    public void DeleteFolder(string folderPath)
    {
        if (String.IsNullOrEmpty(folderPath))
        {
            _logger.LogWarning("DeleteFolder: Parameter folderPath was empty.");
            return;
        }

        if (Directory.Exists(folderPath))
        {
            try
            {
                Directory.Delete(folderPath, true);
            }
            catch (Exception e)
            {
                _logger.LogError($"Could not delete folder '{folderPath}'. Error: {e.Message}");
            }
        }
    }

    public void DeleteFile(string filePath)
    {
        if (String.IsNullOrEmpty(filePath))
        {
            _logger.LogWarning("DeleteFile: Parameter filePath was empty.");
            return;
        }

        if (File.Exists(filePath))
        {
            try
            {
                File.Delete(filePath);
            }
            catch (Exception e)
            {
                _logger.LogError($"Could not delete file '{filePath}'. Error: {e.Message}");
            }
        }
    }

    /// <summary>
    /// On a null job the out value is null, but if folder creation fails it still holds the path
    /// while the method returns false.
    /// </summary>
    public bool TryGetTempOutboxFolder(JobBase job, out string tempOutboxFolder)
    {
        tempOutboxFolder = null;

        if (job == null)
        {
            _logger.LogWarning("TryGetTempOutboxFolder: Parameter job was null.");
            return false;
        }

        tempOutboxFolder = GetTempOutboxPath(job);

        return TryCreateFolder(tempOutboxFolder);
    }

    public bool TryGetTempInboxFolder(JobBase job, out string tempInboxFolder)
    {
        tempInboxFolder = null;

        if (job == null)
        {
            _logger.LogWarning("TryGetTempInboxFolder: Parameter job was null.");
            return false;
        }

        tempInboxFolder = GetTempInboxFolder(job);

        return TryCreateFolder(tempInboxFolder);
    }

    /// <summary>
    /// Dereferences job without a check, so a null job throws here.
    /// </summary>
    public string GetTempOutboxPath(JobBase job)
    {
        return Path.Combine(OutboxPath, job.Id.ToString());
    }
    public string GetTempInboxFolder(JobBase job)
    {
        return Path.Combine(InboxPath, job.Id.ToString());
    }

    public string GetUpdateFolderName(JobBase item)
    {
        return GetTempInboxFolder(item) + "_updating";
    }

    public string GetInboxFileName(JobBase job)
    {
        return GetTempInboxFolder(job) + ".zip";
    }

    /// <summary>
    /// Returns a bare file name, not a path, unlike the JobBase overload: 42 gives "42.zip".
    /// </summary>
    public string GetInboxFileName(int jobId)
    {
        return jobId + ".zip";
    }

    public string GetOutboxFileName(JobBase job)
    {
        return GetTempOutboxPath(job) + ".zip";
    }

    public string GetOutboxFileName(OssJob ossJob)
    {
        // For Id 42 this yields "{Outbox}/42/42.stl".
        return Path.Combine(GetTempOutboxPath(ossJob), Convert.ToString(ossJob.Id) + ".stl");
    }

    public async Task<bool> ZipFolderAsync(string folderPath, string zipFileName, int retries = 3)
    {
        bool result = false;

        // A retries value of zero or less makes no attempt and returns false; the delay also
        // follows a failed final attempt, and i is logged zero-based.
        for (var i = 0; i < retries; i++)
        {
            try
            {
                // Passing false keeps the source folder itself out of the archive, so its contents
                // sit at the archive root.
                ZipFile.CreateFromDirectory(folderPath, zipFileName, CompressionLevel.Optimal, false);

                result = true;
                break;
            }
            catch (Exception e)
            {
                _logger.LogError($"Zipping folder failed (attempt: {i}, folder: {folderPath}). Error: {e.Message}");
                // A partial archive would make every further attempt fail.
                DeleteFile(zipFileName);
                await Task.Delay(1000);
            }
        }

        return result;
    }

    public async Task<bool> ExtractToFolderAsync(string sourceFile, string destinationFolder, int retries = 3)
    {
        // Refusing an existing destination means the DeleteFolder in the catch below only removes
        // what this call created.
        if (Directory.Exists(destinationFolder))
        {
            _logger.LogWarning("Destination folder already exists (" + destinationFolder + ").");
            return false;
        }

        bool result = false;

        for (var i = 0; i < retries; i++)
        {
            try
            {
                ZipFile.ExtractToDirectory(sourceFile, destinationFolder);
                result = true;
                break;
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Could not extract Zip file (attempt: {i}).");
                // The destination did not exist before, so what the attempt wrote is removed again.
                DeleteFolder(destinationFolder);
                await Task.Delay(1000);
            }
        }

        return result;
    }

    private bool TryCreateFolder(string path)
    {
        try
        {
            // CreateDirectory succeeds for an existing folder, so an already present folder also
            // yields true.
            Directory.CreateDirectory(path);
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError($"Could not create folder '{path}'. Error: {e.Message}");
        }

        return false;
    }

    private void CreateInOutbox()
    {
        try
        {
            Directory.CreateDirectory(InboxPath);
            Directory.CreateDirectory(OutboxPath);
        }
        catch (Exception e)
        {
            string msg = $"Inbox and/or Outbox could not be created. Error: {e.Message}";
            _logger.LogCritical(msg);
            // SetWorkingDir has already assigned the new paths, so after this throw the properties
            // point at folders that may not exist.
            throw new Exception(msg, e);
        }
    }

    private void SetWorkingDir(string workingDirPath)
    {
        InboxPath = Path.Combine(workingDirPath, "Inbox");
        OutboxPath = Path.Combine(workingDirPath, "Outbox");

        CreateInOutbox();
    }

    /// <summary>
    /// The name argument is ignored; every change recomputes both paths from DataDirectory and
    /// creates the folders.
    /// </summary>
    private void ItemOptionsChanged(ItemOptions options, string name)
    {
        SetWorkingDir(options.DataDirectory);
    }

    private bool _disposed = false;

    public void Dispose()
    {
        Dispose(true);
        // Suppress finalization.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The flag makes repeated calls harmless; only the disposing path touches the listener, since
    /// the finalizer passes false.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _itemOptionsChangeListener.Dispose();
            }

            _disposed = true;
        }
    }

    ~IOService()
    {
        Dispose(false);
    }
}
