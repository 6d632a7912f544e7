/*
 * Collapsible panel. Row 0 of the grid stays visible, and the other rows switch between auto
 * height and zero height. Clicking the expand image flips that state and swaps the image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AgentControlLibrary
{
	public partial class Annotation : UserControl
	{
		public Annotation()
		{
			this.InitializeComponent();
		}
        public Boolean isExpanded
        {
            // The state is judged by row 1 alone, so the grid needs at least two rows.
            get { return LayoutRoot.RowDefinitions[1].Height == new GridLength(1, GridUnitType.Auto); }
            set
            {
                // Setting the current state again does nothing.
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
                        // Starting at 1 leaves row 0 at its size when the panel is collapsed.
                        for (var i = 1; i < LayoutRoot.RowDefinitions.Count; i++)
                        {
                            LayoutRoot.RowDefinitions[i].Height = new GridLength(0);
                        }
                    }
                }
            }
        }

        private void expand_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The assignment runs the setter and yields the new state, so the first branch runs
            // when the panel has just been expanded.
            if (isExpanded = !isExpanded)
            {
                expand.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/expand.png"));
            }
            else
            {
                expand.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/collapse.png"));
            }
            
        }
	}
}
