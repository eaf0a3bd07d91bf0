// Stand-in for the Infragistics WPF property grid library (plain stand-in): the category and property items of the property grid.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Infragistics.Controls.Editors
{
    /// <summary>An entry of the property grid, with the property items below it.</summary>
    public abstract class PropertyGridItem : INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _isExpanded;
        private bool _hideFromDisplay;
        private string _displayName;

        protected PropertyGridItem(XamPropertyGrid grid)
        {
            Grid = grid;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Whether the item is the grid's selected item; selecting it deselects the item selected before.</summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                if (value)
                {
                    Grid.SelectItem(this);
                }
                else if (Grid.SelectedItem == this)
                {
                    Grid.SelectItem(null);
                }
            }
        }

        public string DisplayName
        {
            get => _displayName;
            set => Set(ref _displayName, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => Set(ref _isExpanded, value);
        }

        public bool HideFromDisplay
        {
            get => _hideFromDisplay;
            set => Set(ref _hideFromDisplay, value);
        }

        public abstract ObservableCollection<PropertyGridPropertyItem> Children { get; }

        public bool HasChildren => Children.Count > 0;

        internal XamPropertyGrid Grid { get; }

        /// <summary>The object whose property the item shows (read by the editor through reflection).</summary>
        internal abstract object SourceObject { get; }

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>A category of the selected object's properties.</summary>
    public class PropertyGridCategoryItem : PropertyGridItem
    {
        internal PropertyGridCategoryItem(XamPropertyGrid grid, string category, IEnumerable<PropertyGridPropertyItem> properties)
            : base(grid)
        {
            DisplayName = category;
            Children = new ObservableCollection<PropertyGridPropertyItem>(properties);
        }

        public override ObservableCollection<PropertyGridPropertyItem> Children { get; }

        internal override object SourceObject => null;
    }

    /// <summary>What the grid hands a template selector for a property item.</summary>
    public class PropertyGridTemplateSelectorContext
    {
        public PropertyGridPropertyItem PropertyItem { get; }

        /// <summary>The template the grid edits the property with when a selector chooses none.</summary>
        public DataTemplate EditTemplate { get; }
    }

    /// <summary>One property of an object: its name, value, description and, for an expandable value, the value's own properties.</summary>
    public class PropertyGridPropertyItem : PropertyGridItem
    {
        private readonly object _owner;
        private readonly PropertyDescriptor _descriptor;
        private ObservableCollection<PropertyGridPropertyItem> _children;
        private string _description;

        private PropertyGridPropertyItem(XamPropertyGrid grid, object owner, PropertyDescriptor descriptor)
            : base(grid)
        {
            _owner = owner;
            _descriptor = descriptor;
            DisplayName = descriptor.DisplayName;
            _description = descriptor.Description;
        }

        public string PropertyName => _descriptor.Name;

        public Type PropertyType => _descriptor.PropertyType;

        public string Description
        {
            get => _description;
            set => Set(ref _description, value);
        }

        /// <summary>The property's value on its object; setting it writes the property.</summary>
        public object Value
        {
            get => _descriptor.GetValue(_owner);
            set
            {
                _descriptor.SetValue(_owner, value);
                _children = null;
                OnPropertyChanged(nameof(Value));
            }
        }

        public bool CanResetValue => _descriptor.CanResetValue(_owner);

        public bool IsReadOnly => _descriptor.IsReadOnly;

        /// <summary>Whether the item may be expanded although a custom editor shows its value.</summary>
        public bool AllowExpansionWhenUsingCustomEditor { get; set; }

        /// <summary>The properties of the value, when its type converter offers them.</summary>
        public override ObservableCollection<PropertyGridPropertyItem> Children
        {
            get
            {
                if (_children == null)
                {
                    object value = Value;
                    bool expandable = value != null && _descriptor.Converter.GetPropertiesSupported();
                    _children = new ObservableCollection<PropertyGridPropertyItem>(expandable ? ItemsOf(Grid, value) : Enumerable.Empty<PropertyGridPropertyItem>());
                }

                return _children;
            }
        }

        internal override object SourceObject => _owner;

        internal string Category => _descriptor.Category;

        /// <summary>The shown properties of <paramref name="owner"/>, in their sort order.</summary>
        internal static IEnumerable<PropertyGridPropertyItem> ItemsOf(XamPropertyGrid grid, object owner) =>
            TypeDescriptor.GetProperties(owner, new Attribute[] { BrowsableAttribute.Yes })
                .Cast<PropertyDescriptor>()
                .Where(p => grid.IsShown(p.Name))
                .OrderBy(p => (p.Attributes[typeof(PropertySortOrderAttribute)] as PropertySortOrderAttribute)?.Order ?? int.MaxValue)
                .ThenBy(p => p.DisplayName, StringComparer.CurrentCulture)
                .Select(p => new PropertyGridPropertyItem(grid, owner, p))
                .ToList();
    }
}
