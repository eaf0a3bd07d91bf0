namespace Aml.Editor.PlugInManager.Loader
{
    /// <summary>
    /// What the manager knows of a loaded plug-in beside the plug-in itself: the plug-in as it lists it.
    /// </summary>
    public interface IAMLEditorPluginMetadata
    {
    }
}
