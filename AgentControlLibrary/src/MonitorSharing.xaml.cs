/*
 * Switches between monitor and application sharing. The switch methods set the mode flag, show one
 * image and hide the other while it keeps its layout space. The control also holds an application
 * window handle for callers and passes clicks on the Monitor image on as MonitorClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AgentControlLibrary
{
    /// <summary>
    /// Interaction logic for MonitorSharing.xaml
    /// </summary>
    public partial class MonitorSharing : UserControl
    {
        public event RoutedEventHandler MonitorClicked;

        /// <summary>
        /// This starts in monitor mode. The IsMonitor setter changes only this flag, not which
        /// image is visible.
        /// </summary>
        private Boolean _bMonitor = true;

        public Boolean IsMonitor
        {
            get { return _bMonitor; }
            set { _bMonitor = value; }
        }
        public string MonitorToolTip
        {
            // Reading needs a tooltip already set, since ToString is called on it.
            get { return Monitor.ToolTip.ToString(); }
            set { Monitor.ToolTip = value; }
        }
        public string ApplicationToolTip
        {
            get { return Application.ToolTip.ToString(); }
            set { Application.ToolTip = value; }
        }
        /// <summary>
        /// Stored by SetApplicationWindow and only handed back by GetApplicationWindow.
        /// </summary>
        IntPtr hSharingWnd = IntPtr.Zero;

        public MonitorSharing()
        {
            InitializeComponent();
        }
        public void switchApplicationSharing()
        {
            _bMonitor = false;
            Application.Visibility = System.Windows.Visibility.Visible;
            Monitor.Visibility = System.Windows.Visibility.Hidden;
        }
        public void switchMonitorSharing()
        {
            _bMonitor = true;
            Monitor.Visibility = System.Windows.Visibility.Visible;
            Application.Visibility = System.Windows.Visibility.Hidden;
        }
        public Boolean isMonitorShairng()
        {
            return _bMonitor;
        }
        public void SetApplicationWindow(IntPtr sharingWnd)
        {
            this.hSharingWnd = sharingWnd;
        }
        public IntPtr GetApplicationWindow()
        {
            return hSharingWnd;
        }

        /// <summary>
        /// Raised with this control as the sender, not the clicked image.
        /// </summary>
        private void Monitor_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            if (MonitorClicked != null)
                MonitorClicked(this, e);
        }
        public void changeMonitorIndex(string curMonitorIndex)
        {
            // Null clears the label.
            if(curMonitorIndex != null)
                LMonitorIndex.Content = curMonitorIndex;
            else
                LMonitorIndex.Content = "";
        }
    }
}
