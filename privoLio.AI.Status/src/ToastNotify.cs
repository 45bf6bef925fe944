using Microsoft.Toolkit.Uwp.Notifications;

namespace privoLio.AIIntegration.StatusApp
{
    /// <summary>
    /// One toast per job, tagged with the job's id and grouped by its UI state, so the toast of the
    /// previous state can be removed when a new one is sent. Clicking a toast opens the popup (App).
    /// </summary>
    public static class ToastNotify
    {
        public static void Remove(string tag, UIJobState state)
        {
            ToastNotificationManagerCompat.History.Remove(tag, state.ToString());
        }

        public static void SendJobState(Job job)
        {
            string text = job.UIState switch
            {
                UIJobState.Uploading => "is being uploaded.",
                UIJobState.Processing => "is being analysed.",
                UIJobState.Completed => "is completed.",
                UIJobState.Errored => "failed: " + job.ErrorMessage,
                _ => job.StatusString
            };
            new ToastContentBuilder()
                .AddArgument("itemId", job.ItemId)
                .AddText(job.Name)
                .AddText(text)
                .Show(toast =>
                {
                    toast.Tag = job.ItemId.ToString();
                    toast.Group = job.UIState.ToString();
                });
        }
    }
}
