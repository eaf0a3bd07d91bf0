namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in whose commands the editor shows in a toolbar of their own while it is active.
    /// </summary>
    public interface IToolBarIntegration : IAMLEditorPlugin
    {
        IEnumerable<PluginCommand> ToolBarCommands { get; }
    }
}
