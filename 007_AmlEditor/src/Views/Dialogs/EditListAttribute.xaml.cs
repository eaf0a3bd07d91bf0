/*
 * Dialog for editing a list attribute: the ListAttributeEditorViewModel goes to the DialogWindow
 * base, and the window only builds its XAML content.
 */
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Toolkit;

namespace Aml.Editor.Views.Dialogs
{
    // <summary>
    // Interaction logic for EditListAttribute.xaml
    // </summary>
    public partial class EditListAttribute : DialogWindow
    {
        public EditListAttribute(ListAttributeEditorViewModel viewModel)
            : base(viewModel)
        {
            this.InitializeComponent();
        }
    }
}
