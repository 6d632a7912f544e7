/*
 * Pause/resume toggle. IsPaused decides which of the Pause and Resume images shows and whether the
 * paused label appears. Clicking either image flips the state and raises PauseClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AgentControlLibrary
{
    /// <summary>
    /// Interaction logic for PauseSharing.xaml
    /// </summary>
    public partial class PauseSharing : UserControl
    {
        public event RoutedEventHandler PauseClicked;

        private Boolean _bPaused = false;

        public Boolean IsPaused
        {
            get { return _bPaused; }
            set 
            {
                // The setter updates the images even when the value is unchanged. Collapsed
                // elements take no layout space, unlike Hidden ones.
                _bPaused = value;
                if(value)
                {
                    Pause.Visibility = System.Windows.Visibility.Collapsed;
                    Resume.Visibility = System.Windows.Visibility.Visible;
                    PauseLabel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    Pause.Visibility = System.Windows.Visibility.Visible;
                    Resume.Visibility = System.Windows.Visibility.Collapsed;
                    PauseLabel.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        
        public string PauseToolTip
        {
            get { return Pause.ToolTip.ToString(); }
            set { Pause.ToolTip = value; }
        }

        public string ResumeToolTip
        {
            get { return Resume.ToolTip.ToString(); }
            set { Resume.ToolTip = value; }
        }

        public string PauseLabelContent
        {
            // Reading needs content already set, as ToString is called on it.
            get { return PauseLabel.Content.ToString(); }
            set { PauseLabel.Content = value; }
        }
        public PauseSharing()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The state changes before the event fires, so handlers can read IsPaused to tell a pause
        /// from a resume, because both images raise the same event.
        /// </summary>
        private void Pause_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            IsPaused = true;
            if (PauseClicked != null)
                PauseClicked(this, e);
        }

        private void Resume_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            IsPaused = false;
            if (PauseClicked != null)
                PauseClicked(this, e);
        }

     }
}
