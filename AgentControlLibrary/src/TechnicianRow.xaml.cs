/*
 * One technician entry. It shows the name, marks the controller with a pointer image, and offers a
 * context menu whose items raise RevokeControlInvoked or SwapScreenInvoked with the row as sender.
 * The options button shows only while the mouse is over the row. IsController saves the previous
 * state so that RevertControlState can undo one change.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AgentControlLibrary
{
    /// <summary>
    /// Interaction logic for TechnicianRow.xaml
    /// </summary>
    /// 

    public partial class TechnicianRow : UserControl
    {
        /// <summary>
        /// Handlers receive the row itself, so one handler can serve many rows and read
        /// TechnicianID from the sender.
        /// </summary>
        public delegate void TechOptionsEventHandler(TechnicianRow sender);
    
        // Delegate
        public event TechOptionsEventHandler RevokeControlInvoked;
        public event TechOptionsEventHandler SwapScreenInvoked;

        public string TechnicianName
        {
            get { return this.TechNameLbl.Content.ToString(); }
            set { this.TechNameLbl.Content = value; }
        }
        private string _technicianID;
        public string TechnicianID
        {
            get { return _technicianID; }
            set { this._technicianID = value; }
        }

        public string ControlPointerToolTip
        {
            get { return controlpointer.ToolTip.ToString(); }
            set { controlpointer.ToolTip = value; }
        }
        public bool IsController
        {
            get { return this.controlpointer.Visibility == System.Windows.Visibility.Visible; }
            set 
            { 
                // The old state is saved for RevertControlState. Hidden keeps the pointer's space,
                // and Revoke is enabled only for the controller.
                bPrevControlState = this.controlpointer.Visibility == System.Windows.Visibility.Visible;
                this.controlpointer.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                this.RevokeControlMenuItem.IsEnabled = (value);
            }
        }

        public bool IsSwapScreenMenuEnabled
        {
            get { return this.SwapScreenMenuItem.IsEnabled; }
            set { this.SwapScreenMenuItem.IsEnabled = (value); }
        }
        
        /// <summary>
        /// This defaults to false and holds only one step of history.
        /// </summary>
        bool bPrevControlState;

        public TechnicianRow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The menu opens below the clicked element, and the options button is shown until the
        /// mouse leaves the row.
        /// </summary>
        private void Options_Click(object sender, RoutedEventArgs e)
        {
            Options.ContextMenu.IsEnabled = true;
            Options.ContextMenu.PlacementTarget = sender as UIElement;
            Options.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            Options.ContextMenu.IsOpen = true;
            Options.Visibility = System.Windows.Visibility.Visible;
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (SwapScreenInvoked != null)
            {
                SwapScreenInvoked(this);
            }
        }
        private void RevokeControlMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (RevokeControlInvoked != null)
            {
                RevokeControlInvoked(this);
            }
        }
        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Options.Visibility = System.Windows.Visibility.Visible;
        }
        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Options.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// Going through IsController overwrites the saved state, so repeated calls alternate.
        /// After setting true and then false, one revert gives true and a second gives false.
        /// </summary>
        public void RevertControlState()
        {
            IsController = bPrevControlState;
        }

    }
}
