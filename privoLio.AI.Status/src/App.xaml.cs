/*
 * Runs the status app's startup and shutdown. Startup turns command-line switches into static
 * flags and detects an alpha build from the parent folder name. It then exits early unless a named
 * mutex shows this is the only instance. The first instance sets up the tray icon from application
 * resources and subscribes to toast activations. The "show" menu item and a toast activation both
 * open the same tray popup through OpenPopup. OnExit releases the mutex and disposes the icon,
 * each only if it was created.
 */
using privoLio.AIIntegration.Shared;
using H.NotifyIcon;
using H.NotifyIcon.Core;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;

namespace privoLio.AIIntegration.StatusApp
{
    public partial class App : Application
    {
        /// <summary>
        /// IsAlpha chooses the mutex name in IsFirstInstance and the service type that
        /// PAPIServiceClient looks for when it is constructed, so it is settled before
        /// IsFirstInstance runs.
        /// </summary>
        public static bool IsAlpha { get; private set; } = false;
        public static bool CloseIfNoJobs { get; private set; } = false;
        public static bool VerboseUI { get; private set; } = false;
        public static string ServiceVersion { get; set; } = "unknown";
        /// <summary>
        /// Kept in a static field for the app's lifetime so the named mutex stays owned until
        /// OnExit releases it.
        /// </summary>
        private static Mutex mutex = null;
        private TaskbarIcon tbIcon;
        public TaskbarIcon TaskbarIcon => tbIcon;


        protected override void OnStartup(StartupEventArgs e)
        {
            // Parse command line arguments
            if (e.Args != null && e.Args.Length > 0)
            {
                foreach (string arg in e.Args)
                {
                    // Matching ignores case and unknown arguments are skipped, so "ALPHA" sets
                    // IsAlpha and repeating a switch changes nothing.
                    if (string.Equals(arg, "closeIfNoJobs", StringComparison.OrdinalIgnoreCase))
                        CloseIfNoJobs = true;
                    else if (string.Equals(arg, "alpha", StringComparison.OrdinalIgnoreCase))
                        IsAlpha = true;
                    else if (string.Equals(arg, "verboseUI", StringComparison.OrdinalIgnoreCase))
                        VerboseUI = true;
                }
            }

            if (!IsAlpha)
            {
                // A working directory such as ...\AI-Alpha\bin has the parent name "AI-Alpha",
                // which contains "alpha", so IsAlpha is set even without the switch.
                string parentDir = Directory.GetParent(Directory.GetCurrentDirectory()).Name;
                if (parentDir is not null && parentDir.Contains("alpha", StringComparison.InvariantCultureIgnoreCase))
                    IsAlpha = true;
            }
            // Checked before base.OnStartup, so a second instance calls Shutdown before any tray
            // icon exists, and OnExit then finds both tbIcon and mutex null.
            if (!IsFirstInstance()) return;

            base.OnStartup(e);

            // Get reference to tray icon
            tbIcon = (TaskbarIcon)FindResource("NotifyIcon");
            // ForceCreate shows the icon in the tray even though it was only looked up from
            // resources and not placed in a window.
            tbIcon.ForceCreate();
            tbIcon.NoLeftClickDelay = true;
            tbIcon.ToolTipText = "privoLio AI Status";
            if (VerboseUI)
                tbIcon.IconSource = new BitmapImage(new Uri("pack://application:,,,/privoLio.AI.Status;component/Icons/app_white.ico"));

            // Register toast notification activation callback
            ToastNotificationManagerCompat.OnActivated += ToastNotificationManagerCompat_OnActivated;
        }

        private void ToastNotificationManagerCompat_OnActivated(ToastNotificationActivatedEventArgsCompat e)
        {
            ToastArguments toastArgument = ToastArguments.Parse(e.Argument);

            // Invoke runs OpenPopup on the dispatcher's thread, which the WPF popup and HwndSource
            // calls need.
            if (Application.Current.Dispatcher is not null)
                Application.Current.Dispatcher.Invoke(() =>
                OpenPopup());
        }

        private bool IsFirstInstance()
        {
            // The alpha and regular builds use different mutex names, so one instance of each can
            // run at the same time.
            string mutexName = IsAlpha ? "{18B4C004-7D10-477A-8719-362869EB2E29}" : "{57DF42B6-FF2E-491F-8FC6-B88DD14ED3E6}";
            mutex = new Mutex(true, mutexName, out bool isFirstInstance);
            if (!isFirstInstance)
            {
                // Cleared because this process does not own the mutex; OnExit would otherwise call
                // ReleaseMutex on it.
                mutex = null;
                Current.Shutdown();
            }
            return isFirstInstance;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (mutex is not null)
                mutex.ReleaseMutex();
            if (tbIcon is not null)
                tbIcon.Dispose();

            base.OnExit(e);
        }

        private void MenuItemShow_Click(object sender, RoutedEventArgs e)
        {
            OpenPopup();
        }
        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            Current.Shutdown();
        }

        private void OpenPopup()
        {
            // Get tray location
            var trayLocation = TrayInfo.GetTrayLocation();

            // Sets the placement explicitly because somehow the position jumps from time to time, especially when resizing the window...
            tbIcon.TrayPopupResolved.Placement = PlacementMode.AbsolutePoint;
            tbIcon.TrayPopupResolved.HorizontalOffset = trayLocation.X;
            tbIcon.TrayPopupResolved.VerticalOffset = trayLocation.Y;
            tbIcon.TrayPopupResolved.IsOpen = true;

            // Set focus on window
            nint winHandle = nint.Zero;
            // If the popup has no child or no HwndSource yet, winHandle stays zero and the
            // foreground window is left unchanged.
            if (tbIcon.TrayPopupResolved.Child is not null)
            {
                var hwndSource = (HwndSource)PresentationSource.FromVisual(tbIcon.TrayPopupResolved.Child);
                if (hwndSource is not null)
                    winHandle = hwndSource.Handle;
            }

            if (winHandle != nint.Zero)
                WinApi.SetForegroundWindow(winHandle);
        }

        private void MenuItemVersions_Click(object sender, RoutedEventArgs e)
        {

            // A window with a created handle but never shown acts as the message box owner, and it
            // is closed once the box is dismissed.
            Window win = new();
            new WindowInteropHelper(win).EnsureHandle();
            MessageBox.Show(win, $"Status App version: {Assembly.GetExecutingAssembly().GetName().Version}{Environment.NewLine}Service version: {ServiceVersion}");
            win.Close();
        }
    }
}
