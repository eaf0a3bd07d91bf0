namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// The commands the editor sends to a plug-in through ExecuteCommand.
    /// </summary>
    public enum PluginCommandsEnum
    {
        Activate,
        Terminate,
        /// <summary>
        /// The plug-in's pane or the plug-in itself is being closed.
        /// </summary>
        NotifyClosing
    }
}
