using System;
using System.ComponentModel;

namespace ZalvaTix.ViewModels
{
    /// <summary>
    /// Base of the bindable classes: raises PropertyChanged for the name given.
    /// </summary>
    [Serializable]
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
