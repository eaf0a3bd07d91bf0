/*
 * A dialog for repairing broken internal links. The property grid shows the view model's property
 * editor, and choosing a partner-reference property jumps the main view to the element that value
 * resolves to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Infragistics.Controls.Editors;
using Aml.Engine.CAEX;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Editor.ViewModels.PropertyEditor;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EditBrokenLinks.xaml
    /// </summary>
    public partial class EditBrokenLinks 
    {
        /// <summary>
        /// Kept so that OnClosed can dispose the property editor and drop the reference.
        /// </summary>
        LinkRepairViewModel _vm;

        public EditBrokenLinks(LinkRepairViewModel viewModel) : base(viewModel)
        {
            _vm = viewModel;
            InitializeComponent();

            // The binding is set up in code rather than in the markup, so it must run after
            // InitializeComponent creates the grid.
            Init(viewModel, Editor.PropertyGrid);
            Editor.PropertyGrid.SelectedItemChanged += PropertyGrid_SelectedItemChanged;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

            // The property editor is disposed only after the base close handling has run.
            _vm.PropertyEditor.Dispose();
            _vm = null;
        }

        /// <summary>
        /// The grid's selected object follows the view model's PropertyEditor property, so the grid
        /// shows each new editor when that property changes.
        /// </summary>
        static void Init(LinkRepairViewModel viewModel, XamPropertyGrid propertyGrid)
        {
            var selectedObject =
                new Binding(nameof(viewModel.PropertyEditor))
                {
                    Source = viewModel,
                };
            propertyGrid.SetBinding(XamPropertyGrid.SelectedObjectProperty, selectedObject); 
        }

        /// <summary>
        /// Only string values on grid items that belong to an internal-link editor are handled; any
        /// other selection does nothing.
        /// </summary>
        private void PropertyGrid_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.NewSelectedItem is PropertyGridPropertyItem selectedItem)
            {
                object value = selectedItem.Value;

                if (PropertyEditor.SourceObject(selectedItem) is CAEXInternalLinkEditor linkEditor
                    && value is string id)
                {
                    var link = (InternalLinkType)linkEditor.CAEXObject;
                    // Both the value and the property name must match, so each property selects
                    // only its own partner element or partner interface.
                    if (id == linkEditor.PartnerElementA && selectedItem.PropertyName == "PartnerElementA")
                    {
                        MainViewModel.Instance.Select(link.ASystemUnitClass, false, true, true, true);
                    }
                    if (id == linkEditor.PartnerElementB && selectedItem.PropertyName == "PartnerElementB")
                    {
                        MainViewModel.Instance.Select(link.BSystemUnitClass, false, true, true, true);
                    }
                    if (id == linkEditor.PartnerInterfaceA && selectedItem.PropertyName == "PartnerInterfaceA")
                    {
                        MainViewModel.Instance.Select(link.AInterface, false, true, true, true);
                    }
                    if (id == linkEditor.PartnerInterfaceB && selectedItem.PropertyName == "PartnerInterfaceB")
                    {
                        MainViewModel.Instance.Select(link.BInterface, false, true, true, true);
                    }
                }
            }
        }

    }
}
