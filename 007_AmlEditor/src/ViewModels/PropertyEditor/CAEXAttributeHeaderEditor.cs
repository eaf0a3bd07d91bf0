/*
 * Defines header editors for an attribute and for an attribute name mapping. The attribute header
 * adds a RefAttributeType field and validates it. The mapping editor exposes the role-side and
 * system-unit-side attribute names of a mapping. Setting the role-side name can first move a
 * matching unassigned attribute into the first role requirement of the mapped internal element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Aml.Editor.Logger;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.Publication;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Services;
using Infragistics.Controls.Editors;
using Aml.Engine.CAEX.Extensions;
using AttributeType = Aml.Engine.CAEX.AttributeType;

namespace Aml.Editor.ViewModels.PropertyEditor;

[CategorySortOrder("Information", 10)]
[CategorySortOrder("Source", 20)]
[CategorySortOrder("Versioning", 30)]
[CategorySortOrder("Identification", 40)]
[CategorySortOrder("Relations", 50)]
public class CAEXAttributeHeaderEditor : CAEXObjectHeaderEditor
{
    public CAEXAttributeHeaderEditor(AttributeType attribute, HashSet<(XElement, string)> expansions,
                                     Func<bool>    isEnabled)
        : base(attribute, expansions, isEnabled)
    { }

    /// <summary>
    /// A disabled editor reports nothing. A mirror only needs a resolvable master; otherwise a
    /// plain, non-alias reference is reported missing when AttributeTypeReference does not resolve.
    /// </summary>
    public override string this[string columnName]
    {
        get
        {
            if(IsEnabled?.Invoke() == false)
                return "";

            if(columnName == "RefAttributeType")
            {
                if(Caex is AttributeType { IsMirror: true } attr)
                {
                    if(attr.Master == null)
                        return "Master Attribute not found";
                }
                else
                {
                    if(Caex.CAEXDocument() == null)
                        return "Document not found";

                    if(!string.IsNullOrEmpty(RefAttributeType) &&
                        !RefAttributeType.IsReferenceWithAlias(Caex.CAEXDocument().Schema) &&
                        Attribute.AttributeTypeReference== null)
                        return "Attribute type not found";
                }
            }

            return base[columnName];
        }
    }

    /// <summary>
    /// Direct cast, so an object that is not an AttributeType throws InvalidCastException here.
    /// </summary>
    private AttributeType Attribute => (AttributeType)CAEXObject;

    [CategoryAttribute("Relations")]
    [DisplayName("Attribute type reference")]
    [Browsable(true)]
    [Description(
        "Stores the reference to an Attribute Type. References contain the full path to the referred attribute type object.")]
    public string RefAttributeType
    {
        // Reads and writes the wrapped attribute's own reference, without any mirror lookup.
        get => Attribute.RefAttributeType;
        set => Attribute.RefAttributeType = value;
    }
}

[CategorySortOrder("Information", 10)]
[CategorySortOrder("Source", 20)]
[CategorySortOrder("Versioning", 30)]
[CategorySortOrder("Identification", 40)]
[CategorySortOrder("Relations", 50)]
public class CAEXAttributeNameMappingEditor : CAEXMappingElementEditor
{
    public CAEXAttributeNameMappingEditor(ICAEXWrapper caex, HashSet<(XElement, string)> expansions) :
        this(caex, expansions, null)
    { }

    public CAEXAttributeNameMappingEditor(ICAEXWrapper caex, HashSet<(XElement, string)> expansions, Func<bool> isEnabled) :
        base(caex, expansions,isEnabled)
    { }

    /// <summary>
    /// Two views of the same wrapped object; each is null when the object is not of that type.
    /// </summary>
    private MappingElementType<AttributeType> MappingElement => CAEXObject as MappingElementType<AttributeType>;
    protected AttributeNameMappingType Caex   => CAEXObject as AttributeNameMappingType;

    public override string ToString()
    {
        // Fixed label used wherever this editor is shown as text.
        return "AttributeNameMapping";
    }

    [CategoryAttribute("Relations")]
    [DisplayName("RoleClass Attribute")]
    [Description(
        "Allows the definition of the mapping between attributes of a related " +
        "role class or its interfaces and attributes of the hosting system unit. This attribute specifies the mapped RoleClass attribute.")]
    public string RoleAttributeName
    {
        get => Caex.RoleAttributeName;
        set
        {
            // Runs only when unassigned attributes exist and the role requirement has no attribute
            // of that name; e.g. choosing "Length" with an unassigned "Length" inserts it there
            // and drops it from the pending list.
            if(UnassignedElements?.Count > 0)
                if((MappingElement.MappingSystemUnitClass as InternalElementType)?.RoleRequirements[0].Attribute[value] == null)
                {
                    var unassignedElement = UnassignedElements.FirstOrDefault(u => u.Name == value);
                    if(unassignedElement != null)
                    {
                        (MappingElement.MappingSystemUnitClass as InternalElementType)?.RoleRequirements[0].Attribute
                                                                                     .Insert(
                                                                                         (AttributeType)unassignedElement
                                                                                             .Caex);
                        UnassignedElements.Remove(unassignedElement);
                    }
                }

            // Writes only a differing value, avoiding a redundant document change.
            if(value != Caex.RoleAttributeName)
                Caex.RoleAttributeName = value;
        }
    }

    [CategoryAttribute("Relations")]
    [DisplayName("SystemUnitClass Attribute")]
    [Description(
        "Allows the definition of the mapping between attributes of a related role class or its interfaces " +
         "and attributes of the hosting system unit. This attribute specifies the mapped SystemUnitClass attribute.")]
    public string SystemUnitAttributeName
    {
        get => Caex.SystemUnitAttributeName;
        set
        {
            // Unlike RoleAttributeName, no unassigned attributes are moved here; only a differing
            // value is written.
            if(Caex.SystemUnitAttributeName != value)
                Caex.SystemUnitAttributeName = value;
        }
    }
}
