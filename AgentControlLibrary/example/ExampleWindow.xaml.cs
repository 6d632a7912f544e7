using System.Windows;

namespace AgentControlLibrary.Example
{
    /// <summary>
    /// Hosts the library's controls that the dashboard does not host.
    /// </summary>
    public partial class ExampleWindow : Window
    {
        public ExampleWindow()
        {
            InitializeComponent();
        }
    }
}
