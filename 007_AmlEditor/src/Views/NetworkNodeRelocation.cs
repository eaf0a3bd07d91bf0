/*
 * Lets the user drag nodes of a network graph with the left mouse button and forwards rearrange
 * and relation-filter requests to the graph. Mouse handlers are added to each node control when
 * the graph attaches it and removed when it is detached. The three handlers share the dragged
 * control, a moving flag and the last pointer position, so a drag only runs from button down,
 * through moves, to button up on the same control.
 */
using System.Windows;
using System.Windows.Input;

using Aml.Editor.ViewModels.PropertyEditor;

using Infragistics.Controls.Maps;

namespace Aml.Editor.Views;

public class NetworkNodeRelocation
{
    private XamNetworkNode _xnn;

    /// <summary>
    /// True only between button down and button up, or until the pointer leaves the graph.
    /// </summary>
    private bool _isMoveInEffect;
    private NetworkNodeNodeControl _currentElement;
    /// <summary>
    /// The last pointer position relative to the node's parent; each move uses it to work out the
    /// step since the previous event.
    /// </summary>
    private Point _currentPosition;

    public NetworkNodeRelocation(XamNetworkNode node)
    {
        _xnn = node;

        _xnn.NodeControlAttachedEvent += (sender, e) =>
        {
            e.NodeControl.MouseLeftButtonUp += Element_MouseLeftButtonUp;
            e.NodeControl.MouseLeftButtonDown += Element_MouseLeftButtonDown;
            e.NodeControl.MouseMove += Element_MouseMove;
        };

        // Removing the handlers keeps detached node controls from still reacting.
        _xnn.NodeControlDetachedEvent += (sender, e) =>
        {
            e.NodeControl.MouseLeftButtonUp -= Element_MouseLeftButtonUp;
            e.NodeControl.MouseLeftButtonDown -= Element_MouseLeftButtonDown;
            e.NodeControl.MouseMove -= Element_MouseMove;
        };
    }

    private void Element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        NetworkNodeNodeControl ctl = (NetworkNodeNodeControl)sender;

        _currentElement = ctl;
        // Capturing the mouse keeps move events coming to this node even when the pointer runs
        // ahead of it.
        ctl.CaptureMouse();
        _isMoveInEffect = true;
        _currentPosition = e.GetPosition(ctl.Parent as UIElement);
    }

    private void Element_MouseMove(object sender, MouseEventArgs e)
    {
        NetworkNodeNodeControl ctl = (NetworkNodeNodeControl)sender;

        // A move on any other node than the one pressed ends the current drag.
        if (_currentElement == null || ctl != _currentElement)
        {
            _isMoveInEffect = false;
            return;
        }

        if (_isMoveInEffect)
        {
            // Pointer positions right of the graph, below it or above it release the capture and
            // stop the drag.
            if (e.GetPosition(_xnn).X > _xnn.ActualWidth ||
                e.GetPosition(_xnn).Y > _xnn.ActualHeight ||
                e.GetPosition(_xnn).Y < 0)
            {
                ctl.ReleaseMouseCapture();
                _isMoveInEffect = false;
                return;
            }

            Point pos = e.GetPosition(ctl.Parent as UIElement);

            // The step is divided by the zoom level: a 20-pixel move at zoom 2 moves the node
            // location by 10.
            ctl.Node.Location = new Point(
                ctl.Node.Location.X + (pos.X - _currentPosition.X) / _xnn.ZoomLevel,
                ctl.Node.Location.Y + (pos.Y - _currentPosition.Y) / _xnn.ZoomLevel);

            // Updating the stored position makes each move apply only its own step.
            _currentPosition = pos;
        }
    }

    private void Element_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        ((NetworkNodeNodeControl)sender).ReleaseMouseCapture();
        _isMoveInEffect = false;
    }

    internal void Rearrange()
    {
        _xnn?.UpdateNodeArrangement();
    }

    internal bool FilterRelations()
    {
        LibraryDependencyGraph dependencyViewModel = _xnn?.DataContext as LibraryDependencyGraph;
        if (dependencyViewModel == null)
        {
            // Without a dependency graph as data context there is nothing to filter, so false is
            // returned.
            return false;
        }

        return dependencyViewModel.FilterRelations(false);
    }
}
