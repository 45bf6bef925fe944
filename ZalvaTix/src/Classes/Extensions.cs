using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ZalvaTix.Classes
{   
    public static class Extensions
    {
        /// <summary>
        /// The search starts at the parent, so the child itself is never returned. The result is
        /// null when no visual ancestor has type T.
        /// </summary>
        public static T FindParentOfType<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child;
            do
            {
                parent = VisualTreeHelper.GetParent(parent);
                T typedParent = parent as T;
                if (typedParent != null)
                {
                    return typedParent;
                }
            }
            while (parent != null);

            return null;
        }

        /// <summary>
        ///  AddRange method for ObservableCollection. Adds range of elements of
        ///  type T to observableCollection. Elemenets from range should be inserted
        ///  alltogether. AddRange(this..) syntax is for using it as extension.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, ObservableCollection<T> range)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            // Adds the items one at a time, so subscribers get one CollectionChanged per item
            // rather than a single batch event.
            foreach (T item in range)
            {
                collection.Add(item);
            }

        }
    }

}
