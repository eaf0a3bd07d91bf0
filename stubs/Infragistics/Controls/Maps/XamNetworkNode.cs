// Stand-in for the Infragistics WPF network graph library (plain stand-in): the graph of the library dependency view.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Maps
{
    /// <summary>
    /// Shows its items as nodes of a graph: one <see cref="NetworkNodeNode"/> and one <see cref="NetworkNodeNodeControl"/>
    /// for each item. The node controls are announced through NodeControlAttachedEvent and NodeControlDetachedEvent.
    /// </summary>
    public class XamNetworkNode : ItemsControl
    {
        private const double NodeSpacing = 150;

        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register(nameof(ZoomLevel), typeof(double), typeof(XamNetworkNode), new PropertyMetadata(1.0));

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

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            foreach (NetworkNodeNode node in Nodes.ToList())
            {
                NodeControlDetachedEvent?.Invoke(this, new NetworkNodeNodeControlEventArgs(node.Control));
            }

            Nodes.Clear();
            foreach (object item in Items)
            {
                var node = new NetworkNodeNode(item);
                Nodes.Add(node);
                NodeControlAttachedEvent?.Invoke(this, new NetworkNodeNodeControlEventArgs(node.Control));
            }

            UpdateNodeArrangement();
        }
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

    /// <summary>A node of the graph: the item it shows and where it stands.</summary>
    public class NetworkNodeNode
    {
        internal NetworkNodeNode(object data)
        {
            Control = new NetworkNodeNodeControl(this) { Content = data };
        }

        public Point Location { get; set; }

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
