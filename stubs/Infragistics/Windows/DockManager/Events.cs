// Stand-in for the Infragistics WPF docking library (plain stand-in): the arguments of the pane events.
using System.Collections.ObjectModel;
using System.Windows;

namespace Infragistics.Windows.DockManager.Events
{
    public class PaneClosedEventArgs : RoutedEventArgs
    {
        public PaneClosedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }

    /// <summary>The entries of a pane's options menu, which handlers may change while it opens.</summary>
    public class PaneOptionsMenuOpeningEventArgs : RoutedEventArgs
    {
        public ObservableCollection<object> Items { get; } = new();
    }

    /// <summary>The entries of a tab group's files menu, which handlers may change while it opens.</summary>
    public class FilesMenuOpeningEventArgs : RoutedEventArgs
    {
        public ObservableCollection<object> Items { get; } = new();
    }
}
