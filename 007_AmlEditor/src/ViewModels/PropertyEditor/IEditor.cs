namespace Aml.Editor.ViewModels.PropertyEditor;

/// <summary>
/// Common interface of editor view models.
/// </summary>
public interface IEditor
{
    /// <summary>
    /// Detaches the view model from what it registered with, so that it can be discarded.
    /// </summary>
    void Unregister();
}
