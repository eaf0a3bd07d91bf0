using System.Collections.Generic;

namespace Aml.Editor.ViewModels.PropertyEditor.Descriptors;

/// <summary>
/// A list of editors that the property grid shows as one expandable row; a derived list describes
/// its entries to the grid through property descriptors.
/// </summary>
public abstract class ListEditor<T> : ExpandableObservableCollection<T>
{
    protected ListEditor(IEnumerable<T> collection) : base(collection)
    {
    }
}
