/*
 * Split dialog window that hands its SplitDialogViewModel to the DialogWindow base and loads its
 * markup.
 */
using System.Windows;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaktionslogik für SplitDialog.xaml
    /// </summary>
    public partial class SplitDialog : DialogWindow
    {
        public SplitDialog(ViewModels.Dialogs.SplitDialogViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
