// Stand-in for the MahApps.Metro WPF control library (plain stand-in): a button with a list to choose from.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A combo box shown as a button beside an arrow: pressing the button runs its Command, and the button shows
    /// the selected item; the arrow drops down the items as ComboBoxItems, and picking one selects it (SelectedItem,
    /// SelectedIndex, SelectedValue) and raises SelectionChanged.
    /// </summary>
    public class SplitButton : ComboBox
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(SplitButton));

        public SplitButton()
        {
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(MinWidthProperty, 16.0);
            button.SetValue(Button.CommandProperty, new TemplateBindingExtension(CommandProperty));
            button.SetValue(ContentControl.ContentProperty, new TemplateBindingExtension(SelectionBoxItemProperty));
            button.SetValue(ContentControl.ContentTemplateProperty, new TemplateBindingExtension(SelectionBoxItemTemplateProperty));
            button.SetValue(ContentControl.ContentTemplateSelectorProperty, new TemplateBindingExtension(ItemTemplateSelectorProperty));
            Template = DropDownTemplate(typeof(SplitButton), button);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// A combo box's template: <paramref name="head"/> beside the arrow that opens and closes the drop-down, a
        /// popup below them that lists the items.
        /// </summary>
        internal static ControlTemplate DropDownTemplate(Type type, FrameworkElementFactory head)
        {
            var open = new Binding(nameof(IsDropDownOpen)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay };
            var arrow = new FrameworkElementFactory(typeof(ToggleButton));
            arrow.SetValue(DockPanel.DockProperty, Dock.Right);
            arrow.SetValue(ContentControl.ContentProperty, "▾");
            arrow.SetValue(ToggleButton.ClickModeProperty, ClickMode.Press);
            arrow.SetBinding(ToggleButton.IsCheckedProperty, open);

            var items = new FrameworkElementFactory(typeof(ScrollViewer));
            items.SetValue(MaxHeightProperty, new TemplateBindingExtension(MaxDropDownHeightProperty));
            items.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            border.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.AppendChild(items);
            var popup = new FrameworkElementFactory(typeof(Popup), "PART_Popup");
            popup.SetBinding(MinWidthProperty, new Binding(nameof(ActualWidth)) { RelativeSource = RelativeSource.TemplatedParent });
            popup.SetBinding(Popup.IsOpenProperty, open);
            popup.AppendChild(border);

            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(arrow);
            panel.AppendChild(popup);
            panel.AppendChild(head);
            return new ControlTemplate(type) { VisualTree = panel };
        }
    }
}
