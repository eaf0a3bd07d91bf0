/*
 * Hosts a library tree in a docked content pane and tracks the pane's view model as the
 * DataContext changes. The pane activates itself when that model raises a change named "Activate".
 * For external-library models it adds a "Rename Alias" entry to the pane's options menu, and that
 * entry opens an alias dialog for the model's external reference.
 */
using Infragistics.Windows.DockManager.Events;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Editor.Views.Dialogs;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Interaction logic for AMLLibraryView.xaml
    /// </summary>
    public partial class AMLLibraryView : EditorContentPane
    {
        private AMLLibraryViewModel _treeViewModel = null;

        public AMLLibraryView()
        {
            InitializeComponent();
            // The handler is attached before the cast so every later DataContext change updates
            // the cached model; the cast only picks up a DataContext already present after
            // InitializeComponent, and that path subscribes nothing.
            this.DataContextChanged += AMLLibraryView_DataContextChanged;
            this._treeViewModel = this.DataContext as AMLLibraryViewModel;
        }

        private void TreeViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Activate")
                this.Activate();
        }

        private void AMLLibraryView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this._treeViewModel = e.NewValue as AMLLibraryViewModel;
            // PropertyChangedEventManager keeps a weak subscription, so the model does not hold
            // this view alive, and the name filter lets only "Activate" notifications reach the
            // handler.
            if(this._treeViewModel != null)
                PropertyChangedEventManager.AddHandler(this._treeViewModel, TreeViewModelPropertyChanged, "Activate");
        }

        protected override void OnOptionsMenuOpening(PaneOptionsMenuOpeningEventArgs args)
        {
            base.OnOptionsMenuOpening(args);

            // access ViewModel to evaluate, if adding an extra item is necessary
            var viewModel = this.DataContext as AMLLibraryViewModel;
            if (viewModel != null && viewModel.IsExternal)
            {
                // create a new item in the context menu
                var aliasItem = new MenuItem { Header = "Rename Alias" };
                // The separator and item are added only for external libraries, so other panes
                // show the unmodified base menu.
                args.Items.Add(new Separator());

                // create an event handler
                aliasItem.Click += RenameAliasItem_Click;

                // add the new item to the context menu after the separator
                args.Items.Add(aliasItem);
            }
        }

        private void RenameAliasItem_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as AMLLibraryViewModel;
            // The model is read again at click time instead of being captured when the menu
            // opened, so the dialog works on the current DataContext; ShowDialog blocks until the
            // alias dialog closes.
            if (viewModel != null && viewModel.IsExternal)
            {
                new EditAliasName(viewModel.ExternalReference).ShowDialog();
            }
        }

    }
}
