namespace Aml.Editor.ViewModels.PropertyEditor;

/// <summary>
/// Common interface for choice objects.
/// </summary>
public interface IChoice
{
    /// <summary>
    /// True when more than one choice may be selected at once.
    /// </summary>
    bool IsMultipleChoice { get; }
}
