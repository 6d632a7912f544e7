using System.Windows;

namespace ZenleTix
{
    /// <summary>
    /// The program's start: opens the dashboard, MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
