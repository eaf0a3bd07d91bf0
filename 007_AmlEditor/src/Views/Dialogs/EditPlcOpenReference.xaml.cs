/*
 * Dialog whose view model is the given PlcOpenReferences object, handed to the DialogWindow base
 * before the XAML content is built.
 */
using Aml.Editor.ViewModels.ExternalDataEditors;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EditPLCReference.xaml
    /// </summary>
    public partial class EditPLCReference : DialogWindow
    {
        public EditPLCReference(PlcOpenReferences plcOpenReferences) : base(plcOpenReferences)
        {
            this.InitializeComponent();
        }
    }
}
