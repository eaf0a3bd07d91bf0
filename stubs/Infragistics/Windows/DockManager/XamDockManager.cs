// Stand-in for the Infragistics WPF docking library (plain stand-in): the dock manager that holds the editor's panes.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Infragistics.Windows.DockManager
{
    /// <summary>
    /// Holds the docked split panes (<see cref="Panes"/>) and the document area (Content) as logical children, and
    /// tracks which content pane is active. It shows each split pane at the side its InitialLocation names (a floating
    /// one at the left), in the order of <see cref="Panes"/>, and the Content in the rest.
    /// </summary>
    public class XamDockManager : ContentControl
    {
        public static readonly DependencyProperty InitialLocationProperty =
            DependencyProperty.RegisterAttached("InitialLocation", typeof(InitialPaneLocation), typeof(XamDockManager));

        private static readonly DependencyPropertyKey ActivePanePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ActivePane), typeof(ContentPane), typeof(XamDockManager), new PropertyMetadata(null));

        public static readonly DependencyProperty ActivePaneProperty = ActivePanePropertyKey.DependencyProperty;

        public static readonly RoutedEvent ActivePaneChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(ActivePaneChanged), RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<ContentPane>), typeof(XamDockManager));

        /// <summary>The key of the style that the dock manager gives its menu items.</summary>
        public static readonly ResourceKey MenuItemStyleKey = new ComponentResourceKey(typeof(XamDockManager), nameof(MenuItemStyleKey));

        private const string LayoutPart = "PART_Layout";

        /// <summary>The side of each <see cref="InitialPaneLocation"/>.</summary>
        private static readonly Dock[] Sides = { Dock.Right, Dock.Top, Dock.Bottom, Dock.Left };

        private readonly List<ContentPane> _activationOrder = new();

        public XamDockManager()
        {
            Panes = new ObservableCollection<SplitPane>();
            Panes.CollectionChanged += PanesChanged;
            var layout = new FrameworkElementFactory(typeof(ItemsControl), LayoutPart);
            layout.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(new FrameworkElementFactory(typeof(DockPanel))));
            Template = new ControlTemplate(typeof(XamDockManager)) { VisualTree = layout };
        }

        public static InitialPaneLocation GetInitialLocation(DependencyObject element) =>
            (InitialPaneLocation)element.GetValue(InitialLocationProperty);

        public static void SetInitialLocation(DependencyObject element, InitialPaneLocation value) =>
            element.SetValue(InitialLocationProperty, value);

        /// <summary>The split panes docked around the document area.</summary>
        public ObservableCollection<SplitPane> Panes { get; }

        public ContentPane ActivePane => (ContentPane)GetValue(ActivePaneProperty);

        public event RoutedPropertyChangedEventHandler<ContentPane> ActivePaneChanged
        {
            add => AddHandler(ActivePaneChangedEvent, value);
            remove => RemoveHandler(ActivePaneChangedEvent, value);
        }

        protected override IEnumerator LogicalChildren =>
            Panes.Cast<object>().Concat(Content == null ? Enumerable.Empty<object>() : new[] { Content }).GetEnumerator();

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ShowPanes();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            ShowPanes();
        }

        /// <summary>
        /// The content panes in the docked panes and the document area.
        /// </summary>
        public IEnumerable<ContentPane> GetPanes(PaneNavigationOrder order)
        {
            var panes = new List<ContentPane>();
            foreach (object child in LogicalTreeHelper.GetChildren(this))
            {
                Collect(child, panes);
            }

            if (order == PaneNavigationOrder.VisibleOrder)
            {
                return panes;
            }

            // Most recent activation first; the rest keep their layout order.
            var activated = _activationOrder.Where(panes.Contains).Reverse().ToList();
            return activated.Concat(panes.Except(activated)).ToList();
        }

        private static void Collect(object element, List<ContentPane> panes)
        {
            if (element is ContentPane pane)
            {
                panes.Add(pane);
                return;
            }

            if (element is DependencyObject parent)
            {
                foreach (object child in LogicalTreeHelper.GetChildren(parent))
                {
                    Collect(child, panes);
                }
            }
        }

        /// <summary>
        /// The layout of the content panes as XML: for each pane, in layout order, its name (or its place when it has
        /// none), whether it is shown and pinned, and the named pane it stands in.
        /// </summary>
        public string SaveLayout()
        {
            var layout = new XElement("layout", GetPanes(PaneNavigationOrder.VisibleOrder).Select((pane, index) =>
                new XElement("pane",
                    new XAttribute("key", KeyOf(pane, index)),
                    new XAttribute("visible", pane.Visibility == Visibility.Visible),
                    new XAttribute("pinned", pane.IsPinned),
                    new XAttribute("container", (LogicalTreeHelper.GetParent(pane) as FrameworkElement)?.Name ?? string.Empty))));
            return layout.ToString();
        }

        /// <summary>
        /// Restores a layout that <see cref="SaveLayout"/> made: shows, hides and pins the panes and moves each back
        /// into its named container. Panes the layout does not name keep their place.
        /// </summary>
        public void LoadLayout(string layout)
        {
            var saved = XElement.Parse(layout).Elements("pane").ToDictionary(e => (string)e.Attribute("key"));
            var containers = new Dictionary<string, ItemsControl>();
            CollectContainers(this, containers);
            foreach (var (pane, index) in GetPanes(PaneNavigationOrder.VisibleOrder).Select((pane, index) => (pane, index)).ToList())
            {
                if (!saved.TryGetValue(KeyOf(pane, index), out XElement entry))
                {
                    continue;
                }

                pane.Visibility = (bool)entry.Attribute("visible") ? Visibility.Visible : Visibility.Collapsed;
                pane.IsPinned = (bool)entry.Attribute("pinned");
                object parent = LogicalTreeHelper.GetParent(pane);
                if (containers.TryGetValue((string)entry.Attribute("container"), out ItemsControl container) && parent != container)
                {
                    (parent as ItemsControl)?.Items.Remove(pane);
                    container.Items.Add(pane);
                }
            }
        }

        private static string KeyOf(ContentPane pane, int index) => string.IsNullOrEmpty(pane.Name) ? "#" + index : pane.Name;

        private static void CollectContainers(DependencyObject element, Dictionary<string, ItemsControl> containers)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                if (child is ItemsControl container && !string.IsNullOrEmpty(container.Name))
                {
                    containers.TryAdd(container.Name, container);
                }

                if (child is DependencyObject dependencyObject && child is not ContentPane)
                {
                    CollectContainers(dependencyObject, containers);
                }
            }
        }

        /// <summary>Makes <paramref name="pane"/> the active pane and raises ActivePaneChanged.</summary>
        internal void SetActivePane(ContentPane pane)
        {
            ContentPane old = ActivePane;
            if (pane != null)
            {
                _activationOrder.Remove(pane);
                _activationOrder.Add(pane);
            }

            if (ReferenceEquals(old, pane))
            {
                return;
            }

            SetValue(ActivePanePropertyKey, pane);
            old?.SetIsActive(false);
            pane?.SetIsActive(true);
            RaiseEvent(new RoutedPropertyChangedEventArgs<ContentPane>(old, pane, ActivePaneChangedEvent));
        }

        /// <summary>Forgets a pane that left the layout.</summary>
        internal void RemovePane(ContentPane pane)
        {
            _activationOrder.Remove(pane);
            if (ReferenceEquals(ActivePane, pane))
            {
                SetActivePane(null);
            }
        }

        private void PanesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (object item in e.OldItems ?? new object[0])
            {
                RemoveLogicalChild(item);
            }

            foreach (object item in e.NewItems ?? new object[0])
            {
                AddLogicalChild(item);
            }

            ShowPanes();
        }

        /// <summary>
        /// Docks the split panes in the dock panel of the template, each at its side with a width (right, left) or
        /// height (top, bottom) unless it has one, and the Content last, so that it fills the rest. While the Content
        /// shows no pane, the last shown split pane takes its place and its room, without a width or height.
        /// </summary>
        internal void ShowPanes()
        {
            if (GetTemplateChild(LayoutPart) is not ItemsControl layout)
            {
                return;
            }

            var documents = new List<ContentPane>();
            Collect(Content, documents);
            SplitPane filler = documents.Any(pane => pane.Visibility == Visibility.Visible)
                ? null
                : Panes.LastOrDefault(pane => pane.Visibility == Visibility.Visible);
            foreach (SplitPane pane in Panes)
            {
                Dock side = Sides[(int)GetInitialLocation(pane)];
                DockPanel.SetDock(pane, side);
                (DependencyProperty size, double value) = side is Dock.Left or Dock.Right ? (WidthProperty, 400.0) : (HeightProperty, 200.0);
                if (pane == filler)
                {
                    pane.ClearValue(size);
                }
                else if (double.IsNaN((double)pane.GetValue(size)))
                {
                    pane.SetValue(size, value);
                }
            }

            // The items are only replaced when they change, as that takes every pane out of the layout and back.
            List<object> items = Panes.Where(pane => pane != filler).Cast<object>().Append(filler ?? Content).ToList();
            if (layout.ItemsSource is not List<object> shown || !shown.SequenceEqual(items))
            {
                layout.ItemsSource = items;
            }
        }
    }
}
