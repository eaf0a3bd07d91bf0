/*
 * ID lookup dialog that mirrors the view model's AttributeType in the embedded attributes editor.
 * A property-changed subscription runs the handler whenever AttributeType changes. The handler
 * either clears the editor's selection or builds a read-only attribute tree rooted at the chosen
 * attribute type's node. It acts only when PropertiesAttributesView's DataContext is a
 * CAEAttributesEditorViewModel.
 */
using Aml.Editor.ViewModels.Dialogs;
using System.ComponentModel;
using System.Windows;
using Aml.Toolkit.ViewModel;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Editor.ViewModels;

namespace Aml.Editor.Views.Dialogs
{
    // <summary>
    // Interaction logic for IDLookupDialog.xaml
    // </summary>
    public partial class IDLookupDialog : DialogWindow
    {

        public IDLookupDialog(IDLookupViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            // PropertyChangedEventManager holds this handler weakly, so the view model does not
            // keep the window alive. The handler runs only on later changes, not for the value set
            // at construction.
            PropertyChangedEventManager.AddHandler(viewModel, SelectionChangeHandler, nameof(viewModel.AttributeType));
        }

        private void SelectionChangeHandler(object? sender, PropertyChangedEventArgs e)
        {
            if(sender is not IDLookupViewModel vm)
                return;

            if(PropertiesAttributesView.DataContext is CAEAttributesEditorViewModel vmi)
            {
                // A null AttributeType clears both the selected object and the tree selection, and
                // leaves the current tree in place.
                if(vm.AttributeType == null)
                {
                    vmi.SelectedObject = null;
                    vmi.SelectNode(null);

                    return;
                }

                var attodel   = new AMLNodeWithClassReference(null, ((IDLookupViewModel)DataContext).AttributeType.Node, false);
                vmi.TreeViewModel = new AMLAttributeTreeViewModel(attodel, MainViewModel.LibTemplate("Attribute"));
                vmi.SelectTreeNode = true;
                vmi.IsEnabled      = false;
                vmi.SelectNode(attodel);
                // Read-only is set after the node is selected, on the freshly created tree.
                vmi.TreeViewModel.IsReadonly = true;
            } 
        } 
    }
}
