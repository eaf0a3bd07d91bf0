// Stand-in for the Infragistics WPF property grid library (plain stand-in): the parts the property grid's template is built from.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Editors.Primitives
{
    /// <summary>The row that shows one property item.</summary>
    public class PropertyGridPropertyItemView : Control
    {
        public static readonly DependencyProperty PropertyItemProperty =
            DependencyProperty.Register(nameof(PropertyItem), typeof(PropertyGridPropertyItem), typeof(PropertyGridPropertyItemView));

        public static readonly DependencyProperty PropertyGridProperty =
            DependencyProperty.Register(nameof(PropertyGrid), typeof(XamPropertyGrid), typeof(PropertyGridPropertyItemView));

        public PropertyGridPropertyItem PropertyItem
        {
            get => (PropertyGridPropertyItem)GetValue(PropertyItemProperty);
            set => SetValue(PropertyItemProperty, value);
        }

        public XamPropertyGrid PropertyGrid
        {
            get => (XamPropertyGrid)GetValue(PropertyGridProperty);
            set => SetValue(PropertyGridProperty, value);
        }
    }

    /// <summary>The area below the grid that shows the description of the selected property.</summary>
    public class PropertyGridDescriptionAreaControl : Control, INotifyPropertyChanged
    {
        private string _selectedPropertyDescription;

        public event PropertyChangedEventHandler PropertyChanged;

        public string SelectedPropertyDescription
        {
            get => _selectedPropertyDescription;
            set
            {
                if (_selectedPropertyDescription == value)
                {
                    return;
                }

                _selectedPropertyDescription = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedPropertyDescription)));
            }
        }
    }
}
