using System;

namespace Aml.Editor.API.Commanding
{
    /// <summary>
    /// Represents the base class for the event argument class of all command execution.
    /// </summary>
    public abstract class CommandExecutionEventArgs : EventArgs
    {
        /// <summary>
        /// Initialisiert eine neue instanz der <see cref="CommandExecutionEventArgs"/> class.
        /// </summary>
        protected CommandExecutionEventArgs()
        {
        }
    }
}
