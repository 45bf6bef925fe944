namespace privoLio.AIIntegration.StatusApp
{
    /// <summary>
    /// The steps of a job as the app shows them; Unknown until the first state arrives.
    /// </summary>
    public enum UIJobState
    {
        Unknown,
        Uploading,
        Processing,
        Downloading,
        Completed,
        Deleted,
        Errored
    }
}
