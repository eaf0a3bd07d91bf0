// Stand-in for the Infragistics WPF network graph library (plain stand-in): the graph of the library dependency view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Infragistics.Controls.Maps
{
    /// <summary>
    /// Shows its items as nodes of a graph: one <see cref="NetworkNodeNode"/> and one <see cref="NetworkNodeNodeControl"/>
    /// for each item. The node controls are announced through NodeControlAttachedEvent and NodeControlDetachedEvent
    /// as they come on screen and leave it.
    /// The node controls stand on a canvas, each showing its item's display member at its node's location, and a line
    /// joins the centres of the nodes of each connection; locations and sizes are scaled by the zoom level.
    /// </summary>
    public class XamNetworkNode : ItemsControl
    {
        private const double NodeSpacing = 150;

        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register(nameof(ZoomLevel), typeof(double), typeof(XamNetworkNode),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsArrange));

        private readonly Canvas _canvas = new() { ClipToBounds = true };
        private readonly ScaleTransform _scale = new();
        private readonly List<(Line Line, NetworkNodeNode Source, NetworkNodeNode Target)> _lines = new();

        public XamNetworkNode()
        {
            var host = new FrameworkElementFactory(typeof(ContentPresenter));
            host.SetBinding(ContentPresenter.ContentProperty, new Binding { Source = _canvas });
            Template = new ControlTemplate(typeof(XamNetworkNode)) { VisualTree = host };
        }

        public ObservableCollection<NetworkNodeNode> Nodes { get; } = new();

        /// <summary>How the items of each type are shown and connected.</summary>
        public ObservableCollection<NetworkNodeNodeLayout> GlobalNodeLayouts { get; } = new();

        public double ZoomLevel
        {
            get => (double)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

        public event EventHandler<NetworkNodeNodeControlEventArgs> NodeControlAttachedEvent;

        public event EventHandler<NetworkNodeNodeControlEventArgs> NodeControlDetachedEvent;

        /// <summary>Places the nodes anew on a square grid, in item order.</summary>
        public void UpdateNodeArrangement()
        {
            int columns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(Nodes.Count)));
            for (int i = 0; i < Nodes.Count; i++)
            {
                Nodes[i].Location = new Point(i % columns * NodeSpacing, i / columns * NodeSpacing);
            }
        }

        /// <summary>Sets the zoom level so that all nodes fit into the control.</summary>
        public void ScaleToFit()
        {
            if (Nodes.Count == 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            double width = Nodes.Max(n => n.Location.X) - Nodes.Min(n => n.Location.X) + NodeSpacing;
            double height = Nodes.Max(n => n.Location.Y) - Nodes.Min(n => n.Location.Y) + NodeSpacing;
            ZoomLevel = Math.Min(ActualWidth / width, ActualHeight / height);
        }

        /// <summary>Keeps the nodes of the items still there, makes the nodes of new items and drops the others.</summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            var old = new Dictionary<object, NetworkNodeNode>();
            foreach (NetworkNodeNode node in Nodes)
            {
                old.TryAdd(node.Data ?? node, node);
            }

            Nodes.Clear();
            foreach (object item in Items)
            {
                if (item == null || !old.Remove(item, out NetworkNodeNode node))
                {
                    node = NewNode(item);
                }

                Nodes.Add(node);
            }

            foreach (NetworkNodeNode node in old.Values)
            {
                _canvas.Children.Remove(node.Control);
            }

            UpdateNodeArrangement();
            DrawConnections();
        }

        /// <summary>Places the node controls and the connection lines at their nodes' locations, scaled by the zoom level.</summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _scale.ScaleX = _scale.ScaleY = ZoomLevel;
            foreach (NetworkNodeNode node in Nodes)
            {
                Canvas.SetLeft(node.Control, node.Location.X * ZoomLevel);
                Canvas.SetTop(node.Control, node.Location.Y * ZoomLevel);
            }

            foreach ((Line line, NetworkNodeNode source, NetworkNodeNode target) in _lines)
            {
                (line.X1, line.Y1) = Centre(source);
                (line.X2, line.Y2) = Centre(target);
            }

            return base.ArrangeOverride(arrangeBounds);
        }

        private (double X, double Y) Centre(NetworkNodeNode node) =>
            ((node.Location.X + node.Control.DesiredSize.Width / 2) * ZoomLevel, (node.Location.Y + node.Control.DesiredSize.Height / 2) * ZoomLevel);

        /// <summary>
        /// The node of an item, shown by the layout for the item's type: its control is on the canvas, announced as it
        /// comes on screen and leaves it, and a change of the item's connections draws them anew.
        /// </summary>
        private NetworkNodeNode NewNode(object item)
        {
            NetworkNodeNodeLayout layout = Layout(item);
            var node = new NetworkNodeNode(this, item, layout?.DisplayMemberPath);
            node.Control.RenderTransform = _scale;
            node.Control.Loaded += (_, _) => NodeControlAttachedEvent?.Invoke(this, new NetworkNodeNodeControlEventArgs(node.Control));
            node.Control.Unloaded += (_, _) => NodeControlDetachedEvent?.Invoke(this, new NetworkNodeNodeControlEventArgs(node.Control));
            _canvas.Children.Add(node.Control);
            if (item is INotifyPropertyChanged observable && layout?.ConnectionsMemberPath != null)
            {
                PropertyChangedEventManager.AddHandler(observable, OnConnectionsChanged, layout.ConnectionsMemberPath);
            }

            return node;
        }

        private void OnConnectionsChanged(object sender, PropertyChangedEventArgs e) => DrawConnections();

        /// <summary>Draws a line, below the nodes, for each connection of a node whose target is the item of a node.</summary>
        private void DrawConnections()
        {
            foreach ((Line line, _, _) in _lines)
            {
                _canvas.Children.Remove(line);
            }

            _lines.Clear();
            foreach (NetworkNodeNode source in Nodes)
            {
                NetworkNodeNodeLayout layout = Layout(source.Data);
                foreach (object connection in Member(source.Data, layout?.ConnectionsMemberPath) as IEnumerable ?? Array.Empty<object>())
                {
                    object target = Member(connection, layout.ConnectionTargetMemberPath);
                    foreach (NetworkNodeNode node in Nodes.Where(n => target != null && Equals(n.Data, target)))
                    {
                        var line = new Line { Stroke = SystemColors.ControlDarkBrush, StrokeThickness = 1 };
                        _lines.Add((line, source, node));
                        _canvas.Children.Insert(0, line);
                    }
                }
            }

            InvalidateArrange();
        }

        private NetworkNodeNodeLayout Layout(object item) => GlobalNodeLayouts.FirstOrDefault(l => l.TargetTypeName == item?.GetType().Name);

        private static object Member(object item, string name) => item == null || name == null ? null : TypeDescriptor.GetProperties(item)[name]?.GetValue(item);
    }

    /// <summary>
    /// How items of one type are shown: the member shown as the node's text, the member that lists the item's
    /// connections, and the member of a connection that names its target.
    /// </summary>
    public class NetworkNodeNodeLayout
    {
        public string TargetTypeName { get; set; }

        public string DisplayMemberPath { get; set; }

        public string ConnectionsMemberPath { get; set; }

        public string ConnectionTargetMemberPath { get; set; }
    }

    /// <summary>A node of the graph: the item it shows and where it stands; moving it moves its control.</summary>
    public class NetworkNodeNode
    {
        private readonly XamNetworkNode _graph;
        private Point _location;

        /// <summary>The control shows the item's member of the given name (the item itself for none) in a box.</summary>
        internal NetworkNodeNode(XamNetworkNode graph, object data, string displayMemberPath)
        {
            _graph = graph;
            Data = data;
            var label = new TextBlock();
            label.SetBinding(TextBlock.TextProperty, new Binding(displayMemberPath) { Source = data });
            Control = new NetworkNodeNodeControl(this)
            {
                Content = new Border
                {
                    Background = SystemColors.WindowBrush,
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(4),
                    Child = label,
                },
            };
        }

        public Point Location
        {
            get => _location;
            set
            {
                _location = value;
                _graph.InvalidateArrange();
            }
        }

        internal object Data { get; }

        internal NetworkNodeNodeControl Control { get; }
    }

    /// <summary>The control that shows a node.</summary>
    public class NetworkNodeNodeControl : ContentControl
    {
        internal NetworkNodeNodeControl(NetworkNodeNode node)
        {
            Node = node;
        }

        public NetworkNodeNode Node { get; }
    }

    public class NetworkNodeNodeControlEventArgs : EventArgs
    {
        public NetworkNodeNodeControlEventArgs(NetworkNodeNodeControl nodeControl)
        {
            NodeControl = nodeControl;
        }

        public NetworkNodeNodeControl NodeControl { get; }
    }
}
