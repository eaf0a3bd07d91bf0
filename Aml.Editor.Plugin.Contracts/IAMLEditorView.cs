using System.Windows.Media.Imaging;

namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in with a view (a UIElement) that the editor docks into one of its panes.
    /// </summary>
    public interface IAMLEditorView : IAMLEditorPlugin
    {
        bool CanClose { get; }

        DockPositionEnum InitialDockPosition { get; }

        /// <summary>
        /// The pane's icon; the editor shows it at 16×16.
        /// </summary>
        BitmapImage PaneImage { get; }
    }
}
