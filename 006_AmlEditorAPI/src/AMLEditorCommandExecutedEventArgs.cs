using Aml.Editor.API.Commanding;

namespace Aml.Editor.API
{
    /// <summary>
    /// Provides data for the <see cref="AMLEditor.CommandExecuted"/> event
    /// </summary>
    public class AMLEditorCommandExecutedEventArgs : CommandExecutionEventArgs
    {
        /// <summary>
        /// Document stays internally settable so the editor can attach the resulting document after
        /// the command has run, for example once an open has finished.
        /// </summary>
        internal AMLEditorCommandExecutedEventArgs(AMLEditorCommandType comand, object commandArgument, AMLDocument document)
        {
            Command = comand;
            CommandArgument = commandArgument;
            Document = document;
        }

        /// <summary>
        /// Gets the executed AML Command
        /// </summary>
        public AMLEditorCommandType Command { get; }

        /// <summary>
        /// Gets the argument passed along with the command
        /// </summary>
        public object CommandArgument { get; }

        /// <summary>
        /// Gets the document of this command
        /// </summary>
        public AMLDocument Document { get; internal set; }
    }
}
