/*
 * Carries a SendMessage received over the editor's pipe connection to DataReceived event
 * subscribers.
 */
using Aml.Editor.IPC;
using System;

namespace Aml.Editor.ViewModels.Communication
{
    public class CommunicationEventArgs : EventArgs
    {
        public CommunicationEventArgs(SendMessage msg)
        {
            this.Message = msg;
        }

        public SendMessage Message { get; }
    }
}
