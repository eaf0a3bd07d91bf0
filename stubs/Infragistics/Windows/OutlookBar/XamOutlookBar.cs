// Stand-in for the Infragistics WPF outlook bar library (plain stand-in): the side bar of groups on the start page.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Infragistics.Windows.OutlookBar
{
    /// <summary>A bar of <see cref="OutlookBarGroup"/>s of which one is selected.</summary>
    public class XamOutlookBar : Selector
    {
        public static readonly RoutedEvent SelectedGroupChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(SelectedGroupChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XamOutlookBar));

        public event RoutedEventHandler SelectedGroupChanged
        {
            add => AddHandler(SelectedGroupChangedEvent, value);
            remove => RemoveHandler(SelectedGroupChangedEvent, value);
        }

        /// <summary>Runs a routed command on the bar; returns false when no binding takes it.</summary>
        public bool ExecuteCommand(RoutedCommand command)
        {
            if (!command.CanExecute(null, this))
            {
                return false;
            }

            command.Execute(null, this);
            return true;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            RaiseEvent(new RoutedEventArgs(SelectedGroupChangedEvent, this));
        }
    }

    public class OutlookBarGroup : HeaderedContentControl
    {
    }

    public static class OutlookBarCommands
    {
        /// <summary>Opens the popup that shows the selected group while the bar is minimized.</summary>
        public static readonly RoutedCommand ShowPopupCommand = new(nameof(ShowPopupCommand), typeof(OutlookBarCommands));
    }
}
