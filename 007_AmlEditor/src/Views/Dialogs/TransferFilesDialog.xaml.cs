/*
 * Transfer files dialog that loads its XAML, then gives its view model the progress bar and log
 * viewer controls.
 */
using System.Windows;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaktionslogik für TransferFilesDialog.xaml
    /// </summary>
    public partial class TransferFilesDialog : DialogWindow
    {
        public TransferFilesDialog(ViewModels.Dialogs.TransferFilesViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
            // Set only after InitializeComponent, because the named controls exist from then on.
            viewModel.ProgressBar = this.ProgressBar;
            viewModel.LogViewer = this.LogViewer;
        }
    }
}
