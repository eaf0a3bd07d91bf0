namespace Aml.Editor.IPC
{
    /// <summary>
    /// The editor's answer to a command: whether it succeeded and, if not, why.
    /// </summary>
    public class ResponseMessage
    {
        public EditorCommand Command { get; set; }

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }
    }
}
