/*
 * Dialog that passes a VersionEditViewModel to the DialogWindow base and then builds its
 * XAML-defined content.
 */
using Aml.Editor.ViewModels.Dialogs;

namespace Aml.Editor.Views.Dialogs
{
    // <summary>
    // Interaction logic for EditVersionDialog.xaml
    // </summary>
    public partial class EditVersionDialog : DialogWindow
    {
        public EditVersionDialog(VersionEditViewModel viewModel) : base(viewModel)
        {
            this.InitializeComponent();
        }
    }
}
