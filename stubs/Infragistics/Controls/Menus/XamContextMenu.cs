// Stand-in for the Infragistics WPF menus library (plain stand-in): the context menu of the property editors' add buttons.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Menus
{
    /// <summary>Where a menu opens.</summary>
    public enum PlacementMode
    {
        MousePoint
    }

    /// <summary>A menu that opens at its placement target and raises Opening as it opens; the user opens it, so this stand-in raises no Opening.</summary>
    public class XamContextMenu : ItemsControl
    {
        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register(nameof(PlacementTarget), typeof(FrameworkElement), typeof(XamContextMenu));

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register(nameof(Placement), typeof(PlacementMode), typeof(XamContextMenu));

        public FrameworkElement PlacementTarget
        {
            get => (FrameworkElement)GetValue(PlacementTargetProperty);
            set => SetValue(PlacementTargetProperty, value);
        }

        /// <summary>The element the menu opens at: the placement target, else the element that holds the menu.</summary>
        public FrameworkElement PlacementTargetResolved => PlacementTarget ?? Parent as FrameworkElement;

        public PlacementMode Placement
        {
            get => (PlacementMode)GetValue(PlacementProperty);
            set => SetValue(PlacementProperty, value);
        }

        public event EventHandler<OpeningEventArgs> Opening;
    }

    public class OpeningEventArgs : EventArgs
    {
    }
}
