/*
 * Dialog that passes its progress bar and log viewer controls to the calculation view model, so
 * the view model can drive them directly.
 */
using System.Windows;
using System.Windows.Controls;
using Aml.Editor.PluginManager;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Dialogs;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for LibraryBaseCalculationDialog.xaml
    /// </summary>
    public partial class LibraryBaseCalculationDialog : DialogWindow
    {
        public LibraryBaseCalculationDialog(LibraryBaseCalculatonViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
            // Assigned after InitializeComponent because the named controls exist only once the
            // XAML has been loaded.
            viewModel.ProgressBar = ProgressBar;
            viewModel.LogViewer = LogViewer;
        }
    }
}
