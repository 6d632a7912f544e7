/*
 * Expander subclass whose static constructor makes WPF look up a default style keyed to
 * FeatureExpander instead of Expander.
 */
using System.Windows;
using System.Windows.Controls;

namespace AgentControlLibrary
{
    public class FeatureExpander : Expander
    {
        static FeatureExpander()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FeatureExpander), new FrameworkPropertyMetadata(typeof(FeatureExpander)));
        }
    }
}
