using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace ZalvaTix.Classes
{
    using Structs;
    public class WinControl : TControl 
    {
        #region Fields

		/// <summary>
		/// System-wide unique handle for win32API
		/// Could be toNode or toWindow (or any else)
		/// </summary>
		private IntPtr handle = IntPtr.Zero;

        private ObservableCollection<TControl> children = new ObservableCollection<TControl>();

        /// <summary>
        /// This separate backing field hides the base field, so the two observation states are
        /// stored independently.
        /// </summary>
        private bool isObserved;

        #endregion
        #region Properties
        public IntPtr Handle
        {
            get
            {
                return handle;
            }
            set
            {
                if (handle != value)
                {
                    handle = value;
                    NotifyPropertyChanged("Handle");
                }
            }
        }

        /// <summary>
        /// Handle in string representation in hexadecimal look
        /// </summary>
        public string HandleString
        {
            get
            {			
                // Formats the handle as hexadecimal with at least 8 digits; 64-bit values print
                // wider.
                return this.Handle.ToString("X8");
            }
        }

        /// <summary>
        /// A flag for callers; nothing in this class reads it.
        /// </summary>
        public bool ChildsRetreived { get; set; }

        public ObservableCollection<TControl> Children => children;
        /// <summary>
        /// True is any of childrens is Observed
        /// Setting true sets all childrens to true
        /// Setting false sets all childrens to false
        /// </summary>
        public override bool IsObserved
        {
            get
            {
                return isObserved;
            }
            set
            {
               
                if (isObserved != value)
                {
                    // A request to stop is refused while any child is still observed, so the
                    // control stays observed.
                    if (value == false)
                    {
                        isObserved = !CanStopObservation();
                       
                    }
                    else
                    {
                        isObserved = true;
                    
                    }
                    
                    // The resulting state, not the requested value, is pushed to the parent, so
                    // the same rule applies at each level going up.
                    if (Parent != null)
                    {
                        Parent.IsObserved = isObserved;
                    }
                    NotifyPropertyChanged("IsObserved");
                    
                }
               
            }
        }

        #endregion
        #region Constructors
        public WinControl() : base() 
        {

        }

        /// <summary>
        ///  Used in Winhook initialization from WinAPI, since there we have access to handle
        /// </summary>
        public WinControl(IntPtr handle, string name="") : base (name,-1)
        {
            Handle = handle;
        }
        #endregion

        #region Methods
        private bool CanStopObservation()
        {
            bool res = true;
            foreach (TControl child in Children)
            {
                if (child.IsObserved)
                {
                    res = false;
                    break;
                }
            }
            return res;
        }
        #endregion
    }
}
