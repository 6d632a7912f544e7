using System;
using System.Windows;

namespace ZenleTix
{
    /// <summary>
    /// Tells the customer that the session has ended: with whom, for how long, which session and,
    /// when given, why.
    /// </summary>
    public partial class NotifyExit : Window
    {
        /// <summary>
        /// kind is the exit dialog's variant; the dashboard shows only the plain one, 0.
        /// </summary>
        public NotifyExit(int kind, string technicianName, TimeSpan duration, string sessionKey)
        {
            InitializeComponent();
            TechnicianLbl.Content = technicianName ?? "";
            DurationLbl.Content = duration.ToString(@"hh\:mm\:ss"); //No I18N
            SessionKeyLbl.Content = sessionKey ?? "";
        }

        public NotifyExit(int kind, string technicianName, TimeSpan duration, string sessionKey, string reason)
            : this(kind, technicianName, duration, sessionKey)
        {
            if (!String.IsNullOrEmpty(reason))
            {
                ReasonTB.Text = reason;
                ReasonTitleLbl.Visibility = Visibility.Visible;
                ReasonTB.Visibility = Visibility.Visible;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
