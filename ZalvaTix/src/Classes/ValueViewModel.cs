/*
 * Wraps a single value of any type for data binding. PropertyChanged is raised for "Value" only
 * when the new value differs under the type's default equality comparer, so assigning an equal
 * value triggers no update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ZalvaTix.Classes
{
    public class ValueViewModel<T> : INotifyPropertyChanged
    {
        private T _value;
        public T Value
        {
            get { return _value; }
            set
            {
                if (!EqualityComparer<T>.Default.Equals(_value, value))
                {
                    _value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
