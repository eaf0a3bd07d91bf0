using Aml.Editor.API.Commanding;

namespace Aml.Editor.API
{
    /// <summary>
    /// Provides data for the <see cref="AMLEditor.CommandExecuting"/> event
    /// </summary>
    public class AMLEditorCommandExecutingEventArgs : CancellableEventArgs
    {
        /// <summary>
        /// The Cancel flag comes from CancellableEventArgs; everything else here is fixed at
        /// construction, so handlers can only veto the command, not change its target.
        /// </summary>
        internal AMLEditorCommandExecutingEventArgs(AMLEditorCommandType comand, object commandArgument, AMLDocument document)
        {
            Command = comand;
            CommandArgument = commandArgument;
            Document = document;
        }

        /// <summary>
        /// Gets the executing AML Command
        /// </summary>
        public AMLEditorCommandType Command { get; }

        /// <summary>
        /// Gets the argument passed along with the command
        /// </summary>
        public object CommandArgument { get; }

        /// <summary>
        /// Gets the document of this command
        /// </summary>
        public AMLDocument Document { get; }
    }
}
