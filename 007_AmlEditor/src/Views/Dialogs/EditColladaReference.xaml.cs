/*
 * A dialog for editing an external data reference that has a MIME type, bound to the given editor
 * view model.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Aml.Editor.ViewModels.ExternalDataEditors;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EditColladaReference.xaml
    /// </summary>
    public partial class EditColladaReference : DialogWindow
    {
        /// <summary>
        /// The editor is passed on as the dialog's view model, which sets it as DataContext and
        /// owns the window under the main view.
        /// </summary>
        public EditColladaReference(ExternalDataWithMimeTypeEditorViewModel externalReferenceEditor)
            : base(externalReferenceEditor)
        {
            InitializeComponent();
        }
    }
}
