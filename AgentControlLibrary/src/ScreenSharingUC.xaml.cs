/*
 * Collapsible sharing panel using the same row toggling as Annotation: row 0 stays visible while
 * the other rows switch between auto and zero height. A hover rectangle turns white on mouse enter
 * and goes back to light grey on leave.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace AgentControlLibrary
{
	public partial class ScreenSharingUC : UserControl
	{
        public ScreenSharingUC()
		{
			this.InitializeComponent();
		}

        public Boolean isExpanded
        {
            // The state is judged by row 1 only, so the grid needs at least two rows.
            get { return LayoutRoot.RowDefinitions[1].Height == new GridLength(1, GridUnitType.Auto); }
            set
            {
                if (value != isExpanded)
                {
                    if (value)
                    {
                        foreach (RowDefinition row in LayoutRoot.RowDefinitions)
                        {
                            row.Height = new GridLength(1, GridUnitType.Auto);
                        }
                    }
                    else
                    {
                        // Starting at 1 keeps row 0 at its height when the panel is collapsed.
                        for (var i = 1; i < LayoutRoot.RowDefinitions.Count; i++)
                        {
                            LayoutRoot.RowDefinitions[i].Height = new GridLength(0);
                        }
                     }
                }
            }
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void HoveredTechnicianRect_MouseEnter(object sender, MouseEventArgs e)
        {
            HoveredTechnicianRect.Fill = new SolidColorBrush(Colors.White);
        }
        private void HoveredTechnicianRect_MouseLeave(object sender, MouseEventArgs e)
        {
            // This grey (239,239,239) is the colour restored after hovering.
            HoveredTechnicianRect.Fill = new SolidColorBrush(Color.FromRgb(239, 239, 239));
        }

    }
}
