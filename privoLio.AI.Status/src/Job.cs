/*
 * Holds one job's display state for data binding. Every property except Created raises
 * PropertyChanged through NotifyPropertyChanged, and only when the new value differs from the
 * stored one, so bound views refresh just on real changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace privoLio.AIIntegration.StatusApp
{
#nullable enable
    public class Job : INotifyPropertyChanged
    {
        private bool verboseUI = false;

        /// <summary>
        /// VerboseUI starts false on each new Job and is independent of App.VerboseUI unless a
        /// caller copies it over.
        /// </summary>
        public bool VerboseUI
        {
            get => verboseUI;
            set
            {
                if (value != verboseUI)
                {
                    verboseUI = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private int itemId;
        public int ItemId
        {
            get => itemId;
            set
            {
                if (itemId != value)
                {
                    itemId = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string name;
        public string Name
        {
            get => name;
            set
            {
                // String != compares contents, so assigning an equal string held in another
                // instance raises no event.
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string statusString;
        public string StatusString
        {
            get => statusString;
            set
            {
                if (statusString != value)
                {
                    statusString = value;
                    NotifyPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Created is a plain auto-property that raises no change event, so bindings see a new
        /// value only when they read it again.
        /// </summary>
        public DateTime Created { get; set; }

        string createdString;
        public string CreatedString
        {
            get => createdString;
            set
            {
                if (createdString != value)
                {
                    createdString = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string remainingTimeString;
        public string RemainingTimeString
        {
            get => remainingTimeString;
            set
            {
                if (remainingTimeString != value)
                {
                    remainingTimeString = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private double completionPercentage = 0.0;
        public double CompletionPercentage
        {
            get => completionPercentage;
            set
            {
                // Double != is true for NaN against NaN, so assigning NaN again still raises
                // PropertyChanged each time.
                if (completionPercentage != value)
                {
                    completionPercentage = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private UIJobState uiState;
        public UIJobState UIState
        {
            get => uiState;
            set
            {
                if (uiState != value)
                {
                    uiState = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string errorCode;
        public string ErrorCode
        {
            get => errorCode;
            set
            {
                if (errorCode != value)
                {
                    errorCode = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                if (errorMessage != value)
                {
                    errorMessage = value;
                    NotifyPropertyChanged();
                }
            }
        }


        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling setter's name, e.g. "ErrorCode" from the ErrorCode
        /// setter, matching the bound property path.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
#nullable disable
}
