/*
 * Drives the status popup by polling a service client every ten seconds and mirroring its job list
 * into the observable Jobs collection that the UI binds to. Each tick sets the Disconnected flag,
 * records the service version, drops jobs the service no longer reports, adds new ones, refreshes
 * the rest, maps service states to UI states and re-sorts by creation time. Changes of UI state
 * that matter raise toasts through ToastNotify. Deletion goes through a typed RelayCommand that
 * hands the bound Job to the service client.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;

namespace privoLio.AIIntegration.StatusApp
{
    public class PopupViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        private bool disconnected;

        public bool Disconnected
        {
            get { return disconnected; }

            set
            {
                // PropertyChanged is raised only on a real change, so bindings are not refreshed
                // on every tick while the connection state holds steady.
                if (disconnected != value)
                {
                    disconnected = value;
                    NotifyPropertyChanged("Disconnected");
                }
            }
        }

        private string title;
        public string Title
        {
            get => title;
            set
            {
                if (title != value)
                {
                    title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        public ICommand DeleteItemCommand { get; private set; }
        public ObservableCollection<Job> Jobs { get; set; } = new ObservableCollection<Job>();

        private readonly PAPIServiceClient papiClient;
        private readonly DispatcherTimer statusCheck;
        /// <summary>
        /// The DispatcherTimer raises Tick on the dispatcher of the thread that built the view
        /// model, so Jobs is changed on that thread.
        /// </summary>
        private readonly TimeSpan statusCheckInterval = TimeSpan.FromSeconds(10);

        public PopupViewModel()
        {
            papiClient = new PAPIServiceClient(null);
            statusCheck = new DispatcherTimer(DispatcherPriority.Normal);
            statusCheck.Interval = statusCheckInterval;
            statusCheck.Tick += StatusCheck_Tick;
            statusCheck.Start();

            DeleteItemCommand = new RelayCommand<Job>(DeleteItem);
            Title = "privoLio AI Status" + (App.IsAlpha ? " ALPHA" : "");
            // Runs one check at once rather than waiting for the first ten-second interval, so the
            // popup fills straight away.
            StatusCheck_Tick(this, EventArgs.Empty);
        }

        /// <summary>
        /// async void, so the command returns before the delete completes; the job leaves the list
        /// only on a later tick, once the service stops reporting it.
        /// </summary>
        private async void DeleteItem(Job job)
        {
            await papiClient.DeleteJob(job.ItemId);
        }

        private async void StatusCheck_Tick(object? sender, EventArgs e)
        {
            // While disconnected, the tick only sets this flag and leaves Jobs as it was.
            Disconnected = !papiClient.Connected;

            if (!Disconnected)
            {
                // A null version response, or a null Version inside it, is shown as "unknown".
                App.ServiceVersion = (await papiClient.GetVersion())?.Version ?? "unknown";
                var jobList = await papiClient.GetJobList();

                // A null list leaves Jobs untouched, while an empty list removes every job.
                if (jobList != null)
                {
                    // With CloseIfNoJobs set, an empty job list asks the application to shut down.
                    if (App.CloseIfNoJobs && jobList.Count == 0)
                    {
                        System.Windows.Application.Current.Shutdown();
                    }

                    // Remove any jobs that are no longer in the list from the service
                    List<Job> removeJobs = new List<Job>();
                    // UI jobs are matched by ItemId against the service job's Id; on every tick a
                    // matched job gets fresh fields, and its progress is reset to 0 and its
                    // remaining time to empty.
                    foreach (Job job in Jobs)
                    {
                        var serviceJob = jobList.FirstOrDefault(j => j.Id == job.ItemId);
                        if (serviceJob != null)
                        {
                            job.Created = serviceJob.Created;
                            job.CreatedString = serviceJob.Created.ToString("g");
                            job.StatusString = serviceJob.State.ToString();
                            job.ErrorCode = serviceJob.ErrorCode;
                            job.ErrorMessage = serviceJob.ErrorMessage;
                            job.CompletionPercentage = 0;
                            job.RemainingTimeString = "";
                        }
                        else
                        {
                            removeJobs.Add(job);
                        }
                    }

                    // Removals are gathered first and applied after the loop, because removing
                    // from an ObservableCollection while enumerating it throws.
                    foreach (Job job in removeJobs)
                    {
                        Jobs.Remove(job);
                    }

                    // Add / update status of jobs reported by the service
                    foreach (var job in jobList)
                    {
                        // Jobs refreshed in the first loop are found again here, so SetJobStatus
                        // runs for every reported job, new or existing.
                        var uiJob = Jobs.FirstOrDefault(j => j.ItemId == job.Id);
                        if (uiJob == null)
                        {
                            // VerboseUI is copied from App only when the job is created.
                            uiJob = new Job
                            {
                                ItemId = job.Id,
                                Name = job.Name,
                                Created = job.Created,
                                CreatedString = job.Created.ToString("g"),
                                StatusString = job.State.ToString(),
                                ErrorCode = job.ErrorCode,
                                ErrorMessage = job.ErrorMessage,
                                CompletionPercentage = 0,
                                RemainingTimeString = "",
                                VerboseUI = App.VerboseUI
                            };
                            Jobs.Add(uiJob);
                        }
                        SetJobStatus(uiJob, job.State);
                    }

                    Jobs.SortDesc(x => x.Created);
                }
            }
        }

        /// <summary>
        /// Maps the service state to a UI state; states not listed leave UIState as it was. A toast
        /// is considered only when the UI state actually changed.
        /// </summary>
        private void SetJobStatus(Job job, Shared.Job.JobState state)
        {
            var previousUIState = job.UIState;
            switch (state)
            {
                case Shared.Job.JobState.Queued:
                case Shared.Job.JobState.UploadingScans:
                case Shared.Job.JobState.UploadingJobConfig:
                    job.UIState = UIJobState.Uploading;
                    break;

                case Shared.Job.JobState.Processing:
                    job.UIState = UIJobState.Processing;
                    // Processing replaces the state-name text set by the caller; the other states
                    // keep the enum name.
                    job.StatusString = "Processing...";
                    break;

                case Shared.Job.JobState.Downloading:
                case Shared.Job.JobState.DownloadingResults:
                    job.UIState = UIJobState.Downloading;
                    break;

                case Shared.Job.JobState.Completed:
                    job.UIState = UIJobState.Completed;
                    break;

                case Shared.Job.JobState.Purging:
                    job.UIState = UIJobState.Deleted;
                    break;

                case Shared.Job.JobState.Errored:
                    job.UIState = UIJobState.Errored;
                    break;
            }

            if (job.UIState != previousUIState)
            {
                // Notify changes as toast
                bool notify = false;
                switch (job.UIState)
                {
                    // Entering Uploading or Processing always raises a toast; Downloading and
                    // Deleted fall to the default and never do.
                    case UIJobState.Uploading:
                    case UIJobState.Processing:
                        notify = true;
                        break;

                    case UIJobState.Completed:
                    case UIJobState.Errored:
                        // A job whose previous state is Unknown, such as one first seen already
                        // finished, goes to Completed or Errored without a toast.
                        if (previousUIState != UIJobState.Unknown)
                        {
                            // The previous state is overwritten, so the toast removed is always
                            // the Processing one; for example Downloading to Completed removes the
                            // Processing toast, not a Downloading one.
                            previousUIState = UIJobState.Processing;
                            notify = true;
                        }
                        break;

                    default:
                        break;
                }

                if (notify)
                {
                    // Removes the earlier toast for this job, keyed by ItemId and previous state,
                    // before sending the toast for the new state.
                    ToastNotify.Remove(job.ItemId.ToString(), previousUIState);
                    ToastNotify.SendJobState(job);
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given; the setters above
        /// pass their names explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Unhooks the tick handler and stops the timer when the view model is finalized.
        /// </summary>
        ~PopupViewModel()
        {
            if (statusCheck != null)
            {
                statusCheck.Tick -= StatusCheck_Tick;
                statusCheck.Stop();
            }
        }
    }

    /// <summary>
    /// Generic RelayCommand which can pass a strongly typed parameter to the handler method / lambda callback.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // execute is required; canExecute may be null.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        #region ICommand Members

        /// <summary>
        /// A null predicate makes the command always executable; otherwise the parameter is cast to
        /// T, so a non-null parameter of another type throws InvalidCastException.
        /// </summary>
        public bool CanExecute(object? parameter)
        {
            return (_canExecute == null) || _canExecute((T)parameter!);
        }

        public event EventHandler? CanExecuteChanged
        {
            // Handlers go to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its
            // own input and focus changes; this class never raises the event itself.
            add
            {
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object? parameter)
        {
            // The same cast to T as in CanExecute; the bound parameter is passed straight to the
            // handler.
            _execute((T)parameter!);
        }

        #endregion ICommand Members
    }
}
