/*
 * Shows a window of library tabs bound to the given preview model and, on opening, selects the
 * first tab whose library kind the model reports as present. The tabs are checked in this order:
 * role classes, interface classes, attribute types, system unit classes, instance hierarchies,
 * then external references.
 */
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Toolkit.View;
using System.Windows;
using System.Windows.Controls;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Interaction logic for AMLLibraryPreview.xaml
    /// </summary>
    public partial class AMLLibraryPreview : MahApps.Metro.Controls.MetroWindow
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="AMLLibraryPreview"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public AMLLibraryPreview(AMLLibraryPreviewModel viewModel) 
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the model, and the named tab fields used below are assigned only by
            // InitializeComponent.
            this.DataContext = viewModel;
            this.InitializeComponent();
            // If the model reports none of these kinds, the tab control keeps the selection
            // defined in XAML.
            if (viewModel.HasRoleClasses)
                this.LibrariesTab.SelectedItem = this.RoleClassTab;
            else if (viewModel.HasInterfaceClasses)
                this.LibrariesTab.SelectedItem = this.InterfaceClassTab;
            else if (viewModel.HasAttributeTypes)
                this.LibrariesTab.SelectedItem = this.AttributeTypeTab;
            else if (viewModel.HasSystemUnitClasses)
                this.LibrariesTab.SelectedItem = this.SystemUnitClassTab;
            else if (viewModel.HasInstanceHierarchies)
                this.LibrariesTab.SelectedItem = this.InstanceHierarchyTab;
            else if (viewModel.HasExternalReferences)
                this.LibrariesTab.SelectedItem = this.ExternalsTab;
        }

    }
}
