// Stand-in for the Infragistics WPF docking library (plain stand-in): the settings of panes and of the dock manager.
namespace Infragistics.Windows.DockManager
{
    /// <summary>Where a root split pane of <see cref="XamDockManager.Panes"/> starts.</summary>
    public enum InitialPaneLocation
    {
        DockedRight,
        DockedTop,
        DockedBottom,
        DockableFloating
    }

    /// <summary>The order in which <see cref="XamDockManager.GetPanes"/> lists the content panes.</summary>
    public enum PaneNavigationOrder
    {
        /// <summary>As the panes stand in the layout.</summary>
        VisibleOrder,

        /// <summary>Most recently activated first; panes never activated follow in layout order.</summary>
        ActivationOrder
    }

    /// <summary>What closing a content pane does.</summary>
    public enum PaneCloseAction
    {
        /// <summary>The pane stays in the layout, collapsed.</summary>
        HidePane,

        /// <summary>The pane is taken out of the layout.</summary>
        RemovePane
    }

    /// <summary>Whether a pane may be resized within its split pane.</summary>
    public enum PaneResizeMode
    {
        CanResize,
        FixedInDock
    }
}
