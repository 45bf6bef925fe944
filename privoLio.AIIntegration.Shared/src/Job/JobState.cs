namespace privoLio.AIIntegration.Shared.Job;

/// <summary>
/// Defines all possible states of a job instance.
/// </summary>
public enum JobState
{
    /// <summary>
    /// State is undefined.
    /// </summary>
    Undefined,

    /// <summary>
    /// Preparing the job for upload.
    /// </summary>
    Preparing,

    /// <summary>
    /// Ready for upload.
    /// </summary>
    ReadyForUpload,

    /// <summary>
    /// Currently uploading the data to AIS.
    /// </summary>
    Uploading,

    /// <summary>
    /// Data have been successfully uploaded to AIS.
    /// </summary>
    Uploaded,

    /// <summary>
    /// Ready for download.
    /// </summary>
    ReadyForDownload,

    /// <summary>
    /// Currently downloading results from AIS.
    /// </summary>
    Downloading,

    /// <summary>
    /// Processing results have been downloaded and saved.
    /// </summary>
    Completed,

    /// <summary>
    /// Data have been deleted from AIS (either after downloading result or after timeout).
    /// </summary>
    Deleted,

    /// <summary>
    /// An error occurred. Don't try upload/download again.
    /// </summary>
    Errored,

    Processing,
    Converting,
    UploadingJobConfig,
    ExtractingInbox,
    Analysed,
    ResultWaiting,
    UploadingResult,
    UploadFailed,
    CleanupInbox,
    CleanupOutbox,

    /// <summary>
    /// Names the service and the status app use for the steps above; each keeps the value of
    /// the step it stands for.
    /// </summary>
    Created = Preparing,
    Registered = Preparing,
    FileReceived = ReadyForUpload,
    PreProcessed = ReadyForUpload,
    Waiting = ReadyForUpload,
    Queued = ReadyForUpload,
    Sending = Uploading,
    UploadingScans = Uploading,
    Processed = ReadyForDownload,
    DownloadNew = ReadyForDownload,
    DownloadFailed = ReadyForDownload,
    DownloadingResults = ReadyForDownload,
    DownloadCompleted = Completed,
    PostProcessed = Completed,
    Purging = Deleted,
    Error = Errored,
    Fail = Errored
}
