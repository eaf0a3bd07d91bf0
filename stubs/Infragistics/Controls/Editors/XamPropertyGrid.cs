// Stand-in for the Infragistics WPF property grid library (plain stand-in): the grid of the selected object's properties.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Infragistics.Controls.Editors.Primitives;
using Infragistics.Windows.Controls;

namespace Infragistics.Controls.Editors
{
    /// <summary>
    /// Lists the browsable properties of <see cref="SelectedObject"/> as <see cref="PropertyGridPropertyItem"/>s,
    /// grouped into <see cref="PropertyGridCategoryItem"/>s by their category. Categories follow the object's
    /// <see cref="CategorySortOrderAttribute"/>s, properties their <see cref="PropertySortOrderAttribute"/>, and
    /// <see cref="ItemFilters"/> is asked for each property name whether it is shown.
    /// The grid shows each category as an expander of its property rows (<see cref="PropertyGridPropertyItemView"/>s),
    /// scrolled above the description of the selected item.
    /// </summary>
    public class XamPropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(XamPropertyGrid),
                new PropertyMetadata(null, OnSelectedObjectChanged));

        public static readonly DependencyProperty ItemFiltersProperty =
            DependencyProperty.Register(nameof(ItemFilters), typeof(ICondition), typeof(XamPropertyGrid),
                new PropertyMetadata(null, (d, e) => ((XamPropertyGrid)d).RegenerateProperties()));

        private readonly StackPanel _categories = new();
        private readonly PropertyGridDescriptionAreaControl _description = new() { Height = 60 };

        public XamPropertyGrid()
        {
            DockPanel.SetDock(_description, Dock.Bottom);
            Content = new DockPanel
            {
                Children =
                {
                    _description,
                    new ScrollViewer { Content = _categories, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
                },
            };
        }

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        public ICondition ItemFilters
        {
            get => (ICondition)GetValue(ItemFiltersProperty);
            set => SetValue(ItemFiltersProperty, value);
        }

        /// <summary>The category items of the selected object.</summary>
        public ObservableCollection<PropertyGridItem> Items { get; } = new();

        /// <summary>The item selected last, or null.</summary>
        public PropertyGridItem SelectedItem { get; private set; }

        public event EventHandler<PropertiesGeneratedEventArgs> PropertiesGenerated;

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        public event EventHandler<SelectedObjectsChangedEventArgs> SelectedObjectsChanged;

        /// <summary>Raised before the grid runs one of its commands (from its buttons and menus); a handler may cancel it.</summary>
        public event EventHandler<PropertyGridCommandExecutingEventArgs> CommandExecuting;

        /// <summary>Builds the items, and the expanders and rows that show them, anew from the selected object.</summary>
        public void RegenerateProperties()
        {
            SelectItem(null);
            Items.Clear();
            object source = SelectedObject;
            if (source != null)
            {
                var categoryOrder = source.GetType().GetCustomAttributes<CategorySortOrderAttribute>(true)
                    .GroupBy(a => a.Category).ToDictionary(g => g.Key, g => g.First().Order);
                var categories = PropertyGridPropertyItem.ItemsOf(this, source, null)
                    .GroupBy(item => item.Category)
                    .OrderBy(g => categoryOrder.TryGetValue(g.Key, out int order) ? order : int.MaxValue)
                    .ThenBy(g => g.Key, StringComparer.CurrentCulture);
                foreach (var category in categories)
                {
                    Items.Add(new PropertyGridCategoryItem(this, category.Key, category));
                }
            }

            _categories.Children.Clear();
            foreach (PropertyGridItem category in Items)
            {
                var rows = new StackPanel();
                PropertyGridPropertyItemView.AddRows(rows, this, category.Children);
                var expander = new Expander { Header = category.DisplayName, Content = rows };
                expander.SetBinding(Expander.IsExpandedProperty, new Binding(nameof(PropertyGridItem.IsExpanded)) { Source = category, Mode = BindingMode.TwoWay });
                PropertyGridPropertyItemView.Follow(category, _ => expander.Visibility = category.HideFromDisplay ? Visibility.Collapsed : Visibility.Visible);
                _categories.Children.Add(expander);
            }

            PropertiesGenerated?.Invoke(this, new PropertiesGeneratedEventArgs());
        }

        /// <summary>
        /// The item of <paramref name="propertyName"/> of <paramref name="owner"/>, looked up through the categories and the
        /// children of the expanded items, whose rows a user can see.
        /// </summary>
        public PropertyGridPropertyItem FindPropertyItem(object owner, string propertyName)
        {
            var pending = new Stack<PropertyGridItem>(Items);
            while (pending.Count > 0)
            {
                PropertyGridItem item = pending.Pop();
                if (item is PropertyGridPropertyItem property && property.PropertyName == propertyName && Equals(property.SourceObject, owner))
                {
                    return property;
                }

                if (item is PropertyGridCategoryItem || item.IsExpanded)
                {
                    foreach (var child in item.Children)
                    {
                        pending.Push(child);
                    }
                }
            }

            return null;
        }

        /// <summary>Makes <paramref name="item"/> the selected item, shows its description and raises SelectedItemChanged.</summary>
        internal void SelectItem(PropertyGridItem item)
        {
            PropertyGridItem old = SelectedItem;
            if (ReferenceEquals(old, item))
            {
                return;
            }

            SelectedItem = item;
            _description.SelectedPropertyDescription = (item as PropertyGridPropertyItem)?.Description ?? string.Empty;
            if (old != null)
            {
                old.IsSelected = false;
            }

            SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(item));
        }

        /// <summary>Raises CommandExecuting for <paramref name="command"/>; whether no handler cancelled it.</summary>
        internal bool Allows(PropertyGridCommandType command)
        {
            var args = new PropertyGridCommandExecutingEventArgs(command);
            CommandExecuting?.Invoke(this, args);
            return !args.Cancel;
        }

        /// <summary>Whether ItemFilters lets the property of that name be shown.</summary>
        internal bool IsShown(string propertyName) => ItemFilters?.IsMatch(propertyName, new ConditionEvaluationContext()) ?? true;

        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (XamPropertyGrid)d;
            grid.RegenerateProperties();
            grid.SelectedObjectsChanged?.Invoke(grid, new SelectedObjectsChangedEventArgs());
        }
    }

    /// <summary>The commands of the property grid that a CommandExecuting handler sees.</summary>
    public enum PropertyGridCommandType
    {
        ResetProperty,
        PropertyValueEditing,
        ShowDescriptionArea,
        HideDescriptionArea
    }

    public class PropertyGridCommandExecutingEventArgs : CancelEventArgs
    {
        internal PropertyGridCommandExecutingEventArgs(PropertyGridCommandType command)
        {
            Command = command;
        }

        public PropertyGridCommandType Command { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(PropertyGridItem newSelectedItem)
        {
            NewSelectedItem = newSelectedItem;
        }

        public PropertyGridItem NewSelectedItem { get; }
    }

    public class PropertiesGeneratedEventArgs : EventArgs
    {
    }

    public class SelectedObjectsChangedEventArgs : EventArgs
    {
    }
}
