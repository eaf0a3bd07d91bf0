/*
 * Version selection dialog window that passes its view model to the DialogWindow base and loads
 * its XAML layout.
 */
using System.Windows;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaktionslogik für VersionSelectionDialog.xaml
    /// </summary>
    public partial class VersionSelectionDialog : DialogWindow
    {
        public VersionSelectionDialog(ViewModels.Dialogs.VersionSelectionViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
