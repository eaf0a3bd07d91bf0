/*
 * Conformance-repair dialog that passes its EditValueViewModel to the DialogWindow base and then
 * builds its XAML-defined content.
 */
using Aml.Editor.ViewModels.Publication.Conformance.Repair;

namespace Aml.Editor.Views.Dialogs
{
    // <summary>
    // Interaction logic for EditValueDialog.xaml
    // </summary>
    public partial class EditValueDialog : DialogWindow
    {
        public EditValueDialog(EditValueViewModel viewModel) : base(viewModel)
        {
            this.InitializeComponent();
        }
    }
}
