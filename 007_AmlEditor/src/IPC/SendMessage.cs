namespace Aml.Editor.IPC
{
    /// <summary>
    /// A message that the other end of the channel sends to the editor.
    /// </summary>
    public class SendMessage
    {
        public EditorCommand Command { get; set; }
    }
}
