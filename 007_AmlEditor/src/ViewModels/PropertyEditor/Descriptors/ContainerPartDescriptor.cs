using System;
using System.ComponentModel;
using Aml.Engine.AmlObjects;

namespace Aml.Editor.ViewModels.PropertyEditor.Descriptors;

/// <summary>
/// One row of an <see cref="AMLContainerPartURLCollection"/>: the URI of a container part, read by
/// its index in the list. Editing the value renames the part; for a library document the grid's
/// option button (reset) opens the part in the editor.
/// </summary>
public class ContainerPartDescriptor : PropertyDescriptor
{
    private readonly AMLContainerPartURLCollection _collection;

    public ContainerPartDescriptor(AMLContainerPartURLCollection collection, int index)
        : base(index.ToString(), null)
    {
        _collection = collection;
        Index = index;
    }

    public int Index { get; }

    /// <summary>
    /// The editor of the part whose URI is listed at the index, or null when the container holds
    /// no such part.
    /// </summary>
    public AMLContainerPartEditor PartEditor =>
        Index < _collection.Count && _collection.AMLContainerEditor.AMLContainerParts.TryGetValue(_collection[Index], out var editor)
            ? editor
            : null;

    public override Type ComponentType => typeof(AMLContainerPartURLCollection);

    public override bool IsReadOnly => PartEditor == null;

    public override Type PropertyType => typeof(string);

    /// <summary>
    /// Only library documents can be opened in the editor.
    /// </summary>
    public override bool CanResetValue(object component) =>
        PartEditor?.RelationsShipType == AutomationMLContainer.RelationshipType.Library;

    public override object GetValue(object component) => Index < _collection.Count ? _collection[Index] : null;

    public override void ResetValue(object component)
    {
        PartEditor?.EditDocument();
    }

    public override void SetValue(object component, object value)
    {
        if (value is string uri && !string.IsNullOrEmpty(uri) && PartEditor != null && uri != _collection[Index])
            _collection.ChangePartUri(this, uri);
    }

    public override bool ShouldSerializeValue(object component) => true;
}
