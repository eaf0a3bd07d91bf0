// Stand-in for the Infragistics WPF property grid library (plain stand-in): the category and property items of the property grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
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

    /// <summary>A category of the selected object's properties; it starts expanded.</summary>
    public class PropertyGridCategoryItem : PropertyGridItem
    {
        internal PropertyGridCategoryItem(XamPropertyGrid grid, string category, IEnumerable<PropertyGridPropertyItem> properties)
            : base(grid)
        {
            DisplayName = category;
            IsExpanded = true;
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

    /// <summary>
    /// One property of an object: its name, value, description and, for a value that is not written as text, the value's
    /// own properties (a list's: one per entry). The item reads its value again when its object reports the property
    /// changed, and its children each time it is expanded.
    /// </summary>
    public class PropertyGridPropertyItem : PropertyGridItem
    {
        private readonly object _owner;
        private readonly PropertyDescriptor _descriptor;
        private readonly PropertyGridPropertyItem _parent;
        private ObservableCollection<PropertyGridPropertyItem> _children;
        private string _description;

        private PropertyGridPropertyItem(XamPropertyGrid grid, object owner, PropertyDescriptor descriptor, PropertyGridPropertyItem parent)
            : base(grid)
        {
            _owner = owner;
            _descriptor = descriptor;
            _parent = parent;
            DisplayName = descriptor.DisplayName;
            _description = descriptor.Description;
            if (owner is INotifyPropertyChanged source)
            {
                PropertyChangedEventManager.AddHandler(source, (_, _) => ValueChanged(), descriptor.Name);
            }

            PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(IsExpanded) && IsExpanded)
                {
                    _children = null;
                }
            };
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
                ValueChanged();
            }
        }

        public bool CanResetValue => _descriptor.CanResetValue(_owner);

        public bool IsReadOnly => _descriptor.IsReadOnly;

        /// <summary>Whether the item may be expanded although a custom editor shows its value.</summary>
        public bool AllowExpansionWhenUsingCustomEditor { get; set; }

        /// <summary>
        /// The properties of the value when its type converter does not read it from text, unless the value is the object
        /// of this item or of one above it (so a value that holds itself ends there).
        /// </summary>
        public override ObservableCollection<PropertyGridPropertyItem> Children
        {
            get
            {
                if (_children == null)
                {
                    object value = Value;
                    bool expandable = value != null && !TypeDescriptor.GetConverter(value).CanConvertFrom(typeof(string)) && !IsOwnerHere(value);
                    _children = new ObservableCollection<PropertyGridPropertyItem>(expandable ? ItemsOf(Grid, value, this) : Enumerable.Empty<PropertyGridPropertyItem>());
                }

                return _children;
            }
        }

        internal override object SourceObject => _owner;

        internal string Category => _descriptor.Category;

        /// <summary>The converter that shows the value as text and reads it back.</summary>
        internal TypeConverter Converter => _descriptor.Converter;

        /// <summary>The shown properties of <paramref name="owner"/>, in their sort order; of a list without its own descriptor, its entries in order.</summary>
        internal static IEnumerable<PropertyGridPropertyItem> ItemsOf(XamPropertyGrid grid, object owner, PropertyGridPropertyItem parent) =>
            (owner is IList list and not ICustomTypeDescriptor
                ? Enumerable.Range(0, list.Count).Select(i => (PropertyDescriptor)new EntryDescriptor(list, i))
                : TypeDescriptor.GetProperties(owner, new Attribute[] { BrowsableAttribute.Yes })
                    .Cast<PropertyDescriptor>()
                    .Where(p => grid.IsShown(p.Name))
                    .OrderBy(p => (p.Attributes[typeof(PropertySortOrderAttribute)] as PropertySortOrderAttribute)?.Order ?? int.MaxValue)
                    .ThenBy(p => p.DisplayName, StringComparer.CurrentCulture))
                .Select(p => new PropertyGridPropertyItem(grid, owner, p, parent))
                .ToList();

        /// <summary>Resets the property through its descriptor, unless a CommandExecuting handler cancels the reset.</summary>
        internal void ResetValue()
        {
            if (Grid.Allows(PropertyGridCommandType.ResetProperty))
            {
                _descriptor.ResetValue(_owner);
                ValueChanged();
            }
        }

        private void ValueChanged()
        {
            _children = null;
            OnPropertyChanged(nameof(Value));
        }

        private bool IsOwnerHere(object value)
        {
            for (var item = this; item != null; item = item._parent)
            {
                if (ReferenceEquals(item._owner, value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>The entry at an index of a list, as a property of the list named by the index.</summary>
        private sealed class EntryDescriptor : PropertyDescriptor
        {
            private readonly IList _list;
            private readonly int _index;

            public EntryDescriptor(IList list, int index)
                : base(index.ToString(CultureInfo.InvariantCulture), null)
            {
                _list = list;
                _index = index;
            }

            public override string DisplayName => "[" + Name + "]";

            public override Type ComponentType => _list.GetType();

            public override bool IsReadOnly => _list.IsReadOnly;

            public override Type PropertyType => GetValue(_list)?.GetType() ?? typeof(object);

            public override bool CanResetValue(object component) => false;

            public override object GetValue(object component) => _index < _list.Count ? _list[_index] : null;

            /// <summary>An entry has no default to go back to (CanResetValue is false), so nothing is reset.</summary>
            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value) => _list[_index] = value;

            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}
