// Stand-in for the Infragistics WPF docking library (plain stand-in): the panes that arrange content panes.
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DockManager.Events;

namespace Infragistics.Windows.DockManager
{
    /// <summary>
    /// Shares its room between its shown panes in proportion to their RelativeSize along its
    /// <see cref="SplitterOrientation"/> (Vertical: side by side, by the widths; Horizontal: one above another, by the
    /// heights); the panes are its items and logical children. It is shown while one of its panes is.
    /// </summary>
    public class SplitPane : ItemsControl
    {
        public static readonly DependencyProperty SplitterOrientationProperty =
            DependencyProperty.Register(nameof(SplitterOrientation), typeof(Orientation), typeof(SplitPane),
                new PropertyMetadata(Orientation.Horizontal, (pane, _) => ((SplitPane)pane).ItemsPanel = PanelFor()));

        public static readonly DependencyProperty RelativeSizeProperty =
            DependencyProperty.RegisterAttached("RelativeSize", typeof(Size), typeof(SplitPane),
                new FrameworkPropertyMetadata(new Size(100, 100), FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static readonly DependencyProperty PaneResizeModeProperty =
            DependencyProperty.RegisterAttached("PaneResizeMode", typeof(PaneResizeMode), typeof(SplitPane));

        public SplitPane()
        {
            ItemsPanel = PanelFor();
            ShowIfAnyShown(this);
        }

        public Orientation SplitterOrientation
        {
            get => (Orientation)GetValue(SplitterOrientationProperty);
            set => SetValue(SplitterOrientationProperty, value);
        }

        public static void SetRelativeSize(DependencyObject element, Size value) => element.SetValue(RelativeSizeProperty, value);

        public static PaneResizeMode GetPaneResizeMode(DependencyObject element) => (PaneResizeMode)element.GetValue(PaneResizeModeProperty);

        public static void SetPaneResizeMode(DependencyObject element, PaneResizeMode value) => element.SetValue(PaneResizeModeProperty, value);

        /// <summary>
        /// Shows a split pane or tab group while one of its panes is shown and collapses it otherwise (an empty group, or
        /// one whose panes are closed or hidden by a maximised view, takes no room); a tab group keeps a shown tab selected.
        /// A dock manager, or its document area, lays its panes out anew (<see cref="XamDockManager.ShowPanes"/>).
        /// </summary>
        internal static void ShowIfAnyShown(object element)
        {
            object owner = element is DocumentContentHost host ? LogicalTreeHelper.GetParent(host) : element;
            if (owner is XamDockManager manager)
            {
                manager.ShowPanes();
            }

            if (element is not (SplitPane or TabGroupPane))
            {
                return;
            }

            var group = (ItemsControl)element;
            UIElement shown = group.Items.OfType<UIElement>().FirstOrDefault(pane => pane.Visibility == Visibility.Visible);
            group.SetCurrentValue(VisibilityProperty, shown == null ? Visibility.Collapsed : Visibility.Visible);
            if (group is TabGroupPane tabs && (tabs.SelectedItem as UIElement)?.Visibility != Visibility.Visible)
            {
                tabs.SelectedItem = shown;
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ShowIfAnyShown(this);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
            {
                ShowIfAnyShown(LogicalTreeHelper.GetParent(this));
            }
        }

        /// <summary>A new <see cref="SharingGrid"/>, so that a changed orientation lays the panes out anew.</summary>
        private static ItemsPanelTemplate PanelFor() => new(new FrameworkElementFactory(typeof(SharingGrid)));

        /// <summary>
        /// A grid of one row (Vertical) or one column (Horizontal) with a star column or row for each pane, whose factor
        /// is the pane's RelativeSize width or height; a collapsed pane's column or row takes no room.
        /// </summary>
        private class SharingGrid : Grid
        {
            protected override Size MeasureOverride(Size constraint)
            {
                bool sideBySide = (ItemsControl.GetItemsOwner(this) as SplitPane)?.SplitterOrientation == Orientation.Vertical;
                ColumnDefinitions.Clear();
                RowDefinitions.Clear();
                for (int index = 0; index < Children.Count; index++)
                {
                    UIElement pane = Children[index];
                    var relative = (Size)pane.GetValue(RelativeSizeProperty);
                    var share = pane.Visibility == Visibility.Collapsed
                        ? new GridLength(0)
                        : new GridLength(sideBySide ? relative.Width : relative.Height, GridUnitType.Star);
                    if (sideBySide)
                    {
                        ColumnDefinitions.Add(new ColumnDefinition { Width = share });
                    }
                    else
                    {
                        RowDefinitions.Add(new RowDefinition { Height = share });
                    }

                    SetColumn(pane, sideBySide ? index : 0);
                    SetRow(pane, sideBySide ? 0 : index);
                }

                return base.MeasureOverride(constraint);
            }
        }
    }

    /// <summary>
    /// Shows its content panes as tabs; each pane gets a <see cref="PaneTabItem"/> with the pane's
    /// <see cref="ContentPane.TabHeader"/>, shown and hidden with the pane. It is shown while one of its panes is.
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

        public TabGroupPane()
        {
            SplitPane.ShowIfAnyShown(this);
        }

        protected override DependencyObject GetContainerForItemOverride() => new PaneTabItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is PaneTabItem;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is PaneTabItem tab && item is ContentPane pane)
            {
                tab.Pane = pane;
                tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(ContentPane.TabHeader)) { Source = pane });
                tab.SetBinding(VisibilityProperty, new Binding(nameof(Visibility)) { Source = pane });
                if (pane.TabItemStyle != null)
                {
                    // The pane's tab style adds its setters to the page's style of the tabs, whose handlers stay.
                    var style = new Style(typeof(PaneTabItem), tab.TryFindResource(typeof(PaneTabItem)) as Style);
                    foreach (var setter in pane.TabItemStyle.Setters)
                    {
                        style.Setters.Add(setter);
                    }

                    tab.Style = style;
                }
            }
        }

        /// <summary>Lets go of the pane's header, so that a header element can show in the pane's next tab.</summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            BindingOperations.ClearBinding(element, HeaderedContentControl.HeaderProperty);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            SplitPane.ShowIfAnyShown(this);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
            {
                SplitPane.ShowIfAnyShown(LogicalTreeHelper.GetParent(this));
            }
        }
    }

    /// <summary>
    /// The tab of a content pane in a <see cref="TabGroupPane"/>. Focused (as by a click), it activates its pane; its
    /// context menu holds the pane's options (<see cref="ContentPane.OnOptionsMenuOpening"/>).
    /// </summary>
    public class PaneTabItem : TabItemEx
    {
        public PaneTabItem()
        {
            ContextMenu = new ContextMenu();
        }

        public ContentPane Pane { get; internal set; }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            var args = new PaneOptionsMenuOpeningEventArgs();
            Pane?.OnOptionsMenuOpening(args);
            ContextMenu.ItemsSource = args.Items;
            base.OnContextMenuOpening(e);
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if ((bool)e.NewValue)
            {
                Pane?.Activate();
            }
        }
    }

    /// <summary>The document area of a <see cref="XamDockManager"/>.</summary>
    public class DocumentContentHost : ContentControl
    {
    }
}
