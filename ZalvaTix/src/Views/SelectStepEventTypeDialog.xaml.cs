/*
 * Dialog for picking a lesson step event type. The constructor fills EventItems with one entry per
 * enum value and makes the window its own binding source. The combo box handler stores the chosen
 * value in SelectedType, and the button closes the dialog with a true result. Callers read
 * SelectedType once ShowDialog returns true.
 */
using ZalvaTix.Classes;
using ZalvaTix.Enums;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Controls.Primitives;

using System.Windows;
using System.Windows.Controls;

namespace ZalvaTix.Views {
    /// <summary>
    /// Interaction logic for SelectStepEventTypeDialog.xaml
    /// </summary>
    public partial class SelectStepEventTypeDialog : Window
    {
        public ObservableCollection<StepEventItem> EventItems { get; } = new ObservableCollection<StepEventItem>();
        public SelectStepEventTypeDialog()
        {
            InitializeComponent();

            // jam enum vals into combobox
            foreach (LessonStepEventType eventType in Enum.GetValues(typeof(LessonStepEventType)))
            {
                // Description is the enum member's name from ToString, so each entry shows its
                // identifier text beside its Type value.
                EventItems.Add(new StepEventItem { Description = eventType.ToString(), Type = eventType });
            }

            // With the window as its own DataContext, bindings in the markup resolve against this
            // instance, for example to EventItems.
            this.DataContext = this;

        }
        /// <summary>
        /// Keeps the enum's default (zero) value until a selection change supplies a value of this
        /// type.
        /// </summary>
        public LessonStepEventType SelectedType { get; private set; }
   
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;

            if (comboBox != null)
            {
                object selectedValue = comboBox.SelectedValue;
                // A null SelectedValue, or one of another type, leaves SelectedType at its
                // previous value instead of failing the cast.
                if (selectedValue is LessonStepEventType)
                {
                    SelectedType = (LessonStepEventType)selectedValue;
                }

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }
    }

    public class StepEventItem
    {
        public LessonStepEventType Type { get; set; }
        public string Description { get; set; }
    }

}
