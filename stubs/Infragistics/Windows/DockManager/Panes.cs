// Stand-in for the Infragistics WPF docking library (plain stand-in): the panes that arrange content panes.
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DockManager.Events;

namespace Infragistics.Windows.DockManager
{
    /// <summary>
    /// Arranges its panes side by side; the panes are its items and logical children.
    /// </summary>
    public class SplitPane : ItemsControl
    {
        public static readonly DependencyProperty SplitterOrientationProperty =
            DependencyProperty.Register(nameof(SplitterOrientation), typeof(Orientation), typeof(SplitPane));

        public static readonly DependencyProperty RelativeSizeProperty =
            DependencyProperty.RegisterAttached("RelativeSize", typeof(Size), typeof(SplitPane), new PropertyMetadata(new Size(100, 100)));

        public static readonly DependencyProperty PaneResizeModeProperty =
            DependencyProperty.RegisterAttached("PaneResizeMode", typeof(PaneResizeMode), typeof(SplitPane));

        public Orientation SplitterOrientation
        {
            get => (Orientation)GetValue(SplitterOrientationProperty);
            set => SetValue(SplitterOrientationProperty, value);
        }

        public static void SetRelativeSize(DependencyObject element, Size value) => element.SetValue(RelativeSizeProperty, value);

        public static PaneResizeMode GetPaneResizeMode(DependencyObject element) => (PaneResizeMode)element.GetValue(PaneResizeModeProperty);

        public static void SetPaneResizeMode(DependencyObject element, PaneResizeMode value) => element.SetValue(PaneResizeModeProperty, value);
    }

    /// <summary>
    /// Shows its content panes as tabs; each pane gets a <see cref="PaneTabItem"/>.
    /// </summary>
    public class TabGroupPane : TabControl
    {
        public static readonly RoutedEvent FilesMenuOpeningEvent =
            EventManager.RegisterRoutedEvent(nameof(FilesMenuOpening), RoutingStrategy.Bubble,
                typeof(System.EventHandler<FilesMenuOpeningEventArgs>), typeof(TabGroupPane));

        /// <summary>Raised while the menu that lists the group's panes opens.</summary>
        public event System.EventHandler<FilesMenuOpeningEventArgs> FilesMenuOpening
        {
            add => AddHandler(FilesMenuOpeningEvent, value);
            remove => RemoveHandler(FilesMenuOpeningEvent, value);
        }

        protected override DependencyObject GetContainerForItemOverride() => new PaneTabItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is PaneTabItem;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is PaneTabItem tab && item is ContentPane pane)
            {
                tab.Pane = pane;
                if (pane.TabItemStyle != null)
                {
                    tab.Style = pane.TabItemStyle;
                }
            }
        }
    }

    /// <summary>The tab of a content pane in a <see cref="TabGroupPane"/>.</summary>
    public class PaneTabItem : TabItemEx
    {
        public ContentPane Pane { get; internal set; }
    }

    /// <summary>The document area of a <see cref="XamDockManager"/>.</summary>
    public class DocumentContentHost : ContentControl
    {
    }
}
