using System;
using System.Linq;
using System.Windows;

namespace NewAgentUIWPF
{
    /// <summary>
    /// Asks the customer to accept or decline a technician's request to join. Accept gives
    /// DialogResult true, Decline false.
    /// </summary>
    public partial class JoinDlg : Window
    {
        /// <summary>
        /// details are the request's message lines; the first, the protocol header, is not shown.
        /// </summary>
        public JoinDlg(string[] details, string firstKey, bool applicationTab)
        {
            InitializeComponent();
            DetailsTB.Text = String.Join(Environment.NewLine, details.Skip(1));
            if (firstKey == "JOIN_DLG_APP_SHARING" || applicationTab) //No I18N
            {
                ShareApplicationCB.Visibility = Visibility.Visible;
            }
        }

        public bool CheckForApplicationSharing()
        {
            return ShareApplicationCB.Visibility == Visibility.Visible && ShareApplicationCB.IsChecked == true;
        }

        private void AcceptBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void DeclineBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
