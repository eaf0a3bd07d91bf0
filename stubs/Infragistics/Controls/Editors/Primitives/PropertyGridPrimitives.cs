// Stand-in for the Infragistics WPF property grid library (plain stand-in): the parts the property grid's template is built from.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Infragistics.Controls.Editors.Primitives
{
    /// <summary>
    /// The row that shows one property item: its name, its value in an editor bound to the item's Value (text through
    /// the property's converter, a check box for a bool, a choice among the converter's standard values), the toggle
    /// that expands the item's children and, where the property can be reset, the option button that resets it (its
    /// caption is the row's Tag). A click on the row selects the item.
    /// </summary>
    public class PropertyGridPropertyItemView : ContentControl
    {
        public static readonly DependencyProperty PropertyItemProperty =
            DependencyProperty.Register(nameof(PropertyItem), typeof(PropertyGridPropertyItem), typeof(PropertyGridPropertyItemView));

        public static readonly DependencyProperty PropertyGridProperty =
            DependencyProperty.Register(nameof(PropertyGrid), typeof(XamPropertyGrid), typeof(PropertyGridPropertyItemView));

        private const double Indent = 16;

        internal PropertyGridPropertyItemView(XamPropertyGrid grid, PropertyGridPropertyItem item)
        {
            PropertyGrid = grid;
            PropertyItem = item;
            var name = new TextBlock { Margin = new Thickness(Indent, 2, 4, 2), VerticalAlignment = VerticalAlignment.Center };
            name.SetBinding(TextBlock.TextProperty, new Binding(nameof(PropertyGridItem.DisplayName)) { Source = item });
            var site = new ContentControl { Name = "PART_EditorSiteContentControl", Content = ValueEditor(item), Focusable = false };
            var toggle = new ToggleButton { Width = Indent, HorizontalAlignment = HorizontalAlignment.Left, Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(PropertyGridItem.IsExpanded)) { Source = item, Mode = BindingMode.TwoWay });
            var option = new Button { Margin = new Thickness(2, 0, 0, 0), Padding = new Thickness(4, 0, 4, 0) };
            option.SetBinding(ContentProperty, new Binding(nameof(Tag)) { Source = this, TargetNullValue = "..." });
            option.Click += (_, _) => item.ResetValue();
            Grid.SetColumn(site, 1);
            Grid.SetColumn(option, 2);

            // The name comes first and the value second: the editor's page reads them so from the row's grid.
            var row = new Grid
            {
                Background = Brushes.Transparent,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                Children = { name, site, toggle, option },
            };
            row.PreviewMouseLeftButtonDown += (_, _) => item.IsSelected = true;
            Content = row;

            // The value's text box takes a drop as its own and marks it handled; the row takes drops over its whole
            // area all the same, so it opens the drop again for the handlers of the row.
            AddHandler(DropEvent, new DragEventHandler((_, e) => e.Handled = false), true);
            Follow(item, changed =>
            {
                if (changed is null or nameof(PropertyGridPropertyItem.Value))
                {
                    toggle.Visibility = item.HasChildren ? Visibility.Visible : Visibility.Hidden;
                    option.Visibility = item.CanResetValue ? Visibility.Visible : Visibility.Collapsed;
                }

                toggle.Content = item.IsExpanded ? "\u25BE" : "\u25B8";
                row.Background = item.IsSelected ? SystemColors.InactiveSelectionHighlightBrush : Brushes.Transparent;
                if (changed == nameof(PropertyGridItem.IsSelected) && item.IsSelected)
                {
                    BringIntoView();
                }
            });
        }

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

        /// <summary>
        /// Adds to <paramref name="panel"/> a row for each item that is not hidden, each followed by the rows of the item's
        /// children, indented, which are made anew each time the item is expanded or its value changes while expanded.
        /// </summary>
        internal static void AddRows(Panel panel, XamPropertyGrid grid, IEnumerable<PropertyGridPropertyItem> items)
        {
            foreach (var item in items)
            {
                var view = new PropertyGridPropertyItemView(grid, item);
                var children = new StackPanel { Margin = new Thickness(Indent, 0, 0, 0) };
                panel.Children.Add(view);
                panel.Children.Add(children);
                Follow(item, changed =>
                {
                    view.Visibility = item.HideFromDisplay ? Visibility.Collapsed : Visibility.Visible;
                    children.Visibility = item.IsExpanded && !item.HideFromDisplay ? Visibility.Visible : Visibility.Collapsed;
                    if (changed is null or nameof(PropertyGridItem.IsExpanded) or nameof(PropertyGridPropertyItem.Value))
                    {
                        children.Children.Clear();
                        if (item.IsExpanded)
                        {
                            AddRows(children, grid, item.Children);
                        }
                    }
                });
            }
        }

        /// <summary>Calls <paramref name="update"/> now (with null) and with the name of each property of <paramref name="item"/> that changes.</summary>
        internal static void Follow(PropertyGridItem item, Action<string> update)
        {
            update(null);
            item.PropertyChanged += (_, e) => update(e.PropertyName);
        }

        /// <summary>The editor of the item's value, read-only where the property is (or its converter reads no text).</summary>
        private static FrameworkElement ValueEditor(PropertyGridPropertyItem item)
        {
            var value = new Binding(nameof(PropertyGridPropertyItem.Value)) { Source = item, Mode = item.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
            TypeConverter converter = item.Converter;
            if (item.PropertyType == typeof(bool))
            {
                var box = new CheckBox { IsEnabled = !item.IsReadOnly, VerticalAlignment = VerticalAlignment.Center };
                box.SetBinding(ToggleButton.IsCheckedProperty, value);
                return box;
            }

            if (converter.GetStandardValuesSupported())
            {
                var choice = new ComboBox { ItemsSource = converter.GetStandardValues(), IsEnabled = !item.IsReadOnly };
                choice.SetBinding(Selector.SelectedItemProperty, value);
                return choice;
            }

            var text = new TextBox { IsReadOnly = item.IsReadOnly || !converter.CanConvertFrom(typeof(string)), VerticalContentAlignment = VerticalAlignment.Center };
            value.Converter = new TextConverter(converter);
            text.SetBinding(TextBox.TextProperty, value);
            return text;
        }

        /// <summary>Shows a value as the text of a type converter and reads typed text back through it.</summary>
        private sealed class TextConverter : IValueConverter
        {
            private readonly TypeConverter _converter;

            public TextConverter(TypeConverter converter)
            {
                _converter = converter;
            }

            /// <summary>A value that the converter does not write as text (a link's text for a link's converter) shows as its own text.</summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    return value == null ? string.Empty : _converter.ConvertToString(null, culture, value);
                }
                catch (NotSupportedException)
                {
                    return value.ToString();
                }
            }

            /// <summary>Text that the converter does not read leaves the value as it is.</summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    return _converter.ConvertFromString(null, culture, (string)value);
                }
                catch (Exception e) when (e is FormatException or ArgumentException or NotSupportedException)
                {
                    return DependencyProperty.UnsetValue;
                }
            }
        }
    }

    /// <summary>The area below the grid that shows the description of the selected property, in a text block that scrolls.</summary>
    public class PropertyGridDescriptionAreaControl : ContentControl, INotifyPropertyChanged
    {
        private string _selectedPropertyDescription;

        public PropertyGridDescriptionAreaControl()
        {
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(SelectedPropertyDescription)) { Source = this });
            Content = new ScrollViewer { Content = text, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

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
