/*
 * Lesson step window that binds to itself, stores the given lesson in the base Lesson property,
 * and passes its Cancel, Back and Next clicks to the matching base handlers with the same event
 * args. Dragging the title bar moves the window.
 */
using ZalvaTix.Classes;
using ZalvaTix.Enums;
using ZalvaTix.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalvaTix.Views
{
    /// <summary>
    /// Interaction logic for WindowStepperA.xaml
    /// </summary>
    public partial class WindowStepperA : StepInfoWindowBase
    {
        public WindowStepperA(Lesson lesson)
        {
            InitializeComponent();

            this.DataContext = this;

            this.Lesson = lesson;
        }


        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            OnButtonCancel(e);
        }
        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            OnButtonBack(e);
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {

            OnButtonNext(e);

        }

        private void BaseWindowGray_TitleBarDrag(object sender, EventArgs e)
        {
            // DragMove needs the left mouse button to be pressed, so it works only while the title
            // bar drag happens during a press.
            DragMove();
        }
    }
}
