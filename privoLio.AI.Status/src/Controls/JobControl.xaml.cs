/*
 * Code-behind for a job user control that exposes a Delete command as a dependency property, so
 * the XAML hosting the control can bind a command to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace privoLio.AIIntegration.StatusApp.Controls
{
    /// <summary>
    /// Interaction logic for JobControl.xaml
    /// </summary>
    public partial class JobControl : UserControl
    {
        /// <summary>
        /// Registered with a null default, so Delete returns null until a binding or setter
        /// supplies a command.
        /// </summary>
        public static readonly DependencyProperty DeleteProperty = DependencyProperty.Register("Delete", typeof(ICommand), typeof(JobControl), new UIPropertyMetadata(null));

        public JobControl()
        {
            InitializeComponent();
        }

        public ICommand Delete
        {
            get { return (ICommand)GetValue(DeleteProperty); }
            set { SetValue(DeleteProperty, value); }
        }
    }
}
