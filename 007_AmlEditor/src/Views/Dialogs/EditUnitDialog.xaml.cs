/*
 * Conformance-repair dialog driven by an EditValueViewModel, the same view model type that
 * EditValueDialog accepts, passed to the DialogWindow base.
 */
using Aml.Editor.ViewModels.Publication.Conformance.Repair;

namespace Aml.Editor.Views.Dialogs
{
    // <summary>
    // Interaction logic for EditUnitDialog.xaml
    // </summary>
    public partial class EditUnitDialog : DialogWindow
    {
        public EditUnitDialog(EditValueViewModel viewModel) : base(viewModel)
        {
            this.InitializeComponent();
        }
    }
}
