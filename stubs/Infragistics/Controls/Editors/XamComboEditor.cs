// Stand-in for the Infragistics WPF editors library (plain stand-in): the drop-down list of the navigator and of the filter boxes.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Editors
{
    /// <summary>A list that drops down; DropDownClosed follows the closing of the list, SelectionChanged a change of the selected item.</summary>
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
