namespace Aml.Editor.IPC
{
    /// <summary>
    /// The commands another program can send to the editor over the communication channel.
    /// </summary>
    public enum EditorComandEnum
    {
        ExpandByPath,
        ExpandByID,
        SelectPath,
        SelectID,
        Load,
        LoadLibrariesSilent,
        SetActive
    }
}
