using System;
using System.ComponentModel;

namespace Aml.Editor.ViewModels.PropertyEditor.Descriptors;

/// <summary>
/// One row of a <see cref="CAEXInternalLinkSequenceCollectionEditor"/>: the internal links of one
/// element, labelled with the element's name. The row is read-only; its links are edited inside
/// it.
/// </summary>
public class CAEXInternalLinkSequenceProperty : PropertyDescriptor
{
    private readonly CAEXInternalLinkSequenceCollectionEditor _collection;
    private readonly int _index;

    public CAEXInternalLinkSequenceProperty(CAEXInternalLinkSequenceCollectionEditor collection, int index)
        : base(index.ToString(), null)
    {
        _collection = collection;
        _index = index;
    }

    public override Type ComponentType => typeof(CAEXInternalLinkSequenceCollectionEditor);

    public override string DisplayName => _index < _collection.Count ? _collection[_index].ToString() : Name;

    public override bool IsReadOnly => true;

    public override Type PropertyType => typeof(CAEXInternalLinksSequenceEditor);

    public override bool CanResetValue(object component) => false;

    public override object GetValue(object component) => _index < _collection.Count ? _collection[_index] : null;

    /// <summary>
    /// A sequence of links has no default to go back to, so nothing is reset.
    /// </summary>
    public override void ResetValue(object component)
    {
    }

    public override void SetValue(object component, object value)
    {
        if (_index < _collection.Count && value is CAEXInternalLinksSequenceEditor sequence)
            _collection[_index] = sequence;
    }

    public override bool ShouldSerializeValue(object component) => false;
}
