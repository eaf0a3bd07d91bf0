/*
 * Constructs the dialog with a SplitDialogViewModel that the constructor hands to the base
 * constructor before the XAML content is built.
 */
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Dialogs;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaktionslogik für AMLExternalDialog.xaml
    /// </summary>
    public partial class AMLExternalDialog
    {
        /// <summary>
        /// The view model goes to the base constructor before InitializeComponent runs.
        /// </summary>
        public AMLExternalDialog(SplitDialogViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
