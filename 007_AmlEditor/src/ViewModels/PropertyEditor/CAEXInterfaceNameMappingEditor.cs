/*
 * Property-grid view model for an InterfaceNameMapping element. It edits the mapped role class
 * interface name and the mapped system unit interface name on the wrapped mapping. Setting the
 * role interface name can also take an interface from the UnassignedElements list and insert it
 * into the first role requirement of the mapping's system unit. In that case the mapping then
 * names an interface that exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Engine.CAEX;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor;

[CategorySortOrder("Information", 10)]
[CategorySortOrder("Source", 20)]
[CategorySortOrder("Versioning", 30)]
[CategorySortOrder("Identification", 40)]
[CategorySortOrder("Relations", 50)]
public class CAEXInterfaceNameMappingEditor : CAEXMappingElementEditor
{
    public CAEXInterfaceNameMappingEditor(ICAEXWrapper caex, HashSet<(XElement, string)> expansions) : base(caex, expansions)
    {
    }

    public CAEXInterfaceNameMappingEditor(ICAEXWrapper caex, HashSet<(XElement, string)> expansions, Func<bool> isEnabled) : base(caex, expansions, isEnabled)
    {
    }

    protected InterfaceNameMappingType? Caex => CAEXObject as InterfaceNameMappingType;

    public override string ToString()
    {
        return "InterfaceNameMapping";
    }

    /// <summary>
    /// The same wrapped object, viewed as a mapping element over external interfaces. It is used
    /// only to reach the mapping's system unit.
    /// </summary>
    MappingElementType<ExternalInterfaceType>? MappingElement => CAEXObject as MappingElementType<ExternalInterfaceType>;

    [Category("Relations")]
    [DisplayName("RoleClass Interface")]
    [Description("Allows the definition of the mapping between interfaces of a related role class and interfaces of the hosting system unit. This attribute specifies the mapped RoleClass interface.")]
    public string RoleInterfaceName
    {
        get => Caex.RoleInterfaceName;
        set
        {
            // The assignment step runs only when UnassignedElements has entries. The mapping's
            // system unit must be an InternalElement, and its first role requirement must have no
            // external interface of that name. For example, if "In1" is unassigned and missing
            // there, setting "In1" inserts it and shrinks the list by one.
            if(UnassignedElements is { Count: > 0})
            {
                //Special option to assign an unassigned element
                if(MappingElement?.MappingSystemUnitClass is InternalElementType SUC && SUC.RoleRequirements[0].ExternalInterface[value] == null)
                {
                    if(UnassignedElements.FirstOrDefault(u => u.Name == value) is { } element)
                    {
                        SUC.RoleRequirements[0].ExternalInterface.Insert((ExternalInterfaceType)element.Caex, true);
                        UnassignedElements.Remove(element);
                    }
                }
            }

            // Whether or not an interface was moved, the name is always written.
            Caex.RoleInterfaceName = value;
        }
    }

    [Category("Relations")]
    [DisplayName("SystemUnitClass Interface")]
    [Description("Allows the definition of the mapping between interfaces of a related role class and interfaces of the hosting system unit. This attribute specifies the mapped SystemUnitClass interface.")]
    public string SystemUnitInterfaceName
    {
        get => Caex.SystemUnitInterfaceName;
        set => Caex.SystemUnitInterfaceName = value;
    }
}
