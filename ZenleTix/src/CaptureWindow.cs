using System.Windows;

namespace agent_ui
{
    /// <summary>
    /// Shown with ShowDialog: makes the hidden window that the magnifier draws into, then closes
    /// itself. The caller closes that window when it is done.
    /// </summary>
    public class CaptureWindow : Window
    {
        private const double OFF_SCREEN = -32000;

        private Window captureHost;

        public CaptureWindow()
        {
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            ShowActivated = false;
            Width = 1;
            Height = 1;
            Left = OFF_SCREEN;
            Top = OFF_SCREEN;
            Loaded += CaptureWindow_Loaded;
        }

        private void CaptureWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Kept off the screen rather than hidden, so that Windows still paints it.
            captureHost = new Window
            {
                Title = "CaptureHost", //No I18N
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                ShowActivated = false,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Width = 1,
                Height = 1,
                Left = OFF_SCREEN,
                Top = OFF_SCREEN
            };
            captureHost.Show();
            Close();
        }

        public Window CaptureWnd()
        {
            return captureHost;
        }
    }
}
