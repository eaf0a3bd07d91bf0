namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in with several views; each view it adds is announced by ViewAdded and docked by
    /// the editor.
    /// </summary>
    public interface IAMLEditorViewCollection : IEnumerable<IAMLEditorView>
    {
        event EventHandler<IAMLEditorView> ViewAdded;
    }
}
