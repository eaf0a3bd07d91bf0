// Stand-in for the MahApps.Metro WPF control library (plain stand-in): a combo box for several choices.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MultiSelectionComboBox : ComboBox
    {
    }
}
