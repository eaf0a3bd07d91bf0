// Stand-in for the MahApps.Metro WPF control library (plain stand-in): a button with a list to choose from.
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A selector: the views read SelectedItem, SelectedIndex and SelectedValue and handle SelectionChanged.
    /// </summary>
    public class SplitButton : Selector
    {
    }
}
