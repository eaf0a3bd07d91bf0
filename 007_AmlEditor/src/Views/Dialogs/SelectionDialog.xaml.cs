/*
 * Dialog window for a ListSelectionViewModel, which is handed to the DialogWindow base constructor
 * before the XAML loads.
 */
using Aml.Editor.ViewModels.Dialogs;
using MahApps.Metro.Controls;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectionDialog.xaml.
    /// </summary>
    public partial class SelectionDialog : DialogWindow
    {
        public SelectionDialog(ListSelectionViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
