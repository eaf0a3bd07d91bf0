/*
 * Connects the editor to a named pipe through a CommunicationChannel, raises DataReceived for each
 * incoming SendMessage and Disconnected when the channel terminates, and answers editor commands
 * with ResponseMessage replies. Connect must run before any reply is sent, since every reply goes
 * through the channel it creates. Each command handler looks up an object in the current CAEX
 * document by path or ID and expands or selects it through MainViewModel. It then replies with
 * success or an error text, and a command with empty arguments is rejected with a failure reply.
 */
using Aml.Editor.IPC;
using Aml.Engine.CAEX.Extensions;
using System;

namespace Aml.Editor.ViewModels.Communication
{
    public class CommunicationViewModel
    {
        #region Private declarations

        /// <summary>
        /// Created by Connect, and set to null once the connection terminates; it is also null
        /// before Connect.
        /// </summary>
        private CommunicationChannel _editorChannel;

        #endregion Private declarations


        #region Public

        public CommunicationViewModel(string pipe, string name)
        {
            this.Pipe = pipe;
            this.Name = name;
        }

        public string Pipe { get; }

        public string Name { get; }

        /// <summary>
        /// Yields false rather than throwing when no channel exists, whether before Connect or
        /// after termination.
        /// </summary>
        public bool IsConnected => this._editorChannel?.IsConnected == true;

        public event EventHandler<CommunicationEventArgs> DataReceived;

        public event EventHandler Disconnected;

        public void Connect()
        {
            // Each call replaces any earlier channel with a new one and registers
            // OnMessageReceived and OnTerminated as the callbacks for incoming messages and
            // termination.
            this._editorChannel = new CommunicationChannel("AutomationML Editor connected.");
            this._editorChannel.ConnectToPipe(this.Pipe, this.OnMessageReceived, this.OnTerminated);
        }

        /// <summary>
        /// Turns off LoadChangedFilesAlways and notifies Disconnected subscribers while the channel
        /// still exists, then closes and drops it so IsConnected reports false.
        /// </summary>
        private void OnTerminated()
        {
            MainViewModel.Instance.LoadChangedFilesAlways = false;
            this.Disconnected?.Invoke(this, EventArgs.Empty);
            this._editorChannel.Close();
            this._editorChannel = null;
        }

        /// <summary>
        /// Wraps the command, its outcome and the error text into a ResponseMessage; successful
        /// replies pass null as the error text.
        /// </summary>
        internal void SendReply(EditorCommand command, string errMessage, bool success)
        {
            ResponseMessage msg = new ResponseMessage()
            {
                Command = command,
                Success = success,
                ErrorMessage = errMessage
            };

            this._editorChannel.SendResponse(msg);
        }

        #endregion Public

        #region implementation

        void OnMessageReceived(SendMessage msg)
        {
            this.DataReceived?.Invoke(this, new CommunicationEventArgs(msg));
        }

        /// <summary>
        /// Guard used by every command handler: non-empty arguments pass, while null or empty
        /// arguments send an 'arguments missing' failure reply and return false, so the caller only
        /// returns without replying again.
        /// </summary>
        internal bool CanCommunicate(EditorCommand cmd)
        {
            if (!string.IsNullOrEmpty(cmd.Arguments))
            {
                return true;
            }

            this.SendReply(cmd, "arguments missing", false);
            return false;
        }

        /// <summary>
        /// Expands the object found at the path given in the arguments; exactly one reply is sent
        /// on every route through the method.
        /// </summary>
        internal void ExpandByPath(EditorCommand cmd)
        { 
            if (!this.CanCommunicate(cmd))
            {
                return;
            }

            var obj = MainViewModel.Instance.CAEXDocument.FindByPath(cmd.Arguments, true);
            if (obj != null)
            {
                MainViewModel.Instance.Expand(obj);
                this.SendReply(cmd, null, true);
                return;
            }
            
            this.SendReply(cmd, "Object not found by path", false);
        }

        internal void SelectByPath(EditorCommand cmd)
        {
            if (!this.CanCommunicate(cmd))
            {
                return;
            }

            var obj = MainViewModel.Instance.CAEXDocument.FindByPath(cmd.Arguments, true);
            if (obj != null)
            {
                // Select is called with all four flags true, so the found object is selected
                // before success is reported.
                MainViewModel.Instance.Select(obj, true, true, true, true);
                this.SendReply(cmd, null, true);
                return;

            }
            
            this.SendReply(cmd, "Object not found by path", false);
        }

        /// <summary>
        /// Same flow as SelectByPath, but the arguments are looked up as an object ID.
        /// </summary>
        internal void SelectByID(EditorCommand cmd)
        {
            if (!this.CanCommunicate(cmd))
            {
                return;
            }

            var obj = MainViewModel.Instance.CAEXDocument.FindByID(cmd.Arguments, true);
            if (obj != null)
            {
                MainViewModel.Instance.Select(obj, true, true, true, true);
                this.SendReply(cmd, null, true);
                return;

            }
            
            this.SendReply(cmd, "Object not found by ID", false);
        }

        /// <summary>
        /// Same flow as ExpandByPath, but the arguments are looked up as an object ID.
        /// </summary>
        internal void ExpandByID(EditorCommand cmd)
        {
            if (!this.CanCommunicate(cmd))
            {
                return;
            }

            var obj = MainViewModel.Instance.CAEXDocument.FindByID(cmd.Arguments, true);
            if (obj != null)
            {
                MainViewModel.Instance.Expand(obj);
                this.SendReply(cmd, null, true);
                return;
            }
            
            this.SendReply(cmd, "Object not found by ID", false);
        } 

        /// <summary>
        /// Closes the channel if one exists and swallows any exception, so shutting down never
        /// fails because of the pipe.
        /// </summary>
        internal void Close()
        {
            try
            {
                this._editorChannel?.Close();
            }
            catch { /*force quit handling*/ }
        }

        #endregion implementation
    }
}
