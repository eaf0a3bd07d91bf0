/*
 * A list of internal-link sequence editors that describes itself to the property grid through
 * ICustomTypeDescriptor. Each entry is exposed as its own property via
 * CAEXInternalLinkSequenceProperty. All other descriptor queries go to TypeDescriptor with
 * noCustomTypeDesc set to true, which keeps those calls from coming back into this descriptor.
 * Through IList the collection reports itself as read-only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Aml.Editor.ViewModels.PropertyEditor.Descriptors;

namespace Aml.Editor.ViewModels.PropertyEditor;

public sealed class CAEXInternalLinkSequenceCollectionEditor : ListEditor<CAEXInternalLinksSequenceEditor>, System.Collections.IList, System.Collections.ICollection, System.Collections.IEnumerable, ICustomTypeDescriptor
{
    public CAEXInternalLinkSequenceCollectionEditor(IEnumerable<CAEXInternalLinksSequenceEditor> collection) : base(collection)
    {
    }

    bool System.Collections.IList.IsReadOnly => true;

    public AttributeCollection GetAttributes()
    {
        return TypeDescriptor.GetAttributes(this, true);
    }

    public string? GetClassName() => TypeDescriptor.GetClassName(this, true);

    public string? GetComponentName() => TypeDescriptor.GetComponentName(this, true);

    public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);

    public EventDescriptor? GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);

    public PropertyDescriptor? GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, true);

    public object? GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);

    public EventDescriptorCollection GetEvents(Attribute[]? attributes) => TypeDescriptor.GetEvents(this, attributes, true);

    public EventDescriptorCollection GetEvents() => TypeDescriptor.GetEvents(this, true);

    /// <summary>
    /// The attribute filter is ignored, so the grid always gets one property per entry.
    /// </summary>
    public PropertyDescriptorCollection GetProperties(Attribute[]? attributes) => GetProperties();

    public PropertyDescriptorCollection GetProperties()
    {
        // For example, with Count 2 this yields two descriptors, for indexes 0 and 1.
        PropertyDescriptorCollection pdc = new((PropertyDescriptor?[]?)null);
        for(int i = 0; i < Count; i++)
        {
            var pd = new CAEXInternalLinkSequenceProperty(this, i);
            pdc.Add(pd);
        }
        return pdc;
    }

    /// <summary>
    /// Every descriptor from GetProperties is owned by this collection.
    /// </summary>
    public object? GetPropertyOwner(PropertyDescriptor? pd)
    {
        return this;
    }
}
