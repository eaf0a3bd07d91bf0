namespace Aml.Editor.Plugin.Contracts.Commanding
{
    /// <summary>
    /// A plug-in that has the editor carry out commands. The editor sets EditorCommand; the
    /// plug-in calls it with itself, the command and its arguments, and it returns whether the
    /// command succeeded.
    /// </summary>
    public interface IEditorCommanding
    {
        Func<IAMLEditorPlugin, AMLEditorCommandEnum, EditorCommandArguments, bool> EditorCommand { get; set; }
    }
}
