/*
 * Code-behind for a dialog that hands its DialogViewModel to the DialogWindow base and then builds
 * its XAML-defined content.
 */
using System.Windows;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.TreeViewModels;

namespace Aml.Editor.Views.Dialogs
{
    // <summary>
    // Interaction logic for EditFacet.xaml
    // </summary>
    public partial class EditFacet : DialogWindow
    {
        public EditFacet(DialogViewModel viewModel) : base(viewModel)
        {
            this.InitializeComponent();
        }
    }
}
