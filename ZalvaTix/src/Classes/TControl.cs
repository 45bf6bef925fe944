using System;
namespace ZalvaTix.Classes
{
    using Structs;
    using ViewModels;
    using System.Windows;
    /// <summary>
    /// TControl: super-parent for other controls (both win32control 
    /// and virtual control).
    ///  
    /// Fields: name and parent can be passed to constructor for winControl.
    /// </summary>
    public class TControl : ViewModelBase
    {
        /// <summary>
        /// Name of control to be displayed in treeView
        /// This is the only text to be displayed by a winControl.
        /// It's name could be obtained by various ways.
        /// </summary>
        private string name;
        /// <summary>
        /// Index of particular control instance among childs of its parent
        /// It is needed to keep control childrens in same order as in application (which is
        /// dictated by osControl ZOrder) to avoid the re-inserting nodes in TreeView,
        /// which causes the loss of expanding state of nodes and annoying scroll to top.
        /// </summary>
		private int index;
        /// <summary>
        /// Parent control (in zorder sense)
        /// </summary>
		private WinControl parent;
        /// <summary>
        /// Controls area (PixelPerfect representation!)
        /// </summary>
        private double left, top, width, height;
        /// <summary>
        /// Dimensions calculated dimensions relative to nearest sibling 
        /// </summary>
        private double relativeLeft, relativeTop, relativeRight, relativeBottom, 
            relativeWidth, relativeHeight;

        /// <summary>
        /// All four sides start locked; clearing a lock resets the matching relative distance to
        /// zero.
        /// </summary>
        private bool lockLeft = true,
            lockTop = true,
            lockRight = true,
            lockBottom = true;

