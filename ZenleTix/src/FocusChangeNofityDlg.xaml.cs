using System;
using System.Windows;

namespace ZenleTix
{
    /// <summary>
    /// Asks the customer to keep the shared application in the foreground, and can bring it back
    /// there.
    /// </summary>
    public partial class FocusChangeNofityDlg : Window
    {
        private const int SW_RESTORE = 9;

        private readonly IntPtr sharedWindow;

        public FocusChangeNofityDlg(IntPtr sharedWindow)
        {
            InitializeComponent();
            this.sharedWindow = sharedWindow;
        }

        private void BringBackBtn_Click(object sender, RoutedEventArgs e)
        {
            if (NativeMethods.IsIconic(sharedWindow))
                NativeMethods.ShowWindow(sharedWindow, SW_RESTORE);
            NativeMethods.SetForegroundWindow(sharedWindow);
            Close();
        }
    }
}
