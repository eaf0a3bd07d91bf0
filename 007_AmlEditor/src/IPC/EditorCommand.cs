namespace Aml.Editor.IPC
{
    /// <summary>
    /// A command to the editor with its argument: a path, an ID, a file or a library name.
    /// </summary>
    public class EditorCommand
    {
        public EditorComandEnum CommandType { get; set; }

        public string Arguments { get; set; }
    }
}
