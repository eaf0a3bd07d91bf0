namespace Aml.Editor.Plugin.Contracts.Commanding
{
    /// <summary>
    /// The commands a plug-in can have the editor carry out.
    /// </summary>
    public enum AMLEditorCommandEnum
    {
        CloseFile,
        GetCAEXFile,
        GetSelectedNodeText,
        ImportFromFile,
        NewFile,
        OpenFile,
        SaveFile
    }
}