        private bool enabled,visible,isHighlighted,isObserved,pointerEventsDisabled;
        #region Properties
        /// <summary>
        /// Name of control to be displayed in treeView
        /// This is the only text to be displayed by a winControl
        /// It's name could be obtained by various ways.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }      
               
            }
        }
        /// <summary>
        /// Index of particular control instance among childs of its parent
        /// It is needed to keep control childrens in same order as in application (which is
        /// dictated by osControl ZOrder) to avoid the re-inserting nodes in TreeView,
        /// which causes the loss of expanding state of nodes and annoying scroll to top.
        /// </summary>
		public int Index
        {
            get
            {
                return index;
            }
            set
            {
                if (index != value)
                {
                    index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }
        /// <summary>
        /// Parent control which contains childrens (in zorder sense).
        /// winControl.Parent != null
        /// </summary>
        public WinControl Parent
        {
            get
            {
                return parent;
            }
            set
            {
                               
                // Reassigning the same parent does nothing, so a child is never added twice to one
                // Children collection.
                if (parent != value)
                {
                    // The child is detached from the old parent before being attached to the new
                    // one, so it belongs to at most one Children collection at a time.
                    if (parent != null)
                    {
                        // remove this child from its old parent
                        parent.Children.Remove(this);
                    }
                    // set new parent
                    parent = value;
                    // insert this child into new parent
                    if (parent != null)
                    {
                        parent.Children.Add(this);
                    }
                    NotifyPropertyChanged("Parent");
                }                
            }
        }
        /// <summary>
        /// Control's left position in pixels, relative to virtual display's left-top corner
        /// </summary>
        public double Left
        {
            get
            {
                return left;
            }
            set
            {
                // Right depends on Left, so it is announced too; PositionOrSizeChanged fires only
                // on a real change.
                if (left != value)
                {
                    left = value;
                    NotifyPropertyChanged("Left");
                    NotifyPropertyChanged("Right");
                    PositionOrSizeChanged?.Invoke(this, EventArgs.Empty);
                }                
            }
        }
        /// <summary>
        /// Control's top position in pixels, relative to virtual display's left-top corner
        /// </summary>
        public double Top 
        {
            get
            {
                return top;
            }
            set
            {
                // Bottom depends on Top, so both are announced.
                if (top != value)
                {
                    top = value;
                    NotifyPropertyChanged("Top");
                    NotifyPropertyChanged("Bottom");
                    PositionOrSizeChanged?.Invoke(this, EventArgs.Empty);
                }  
            }
        }
        /// <summary>
        /// Control's width in pixels
        /// </summary>
        public double Width 
        {
            get
            {
                return width;
            }
            set
            {
                // Width changes move Right, so Right is announced as well.
                if (width != value)
                {
                    width = value;
                    NotifyPropertyChanged("Width");
                    NotifyPropertyChanged("Right");
                    PositionOrSizeChanged?.Invoke(this, EventArgs.Empty);
                } 
            }
        }
        /// <summary>
        /// Control's height in pixels
        /// </summary>
        public double Height 
        {
            get
            {
                return height;
            }
            set
            {
                // Height changes move Bottom, so Bottom is announced as well.
                if (height != value)
                {
                    height = value;
                    NotifyPropertyChanged("Height");
                    NotifyPropertyChanged("Bottom");
                    PositionOrSizeChanged?.Invoke(this, EventArgs.Empty);
                } 
            }
        }
        /// <summary>
        /// Control's right position ( = left + width)
        /// </summary>
        public double Right 
        {
            get
            {
                return Left+Width;
            }
        }
        /// <summary>
        /// Control's bottom position ( = top + height)
        /// </summary>
        public double Bottom 
        { 
            get
            {
                return Top+Height;
            }
        }

        /// <summary>
        /// Calculated Left distance between any of parent's childs (or nearest parent,
        /// if any of sibling haven't LockXXXX = true) and this control
        /// </summary>
        public double RelativeLeft
        {
            get
            {
                return relativeLeft;
            }
            set
            {
                if (relativeLeft != value)
                {
                    relativeLeft = value;
                    NotifyPropertyChanged("RelativeLeft");
                }
              
            }
        }
        /// <summary>
        /// Calculated Top distance between any of parent's childs (or nearest parent,
        /// if any of sibling haven't LockXXXX = true) and this control
        /// </summary>
        public double RelativeTop
        {
            get
            {
                return relativeTop;
            }
            set
            {
                if (relativeTop != value)
                {
                    relativeTop = value;
                    NotifyPropertyChanged("RelativeTop");
                }
            }
        }
        /// <summary>
        /// Calculated Right distance between any of parent's childs (or nearest parent,
        /// if any of sibling haven't LockXXXX = true) and this control
        /// </summary>
        public double RelativeRight
        {
            get
            {
                return relativeRight;
            }
            set
            {
                if (relativeRight != value)
                {
                    relativeRight = value;
                    NotifyPropertyChanged("RelativeRight");
                }
              
            }
        }
        /// <summary>
        /// Calculated Bottom distance between any of parent's childs (or nearest parent,
        /// if any of sibling haven't LockXXXX = true) and this control
        /// </summary>
        public double RelativeBottom
        {
            get
            {
                return relativeBottom;
            }
            set
            {
                if (relativeBottom != value)
                {
                    relativeBottom = value;
                    NotifyPropertyChanged("RelativeBottom");
                }
            }
        }
        /// <summary>
        /// Calculated Width difference between any of parent's childs (or nearest parent,
        /// if any of sibling haven't LockXXXX = true) and this control
        /// </summary>
        public double RelativeWidth
        {
            get
            {
                return relativeWidth;
            }
            set
            {
                if (relativeWidth != value)
                {
                    relativeWidth = value;
                    NotifyPropertyChanged("RelativeWidth");
                }
            }
        }
        /// <summary>
        /// Calculated Height difference between any of parent's childs (or nearest parent,
        /// if any of sibling haven't LockXXXX = true) and this control
        /// </summary>
        public double RelativeHeight
        {
            get
            {
                return relativeHeight;
            }
            set
            {
                if (relativeHeight != value)
                {
                    relativeHeight = value;
                    NotifyPropertyChanged("RelativeHeight");
                }
            }
        }
        /// <summary>
        /// Should calculate Left distance relative to any of parent's childs or
        /// nearest parent which have LockXXXX = true
        /// </summary>
        public bool LockLeft
        {
            get
            {
                return lockLeft;
            }
            set
            {
                if (lockLeft != value)
                {
                    lockLeft = value;
                    if (!lockLeft)
                    {
                        // An unlocked side has no relative offset, so the stale value is cleared
                        // before notifying.
                        RelativeLeft = 0;
                    }
                    NotifyPropertyChanged("LockLeft");
                }
              
            }
        }

        /// <summary>
        /// Should calculate Top distance relative to any of parent's childs or
        /// nearest parent which have LockXXXX = true
        /// </summary>
        public bool LockTop
        {
            get
            {
                return lockTop;
            }
            set
            {
                if (lockTop != value)
                {
                    lockTop = value;
                    if (!lockTop)
                    {
                        RelativeTop = 0;
                    }
                    NotifyPropertyChanged("LockTop");
                }   
            }
        }

        /// <summary>
        /// Should calculate Right distance relative to any of parent's childs or
        /// nearest parent which have LockXXXX = true
        /// </summary>
        public bool LockRight
        {
            get
            {
                return lockRight;
            }
            set
            {
                if (lockRight != value)
                {
                    lockRight = value;
                    if (!lockRight)
                    {
                        RelativeRight = 0;
                    }
                    NotifyPropertyChanged("LockRight");
                }  
           
            }
        }
        /// <summary>
        /// Should calculate Bottom distance relative to any of parent's childs or
        /// nearest parent which have LockXXXX = true
        /// </summary>
        public bool LockBottom
        {
            get
            {
                return lockBottom;
            }
            set
            {
                if (lockBottom != value)
                {
                    lockBottom = value;
                    if (!lockBottom)
                    {
                        RelativeBottom = 0;
                    }
                    NotifyPropertyChanged("LockBottom");
                }           
            }
        }

        /// <summary>
        /// Whether it's not disabled (win32control only)
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    NotifyPropertyChanged("Enabled");
                }
            }
        }


        /// <summary>
        /// Whether the control is visible and inside it's parents (win32control only)
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    NotifyPropertyChanged("Visible");
                }
            }
        }

        /// <summary>
        /// Set by user from treeview interaction
        /// indicates that this control should be rectangle highlighted
        /// </summary>
        public bool IsHighlighted
        {
            get
            {
                return isHighlighted;
            }
            set
            {
                if (isHighlighted != value)
                {
                    isHighlighted = value;
                    // Highlighting implies observation; un-highlighting also requests that
                    // observation stop, which a parent may refuse while other children are
                    // observed.
                    IsObserved = value;
                    NotifyPropertyChanged("IsHighlighted");
                }
            }
        }

        /// <summary>
        /// Indicates that this control's state should be updated with some frequency
        /// Should be selected as orange in treeview.
        /// </summary>
        public virtual bool IsObserved
        {
            get
            {
                return isObserved;
            }
            set
            {
                if (isObserved != value)
                {
                    isObserved = value;
                    // Observation propagates upward, so every ancestor of an observed control is
                    // observed too.
                    if (Parent != null)
                    {
                        Parent.IsObserved = isObserved;
                    }
                    NotifyPropertyChanged("IsObserved");
                }
            }
        }

        /// <summary>
        /// Indicates that events will not raise for this control (on winControl only)
        /// </summary>
        public bool PointerEventsDisabled
        {
            get
            {
                return pointerEventsDisabled;
            }
            set
            {
                if (pointerEventsDisabled != value)
                {
                    pointerEventsDisabled = value;
                    NotifyPropertyChanged("PointerEventsDisabled");
                }
            }
        }

        #endregion
        #region Events
        /// <summary>
        /// Indicated that some display property for this control changed.
        /// Subscribed within program.
        /// </summary>
        public event EventHandler PositionOrSizeChanged;
        #endregion

        public TControl()
		{
            // Every control starts named "[unnamed]" so that the tree never shows an empty label.
            Name = "[unnamed]";
            

        }
		/// <summary>
		/// A null or empty name keeps the default placeholder. Index -1 is the default when the
		/// position among siblings is not given.
		/// </summary>
		public TControl(string name, int index = -1):this()
        {
            
            if (!string.IsNullOrEmpty(name))
            {
                Name = name;
            }
            
			Index = index;

		}

		#region Methods

        /// <summary>
        /// Each setter raises PositionOrSizeChanged separately, so one call can raise the event up
        /// to four times.
        /// </summary>
        public void SetRect(RECT rect)
        {
            Left = rect.Left;
            Top = rect.Top;
            Width = rect.Width;
            Height = rect.Height;

        }
	

        /// <summary>
        /// Offsets Left and Top by the relative distances. An explicit RelativeWidth wins;
        /// otherwise width shrinks by RelativeRight. Example: Left 10, RelativeLeft 5, Width 100,
        /// RelativeRight 20 gives x 15 and width 80.
        /// </summary>
        public Rect GetHighlightRect()
        {
            // parent relative dimensions
            double relLeft = Left + RelativeLeft;
            double relTop = Top + RelativeTop;
            // width and height should be calculated until we have both sides: relWidth and relLeft
            double relWidth = (RelativeWidth != 0) ? RelativeWidth : Width-RelativeRight;            
            double relHeight = (RelativeHeight != 0) ? RelativeHeight : Height-RelativeBottom;
            
            // Rect throws on a negative width or height, so a relative right or bottom larger than
            // the size makes this call throw.
            return new Rect(relLeft,relTop,relWidth,relHeight);
        }

		/// <summary>
		/// Gets the toNode of highest level which is toplevell toWindow.
		/// Sometimes winAPI returns such handle as a parent, sometimes not
		/// So, this method finds such a node, which will be a contextual
		/// It returns null if no contextual node is found (e.g. no parents).
		/// If result contextual node isn't a context itself, it stands for
		/// handle of context and shouldn't be inserted.
		/// </summary>
		/// <returns>The context.</returns>
		public WinControl GetContext()
		{
            // Walks up to the root of the parent chain; the root is returned only if the OS
            // reports it as a top-level window.
            WinControl parent = null, cur = Parent;
            while (cur != null)
            {
                parent = cur;
                cur = parent.Parent;
            }

            if (parent != null && !WinApi.IsTopLevelWindow(parent.Handle))
            {
                parent = null;
            }
            return parent;
		}
        #endregion
    }
}
