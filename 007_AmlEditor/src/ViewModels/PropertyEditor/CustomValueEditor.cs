/*
 * Presents an attribute-value CAEX object to a property grid through ICustomTypeDescriptor. Most
 * descriptor calls are forwarded to TypeDescriptor for this instance. GetProperties builds its own
 * list: one descriptor per value attribute of the wrapped object, followed by the browsable
 * properties of CAEXAttributeEditor. That list is cached and dropped whenever CAEXObject is
 * assigned, so assigning CAEXObject is what triggers a rebuild.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Xml;

namespace Aml.Editor.ViewModels.PropertyEditor;


public class CustomValueEditor : CAEXPropertyEditor, ICustomTypeDescriptor
{
    /// <summary>
    /// Typed view of CAEXObject, assigned only in its setter. It stays null when the wrapper is not
    /// an IAttributeValueType, and GetProperties needs it to be non-null.
    /// </summary>
    private IAttributeValueType? attributeValueObject;
    private PropertyDescriptorCollection? pd;
     

    public CustomValueEditor()
    {
    }

    /// <summary>
    /// Wraps the expansion set in a new PropertyEditorUpdater and chains to the updater
    /// constructor.
    /// </summary>
    public CustomValueEditor(IAttributeValueType caex, HashSet<(XElement xObject, string modelMemberName)> expansions) 
        : this(new(expansions), caex)
    {
    }
    
    public CustomValueEditor(PropertyEditorUpdater updater, IAttributeValueType caex) : base(updater, caex)
    {

    }

    public override ICAEXWrapper? CAEXObject
    {
        get => base.CAEXObject;
        set
        {
            base.CAEXObject = value;
            attributeValueObject = value as IAttributeValueType;
            // Drops the cached descriptors so the next GetProperties call rebuilds them from the
            // new object.
            pd = null;
        }
    }

   
    public AttributeCollection GetAttributes()
    {
        // The true argument makes TypeDescriptor skip this type's own ICustomTypeDescriptor
        // methods, which avoids calling back into them; the forwarding methods below do the same.
        return TypeDescriptor.GetAttributes(this, true);
    }

    public string GetClassName()
    {
        return TypeDescriptor.GetClassName(this, true)!;
    }

    public string GetComponentName()
    {
        return TypeDescriptor.GetComponentName(this, true)!;
    }

    public TypeConverter GetConverter()
    {
        return TypeDescriptor.GetConverter(this, true);
    }

    public EventDescriptor? GetDefaultEvent()
    {
        return TypeDescriptor.GetDefaultEvent(this, true);
    }

    public PropertyDescriptor? GetDefaultProperty()
    {
        return TypeDescriptor.GetDefaultProperty(this, true);
    }

    public object? GetEditor(Type editorBaseType)
    {
        return TypeDescriptor.GetEditor(this, editorBaseType, true);
    }

    public EventDescriptorCollection GetEvents(Attribute[]? attributes)
    {
        return TypeDescriptor.GetEvents(this, attributes, true);
    }

    public EventDescriptorCollection GetEvents()
    {
        return TypeDescriptor.GetEvents(this, true);
    }

    public PropertyDescriptorCollection GetProperties(Attribute[]? attributes)
    {
        // The attribute filter is ignored, so callers get the same cached collection as the
        // parameterless overload.
        return GetProperties();
    }

    /// <summary>
    /// Combines browsable properties stored in XAttributes with a selection of TypeDescriptors. Those can e.g. be the Name or ID properties.
    /// </summary>
    /// <returns></returns>
    public PropertyDescriptorCollection GetProperties()
    {
        // Already got the collection - just return it
        if (pd is not null)
        {
            // Built once per CAEXObject and cached; later changes to ValueAttributes are not
            // reflected in it.
            return pd;
        }

        pd = new(null);

        // The CAEXElement Value Properties (properties represented by XAttributes)
        for (int i = 0; i < attributeValueObject!.ValueAttributes.Count; i++)
        {
            // Sort order i + 1 keeps value attributes in list order under the Value category; for
            // example, the third attribute gets order 3.
            pd.Add(
                new CAEXElementValueProperty(
                    attributeValueObject,
                    attributeValueObject.ValueAttributes[i],
                    false,
                    new CategoryAttribute("Value"),
                    new Infragistics.Controls.Editors.PropertySortOrderAttribute(i + 1))
            );
        }

        // The default properties like Name or ID
        foreach (var p in TypeDescriptor.GetProperties(typeof(CAEXAttributeEditor)).Cast<PropertyDescriptor>().Where(p =>  p.IsBrowsable)) 
        {
            pd.Add(p);
        }

        return pd;
    }


    public object GetPropertyOwner(PropertyDescriptor? pd)
    {
        return this;
    }

    protected override void Init()
    {

    }
}
