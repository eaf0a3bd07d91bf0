// Stand-in for the MahApps.Metro WPF control library (plain stand-in): a button that drops down a list of items.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// An items control that raises Click when pressed; the main window fills its ItemsSource on Click.
    /// Empty until then, it keeps a size and a background to be pressed on.
    /// </summary>
    public class DropDownButton : ItemsControl
    {
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        public DropDownButton()
        {
            MinWidth = 16;
            MinHeight = 16;
            Background = SystemColors.ControlBrush;
        }

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
