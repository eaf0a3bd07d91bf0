/*
 * Dialog for changing a version reference. It takes the view model nested in
 * MissingVersionReferenceIssue and passes it to the base constructor.
 */
using Aml.Editor.ViewModels.CAEXEditors;
using static Aml.Editor.ViewModels.Publication.Conformance.Repair.MissingVersionReferenceIssue;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaktionslogik für ChangeVersionReferenceDialog.xaml
    /// </summary>
    public partial class ChangeVersionReferenceDialog
    {
        public ChangeVersionReferenceDialog(ChangeVersionReferenceViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
