// Stand-in for the Infragistics WPF editors library (plain stand-in): the drop-down list of the navigator and of the filter boxes.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Infragistics.Controls.Editors
{
    /// <summary>
    /// A list that drops down; DropDownClosed follows the closing of the list, SelectionChanged a change of the selected item.
    /// A toggle button drops the items down in a popup, which closes as the user clicks outside it; an item the user
    /// clicks in (a button or check box of its template) becomes the selected item.
    /// </summary>
    public class XamComboEditor : ItemsControl
    {
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(XamComboEditor),
                new PropertyMetadata(false, (d, e) =>
                {
                    if (!(bool)e.NewValue)
                    {
                        ((XamComboEditor)d).DropDownClosed?.Invoke(d, EventArgs.Empty);
                    }
                }));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(XamComboEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((XamComboEditor)d).SelectionChanged?.Invoke(d, new SelectionChangedEventArgs())));

        public XamComboEditor()
        {
            var open = new Binding(nameof(IsDropDownOpen)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay };
            var toggle = new FrameworkElementFactory(typeof(ToggleButton), "Toggle");
            toggle.SetValue(ContentControl.ContentProperty, "\u25BE");
            toggle.SetValue(HorizontalContentAlignmentProperty, HorizontalAlignment.Right);
            toggle.SetBinding(ToggleButton.IsCheckedProperty, open);
            var list = new FrameworkElementFactory(typeof(Border));
            list.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            list.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            list.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            list.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetBinding(Popup.IsOpenProperty, open);
            popup.AppendChild(list);
            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(toggle);
            root.AppendChild(popup);

            // While the list is open the toggle takes no click: the click outside the list only closes it.
            Template = new ControlTemplate(typeof(XamComboEditor))
            {
                VisualTree = root,
                Triggers = { new Trigger { Property = IsDropDownOpenProperty, Value = true, Setters = { new Setter(IsHitTestVisibleProperty, false, "Toggle") } } },
            };
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((_, e) =>
            {
                if (e.OriginalSource is FrameworkElement { DataContext: var item } && Items.Contains(item))
                {
                    SelectedItem = item;
                }
            }));
        }

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public event EventHandler DropDownClosed;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }

    public class SelectionChangedEventArgs : EventArgs
    {
    }
}
