/*
 * Pane listing the main view model's consistency check results. Selecting a result row finds the
 * library that encloses the XML element behind that result. It then asks the matching library view
 * model to select and activate that element.
 */
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Infragistics.Controls.Editors;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.Xml.Extensions;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Interaction logic for ConsistencyCheckResultWindow.xaml
    /// </summary>
    public partial class ConsistencyCheckResultWindow
    {
        public ConsistencyCheckResultWindow()
        {
            InitializeComponent();
            Init(ViewModels.MainViewModel.Instance.ConsistencyCheck);
            Editor.PropertyGrid.SelectedItemChanged += PropertyGrid_SelectedItemChanged;
        }

        private void PropertyGrid_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Anything other than a property row whose value is a ValidationResultElement is
            // ignored.
            if (!(e.NewSelectedItem is PropertyGridPropertyItem prop) || !(prop.Value is ValidationResultElement element)) return;
            // find library
            var lib = element.Element.Ancestors().FirstOrDefault(n => n.IsLibrary());
            if (lib == null) return;
            // The library's local name picks the view model; for example, an element inside an
            // InstanceHierarchy is sent to the InstanceHierarchy view. Any other name selects
            // nothing.
            switch (lib.Name.LocalName)
            {
                case "InterfaceClassLib":
                    ViewModels.MainViewModel.Instance.InterfaceClassLib.SelectAndActivate(element.Element);
                    break;
                case "InstanceHierarchy":
                    ViewModels.MainViewModel.Instance.InstanceHierarchy.SelectAndActivate(element.Element);
                    break;
                case "RoleClassLib":
                    ViewModels.MainViewModel.Instance.RoleClassLib.SelectAndActivate(element.Element);
                    break;
                case "SystemUnitClassLib":
                    ViewModels.MainViewModel.Instance.SystemUnitClassLib.SelectAndActivate(element.Element);
                    break;
                case "AttributeTypeLib":
                    ViewModels.MainViewModel.Instance.AttributeTypeLib.SelectAndActivate(element.Element);
                    break;
            }
        }
    }
}
