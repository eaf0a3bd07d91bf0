/*
 * A dialog for deleting libraries that gives its view model direct access to its progress bar and
 * log viewer.
 */
using System.Windows;
using System.Windows.Controls;
using Aml.Toolkit;
using Aml.Editor.ViewModels.Dialogs;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for DeleteLibraryDialog.xaml
    /// </summary>
    public partial class DeleteLibraryDialog : DialogWindow
    {
        public DeleteLibraryDialog(DeleteLibraryViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            // The view model drives these controls itself, so they must exist, which they do only
            // after InitializeComponent.
            viewModel.ProgressBar = ProgressBar;
            viewModel.LogViewer = LogViewer;
        }
    }
}
