/*
 * Shows the CAEX file editor's properties in a grid and refreshes the grid when that editor's
 * AutomationML container changes. Subscriptions use WPF's weak PropertyChangedEventManager, and
 * the grid keeps its expanded nodes across each rebuild.
 */
using System.ComponentModel;
using System.Linq;
using Infragistics.Controls.Editors;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Interaktionslogik für CAEXFilePropertiesView.xaml
    /// </summary>
    public partial class CAEXFilePropertiesView
    {
        public CAEXFilePropertiesView()
        {
            InitializeComponent();
            Init(ViewModels.MainViewModel.Instance.CAEXFileEditor);
            // A replaced PropertyEditor is reported here, so the handler can attach to the new
            // editor's container.
            PropertyChangedEventManager.AddHandler(ViewModels.MainViewModel.Instance.CAEXFileEditor, AutomationMLContainerChanged, nameof(ViewModels.EditorViewModels.CAEXFileEditorViewModel.PropertyEditor));
            if (ViewModels.MainViewModel.Instance.CAEXFileEditor.Editor != null)
                PropertyChangedEventManager.AddHandler(ViewModels.MainViewModel.Instance.CAEXFileEditor.Editor, AutomationMLContainerChanged, nameof(ViewModels.EditorViewModels.CAEXFileEditorViewModel.Editor.AutomationMLContainer));
        }

        /// <summary>
        /// Left empty so that a document change neither clears nor reinitialises the shared file
        /// editor view model, as the base pane would.
        /// </summary>
        protected override void OnDocumentChanged()
        {
        }

        private void AutomationMLContainerChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ViewModels.EditorViewModels.CAEXFileEditorViewModel vm)
            {
                if (vm.Editor == null) return;
                // The new editor's AutomationMLContainer changes are routed back into this same
                // handler.
                PropertyChangedEventManager.AddHandler(vm.Editor, AutomationMLContainerChanged, nameof(ViewModels.EditorViewModels.CAEXFileEditorViewModel.Editor.AutomationMLContainer));
                return;
            }
            else if (!(sender is ViewModels.PropertyEditor.CAEXFileEditor vm2))
                return;

            // RegenerateProperties rebuilds the items, so the expanded state is captured first and
            // reapplied afterwards.
            var exp = CAEXAttributeView.ExpandedItems(this.Editor.PropertyGrid.Items.ToList());

            {
                Editor.PropertyGrid.RegenerateProperties();
                CAEXAttributeView.ExpandItems(exp, Editor.PropertyGrid.Items.ToList());
            }
        }
    }
}
