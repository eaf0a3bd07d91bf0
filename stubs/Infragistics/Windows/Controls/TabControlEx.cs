// Stand-in for the Infragistics WPF control libraries (plain stand-in): the tab control and tab item of the plug-in manager and the dock panes.
using System.Windows.Controls;

namespace Infragistics.Windows.Controls
{
    public class TabControlEx : TabControl
    {
    }

    public class TabItemEx : TabItem
    {
    }
}
