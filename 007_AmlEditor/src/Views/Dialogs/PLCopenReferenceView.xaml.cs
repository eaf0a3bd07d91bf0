/*
 * Code-behind for a user control that only loads its XAML layout and holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for PLCopenReferenceView.xaml
    /// </summary>
    public partial class PLCopenReferenceView : UserControl
    {
        public PLCopenReferenceView()
        {
            InitializeComponent();
        }
    }
}
