/*
 * Version update dialog window that passes its view model to the DialogWindow base and loads its
 * XAML.
 */
using System.Windows;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaktionslogik für VersionUpdateDialog.xaml
    /// </summary>
    public partial class VersionUpdateDialog : DialogWindow
    {
        public VersionUpdateDialog(ViewModels.Dialogs.VersionUpdateViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
