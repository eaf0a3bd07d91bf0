using Aml.Engine.CAEX;

namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in of the editor. The editor tells it the file and the selected object and sends it
    /// commands; the plug-in reports its activation and termination.
    /// </summary>
    public interface IAMLEditorPlugin
    {
        string DisplayName { get; }

        bool IsActive { get; }

        /// <summary>
        /// Whether the editor activates the plug-in at start.
        /// </summary>
        bool IsAutoActive { get; set; }

        /// <summary>
        /// Whether the plug-in follows the editor's selection.
        /// </summary>
        bool IsReactive { get; }

        /// <summary>
        /// Whether the plug-in leaves the document unchanged.
        /// </summary>
        bool IsReadonly { get; }

        /// <summary>
        /// The command that stops the plug-in.
        /// </summary>
        PluginCommand TerminatePlugin { get; }

        event EventHandler PluginActivated;

        event EventHandler PluginTerminated;

        void ChangeAMLFilePath(string amlFilePath);

        void ChangeSelectedObject(CAEXBasicObject selectedObject);

        void ExecuteCommand(PluginCommandsEnum command, string amlFilePath);

        void PublishAutomationMLFileAndObject(string amlFilePath, CAEXBasicObject selectedObject = null);
    }
}
