using System.Windows;

namespace AgentControlLibrary.Example
{
    public partial class App : Application
    {
    }
}
