/*
 * Base docking pane for property views. Init binds a PropertyEditorViewModel as the data context,
 * titles the pane with the view model's name, registers the pane with it and subscribes to the
 * main view model's DocumentChanged. A document change is queued on the dispatcher at Background
 * priority. By default it then clears the property editor and reinitialises the view model;
 * derived panes may override this, and Select as well. The options menu gains a checkable Reactive
 * item bound to IsReactive.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Infragistics.Themes;
using Infragistics.Windows.DockManager;
using Infragistics.Windows.DockManager.Events;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Base pane for views that show a property editor view model.
    /// </summary>
    public class CAEXPropertiesView : EditorContentPane
    {
        public CAEXPropertiesView()
        {
            RequestBringIntoView += CAEXPropertiesView_RequestBringIntoView;
        }

        /// <summary>
        /// Set only by Init; OnDocumentChanged and the options menu both dereference it, so Init
        /// must run first.
        /// </summary>
        protected ViewModels.EditorViewModels.PropertyEditorViewModel ViewModel
        {
            get;
            set;
        }

        protected virtual void OnDocumentChanged()
        {
            ViewModel.PropertyEditor = null;
            ViewModel.ReInit();
        }

        internal void Init(ViewModels.EditorViewModels.PropertyEditorViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = viewModel;
            TabHeader = viewModel.Name;
            NavigatorTitle = viewModel.Name;
            // Removing the handler before adding it keeps a single subscription even if Init runs
            // again on the same pane.
            ViewModels.MainViewModel.Instance.DocumentChanged -= CAEXDocumentChanged;
            ViewModels.MainViewModel.Instance.DocumentChanged += CAEXDocumentChanged;
            viewModel.PropertyView = this;

            this.UpdateLayout();
        }

        internal virtual void Select(Engine.CAEX.CAEXObject caexObject)
        { }

        private void CAEXDocumentChanged(object sender, Engine.CAEX.CAEXDocument e)
        {
            Dispatcher?.BeginInvoke(DispatcherPriority.Background, new System.Action(OnDocumentChanged));
        }

        private void CAEXPropertiesView_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
        }

        protected override void OnOptionsMenuOpening(PaneOptionsMenuOpeningEventArgs e)
        {
            base.OnOptionsMenuOpening(e);
            // The binding source is the view model current when the menu opens, and a fresh item
            // is added each time the menu opens.
            Binding itemBinding = new Binding(nameof(ViewModels.EditorViewModels.PropertyEditorViewModel.IsReactive)) { Source = ViewModel };
            MenuItem mi;
            e.Items.Add(mi = new MenuItem() { Header = "Reactive", IsCheckable = true });
            mi.SetBinding(MenuItem.IsCheckedProperty, itemBinding);
            // Without an application theme, the item takes the dock manager's menu item style.
            if (ThemeManager.ApplicationTheme == null)
                mi.SetResourceReference(MenuItem.StyleProperty, XamDockManager.MenuItemStyleKey);
        }
    }
}
