using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor;

/// <summary>
/// Interface for expandable property editor types.
/// </summary>
public interface IExpandable
{
    /// <summary>
    /// The grid item this editor expands in the property grid.
    /// </summary>
    PropertyGridItem PropertyItem { get; set; }
    bool IsExpanded { get; set; }
    bool IsOpen { get; set; }
}
