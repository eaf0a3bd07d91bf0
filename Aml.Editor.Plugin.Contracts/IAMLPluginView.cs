using System.Windows.Media;

namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in view whose pane image the editor uses as it is.
    /// </summary>
    public interface IAMLPluginView
    {
        ImageSource PaneImage { get; }
    }
}
