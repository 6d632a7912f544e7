using System.ComponentModel;
using System.Windows;

namespace ZenleTix
{
    /// <summary>
    /// Shows why the connection failed. One object serves the whole session: closing it by hand only
    /// hides it, until isAppClose is set.
    /// </summary>
    public partial class NotifyConnectionFailure : Window
    {
        public event RoutedEventHandler ShowProxyPopUp;
        public event RoutedEventHandler LearnMoreOnConnectionFailure;

        public bool isAppClose = false;

        public NotifyConnectionFailure()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ssl is 1 for an SSL topic: a proxy setting does not mend a failed SSL handshake, so the
        /// proxy button is offered only for the other topics.
        /// </summary>
        public void NotifyConnectionFailureAssign(int ssl, string topic, string message)
        {
            TopicTB.Text = topic;
            MessageTB.Text = message;
            ProxyBtn.Visibility = ssl == 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ProxyBtn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            if (ShowProxyPopUp != null)
                ShowProxyPopUp(this, e);
        }

        private void LearnMoreBtn_Click(object sender, RoutedEventArgs e)
        {
            if (LearnMoreOnConnectionFailure != null)
                LearnMoreOnConnectionFailure(this, e);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!isAppClose)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
